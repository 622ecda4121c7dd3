/*
 * Runs a push-feed market scenario. Configure turns named parameters into connection, session,
 * subscription and timing settings, and Run reads those fields. Run connects, opens a session,
 * subscribes to prices (and optionally market info) for the configured markets, sits for a set
 * time, then unsubscribes and logs counters. The controller and managers report back through
 * callbacks that set AutoResetEvents, and Run waits on each of these with a timeout before moving
 * to the next step. Both cancellation and the controller's stop callback end the sit early.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Push.Director;
using Common;
using ServiceUtilities;
namespace Scenarios.AAPI
{
    public class PushSitOnMarkets : IRunnable
    {
        /// <summary>
        /// One logger per class, named after the declaring type found through reflection.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Fallbacks in milliseconds, used when the matching seconds parameter is absent or
        /// converts to zero or less.
        /// </summary>
        const int defaultConnectionTimeoutMs = 30000;
        const int defaultActionTimeoutMs = 20000;
        private string scheme;
        private string host;
        private string language;
        private string currency;
        private string priceFormat;
        private string version;
        private string brokerId;
        private string userName;
        private string userPassword;

        private string pingConnectionString;
        private string priceConnectionString;
        private string infoConnectionString;

        private int port;
        private int backDepth;
        private int layDepth;
        private int sitForSeconds;
        private int pingFrequencyInSeconds;
        private int refreshPeriodMs;
        private int connectionTimeoutMs;
        private int actionTimeoutMs;
        /// <summary>
        /// Markets to subscribe to, parsed from a '~'-separated list; left null when the marketIds
        /// check returns false.
        /// </summary>
        private long[] marketIds;
        /// <summary>
        /// Null means no partner is passed to the session call; Configure turns zero or negative
        /// values into null.
        /// </summary>
        private long? integrationPartner;
        private decimal marketByVolumeAmount;
        private bool subscribeToMarketInfo;
        public string Id { get; set; }

        public bool Configure(NameValue[] parameters)
        {
            log.DebugFormat("{0}: Configuring {1}", Id, GetType().Name);
            StringBuilder errorSb = new StringBuilder();

            if (parameters != null)
            {
                // Duplicate parameter names make ToDictionary throw, and because this line sits
                // before the try, the exception leaves Configure instead of returning false.
                var p = parameters.ToDictionary(nv => nv.Name, nv => nv.Value);
                log.Debug(Util.DocumentParameters(Id, p));
                try
                {
                    // Each required value is read only when Util.CheckParameters returns true for
                    // it; otherwise a fallback is stored (null, 0, or 3 for the depths). The same
                    // errorSb is handed to every check and is inspected after the try.
                    scheme = Util.CheckParameters(Constants.Scheme, p, errorSb, true) ? p[Constants.Scheme] : null;
                    host = Util.CheckParameters(Constants.Host, p, errorSb, true) ? p[Constants.Host] : null;
                    port = Util.CheckParameters(Constants.Port, p, errorSb, true) ? Convert.ToInt32(p[Constants.Port]) : 0;
                    language = Util.CheckParameters(Constants.Language, p, errorSb, true) ? p[Constants.Language] : null;
                    currency = Util.CheckParameters(Constants.Currency, p, errorSb, true) ? p[Constants.Currency] : null;
                    version = Util.CheckParameters(Constants.Version, p, errorSb, true) ? p[Constants.Version] : null;
                    brokerId = Util.CheckParameters(Constants.BrokerId, p, errorSb, true) ? p[Constants.BrokerId] : null;
                    backDepth = Util.CheckParameters(Constants.BackDepth, p, errorSb, true) ? Convert.ToInt32(p[Constants.BackDepth]) : 3;
                    layDepth = Util.CheckParameters(Constants.LayDepth, p, errorSb, true) ? Convert.ToInt32(p[Constants.LayDepth]) : 3;
                    // The value is in seconds, and Run multiplies it by 1000 for the sit wait, so
                    // 90 gives a 90000 ms sit. Zero or negative is only warned about here, but it
                    // makes Configure return false at the end.
                    sitForSeconds = Util.CheckParameters(Constants.RunForSeconds, p, errorSb, true) ? Convert.ToInt32(p[Constants.RunForSeconds]) : 60000;
                    if (sitForSeconds <= 0)
                    {
                        log.WarnFormat("{0}: nothing to do", Id);
                    }

                    if (Util.CheckParameters(Constants.MarketIds, p, errorSb, true))
                    {
                        // Blank entries are dropped, so '101~~102~' yields [101, 102]. A
                        // non-numeric entry throws FormatException, which the catch below turns
                        // into a false result.
                        var marketIdStrings = p[Constants.MarketIds].Split('~');
                        marketIds = marketIdStrings.Where(id => !String.IsNullOrWhiteSpace(id)).Select(id => Convert.ToInt64(id)).ToArray();
                    }

                    // Absent means false. A present value must convert with Convert.ToBoolean,
                    // such as 'true' or 'False', or the catch below returns false.
                    subscribeToMarketInfo = p.ContainsKey(Constants.SubscribeToMarketInfo) && Convert.ToBoolean(p[Constants.SubscribeToMarketInfo]);

                    // Given in seconds and stored in milliseconds: 45 becomes 45000, while 0 or a
                    // negative number falls back to 30000 on the next lines.
                    connectionTimeoutMs = !p.ContainsKey(Constants.ConnectionTimeoutSeconds) ? defaultConnectionTimeoutMs : Convert.ToInt32(p[Constants.ConnectionTimeoutSeconds]) * 1000;
                    if (connectionTimeoutMs <= 0)
                    {
                        connectionTimeoutMs = defaultConnectionTimeoutMs;
                    }

                    actionTimeoutMs = !p.ContainsKey(Constants.ActionTimeoutSeconds) ? defaultActionTimeoutMs : Convert.ToInt32(p[Constants.ActionTimeoutSeconds]) * 1000;
                    if (actionTimeoutMs <= 0)
                    {
                        actionTimeoutMs = defaultActionTimeoutMs;
                    }

                    // Zero means no refresh period is sent in Run. Likewise, a ping frequency of 0
                    // reaches the ping manager as 0 ms.
                    refreshPeriodMs = !p.ContainsKey(Constants.RefreshPeriodSeconds) ? 0 : Convert.ToInt32(p[Constants.RefreshPeriodSeconds]) * 1000;
                    pingFrequencyInSeconds = !p.ContainsKey(Constants.PingFrequency) ? 0 : Convert.ToInt32(p[Constants.PingFrequency]);
                    priceFormat = p.ContainsKey(Constants.PriceFormat) ? p[Constants.PriceFormat] : "Decimal";
                    userName = p.ContainsKey(Constants.Username) ? p[Constants.Username] : null;
                    userPassword = p.ContainsKey(Constants.Password) ? p[Constants.Password] : null;
                    integrationPartner = !p.ContainsKey(Constants.IntegrationPartner) ? default(long?) : Convert.ToInt64(p[Constants.IntegrationPartner]);
                    // A lifted comparison with null is false, so an absent partner stays null and
                    // only a parsed value of 0 or less is cleared.
                    if (integrationPartner <= 0)
                    {
                        integrationPartner = default(long?);
                    }

                    marketByVolumeAmount = !p.ContainsKey(Constants.MarketByVolumeAmount) ? 1.0m : Convert.ToDecimal(p[Constants.MarketByVolumeAmount]);
                    pingConnectionString = p.ContainsKey(Constants.PingConnectionString) ? p[Constants.PingConnectionString] : null;
                    priceConnectionString = p.ContainsKey(Constants.PriceConnectionString) ? p[Constants.PriceConnectionString] : null;
                    infoConnectionString = p.ContainsKey(Constants.InfoConnectionString) ? p[Constants.InfoConnectionString] : null;
                }
                catch (Exception ex)
                {
                    log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", ex);
                    return false;
                }
            }
            else
            {
                errorSb.AppendLine("No parameters were supplied.-");
            }

            // Any text gathered by the checks, or the no-parameters note, fails configuration even
            // if every conversion succeeded.
            if (errorSb.Length > 0)
            {
                log.ErrorFormat("{0}: Parameter Missing Error {1}", Id, errorSb);
                return false;
            }

            // Once all checks pass, success still depends on a positive sit time.
            return sitForSeconds > 0;
        }

        public void Run(CancellationToken token)
        {
            log.DebugFormat("{0}: Starting {1}", Id, GetType().Name);

            // Disposal runs in reverse order, so the managers and the controller are disposed
            // before the events their callbacks set.
            using (var stopRequested = new AutoResetEvent(false))
            using (var sessionAction = new AutoResetEvent(false))
            using (var priceAction = new AutoResetEvent(false))
            using (var infoAction = new AutoResetEvent(false))
            using (var pushController = new PushController(brokerId, scheme, host, port, Id, () => { stopRequested.Set(); }))
            using (var pushSessionManager = new PushSessionManager(pushController, Id, () => { sessionAction.Set(); }, null))
            using (var pushPingManager = new PushPingManager(pushController, Id, pingFrequencyInSeconds*1000,pingConnectionString))
            using (var pushPriceManager = new PushPriceManager(pushController, Id, () => { priceAction.Set(); },priceConnectionString))
            using (var pushInfoManager = new PushMarketInfoManager(pushController, Id, () => { infoAction.Set(); },infoConnectionString))
            {
                pushController.Connect(connectionTimeoutMs, true);

                // An anonymous session is used when either the user name or the password is
                // missing or empty; a logon is attempted only when both are present.
                if (String.IsNullOrEmpty(userName) || String.IsNullOrEmpty(userPassword))
                {
                    pushController.CreateAnonymousSession(
                        version,
                        priceFormat,
                        currency,
                        language,
                        integrationPartner);
                }
                else
                {
                    pushController.LogonPunter(
                        version,
                        userName,
                        userPassword,
#pragma warning disable 612
                        currency,
#pragma warning restore 612
                        language,
                        integrationPartner);
                }

                // A timeout is only logged. Whether to go on is decided by SessionEstablished, not
                // by the wait result.
                if (!sessionAction.WaitOne(actionTimeoutMs))
                {
                    log.WarnFormat("{0}: Session timeout", Id);
                }
                if (pushSessionManager.SessionEstablished)
                {
                    pushPingManager.Start();

                    // Skipped when refreshPeriodMs is 0. The wait result is ignored, so a missing
                    // reply only costs up to actionTimeoutMs.
                    if (refreshPeriodMs > 0)
                    {
                        pushController.SetRefreshPeriod(refreshPeriodMs);
                        priceAction.WaitOne(actionTimeoutMs);
                    }

                    // The same priceAction event signals the refresh, subscription and unsubscribe
                    // replies. An AutoResetEvent clears itself when a wait returns, so each
                    // WaitOne consumes one signal.
                    pushController.CreateMarketPriceSubscription(marketIds, backDepth, layDepth, marketByVolumeAmount);
                    priceAction.WaitOne(actionTimeoutMs);

                    // A null SubscriptionId after the wait means no price subscription was
                    // reported, so there is nothing to sit on.
                    if (pushPriceManager.SubscriptionId!=null)
                    {
                        // The sit happens only if at least one market is active: with 3 markets
                        // and 3 inactive, the warning branch runs instead.
                        if (marketIds.Length > pushPriceManager.InactiveMarkets)
                        {
                            if (subscribeToMarketInfo)
                            {
                                pushController.CreateMarketInfoSubscription(marketIds);
                                infoAction.WaitOne(actionTimeoutMs);
                            }
                            
                            try
                            {
                                // Cancellation sets the same event as the controller's stop
                                // callback, so either one ends the sit early. The registration is
                                // disposed when the sit ends, before the event is.
                                using var registration = token.Register(() =>
                                {
                                    log.InfoFormat("{0}: Aborting test", Id);
                                    stopRequested.Set();
                                });

                                // stop at the end of the sitTime if the ResetSignal is not received
                                log.DebugFormat("{0}: stopRequestedResetEvent signal received={1}", Id, stopRequested.WaitOne(sitForSeconds*1000));
                            }
                            catch (Exception ex)
                            {
                                log.Error(Globals.ServerName + ": operation aborted - closing down...", ex);
                            }
                        }
                        else { log.WarnFormat("{0}: All requested markets are inactive.", Id); }
                    }
                    else { log.DebugFormat("{0}: nothing to do", Id); }

                    // Unsubscribes once when either subscription exists, then waits on priceAction
                    // for the reply.
                    if (pushInfoManager.SubscriptionId!=null || pushPriceManager.SubscriptionId!=null)
                    {
                        pushController.Unsubscribe();
                        priceAction.WaitOne(actionTimeoutMs);
                    }

                    // Ping is stopped after unsubscribing and before the counters are logged; it
                    // only ever started if the session was established.
                    pushPingManager.Stop();

                    // Counters for a partial last minute are logged only if that minute had
                    // messages, and before the run totals.
                    if (pushPriceManager.MessagesOfLastMinute > 0) { pushPriceManager.LogCountersOfLastMinute(); }
                    log.InfoFormat("{0}: Price Change Messages={1} / Prices={2} / MTBM={3}", Id,
                        pushPriceManager.NumberOfMessages, 
                        pushPriceManager.NumberOfPrices,
                        pushPriceManager.Mtbm);

                    if (pushInfoManager.MessagesOfLastMinute > 0) { pushInfoManager.LogCountersOnMinuteRollover(false); }
                    log.InfoFormat("{0}: Market Info Messages={1}", Id, pushInfoManager.NumberOfMessages);
                }
                else
                {
                    log.ErrorFormat("{0}: push session not established", Id);
                }

                // Disconnect runs whether or not a session was established.
                pushController.Disconnect();
            }

            log.DebugFormat("{0}: Stopped {1}", Id, GetType().Name);
        }

        /// <summary>
        /// Parameter names that Configure looks up in the dictionary it builds from the supplied
        /// name/value pairs.
        /// </summary>
        private static class Constants
        {
            public const string Scheme = "Push.scheme";
            public const string Host = "Push.host";
            public const string Port = "Push.port";
            public const string Version = "Push.version";
            public const string BrokerId = "brokerId";
            public const string MarketIds = "marketIds";
            public const string Currency = "User.currency";
            public const string PriceFormat = "User.priceFormat";
            public const string Language = "User.language";
            public const string BackDepth = "User.backPrices";
            public const string LayDepth = "User.layPrices";
            public const string RunForSeconds = "runForSeconds";
            public const string Username = "User.name";
            public const string Password = "User.password";
            public const string IntegrationPartner = "integrationPartnerId";
            public const string MarketByVolumeAmount = "User.marketByVolumeAmount";
            public const string PingFrequency = "Ping.frequencyInSeconds";
            public const string PingConnectionString = "Ping.connectionString";
            public const string PriceConnectionString = "Price.connectionString";
            public const string InfoConnectionString = "Info.connectionString";
            public const string ConnectionTimeoutSeconds = "connectionTimeoutInSeconds";
            public const string ActionTimeoutSeconds = "actionTimeoutInSeconds";
            public const string RefreshPeriodSeconds = "refreshPeriodInSeconds";
            public const string SubscribeToMarketInfo = "Info.subscribe";
        }
    }
    
}
