using System.Linq;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;

namespace Scenarios.Tests
{
	/// <summary>
	/// Keeps every log event of the test run in memory, so a test can read what a scenario logged.
	/// </summary>
	internal static class LogCapture
	{
		private static readonly MemoryAppender appender = new MemoryAppender();

		[ModuleInitializer]
		internal static void Start()
		{
			BasicConfigurator.Configure(LogManager.GetRepository(typeof(LogCapture).Assembly), appender);
		}

		public static LoggingEvent[] Events()
		{
			return appender.GetEvents().ToArray();
		}
	}
}
