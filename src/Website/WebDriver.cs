/*
 * Base for scenarios that drive one browser directly. The constructor opens a driver through
 * WebDriverFactory, the public Configure and Run wrap the subclass's configure and execute, and
 * Dispose releases the driver. Configure turns exceptions into a false return, while Run logs the
 * outcome and elapsed time and then rethrows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Common;
using log4net;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.PhantomJS;
using OpenQA.Selenium.Support.UI;
using ServiceUtilities;

namespace Scenarios.Website
{
    public abstract class WebDriver : IRunnable, IDisposable
    {
        private readonly IWebDriverInstance webDriverInstance;
        protected readonly string scenarioGuid = Guid.NewGuid().ToString();
        protected readonly ILog log;
        protected readonly string scenario;
        private bool isDisposed = false;

        protected abstract void configure(NameValue[] parameters);
        protected abstract void execute(CancellationToken token);

        protected IWebDriver webDriver
        {
            get
            {
                if (webDriverInstance == null)
                {
                    return null;
                }
                return webDriverInstance.WebDriver;
            }
        }

        /// <summary>
        /// The browser starts here, at construction, before Configure is called, and it stays open
        /// until Dispose.
        /// </summary>
        protected WebDriver(string scenario, bool useFirefox = false, double pageLoadTimeout = 120, double elementPresentTimeout = 10)
        {
            this.scenario = scenario;
            log = LogManager.GetLogger(this.scenario);
            webDriverInstance = WebDriverFactory.Create(scenario, useFirefox, pageLoadTimeout, elementPresentTimeout);
        }

        public string Id { get; set; }
        /// <summary>
        /// Logs the exception and returns false instead of throwing when the subclass's configure
        /// fails.
        /// </summary>
        public bool Configure(NameValue[] parameters)
        {
            bool success = true;
            try
            {
                configure(parameters);
            }
            catch (Exception ex)
            {
                log.Error(Globals.ServerName + ": Configure Exception", ex);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Success and elapsed time are logged in the finally block whether execute returns or
        /// throws. An exception is logged, marks the run as failed and is rethrown to the caller.
        /// </summary>
        public void Run(CancellationToken token)
        {
            bool success = true;
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {
                execute(token);
            }
            catch(Exception ex)
            {
                success = false;
                log.Error(Globals.ServerName + ": Exception in Run()", ex);
                throw;
            }
            finally
            {
                stopWatch.Stop();
                log.InfoFormat("{0} - {1} - Success {2} Time Taken {3}", Globals.ServerName, scenario, success ? "yes" : "no", stopWatch.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Only disposing true releases the driver. isDisposed is set in the finally block, so
        /// after a failed attempt later calls do nothing and the error is only logged.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    try
                    {
                        log.Debug(string.Format("{0} {1} Disposing WebDriverInstance", Globals.ServerName, Id));
                        webDriverInstance.Dispose();
                        log.Debug(string.Format("{0} {1} Disposed WebDriverInstance", Globals.ServerName, Id));
                    }
                    catch (Exception ex)
                    {
                        log.Error(Globals.ServerName + ": Error", ex);
                    }
                    finally
                    {
                        isDisposed = true;    
                    }
                }
            }
        }


        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The screenshot is named username_description; for example, user1 and login give
        /// user1_login.
        /// </summary>
        protected void TakeScreenshot(string description, string username)
        {
            Screenshots.Get(webDriver).Error(username + "_" + description);
        }
    }
}
