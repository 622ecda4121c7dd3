/*
 * Runs a lookup of one named tagged value for the punter as a step of a command chain. The
 * constructor builds a GetPunterTaggedValueCommandV2 from the iapiurl and sessionToken parameters
 * and the given name. execute runs it, and Dispose releases it once. Chain takes no input from the
 * other commands.
 */
using Common;
using IAPI.Director;
using ServiceUtilities;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Scenarios.IAPI
{
	internal class GetPunterTaggedValueChainedCommand : ChainedCommand
	{
		#region Data Members
		private string username;

		private readonly GetPunterTaggedValueCommandV2 getPunterTaggedValue;
		private Boolean isDisposed; // To detect if dispose has been called
		#endregion

		public GetPunterTaggedValueChainedCommand(NameValue[] parameters,string taggedValueName) : base("GetPunterTaggedValue")
		{
			this.username = parameters.GetValue("username");
			// The tagged value name comes from the constructor argument, not from the parameter
			// array.
			this.getPunterTaggedValue =
				new GetPunterTaggedValueCommandV2(parameters.GetValue("iapiurl")).SetSessionToken(
					parameters.GetValue("sessionToken")).SetName(taggedValueName);
		}

		#region Public Methods
		//Nothing to chain
		public override void Chain(IEnumerable<IChainedCommand> commands)
		{
		}

		protected override void execute(CancellationToken cancellationToken)
		{
			this.getPunterTaggedValue.Execute();
		}
		#endregion
		
		#region IDisposable Methods

		// Protected implementation of Dispose pattern.
		protected override void Dispose(bool disposing)
		{
			if (disposing && !this.isDisposed)
			{
				this.getPunterTaggedValue.Dispose();
				this.isDisposed = true;
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
