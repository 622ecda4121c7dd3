/*
 * Gives one test to each integration-API scenario against a fresh ExchangeFixture. Each test runs
 * the scenario through ExchangeFixture.Run and then checks the calls the exchange recorded, in
 * their ToString form "Api detail -> ReturnCode", or checks what changed in the fixture's State:
 * orders, bets and balances. Several tests seed State directly with PlaceOrder or ChangeOrder
 * first, so the scenario acts on a known order. Metric lines come from DbUtil.RecordApiMetric,
 * which writes them to the log.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace Scenarios.Tests
{
	/// <summary>
	/// One test a integration-API scenario, run against the stand-in exchange: what it asked of the
	/// exchange and what it changed there.
	/// </summary>
	public class IapiScenarioTests
	{
		/// <summary>
		/// Unlike the constant in ChainRuleTests this has no leading space, so callers add " "
		/// before it.
		/// </summary>
		private const string Punter1 = "sessionToken=session-punter1";

		[Fact]
		public void ListCardsAnswersThePuntersCardsAndRecordsTheMetric()
		{
			using (var exchange = new ExchangeFixture())
			{
				var mark = LogCapture.Mark();
				Assert.True(ExchangeFixture.Run("IAPI.ListCardsViaIAPI", exchange.Iapi + " userName=punter1 password=secret1 " + Punter1));

				// Assert.Single also proves that exactly one call was made.
				var call = Assert.Single(exchange.Calls);
				Assert.Equal("ListCards punter1 cards [11,12,13] -> Ok", call.ToString());
				// DbUtil.RecordApiMetric logs "Metric" followed by the API name.
				Assert.Contains(LogCapture.Since(mark), m => m.Contains("Metric ListCards"));
			}
		}

		[Fact]
		public void ListRacesNoCardIdsAsksForEveryRace()
		{
			using (var exchange = new ExchangeFixture())
			{
				var mark = LogCapture.Mark();
				Assert.True(ExchangeFixture.Run("IAPI.ListRacesNoCardIdsViaIAPI", "url=" + exchange.Url + "/iapi"));

				// No card ids are sent, so all six races come back.
				Assert.Equal("ListRaces partner 1 cards all races [111,112,113,121,122,131] -> Ok", Assert.Single(exchange.Calls).ToString());
				Assert.Contains(LogCapture.Since(mark), m => m.Contains("Metric ListRaces"));
			}
		}

		[Fact]
		public void GetProbablesAsksForPoolsOfARaceOfTheOpenCardWithTheLatestPostTime()
		{
			using (var exchange = new ExchangeFixture())
			{
				var mark = LogCapture.Mark();
				Assert.True(ExchangeFixture.Run("IAPI.GetProbablesWithPoolIdsViaIAPI", "url=" + exchange.Url + "/iapi"));

				var calls = exchange.Calls.Select(c => c.Api + " " + c.Detail).ToArray();
				// The second call asks only for card 11's races.
				Assert.Equal("ListRaces cards [11] races [111,112,113]", calls[1]);
				var probables = exchange.Calls.Last();
				Assert.Equal("GetProbables", probables.Api);
				Assert.Equal(Calvirio.Api.ReturnCode.Ok, probables.ReturnCode);
				var pools = exchange.State.Cards.Single(c => c.CardId == 11).Races.SelectMany(r => r.Pools).Select(p => p.PoolId.ToString());
				// Strips "pools [" and "]" from a detail such as "pools [a,b]", then requires each
				// id to be a pool of one of card 11's races.
				Assert.All(probables.Detail.Substring("pools [".Length).TrimEnd(']').Split(','), id => Assert.Contains(id, pools));
				Assert.Contains(LogCapture.Since(mark), m => m.Contains("Metric GetProbables"));
			}
		}

		[Fact]
		public async Task GetProbablesRunsConcurrentlyWhileTheHostReinitialisesItsCache()
		{
			using (var exchange = new ExchangeFixture())
			{
				// A field-like event is stored in a private static field of the same name, so
				// reflection can read its handler delegate and raise it as the host would; ?.
				// allows for no subscriber.
				var field = typeof(ServiceUtilities.Globals).GetField("ReInitialise", BindingFlags.NonPublic | BindingFlags.Static);
				Action reInitialise = () => ((EventHandler)field.GetValue(null))?.Invoke(null, EventArgs.Empty);
				// Eight tasks of 50 runs each make the 400 GetProbables calls counted at the end.
				var runs = Enumerable.Range(0, 8).Select(_ => Task.Run(() =>
				{
					for (var i = 0; i < 50; i++)
						ExchangeFixture.Run("IAPI.GetProbablesWithPoolIdsViaIAPI", "url=" + exchange.Url + "/iapi");
				})).ToArray();
				// Raised over and over while any run is still going, so cache rebuilds interleave
				// with the scenarios' reads.
				while (!runs.All(r => r.IsCompleted))
					reInitialise();
				await Task.WhenAll(runs);
				// Left empty, as the other GetProbables test expects.
				reInitialise();

				// Every run reached GetProbables despite the rebuilds.
				Assert.Equal(400, exchange.Calls.Count(c => c.Api == "GetProbables"));
			}
		}

		[Fact]
		public void LogonMakesItsThirteenCallsInOrderOnTheEarliestOpenRace()
		{
			using (var exchange = new ExchangeFixture())
			{
				Assert.True(ExchangeFixture.Run("IAPI.LogonViaIAPI", exchange.Iapi + " " + Punter1 + " username=punter1 integrationPartnerId=1"));

				// Compared element by element, so both the order and the count of all thirteen
				// calls are fixed.
				Assert.Equal(new[]
				{
					"GetPunterDetails punter1 GBP 1000 -> Ok",
					"GetPunterTaggedValue punter1 BRISATO.Preferences=odds=decimal -> Ok",
					"ListCards punter1 cards [11,12,13] -> Ok",
					"ListRaces punter1 cards all races [111,112,113,121,122,131] -> Ok",
					"GetRaces punter1 races [112,121,131] found [112,121,131] -> Ok",
					"GetPunterTaggedValue punter1 BRISATO.HomeTracks=12 -> Ok",
					"GetPunterTaggedValue punter1 BRISATO.MyTracks=12,13 -> Ok",
					"GetPunterTaggedValue punter1 BRISATO.Preferences=odds=decimal -> Ok",
					"ListGenericTaggedValues anonymous HealthCheckTest matched 1 -> Ok",
					"ListGenericTaggedValues anonymous DailyMessage.%.Today matched 2 -> Ok",
					"GetProbables partner 1 pools [1212] -> Ok",
					"GetWillPays punter1 cards [12] -> Ok",
					"GetBalance punter1 GBP 1000 -> Ok"
				}, exchange.Calls.Select(c => c.ToString()));
			}
		}

		[Fact]
		public void PlacePoolBetPlacesLooksUpCancelsAndRefunds()
		{
			using (var exchange = new ExchangeFixture())
			{
				// Stakes of 5 and 3 add up to the stated total of 8. The 0.1 is
				// cancelPoolBetsSleepS, the pause before the cancel.
				Assert.True(ExchangeFixture.Run("IAPI.PlacePoolBetViaIAPI", exchange.Iapi + " " + Punter1
					+ " placePoolBet=true cancelPoolBet=true cancelPoolBetsSleepS=0.1"
					+ " requestItem={\"poolBets\":[{\"poolId\":1121,\"selections\":\"2\",\"stake\":5},{\"poolId\":1212,\"selections\":\"1\",\"stake\":3}],\"totalStakePoolCurrency\":8}"));

				var calls = exchange.Calls.Select(c => c.ToString()).ToArray();
				// Ids 1001 and 1002 are given in request order, and 1000 − 5 − 3 = 992.
				Assert.Equal("PlacePoolBets punter1 pool bet 1001 TSN1001 5 on pool 1121,pool bet 1002 TSN1002 3 on pool 1212 balance 992 -> Ok", calls[0]);
				Assert.Contains("GetPoolBetDetails punter1 ticket TSN1002 pool bet 1002 Placed -> Ok", calls);
				// The cancel is second to last, and the final GetBalance shows the full 1000
				// refunded.
				Assert.Equal("CancelPoolBets punter1 1001 cancelled,1002 cancelled -> Ok", calls[calls.Length - 2]);
				Assert.Equal("GetBalance punter1 GBP 1000 -> Ok", calls.Last());
				Assert.All(exchange.State.PoolBets, b => Assert.Equal("Cancelled", b.status));
			}
		}

		[Fact]
		public void PlaceOrdersStoresTheOrdersWithNewIds()
		{
			using (var exchange = new ExchangeFixture())
			{
				Assert.True(ExchangeFixture.Run("IAPI.PlaceOrdersViaIAPI", exchange.Iapi + " " + Punter1 + " currency=GBP channelInformation=APP"
					+ " orderitem=[{\"SelectionId\":2011,\"BackBet\":true,\"Price\":3.0,\"Stake\":10},{\"SelectionId\":2021,\"BackBet\":false,\"Price\":2.02,\"Stake\":20}]"));

				// Assert.Collection checks both the count and the order of the stored orders.
				Assert.Collection(exchange.State.Orders,
					o => Assert.Equal((1001L, 2011L, true, 3.0m, 10m), (o.orderId, o.selectionId, o.polarity, o.price, o.stake)),
					o => Assert.Equal((1002L, 2021L, false, 2.02m, 20m), (o.orderId, o.selectionId, o.polarity, o.price, o.stake)));
				// The back order takes its stake of 10 and the lay order takes 20 × 1.02 = 20.4,
				// so the balance is 1000 − 10 − 20.4 = 969.6.
				Assert.Equal(1000m - 10m - 20m * 1.02m, exchange.Punter("punter1").Balance);
			}
		}

		[Fact]
		public void ChangeOrdersChangesThePriceAndTheStake()
		{
			using (var exchange = new ExchangeFixture())
			{
				// The out order is the stored object itself, so the assertions below see the
				// scenario's changes on it.
				exchange.State.PlaceOrder(exchange.Punter("punter1"), 2011, true, 3.0m, 10m, 0, out var order);

				Assert.True(ExchangeFixture.Run("IAPI.ChangeOrdersViaIAPI", exchange.Iapi + " " + Punter1 + " currency=GBP orderitem={\"OrderId\":" + order.orderId + ",\"Price\":3.2,\"DeltaStake\":5}"));

				// The stake is 10 + 5 = 15, and 1000 − 15 = 985.
				Assert.Equal((3.2m, 15m), (order.price, order.stake));
				Assert.Equal(985m, exchange.Punter("punter1").Balance);
			}
		}

		[Fact]
		public void CancelOrdersCancelsTheOrderAndReleasesItsStake()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.State.PlaceOrder(exchange.Punter("punter1"), 2021, false, 2.5m, 20m, 0, out var order);

				Assert.True(ExchangeFixture.Run("IAPI.CancelOrdersViaIAPI", exchange.Iapi + " " + Punter1 + " orderitem=" + order.orderId));

				Assert.Equal("Cancelled", order.status);
				// The balance is back at 1000, so whatever PlaceOrder took for this order has been
				// released.
				Assert.Equal(1000m, exchange.Punter("punter1").Balance);
			}
		}

		[Fact]
		public void GetOrderDetailsReturnsThatOrder()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.State.PlaceOrder(exchange.Punter("punter1"), 2011, true, 3.0m, 10m, 0, out var order);

				Assert.True(ExchangeFixture.Run("IAPI.GetOrderDetailsViaIAPI", exchange.Iapi + " " + Punter1 + " orderitem=" + order.orderId));

				Assert.Equal("GetOrderDetails punter1 order 1001 Active 10@3.0 -> Ok", Assert.Single(exchange.Calls).ToString());
			}
		}

		[Fact]
		public void ListOrdersChangedSinceReturnsTheOrdersChangedAfterThatNumber()
		{
			using (var exchange = new ExchangeFixture())
			{
				var punter = exchange.Punter("punter1");
				exchange.State.PlaceOrder(punter, 2011, true, 3.0m, 10m, 0, out var first);
				exchange.State.PlaceOrder(punter, 2012, true, 4.5m, 10m, 0, out var second);
				exchange.State.ChangeOrder(punter, first.orderId, 3.1m, 0);

				// The second order's sequence number is 2 (as the call shows). The later change
				// gives order 1001 a higher one, so only 1001 is listed.
				Assert.True(ExchangeFixture.Run("IAPI.ListOrdersChangedSinceViaIAPI", exchange.Iapi + " " + Punter1 + " orderitem=" + second.sequenceNumber));

				Assert.Equal("ListOrdersChangedSince punter1 since 2 orders [1001] -> Ok", Assert.Single(exchange.Calls).ToString());
			}
		}

		[Fact]
		public void GetExchangePricesFindsTheMarketsByClassifierAndType()
		{
			using (var exchange = new ExchangeFixture())
			{
				Assert.True(ExchangeFixture.Run("IAPI.GetExchangePricesViaIAPI", exchange.Iapi
					+ " requestItem={\"integrationPartnerId\":1,\"currency\":\"GBP\",\"eventClassifierId\":7,\"marketType\":1,\"thresholdAmount\":{\"amount\":30,\"currency\":\"GBP\"},\"numberForPricesRequired\":1}"));

				// Markets 201 and 202 match classifier 7 and market type 1.
				Assert.Equal("GetExchangePrices partner 1 markets [201,202] -> Ok", Assert.Single(exchange.Calls).ToString());
			}
		}

		[Fact]
		public void LodgeFundsRaisesTheBalance()
		{
			using (var exchange = new ExchangeFixture())
			{
				Assert.True(ExchangeFixture.Run("IAPI.LodgeFundsViaIAPI", exchange.Iapi + " " + Punter1 + " requestItem={\"amount\":{\"amount\":250,\"currency\":\"GBP\"}}"));

				// 1000 + 250 = 1250.
				Assert.Equal(1250m, exchange.Punter("punter1").Balance);
			}
		}

		[Fact]
		public void PlaceMultipleBetsStoresTheBetAndTakesTheStake()
		{
			using (var exchange = new ExchangeFixture())
			{
				Assert.True(ExchangeFixture.Run("IAPI.PlaceMultipleBetsViaIAPI", exchange.Iapi + " " + Punter1 + " orderitem={\"multipleBets\":[{\"selectionIds\":[2011,2021],\"stake\":10}]}"));

				var bet = Assert.Single(exchange.State.MultipleBets);
				Assert.Equal((6.0m, 10m), (bet.price, bet.stake));
				// The stake of 10 is taken, leaving 990.
				Assert.Equal(990m, exchange.Punter("punter1").Balance);
			}
		}

		[Fact]
		public void RequestMultipleBetsQuotationPricesTheLegs()
		{
			using (var exchange = new ExchangeFixture())
			{
				Assert.True(ExchangeFixture.Run("IAPI.RequestMultipleBetsQuotationViaIAPI", exchange.Iapi + " " + Punter1 + " orderitem={\"selectionIds\":[2012,2022]}"));

				Assert.Equal("RequestMultipleBetQuotation punter1 legs [2012,2022] price 27.00 -> Ok", Assert.Single(exchange.Calls).ToString());
			}
		}

		[Fact]
		public void GetMultipleBetDetailsReturnsThatBet()
		{
			using (var exchange = new ExchangeFixture())
			{
				// Its result is not asserted; this run only creates bet 1001 with a stake of 4.
				ExchangeFixture.Run("IAPI.PlaceMultipleBetsViaIAPI", exchange.Iapi + " " + Punter1 + " orderitem={\"multipleBets\":[{\"selectionIds\":[2011,2012],\"stake\":4}]}");

				Assert.True(ExchangeFixture.Run("IAPI.GetMultipleBetDetailsViaIAPI", exchange.Iapi + " " + Punter1 + " orderId=1001"));

				// Last is used because the placing call was recorded first.
				Assert.Equal("GetMultipleBetDetails punter1 multiple 1001 4@13.50 -> Ok", exchange.Calls.Last().ToString());
			}
		}
	}
}
