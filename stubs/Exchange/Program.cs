// Stand-in for the betting exchange and its racing site, which can't be had: one ASP.NET Core
// program on 127.0.0.1 that answers the integration API under /iapi/ and the retail secure service
// under /retail/, and the push price stream on its own TCP port, from the in-memory state loaded from
// exchange.json, printing one line per call.
// Start it with `dotnet run --project stubs/Exchange [-- --http 8100 --push 8101]`.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Exchange
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var app = Create(args, State.Load(Path.Combine(AppContext.BaseDirectory, "exchange.json")));
			app.Start();
			Console.WriteLine("Exchange listening on {0}, push on tcp://127.0.0.1:{1}", string.Join(" ", app.Urls), app.Services.GetRequiredService<PushServer>().Port);
			app.WaitForShutdown();
		}

		/// <summary>
		/// The exchange on the given state, listening on 127.0.0.1 at the ports of the "http" (8100
		/// unless given) and "push" (8101) arguments; 0 takes a free port.
		/// </summary>
		public static WebApplication Create(string[] args, State state)
		{
			var builder = WebApplication.CreateBuilder(args);
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, builder.Configuration.GetValue("http", 8100)));
			var push = new PushServer(state, builder.Configuration.GetValue("push", 8101));
			builder.Services.AddSingleton(push);
			var app = builder.Build();
			app.Lifetime.ApplicationStarted.Register(push.Start);
			app.Lifetime.ApplicationStopping.Register(push.Stop);
			var iapi = new Iapi(state);
			var retail = new Retail(state);
			app.MapPost("/iapi/{api}", async (string api, HttpRequest request) => Json(iapi.Handle(api, await Read(request))));
			app.MapPost("/retail/{operation}", async (string operation, HttpRequest request) => Json(retail.Handle(operation, await Read(request))));
			return app;
		}

		private static async Task<JObject> Read(HttpRequest request)
		{
			using (var reader = new StreamReader(request.Body))
				return JObject.Parse(await reader.ReadToEndAsync());
		}

		private static IResult Json(JObject answer) => Results.Content(answer.ToString(Formatting.None), "application/json");
	}
}
