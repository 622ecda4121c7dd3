/*
 * Drives a push server session that keeps changing the amount of a market price subscription. It
 * sweeps up and then down through a list of slider values until the run time ends or a stop is
 * requested. Configure parses the settings, including '~'-separated market ids and slider values.
 * Run connects, creates an anonymous or user session, starts pinging and runs the sweep loop. Each
 * helper sends one request or waits on the shared clientAction event, which the price manager
 * callback sets, and returns true when the loop must stop.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Common;
using log4net;
using Push.Director;
using ServiceUtilities;

namespace Scenarios.AAPI
{
    public class PushSimulateSlider : IRunnable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Volatile because callbacks clear it while the sweep loop reads it. Every helper checks
        /// it first.
        /// </summary>
        private volatile bool goOn = true;
        /// <summary>
        /// A field rather than a local because the helper methods wait on it. It is only valid
        /// inside Run's using block.
        /// </summary>
        private AutoResetEvent clientAction;

        public string Id { get; set; }

        /// <summary>
        /// Keys into the parameter list. Market ids and slider values are single strings with '~'
        /// between the entries.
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
            public const string SliderValues = "sliderValues";
            public const string PingFrequency = "Ping.frequencyInSeconds";
            public const string PingConnectionString = "Ping.connectionString";
            public const string PriceConnectionString = "Price.connectionString";
            public const string WaitBetweenSubscriptions = "WaitMs.betweenSubscriptions";
            public const string WaitBeforeChangingDirection = "WaitMs.beforeChangingDirection";
            public const string ConnectionTimeoutSeconds = "connectionTimeoutInSeconds";
            public const string ActionTimeoutSeconds = "actionTimeoutInSeconds";
            public const string RefreshPeriodSeconds = "refreshPeriodInSeconds";
        }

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
        private const int defaultConnectionTimeoutMs = 30 * 1000;
        private const int defaultActionTimeoutMs = 20 * 1000;
        private int port;
        private int backDepth;
        private int layDepth;
        private int waitBetweenSubscriptionsMs;
        private int waitBeforeChangingDirectionMs;
        private int runForSeconds;
        private int pingFrequencyInSeconds;
        /// <summary>
        /// Counts acknowledged subscriptions. It is reported with directionChanges in the final log
        /// line.
        /// </summary>
        private int subscriptionChanges;
        /// <summary>
        /// Incremented after each completed pause at the top or bottom of a sweep.
        /// </summary>
        private int directionChanges;
        private int refreshPeriodMs;
        private int connectionTimeoutMs;
        private int actionTimeoutMs;
        private long[] marketIds;
        private long? integrationPartner;
        private decimal[] sliderValues;

        public bool Configure(NameValue[] parameters)
        {
            log.DebugFormat("{0}: Configuring {1}", Id, GetType().Name);
            var sb = new StringBuilder();
            // A null parameter array skips all parsing and leaves one message in sb, so Configure
            // returns false.
            var paramsDictionary = parameters != null ? parameters.ToDictionary(p => p.Name, p => p.Value) : null;
            if (parameters != null)
            {
                log.Debug(Util.DocumentParameters(Id, paramsDictionary));
                try
                {
                    scheme = Util.CheckParameters(Constants.Scheme, parameters, sb, true) ? paramsDictionary[Constants.Scheme] : null;
                    host = Util.CheckParameters(Constants.Host, parameters, sb, true) ? paramsDictionary[Constants.Host] : null;
                    port = Util.CheckParameters(Constants.Port, parameters, sb, true) ? Convert.ToInt32(paramsDictionary[Constants.Port]) : 0;
                    language = Util.CheckParameters(Constants.Language, parameters, sb, true) ? paramsDictionary[Constants.Language] : null;
                    currency = Util.CheckParameters(Constants.Currency, parameters, sb, true) ? paramsDictionary[Constants.Currency] : null;
                    version = Util.CheckParameters(Constants.Version, parameters, sb, true) ? paramsDictionary[Constants.Version] : null;
                    brokerId = Util.CheckParameters(Constants.BrokerId, parameters, sb, true) ? paramsDictionary[Constants.BrokerId] : null;
                    backDepth = Util.CheckParameters(Constants.BackDepth, parameters, sb, true) ? Convert.ToInt32(paramsDictionary[Constants.BackDepth]) : 3;
                    layDepth = Util.CheckParameters(Constants.LayDepth, parameters, sb, true) ? Convert.ToInt32(paramsDictionary[Constants.LayDepth]) : 3;
                    // The default is 60000 seconds. Run adds this to the current time to get the
                    // stop time.
                    runForSeconds = Util.CheckParameters(Constants.RunForSeconds, parameters, sb, true) ? Convert.ToInt32(paramsDictionary[Constants.RunForSeconds]) : 60000;
                    // Both pauses are in milliseconds, with defaults of 300 before turning and 100
                    // between steps.
                    waitBeforeChangingDirectionMs = Util.CheckParameters(Constants.WaitBeforeChangingDirection, parameters, sb, true) ? Convert.ToInt32(paramsDictionary[Constants.WaitBeforeChangingDirection]) : 300;
                    waitBetweenSubscriptionsMs = Util.CheckParameters(Constants.WaitBetweenSubscriptions, parameters, sb, true) ? Convert.ToInt32(paramsDictionary[Constants.WaitBetweenSubscriptions]) : 100;
                    if (Util.CheckParameters(Constants.MarketIds, parameters, sb, true))
                    {
                        // For example, "101~~202" splits into "101", "" and "202". The blank entry
                        // is dropped and the rest are converted, giving {101, 202}.
                        var marketIdStrings = paramsDictionary[Constants.MarketIds].Split('~');
                        marketIds = marketIdStrings.Where(id => !string.IsNullOrWhiteSpace(id)).Select(id => Convert.ToInt64(id)).ToArray();
                    }
                    // An empty list throws ArgumentException, which the catch below turns into a
                    // false return.
                    if (marketIds.Length == 0)
                    {
                        throw new ArgumentException(Constants.MarketIds);
                    }
                    if (Util.CheckParameters(Constants.SliderValues, parameters, sb, true))
                    {
                        var sliderValueStrings = paramsDictionary[Constants.SliderValues].Split('~');
                        // Convert.ToDecimal parses with the current culture, so the decimal
                        // separator in these values must match it.
                        sliderValues = sliderValueStrings.Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => Convert.ToDecimal(v)).ToArray();
                    }
                    // The sweep needs at least one value. With exactly one, both loops in Run
                    // subscribe only that value each pass.
                    if (sliderValues.Length == 0)
                    {
                        throw new ArgumentException(Constants.SliderValues);
                    }
                    connectionTimeoutMs = paramsDictionary.ContainsKey(Constants.ConnectionTimeoutSeconds)
                        ? Convert.ToInt32(paramsDictionary[Constants.ConnectionTimeoutSeconds])*1000
                        : defaultConnectionTimeoutMs;
                    if (connectionTimeoutMs <= 0)
                    {
                        connectionTimeoutMs = defaultConnectionTimeoutMs;
                    }
                    actionTimeoutMs = paramsDictionary.ContainsKey(Constants.ActionTimeoutSeconds)
                        ? Convert.ToInt32(paramsDictionary[Constants.ActionTimeoutSeconds])*1000
                        : defaultActionTimeoutMs;
                    if (actionTimeoutMs <= 0)
                    {
                        actionTimeoutMs = defaultActionTimeoutMs;
                    }
                    // Zero, also the default, means Run never calls SetRefreshPeriod. A value of 5
                    // gives 5000 ms.
                    refreshPeriodMs = paramsDictionary.ContainsKey(Constants.RefreshPeriodSeconds)
                        ? Convert.ToInt32(paramsDictionary[Constants.RefreshPeriodSeconds])*1000
                        : 0;
                    // Optional here, defaulting to 0 and passed to the ping manager as 0 ms.
                    pingFrequencyInSeconds = paramsDictionary.ContainsKey(Constants.PingFrequency)
                        ? Convert.ToInt32(paramsDictionary[Constants.PingFrequency])
                        : 0;
                    priceFormat = paramsDictionary.ContainsKey(Constants.PriceFormat) ? paramsDictionary[Constants.PriceFormat] : "Decimal";
                    // Run logs on as a user only when both name and password are non-empty.
                    // Otherwise it creates an anonymous session.
                    userName = paramsDictionary.ContainsKey(Constants.Username) ? paramsDictionary[Constants.Username] : null;
                    userPassword = paramsDictionary.ContainsKey(Constants.Password) ? paramsDictionary[Constants.Password] : null;
                    integrationPartner = paramsDictionary.ContainsKey(Constants.IntegrationPartner)
                        ? Convert.ToInt64(paramsDictionary[Constants.IntegrationPartner])
                        : (long?) null;
                    // A non-positive partner id is treated as absent.
                    if (integrationPartner.HasValue && integrationPartner.Value <= 0)
                    {
                        integrationPartner = null;
                    }
                    pingConnectionString = paramsDictionary.ContainsKey(Constants.PingConnectionString)
                        ? paramsDictionary[Constants.PingConnectionString]
                        : null;
                    priceConnectionString = paramsDictionary.ContainsKey(Constants.PriceConnectionString)
                        ? paramsDictionary[Constants.PriceConnectionString]
                        : null;
                }
                catch (Exception e)
                {
                    log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", e);
                    return false;
                }
            }
            else
            {
                sb.AppendLine("No parameters were supplied.-");
            }
            if (sb.Length > 0)
            {
                log.ErrorFormat("{0}: Parameter Missing Error {1}", Id, sb);
                return false;
            }
            return true;
        }

        public void Run(CancellationToken token)
        {
            log.DebugFormat("{0}: Starting {1}", Id, GetType().Name);
            // clientAction is shared. The price manager callback sets it, and subscribe,
            // unsubscribe and the pauses all wait on it. An AutoResetEvent keeps one signal until
            // a wait consumes it, so a stray signal is taken by the next wait.
            using (clientAction = new AutoResetEvent(false))
            using (var sessionAction = new AutoResetEvent(false))
            using (var pushController = new PushController(brokerId, scheme, host, port, Id, () => goOn = false))
            using (var pushSessionManager = new PushSessionManager(pushController, Id, () => sessionAction.Set(), null))
            using (var pushPingManager = new PushPingManager(pushController, Id,
                    pingFrequencyInSeconds*1000, pingConnectionString))
            using (var pushPriceManager = new PushPriceManager(pushController, Id,
                    () => clientAction.Set(), priceConnectionString))
            {
                pushController.Connect(connectionTimeoutMs, true);
                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(userPassword))
                {
                    pushController.CreateAnonymousSession(version, priceFormat, currency, language, integrationPartner);
                }
                else
                {
                    pushController.LogonPunter(version, userName, userPassword, currency, language, integrationPartner);
                }
                // A timeout is only logged. SessionEstablished below decides whether the sweep
                // runs.
                if (!sessionAction.WaitOne(actionTimeoutMs))
                {
                    log.WarnFormat("{0}: Session timeout", Id);
                }
                if (pushSessionManager.SessionEstablished)
                {
                    pushPingManager.Start();

                    // Run time is measured from here, after the session is established. With
                    // runForSeconds 120, the loop stops starting new work two minutes later.
                    var stopTime = DateTime.Now.AddSeconds(runForSeconds);
                    if (refreshPeriodMs > 0)
                    {
                        // Run then consumes one clientAction signal, or times out, before the
                        // first subscription waits on the same event.
                        pushController.SetRefreshPeriod(refreshPeriodMs);
                        clientAction.WaitOne(actionTimeoutMs);
                    }
                    using var registration = token.Register(() => goOn = false);
                    // The first pass starts at index 0. Later passes start at 1, because the
                    // previous downward sweep ended at index 0. With values {10, 20, 30}, pass one
                    // subscribes 10, 20, 30 and then 20, 10. Each later pass subscribes 20, 30 and
                    // then 20, 10.
                    for (var start = 0; DateTime.Now < stopTime && goOn; start = 1)
                    {
                        int i;
                        // Each step subscribes and, except at the top value, pauses and
                        // unsubscribes. Any helper returning true breaks out with i below the
                        // length.
                        for (i = start; i < sliderValues.Length; i++)
                        {
                            if (SubscribeTimedOut(pushController, sliderValues[i])) break;
                            // The top value stays subscribed through the direction-change pause
                            // below.
                            if (i == sliderValues.Length - 1) continue; // last amount
                            if (WaitingWasInterrupted(waitBetweenSubscriptionsMs)) break;
                            if (UnsubscribeTimedOut(pushController)) break;
                        }
                        // i equals the length only when the loop ran to completion. Any other
                        // value means a timeout, an interruption or a stop.
                        if (i != sliderValues.Length) break; // upward sweep was interrupted
                        if (WaitingWasInterrupted(waitBeforeChangingDirectionMs)) break;
                        // Time is checked only here and in the loop condition, so a downward sweep
                        // that has begun runs to its end unless a helper stops it.
                        if (DateTime.Now >= stopTime) break;
                        directionChanges++;
                        if (UnsubscribeTimedOut(pushController)) break;
                        // Starts one below the top, because the top value was just subscribed and
                        // dropped. With four values it visits indices 2, 1 and 0.
                        for (i = sliderValues.Length - 2; i >= 0; i--)
                        {
                            if (SubscribeTimedOut(pushController, sliderValues[i])) break;
                            if (i == 0) continue; // last amount
                            if (WaitingWasInterrupted(waitBetweenSubscriptionsMs)) break;
                            if (UnsubscribeTimedOut(pushController)) break;
                        }
                        // A completed downward loop leaves i at -1.
                        if (i >= 0) break; // downward sweep was interrupted
                        if (WaitingWasInterrupted(waitBeforeChangingDirectionMs)) break;
                        directionChanges++;
                        if (UnsubscribeTimedOut(pushController)) break;
                    }
                    pushPingManager.Stop();
                    // The last-minute counters are logged only when at least one message arrived
                    // in that minute.
                    if (pushPriceManager.MessagesOfLastMinute > 0)
                    {
                        pushPriceManager.LogCountersOfLastMinute();
                    }
                    log.InfoFormat("{0}: Subscription changes={1} / Direction changes={2} / Deltas={3} / Prices={4}",
                        Id, subscriptionChanges, directionChanges, pushPriceManager.NumberOfMessages, pushPriceManager.NumberOfPrices);
                }
                else
                {
                    log.ErrorFormat("{0}: push session not established", Id);
                }
                pushController.Disconnect();
            }
            log.DebugFormat("{0}: Stopped {1}", Id, GetType().Name);
        }

        private bool UnsubscribeTimedOut(PushController pushController)
        {
            // Once goOn is cleared, returns true without sending anything.
            if (!goOn) return true;
            log.DebugFormat("Unsubscribing");
            pushController.Unsubscribe(null);
            // The price manager's callback serves as the acknowledgement. A timeout ends the
            // sweep.
            var unsubscribed = clientAction.WaitOne(actionTimeoutMs);
            if (!unsubscribed)
            {
                log.WarnFormat("{0}: Unsubscribe has timed-out", Id);
                return true;
            }
            return false;
        }

        private bool SubscribeTimedOut(PushController pushController, decimal amount)
        {
            // Subscribes with the same market ids and depths each time. Only the amount changes
            // between calls.
            if (!goOn) return true;
            log.DebugFormat("Subscribing with amount={0:N2}", amount);
            pushController.CreateMarketPriceSubscription(marketIds, backDepth, layDepth, amount);
            var subscribed = clientAction.WaitOne(actionTimeoutMs);
            if (!subscribed)
            {
                log.WarnFormat("{0}: CreateMarketSubscription has timed-out", Id);
                return true;
            }
            // Only acknowledged subscriptions are counted.
            subscriptionChanges++;
            return false;
        }

        /// <summary>
        /// The pause is expected to run its full length. Any clientAction signal during it counts
        /// as an interruption and ends the sweep.
        /// </summary>
        private bool WaitingWasInterrupted(int waitTime)
        {
            if (!goOn) return true;
            log.DebugFormat("Waiting for {0}ms", waitTime);
            var wasSet = clientAction.WaitOne(waitTime);
            if (wasSet)
            {
                log.WarnFormat("{0}: Sitting on Market was interrupted", Id);
                return true;
            }
            return false;
        }
    }
}
