/*
 * Changes one order through the IAPI. Configure deserialises the orderitem JSON into a
 * ChangeOrdersAPIItem and maps it, with the given currency, into a change-orders request that asks
 * for no match information. Run executes that command once and disposes it.
 */
using System;
using System.Reflection;
using System.Threading;
using Common;
using IAPI.Director;
using log4net;
using ServiceUtilities;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ChangeOrders.V2;
namespace Scenarios.IAPI
{
    public class ChangeOrdersViaIAPI : IRunnable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public string Id { get; set; }

        ChangeOrdersCommand changeOrders;

        public bool Configure(NameValue[] parameters)
        {
            try
            {
            	changeOrders = new ChangeOrdersCommand(parameters.GetValue("iapiurl"));
            	// An orderitem that fails to deserialise or map throws here and makes Configure
            	// return false.
            	changeOrders.SetRequestObject(new ChangeOrdersRequest 
                {
                    sessionToken=parameters.GetValue("sessionToken"), 
                    returnMatchInformation = false,
                    orders = new []{ ChangeOrdersAPIItem.FromJson(parameters.GetValue("orderitem")).ToSimpleIAPIUpdateOrderRequest(parameters.GetValue("currency"))}
                });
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
            if (token.IsCancellationRequested)
            {
                log.InfoFormat("{0}: Cancelled {1}", Id, GetType().Name);
                // Disposed without executing when cancellation was requested before the start.
                changeOrders.Dispose();
                return;
            }
            
            // The using block disposes the command after Execute, whether or not it succeeded.
            using (var cmd=changeOrders)
            {
                try
                {
                    changeOrders.Execute();
                }
                catch (Exception ex)
                {
                    // Errors are logged only and not rethrown; the command is still disposed by
                    // the using block.
                    log.Error(Globals.ServerName + ": Exception doing change orders Via IAPI", ex);
                }
            }
            log.InfoFormat("{0}: Stopped {1}", Id, GetType().Name);
        }
    }
}
