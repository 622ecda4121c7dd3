/*
 * Runs one request against the IAPI service layer as a runnable step. Configure deserialises the
 * JSON under "requestItem" into T and lets the subclass build the command from it, the "iapiurl"
 * value and the full parameter array, and Run executes that command once. Configure must succeed
 * before Run, and Run disposes the command on every path, so each further run needs a fresh
 * Configure.
 */
using Common;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer;
using log4net;
using ServiceUtilities;
using System;
using System.Reflection;
using System.Threading;

namespace Scenarios.IAPI
{
    public abstract class ExecuteCommandViaIAPI<T, U> : IRunnable
        where T : CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.V2.GenericRequest, new()
        where U : GenericResponse
    {
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Name of the API, used only in the error message Run logs when Execute throws.
        /// </summary>
        private readonly string api;
        private Command<T, U> command;

        protected abstract Command<T, U> GenerateCommand(T requestObject, string iapiUrl, NameValue[] parameters);

        protected ExecuteCommandViaIAPI(string api)
        {
            this.api = api;
        }

        public string Id { get; set; }

        private T processJson(string json)
        {
            return Util.DeserialiseObject<T>(json);
        }

        public bool Configure(NameValue[] parameters)
        {
            try
            {
                // A failure in the JSON, in reading a key or inside GenerateCommand all land in
                // the catch below and turn into a false return instead of an exception.
                command = GenerateCommand(processJson(parameters.GetValue("requestItem")), parameters.GetValue("iapiurl"), parameters);
            }
            catch (Exception ex)
            {
                log.Error(ServiceUtilities.Globals.ServerName + ": Parameter Format Error - Check Inputs", ex);
                return false;
            }
            return true;
        }

        public void Run(CancellationToken token)
        {
            log.InfoFormat("{0}: Started {1}", Id, GetType().Name);
            if (token.IsCancellationRequested)
            {
                log.InfoFormat("{0}: Cancelled {1}", Id, GetType().Name);
                command.Dispose();
                return;
            }
            using (command)
            {
                try
                {
                    // Errors from the call are logged and swallowed, so Run returns normally and
                    // the Stopped line is still written.
                    command.Execute();
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Exception doing {0} Via IAPI", this.api), ex);
                }
            }
            log.InfoFormat("{0}: Stopped {1}", Id, GetType().Name);
        }
    }
}
