/*
 * Describes one order change read from JSON and maps it onto two request shapes. One is the IAPI
 * change-orders item, which also needs a currency; the other is the simple update request built
 * through a fluent builder. Both mappings copy the same fields from the item.
 */
using ExternalApi.Director.RetailAPICommands;
using ExternalApi.Director.SecureService;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ChangeOrders.V2;
using ServiceUtilities;
namespace Scenarios
{
    internal sealed class ChangeOrdersAPIItem
    {
        public long OrderId { get; set; }
        public bool CancelIfSelectionReset { get; set; }
        public bool CancelOnInRunning { get; set; }
        public byte ExpectedSelectionResetCount { get; set; }
        public byte ExpectedWithdrawalSequenceNumber { get; set; }
        public decimal Price { get; set; }
        public decimal DeltaStake { get; set; }

        /// <summary>
        /// Deserialises the JSON through Util.DeserialiseObject into a new item.
        /// </summary>
        public static ChangeOrdersAPIItem FromJson(string json)
        {
            return Util.DeserialiseObject<ChangeOrdersAPIItem>(json);
        }
    }
    
    internal static class ChangeOrdersAPIItemExtensions
    {
    	/// <summary>
    	/// Both *Specified flags are always set true, so the two cancel flags are marked as
    	/// supplied even when false. DeltaStake and the given currency together form the money
    	/// amount.
    	/// </summary>
    	public static ChangeOrdersRequestOrderInfo ToSimpleIAPIUpdateOrderRequest(this ChangeOrdersAPIItem changeOrderItem,string currency)
    	{
    		return new ChangeOrdersRequestOrderInfo
    		{
    			cancelIfSelectionReset = changeOrderItem.CancelIfSelectionReset,
    			cancelIfSelectionResetSpecified = true,
    			cancelOnInRunning = changeOrderItem.CancelOnInRunning,
    			cancelOnInRunningSpecified=true,
    			expectedSelectionResetCount = changeOrderItem.ExpectedSelectionResetCount,
    			expectedWithdrawalSequenceNumber = changeOrderItem.ExpectedWithdrawalSequenceNumber,
    			requestedForSidePrice = changeOrderItem.Price,
    			deltaAmount = new MoneyAmount {amount = changeOrderItem.DeltaStake, currency=currency},
    			orderId = changeOrderItem.OrderId
    		};
    	}
        /// <summary>
        /// OrderId is passed to SetBetId, and the finished request is read back from the builder's
        /// Order property.
        /// </summary>
        public static UpdateOrdersNoReceiptRequestItem ToSimpleAPIUpdateOrderRequest(this ChangeOrdersAPIItem changeOrderItem)
        {
            return new BuildUpdateOrderRequest()
                .SetCancelIfSelectionReset(changeOrderItem.CancelIfSelectionReset)
                .SetCancelOnInRunning(changeOrderItem.CancelOnInRunning)
                .SetExpectedSelectionResetCount(changeOrderItem.ExpectedSelectionResetCount)
                .SetExpectedWithdrawalSequenceNumber(changeOrderItem.ExpectedWithdrawalSequenceNumber)
                .SetPrice(changeOrderItem.Price)
                .SetDeltaStake(changeOrderItem.DeltaStake)
                .SetBetId(changeOrderItem.OrderId)
                .Order;
        }
    }
}
