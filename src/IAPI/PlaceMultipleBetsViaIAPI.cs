/*
 * Places multiple bets through IAPI in one call, as a runnable built from a JSON order item.
 * Configure must run first: it creates the command and its request, and it logs and returns false
 * if anything there throws. Run then executes the command once, logs errors without rethrowing
 * them, and disposes the command on both the cancelled and the executed path.
 */
namespace Scenarios.IAPI
{
    using System;
    using System.Reflection;
    using System.Threading;

    using log4net;

    using ServiceUtilities;

    using global::IAPI.Director;

    using Common;

    using global::CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlaceMultipleBets.V2;

    public class PlaceMultipleBetsViaIAPI : IRunnable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private PlaceMultipleBetsCommand placeMultipleBets;

        public string Id { get; set; }

        /// <summary>
        /// The session token and the all-or-nothing flag set here override whatever the JSON held
        /// for those fields.
        /// </summary>
        private PlaceMultipleBetsRequest parse(string json, string sessionToken)
        {
            var req = Util.DeserialiseObject<PlaceMultipleBetsRequest>(json);
            req.sessionToken = sessionToken;
            req.wantAllOrNothing = true;
            return req;
        }

        public bool Configure(NameValue[] parameters)
        {
            try
            {
                // Any exception while building, such as malformed order JSON, is caught below,
                // logged and reported as false.
                placeMultipleBets = new PlaceMultipleBetsCommand(parameters.GetValue("iapiurl"));
                placeMultipleBets.SetRequestObject(parse(parameters.GetValue("orderitem"), parameters.GetValue("sessionToken")));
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

            // A cancellation seen before sending disposes the command without executing it.
            if (token.IsCancellationRequested)
            {
                log.InfoFormat("{0}: Cancelled {1}", Id, GetType().Name);
                placeMultipleBets.Dispose();
                return;
            }

            // place and placeMultipleBets are the same object, so the using block disposes the
            // command after Execute whether or not it throws.
            using (var place = placeMultipleBets)
            {
                try
                {
                    placeMultipleBets.Execute();
                }
                catch (Exception ex)
                {
                    log.Error(Globals.ServerName + ": Exception doing request multiple bet details Via IAPI", ex);
                }
            }

            log.InfoFormat("{0}: Stopped {1}", Id, GetType().Name);
        }
    }
}
