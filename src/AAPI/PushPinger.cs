/*
 * Connects to a push server, creates an anonymous session and, if the session is reported
 * established, runs a ping manager for a set time before disconnecting. Configure reads
 * connection, session and timing settings from name/value parameters into fields, applies defaults
 * and reports missing required ones. Run then builds the controller, session manager and ping
 * manager in nested using blocks, so they are disposed in reverse order. Two events carry
 * callbacks back to Run: one is set when the session manager acts, the other when the controller
 * signals stop or the token is cancelled.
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
    public class PushPinger : IRunnable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Id { get; set; }

        /// <summary>
        /// Parameter names that Configure looks up. The values it receives are keyed by these
        /// strings.
        /// </summary>
        private static class Constants
        {
            public const string Scheme = "Push.scheme";
            public const string Host = "Push.host";
            public const string Port = "Push.port";
            public const string Version = "Push.version";
            public const string BrokerId = "brokerId";
            public const string Currency = "User.currency";
            public const string PriceFormat = "User.priceFormat";
            public const string Language = "User.language";
            public const string RunForSeconds = "runForSeconds";
            public const string IntegrationPartner = "integrationPartnerId";
            public const string PingFrequency = "Ping.frequencyInSeconds";
            public const string ConnectionString = "Ping.connectionString";
            public const string ConnectionTimeoutSeconds = "connectionTimeoutInSeconds";
            public const string ActionTimeoutSeconds = "actionTimeoutInSeconds";
        }

        private string host;
        private string scheme;
        private string language;
        private string currency;
        private string priceFormat;
        private string version;
        private string brokerId;
        private string connectionString;
        private const int defaultConnectionTimeoutMs = 30 * 1000;
        private const int defaultActionTimeoutMs = 20 * 1000;
        private int port;
        private int sitForSeconds;
        private int pingFrequencyInSeconds;
        private int connectionTimeoutMs;
        private int actionTimeoutMs;
        private long? integrationPartner;

        public bool Configure(NameValue[] parameters)
        {
            log.DebugFormat("{0}: Configuring {1}", Id, GetType().Name);
            var sb = new StringBuilder();
            var paramsDictionary = parameters.ToDictionary(p => p.Name, p => p.Value);
            try
            {
                // The fallback values (null, 0) are used only when CheckParameters returns false.
                // The sb length check after the try block then decides the result.
                scheme = Util.CheckParameters(Constants.Scheme, parameters, sb, true) ? paramsDictionary[Constants.Scheme] : null;
                host = Util.CheckParameters(Constants.Host, parameters, sb, true) ? paramsDictionary[Constants.Host] : null;
                port = Util.CheckParameters(Constants.Port, parameters, sb, true) ? Convert.ToInt32(paramsDictionary[Constants.Port]) : 0;
                version = Util.CheckParameters(Constants.Version, parameters, sb, true) ? paramsDictionary[Constants.Version] : null;
                brokerId = Util.CheckParameters(Constants.BrokerId, parameters, sb, true) ? paramsDictionary[Constants.BrokerId] : null;
                // The default is 60000 seconds, because Run multiplies this by 1000 when waiting
                // (60,000,000 ms).
                sitForSeconds = Util.CheckParameters(Constants.RunForSeconds, parameters, sb, true) ? Convert.ToInt32(paramsDictionary[Constants.RunForSeconds]) : 60000;
                pingFrequencyInSeconds = Util.CheckParameters(Constants.PingFrequency, parameters, sb, true) ? Convert.ToInt32(paramsDictionary[Constants.PingFrequency]) : 30;
                // A non-positive frequency is only logged here. The final return turns it into a
                // false result.
                if (pingFrequencyInSeconds <= 0)
                {
                    log.Error(Globals.ServerName + ": Nothing to do - frequency=" + pingFrequencyInSeconds);
                }
                // Optional timeouts are given in seconds and stored in milliseconds, so 45 becomes
                // 45000. A zero or negative value falls back to the 30 s default below.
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
                // Optional session settings with fallbacks, passed to CreateAnonymousSession in
                // Run.
                priceFormat = paramsDictionary.ContainsKey(Constants.PriceFormat) ? paramsDictionary[Constants.PriceFormat] : "Decimal";
                language = paramsDictionary.ContainsKey(Constants.Language) ? paramsDictionary[Constants.Language] : "--";
                currency = paramsDictionary.ContainsKey(Constants.Currency) ? paramsDictionary[Constants.Currency] : "EUR";
                integrationPartner = paramsDictionary.ContainsKey(Constants.IntegrationPartner)
                    ? Convert.ToInt64(paramsDictionary[Constants.IntegrationPartner])
                    : (long?) null;
                connectionString = paramsDictionary.ContainsKey(Constants.ConnectionString)
                    ? paramsDictionary[Constants.ConnectionString]
                    : null;
            }
            catch (Exception e)
            {
                // Conversion failures, such as a non-numeric port, land here and make
                // configuration fail.
                log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", e);
                return false;
            }
            if (sb.Length > 0)
            {
                log.ErrorFormat("{0}: Parameter Missing Error {1}", Id, sb);
                return false;
            }
            return (pingFrequencyInSeconds > 0);
        }

        public void Run(CancellationToken token)
        {
            log.DebugFormat("{0}: Starting {1}", Id, GetType().Name);
            // stopRequested is set by the controller's callback or by cancellation. clientAction
            // is set by either session manager callback.
            using (var stopRequested = new AutoResetEvent(false))
            using (var clientAction = new AutoResetEvent(false))
            using (var pushController = new PushController(brokerId, scheme, host, port, Id, () => stopRequested.Set()))
            using (var pushSessionManager = new PushSessionManager(pushController, Id,
                () => clientAction.Set(), () => clientAction.Set()))
            using (var pushPingManager = new PushPingManager(pushController, Id,
                    pingFrequencyInSeconds * 1000, connectionString))
            {
                // Session creation is requested only after connecting. Run then waits up to
                // actionTimeoutMs for a session callback before checking whether it succeeded.
                pushController.Connect(connectionTimeoutMs, true);
                pushController.CreateAnonymousSession(version, priceFormat, currency, language, integrationPartner);
                clientAction.WaitOne(actionTimeoutMs);
                // If no session was established within the wait, pinging is skipped and the
                // controller simply disconnects.
                if (pushSessionManager.SessionEstablished)
                {
                    pushPingManager.Start();
                    // Cancellation or the controller callback ends the wait early; otherwise it
                    // lasts sitForSeconds. The registration is disposed before the event is.
                    using var registration = token.Register(() => stopRequested.Set());
                    stopRequested.WaitOne(sitForSeconds*1000);
                    pushPingManager.Stop();
                }
                // Disconnect runs on both paths, before the using blocks dispose the managers and
                // events.
                pushController.Disconnect();
            }
            log.DebugFormat("{0}: Stopped {1}", Id, GetType().Name);
        }
    }
}
