// The load-test host's part and no more: creates one scenario by its full type name, passes the
// name=value arguments to Configure, then Runs it until it ends or Ctrl+C cancels it, and disposes
// it where it is IDisposable. log4net writes to the console.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Common;
using log4net;
using log4net.Config;

namespace Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: <full scenario type name> name=value ...");
				return 2;
			}

			var scenario = (IRunnable)Activator.CreateInstance(typeof(Scenarios.Util).Assembly.GetType(args[0], true));
			var parameters = args.Skip(1)
				.Select(a => a.Split('=', 2))
				.Select(p => new NameValue { Name = p[0], Value = p.Length > 1 ? p[1] : string.Empty })
				.ToArray();
			try
			{
				if (!scenario.Configure(parameters))
				{
					Console.Error.WriteLine("Configure failed for {0}", args[0]);
					return 1;
				}

				using (var cancel = new CancellationTokenSource())
				{
					Console.CancelKeyPress += (sender, e) =>
					{
						e.Cancel = true;
						cancel.Cancel();
					};
					scenario.Run(cancel.Token);
				}
				return 0;
			}
			finally
			{
				(scenario as IDisposable)?.Dispose();
			}
		}
	}
}
