/*
 * Each test runs a retail scenario through ExchangeFixture.Run as punter2, passing the order text
 * as orderitem. It then checks the order objects held in exchange.State and the punter's balance.
 * Tests that act on an existing order first place one directly with State.PlaceOrder, and the out
 * order is the same object later read back. The balances fit a start of 500: a Sell of 10 at 6.0
 * holds 10 × (6.0 − 1) = 50, giving 450, and a back order holds its stake.
 */
using Xunit;

namespace Scenarios.Tests
{
	/// <summary>
	/// One test a retail secure-service scenario, run against the stand-in exchange.
	/// </summary>
	public class RetailScenarioTests
	{
		/// <summary>
		/// A leading space separates this from exchange.Retail.
		/// </summary>
		private const string Punter2 = " username=punter2 password=secret2";

		[Fact]
		public void PlaceOrdersStoresTheOrdersForThatUser()
		{
			using (var exchange = new ExchangeFixture())
			{
				// orderitem is a JSON array with one order; "Sell" appears on the stored order as
				// polarity false.
				Assert.True(ExchangeFixture.Run("RetailAPI.PlaceOrdersViaAPI", exchange.Retail + Punter2
					+ " orderitem=[{\"marketId\":\"202\",\"selectionId\":\"2022\",\"odds\":6.0,\"stake\":10,\"ticketReturns\":60,\"bettingType\":\"Win\",\"buyOrSell\":\"Sell\",\"retailBetId\":77}]"));

				var order = Assert.Single(exchange.State.Orders);
				// One tuple comparison checks all six stored fields at once.
				Assert.Equal(("punter2", 2022L, false, 6.0m, 10m, 77L), (order.username, order.selectionId, order.polarity, order.price, order.stake, order.retailBetId));
				Assert.Equal(450m, exchange.Punter("punter2").Balance);
			}
		}

		[Fact]
		public void ChangeOrdersChangesThatOrder()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.State.PlaceOrder(exchange.Punter("punter2"), 2022, true, 6.0m, 10m, 0, out var order);

				// DeltaStake -4 takes the stake from 10 to 6, so 6 is held and the balance is 500
				// − 6 = 494.
				Assert.True(ExchangeFixture.Run("RetailAPI.ChangeOrdersViaAPI", exchange.Retail + Punter2 + " orderitem={\"OrderId\":" + order.orderId + ",\"Price\":6.4,\"DeltaStake\":-4}"));

				Assert.Equal((6.4m, 6m), (order.price, order.stake));
				Assert.Equal(494m, exchange.Punter("punter2").Balance);
			}
		}

		[Fact]
		public void CancelOrdersCancelsThatOrder()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.State.PlaceOrder(exchange.Punter("punter2"), 2022, true, 6.0m, 10m, 0, out var order);

				Assert.True(ExchangeFixture.Run("RetailAPI.CancelOrdersViaAPI", exchange.Retail + Punter2 + " orderitem=" + order.orderId));

				Assert.Equal("Cancelled", order.status);
				// Cancelling releases the whole held stake back to 500.
				Assert.Equal(500m, exchange.Punter("punter2").Balance);
			}
		}

		[Fact]
		public void AWrongPasswordIsRejectedAndTheScenarioLogsIt()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.State.PlaceOrder(exchange.Punter("punter2"), 2022, true, 6.0m, 10m, 0, out var order);
				var mark = LogCapture.Mark();

				// Run still returns true: the rejected call is logged, not surfaced as a failed
				// run.
				Assert.True(ExchangeFixture.Run("RetailAPI.CancelOrdersViaAPI", exchange.Retail + " username=punter2 password=wrong orderitem=" + order.orderId));

				// The order is untouched by the rejected call.
				Assert.Equal("Active", order.status);
				Assert.Contains(LogCapture.Since(mark), m => m.EndsWith("Exception doing Cancel Orders Via API"));
			}
		}
	}
}
