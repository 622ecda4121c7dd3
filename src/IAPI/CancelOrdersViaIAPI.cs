/*
 * Cancels one order through the IAPI. Configure builds a cancel command for the given URL, with
 * the session token and a single order id. Run executes it once and disposes it.
 */
using System;
using System.Reflection;
using System.Threading;
using Common;
using IAPI.Director;
using log4net;
using ServiceUtilities;
namespace Scenarios.IAPI
{
    public class CancelOrdersViaIAPI : IRunnable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public string Id { get; set; }

        CancelOrdersCommand cancelOrders;

        public bool Configure(NameValue[] parameters)
        {
            try
            {
                // orderitem must parse as a 64-bit integer. A failure lands in the catch, which
                // disposes any command already created.
                cancelOrders = new CancelOrdersCommand(parameters.GetValue("iapiurl"));
                cancelOrders.SetRequestObject(new CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.CancelOrders.V2.CancelOrdersRequest
                {
                    sessionToken = parameters.GetValue("sessionToken"),
                    orderIds = new[] 
                    { 
                        Convert.ToInt64(parameters.GetValue("orderitem"))
                    }
                });
            }
            catch (Exception ex)
            {
                log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", ex);
                cancelOrders?.Dispose();
                return false;
            }
            return true;
        }

        public void Run(CancellationToken token)
        {
            log.InfoFormat("{0}: Starting {1}", Id, GetType().Name);
            // A cancelled run still disposes the command, releasing it without executing.
            if (token.IsCancellationRequested)
            {
                log.InfoFormat("{0}: Cancelled {1}", Id, GetType().Name);
                cancelOrders.Dispose();
                return;
            }
            
            // The using block disposes the command after Execute, so each Configure supports a
            // single execution.
            using (var cmd=cancelOrders)
            {
                try
                {
                    cancelOrders.Execute();
                }
                catch (Exception ex)
                {
                    // Execution errors are logged and not rethrown, so Run itself does not fail.
                    log.Error(Globals.ServerName + ": Exception doing cancel orders Via IAPI", ex);
                }
            }
            log.InfoFormat("{0}: Stopped {1}", Id, GetType().Name);
        }
    }
}
