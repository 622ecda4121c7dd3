/*
 * Waits for the iframe inside the fragment element and switches into it. Inside that frame, it
 * clicks the first left-navigation entry whose card class contains the configured value and that
 * has the gep-mtp-over99 marker. If there is none, it takes a screenshot, logs the error and
 * throws. The driver is left inside the iframe for later actions.
 */
using System;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1bw
{
    class ClickCardParameters : WebsiteActionParameters
    {
        public string SelectedCard { get; private set; }

        protected override void extractMyParameters(global::Common.NameValue[] parameters)
        {
            // The text is inserted directly into an XPath below, so a value containing a quote
            // changes the expression.
            SelectedCard = parameters.GetValue("selectedCard").ToString();
        }
    }

    class ClickCard : WebsiteAction<ClickCardParameters>
    {
        public ClickCard()
            : base("ClickCard") { }

        protected override void doAction(CancellationToken token)
        {
            var username = myParameters.Username;

            //Navigate to cards
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(20)).Until(ExpectedConditions.ElementExists(By.XPath("//*[@id='fragment']/iframe")));

            var frame = webdriver.FindElement(By.XPath("//*[@id='fragment']/iframe"));

            // This switch is never undone here. Later actions that look in the top document must
            // first switch to DefaultContent, as GetBalance does.
            webdriver.SwitchTo().Frame(frame);
            Thread.Sleep(5000);
            // contains() gives a prefix-style match. For example, SelectedCard "1" builds
            // 'gep-card-1', which also matches a class 'gep-card-12'.
            var greenItems = webdriver.FindElements(By.XPath("//*[@id='gep-leftNavToday']/div[contains(@class, 'gep-card-" + myParameters.SelectedCard + "')]/span/span[contains(@class, 'gep-mtp-over99')]"));

            if (greenItems.Count == 0)
            {
                Screenshots.Get(webdriver).Error(username + "_no_cards_99_on_leftnav");
                log.ErrorFormat("{0} {1} No Cards Available", Globals.ServerName, username);
                throw new Exception("No cards available");
            }

            // Only the first matching entry is ever clicked, so the choice is not random here.
            greenItems[0].Click();
            Thread.Sleep(5000);
        }
    }
}
