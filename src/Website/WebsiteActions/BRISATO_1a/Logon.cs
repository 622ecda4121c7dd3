/*
 * Logs in through the left-hand form. After a five-second pause it types the username and password
 * and clicks login. It then waits up to 30 seconds for a title containing "BRISATO2", switches
 * into the brisato2 frame and waits up to 10 seconds for bp-toptracks.
 */
using System;
using System.Threading;
using ServiceUtilities;
using Common;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

namespace Scenarios.Website.WebsiteActions.BRISATO_1a
{
    class LogonParameters : WebsiteActionParameters
    {
        #region Properties

        /// <summary>
        /// Read from the password key; Username comes from the base class.
        /// </summary>
        public string Password { get; private set; }

        #endregion
        #region Overrides
        protected override void extractMyParameters(NameValue[] parameters)
        {
            Password = parameters.GetValue("password");
        }

        #endregion
    }

    class Logon : WebsiteAction<LogonParameters>
    {
        public Logon() : base("Logon") {}

        protected override void doAction(CancellationToken token)
        {
            Thread.Sleep(5000);
            webdriver.FindElement(By.Id("CT_left_0_username")).SendKeys(myParameters.Username);
            Thread.Sleep(100);
            webdriver.FindElement(By.Id("CT_left_0_password")).SendKeys(myParameters.Password);
            Thread.Sleep(100);
            webdriver.FindElement(By.Id("CT_left_0_loginButton")).Click();
            Thread.Sleep(250);
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.TitleContains("BRISATO2"));
            Thread.Sleep(100);
            // Later actions in the same pass work inside this frame, because the driver stays
            // switched to it.
            webdriver.SwitchTo().Frame("brisato2");
            new WebDriverWait(webdriver, TimeSpan.FromSeconds(10)).Until(ExpectedConditions.ElementExists(By.Id("bp-toptracks")));
        }
    }
}
