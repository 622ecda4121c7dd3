// Stand-in for the betting exchange and its racing site, which can't be had: one ASP.NET Core
// program on 127.0.0.1 that answers the integration API under /iapi/ and the retail secure service
// under /retail/, the push price stream on its own TCP port and the sites' pages (wwwroot, also
// over HTTPS), from the in-memory state loaded from exchange.json, printing one line per call.
// Start it with `dotnet run --project stubs/Exchange [-- --http 8100 --https 8443 --push 8101]`.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Calvirio.Api;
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
		/// unless given), "https" (8443) and "push" (8101) arguments; 0 takes a free port.
		/// </summary>
		public static WebApplication Create(string[] args, State state)
		{
			var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			var certificate = SelfSignedCertificate();
			builder.WebHost.ConfigureKestrel(k =>
			{
				k.Listen(IPAddress.Loopback, builder.Configuration.GetValue("http", 8100));
				k.Listen(IPAddress.Loopback, builder.Configuration.GetValue("https", 8443), l => l.UseHttps(certificate));
			});
			var push = new PushServer(state, builder.Configuration.GetValue("push", 8101));
			builder.Services.AddSingleton(push);
			var app = builder.Build();
			app.Lifetime.ApplicationStarted.Register(push.Start);
			app.Lifetime.ApplicationStopping.Register(push.Stop);
			var iapi = new Iapi(state);
			var retail = new Retail(state);
			app.Use(async (context, next) =>
			{
				await next();
				var request = context.Request;
				if (!request.Path.StartsWithSegments("/iapi") && !request.Path.StartsWithSegments("/retail"))
					lock (state)
						state.Record("Page", request.Host.Host, request.Path + request.QueryString + " cookies [" + string.Join(",", request.Headers.Cookie.ToString().Split(';', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Split('=')[0].Trim())) + "]",
							context.Response.StatusCode < 400 ? ReturnCode.Ok : ReturnCode.NotFound);
			});
			app.UseDefaultFiles();
			var types = new FileExtensionContentTypeProvider();
			types.Mappings[".aspx"] = "text/html";
			app.UseStaticFiles(new StaticFileOptions { ContentTypeProvider = types });
			app.MapGet("/site/events", () => Json(JObject.FromObject(new { events = state.Events })));
			app.MapPost("/iapi/{api}", async (string api, HttpRequest request) => Json(iapi.Handle(api, await Read(request))));
			app.MapPost("/retail/{operation}", async (string operation, HttpRequest request) => Json(retail.Handle(operation, await Read(request))));
			return app;
		}

		/// <summary>A certificate for the site names, made at each start; browsers are told to ignore that it is self-signed.</summary>
		private static X509Certificate2 SelfSignedCertificate()
		{
			using (var key = RSA.Create(2048))
			{
				var request = new CertificateRequest("CN=exchange.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				var names = new SubjectAlternativeNameBuilder();
				new[] { "exchange.example", "wagering.example", "localhost" }.ToList().ForEach(names.AddDnsName);
				request.CertificateExtensions.Add(names.Build());
				return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
			}
		}

		private static async Task<JObject> Read(HttpRequest request)
		{
			using (var reader = new StreamReader(request.Body))
				return JObject.Parse(await reader.ReadToEndAsync());
		}

		private static IResult Json(JObject answer) => Results.Content(answer.ToString(Formatting.None), "application/json");
	}
}
