/*
 * Runs a punter-details lookup as one named step of a command chain. The constructor builds a
 * GetPunterDetailsCommandV2 from the iapiurl and sessionToken parameters. execute runs that
 * command, and Dispose releases it. Chain takes nothing from the other commands, and execute does
 * not keep the response.
 */
using Common;
using IAPI.Director;
using ServiceUtilities;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Scenarios.IAPI
{
	internal class GetPunterDetailsChainedCommand : ChainedCommand
	{
		#region Data Members
		private string username;

		private readonly GetPunterDetailsCommandV2 getPunterDetails;
		private Boolean isDisposed; // To detect if dispose has been called
		#endregion
		#region Constructor

		public GetPunterDetailsChainedCommand(NameValue[] parameters) : base("GetPunterDetails")
		{
			this.username = parameters.GetValue("username");
			this.getPunterDetails =
				new GetPunterDetailsCommandV2(parameters.GetValue("iapiurl")).SetSessionToken(
					parameters.GetValue("sessionToken"));
		}
		#endregion

		#region Public Methods
		//Nothing to chain
		public override void Chain(IEnumerable<IChainedCommand> commands)
		{
		}

		protected override void execute(CancellationToken cancellationToken)
		{
			this.getPunterDetails.Execute();
		}
		#endregion

		#region IDisposable Methods

		// Protected implementation of Dispose pattern.
		protected override void Dispose(bool disposing)
		{
			// The isDisposed flag stops a second Dispose(true) from disposing the inner command
			// again, while base.Dispose still runs on every call.
			if (disposing && !this.isDisposed)
			{
				this.getPunterDetails.Dispose();
				this.isDisposed = true;
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
