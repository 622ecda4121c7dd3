/*
 * Holds the command chain as a linked list and disposes every command in it once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common;
using log4net;
using ServiceUtilities;

namespace Scenarios
{
    /// <summary>
    ///     Derives from LinkedList but only allows you to add IChainedCommands
    /// </summary>
    public sealed class ChainedCommands : LinkedList<IChainedCommand>, IDisposable
    {
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        bool isDisposed;

        public ChainedCommands(IEnumerable<IChainedCommand> chainedCommandsCollection)
            : base(chainedCommandsCollection)
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (!isDisposed)
            {
                // A snapshot is iterated, and each Dispose failure is logged, so one failing
                // command does not stop the rest from being disposed.
                this.ToList().ForEach((c) =>
                    {
                        try
                        {
                            c.Dispose();
                        }
                        catch (Exception e)
                        {
                            log.Error(string.Format("Exception disposing command {0}", c.GetType().Name), e);
                        }
                    });

                // Set after the loop, so later Dispose calls do nothing.
                isDisposed = true;
            }
        }

        #endregion
    }
}
