/*
 * Tests run browser scenarios, read the log since a mark, and read the fixture's "Page" calls,
 * which Pages joins as caller plus detail. MapSiteNames is called before every run that loads
 * pages. The "Browser" collection keeps xUnit from running these tests in parallel with each
 * other. One test instead watches chromedriver processes to check that disposing a scenario ends
 * its driver.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using OpenQA.Selenium;
using Xunit;

namespace Scenarios.Tests
{
	/// <summary>
	/// The browser scenarios against the stand-in exchange's pages, in headless Chromium; one at a
	/// time, as the browser's site names point at one exchange.
	/// </summary>
	[Collection("Browser")]
	public class WebsiteScenarioTests
	{
		/// <summary>
		/// interval=1 is the default here; the LeftNav test that logs in passes its own
		/// interval=1000.
		/// </summary>
		private const string Site = " webSiteUrl=https://exchange.example/ landingPageCookieValue=true interval=1";

		private static string[] Pages(ExchangeFixture exchange)
		{
			return exchange.Calls.Where(c => c.Api == "Page").Select(c => c.Caller + " " + c.Detail).ToArray();
		}

		[Fact]
		public void RequestBrisatoGEPLoadsAndRefreshesTheRacingPageUntilCancelled()
		{
			using (var exchange = new ExchangeFixture())
			using (var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(6)))
			{
				// Page loads are only recorded after this mapping.
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();

				// The six-second token is what ends this run, and 2 to 7 racing-page loads allows
				// for timing.
				Assert.True(ExchangeFixture.Run("Website.RequestBrisatoGEP", "activityRate=1000", cancel.Token));

				Assert.InRange(Pages(exchange).Count(p => p.StartsWith("wagering.example /racing/default.aspx?mode=undefined")), 2, 7);
				Assert.Contains(LogCapture.Since(mark), m => m.Contains(" - loaded GEP "));
			}
		}

		[Fact]
		public void RequestBrisatoGEPWithoutActivityRateFailsConfigure()
		{
			// Without activityRate, configuring fails and Run returns false before any page is
			// needed, so no fixture is opened.
			Assert.False(ExchangeFixture.Run("Website.RequestBrisatoGEP", "rate=1000"));
		}

		[Fact]
		public void ABrowserWhoseWindowIsAlreadyClosedIsStillQuitOnDispose()
		{
			// Process ids from before Create let "started" hold only the chromedriver processes
			// this scenario launched.
			var before = Process.GetProcessesByName("chromedriver").Select(p => p.Id).ToArray();
			var scenario = ExchangeFixture.Create("Website.RequestBrisatoGEP");
			var started = Process.GetProcessesByName("chromedriver").Where(p => !before.Contains(p.Id)).ToArray();
			// Reflection reads the non-public instance property webDriver declared on
			// Website.WebDriver.
			var driver = (IWebDriver)typeof(Website.WebDriver).GetProperty("webDriver", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scenario);

			// The window is closed before Dispose, so Dispose has to quit a driver with no open
			// window.
			driver.Close();
			((IDisposable)scenario).Dispose();

			Assert.NotEmpty(started);
			// Each launched chromedriver must exit within 5000 ms.
			Assert.All(started, p => Assert.True(p.WaitForExit(5000)));
		}

		[Fact]
		public void HomePagesSetsTheCookiesAndClicksPopularLinks()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("Website.ExchangeLoadTest.Exchange_LoadTest_HomePages", "userName=punter1 password=secret1 iapiUrl=none"
					+ Site + " eventList=Lakeside duration=0.25 activityRate=2000"));

				var pages = Pages(exchange);
				// Exact entry: the index page loaded with both cookies set.
				Assert.Contains("exchange.example /index.html cookies [Prefs-1-BDQ-1,useClassicSite]", pages);
				Assert.Contains(pages, p => p.StartsWith("exchange.example /body.html?event=8 "));
				Assert.Contains(LogCapture.Since(mark), m => m.EndsWith("Successful click link Lakeside with random index 0"));
			}
		}

		[Fact]
		public void APopularLinkThatIsNotThereIsLoggedWithAScreenshot()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("Website.ExchangeLoadTest.Exchange_LoadTest_HomePages", "userName=punter1 password=secret1 iapiUrl=none"
					+ Site + " eventList=Greyhounds duration=0.2 activityRate=100"));

				var log = LogCapture.Since(mark);
				Assert.Contains(log, m => m.EndsWith("Exception in click link"));
				// The file path is the text after "saved to " in the one message that reports it.
				var screenshot = log.Single(m => m.Contains("screenshot saved to")).Split("saved to ")[1];
				Assert.Contains("debug_anonymous_click_link", screenshot);
				// FileInfo.Length throws if the file is missing, so this also checks that it
				// exists.
				Assert.True(new FileInfo(screenshot).Length > 0);
			}
		}

		[Fact]
		public void LeftNavSetsTheTaggedValueLogsInAndBrowsesTheMarkets()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();

				// Replace changes the argument name's case from exchange.Iapi to the form the
				// scenario reads.
				Assert.True(ExchangeFixture.Run("Website.ExchangeLoadTest.Exchange_LoadTest_LeftNav", "userName=punter1 password=secret1 " + exchange.Iapi.Replace("iapiurl", "iapiUrl")
					+ " webSiteUrl=https://exchange.example/ landingPageCookieValue=classic eventList=1,5 duration=0.01 interval=1000 activityRate=100"));

				// landingPageCookieValue=classic is stored on the punter under useClassicSite.
				Assert.Equal("classic", exchange.Punter("punter1").TaggedValues["useClassicSite"]);
				Assert.Contains(exchange.Calls, c => c.Api == "EstablishSession" && c.Detail == "punter1 from /");
				// Either market group counts, since eventList names two events.
				Assert.Contains(exchange.Calls, c => c.Api == "GetExchangePrices" && (c.Detail == "markets [201,202]" || c.Detail == "markets [203]"));
				var log = LogCapture.Since(mark);
				Assert.Contains(log, m => m.Contains("punter1: Logged into site"));
				Assert.Contains(log, m => m.Contains("Markets have been expanded for the event"));
				Assert.Contains(log, m => m.Contains("Refresh buttons have been clicked for the event"));
			}
		}

		[Fact]
		public void AWrongPasswordIsTheFailedLogInThatLeftNavLogs()
		{
			using (var exchange = new ExchangeFixture())
			{
				exchange.MapSiteNames();
				var mark = LogCapture.Mark();

				Assert.True(ExchangeFixture.Run("Website.ExchangeLoadTest.Exchange_LoadTest_LeftNav", "userName=punter1 password=wrong " + exchange.Iapi.Replace("iapiurl", "iapiUrl")
					+ Site + " eventList=1,5 duration=0.01 activityRate=100"));

				// A failed login leaves no tagged value on the punter.
				Assert.False(exchange.Punter("punter1").TaggedValues.ContainsKey("useClassicSite"));
				var log = LogCapture.Since(mark);
				Assert.Contains("No session token could be created for punter punter1", log);
				Assert.Contains(log, m => m.EndsWith("punter1 Exception during login and left nav"));
			}
		}
	}
}
