// Stand-in for Selenium's PhantomJS driver, which Selenium 3.141 no longer has and whose browser
// can't be had: it drives headless Chromium (Debian's chromium and chromium-driver) through
// Selenium's ChromeDriver. The service's arguments and proxy carry over where Chromium has an
// equal. Like PhantomJS, it accepts a cookie for any domain before a page is loaded. The setting
// SCENARIOS_HOST_RESOLVER_RULES gives Chromium's --host-resolver-rules (so that the site names the
// code fixes reach the stand-in site on this machine); certificate errors are ignored.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using OpenQA.Selenium.Chrome;

namespace OpenQA.Selenium.PhantomJS
{
	public sealed class PhantomJSDriverService
	{
		private readonly List<string> arguments = new List<string>();

		public static PhantomJSDriverService CreateDefaultService()
		{
			return new PhantomJSDriverService();
		}

		/// <summary>"http", "socks5" or "none".</summary>
		public string ProxyType { get; set; }

		public string Proxy { get; set; }

		public void AddArgument(string argument)
		{
			arguments.Add(argument);
		}

		private string Argument(string name)
		{
			return arguments.Where(a => a.StartsWith(name + "=")).Select(a => a.Substring(name.Length + 1)).LastOrDefault();
		}

		internal ChromeDriverService ToChromeDriverService()
		{
			var service = ChromeDriverService.CreateDefaultService("/usr/bin", "chromedriver");
			service.SuppressInitialDiagnosticInformation = true;
			service.HideCommandPromptWindow = true;
			service.EnableVerboseLogging = Argument("--webdriver-loglevel") == "DEBUG";
			service.LogPath = Argument("--webdriver-logfile");
			return service;
		}

		internal ChromeOptions ToChromeOptions()
		{
			var options = new ChromeOptions { BinaryLocation = "/usr/bin/chromium", AcceptInsecureCertificates = true };
			options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--disable-dev-shm-usage", "--disable-quic", "--no-first-run",
				"--disable-background-networking", "--disable-component-update", "--disable-sync", "--ignore-certificate-errors");
			if (ProxyType == "none")
				options.AddArgument("--no-proxy-server");
			else if (!string.IsNullOrEmpty(Proxy))
				options.AddArgument("--proxy-server=" + (ProxyType ?? "http") + "://" + Proxy);
			var rules = Environment.GetEnvironmentVariable("SCENARIOS_HOST_RESOLVER_RULES");
			if (!string.IsNullOrWhiteSpace(rules))
				options.AddArgument("--host-resolver-rules=" + rules);
			return options;
		}
	}

	/// <summary>
	/// Headless Chromium with PhantomJS's cookie rule: IWebDriver.Manage() hands out a cookie jar that
	/// sets cookies through the DevTools command Network.setCookie, for any domain, page or none.
	/// </summary>
	public class PhantomJSDriver : ChromeDriver, IWebDriver
	{
		public PhantomJSDriver(PhantomJSDriverService service)
			: base(service.ToChromeDriverService(), service.ToChromeOptions())
		{
		}

		IOptions IWebDriver.Manage()
		{
			return new AnyDomainOptions(this, Manage());
		}

		private sealed class AnyDomainOptions : IOptions
		{
			private readonly IOptions options;

			public AnyDomainOptions(PhantomJSDriver driver, IOptions options)
			{
				this.options = options;
				Cookies = new AnyDomainCookieJar(driver, options.Cookies);
			}

			public ICookieJar Cookies { get; }
			public IWindow Window => options.Window;
			public ILogs Logs => options.Logs;
			public ITimeouts Timeouts() => options.Timeouts();
		}

		private sealed class AnyDomainCookieJar : ICookieJar
		{
			private readonly PhantomJSDriver driver;
			private readonly ICookieJar cookies;

			public AnyDomainCookieJar(PhantomJSDriver driver, ICookieJar cookies)
			{
				this.driver = driver;
				this.cookies = cookies;
			}

			public ReadOnlyCollection<Cookie> AllCookies => cookies.AllCookies;

			public void AddCookie(Cookie cookie)
			{
				var parameters = new Dictionary<string, object>
				{
					{ "name", cookie.Name }, { "value", cookie.Value }, { "domain", cookie.Domain }, { "path", cookie.Path ?? "/" }
				};
				if (cookie.Expiry.HasValue)
					parameters["expires"] = new DateTimeOffset(cookie.Expiry.Value).ToUnixTimeSeconds();
				driver.ExecuteChromeCommand("Network.setCookie", parameters);
			}

			public Cookie GetCookieNamed(string name) => cookies.GetCookieNamed(name);
			public void DeleteCookie(Cookie cookie) => cookies.DeleteCookie(cookie);
			public void DeleteCookieNamed(string name) => cookies.DeleteCookieNamed(name);
			public void DeleteAllCookies() => cookies.DeleteAllCookies();
		}
	}
}
