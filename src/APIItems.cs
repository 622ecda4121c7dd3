using ServiceUtilities;
namespace Scenarios
{
    /// <summary>
    /// Change-order fields deserialised from the JSON "orderitem" parameter.
    /// </summary>
    internal sealed class APIItems
    {
        public long OrderId { get; set; }
        public bool CancelIfSelectionReset { get; set; }
        public bool CancelOnInRunning { get; set; }
        public byte ExpectedSelectionResetCount { get; set; }
        public byte ExpectedWithdrawalSequenceNumber { get; set; }
        public decimal Price { get; set; }
        public decimal DeltaStake { get; set; }

        public static APIItems FromJson(string json)
        {
            return Util.DeserialiseObject<APIItems>(json);
        }
    }
}
