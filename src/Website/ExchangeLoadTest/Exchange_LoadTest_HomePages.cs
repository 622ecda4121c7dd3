/*
 * Runs an anonymous browsing load test. It opens one web driver, adds the two configured site
 * cookies if they are missing, loads the site and switches into the body frame. It then keeps
 * clicking a randomly chosen popular link until the configured duration has passed or cancellation
 * is requested. Each cycle is padded with sleep so that it lasts at least activityRate
 * milliseconds. A failed click is logged with a screenshot and the loop goes on; failures
 * elsewhere are logged and rethrown to Run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using ServiceUtilities;
using OpenQA.Selenium;
using Scenarios.Lib;

namespace Scenarios.Website.ExchangeLoadTest
{
    public class Exchange_LoadTest_HomePages : Exchange_LoadTest_Base
    {
        #region "Constructors"
        /// <summary>
        /// The constructor chain fills in defaults: with no arguments the timeouts are 120 and 5,
        /// and with one argument the element timeout stays 5.
        /// </summary>
        public Exchange_LoadTest_HomePages() : this(120) { }
        public Exchange_LoadTest_HomePages(double pageLoadTimeOut)
            : this(pageLoadTimeOut, 5) { }
        public Exchange_LoadTest_HomePages(double pageLoadTimeOut, double elementPresentTimeout)
            : base("Exchange_LoadTest_HomePages", pageLoadTimeOut, elementPresentTimeout) { }
        #endregion
        
        #region "Real tests"

        /// <summary>
        /// Needs Configure to have run first, because eventList, siteCookies, websiteUrl, duration
        /// and activityRate all come from the base fields.
        /// </summary>
        protected override void execute(CancellationToken token)
        {
            try
            {
                log.InfoFormat("{0} {1}: Starting", Globals.ServerName, "anonymous");

                // One Random instance serves the whole run, so successive picks come from a single
                // sequence.
                Random rd = new Random();

                // get a list of events from the string
                List<string> eventlist = eventList.Split(',').ToList();
                // The split above turns "a,b,c" into three link texts, and a null eventList throws
                // there and reaches the outer catch. This stopwatch times the whole run, including
                // driver creation and the first page load, against duration.
                var _swTotal = new Stopwatch();
                _swTotal.Start();

                // The driver is created for this scenario and disposed when the block ends, even
                // if an exception escapes.
                using (var webDriverInstance = WebDriverFactory.Create(scenario, false, 120, 10))
                {
                    // if cookies are not added yet then add them - the site doesn't clear them once set
                    if (!webDriverInstance.WebDriver.Manage().Cookies.AllCookies.Contains(siteCookies[0]))
                    {
                        // Both cookies are added together, and the check looks only at whether the
                        // first one is present.
                        webDriverInstance.WebDriver.Manage().Cookies.AddCookie(siteCookies[0]);
                        webDriverInstance.WebDriver.Manage().Cookies.AddCookie(siteCookies[1]);
                        log.Info(string.Format("{0} {1} Cookie values added", Globals.ServerName, username));
                    }

                    log.Info(string.Format("{0} {1} New Webdriver instance created", Globals.ServerName, "anonymous"));

                    webDriverInstance.WebDriver.Navigate().GoToUrl(websiteUrl);
                    // directly logging in now so need to wait for the page title to return before progressing
                    Thread.Sleep(5000);
                    log.InfoFormat("{0} {1}: Loaded Site - Title {2} Url {3}", Globals.ServerName, username, webDriverInstance.WebDriver.Title, webDriverInstance.WebDriver.Url);                    
                    
                    // From here on, every link lookup runs inside the body iframe that this call
                    // enters.
                    webDriverInstance.selectBodyFrame("anonymous");
                    // The loop ends on cancellation, or once elapsed time reaches duration
                    // minutes; with duration 30 it stops after 30 minutes. A cycle that has
                    // already started still runs to its end, including its sleep.
                    while (!token.IsCancellationRequested && TimeSpan.FromMilliseconds(_swTotal.ElapsedMilliseconds) < TimeSpan.FromMinutes(duration))
                    {
                        var _swTrip = new Stopwatch();
                        _swTrip.Start();
                        try
                        {
                            // select a random event link from the event string array passed in
                            //select one of the popular links
                            try
                            {
                                // Next(0, Count) returns 0 to Count - 1, so every entry can be
                                // picked; with three events the index is 0, 1 or 2.
                                int randomIndex = rd.Next(0, eventlist.Count);
                                var eventString = eventlist[randomIndex];
                                // This two-second pause falls inside the cycle stopwatch, so it
                                // counts toward activityRate.
                                Thread.Sleep(2000);
                                webDriverInstance.selectLeftPopularLink(eventString);
                                log.Info(string.Format(
                                    "{0} {1} Successful click link {2} with random index {3}",
                                    Globals.ServerName,
                                    username,
                                    eventString,
                                    randomIndex));
                            }
                            catch (Exception ex)
                            {
                                // Click failures are not rethrown, so one missing link does not
                                // end the run; a debug screenshot is saved instead.
                                log.Error(string.Format("{0} Exception in click link", Globals.ServerName), ex);
                                ServiceUtilities.Screenshots.Get(webDriverInstance.WebDriver).Debug("anonymous_click_link");
                            }
                        }
                        finally
                        {
                            // Example: with activityRate 60000 and a 12500 ms cycle, the thread
                            // sleeps 47500 ms; a cycle longer than 60000 ms gets no sleep.
                            // Thread.Sleep does not watch the token, so cancellation waits out any
                            // remaining sleep.
                            _swTrip.Stop();
                            var _next = TimeSpan.FromMilliseconds(activityRate).TotalMilliseconds - _swTrip.ElapsedMilliseconds;
                            if (_next > 0)
                            {
                                Thread.Sleep(TimeSpan.FromMilliseconds(_next));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged with the scenario context, then rethrown so that Run logs it again and
                // passes it to the framework.
                log.Error(string.Format("{0} {1} Exception in Exchange_LoadTest_HomePages", Globals.ServerName, "anonymous"), ex);
                throw;
            }
        }
        #endregion
    }
}
