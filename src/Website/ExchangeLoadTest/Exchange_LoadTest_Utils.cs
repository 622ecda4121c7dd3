/*
 * Extension helpers on IWebDriverInstance that drive the site's pages through Selenium, plus two
 * static calls to the service API. The browser helpers find elements by id, class or XPath, use
 * WebDriverWait until elements exist or are visible, and add fixed Thread.Sleep pauses to let the
 * page settle. Frame state matters: selectBodyFrame moves the driver into the body iframe that the
 * event and link helpers search, and logPunterOut returns to the top document first.
 * addPunterTaggedValue gets a session token from createSessionToken and sends it with the tagged
 * values, and both of these report failure by returning false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ServiceUtilities;
using Scenarios.Lib;
using log4net;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using System.Threading;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer;
using IAPI.Director;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.AddPunterTaggedValue.V2;

namespace Scenarios.Website.ExchangeLoadTest
{
    /// <summary>
    /// Static so that its methods can be extension methods; all calls share the one logger.
    /// </summary>
    internal static class Exchange_LoadTest_Utils
    {
        #region "Fields"

        private static readonly ILog log = LogManager.GetLogger("Exchange_LoadTest_Utils");

        #endregion

        #region "Helper Methods"

        /// <summary>
        /// Loads websiteUrl, fills in the credentials and clicks the login button. Login counts as
        /// successful only when the logout form becomes visible. Page loading and login each log
        /// and rethrow their own failure, so the log shows which phase failed.
        /// </summary>
        internal static void logPunterIn(this IWebDriverInstance webDriverInstance, string username, string password, string websiteUrl)
        {
            //Navigate to website home page
            try
            {
                webDriverInstance.WebDriver.Navigate().GoToUrl(websiteUrl);
                // directly logging in now so need to wait for the page title to return before progressing
                Thread.Sleep(5000);
                log.InfoFormat("{0} {1}: Loaded Site - Title {2} Url {3}", Globals.ServerName, username, webDriverInstance.WebDriver.Title, webDriverInstance.WebDriver.Url);              
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} {1} Failed to load home page", Globals.ServerName, username), ex);
                throw;
            }

            //Login the punter
            try
            {
                // wait for the login control to be available
                new WebDriverWait(webDriverInstance.WebDriver, TimeSpan.FromSeconds(5)).Until(ExpectedConditions.ElementExists(By.Id("host-loginform")));

                // Reached only after the login form has existed for up to 5 seconds; otherwise
                // WebDriverTimeoutException is thrown to the catch below.
                var usernameElement = webDriverInstance.WebDriver.FindElement(By.Id("username"));
                usernameElement.Clear();
                usernameElement.SendKeys(username);
                // give the element a sec to refresh before moving on to the rest
                Thread.Sleep(1000);

                var passwordElement = webDriverInstance.WebDriver.FindElement(By.Id("password"));
                passwordElement.Clear();
                passwordElement.SendKeys(password);
                // give the element a sec to refresh before moving on to the rest
                Thread.Sleep(1000);


                // Waits for the form to be visible, not just present, because Selenium cannot
                // click an element that is not displayed.
                new WebDriverWait(webDriverInstance.WebDriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementIsVisible(By.Id("host-loginform")));
                webDriverInstance.WebDriver.FindElement(By.XPath("//*[@class='host-loginbutton']")).Click();

                // A fixed pause after the click, then up to 30 more seconds for the logout form; a
                // timeout there is reported as a failed login.
                Thread.Sleep(5000);
                // wait for the logout control to be available
                new WebDriverWait(webDriverInstance.WebDriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementIsVisible(By.Id("host-logoutform")));

                log.InfoFormat("{0} {1}: Logged into site - Title {2} Url {3}", Globals.ServerName, username, webDriverInstance.WebDriver.Title, webDriverInstance.WebDriver.Url);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} {1} Failed to login", Globals.ServerName, username), ex);
                throw;
            }
        }

        /// <summary>
        /// Switches to the top document first, because the driver may still be inside the body
        /// iframe while these controls are searched for in the page itself.
        /// </summary>
        internal static void logPunterOut(this IWebDriverInstance webDriverInstance, string username)
        {
            try
            {
                webDriverInstance.WebDriver.SwitchTo().DefaultContent();
                Thread.Sleep(2000);

                // wait for the logout control to be available
                var wait = new WebDriverWait(webDriverInstance.WebDriver, TimeSpan.FromSeconds(10));
                // The logout button is awaited as visible only after the username element has been
                // clicked, and it is then clicked in turn.
                wait.Until(ExpectedConditions.ElementExists(By.ClassName("host-username")));
                var logoutbutton = webDriverInstance.WebDriver.FindElement(By.ClassName("host-username"));
                logoutbutton.Click();
                new WebDriverWait(webDriverInstance.WebDriver, TimeSpan.FromSeconds(10)).Until(ExpectedConditions.ElementIsVisible(By.ClassName("host-logoutbutton")));
                var logout = webDriverInstance.WebDriver.FindElement(By.ClassName("host-logoutbutton"));
                logout.Click();

                Thread.Sleep(5000);
                log.InfoFormat("{0}: {1} has been logged out", Globals.ServerName, username);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} Failed to logout punter {1}", Globals.ServerName, username), ex);
                // Unlike most helpers here, this failure path also saves an error screenshot
                // before it rethrows.
                ServiceUtilities.Screenshots.Get(webDriverInstance.WebDriver).Error("punter_log_out");
                throw;
            }

        }

        /// <summary>
        /// The username is used only in the error log. The iframe must be entered before the
        /// wrapper and all-sports waits, because those elements are searched for inside the frame.
        /// The waits allow up to 45 seconds for the iframe, then 30 seconds for each of the other
        /// two.
        /// </summary>
        internal static void selectBodyFrame(this IWebDriverInstance webDriverInstance, string username)
        {
            try
            {
                Thread.Sleep(2000);
                // switch the web driver to the body frame
                var wait = new WebDriverWait(webDriverInstance.WebDriver, TimeSpan.FromSeconds(45));
                wait.Until(ExpectedConditions.ElementExists(By.XPath("//*[@id='icontainer']/iframe")));
                var iframe = webDriverInstance.WebDriver.FindElement(By.XPath("//*[@id='icontainer']/iframe"));
                webDriverInstance.WebDriver.SwitchTo().Frame(iframe);
                
                // wait for the wrapper div to be displayed
                new WebDriverWait(webDriverInstance.WebDriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementExists(By.XPath("//*[@id='wrapper']")));
                // wait for the left nav events pane to be displayed
                new WebDriverWait(webDriverInstance.WebDriver, TimeSpan.FromSeconds(30)).Until(ExpectedConditions.ElementIsVisible(By.XPath("//*[@id='gep-all-sports']")));
            }
            catch (Exception ex)
            {
                log.Error(string.Format("{0} {1} Exception during waitForBody", Globals.ServerName, username), ex);
                throw;
            }
        }

        /// <summary>
        /// Clicks the events in array order, each found by an id of leftNavEvent_ followed by the
        /// value, so "123" gives leftNavEvent_123. Each click waits for its element to be visible
        /// and is followed by a one-second pause. A value that never appears throws after 10
        /// seconds, and nothing is caught here.
        /// </summary>
        internal static void selectLeftNavMainEvent(this IWebDriverInstance webDriverInstance, string[] eventArray)
        {
            foreach (var loaded_event in eventArray)
            {
                new WebDriverWait(webDriverInstance.WebDriver, TimeSpan.FromSeconds(10)).Until(ExpectedConditions.ElementIsVisible(By.Id(string.Format("leftNavEvent_{0}", loaded_event))));
                var element = webDriverInstance.WebDriver.FindElement(By.XPath("//*[@id='leftNavEvent_" + loaded_event + "']/a"));
                element.Click();
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Matches any anchor in the popular links list whose text contains eventString, so partial
        /// text counts. FindElement clicks the first match in document order, and a timeout throws
        /// to the caller.
        /// </summary>
        internal static void selectLeftPopularLink(this IWebDriverInstance webDriverInstance, string eventString)
        {
            new WebDriverWait(webDriverInstance.WebDriver, TimeSpan.FromSeconds(10)).Until(ExpectedConditions.ElementIsVisible(By.XPath("//*[@id='gep-popular-links']/div[@class='gep-collapsible']/ul[@class='content']/li[@class='gep-home-links']/a[contains(text(),'" + eventString + "')]")));
            var element = webDriverInstance.WebDriver.FindElement(By.XPath("//*[@id='gep-popular-links']/div[@class='gep-collapsible']/ul[@class='content']/li[@class='gep-home-links']/a[contains(text(),'" + eventString + "')]"));
            element.Click();
        }

        /// <summary>
        /// Acts as a guard: it throws after 10 seconds if the parent event's entry is not visible,
        /// which stops the callers before they query the page.
        /// </summary>
        private static void confirmEventTreeActive(this IWebDriverInstance webDriverInstance, string eventParentId)
        {
            new WebDriverWait(webDriverInstance.WebDriver, TimeSpan.FromSeconds(10)).Until(ExpectedConditions.ElementIsVisible(By.Id(string.Format("leftNavEvent_{0}", eventParentId))));
        }

        /// <summary>
        /// Returns the spans of sub-event entries whose id contains leftNavEvent_, leaving out
        /// breadcrumb entries. FindElements gives an empty list, not an exception, when nothing
        /// matches.
        /// </summary>
        internal static List<IWebElement> selectSubEventList(this IWebDriverInstance webDriverInstance, string eventParentId)
        {
            webDriverInstance.confirmEventTreeActive(eventParentId);
            return webDriverInstance.WebDriver.FindElements(By.XPath("//*[@class='gep-eventlistpane-content']/div[contains(@id, 'leftNavEvent_') and not(contains(@class, 'breadCrumb'))]/a/span")).ToList();
        }

        /// <summary>
        /// Selects only closed expanders, those with the class gep-icon gep-close, so markets that
        /// are already open are not clicked shut. Each click is followed by a two-second pause.
        /// </summary>
        internal static void expandAllMarkets(this IWebDriverInstance webDriverInstance, string username, string eventParentId, string eventText)
        {
            webDriverInstance.confirmEventTreeActive(eventParentId);
            // The same query runs twice, once for the count check and once for the elements that
            // are clicked, and the logged count comes from the second run.
            if (webDriverInstance.WebDriver.FindElements(By.XPath("//*[@class='gep-pane-body']/div[@class='gep-market']/div[@class='gep-marketHeader']/a[@class='gep-expander']/div[@class='gep-icon gep-close']")).Count > 0)
            {
                var expanders = webDriverInstance.WebDriver.FindElements(By.XPath("//*[@class='gep-pane-body']/div[@class='gep-market']/div[@class='gep-marketHeader']/a[@class='gep-expander']/div[@class='gep-icon gep-close']"));
                expanders.ToList().ForEach(a => { a.Click(); Thread.Sleep(2000); });
                log.InfoFormat("{0} {1}: {2} Markets have been expanded for the event {3}", Globals.ServerName, username, expanders.Count, eventText);
            }
        }

        /// <summary>
        /// Clicks every element with the class gep-icon-refresh, pausing two seconds after each
        /// one; if none are found, nothing is clicked or logged.
        /// </summary>
        internal static void clickRefreshButtons(this IWebDriverInstance webDriverInstance, string username, string eventText)
        {
            if (webDriverInstance.WebDriver.FindElements(By.ClassName("gep-icon-refresh")).Count > 0)
            {
                var refreshbuttons = webDriverInstance.WebDriver.FindElements(By.ClassName("gep-icon-refresh"));
                refreshbuttons.ToList().ForEach(a => { a.Click(); Thread.Sleep(2000); });
                log.InfoFormat("{0} {1}: {2} Refresh buttons have been clicked for the event {3}", Globals.ServerName, username, refreshbuttons.Count, eventText);
            }
        }

        /// <summary>
        /// Returns the final element, so a one-element array returns that element; an empty array
        /// throws IndexOutOfRangeException.
        /// </summary>
        internal static string getLastEventId(this string[] array)
        {
            return array[array.Length - 1];
        }

        /// <summary>
        /// sessionToken is set to empty first, so it has a value on every return path. The method
        /// returns true only when the call returns Ok with a non-empty token. Any exception is
        /// logged and turned into false.
        /// </summary>
        internal static bool createSessionToken(string username, string password, string iapiUrl, out string sessionToken)
        {
            sessionToken = "";
            try
            {
                using (var client = new EstablishSessionCommand(iapiUrl))
                {
                    client.SetRequestObject(new CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.EstablishSession.V2.EstablishSessionRequest
                    {
                        partnerUsername = username,
                        cleartextPassword = password,
                        language = "--",
                        clientIdentifier = "AutomatedTesting",
                    }).Execute();

                    if (client.ReturnCode == Calvirio.Api.ReturnCode.Ok && !string.IsNullOrEmpty(client.Response.sessionToken))
                    {
                        //parse the token returned from the request and return it
                        sessionToken = client.Response.sessionToken;
                        return true;
                    }

                    log.ErrorFormat("No session token could be created for punter {0}", username);
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception raised calling EstablishSessionCommand {0} {1}", username, ex.RenderException());
                return false;
            }
        }

        /// <summary>
        /// Makes two calls in order: it establishes a session, then adds the tagged values under
        /// that token. A false from the first call returns before the second is made.
        /// </summary>
        internal static bool addPunterTaggedValue(string username, string password, string iapiUrl, CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.TaggedValue[] ptvArray)
        {
            string sessionToken = "";

            try
            {
                //create the session token
                if (!createSessionToken(username, password, iapiUrl, out sessionToken))
                    return false;

                using (var client = new AddPunterTaggedValueCommandV2(iapiUrl))
                {
                    client.SetRequestObject(new AddPunterTaggedValueRequest
                    {
                        sessionToken = sessionToken,
                        taggedValues = ptvArray
                    }).Execute();

                    // Success is judged only by the return code; the response body is not read.
                    if (client.ReturnCode != Calvirio.Api.ReturnCode.Ok)
                    {
                        log.ErrorFormat("Error calling addPunterTaggedValue for user {0}. ReturnCode {1}", username, client.ReturnCode.ToString());
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception raised calling AddPunterTaggedValueCommand {0} {1}", username, ex.RenderException());
                return false;
            }
        }
        #endregion

    }

}
