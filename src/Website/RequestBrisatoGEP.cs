/*
 * Repeatedly loads one page. The first pass navigates to it, later passes refresh it, and each
 * pass waits for the page to load and logs timings before sleeping out the rest of activityRate
 * milliseconds. Cancellation is checked before navigating, before the load wait and during the
 * sleep.
 */
using Common;
using ServiceUtilities;
using System;
using System.Diagnostics;
using System.Threading;

namespace Scenarios.Website
{
    public sealed class RequestBrisatoGEP : WebDriver
    {
        /// <summary>
        /// Stays false only until the first navigation; after that, each pass refreshes the page
        /// already loaded.
        /// </summary>
        private bool pageLoaded = false;
        private long rate;

        public RequestBrisatoGEP() : base("RequestBrisatoGEP") { }

        protected override void configure(NameValue[] parameters)
        {
            rate = Convert.ToInt64(parameters.GetValue("activityRate"));
        }

        protected override void execute(CancellationToken token)
        {
            var stopWatch = new Stopwatch();
            while(true)
            {
                if(token.IsCancellationRequested)
                {
                    return;
                }
                stopWatch.Restart();
                if(!pageLoaded)
                {
                    webDriver.Navigate().GoToUrl("https://wagering.example/racing/default.aspx?mode=undefined");
                    pageLoaded = true;
                }
                else
                {
                    webDriver.Navigate().Refresh();
                }
                log.InfoFormat("{0} - GoToUrl complete {1}", Id, stopWatch.ElapsedMilliseconds);
                if(token.IsCancellationRequested)
                {
                    return;
                }
                webDriver.WaitForPageToLoad(300);
                stopWatch.Stop();
                log.InfoFormat("{0} - loaded GEP {1}", Id, stopWatch.ElapsedMilliseconds);

                // The remaining time is clamped at zero; for example, rate 3000 and a 3500 ms pass
                // give a 0 ms sleep.
                long time = rate - stopWatch.ElapsedMilliseconds;
                SleepUtilities.InterruptibleSleep(TimeSpan.FromMilliseconds(time < 0 ? 0 : time), token);
            }
        }
    }
}
