/*
 * Opens one push client connection to a configured broker, logs each state change reported to its
 * callback, then closes it. Configure must run first, since Run passes the stored URL and broker
 * id to Connect.
 */
using System;
using System.Linq;
using System.Threading;
using Common;
using log4net;
using Push.Client;
using PushTechnology.DiffusionCore.Messaging.Enums;
using ServiceUtilities;

namespace Scenarios.AAPI
{
    public class PushConnect : IRunnable, IDisposable
    {
        private readonly AutoResetEvent are = new AutoResetEvent(false);
        private string aapiUrl;
        private string brokerId;
        private static readonly ILog logger = LogManager.GetLogger("PushConnect");

        public bool Configure(NameValue[] parameters)
        {
            // Both names must be present, because the indexer throws KeyNotFoundException for a
            // missing one. ToDictionary also throws on duplicate names.
            var paramsDictionary = parameters.ToDictionary(p => p.Name, p => p.Value);
            aapiUrl = paramsDictionary["aapiUrl"];
            brokerId = paramsDictionary["brokerId"];
            return true;
        }

        public void Run(CancellationToken token)
        {
            logger.Info(Globals.ServerName + ": connecting");
            using (var clientConnection = new ClientConnection(connectionChange, null, null))
            {
                clientConnection.Connect(new ConnectionDetails{ BrokerId = brokerId, Uri = aapiUrl}, 30000);
                // Holds the connection open for up to five seconds after Connect returns, before
                // the using block disposes it.
                are.WaitOne(5000);
            }
            Thread.Sleep(1000);
            logger.Info(Globals.ServerName + ": complete");
        }

        private void connectionChange(bool alive, bool clientTriggered)
        {
            logger.Info(Globals.ServerName + ": Push server " + aapiUrl + (alive ? "connected!" : "not connected!"));
        }

        public void Dispose()
        {
            are.Dispose();
        }
    }
}
