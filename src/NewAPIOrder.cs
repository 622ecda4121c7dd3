using System;
using Common;
using ExternalApi.Director.RetailAPICommands;
using ExternalApi.Director.SecureService;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlaceOrders.V2;

namespace Scenarios
{
    class NewAPIOrder
    {
        public bool CancelIfSelectionReset { get; set; }
        public bool CancelOnInRunning { get; set; }

        /// <summary>
        /// ChannelInformation
        /// This is a string that holds an XML document of all the channel specific data for the API channel. At the moment, the full XML document must be passed into the API on-place order request e.g:
        /// <apiChannelInformation><apiChannelType>APP</apiChannelType><versionNumber>4.6.3</versionNumber></apiChannelInformation>
        //Within the apiChannelInformation tag, are two nodes, which can be set: 
        /// apiChannelType: the name of the channel being passed in (will be converted to an integer). Will default to APITEST.
        /// versionNumber: The version number (if channel type is not WEB). If the version number is not a valid version, the order will fail, if it is empty it will default to "0".
        /// All other nodes passed in will be ignored.
        /// </summary>
        public string ChannelInformation { get; set; }

        public byte ExpectedSelectionResetCount { get; set; }
        public byte ExpectedWithdrawalSequenceNumber { get; set; }
        public bool BackBet { get; set; }
        public decimal Price { get; set; }
        public int? PriceTypeId { get; set; }
        public long SelectionId { get; set; }
        public decimal Stake { get; set; }
        public byte? FillTypeId { get; set; }

        public decimal? FillOrKillThreshold { get; set; }

        /// <summary>
        /// The expiry is set far in the future. Polarity is 1 for a back bet and 2 for a lay bet,
        /// with withdrawal reprice option 3 for back and 1 for lay. PriceTypeId, FillTypeId and
        /// FillOrKillThreshold are not used here.
        /// </summary>
        internal SimpleOrderRequest ToSimpleOrderRequest()
        {
            return new BuildSimpleOrderRequest()
                .SetCancelIfSelectionReset(CancelIfSelectionReset)
                .SetCancelOnInRunning(CancelOnInRunning)
                .SetChannelTypeInfo(ChannelInformation)
                .SetExpectedSelectionResetCount(ExpectedSelectionResetCount)
                .SetExpectedWithdrawalSequenceNumber(ExpectedWithdrawalSequenceNumber)
                .SetExpiresAt(new DateTime(7000, 12, 31))
                .SetKillType(1)
                .SetPolarity(Convert.ToByte(BackBet ? 1 : 2))
                .SetPrice(Price)
                .SetRestrictOrderToBroker(false)
                .SetSelectionId(SelectionId)
                .SetStake(Stake)
                .SetWithdrawalRepriceOption(Convert.ToByte(BackBet ? 3 : 1))
                .Order;
        }
        /// <summary>
        /// The fill type defaults to 1 when FillTypeId is null. The withdraw reprice option is 3
        /// for back and 2 for lay, which differs from the overload above. Stake is sent in the
        /// given currency.
        /// </summary>
        internal PlaceOrdersRequestOrderInfo ToSimpleOrderRequest(string currency)
        {
            return new PlaceOrdersRequestOrderInfo
            {
                cancelIfSelectionReset = CancelIfSelectionReset,
                cancelOnInRunning = CancelOnInRunning,
                expectedSelectionResetCount = ExpectedSelectionResetCount,
                expectedWithdrawalSequenceNumber = ExpectedWithdrawalSequenceNumber,
                expiresAt = new DateTime(7000, 12, 31),
                orderFillType = FillTypeId.HasValue ? FillTypeId.Value : Convert.ToByte(1),
                polarity = BackBet,
                selectionId = SelectionId,
                requestedForSideStake = new MoneyAmount { amount = Stake, currency = currency },
                withdrawRepriceOption = BackBet ? 3 : 2,
                requestedForSidePrice = Price
            };
        }
    }
}
