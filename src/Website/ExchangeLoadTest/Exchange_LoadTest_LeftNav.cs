/*
 * Drives a left-navigation load test until it is cancelled or until duration minutes pass. Each
 * outer pass opens a fresh driver, adds the two site cookies, sets the useClassicSite tagged value
 * through the service layer, logs in, enters the body frame and selects the main event. Failures
 * in those steps are logged with a screenshot, but the pass still goes on. An inner loop then runs
 * for interval milliseconds: it clicks a random sub-event, expands its markets and refreshes
 * prices, pacing each round to activityRate milliseconds. Leaving the using block disposes the
 * driver, so every outer pass is a new browser session.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Common;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer;
using log4net;
using ServiceUtilities;

namespace Scenarios.Website.ExchangeLoadTest
{
    /// <summary>
    /// The settings used below (username, password, duration, interval, activityRate, siteCookies,
    /// eventList and the URLs) are not declared here and come from the base class.
    /// </summary>
    public class Exchange_LoadTest_LeftNav : Exchange_LoadTest_Base
    {
        /// <summary>
        /// Defaults to a 120-second page-load timeout and, through the next constructor, a 5-second
        /// element timeout.
        /// </summary>
        public Exchange_LoadTest_LeftNav()
            : this(120)
        {
        }

        public Exchange_LoadTest_LeftNav(double pageLoadTimeOut)
            : this(pageLoadTimeOut, 5)
        {
        }

        public Exchange_LoadTest_LeftNav(double pageLoadTimeOut, double elementPresentTimeout)
            : base("Exchange_LoadTest_LeftNav", pageLoadTimeOut, elementPresentTimeout)
        {
        }

        protected override void execute(CancellationToken token)
        {
            try
            {
                log.InfoFormat("{0} {1}: Starting", Globals.ServerName, username);
                var scenarioStopWatch = new Stopwatch();
                scenarioStopWatch.Start();
                // duration is read as minutes. With duration 30, new sessions keep starting until
                // 30 minutes after the start, and a pass already under way still finishes its
                // inner loop.
                while (!token.IsCancellationRequested &&
                       TimeSpan.FromMilliseconds(scenarioStopWatch.ElapsedMilliseconds) <
                       TimeSpan.FromMinutes(duration))
                {
                    try
                    {
                        // Creates a PhantomJS driver (useFirefox is false) with a 120-second
                        // page-load timeout and a 10-second implicit wait; it is disposed at the
                        // end of each outer pass.
                        using (var wrappedInstance = WebDriverFactory.Create(scenario, false, 120, 10))
                        {
                            // Both cookies are added only when the first one is not already among
                            // the driver's cookies, so siteCookies must hold at least two entries.
                            if (
                                !wrappedInstance.WebDriver.Manage().Cookies.AllCookies
                                    .Contains(siteCookies[0]))
                            {
                                wrappedInstance.WebDriver.Manage().Cookies.AddCookie(siteCookies[0]);
                                wrappedInstance.WebDriver.Manage().Cookies.AddCookie(siteCookies[1]);
                                log.Info(string.Format("{0} {1} Cookie values added",
                                    Globals.ServerName,
                                    username));
                            }
                            log.Info(string.Format("{0} {1} New Webdriver instance created", Globals.ServerName,
                                username));

                            // eventList is comma-separated; for example "101,202" gives
                            // ["101","202"], and these ids feed selectLeftNavMainEvent and
                            // getLastEventId below.
                            var eventIds = eventList.Split(',');
                            try
                            {
                                var taggedValues = new[]
                                {
                                    new TaggedValue
                                    {
                                        name = "useClassicSite",
                                        value = landingPageCookieValue
                                    }
                                };

                                // A false return becomes an exception that the catch below logs.
                                // Login and event selection are then skipped, but the left-nav
                                // loop still runs.
                                var isAdded = Exchange_LoadTest_Utils.addPunterTaggedValue(username, password, iapiUrl, taggedValues);
                                if (!isAdded)
                                {
                                    throw new Exception("Error adding addPunterTaggedValue");
                                }
                               
                                //login
                                wrappedInstance.logPunterIn(username, password, websiteUrl);

                                //select body frame to find left nav elements
                                wrappedInstance.selectBodyFrame(username);

                                //select first event
                                wrappedInstance.selectLeftNavMainEvent(eventIds);
                            }
                            catch (Exception ex)
                            {
                                log.Error(
                                    string.Format("{0} {1} Exception during login and left nav", Globals.ServerName,
                                        username),
                                    ex);
                                // The pass is not abandoned here; the inner loop below still runs
                                // against whatever page the driver is on.
                                Screenshots.Get(wrappedInstance.WebDriver).Debug("punter_login_leftnav");
                            }

                            // This stopwatch starts after login, so interval bounds only the
                            // repeated clicking and not the login steps.
                            var repeatLeftNavStopWatch = new Stopwatch();
                            repeatLeftNavStopWatch.Start();
                            var rnd = new Random();  //left nav item to select
                            // interval is in milliseconds; for example, 600000 gives ten minutes
                            // of clicking in one login session before the outer loop may open a
                            // new driver.
                            while (!token.IsCancellationRequested &&
                                   TimeSpan.FromMilliseconds(repeatLeftNavStopWatch.ElapsedMilliseconds) <
                                   TimeSpan.FromMilliseconds(interval)) //this is for left nav repeatition under same login session
                            {
                                var loopStopWatch = new Stopwatch();
                                loopStopWatch.Start();
                                try
                                {
                                    try
                                    {
                                        //final activity , keep repeating this
                                        //event tree and right panel might be already expanded from previous iterations
                                        var eventElements =
                                            wrappedInstance.selectSubEventList(eventIds.getLastEventId());
                                        // An empty list ends the inner loop early. The finally
                                        // block still runs its pacing sleep, then the driver is
                                        // disposed and the outer loop starts a new session.
                                        if (eventElements.Count == 0)
                                        {
                                            log.Info(string.Format("{0} {1} No sub events available on left nav",
                                                Globals.ServerName, username));
                                            Screenshots.Get(wrappedInstance.WebDriver)
                                                .Error("punter_no_sub_events_on_leftnav");
                                            break;
                                        }
                                        // The upper bound is exclusive, so with 4 sub-events the
                                        // index is 0 to 3.
                                        var eventIndex = rnd.Next(0,
                                            eventElements.Count); //select a random sub event
                                        var eventElement = eventElements[eventIndex];
                                        // The text is read before the click, and that name is then
                                        // used to find the markets and refresh buttons of the
                                        // clicked event.
                                        var eventElementName = eventElement.Text;
                                        eventElement.Click(); //expand the right panel
                                        
                                        log.Info(string.Format(
                                            "{0} {1} Successful click on event {2} under parent id {3} random index {4}",
                                            Globals.ServerName, username, eventElementName,
                                            eventIds.getLastEventId(), eventIndex));
                                        // Fixed two-second pauses separate the click, the market
                                        // expansion and the price refresh.
                                        Thread.Sleep(2000);
                                        wrappedInstance.expandAllMarkets(username,
                                            eventIds.getLastEventId(), eventElementName);
                                        Thread.Sleep(2000);
                                        //refresh prices
                                        wrappedInstance.clickRefreshButtons(username, eventElementName);
                                    }
                                    catch (Exception innerEx)
                                    {
                                        // An error in one round is logged with a screenshot, and
                                        // the loop goes on to the next round.
                                        log.Error(
                                            string.Format("{0} {1} Exception in click event", Globals.ServerName,
                                                username),
                                            innerEx);
                                        Screenshots.Get(wrappedInstance.WebDriver)
                                            .Debug("punter_click_event");
                                    }
                                }
                                finally
                                {
                                    loopStopWatch.Stop();
                                    // Pads each round to activityRate milliseconds. With
                                    // activityRate 5000, a 4200 ms round sleeps 800 ms, while a
                                    // 6000 ms round gives -1000 and no sleep.
                                    var sleepTimeInMS =
                                        TimeSpan.FromMilliseconds(activityRate).TotalMilliseconds -
                                        loopStopWatch.ElapsedMilliseconds;
                                    if (sleepTimeInMS > 0)
                                    {
                                        Thread.Sleep(TimeSpan.FromMilliseconds(sleepTimeInMS));
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Only exceptions that escape the using block arrive here, such as a
                        // driver that cannot be created or a failed cookie step. The rethrow ends
                        // the outer loop and reaches the catch below.
                        log.Error(
                            string.Format("{0} {1} Exception creating login instance", Globals.ServerName,
                                username),
                            ex);
                        throw;
                    }
                }
            }
            catch (Exception ex1)
            {
                // Logs the failure again under the scenario name and rethrows it, so the caller of
                // execute sees the failure.
                log.Error(
                    string.Format("{0} {1} Exception in Exchange_LoadTest_LeftNav", Globals.ServerName,
                        username),
                    ex1);
                throw;
            }
        }
    }
}
