using System;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1bm
{
    class ReturnToCardsParameters : WebsiteActionParameters
    {
        protected override void extractMyParameters(global::Common.NameValue[] parameters) { }
    }

    /// <summary>
    /// Goes back to today's racing through the left panel and waits for the card list.
    /// </summary>
    class ReturnToCards: WebsiteAction<ReturnToCardsParameters>
    {
        public ReturnToCards()
            : base("ReturnToCards") { }

        protected override void doAction(CancellationToken token)
        {
            log.Debug("Returning to cards");
            webdriver.FindElement(By.XPath("//a[@href='#leftPanel']")).Click();
            Thread.Sleep(1000);
            webdriver.FindElement(By.XPath("//a[@href='#todaysRacing']")).Click();
            Thread.Sleep(1000);
            // The wait ends the action only once the card list is shown again; the anchor's target
            // may already be in the page.
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementIsVisible(By.Id("todaysRacing")));
        }
    }
}
