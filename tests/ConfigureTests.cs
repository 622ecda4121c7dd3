using Xunit;

namespace Scenarios.Tests
{
	/// <summary>
	/// Configure's failure paths of the integration-API and retail scenarios: it returns false and
	/// logs the reason, before anything is sent.
	/// </summary>
	public class ConfigureTests
	{
		/// <summary>
		/// Shared parameter fragments; the test rows append to them or leave pieces out.
		/// </summary>
		private const string Url = "iapiurl=http://127.0.0.1:9/iapi";
		private const string Retail = "apiurl=http://127.0.0.1:9/retail username=u password=p";
		private const string Push = "Push.scheme=tcp Push.host=127.0.0.1 Push.port=9 Push.version=1 brokerId=1 User.language=en User.currency=GBP User.backPrices=3 User.layPrices=3";

		/// <summary>
		/// Parses the line with the same name=value splitting that Run uses.
		/// </summary>
		private static bool Configure(string scenario, string line)
		{
			return ExchangeFixture.Create(scenario).Configure(ExchangeFixture.Parameters(line));
		}

		/// <summary>
		/// The third value is the parameter each row leaves out. The two PlacePoolBet rows show
		/// that requestItem is required only when placePoolBet is true; with false, the next
		/// missing name reported is cancelPoolBet.
		/// </summary>
		[Theory]
		[InlineData("IAPI.ListCardsViaIAPI", Url + " userName=u password=p", "sessionToken")]
		[InlineData("IAPI.ListRacesWithCardIdsViaIAPI", Url, "url")]
		[InlineData("IAPI.GetProbablesWithPoolIdsViaIAPI", Url, "url")]
		[InlineData("IAPI.LogonViaIAPI", Url + " sessionToken=t username=u", "integrationPartnerId")]
		[InlineData("IAPI.PlacePoolBetViaIAPI", Url + " sessionToken=t placePoolBet=true", "requestItem")]
		[InlineData("IAPI.PlacePoolBetViaIAPI", Url + " sessionToken=t placePoolBet=false", "cancelPoolBet")]
		[InlineData("IAPI.PlaceOrdersViaIAPI", Url + " sessionToken=t channelInformation=c orderitem=[]", "currency")]
		[InlineData("IAPI.ChangeOrdersViaIAPI", Url + " sessionToken=t orderitem={}", "currency")]
		[InlineData("IAPI.CancelOrdersViaIAPI", Url + " orderitem=1", "sessionToken")]
		[InlineData("IAPI.GetOrderDetailsViaIAPI", Url + " sessionToken=t", "orderitem")]
		[InlineData("IAPI.ListOrdersChangedSinceViaIAPI", Url + " sessionToken=t", "orderitem")]
		[InlineData("IAPI.GetExchangePricesViaIAPI", "requestItem={}", "iapiurl")]
		[InlineData("IAPI.LodgeFundsViaIAPI", Url + " sessionToken=t", "requestItem")]
		[InlineData("IAPI.PlaceMultipleBetsViaIAPI", Url + " orderitem={}", "sessionToken")]
		[InlineData("IAPI.RequestMultipleBetsQuotationViaIAPI", Url + " sessionToken=t", "orderitem")]
		[InlineData("IAPI.GetMultipleBetDetailsViaIAPI", Url + " sessionToken=t", "orderId")]
		[InlineData("RetailAPI.PlaceOrdersViaAPI", "apiurl=http://127.0.0.1:9/retail username=u orderitem=[]", "password")]
		[InlineData("RetailAPI.ChangeOrdersViaAPI", "username=u password=p orderitem={}", "apiurl")]
		[InlineData("RetailAPI.CancelOrdersViaAPI", Retail, "orderitem")]
		[InlineData("AAPI.PushSimulateSlider", Push + " marketIds=201 sliderValues=2 runForSeconds=1 WaitMs.betweenSubscriptions=1", "WaitMs.beforeChangingDirection")]
		[InlineData("AAPI.PushSitOnMarkets", Push + " runForSeconds=1", "marketIds")]
		[InlineData("AAPI.PushPinger", Push + " Ping.frequencyInSeconds=1", "runForSeconds")]
		public void MissingRequiredParameterFailsConfigureNamingIt(string scenario, string line, string missing)
		{
			// Marked first so that only this Configure's log events are searched.
			var mark = LogCapture.Mark();
			Assert.False(Configure(scenario, line));
			// Either form passes. One is the missing-parameter message that names the parameter.
			// The other is a format error whose exception quotes the name, as GetValue's
			// KeyNotFoundException message does.
			Assert.Contains(LogCapture.EventsSince(mark), e => e.RenderedMessage.Contains("Parameter Missing Error Parameter '" + missing + "' is missing")
				|| (e.RenderedMessage.EndsWith("Parameter Format Error - Check Inputs") && e.ExceptionObject != null && e.ExceptionObject.Message.Contains("'" + missing + "'")));
		}

		/// <summary>
		/// Each row's values fail to parse or are refused: 12x, x and 1.5 as ids, truncated JSON,
		/// null, an array where an object is expected, yes and maybe as booleans, a marketIds list
		/// of ~, and zero durations or frequencies.
		/// </summary>
		[Theory]
		[InlineData("IAPI.CancelOrdersViaIAPI", Url + " sessionToken=t orderitem=12x")]
		[InlineData("IAPI.GetOrderDetailsViaIAPI", Url + " sessionToken=t orderitem=x")]
		[InlineData("IAPI.ListOrdersChangedSinceViaIAPI", Url + " sessionToken=t orderitem=1.5")]
		[InlineData("IAPI.GetMultipleBetDetailsViaIAPI", Url + " sessionToken=t orderId=x")]
		[InlineData("IAPI.ChangeOrdersViaIAPI", Url + " sessionToken=t currency=GBP orderitem={\"OrderId\":")]
		[InlineData("IAPI.PlaceOrdersViaIAPI", Url + " sessionToken=t currency=GBP channelInformation=c orderitem={\"SelectionId\":1}")]
		[InlineData("IAPI.PlaceMultipleBetsViaIAPI", Url + " sessionToken=t orderitem=null")]
		[InlineData("IAPI.GetExchangePricesViaIAPI", Url + " requestItem={\"marketIds\":[1],\"thresholdAmount\":{\"amount\":\"lots\"}}")]
		[InlineData("IAPI.LodgeFundsViaIAPI", Url + " sessionToken=t requestItem=[1]")]
		[InlineData("IAPI.PlacePoolBetViaIAPI", Url + " sessionToken=t placePoolBet=yes cancelPoolBet=false")]
		[InlineData("IAPI.LogonViaIAPI", Url + " sessionToken=t username=u integrationPartnerId=1 useRunTimeFeedInformation=maybe")]
		[InlineData("RetailAPI.PlaceOrdersViaAPI", Retail + " orderitem=[{\"marketId\":\"1\",\"selectionId\":\"2\",\"bettingType\":\"Exotic\",\"buyOrSell\":\"Buy\"}]")]
		[InlineData("RetailAPI.ChangeOrdersViaAPI", Retail + " orderitem=[]")]
		[InlineData("RetailAPI.CancelOrdersViaAPI", Retail + " orderitem={\"OrderId\":1}")]
		[InlineData("AAPI.PushSitOnMarkets", Push + " marketIds=201~x runForSeconds=1")]
		[InlineData("AAPI.PushSitOnMarkets", Push + " marketIds=201 runForSeconds=0")]
		[InlineData("AAPI.PushSimulateSlider", Push + " marketIds=~ sliderValues=2 runForSeconds=1 WaitMs.betweenSubscriptions=1 WaitMs.beforeChangingDirection=1")]
		[InlineData("AAPI.PushPinger", Push + " runForSeconds=1 Ping.frequencyInSeconds=0")]
		public void MalformedValueFailsConfigure(string scenario, string line)
		{
			// Only the false result is checked here, not the logged reason.
			Assert.False(Configure(scenario, line));
		}
	}
}
