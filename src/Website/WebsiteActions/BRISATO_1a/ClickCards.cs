/*
 * Opens the toteboard menu, then works in rounds until Interval milliseconds have passed or the
 * token is cancelled. Each round clicks a random card, picks a random race, and picks a random
 * track in the last browser window, then pads the round out to ActivityRate milliseconds. The
 * parameter class reads those two numbers. The static class adds both picking steps as IWebDriver
 * extension methods; each catches its own errors, logs them at debug level and takes a screenshot.
 * performPopUpWindow always ends by switching into the brisato2 frame of the window that was
 * current on entry, and the round's final wait then runs in that frame.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using log4net;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.Extensions;
using OpenQA.Selenium.Support.UI;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1a
{
    class ClickCardsParameters : WebsiteActionParameters
    {
        public long ActivityRate { get; private set; }
        public long Interval { get; private set; }

        protected override void extractMyParameters(global::Common.NameValue[] parameters)
        {
            // Both values are milliseconds. A null value converts to 0: an Interval of 0 means the
            // loop never runs, and an ActivityRate of 0 means no pause between rounds.
            ActivityRate = Convert.ToInt64(parameters.GetValue("activityRate"));
            Interval = Convert.ToInt64(parameters.GetValue("interval"));
        }
    }

    class ClickCards : WebsiteAction<ClickCardsParameters>
    {
        public ClickCards()
            : base("ClickCards")
        {
        }


        protected override void doAction(CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return;

            var username = myParameters.Username;

            var sw = new Stopwatch();
            // The fixed seed gives the same sequence of card picks on every run whenever the card
            // counts match. The extension methods use unseeded generators instead.
            var rnd = new Random(23);

            // This wait is outside the loop's try, so a missing menu after 10 s throws a timeout
            // and ends the action before any round starts.
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(10)).Until(
                ExpectedConditions.ElementExists(By.Id("menu-toteboard")));
            webdriver.FindElement(By.Id("menu-toteboard")).Click();

            sw.Start();

            // Time is checked only between rounds, so a round in progress always finishes and the
            // total can pass Interval. For example, Interval 60000 with ActivityRate 5000 gives
            // about 12 rounds.
            while (!token.IsCancellationRequested && TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds) < TimeSpan.FromMilliseconds(myParameters.Interval))
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                try
                {
                    var cards = webdriver.FindElements(By.ClassName("lnkMyTrack"));

                    // Finding no cards does not stop the loop; the round is still padded and the
                    // next round searches again.
                    if (cards.Count == 0)
                    {
                        Screenshots.Get(webdriver).Debug(username + "_nocardsavailable");
                        log.ErrorFormat("{0} {1} No Cards Available", Globals.ServerName, username);
                    }
                    else
                    {
                        // Click on random card
                        var index = rnd.Next(0, cards.Count);
                        // Next(0, Count) returns 0 through Count-1, so every card can be picked.
                        cards[index].Click();
                        Thread.Sleep(1000);

                        // The race is changed in the current page before performPopUpWindow moves
                        // focus to the last window. On return, focus is in the brisato2 frame of
                        // the original window.
                        webdriver.performRaceChange(myParameters.Username);

                        webdriver.performPopUpWindow(myParameters.Username);

                        new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(
                            ExpectedConditions.ElementExists(By.Id("bp-toptracks")));

                    }
                }
                catch (Exception ex)
                {
                    // Any failure in a round, including the 30 s wait, is logged and the loop goes
                    // on; only elapsed time or cancellation ends it.
                    log.Error(Globals.ServerName + ": " + username + " Finding top level cards", ex);
                }
                finally
                {
                    stopwatch.Stop();
                    // The pause is ActivityRate minus the time this round took. For example, 5000
                    // - 3200 gives a sleep of 1800 ms, while a 6000 ms round gives no sleep. The
                    // sleep does not watch the token.
                    var sleepRequired = TimeSpan.FromMilliseconds(myParameters.ActivityRate).TotalMilliseconds -
                                        stopwatch.ElapsedMilliseconds;

                    if (sleepRequired > 0)
                    {
                        Thread.Sleep(TimeSpan.FromMilliseconds(sleepRequired));
                    }
                }
            }
        }
    }



    /// <summary>
    /// Every failure inside the try blocks is swallowed after a screenshot and a debug log entry,
    /// so ClickCards sees an error from these methods only if the window or frame switches in the
    /// finally block throw.
    /// </summary>
    internal static class BRISATO_1a_Utils
    {
        static readonly ILog log = LogManager.GetLogger("BRISATO_1a_Utils");

        /// <summary>
        /// Picks a random track in the newest window, then returns to the first window and its
        /// brisato2 frame.
        /// </summary>
        internal static void performPopUpWindow(this IWebDriver webDriver, string username)
        {
            var rnd = new Random();
            // Remembered so the finally block can come back here after working in another window.
            var outerWindow = webDriver.CurrentWindowHandle;
                      
            try
            {
                // Takes the last handle in the WindowHandles list. If only one window is open,
                // that is the current window itself.
                webDriver.SwitchTo().Window(webDriver.WindowHandles.ToList().Last());

                Thread.Sleep(2000);

                //click track dropdown
                new WebDriverWait(webDriver, TimeSpan.FromSeconds(5)).Until(
                    ExpectedConditions.ElementIsVisible(By.XPath("//*[@id='ddlTrack_titletext']")));
                var ddlTrack = webDriver.FindElement(By.XPath("//*[@id='ddlTrack_titletext']"));
                ddlTrack.Click();
                Thread.Sleep(1000);

                //select random track
                new WebDriverWait(webDriver, TimeSpan.FromSeconds(5)).Until(
                    ExpectedConditions.ElementIsVisible(By.XPath("//*[@id='ddlTrack_child']")));
                var trackOptions = webDriver.FindElements(By.XPath("//*[@id='ddlTrack_child']/a"));
                // With no options, Next(0, 0) returns 0 and the indexing below throws; the catch
                // handles it.
                var trackToSelect = rnd.Next(0, trackOptions.Count());
                IWebElement track = trackOptions[trackToSelect];
 
                track.Click();
                Thread.Sleep(1000);
            }
            catch (Exception e)
            {
                Screenshots.Get(webDriver).Debug(username + "_toteboardcard");
                log.Debug(string.Format("{0} Error selecting random Tote board card {1}", Globals.ServerName, username), e);
            }
            finally
            {
                // The finally block restores the first window and the brisato2 frame even after
                // an error.
                webDriver.SwitchTo().Window(outerWindow);
                Thread.Sleep(1000);
                // The frame is found by name or id in the window just restored. If it is missing,
                // the exception leaves this method uncaught.
                webDriver.SwitchTo().Frame("brisato2");
            }
        }

        //select random race
        internal static void performRaceChange(this IWebDriver webDriver, string username)
        {
            var rnd = new Random();
            try
            {
                new WebDriverWait(webDriver, TimeSpan.FromSeconds(5)).Until(
                    ExpectedConditions.ElementIsVisible(By.Id("ctl00_ContentPlaceHolder1_ddlRaceSelect")));
                // The option count comes from the XPath, but the selection is made through
                // SelectElement on the same select element.
                var ddlRaceSelect = webDriver.FindElements(By.XPath("//*[@id='ctl00_ContentPlaceHolder1_ddlRaceSelect']/option"));
                // The lower bound of 2 skips the first two options. For example, 5 options gives
                // an index of 2, 3 or 4. With two options, index 2 does not exist; with fewer,
                // Next throws. Both cases end in the catch.
                var raceToSelect = rnd.Next(2, ddlRaceSelect.Count());
                new SelectElement(webDriver.FindElement(By.Id("ctl00_ContentPlaceHolder1_ddlRaceSelect"))).SelectByIndex(raceToSelect);
                Thread.Sleep(2000);
            }

            catch (Exception e)
            {
                Screenshots.Get(webDriver).Debug(username + "_selectrace");
                log.Debug(string.Format("{0} Error selecting random race {1}", Globals.ServerName, username), e);
            }
        }
    }
}
