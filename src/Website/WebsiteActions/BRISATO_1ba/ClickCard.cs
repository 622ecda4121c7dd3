/*
 * Opens a card anonymously. It waits up to 20 seconds for the iframe inside #fragment, switches
 * into it and pauses five seconds. It then clicks the first left-nav card of the selected type
 * that is marked gep-mtp-over99. With no match it saves a screenshot, logs and throws, which stops
 * the scenario pass.
 */
using Common;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using Scenarios.Website;
using System;
using System.Threading;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1ba
{
    class ClickCardParameters : WebsiteActionParameters
    {
        public string SelectedCard { get; private set; }
        protected override void extractMyParameters(NameValue[] parameters)
        {
            // Calling ToString on a null result from GetValue throws NullReferenceException, and
            // Configure then returns false.
            SelectedCard = parameters.GetValue("selectedCard").ToString();
        }
    }

    class ClickCard : WebsiteAction<ClickCardParameters>
    {
        public ClickCard() : base("ClickCard") { }

        protected override void doAction(CancellationToken token)
        {
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(20)).Until(ExpectedConditions.ElementExists(By.XPath("//*[@id='fragment']/iframe")));
            var anonCardFrame = webdriver.FindElement(By.XPath("//*[@id='fragment']/iframe"));
            webdriver.SwitchTo().Frame(anonCardFrame);
            Thread.Sleep(5000);
            // The class test is a substring match, so SelectedCard "1" also matches an element
            // with the class gep-card-12.
            var elements = webdriver.FindElements(By.XPath("//*[@id='gep-leftNavToday']/div[contains(@class, 'gep-card-" + myParameters.SelectedCard + "')]/span/span[contains(@class, 'gep-mtp-over99')]"));
            if (elements.Count == 0)
            {
                Screenshots.Get(webdriver).Error("anonymous_no_cards_99_on_leftnav");
                log.Error(Globals.ServerName + ": Anonymous No Cards Available");
                throw new Exception("No cards available");
            }
            elements[0].Click();
            Thread.Sleep(5000);
        }
    }
}
