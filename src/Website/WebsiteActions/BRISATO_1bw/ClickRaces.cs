/*
 * Finds the race links in the left navigation once and throws if there are none. Then, until
 * Interval milliseconds pass or the token is cancelled, it clicks a random link each round and
 * pads each round to ActivityRate milliseconds. Only a failed click is caught and logged; the loop
 * keeps going.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using log4net;
using OpenQA.Selenium;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1bw
{
    class ClickRacesParameters : WebsiteActionParameters
    {
        /// <summary>
        /// Target length of one round, in milliseconds.
        /// </summary>
        public long ActivityRate { get; private set; }

        /// <summary>
        /// Total time for the click loop, in milliseconds. A null value converts to 0, so the loop
        /// does not run.
        /// </summary>
        public long Interval { get; private set; }

        protected override void extractMyParameters(global::Common.NameValue[] parameters)
        {
            ActivityRate = Convert.ToInt64(parameters.GetValue("activityRate"));
            Interval = Convert.ToInt64(parameters.GetValue("interval"));
        }
    }

    class ClickRaces : WebsiteAction<ClickRacesParameters>
    {
        public ClickRaces()
            : base("ClickRaces") { }

        protected override void doAction(CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return;

            var username = myParameters.Username;

            // The lookup runs in the driver's current frame. ClickCard finds this left navigation
            // inside the fragment iframe and leaves the driver there.
            var items = webdriver.FindElements(By.XPath("//*[@id='gep-leftNavToday']/div[(@raceid)]/a[@class='gep-name']"));

            if (items.Count == 0)
            {
                Screenshots.Get(webdriver).Error(username + "_no_races_on_leftnav");
                log.ErrorFormat("{0} {1} No Races On Left Nav Available", Globals.ServerName, username);
                // Throwing here ends the action before any click; later per-click failures are
                // only logged.
                throw new Exception("No races available");
            }

            // A fixed seed gives the same order of picks on each run whenever the race count is
            // the same.
            var rnd = new Random(23);

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // Checked before each round only, so a round that has started always runs to the end
            // of its pause.
            while (!token.IsCancellationRequested && TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds) < TimeSpan.FromMilliseconds(myParameters.Interval))
            {
                var sw = new Stopwatch();
                sw.Start();
               
                try
                {
                    // Picks 0 through Count-1 from the list read once above.
                    var sel = rnd.Next(0, items.Count);

                    //Click random race on cards
                    try
                    {
                        items[sel].Click();
                    }
                    catch (Exception ex)
                    {
                        Screenshots.Get(webdriver).Debug(username + "_1b_click_race");
                        log.Error(Globals.ServerName + ": " + username + " Click random race on Card", ex);
                    }
                }
                finally
                {
                    sw.Stop();
                    // For example, ActivityRate 5000 and a 700 ms click give a 4300 ms sleep that
                    // the token cannot interrupt.
                    var sleepRequired = TimeSpan.FromMilliseconds(myParameters.ActivityRate).TotalMilliseconds -
                                        sw.ElapsedMilliseconds;

                    if (sleepRequired > 0)
                    {
                        Thread.Sleep(TimeSpan.FromMilliseconds(sleepRequired));
                    }
                }
            }
        }
        public override bool ExitOnException
        {
            get { return false; }
        }
    }
}
