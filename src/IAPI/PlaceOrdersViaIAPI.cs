/*
 * Places orders through IAPI as a runnable, built from a JSON array of orders plus currency,
 * channel and session values. PlaceOrdersIAPIOrderItem converts the orders, Configure builds the
 * command with all-or-nothing on and free bets and match information off, and Run executes it
 * once. Configure must succeed before Run, and failures in either are logged rather than thrown.
 */
namespace Scenarios.IAPI
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Threading;

    using log4net;

    using ServiceUtilities;
    using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlaceOrders.V2;
    using global::IAPI.Director;

    using Common;

    class PlaceOrdersIAPIOrderItem
    {
        /// <summary>
        /// Deserialises the JSON into NewAPIOrder items and maps each to a request entry in the
        /// same order with one shared currency; for example, an array of two orders with currency
        /// GBP gives two entries, both in GBP.
        /// </summary>
        internal static PlaceOrdersRequestOrderInfo[] ProcessJsonOrders(string json, string currency)
        {
            return
                Util.DeserialiseObject<NewAPIOrder[]>(json)
                    .Select(o => o.ToSimpleOrderRequest(currency)).ToArray();
        }
    }

    public class PlaceOrdersViaIAPI : IRunnable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private PlaceOrdersCommand placeOrders;
        public string Id { get; set; }

        public bool Configure(NameValue[] parameters)
        {
            try
            {
                // If parsing or any builder call throws, the exception is caught below, logged and
                // reported as false, and placeOrders is not assigned.
                placeOrders = new PlaceOrdersCommand(parameters.GetValue("iapiurl"))
                    .AddOrdersToList(PlaceOrdersIAPIOrderItem.ProcessJsonOrders(parameters.GetValue("orderitem"), parameters.GetValue("currency")))
                    .SetChannelInformation(parameters.GetValue("channelInformation"))
                    .SetWantAllOrNothingBehaviour(true)
                    .SetSessionToken(parameters.GetValue("sessionToken"))
                    .SetUseFreeBet(false)
                    .SetReturnMatchInformation(false);
            }
            catch (Exception ex)
            {
                log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", ex);
                return false;
            }

            return true;
        }

        public void Run(CancellationToken token)
        {
            log.InfoFormat("{0}: Starting {1}", Id, GetType().Name);

            // A cancellation seen before sending disposes the command and skips Execute.
            if (token.IsCancellationRequested)
            {
                log.InfoFormat("{0}: Cancelled {1}", Id, GetType().Name);
                placeOrders.Dispose();
                return;
            }

            // The using block disposes this same command after Execute, and an exception from
            // Execute is logged and swallowed, so Run carries on to the Stopped log line.
            using (var place = placeOrders)
            {
                try
                {
                    placeOrders.Execute();
                }
                catch (Exception ex)
                {
                    log.Error(Globals.ServerName + ": Exception doing place orders Via IAPI", ex);
                }
            }

            log.InfoFormat("{0}: Stopped {1}", Id, GetType().Name);
        }
    }
}
