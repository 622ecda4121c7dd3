/*
 * Opens the left panel, clicks the logout link, and pauses 1 s after each click, without checking
 * that the logout worked.
 */
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1bm
{
    class LogoutParameters : WebsiteActionParameters
    {
        protected override void extractMyParameters(global::Common.NameValue[] parameters) { }
    }

    class Logout: WebsiteAction<LogoutParameters>
    {
        public Logout()
            : base("Logout") { }

        protected override void doAction(CancellationToken token)
        {
            log.Debug("Logging out");
            webdriver.FindElement(By.XPath("//a[@href='#leftPanel']")).Click();
            Thread.Sleep(1000);
            // This link is clicked only after the panel was opened and given a second to show;
            // nothing waits for the click's result.
            webdriver.FindElement(By.XPath("//a[@href='#logout']")).Click();
            Thread.Sleep(1000);
        }

        public override bool ExitOnException
        {
            get { return false; }
        }
    }
}
