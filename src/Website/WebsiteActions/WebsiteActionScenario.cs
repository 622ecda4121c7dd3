/*
 * Runs a named list of actions as one scenario. Configure reads iterations (default 1) and
 * timeToRunFor (milliseconds, default 0) and keeps all parameters for the actions. Run repeats
 * executeScenario either until timeToRunFor elapses or for the given number of iterations, pausing
 * one second between passes. Each pass opens its own browser and builds the actions from the
 * container, with Common as the fallback. It then configures them all, performs them in order and
 * disposes the browser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using log4net;
using ServiceUtilities;


namespace Scenarios.Website.WebsiteActions
{
    public abstract class WebsiteActionScenario : IRunnable
    {
        protected readonly ILog log;

        private readonly string scenarioName;
        private readonly string container;
        private readonly List<string> actions;
        private readonly bool useFirefox;
        private NameValue[] parameters;
        private int timeToRunFor;
        private int iterations = 1;

        protected WebsiteActionScenario(string scenarioName, string container, IEnumerable<string> actions, bool useFirefox)
        {
            this.scenarioName = scenarioName;
            this.actions = actions.ToList();
            this.container = container;
            this.useFirefox = useFirefox;
            this.log = LogManager.GetLogger(this.scenarioName);
        }

        private void executeScenario(CancellationToken token)
        {
            try
            {
                // A fresh driver is created for each pass, and the using block disposes it even
                // when an action throws.
                using (var webdriverWrapper = WebDriverFactory.Create(scenarioName, useFirefox))
                {
                    var webActions = WebsiteActionFactory.Factory.ConstructScenario(container, actions).ToList();

                    //configure each action; when one fails to configure, none is performed
                    var configured = true;
                    // The &= operator on bool does not short-circuit, so every action is
                    // configured and logs its own errors even after an earlier one fails.
                    webActions.ForEach(a => configured &= a.Configure(log, webdriverWrapper.WebDriver, parameters));
                    if (!configured) return;

                    //perform each action
                    webActions.ForEach(a =>
                    {
                        try
                        {
                            // return leaves only this lambda call, but each later action checks
                            // the token too, so after cancellation none of the remaining actions
                            // run.
                            if (token.IsCancellationRequested) return;
                            a.Perform(token);
                        }
                        catch (Exception ex)
                        {
                            log.Error(
                                string.Format("{0}: {1} action {2} failed for exception", Globals.ServerName, scenarioName, a.Name),
                                ex);
                            // When ExitOnException is false, the failure is only logged and the
                            // next action runs. Otherwise, the rethrow stops the pass and is
                            // caught below.
                            if (a.ExitOnException) throw;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure ends only this pass; Run goes on to the next one.
                log.Error(
                    string.Format("{0}: {1} failed for exception", Globals.ServerName, scenarioName),
                    ex);
            }   
        }

        #region Implementation of IRunnable

        public string Id { get; set; }

        public bool Configure(NameValue[] parameters)
        {
            // An absent key keeps the current value. A value that Convert.ToInt32 cannot parse
            // throws out of Configure instead of returning false.
            iterations = parameters.ContainsKey("iterations") ? Convert.ToInt32(parameters.GetValue("iterations")) : iterations;
            timeToRunFor = parameters.ContainsKey("timeToRunFor") ? Convert.ToInt32(parameters.GetValue("timeToRunFor")) : timeToRunFor;
            this.parameters = parameters;

            return true;
        }

        public void Run(CancellationToken token)
        {
            try
            {
                // A positive timeToRunFor takes precedence over iterations. For example, 60000
                // keeps starting passes for a minute, and a pass begun at 59 seconds still runs to
                // its end.
                if (timeToRunFor > 0)
                {
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();
                    while (stopwatch.ElapsedMilliseconds < timeToRunFor)
                    {
                        if (token.IsCancellationRequested) break;
                        executeScenario(token);
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    // For example, iterations 3 gives three passes and 0 gives none. A negative
                    // count makes Enumerable.Range throw, which the catch below logs.
                    Enumerable.Range(0, iterations).ToList().ForEach(i =>
                    {
                        if (token.IsCancellationRequested) return;
                        executeScenario(token);
                        Thread.Sleep(1000);
                    });
                }
            }
            catch (Exception ex)
            {
                log.Error(
                    string.Format("{0}: {1} Scenario - failed for exception - ending", Globals.ServerName, scenarioName),
                    ex);
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// There is nothing to release here, because each pass's driver is disposed inside
        /// executeScenario.
        /// </summary>
        public void Dispose()
        {
            //do nothing
        }

        #endregion
    }
}
