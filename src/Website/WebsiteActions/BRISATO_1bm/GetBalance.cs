/*
 * Clicks the Balance button to open the account panel, then waits up to 30 s for the myAccount
 * element, with 1 s pauses around the wait. The empty parameter class reads nothing.
 */
using System;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1bm
{
    class GetBalanceParameters : WebsiteActionParameters
    {
        protected override void extractMyParameters(global::Common.NameValue[] parameters) { }
    }

    class GetBalance : WebsiteAction<GetBalanceParameters>
    {
        public GetBalance()
            : base("GetBalance") { }

        protected override void doAction(CancellationToken token)
        {
            // The XPath below compares the whole class attribute as one exact string, so any
            // added, removed or reordered class stops it matching, and FindElement throws.
            log.Debug("Get Balance");
            //<a href="#myAccount" data-transition="slideup" class="ui-btn-right ui-btn ui-icon-user ui-btn-icon-left ui-btn-inline ui-corner-all ui-mini" data-theme="c" data-icon="user">Balance</a> 
            webdriver.FindElement(By.XPath("//a[@class='ui-btn-right ui-btn ui-icon-user ui-btn-icon-left ui-btn-inline ui-corner-all ui-mini']")).Click();
            Thread.Sleep(1000);
            // ElementExists checks only that the element is in the DOM, not that it is visible.
            // The check passes at once if myAccount is already in the page.
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementExists(By.Id("myAccount")));
            Thread.Sleep(1000);
        }

        public override bool ExitOnException
        {
            get { return false; }
        }
    }
}
