using System;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using Exchange;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Scenarios.Tests
{
	/// <summary>
	/// The stand-in exchange started in the test process on a free port, on its own copy of
	/// exchange.json, and the scenarios run as the runner runs them (Configure, then Run).
	/// </summary>
	public sealed class ExchangeFixture : IDisposable
	{
		private readonly WebApplication app;

		public ExchangeFixture()
		{
			State = State.Load(Path.Combine(AppContext.BaseDirectory, "exchange.json"));
			app = Program.Create(new[] { "--http", "0", "--https", "0", "--push", "0" }, State);
			app.Start();
			Url = app.Urls.First(u => u.StartsWith("http:"));
			HttpsPort = new Uri(app.Urls.First(u => u.StartsWith("https:"))).Port;
		}

		/// <summary>Points the browser's names for the sites at this exchange's HTTPS listener.</summary>
		public void MapSiteNames()
		{
			Environment.SetEnvironmentVariable("SCENARIOS_HOST_RESOLVER_RULES",
				string.Format("MAP wagering.example 127.0.0.1:{0}, MAP exchange.example 127.0.0.1:{0}", HttpsPort));
		}

		public State State { get; }
		public string Url { get; }
		public int HttpsPort { get; }
		public string Iapi => "iapiurl=" + Url + "/iapi";
		public string Retail => "apiurl=" + Url + "/retail";
		public int PushPort => app.Services.GetRequiredService<PushServer>().Port;
		public string Push => "Push.scheme=tcp Push.host=127.0.0.1 Push.version=1.0 brokerId=1 Push.port=" + PushPort;

		public Call[] Calls
		{
			get { lock (State) return State.Calls.ToArray(); }
		}

		public Punter Punter(string username) => State.Punters.First(p => p.Username == username);

		/// <summary>Parameters from "name=value" words separated by spaces.</summary>
		public static NameValue[] Parameters(string line)
		{
			return line.Split(' ', StringSplitOptions.RemoveEmptyEntries)
				.Select(a => a.Split('=', 2))
				.Select(p => new NameValue { Name = p[0], Value = p[1] })
				.ToArray();
		}

		public static IRunnable Create(string scenario)
		{
			return (IRunnable)Activator.CreateInstance(typeof(Util).Assembly.GetType("Scenarios." + scenario, true));
		}

		/// <summary>
		/// Configures the scenario and, when that succeeds, runs it to its end or the token's
		/// cancellation; it is disposed either way, as the runner does.
		/// </summary>
		public static bool Run(string scenario, string line, CancellationToken token = default)
		{
			var runnable = Create(scenario);
			try
			{
				if (!runnable.Configure(Parameters(line)))
					return false;
				runnable.Run(token);
				return true;
			}
			finally
			{
				(runnable as IDisposable)?.Dispose();
			}
		}

		public void Dispose()
		{
			app.StopAsync().GetAwaiter().GetResult();
		}
	}
}
