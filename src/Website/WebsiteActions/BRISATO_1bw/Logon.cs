/*
 * First calls waitForBody, which sleeps 15 s, enters the fragment iframe, waits for the wrapper
 * and for the fourth left-navigation div to be visible, and then returns to the top document.
 * Logon then enters loginFrame5, fills in the username and password, and clicks the login button.
 * After a fixed 30 s sleep, it waits for the welcome element. Both methods return the driver to
 * the top document in finally blocks, so a successful logon takes at least 45 s.
 */
using System;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1bw
{
    class LogonParameters : WebsiteActionParameters
    {
        public string Password { get; private set; }

        protected override void extractMyParameters(global::Common.NameValue[] parameters)
        {
            Password = parameters.GetValue("password");
        }
    }

    class Logon : WebsiteAction<LogonParameters>
    {
        public Logon()
            : base("Logon") { }

        protected override void doAction(CancellationToken token)
        {
            var username = myParameters.Username;

            var password = myParameters.Password;

            try
            {
                // Must come first: it checks that the page body loaded and returns to the top
                // document, where loginFrame5 is looked up.
                waitForBody(username);

                //Login
                new WebDriverWait(webdriver, TimeSpan.FromSeconds(15)).Until(ExpectedConditions.ElementExists(By.Id("loginFrame5")));

                var loginFrame = webdriver.FindElement(By.Id("loginFrame5"));

                webdriver.SwitchTo().Frame(loginFrame);

                new WebDriverWait(webdriver, TimeSpan.FromSeconds(15)).Until(ExpectedConditions.ElementExists(By.Id("loginstatusPanel")));

                var textUsername = webdriver.FindElement(By.Id("username"));
                // Clearing first keeps typed text from being appended to any text already in the
                // field.
                textUsername.Clear();
                textUsername.SendKeys(username);
                Thread.Sleep(10);

                var textPassword = webdriver.FindElement(By.Id("password"));
                textPassword.Clear();
                textPassword.SendKeys(password);
                Thread.Sleep(10);

                webdriver.FindElement(By.Id("gep-login")).Click();

                // A fixed sleep before the check below, so logon always waits 30 s plus up to
                // another 30 s. The welcome element is looked up while still inside loginFrame5.
                Thread.Sleep(TimeSpan.FromSeconds(30));

                //defensive check to ensure user is logged on
                new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(
                    ExpectedConditions.ElementExists(By.Id("gep-welcome")));
            }
            finally
            {
                // Returns to the top document whether logon succeeded or threw.
                webdriver.SwitchTo().DefaultContent();
            }
        }

        private void waitForBody(string username)
        {
            try
            {
                // A fixed delay before the 45 s iframe wait, so this check takes at least 15 s.
                Thread.Sleep(TimeSpan.FromSeconds(15));

                new WebDriverWait(webdriver, TimeSpan.FromSeconds(45)).Until(
                    ExpectedConditions.ElementExists(By.XPath("//*[@id='fragment']/iframe")));

                var frame = webdriver.FindElement(By.XPath("//*[@id='fragment']/iframe"));
                webdriver.SwitchTo().Frame(frame);

                new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(
                    ExpectedConditions.ElementExists(By.XPath("//*[@id='gep-wrapper']")));

                // div[4] is the fourth div child, counted from 1 as in XPath.
                new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(
                    ExpectedConditions.ElementIsVisible(By.XPath("//*[@id='leftNavAccordian']/div[4]")));
            }
            finally
            {
                // Runs before any timeout reaches Logon, so Logon's frame lookup and its own
                // finally block both start from the top document.
                webdriver.SwitchTo().DefaultContent();
            }
        }
    }
}
