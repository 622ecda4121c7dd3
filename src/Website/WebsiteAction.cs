/*
 * Base for the actions that a scenario chains together. Configure keeps the shared logger and
 * driver and fills a fresh T from the parameters, returning false on failure. Perform then times
 * doAction; when doAction throws, Perform saves a screenshot named Username_perform_Name and
 * rethrows, and it logs the outcome either way. Configure must run before Perform, because Perform
 * relies on the logger and parameters that Configure sets.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Common;
using log4net;
using OpenQA.Selenium;
using Scenarios.Website.WebsiteActions;
using ServiceUtilities;

namespace Scenarios.Website
{
    abstract class WebsiteAction<T> : IWebsiteAction, WebsiteActions.IWebsiteAction where T : WebsiteActionParameters, new()
    {
        protected ILog log;
        protected IWebDriver webdriver;
        protected T myParameters;

        protected abstract void doAction(CancellationToken token);

        protected WebsiteAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// True by default, so a failing action stops the remaining actions of the scenario pass; a
        /// subclass overrides this to let later actions run.
        /// </summary>
        public virtual bool ExitOnException
        {
            get { return true; }
        }

        public bool Configure(ILog log, IWebDriver webdriver, NameValue[] parameters)
        {
            bool success = true;
            // These are stored before parsing, so the driver and logger are set even when
            // extraction fails.
            this.webdriver = webdriver;
            this.log = log;
            try
            {
                myParameters = new T();
                myParameters.ExtractMyParameters(parameters);
            }
            catch (Exception ex)
            {
                log.Error(Globals.ServerName + ": Error in Configure: " + Name, ex);
                success = false;
            }
            return success;
        }

        public void Perform(CancellationToken token)
        {
            bool success = true;
            var stopWatch = new Stopwatch();
            try
            {
                stopWatch.Start();
                doAction(token);
            }
            catch (Exception)
            {
                Screenshots.Get(webdriver).Error(myParameters.Username + "_perform_" + Name);
                success = false;
                throw;
            }
            finally
            {
                stopWatch.Stop();
                log.InfoFormat("{0}: {1} completed {2} in {3}ms", Globals.ServerName, Name, success ? "successfully" : "with errors", stopWatch.ElapsedMilliseconds);
            }
        }
    }
}
