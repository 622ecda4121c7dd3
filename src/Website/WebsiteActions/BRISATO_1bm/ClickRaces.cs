/*
 * Waits for the race navigator, then clicks each race once in index order, padding each click to
 * ActivityRate milliseconds. It then clicks race 0 again and waits for the navigator. The token is
 * checked before each click and before the final return to race 0.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1bm
{
    class ClickRacesParameters : WebsiteActionParameters
    {
        /// <summary>
        /// Milliseconds per race click. A null value converts to 0, which makes each pause 1 ms.
        /// </summary>
        public long ActivityRate { get; private set; }

        protected override void extractMyParameters(global::Common.NameValue[] parameters)
        {
            ActivityRate = Convert.ToInt64(parameters.GetValue("activityRate"));
        }
    }

    class ClickRaces : WebsiteAction<ClickRacesParameters>
    {
        public ClickRaces()
            : base("ClickRaces") { }

        protected override void doAction(CancellationToken token)
        {
            if (token.IsCancellationRequested) return;

            //Click on each race to ensure we are currently betting on the race being watched
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementExists(By.ClassName("gep-race-navigator")));

            // The list is used only for its count. Clicks look races up by data-race-index 0 to
            // Count-1, so those indexes must match the list positions.
            var races = webdriver.FindElements(By.XPath("//ul[contains(@class, 'gep-race-navigator')]/li"));
            log.DebugFormat("Found {0} races", races.Count);
            var sw = new Stopwatch();
            Enumerable.Range(0, races.Count).ToList().ForEach(raceIndex =>
            {
                // This return leaves only the lambda for this index. ForEach still calls it for
                // the remaining indexes, but each call returns at once.
                if (token.IsCancellationRequested) return;

                sw.Restart();
                log.DebugFormat("Click race {0}", raceIndex);
                webdriver.FindElement(By.XPath(string.Format("//a[@data-race-index='{0}']", raceIndex))).Click();
                sw.Stop();
                // For example, ActivityRate 2000 and a 300 ms click give 1700 ms. A click slower
                // than ActivityRate still sleeps 1 ms.
                Thread.Sleep(sw.ElapsedMilliseconds > myParameters.ActivityRate ? 1 : (int)(myParameters.ActivityRate - sw.ElapsedMilliseconds));
            });

            // On cancellation the browser stays on whichever race was clicked last.
            if (token.IsCancellationRequested) return;

            //Always go back to first race, because hierarchy will always return first listed default event to be the last
            log.Debug("Click race 0");
            webdriver.FindElement(By.XPath("//a[@data-race-index='0']")).Click();
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementExists(By.ClassName("gep-race-navigator")));
        }

        public override bool ExitOnException
        {
            get { return false; }
        }
    }
}
