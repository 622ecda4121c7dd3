/*
 * Provides the shared setup and run wrapper for load-test scenarios. A test framework calls
 * Configure with name/value parameters, which fill the protected fields and site cookies that
 * derived classes read. It then calls Run, which passes the cancellation token to the derived
 * execute method. Configure logs any exception and reports it as a false result, while Run logs
 * and rethrows. Configure must therefore succeed before Run, because execute depends on the fields
 * it sets.
 */
using Common;
using Scenarios.Lib;
using ServiceUtilities;
using log4net;
using OpenQA.Selenium;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Scenarios.Website.ExchangeLoadTest
{
    /// <summary>
    /// Derived classes pass their scenario name to the constructor and implement execute; parameter
    /// parsing, logging and the public entry points are shared here.
    /// </summary>
    public abstract class Exchange_LoadTest_Base : IRunnable, IDisposable
    {
        #region "Fields"

        /* Shared Members */
        protected readonly ILog log;
        /// <summary>
        /// Scenario name, used as the logger name and by derived classes when they create the web
        /// driver.
        /// </summary>
        protected readonly string scenario;

        /* Exchange_LoadTest_Base Members*/
        protected string username;
        protected string password;
        protected string websiteUrl;
        protected string iapiUrl;
        protected string eventList;
        /// <summary>
        /// Total run length in minutes; derived loops compare elapsed time against
        /// TimeSpan.FromMinutes of this value.
        /// </summary>
        protected double duration;
        /// <summary>
        /// Target length in milliseconds of one activity cycle; a cycle that finishes early sleeps
        /// for the rest.
        /// </summary>
        protected double activityRate;
        protected double interval;
        /// <summary>
        /// Built in configure, so it stays null until Configure has run.
        /// </summary>
        protected Cookie[] siteCookies;
        protected string landingPageCookieValue;
        #endregion

        #region "Constructors"
        /// <summary>
        /// The scenario is stored before the logger is created from it, so all log output for the
        /// scenario goes under that name.
        /// </summary>
        protected Exchange_LoadTest_Base(string scenario, double pageLoadTimeout, double elementPresentTimeout)
        {
            this.scenario = scenario;
            log = LogManager.GetLogger(this.scenario);
        }
        #endregion

        #region "Public Properties"
        /// <summary>
        /// Included in the error log lines of Configure and Run; it is null unless the caller
        /// assigns it.
        /// </summary>
        public string Id
        {
            get;
            set;
        }
        #endregion

        #region "Private Methods"

        abstract protected void execute(CancellationToken token);

        /// <summary>
        /// Each parameter is checked with Util.CheckParameters against the same StringBuilder. When
        /// the check passes, the value is read; otherwise the field takes its default, which is
        /// null for strings.
        /// </summary>
        protected virtual void configure(NameValue[] parameters)
        {
            var builder = new StringBuilder();
            username = Util.CheckParameters("userName", parameters, builder, true) ? parameters.GetValue("userName") : null;
            password = Util.CheckParameters("password", parameters, builder, true) ? parameters.GetValue("password") : null;
            eventList = Util.CheckParameters("eventList", parameters, builder, true) ? parameters.GetValue("eventList") : null;
            duration = Util.CheckParameters("duration", parameters, builder, true) ? Convert.ToDouble(parameters.GetValue("duration")) : 30; //default duration is 30 minutes
            activityRate = Util.CheckParameters("activityRate", parameters, builder, true) ? Convert.ToDouble(parameters.GetValue("activityRate")) : 60000; // default activity rate is 60000ms
            interval = Util.CheckParameters("interval", parameters, builder, true) ? Convert.ToDouble(parameters.GetValue("interval")) : 300000; // default interval is 300000ms
            websiteUrl = Util.CheckParameters("webSiteUrl", parameters, builder, true) ? parameters.GetValue("webSiteUrl") : null;
            iapiUrl = Util.CheckParameters("iapiUrl", parameters, builder, true) ? parameters.GetValue("iapiUrl") : null;
            // Read before the cookies are built, because the second cookie takes this value. Both
            // cookies expire one day after Configure runs, measured in local time.
            landingPageCookieValue = Util.CheckParameters("landingPageCookieValue", parameters, builder, true) ? parameters.GetValue("landingPageCookieValue") : null;
            
            // set the site cookies
            siteCookies = new[] { new Cookie("Prefs-1-BDQ-1", "38|1|197|0|0|5|1|0|0|1|0|1|100|en|1|2|0|30|60|90|120|150|1|1|1|Decimal|0|0|0|0|7000/12/31 00:00:00|7000/12/31 00:00:00|1|1|1|3|3|0|1|1|2,5,10,20,50~75,100,150,200,250|0|1|1|0|2,5,10,20,50~75,100,150,200,250|1|exchange|0|1443439241585.16|1|0|1|1|0|0|7|0|1|1|1|1000|1|1", "exchange.example", "/", DateTime.Now.AddDays(1)),
                                 new Cookie("useClassicSite", landingPageCookieValue, "exchange.example", "/", DateTime.Now.AddDays(1))};

            // The password is replaced by a fixed mask. Every other value is logged as it stands,
            // including any defaults that were applied.
            log.InfoFormat("UserName {0}, Password {1}, EventList {2}, Duration {3}, ActivityRate {4}, Interval {5}, WebSiteUrl {6} IAPIUrl {7} LandingPageCookieValue {8}",
                                              username, "********", eventList, duration, activityRate, interval, websiteUrl, iapiUrl, landingPageCookieValue);
        }

        #endregion

        #region "Interface Method Implementations"
        /// <summary>
        /// Allow the test framework to configure the scenario
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public bool Configure(NameValue[] parameters)
        {
            // Starts true and is cleared only in the catch, so any exception from configure yields
            // false instead of propagating to the framework.
            bool success = true;
            try
            {
                configure(parameters);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} {1} Configure Exception", Globals.ServerName, Id), ex);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Start the Scenario (base implementation handles general timing issues)
        /// </summary>
        /// <param name="token"></param>
        public void Run(CancellationToken token)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                // execute runs synchronously on the caller's thread; acting on cancellation is
                // left to the derived implementation, which checks the token.
                execute(token);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} {1} Exception in Run()", Globals.ServerName, Id), ex);
                // The bare throw keeps the original stack trace, so the framework still sees the
                // failure after it has been logged with the server name and Id.
                throw;
            }
            finally
            {
                sw.Stop();
            }
        }

        /// <summary>
        /// Dispose of scenario resources
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }

}
