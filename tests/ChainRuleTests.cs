/*
 * Checks how the chained and cached integration-API scenarios behave. A Logon run goes on past
 * commands that fail, while PlacePoolBet stops at its first failure and skips commands switched
 * off. A cancel with no serial numbers is never sent, and a refused cancel is logged with its
 * return code. ListRacesWithCardIds reuses its card ids until its cache is older than fifteen
 * minutes. Each test runs a scenario and then reads the exchange's recorded calls and the log
 * lines captured since its mark.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Scenarios.Tests
{
	/// <summary>
	/// The rules that the chained and cached integration-API scenarios rest on.
	/// </summary>
	public class ChainRuleTests
	{
		/// <summary>
		/// The leading space lets it be appended straight after the url parameter.
		/// </summary>
		private const string Punter1 = " sessionToken=session-punter1";

		[Fact]
		public void LogonGoesOnPastCommandsThatFindNoRaces()
		{
			using (var exchange = new ExchangeFixture())
			{
				// With no cards, ListRaces and GetRaces find nothing, yet all thirteen calls are
				// still made.
				exchange.State.Cards.Clear();
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("IAPI.LogonViaIAPI", exchange.Iapi + Punter1 + " username=punter1 integrationPartnerId=1"));

				var log = LogCapture.Since(mark);
				Assert.Contains(log, m => m.EndsWith("Exception doing ListRaces"));
				Assert.Contains(log, m => m.EndsWith("Exception doing GetRaces"));
				Assert.Equal(13, exchange.Calls.Length);
				// With no race found, pool and card id 0 are sent and the exchange answers
				// NotFound.
				Assert.Equal("GetProbables partner 1 pools [0] -> NotFound", exchange.Calls[10].ToString());
				Assert.Equal("GetWillPays punter1 cards [0] -> NotFound", exchange.Calls[11].ToString());
				Assert.Equal("GetBalance", exchange.Calls[12].Api);
			}
		}

		[Fact]
		public void PlacePoolBetStopsAtAFailingCommand()
		{
			var mark = LogCapture.Mark();

			// No fixture is started here, so the post to this address fails and PlacePoolBet
			// throws.
			Assert.True(ExchangeFixture.Run("IAPI.PlacePoolBetViaIAPI", "iapiurl=http://127.0.0.1:9/iapi" + Punter1
				+ " placePoolBet=true cancelPoolBet=true requestItem={\"poolBets\":[{\"poolId\":1121,\"stake\":5}],\"totalStakePoolCurrency\":5}"));

			var log = LogCapture.Since(mark);
			Assert.Contains(log, m => m.Contains("Id: PlacePoolBet Complete. Success no"));
			Assert.Contains(log, m => m.EndsWith("Exception doing PlacePoolBet"));
			// Nothing after the failed PlacePoolBet is logged.
			Assert.DoesNotContain(log, m => m.Contains("CancelPoolBet") || m.Contains("GetBalance"));
		}

		[Fact]
		public void CommandsWhosePerformIsFalseAreSkipped()
		{
			using (var exchange = new ExchangeFixture())
			{
				Assert.True(ExchangeFixture.Run("IAPI.PlacePoolBetViaIAPI", exchange.Iapi + Punter1 + " placePoolBet=false cancelPoolBet=false"));

				// With both switches false, only the closing GetBalance remains.
				Assert.Equal("GetBalance", Assert.Single(exchange.Calls).Api);
			}
		}

		[Fact]
		public void ARejectedPoolBetLeavesNothingToCancel()
		{
			using (var exchange = new ExchangeFixture())
			{
				var mark = LogCapture.Mark();

				// The total of 6 does not match the stake of 5. The exchange records only
				// PlacePoolBets and GetBalance, so no serial numbers come back and CancelPoolBets
				// is never called.
				Assert.True(ExchangeFixture.Run("IAPI.PlacePoolBetViaIAPI", exchange.Iapi + Punter1
					+ " placePoolBet=true cancelPoolBet=true cancelPoolBetsSleepS=0 requestItem={\"poolBets\":[{\"poolId\":1121,\"stake\":5}],\"totalStakePoolCurrency\":6}"));

				Assert.Equal(new[] { "PlacePoolBets", "GetBalance" }, exchange.Calls.Select(c => c.Api));
				Assert.Contains(LogCapture.Since(mark), m => m.StartsWith("Cancel can not proceed - Serial Numbers []"));
			}
		}

		[Fact]
		public async Task ACancelRefusedAfterTheOffIsLoggedWithItsReturnCode()
		{
			using (var exchange = new ExchangeFixture())
			{
				// Run on a background task so the race can be changed during the 2-second sleep
				// before the cancel.
				var run = Task.Run(() => ExchangeFixture.Run("IAPI.PlacePoolBetViaIAPI", exchange.Iapi + Punter1
					+ " placePoolBet=true cancelPoolBet=true cancelPoolBetsSleepS=2 requestItem={\"poolBets\":[{\"poolId\":1131,\"stake\":5}],\"totalStakePoolCurrency\":5}"));
				SpinWait.SpinUntil(() => exchange.Calls.Any(c => c.Api == "PlacePoolBets"), TimeSpan.FromSeconds(10));
				// Changed under the State lock after PlacePoolBets is seen, so the later cancel is
				// refused with MarketNotActive.
				lock (exchange.State)
					exchange.State.Races.Single(r => r.RaceId == 113).RaceStatus = 2;
				Assert.True(await run);

				Assert.Equal("CancelPoolBets punter1 1001 MarketNotActive -> MarketNotActive", exchange.Calls.Single(c => c.Api == "CancelPoolBets").ToString());
				Assert.Contains(LogCapture.Events(), e => e.RenderedMessage == "CancelPoolBet for Pool Bet Ids 1001 failed for MarketNotActive");
				// 1000 less the stake of 5 gives 995, because the refused cancel refunds nothing.
				Assert.Equal(995m, exchange.Punter("punter1").Balance);
			}
		}

		[Fact]
		public void ListRacesWithCardIdsReusesTheCardIdsForFifteenMinutes()
		{
			using (var exchange = new ExchangeFixture())
			{
				var parameters = "url=" + exchange.Url + "/iapi";
				// Reflection reaches the private static cache field, which outlives each run.
				// Setting its CreateTime 16 minutes back makes the next run treat the cache as
				// stale.
				var cards = typeof(IAPI.ListRacesWithCardIdsViaIAPI).GetField("cards", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				var createTime = cards.GetType().GetProperty("CreateTime");
				createTime.SetValue(cards, DateTime.UtcNow.AddMinutes(-16));

				ExchangeFixture.Run("IAPI.ListRacesWithCardIdsViaIAPI", parameters);
				ExchangeFixture.Run("IAPI.ListRacesWithCardIdsViaIAPI", parameters);
				createTime.SetValue(cards, DateTime.UtcNow.AddMinutes(-16));
				ExchangeFixture.Run("IAPI.ListRacesWithCardIdsViaIAPI", parameters);

				// The first run fetches cards, the second reuses them, and after aging the cache
				// again the third fetches them anew.
				Assert.Equal(new[] { "ListCards", "ListRaces", "ListRaces", "ListCards", "ListRaces" }, exchange.Calls.Select(c => c.Api));
				Assert.All(exchange.Calls.Where(c => c.Api == "ListRaces"), c => Assert.StartsWith("cards [11,12,13]", c.Detail));
			}
		}
	}
}
