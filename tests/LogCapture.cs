using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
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

		/// <summary>Where the log stands now, for <see cref="Since"/>.</summary>
		public static int Mark()
		{
			return appender.GetEvents().Length;
		}

		/// <summary>The events logged on this thread after the mark.</summary>
		public static LoggingEvent[] EventsSince(int mark)
		{
			var thread = Thread.CurrentThread;
			return appender.GetEvents().Skip(mark).Where(e => e.ThreadName == thread.ManagedThreadId.ToString() || e.ThreadName == thread.Name).ToArray();
		}

		/// <summary>The messages logged on this thread after the mark.</summary>
		public static string[] Since(int mark)
		{
			return EventsSince(mark).Select(e => e.RenderedMessage).ToArray();
		}
	}
}
