/*
 * Waits for the todaysRacing element, clicks the first card link and logs the text of its h2
 * heading. After a fixed 5 s pause, it waits up to 30 s for the race navigator. The token is not
 * used, and the empty parameter class reads nothing.
 */
using System;
using System.Linq;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1bm
{
    class ClickCardParameters : WebsiteActionParameters
    {
        protected override void extractMyParameters(global::Common.NameValue[] parameters) { }
    }


    class ClickCard : WebsiteAction<ClickCardParameters>
    {
        public ClickCard()
            : base("ClickCard")
        {
        }

        protected override void doAction(CancellationToken token)
        {
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementExists(By.Id("todaysRacing")));

            // If no cards are found, cards[0] below throws and ends the action.
            var cards = webdriver.FindElements(By.XPath("//*[@id='ulCards']/li/a"));

            log.DebugFormat("Found {0} cards", cards.Count);

            const int cardIndex = 0;

            log.DebugFormat("Click card {0}", cards[cardIndex].FindElement(By.TagName("h2")).Text);

            cards[cardIndex].Click();

            // A fixed pause that comes before the wait for the race navigator, so the action
            // always takes at least 5 s after the click.
            Thread.Sleep(5000);

            new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementExists(By.ClassName("gep-race-navigator")));
        }
    }
}
