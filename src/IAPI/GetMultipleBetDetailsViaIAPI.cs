/*
 * Fetches the details of one multiple bet through the IAPI. Configure builds a
 * GetMultipleBetDetailsCommand for the "iapiurl" address with a request carrying the session token
 * and the bet id. Run executes it once and disposes it, so each further run needs another
 * Configure.
 */
using Common;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetMultipleBetDetails.V2;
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
    public class GetMultipleBetDetailsViaIAPI : IRunnable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private GetMultipleBetDetailsCommand getMultipleBetDetails;

        public string Id { get; set; }

        public bool Configure(NameValue[] parameters)
        {
            try
            {
                getMultipleBetDetails = new GetMultipleBetDetailsCommand(parameters.GetValue("iapiurl"));
                // The bet id is read from the "orderId" key and parsed with Convert.ToInt64, so
                // non-numeric or overflowing text throws and Configure returns false, while a null
                // string becomes 0.
                getMultipleBetDetails.SetRequestObject(new GetMultipleBetDetailsRequest()
                    {
                        sessionToken = parameters.GetValue("sessionToken"),
                        multipleBetId = Convert.ToInt64(parameters.GetValue("orderId")),
                    });
            }
            catch (Exception ex)
            {
                log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", ex);
                // The command already exists if the failure came from building the request, so it
                // is disposed here; the null check covers a failure in the constructor itself.
                getMultipleBetDetails?.Dispose();
                return false;
            }

            return true;
        }

        public void Run(CancellationToken token)
        {
            log.InfoFormat("{0}: Starting {1}", Id, GetType().Name);

            // Cancellation is only checked once, before Execute is called.
            if (token.IsCancellationRequested)
            {
                log.InfoFormat("{0}: Cancelled {1}",
                                Id,
                                GetType().Name);
                getMultipleBetDetails.Dispose();
                return;
            }

            using (getMultipleBetDetails)
            {
                try
                {
                    getMultipleBetDetails.Execute();
                }
                catch (Exception ex)
                {
                    log.Error(Globals.ServerName + ": Exception doing get multiple bet details Via IAPI", ex);
                }
            }

            log.InfoFormat("{0}: Stopped {1}", Id, GetType().Name);

        }
    }
}
