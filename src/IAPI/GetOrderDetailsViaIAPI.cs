/*
 * Looks up a single order through the IAPI. Configure creates a GetOrderDetailsCommand for the
 * "iapiurl" address and attaches a request holding the session token and the order id. Run
 * executes that command once and disposes it, so another run needs another Configure.
 */
using Common;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetOrderDetails.V2;
using log4net;
using ServiceUtilities;
using System;
using System.Reflection;
using System.Threading;
using NameValueExtensions = ServiceUtilities.NameValueExtensions;
using Globals = ServiceUtilities.Globals;
using IAPI.Director;


namespace Scenarios.IAPI
{

    public class GetOrderDetailsViaIAPI : IRunnable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private GetOrderDetailsCommand getOrderDetails;

        public string Id { get; set; }

        public bool Configure(NameValue[] parameters)
        {
            try
            {
                getOrderDetails = new GetOrderDetailsCommand(parameters.GetValue("iapiurl"));
                // The order id comes from the "orderitem" key; text that Convert.ToInt64 cannot
                // parse, or that overflows a long, throws and makes Configure return false.
                getOrderDetails.SetRequestObject(new GetOrderDetailsRequest()
                    {
                        sessionToken = parameters.GetValue("sessionToken"),
                        orderId = Convert.ToInt64(parameters.GetValue("orderitem")),
                    });
            }
            catch (Exception ex)
            {
                log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", ex);
                // Releases the command if it was created before building the request failed.
                getOrderDetails?.Dispose();
                return false;
            }

            return true;
        }

        public void Run(CancellationToken token)
        {
            log.InfoFormat("{0}: Starting {1}", Id, GetType().Name);

            if (token.IsCancellationRequested)
            {
                log.InfoFormat("{0}: Cancelled {1}",
                                Id,
                                GetType().Name);
                getOrderDetails.Dispose();
                return;
            }

            using (getOrderDetails)
            {
                try
                {
                    // Any exception is logged and swallowed, so a caller cannot tell a failed call
                    // from a successful one through Run.
                    getOrderDetails.Execute();
                }
                catch (Exception ex)
                {
                    log.Error(Globals.ServerName + ": Exception doing get order details Via IAPI", ex);
                }
            }

            log.InfoFormat("{0}: Stopped {1}", Id, GetType().Name);
        }
    }
}
