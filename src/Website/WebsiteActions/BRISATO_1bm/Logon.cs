/*
 * Reads a password from the parameters, waits for the login element, types the username and
 * password, and clicks the login button. It then waits for the todaysRacing element to confirm the
 * markets loaded. The token is ignored, and any lookup or wait failure ends the action with an
 * exception.
 */
using System;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1bm
{
    class LogonParameters : WebsiteActionParameters
    {
        public string Password { get; private set;}

        protected override void extractMyParameters(global::Common.NameValue[] parameters)
        {
            // Stored as given; the username comes from the base parameters.
            Password = parameters.GetValue("password");
        }
    }

    class Logon: WebsiteAction<LogonParameters>
    {
        public Logon()
            : base("Logon") { }

        protected override void doAction(CancellationToken token)
        {
            //Wait for login page to appear
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementExists(By.Id("login")));

            // Only the username is written to the log; the password step logs a fixed message.
            log.DebugFormat("Sending username: {0}", myParameters.Username);
            webdriver.FindElement(By.Id("txtUsername")).SendKeys(myParameters.Username);
            Thread.Sleep(100);

            log.Debug("Sending password");
            webdriver.FindElement(By.Id("txtPassword")).SendKeys(myParameters.Password);
            Thread.Sleep(100);

            //Click login
            log.Debug("Click login");
            // contains() matches the div even when it carries other classes; the button is the
            // input inside that div.
            webdriver.FindElement(By.XPath("//*[@id='frmLogin']/div[contains(@class, 'gep-btn-login')]/input")).Click();
            Thread.Sleep(1000);

            //Wait for default markets to load
            log.Debug("Wait for todaysRacing");
            // If the post-login page does not show todaysRacing within 30 s, a timeout exception
            // ends the action.
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementExists(By.Id("todaysRacing")));
            Thread.Sleep(100);
            log.Debug("Found todaysRacing");
            
        }
    }
}
