/*
 * Cancels the pool bets placed earlier in the same chain of commands. The constructor always reads
 * the endpoint, but it builds the cancel command, session token and wait only when "cancelPoolBet"
 * is true. Chain waits, takes the ticket serial numbers from the first command's response, looks
 * up each bet id through GetPoolBetDetails with retries, and loads the ids into the cancel
 * request. execute then sends that request, so it depends on Chain having run and found at least
 * one id. Failures in execute are logged, not rethrown.
 */
using Common;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.CancelPoolBets.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetPoolBetDetails.V2;
using IAPI.Director;
using ServiceUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Scenarios.IAPI
{
	internal class CancelPoolBetChainedCommand : ChainedCommand
	{
		private readonly CancelPoolBetsCommandV2 cancelPoolBet;
		private string url;
		private readonly string sessionToken;
		private IEnumerable<long> poolBetIds;

		private bool perform;
		private TimeSpan sleepDuration;
		public CancelPoolBetChainedCommand(NameValue[] parameters) : base("CancelPoolBet")
		{
			url = parameters.GetValue("iapiurl");

			perform = Convert.ToBoolean(parameters.GetValue("cancelPoolBet"));

			if (perform)
			{
				cancelPoolBet = new CancelPoolBetsCommandV2(url);
				sessionToken = parameters.GetValue("sessionToken");
				// The value is read as seconds, so "90" waits 90 seconds. Without the key the wait
				// is one minute.
				sleepDuration = parameters.ContainsKey("cancelPoolBetsSleepS") ? TimeSpan.FromSeconds(Convert.ToDouble(parameters.GetValue("cancelPoolBetsSleepS"))) : TimeSpan.FromMinutes(1);
			}
		}

		protected override bool Perform
		{
			get
			{
				return perform;
			}
		}

		public override void Chain(IEnumerable<IChainedCommand> commands)
		{
			if (perform)
			{
				Thread.Sleep(sleepDuration);
				// The first command in the list must be a PlacePoolBetChainedCommand; any other
				// type makes this cast throw InvalidCastException.
				var placeResponse = ((PlacePoolBetChainedCommand)commands.ElementAt(0)).Response;

				string[] sns = (placeResponse != null && placeResponse.poolBets != null) ? placeResponse.poolBets.Select(p => p.ticketSerialNumber).ToArray() : Enumerable.Empty<string>().ToArray();

				// poolBetIds is a deferred query. The Count, ToArray and log joins below each
				// enumerate it again, calling getPoolBetId once more per serial number. Lookups
				// that gave up return 0 and are dropped here.
				poolBetIds = sns.Count() > 0 ? sns.Select(s => getPoolBetId(s)).Where(id => id > 0) : Enumerable.Empty<long>();

				if (poolBetIds.Count() > 0)
				{
					cancelPoolBet.SetRequestObject(new CancelPoolBetsRequest()
					{
						sessionToken = sessionToken,
						poolBetIds = poolBetIds.ToArray(),
					});
				}
				else
				{
					log.ErrorFormat("Cancel can not proceed - Serial Numbers [{0}] Pool Bet Ids [{1}]", string.Join(",", sns), string.Join(",", poolBetIds));
					// With perform cleared, Perform reports false for the rest of this instance's
					// life.
					perform = false;
				}
			}
		}

		/// <summary>
		/// Returns the bet id, or 0 after giving up. retryCount is checked and then incremented, so
		/// calls with counts 0 to 3 make requests and the call with 4 returns 0. That is at most
		/// four attempts, 5 seconds apart.
		/// </summary>
		private long getPoolBetId(string ticketSerialNumber, int retryCount = 0)
		{
			if (retryCount > 3)
			{
				log.ErrorFormat("Failed to get pool bet details for pool bet with serial number {0}", ticketSerialNumber);
				return 0;
			}

			retryCount++;
			try
			{
				using (var getPoolBetDetails = new GetPoolBetDetailsCommandV2(url))
				{
					getPoolBetDetails
						.SetSessionToken(sessionToken)
						.SetTicketSerialNumber(ticketSerialNumber)
						
					.Execute();

					// A non-zero return code, a missing response or a zero id all count as
					// failures and are retried.
					if (getPoolBetDetails.ReturnCode != 0 || getPoolBetDetails.Response == null || getPoolBetDetails.Response.poolBetId == 0)
					{
						Thread.Sleep(5000);
						return getPoolBetId(ticketSerialNumber, retryCount);
					}

					return getPoolBetDetails.Response.poolBetId;
				}
			}
			catch (Exception)
			{
				Thread.Sleep(5000);
				return getPoolBetId(ticketSerialNumber, retryCount);
			}
		}

		protected override void execute(CancellationToken cancellationToken)
		{
			try
			{
				cancelPoolBet.Execute();

				if (cancelPoolBet.ReturnCode != 0)
				{
					log.ErrorFormat("CancelPoolBet for Pool Bet Ids {0} failed for {1}", string.Join(", ", poolBetIds), cancelPoolBet.ReturnCode.ToString());
				}
			}
			catch (Exception ex)
			{
				log.Error(string.Format("CancelPoolBet for Pool Bet Ids {0} failed", string.Join(", ", poolBetIds)), ex);
			}
		}

		private bool isDisposed;
		/// <summary>
		/// isDisposed stops cancelPoolBet being disposed twice. The base Dispose is called on every
		/// path.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && !isDisposed)
			{
				// get rid of managed resources
				if (cancelPoolBet != null)
					cancelPoolBet.Dispose();

				isDisposed = true;
			}

			base.Dispose(disposing);
		}
	}
}
