/*
 * Base for scenarios that run a list of chained commands in order. Configure asks the derived
 * class for the commands. Run wraps them in a ChainedCommands list, gives each command the whole
 * list through Chain, then executes it. PreStart and PostEnd hooks surround the run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Common;
using log4net;
using ServiceUtilities;

namespace Scenarios
{
    public abstract class ExecuteChainedCommands : IRunnable
    {
        #region field definitions

        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IEnumerable<IChainedCommand> commands;

        #endregion

        #region abstracts & virtuals

        protected abstract IEnumerable<IChainedCommand> GenerateCommands(NameValue[] parameters);

        protected abstract bool StopOnError { get; }
        #endregion

        public string Id { get; set; }

	    protected virtual void PreStart()
	    {
	    }
	    protected virtual void PostEnd()
	    {
	    }

	    public bool Configure(NameValue[] parameters)
        {
            try
            {
                // If GenerateCommands returns a deferred sequence, it is enumerated only when Run
                // builds the list, so errors inside it surface there rather than here.
                commands = GenerateCommands(parameters);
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
            if (token.IsCancellationRequested)
            {
                log.InfoFormat("{0}: Cancelled {1}", Id, GetType().Name);
                return;
            }
		    try
		    {
			    PreStart();
				using (var chainedCommands =new ChainedCommands(commands))
				{
					var current = chainedCommands.First;
					while (current != null)
					{
						var command = current.Value;
						try
						{
							if (token.IsCancellationRequested)
							{
								log.InfoFormat("{0}: Cancelled {1}", Id, GetType().Name);
								break;
							}
							// Chain is called with the full list immediately before each command's
							// own Execute.
							command.Chain(chainedCommands);
							command.Execute(token);
						}
						catch (Exception ex)
						{
							log.Error(string.Format("{0} Exception doing {1}", Globals.ServerName, command.Id), ex);
							// A failing command is logged, and StopOnError decides whether the
							// remaining commands still run.
							if (StopOnError)
								break;
						}
						finally
						{
							// Advancing in finally keeps the loop moving after a caught error.
							current = current.Next;
						}
					}
				}
		    }
		    finally
		    {
			    // Runs even when PreStart or a command throws, after the using block has disposed
			    // all commands.
			    PostEnd();
		    }
	    }
    }
}
