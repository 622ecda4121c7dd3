// Stand-in for the load-test host's ServiceUtilities browser helpers, which can't be had:
// screenshots saved as PNG files, a sleep that the run's cancellation ends, and the wait for a
// page to finish loading.
using System;
using System.IO;
using System.Threading;
using log4net;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

namespace ServiceUtilities
{
	/// <summary>
	/// Saves the browser's page as screenshots/{level}_{name}_{time}.png under the working
	/// directory, logging where; a browser that cannot take one is logged, not thrown.
	/// </summary>
	public sealed class Screenshots
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(Screenshots));
		private readonly IWebDriver driver;

		private Screenshots(IWebDriver driver)
		{
			this.driver = driver;
		}

		public static Screenshots Get(IWebDriver driver)
		{
			return new Screenshots(driver);
		}

		public void Error(string name)
		{
			Save("error", name);
		}

		public void Debug(string name)
		{
			Save("debug", name);
		}

		private void Save(string level, string name)
		{
			try
			{
				var path = Path.Combine("screenshots", string.Format("{0}_{1}_{2:yyyyMMdd-HHmmss-fff}.png", level, name, DateTime.Now));
				Directory.CreateDirectory("screenshots");
				((ITakesScreenshot)driver).GetScreenshot().SaveAsFile(path, ScreenshotImageFormat.Png);
				log.InfoFormat("{0}: screenshot saved to {1}", Globals.ServerName, Path.GetFullPath(path));
			}
			catch (Exception ex)
			{
				log.Warn(Globals.ServerName + ": no screenshot " + name, ex);
			}
		}
	}

	public static class SleepUtilities
	{
		/// <summary>Sleeps for the time given or until the token is cancelled, whichever is first.</summary>
		public static void InterruptibleSleep(TimeSpan time, CancellationToken token)
		{
			token.WaitHandle.WaitOne(time);
		}
	}

	public static class WebDriverExtensions
	{
		/// <summary>Waits up to the seconds given for the page's document to be complete.</summary>
		public static void WaitForPageToLoad(this IWebDriver driver, int timeoutSeconds)
		{
			new WebDriverWait(driver, TimeSpan.FromSeconds(timeoutSeconds))
				.Until(d => (string)((IJavaScriptExecutor)d).ExecuteScript("return document.readyState") == "complete");
		}
	}
}
