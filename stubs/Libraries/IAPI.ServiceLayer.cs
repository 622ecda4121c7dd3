// Stand-in for the maker's integration-API (IAPI) service layer, which can't be had: the request
// and response objects that the IAPI commands post and read as JSON, holding the fields that the
// scenarios set or read and what the stand-in exchange needs to answer.
using System;

namespace Calvirio.Api
{
	/// <summary>
	/// Defines plain data classes with public fields and no behaviour, grouped by API under V2
	/// namespaces. Each request class derives from GenericRequest, so it carries the session token,
	/// integration partner id and punter IP address beside its own fields. Each response class
	/// derives from GenericResponse, which holds a ReturnCode. Some types are shared across APIs:
	/// ListPoolsResponse reuses the GetRaces Pool, and the ListRaces Race, which is a separate
	/// class from the GetRaces Race, holds ListCards Card entries.
	/// </summary>
	public enum ReturnCode
	{
		Ok = 0,
		InvalidSession = 1,
		InvalidCredentials = 2,
		NotFound = 3,
		InvalidRequest = 4,
		InsufficientFunds = 5,
		MarketNotActive = 6
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer
{
	public class MoneyAmount
	{
		public decimal amount;
		public string currency;
	}

	public class GenericResponse
	{
		public Calvirio.Api.ReturnCode returnCode;
	}

	public class TaggedValue
	{
		public string name;
		public string value;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.AddPunterTaggedValue.V2
{
	public class AddPunterTaggedValueRequest : ServiceLayer.V2.GenericRequest
	{
		public TaggedValue[] taggedValues;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.EstablishSession.V2
{
	public class EstablishSessionRequest : ServiceLayer.V2.GenericRequest
	{
		public string partnerUsername;
		public string cleartextPassword;
		public string language;
		public string clientIdentifier;
	}

	public class EstablishSessionResponse : GenericResponse
	{
		public string sessionToken;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.V2
{
	/// <summary>
	/// A punter's calls carry the session token; racing and price reads without one name the
	/// integration partner.
	/// </summary>
	public class GenericRequest
	{
		public string sessionToken;
		public long integrationPartnerId;
		public string punterIPAddress;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.CancelOrders.V2
{
	public class CancelOrdersRequest : ServiceLayer.V2.GenericRequest
	{
		public long[] orderIds;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ChangeOrders.V2
{
	public class ChangeOrdersRequest : ServiceLayer.V2.GenericRequest
	{
		public bool returnMatchInformation;
		public ChangeOrdersRequestOrderInfo[] orders;
	}

	public class ChangeOrdersRequestOrderInfo
	{
		public long orderId;
		public decimal requestedForSidePrice;
		public MoneyAmount deltaAmount;
		public bool cancelIfSelectionReset;
		public bool cancelIfSelectionResetSpecified;
		public bool cancelOnInRunning;
		public bool cancelOnInRunningSpecified;
		public byte expectedSelectionResetCount;
		public byte expectedWithdrawalSequenceNumber;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetBalance.V2
{
	public class GetBalanceRequest : ServiceLayer.V2.GenericRequest
	{
	}

	public class GetBalanceResponse : GenericResponse
	{
		public MoneyAmount balance;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetExchangePrices.V2
{
	public class GetExchangePricesRequest : ServiceLayer.V2.GenericRequest
	{
		public string currency;
		public string language;
		public int priceFormat;
		public long[] marketIds;
		public long eventClassifierId;
		public int marketType;
		public bool playMarkets;
		public bool playMarketsSpecified;
		public bool wantIcons;
		public bool justRefreshPrices;
		public MoneyAmount thresholdAmount;
		public int numberAgainstPricesRequired;
		public int numberForPricesRequired;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetMultipleBetDetails.V2
{
	public class GetMultipleBetDetailsRequest : ServiceLayer.V2.GenericRequest
	{
		public long multipleBetId;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetOrderDetails.V2
{
	public class GetOrderDetailsRequest : ServiceLayer.V2.GenericRequest
	{
		public long orderId;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetPoolBetDetails.V2
{
	public class GetPoolBetDetailsRequest : ServiceLayer.V2.GenericRequest
	{
		public string ticketSerialNumber;
	}

	public class GetPoolBetDetailsResponse : GenericResponse
	{
		public long poolBetId;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetProbables.V2
{
	public class GetProbablesRequest : ServiceLayer.V2.GenericRequest
	{
		public long[] poolIds;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetPunterTaggedValue.V2
{
	public class GetPunterTaggedValueRequest : ServiceLayer.V2.GenericRequest
	{
		public string name;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetRaces.V2
{
	public class GetRacesRequest : ServiceLayer.V2.GenericRequest
	{
		public long[] raceIds;
	}

	public class GetRacesResponse : GenericResponse
	{
		public Race[] races;
	}

	public class Race
	{
		public long raceId;
		public DateTime postTime;
		public int raceStatus;
		public Pool[] pools;
	}

	public class Pool
	{
		public long poolId;
		public long cardId;
		public string poolTypeName;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetWillPays.V2
{
	public class GetWillPaysRequest : ServiceLayer.V2.GenericRequest
	{
		public long[] cardIds;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListCards.V2
{
	public class ListCardsRequest : ServiceLayer.V2.GenericRequest
	{
	}

	public class ListCardsResponse : GenericResponse
	{
		public Card[] cards;
	}

	public class Card
	{
		public long cardId;
		public DateTime cardDate;
		public long raceId;
		public int raceStatus;
		public DateTime postTime;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListGenericTaggedValues.V2
{
	public class ListGenericTaggedValuesRequest : ServiceLayer.V2.GenericRequest
	{
		public string name;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListOrdersChangedSince.V2
{
	public class ListOrdersChangedSinceRequest : ServiceLayer.V2.GenericRequest
	{
		public long sequenceNumber;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListPools.V2
{
	public class ListPoolsRequest : ServiceLayer.V2.GenericRequest
	{
		public long[] raceIds;
	}

	public class ListPoolsResponse : GenericResponse
	{
		public GetRaces.V2.Pool[] pools;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListRaces.V2
{
	public class ListRacesRequest : ServiceLayer.V2.GenericRequest
	{
		public long[] cardIds;
	}

	public class ListRacesResponse : GenericResponse
	{
		public Race[] races;
	}

	public class Race
	{
		public long raceId;
		public DateTime postTime;
		public int raceStatus;
		public ListCards.V2.Card[] cards;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.LodgeFunds.V2
{
	public class LodgeFundsRequest : ServiceLayer.V2.GenericRequest
	{
		public MoneyAmount amount;
	}

	public class LodgeFundsResponse : GenericResponse
	{
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlaceMultipleBets.V2
{
	public class PlaceMultipleBetsRequest : ServiceLayer.V2.GenericRequest
	{
		public bool wantAllOrNothing;
		public MultipleBet[] multipleBets;
	}

	/// <summary>
	/// One bet on all of its legs (selections), for the stake in the punter's currency.
	/// </summary>
	public class MultipleBet
	{
		public long[] selectionIds;
		public decimal stake;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlaceOrders.V2
{
	public class PlaceOrdersRequest : ServiceLayer.V2.GenericRequest
	{
		public string channelInformation;
		public bool wantAllOrNothingBehaviour;
		public bool useFreeBet;
		public bool returnMatchInformation;
		public PlaceOrdersRequestOrderInfo[] orders;
	}

	public class PlaceOrdersRequestOrderInfo
	{
		public long selectionId;
		public bool polarity;
		public decimal requestedForSidePrice;
		public MoneyAmount requestedForSideStake;
		public byte orderFillType;
		public int withdrawRepriceOption;
		public DateTime expiresAt;
		public bool cancelIfSelectionReset;
		public bool cancelOnInRunning;
		public byte expectedSelectionResetCount;
		public byte expectedWithdrawalSequenceNumber;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlacePoolBets.V2
{
	public class PlacePoolBetsRequest : ServiceLayer.V2.GenericRequest
	{
		public PoolBet[] poolBets;
		public decimal totalStakePoolCurrency;
		public string channelInformation;
	}

	public class PlacePoolBetsResponse : GenericResponse
	{
		public PoolBet[] poolBets;
	}

	/// <summary>
	/// A bet on a pool; the exchange fills in the ticket serial number when it is placed.
	/// </summary>
	public class PoolBet
	{
		public long poolId;
		public string selections;
		public decimal stake;
		public string ticketSerialNumber;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.CancelPoolBets.V2
{
	public class CancelPoolBetsRequest : ServiceLayer.V2.GenericRequest
	{
		public long[] poolBetIds;
	}
}

namespace CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.RequestMultipleBetQuotation.V2
{
	public class RequestMultipleBetQuotationRequest : ServiceLayer.V2.GenericRequest
	{
		public long[] selectionIds;
	}
}
