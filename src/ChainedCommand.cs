using System;
using System.Diagnostics;
using log4net;
using ServiceUtilities;
namespace Scenarios
{
    /// <summary>
    ///     Base command that implements the IChainedCommand interface
    /// </summary>
    internal abstract class ChainedCommand : IChainedCommand
    {
        /// <summary>
        /// Also used as the logger name and as the command Id.
        /// </summary>
        protected readonly string apiName;
        protected readonly ILog log;
        private readonly Stopwatch stopWatch;
        private bool isDisposed;

        protected ChainedCommand(string apiName)
        {
            this.apiName = apiName;
            log = LogManager.GetLogger(this.apiName);
            stopWatch = new Stopwatch();
        }

        #region IChainedCommand Members

        public abstract void Chain(System.Collections.Generic.IEnumerable<IChainedCommand> commands);

        public string Id => apiName;

        #endregion

        // Gets determines whether this command will execute its task(s)
        protected virtual bool Perform => true;

        /// <summary>
        /// Skipped silently when Perform is false or cancellation has already been requested.
        /// Otherwise timing and a completion log are always recorded, and exceptions are rethrown
        /// to the caller.
        /// </summary>
        public void Execute(System.Threading.CancellationToken cancellationToken)
        {
            if (!Perform || cancellationToken.IsCancellationRequested)
            {
                return;
            }
            bool success = true;
            try
            {
                // The stopwatch is never reset, so repeated Execute calls accumulate elapsed time.
                stopWatch.Start();
                execute(cancellationToken);
            }
            catch (Exception)
            {
                success = false;
                throw;
            }
            finally
            {
                stopWatch.Stop();
                log.InfoFormat("{0} Id: {1} Complete. Success {2} Time Taken {3}ms", Globals.ServerName, apiName, success ? "yes" : "no", stopWatch.ElapsedMilliseconds);
            }
        }

        protected abstract void execute(System.Threading.CancellationToken cancellationToken);

        #region IDisposable Members

        /// <summary>
        ///     Releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// // Allow any derived classes access to the base 
        // Dispose insuring the code only ever runs once.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (disposing && !isDisposed)
            {
                isDisposed = true;
            }
        }

        #endregion
    }
}
