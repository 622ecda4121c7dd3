/*
 * Runs a card listing as a step of a command chain and keeps the result for later steps. The
 * constructor builds a ListCardsCommandV2 from iapiurl and sessionToken, adding the punter IP when
 * one is given. execute runs it and copies the response into Response.
 * ListRacesChainedCommand.Chain reads that response from the chain.
 */
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListCards.V2;
using Common;
using IAPI.Director;
using ServiceUtilities;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Scenarios.IAPI
{
	internal class ListCardsChainedCommand : ChainedCommand
	{
		#region Data Members
		private string username;

		private readonly ListCardsCommandV2 listCards;
		private Boolean isDisposed; // To detect if dispose has been called
		#endregion

		#region Properties
		public ListCardsResponse Response { get; private set; }
		#endregion

		#region Constructor and Destructor
		public ListCardsChainedCommand(NameValue[] parameters) : base("ListCards")
		{
			this.username = parameters.GetValue("username");

			this.listCards =
				new ListCardsCommandV2(parameters.GetValue("iapiurl")).SetSessionToken(parameters.GetValue("sessionToken"));
			// The IP is set only when the key exists and its value is not blank, so an empty
			// punterIpAddress leaves the command's default in place.
			if (parameters.ContainsKey("punterIpAddress")
			    && !string.IsNullOrWhiteSpace(parameters.GetValue("punterIpAddress")))
			{
				this.listCards.SetPunterIPAddress(parameters.GetValue("punterIpAddress"));
			}
		}
		#endregion

		#region Public Methods
		public override void Chain(IEnumerable<IChainedCommand> commands)
		{
			//Nothing to chain
		}

		protected override void execute(CancellationToken cancellationToken)
		{
			this.listCards.Execute();
			// Response stays null until execute has run, so later chain steps must run after this
			// one.
			Response = this.listCards.Response;
		}
		#endregion		
		
		#region IDisposable Methods

		// Protected implementation of Dispose pattern.
		protected override void Dispose(bool disposing)
		{
			if (disposing && !this.isDisposed)
			{
				this.listCards.Dispose();
				this.isDisposed = true;
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
