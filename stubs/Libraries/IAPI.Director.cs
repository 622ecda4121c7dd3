// Stand-in for the maker's integration-API (IAPI) client commands, which can't be had: each command
// posts its request object as JSON to {iapiurl}/{api} (ServiceUtilities.Command) and reads back the
// response and its return code; the fluent setters fill the request object.
using System.Linq;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.AddPunterTaggedValue.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.CancelOrders.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.CancelPoolBets.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ChangeOrders.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.EstablishSession.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetBalance.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetExchangePrices.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetMultipleBetDetails.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetOrderDetails.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetPoolBetDetails.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetProbables.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetPunterTaggedValue.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetRaces.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetWillPays.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListCards.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListGenericTaggedValues.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListOrdersChangedSince.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListPools.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListRaces.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlaceMultipleBets.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlaceOrders.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlacePoolBets.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.RequestMultipleBetQuotation.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.V2;
using ServiceUtilities;

namespace IAPI.Director
{
	/// <summary>
	/// The setters every IAPI request shares; each returns the command C itself.
	/// </summary>
	public abstract class IAPICommand<C, T, U> : Command<T, U>
		where C : IAPICommand<C, T, U> where T : GenericRequest, new() where U : class
	{
		protected IAPICommand(string url, string api) : base(url, api) { }

		public C SetSessionToken(string sessionToken) { Request.sessionToken = sessionToken; return (C)this; }
		public C SetIntegrationPartnerId(long integrationPartnerId) { Request.integrationPartnerId = integrationPartnerId; return (C)this; }
		public C SetPunterIPAddress(string punterIPAddress) { Request.punterIPAddress = punterIPAddress; return (C)this; }
	}

	public class AddPunterTaggedValueCommandV2 : IAPICommand<AddPunterTaggedValueCommandV2, AddPunterTaggedValueRequest, GenericResponse>
	{
		public AddPunterTaggedValueCommandV2(string url) : base(url, "AddPunterTaggedValue") { }
	}

	public class CancelOrdersCommand : IAPICommand<CancelOrdersCommand, CancelOrdersRequest, GenericResponse>
	{
		public CancelOrdersCommand(string url) : base(url, "CancelOrders") { }
	}

	public class ChangeOrdersCommand : IAPICommand<ChangeOrdersCommand, ChangeOrdersRequest, GenericResponse>
	{
		public ChangeOrdersCommand(string url) : base(url, "ChangeOrders") { }
	}

	public class EstablishSessionCommand : IAPICommand<EstablishSessionCommand, EstablishSessionRequest, EstablishSessionResponse>
	{
		public EstablishSessionCommand(string url) : base(url, "EstablishSession") { }
	}

	public class GetBalanceCommandV2 : IAPICommand<GetBalanceCommandV2, GetBalanceRequest, GetBalanceResponse>
	{
		public GetBalanceCommandV2(string url) : base(url, "GetBalance") { }
	}

	public class GetExchangePricesCommand : IAPICommand<GetExchangePricesCommand, GetExchangePricesRequest, GenericResponse>
	{
		public GetExchangePricesCommand(string url) : base(url, "GetExchangePrices") { }

		public GetExchangePricesCommand SetCurrency(string currency) { Request.currency = currency; return this; }
		public GetExchangePricesCommand SetLanguage(string language) { Request.language = language; return this; }
		public GetExchangePricesCommand SetPriceFormat(int priceFormat) { Request.priceFormat = priceFormat; return this; }
		public GetExchangePricesCommand SetEventClassifierId(long eventClassifierId) { Request.eventClassifierId = eventClassifierId; return this; }
		public GetExchangePricesCommand AddMarketTypeToMarketSearchList(int marketType) { Request.marketType = marketType; return this; }
		public GetExchangePricesCommand SetWantPlayMarkets(bool playMarkets) { Request.playMarkets = playMarkets; Request.playMarketsSpecified = true; return this; }
		public GetExchangePricesCommand SetWantIcons(bool wantIcons) { Request.wantIcons = wantIcons; return this; }
		public GetExchangePricesCommand SetJustRefreshPrices(bool justRefreshPrices) { Request.justRefreshPrices = justRefreshPrices; return this; }
		public GetExchangePricesCommand SetNumberAgainstPricesRequired(int number) { Request.numberAgainstPricesRequired = number; return this; }
		public GetExchangePricesCommand SetNumberForPricesRequired(int number) { Request.numberForPricesRequired = number; return this; }

		public GetExchangePricesCommand AddMarketIDsToMarketList(long[] marketIds)
		{
			Request.marketIds = (Request.marketIds ?? new long[0]).Concat(marketIds).ToArray();
			return this;
		}

		public GetExchangePricesCommand SetThresholdAmount(decimal amount, string currency)
		{
			Request.thresholdAmount = new MoneyAmount { amount = amount, currency = currency };
			return this;
		}
	}

	public class GetMultipleBetDetailsCommand : IAPICommand<GetMultipleBetDetailsCommand, GetMultipleBetDetailsRequest, GenericResponse>
	{
		public GetMultipleBetDetailsCommand(string url) : base(url, "GetMultipleBetDetails") { }
	}

	public class GetOrderDetailsCommand : IAPICommand<GetOrderDetailsCommand, GetOrderDetailsRequest, GenericResponse>
	{
		public GetOrderDetailsCommand(string url) : base(url, "GetOrderDetails") { }
	}

	public class GetPoolBetDetailsCommandV2 : IAPICommand<GetPoolBetDetailsCommandV2, GetPoolBetDetailsRequest, GetPoolBetDetailsResponse>
	{
		public GetPoolBetDetailsCommandV2(string url) : base(url, "GetPoolBetDetails") { }

		public GetPoolBetDetailsCommandV2 SetTicketSerialNumber(string ticketSerialNumber) { Request.ticketSerialNumber = ticketSerialNumber; return this; }
	}

	public class GetProbablesCommandV2 : IAPICommand<GetProbablesCommandV2, GetProbablesRequest, GenericResponse>
	{
		public GetProbablesCommandV2(string url) : base(url, "GetProbables") { }

		public GetProbablesCommandV2 SetPoolIds(long[] poolIds) { Request.poolIds = poolIds; return this; }
	}

	public class GetPunterDetailsCommandV2 : IAPICommand<GetPunterDetailsCommandV2, GenericRequest, GenericResponse>
	{
		public GetPunterDetailsCommandV2(string url) : base(url, "GetPunterDetails") { }
	}

	public class GetPunterTaggedValueCommandV2 : IAPICommand<GetPunterTaggedValueCommandV2, GetPunterTaggedValueRequest, GenericResponse>
	{
		public GetPunterTaggedValueCommandV2(string url) : base(url, "GetPunterTaggedValue") { }

		public GetPunterTaggedValueCommandV2 SetName(string name) { Request.name = name; return this; }
	}

	public class GetRacesCommandV2 : IAPICommand<GetRacesCommandV2, GetRacesRequest, GetRacesResponse>
	{
		public GetRacesCommandV2(string url) : base(url, "GetRaces") { }

		public GetRacesCommandV2 SetRaceIds(long[] raceIds) { Request.raceIds = raceIds; return this; }
	}

	public class GetWillPaysCommandV2 : IAPICommand<GetWillPaysCommandV2, GetWillPaysRequest, GenericResponse>
	{
		public GetWillPaysCommandV2(string url) : base(url, "GetWillPays") { }

		public GetWillPaysCommandV2 SetCardIds(long[] cardIds) { Request.cardIds = cardIds; return this; }
	}

	public class ListCardsCommandV2 : IAPICommand<ListCardsCommandV2, ListCardsRequest, ListCardsResponse>
	{
		public ListCardsCommandV2(string url) : base(url, "ListCards") { }
	}

	public class ListGenericTaggedValuesCommandV2 : IAPICommand<ListGenericTaggedValuesCommandV2, ListGenericTaggedValuesRequest, GenericResponse>
	{
		public ListGenericTaggedValuesCommandV2(string url) : base(url, "ListGenericTaggedValues") { }

		public ListGenericTaggedValuesCommandV2 SetName(string name) { Request.name = name; return this; }
	}

	public class ListOrdersChangedSinceCommand : IAPICommand<ListOrdersChangedSinceCommand, ListOrdersChangedSinceRequest, GenericResponse>
	{
		public ListOrdersChangedSinceCommand(string url) : base(url, "ListOrdersChangedSince") { }
	}

	public class ListPoolsCommandV2 : IAPICommand<ListPoolsCommandV2, ListPoolsRequest, ListPoolsResponse>
	{
		public ListPoolsCommandV2(string url) : base(url, "ListPools") { }
	}

	public class ListRacesCommandV2 : IAPICommand<ListRacesCommandV2, ListRacesRequest, ListRacesResponse>
	{
		public ListRacesCommandV2(string url) : base(url, "ListRaces") { }
	}

	public class PlaceMultipleBetsCommand : IAPICommand<PlaceMultipleBetsCommand, PlaceMultipleBetsRequest, GenericResponse>
	{
		public PlaceMultipleBetsCommand(string url) : base(url, "PlaceMultipleBets") { }
	}

	public class PlaceOrdersCommand : IAPICommand<PlaceOrdersCommand, PlaceOrdersRequest, GenericResponse>
	{
		public PlaceOrdersCommand(string url) : base(url, "PlaceOrders") { }

		public PlaceOrdersCommand SetChannelInformation(string channelInformation) { Request.channelInformation = channelInformation; return this; }
		public PlaceOrdersCommand SetWantAllOrNothingBehaviour(bool wantAllOrNothing) { Request.wantAllOrNothingBehaviour = wantAllOrNothing; return this; }
		public PlaceOrdersCommand SetUseFreeBet(bool useFreeBet) { Request.useFreeBet = useFreeBet; return this; }
		public PlaceOrdersCommand SetReturnMatchInformation(bool returnMatchInformation) { Request.returnMatchInformation = returnMatchInformation; return this; }

		public PlaceOrdersCommand AddOrdersToList(PlaceOrdersRequestOrderInfo[] orders)
		{
			Request.orders = (Request.orders ?? new PlaceOrdersRequestOrderInfo[0]).Concat(orders).ToArray();
			return this;
		}
	}

	public class PlacePoolBetCommandV2 : IAPICommand<PlacePoolBetCommandV2, PlacePoolBetsRequest, PlacePoolBetsResponse>
	{
		public PlacePoolBetCommandV2(string url) : base(url, "PlacePoolBets") { }

		public PlacePoolBetCommandV2 SetPoolBets(PoolBet[] poolBets) { Request.poolBets = poolBets; return this; }
		public PlacePoolBetCommandV2 SetTotalStakePoolCurrency(decimal totalStake) { Request.totalStakePoolCurrency = totalStake; return this; }
		public PlacePoolBetCommandV2 SetChannelInformation(string channelInformation) { Request.channelInformation = channelInformation; return this; }
	}

	public class CancelPoolBetsCommandV2 : IAPICommand<CancelPoolBetsCommandV2, CancelPoolBetsRequest, GenericResponse>
	{
		public CancelPoolBetsCommandV2(string url) : base(url, "CancelPoolBets") { }
	}

	public class RequestMultipleBetQuotationCommand : IAPICommand<RequestMultipleBetQuotationCommand, RequestMultipleBetQuotationRequest, GenericResponse>
	{
		public RequestMultipleBetQuotationCommand(string url) : base(url, "RequestMultipleBetQuotation") { }
	}
}

namespace CALLETIX.AutomatedTesting.Framework.Director.IAPICommands.V2
{
	using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.LodgeFunds.V2;

	public class LodgeFundsCommandV2 : global::IAPI.Director.IAPICommand<LodgeFundsCommandV2, LodgeFundsRequest, LodgeFundsResponse>
	{
		public LodgeFundsCommandV2(string url) : base(url, "LodgeFunds") { }
	}
}
