/*
 * Builds configured Selenium drivers wrapped in a disposable WebDriverInstance. The constructor
 * prepares both a PhantomJS service and a Firefox profile from application settings (debug
 * logging, proxy and proxy authentication). It then starts one of the two, depending on
 * usefirefox, and sets the window size and timeouts. The service arguments apply only to
 * PhantomJS, and the profile applies only to Firefox.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using log4net;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.PhantomJS;
using ServiceUtilities;

namespace Scenarios.Website
{
    sealed class WebDriverFactory
    {
        /// <summary>
        /// Each call starts a new browser; the caller owns it and must dispose it.
        /// </summary>
        public static IWebDriverInstance Create(string scenario, bool usefirefox, double pageLoadTimeout = 120, double elementPresentTimeout = 10)
        {
            return new WebDriverInstance(scenario, usefirefox, pageLoadTimeout, elementPresentTimeout);
        }

        private sealed class WebDriverInstance : IWebDriverInstance, IDisposable
        {
            private readonly ILog log;
            private readonly IWebDriver webDriver;
            private readonly string scenario;
            private bool isDisposed;

            public WebDriverInstance(string scenario, bool usefirefox, double pageLoadTimeout, double elementPresentTimeout)
            {
                this.scenario = scenario;
                log = LogManager.GetLogger(scenario);

                var profile = new FirefoxProfile();
                var service = PhantomJSDriverService.CreateDefaultService();
                // Limits PhantomJS to TLS 1.0 for HTTPS connections.
                service.AddArgument("--ssl-protocol=tlsv1");

                // The setting is parsed with Convert.ToBoolean, so "true" or "false" in any case
                // works, and any other non-blank value throws FormatException and aborts driver
                // creation.
                if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["enableDebugLogging"]) &&
                    Convert.ToBoolean(ConfigurationManager.AppSettings["enableDebugLogging"]))
                {
                    service.AddArgument("--debug=true");
                    service.AddArgument("--webdriver-loglevel=DEBUG");
                    // A new GUID per instance keeps each log file distinct, as
                    // webdriver_logfile_<guid>.txt under debugLoggingPath.
                    service.AddArgument("--webdriver-logfile=" + string.Format("{0}{1}webdriver_logfile_{2}.txt",
                        ConfigurationManager.AppSettings["debugLoggingPath"], Path.DirectorySeparatorChar, Guid.NewGuid()));
                }

                if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["useProxy"]) &&
                    Convert.ToBoolean(ConfigurationManager.AppSettings["useProxy"]))
                {
                    var proxyUri = ConfigurationManager.AppSettings["proxyUri"];
                    service.ProxyType = "http";
                    service.Proxy = proxyUri;
                    profile.SetPreference("network.proxy.type", 1);
                    // The host is the text before ":8080"; for example, "proxy.local:8080" gives
                    // "proxy.local". A URI without ":8080" is used whole as the host, and the port
                    // is set to 8080 in every case.
                    profile.SetPreference("network.proxy.http", proxyUri.Split(new[] { ":8080" }, StringSplitOptions.RemoveEmptyEntries)[0]);
                    profile.SetPreference("network.proxy.http_port", 8080);
                    profile.SetPreference("network.proxy.ssl", proxyUri.Split(new[] { ":8080" }, StringSplitOptions.RemoveEmptyEntries)[0]);
                    profile.SetPreference("network.proxy.ssl_port", 8080);

                    if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["useProxyAuth"]) &&
                        Convert.ToBoolean(ConfigurationManager.AppSettings["useProxyAuth"]))
                    {
                        // The credentials come from settings and are passed to PhantomJS as a
                        // single username:password argument.
                        service.AddArgument(string.Format("--proxy-auth={0}:{1}",
                            ConfigurationManager.AppSettings["proxyAuthUsername"],
                            ConfigurationManager.AppSettings["proxyAuthPassword"]));
                    }
                }
                else
                {
                    // When the proxy setting is off, PhantomJS is told to connect directly.
                    service.ProxyType = "none";
                }

                service.AddArgument("--disk-cache=true");

                IWebDriver driver;
                if (!usefirefox)
                {
                    driver = new PhantomJSDriver(service);
                }
                else
                {
                    driver = new FirefoxDriver(new FirefoxOptions { Profile = profile });
                }

                webDriver = driver;
                // The window is 1280 by 1024. Both timeouts are in seconds, and the implicit wait
                // applies to each FindElement call.
                webDriver.Manage().Window.Size = new Size(1280, 1024);
                webDriver.Manage().Timeouts().PageLoad = TimeSpan.FromSeconds(pageLoadTimeout);
                webDriver.Manage().Timeouts().ImplicitWait = TimeSpan.FromSeconds(elementPresentTimeout);
            }

            public void Dispose()
            {
                if (!isDisposed)
                {
                    try
                    {
                        log.Debug(string.Format("{0} {1} Disposing WebDriver", Globals.ServerName, scenario));
                        // Close shuts the window, then Quit ends the driver process even when Close
                        // fails; isDisposed is set only if all steps succeed, so a failure allows a
                        // later retry.
                        try
                        {
                            webDriver.Close();
                        }
                        finally
                        {
                            webDriver.Quit();
                            webDriver.Dispose();
                        }
                        log.Debug(string.Format("{0} {1} Disposed WebDriver", Globals.ServerName, scenario));
                        isDisposed = true;
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and not rethrown, so disposal does not throw into a
                        // caller's using block.
                        log.Error(Globals.ServerName + ": Exception disposing webdriver in sceanrio " + scenario, ex);
                    }
                }
            }

            public IWebDriver WebDriver
            {
                get { return webDriver; }
            }
        }
    }
}
