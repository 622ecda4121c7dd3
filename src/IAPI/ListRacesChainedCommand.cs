/*
 * Resolves the race ids for the punter's cards as a step of a command chain. Chain takes the cards
 * from the ListCardsChainedCommand at index 2 of the chain. execute then calls ListRaces and maps
 * each card to a race id, which it exposes as RaceIds. Chain must run before execute, and the
 * ListCards step must already have executed.
 */
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListRaces.V2;
using Common;
using IAPI.Director;
using ServiceUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Scenarios.IAPI
{
	internal class ListRacesChainedCommand : ChainedCommand
	{
		#region Data Members
		private string username;

		private readonly ListRacesCommandV2 listRaces;
		private IEnumerable<CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListCards.V2.Card> cards;
		private Boolean isDisposed; // To detect if dispose has been called
		#endregion

		#region Properties

		public IEnumerable<long> RaceIds { get; private set; }
		#endregion

		#region Constructor and Destructor
		public ListRacesChainedCommand(NameValue[] parameters) : base("ListRaces")
		{
			this.username = parameters.GetValue("username");
			this.listRaces =
				new ListRacesCommandV2(parameters.GetValue("iapiurl")).SetSessionToken(
					parameters.GetValue("sessionToken"));
			if (parameters.ContainsKey("punterIpAddress")
			    && !string.IsNullOrWhiteSpace(parameters.GetValue("punterIpAddress")))
			{
				this.listRaces.SetPunterIPAddress(parameters.GetValue("punterIpAddress"));
			}
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// The third command in the chain is cast to ListCardsChainedCommand, so any other type
		/// there throws InvalidCastException. A null or empty response leaves cards empty.
		/// </summary>
		public override void Chain(IEnumerable<IChainedCommand> commands)
		{
			//Use cardids from ListCards for ListRaces
			var listCardsResponse = ((ListCardsChainedCommand)commands.ElementAt(2)).Response;
			this.cards = listCardsResponse != null && listCardsResponse.cards != null
				&& listCardsResponse.cards.Count() > 0
				? listCardsResponse.cards
				: Enumerable.Empty<CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListCards.V2.Card>();
		}

		protected override void execute(CancellationToken cancellationToken)
		{
			this.listRaces.Execute();
			var raceIdsList = new List<long>();
			// If ListRaces returns no races, execute throws and names the punter in the message,
			// and RaceIds is not set.
			if (this.listRaces.Response != null && this.listRaces.Response.races != null
			    && this.listRaces.Response.races.Count() > 0)
			{
				var cardsList = this.cards.ToList();
				cardsList.ForEach(card =>
				{
					var raceId = 0L;
					// A card's own raceId wins. Otherwise the earliest race by postTime that lists
					// this cardId is used. For example, a card with cardId 7 and raceId 0, with
					// races at 10:00 and 9:00 that both list card 7, gets the 9:00 race.
					if (card.raceId > 0)
					{
						raceId = card.raceId;
					}
					else
					{
						raceId =
							this.listRaces.Response.races.OrderBy(race => race.postTime)
								.Where(
									race =>
										race.cards != null &&
										race.cards.Where(subCard => subCard.cardId == card.cardId).Select(subCard => subCard.cardId).Count() > 0)
								.Select(race => race.raceId)
								.FirstOrDefault();
					}

					// FirstOrDefault yields 0 when no race lists the card, and this check drops
					// it. Cards that share a race each add the same id, so duplicates can appear.
					if (raceId > 0)
					{
						raceIdsList.Add(raceId);
					}
				});
			}
			else
			{
				throw new ArgumentException(String.Format("Punter {0}: No races were retrieved from ListRaces", username));
			}

			RaceIds = raceIdsList;
		}
		#endregion

		#region IDisposable Methods

		// Protected implementation of Dispose pattern.
		protected override void Dispose(bool disposing)
		{
			if (disposing && !this.isDisposed)
			{
				this.listRaces.Dispose();
				this.isDisposed = true;
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
