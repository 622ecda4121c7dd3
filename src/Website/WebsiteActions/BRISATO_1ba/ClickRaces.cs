/*
 * Finds the race links in the left navigation once and throws if there are none. Then, until
 * Interval milliseconds pass or the token is cancelled, it clicks one of those links at random
 * each round and pads each round to ActivityRate milliseconds. Screenshots and logs are labelled
 * Anonymous rather than with a username.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using log4net;
using OpenQA.Selenium;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1ba
{
    class ClickRaces : WebsiteAction<ClickRacesParameters>
    {
        public ClickRaces() : base("ClickRaces") { }

        protected override void doAction(CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return;

            // The list is read once, and the same element references are clicked in every round. A
            // click that fails later is only logged.
            var items = webdriver.FindElements(By.XPath("//*[@id='gep-leftNavToday']/div[(@raceid)]/a[@class='gep-name']"));

            if (items.Count == 0)
            {
                Screenshots.Get(webdriver).Error("Anonymous_no_races_on_leftnav");
                log.Error(Globals.ServerName + ": Anonymous No Races On Left Nav Available" );
                // Unlike the per-round failures below, an empty list throws and ends the action
                // before the loop starts.
                throw new Exception("No races available");
            }

            // A fixed seed, so the order of clicked races repeats from run to run when the race
            // count is the same.
            var rnd = new Random(23);
            
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // Elapsed time is checked only before each round, so the last round can end after
            // Interval.
            while (!token.IsCancellationRequested && TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds) < TimeSpan.FromMilliseconds(myParameters.Interval))
            {
                var sw = new Stopwatch();
                sw.Start();

                try
                {

                    var sel = rnd.Next(0, items.Count);

                    //Click random race on cards
                    try
                    {
                        items[sel].Click();
                    }
                    catch (Exception ex)
                    {
                        Screenshots.Get(webdriver).Debug("Anonymous_1b_click_race");
                        log.Error(Globals.ServerName + ": Anonymous Click random race on Card", ex);
                    }

                }
                finally
                {
                    sw.Stop();
                    // For example, ActivityRate 3000 and a 400 ms click give a 2600 ms sleep. A
                    // click slower than ActivityRate gives no sleep, and the token is not checked
                    // during the sleep.
                    var sleepRequired = TimeSpan.FromMilliseconds(myParameters.ActivityRate).TotalMilliseconds -
                                   sw.ElapsedMilliseconds;

                    if (sleepRequired > 0)
                    {
                        Thread.Sleep(TimeSpan.FromMilliseconds(sleepRequired));
                    }
                }
            }
        }
    }
}
