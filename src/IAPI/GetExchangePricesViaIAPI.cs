/*
 * Turns a JSON request for exchange prices into a configured GetExchangePricesCommand and runs it
 * once. GetExchangePricesRequest extends the service-layer request type so the JSON can be
 * deserialised straight into it. ToRequest then copies its fields onto the command's fluent
 * setters, choosing what to send by whether a session token is present and whether market ids are
 * given. GetExchangePricesViaIAPI holds the built command between Configure and Run, and Run
 * disposes it however it ends.
 */
using Common;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetExchangePrices.V2;
using log4net;
using ServiceUtilities;
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Threading;
using NameValueExtensions = ServiceUtilities.NameValueExtensions;
using Globals = ServiceUtilities.Globals;
using IAPI.Director;

namespace Scenarios.IAPI
{
    internal class GetExchangePricesRequest : CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetExchangePrices.V2.GetExchangePricesRequest
    {
        internal static GetExchangePricesCommand ProcessJson(string json, string iapiUrl)
        {
            return Util.DeserialiseObject<GetExchangePricesRequest>(json).ToRequest(iapiUrl);
        }

        public GetExchangePricesCommand ToRequest(string iapiUrl)
        {
            GetExchangePricesCommand getExchangePricesCommand = new GetExchangePricesCommand(iapiUrl);

            // Without a session token, the currency, language and price format are sent
            // explicitly. With one, only the token is sent, and price format is added only when it
            // is above zero; for example, token "x" with priceFormat 0 sends the token alone.
            if (String.IsNullOrWhiteSpace(sessionToken))
            {
                getExchangePricesCommand
                    .SetCurrency(currency)
                    .SetLanguage(language)
                    .SetPriceFormat(priceFormat);

                // The partner id is only sent when it is positive, so 0 leaves it unset.
                if (integrationPartnerId > 0)
                {
                    getExchangePricesCommand.SetIntegrationPartnerId(integrationPartnerId);
                }
            }
            else
            {
                getExchangePricesCommand.SetSessionToken(sessionToken);

                if (priceFormat>0)
                {
                    getExchangePricesCommand.SetPriceFormat(priceFormat);
                }
            }

            if (!String.IsNullOrWhiteSpace(punterIPAddress))
            {
                getExchangePricesCommand.SetPunterIPAddress(punterIPAddress);
            }

            // Explicit market ids take precedence: when they are present, the event classifier,
            // market type and play-markets fields are not sent.
            if (marketIds != null)
            {
                getExchangePricesCommand.AddMarketIDsToMarketList(marketIds);
            }
            else
            {
                getExchangePricesCommand.SetEventClassifierId(eventClassifierId);

                if (marketType > 0)
                {
                    getExchangePricesCommand.AddMarketTypeToMarketSearchList(marketType);
                }

                if (playMarketsSpecified)
                {
                    getExchangePricesCommand.SetWantPlayMarkets(playMarkets);
                }
            }

            // These five settings are applied on every request, whichever branches ran above.
            return getExchangePricesCommand
                .SetWantIcons(wantIcons)
                .SetJustRefreshPrices(justRefreshPrices)
                .SetThresholdAmount(thresholdAmount.amount, thresholdAmount.currency)
                .SetNumberAgainstPricesRequired(numberAgainstPricesRequired)
                .SetNumberForPricesRequired(numberForPricesRequired);
        }
    }

    public class GetExchangePricesViaIAPI : IRunnable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Assigned only when ProcessJson succeeds; Run disposes it, so it serves a single run.
        /// </summary>
        private GetExchangePricesCommand getExchangePricesRequest = null;

        public string Id { get; set; }

        public bool Configure(NameValue[] parameters)
        {
            try
            {
                getExchangePricesRequest = GetExchangePricesRequest.ProcessJson(
                                                    parameters.GetValue("requestItem"),
                                                    parameters.GetValue("iapiurl"));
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
            bool cancelled = false;
            // The flag mirrors the token; the registration is disposed when Run returns.
            using var registration = token.Register(() => cancelled = true);

            log.InfoFormat("{0}: Starting {1}", Id, GetType().Name);

            // Cancellation is checked only here, before the command is used; once Execute starts,
            // a later cancellation is not observed by this method.
            if (token.IsCancellationRequested || cancelled)
            {
                log.InfoFormat("{0}: Cancelled {1}", Id, GetType().Name);
                getExchangePricesRequest.Dispose();
                return;
            }

            using (getExchangePricesRequest)
            {
                try
                {
                    // Failures are logged with the server name and not rethrown.
                    getExchangePricesRequest.Execute();
                }
                catch (Exception ex)
                {
                    log.Error(Globals.ServerName + ": Exception doing Get Exchange Prices Via IAPI", ex);
                }
            }

            log.InfoFormat("{0}: Stopped {1}", Id, GetType().Name);
        }
    }
}
