// Stand-in for the load-test host's ServiceUtilities library, which can't be had: the server's
// identity, parameter lookup, API metrics (the host's metrics database is not rebuilt: metrics are
// logged) and the request/response command base that the integration-API client commands share.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Calvirio.Api;
using Common;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceUtilities
{
	public static class Globals
	{
		public static readonly string ServerName = Environment.MachineName;

		public static readonly string ServerIp = Dns.GetHostAddresses(Dns.GetHostName())
			.Where(a => a.AddressFamily == AddressFamily.InterNetwork)
			.Select(a => a.ToString())
			.DefaultIfEmpty("127.0.0.1")
			.First();

		/// <summary>
		/// Raised by the host when the scenarios' shared state is to be built again.
		/// </summary>
		public static event EventHandler ReInitialise;

		/// <summary>
		/// A random source seeded from the server name, so each server draws its own sequence.
		/// </summary>
		public static Random GetServerHashCode()
		{
			return new Random(ServerName.Aggregate(17, (hash, c) => unchecked(hash * 31 + c)));
		}
	}

	public static class NameValueExtensions
	{
		/// <summary>
		/// The value of the first parameter with that name; a missing name throws, naming it.
		/// </summary>
		public static string GetValue(this NameValue[] parameters, string key)
		{
			if (!parameters.ContainsKey(key))
				throw new KeyNotFoundException(string.Format("Parameter '{0}' is missing", key));
			return parameters.First(p => p.Name == key).Value;
		}

		public static bool ContainsKey(this NameValue[] parameters, string key)
		{
			return parameters != null && parameters.Any(p => p.Name == key);
		}
	}

	public static class DbUtil
	{
		static readonly ILog log = LogManager.GetLogger(typeof(DbUtil));

		public static void RecordApiMetric(string api, long elapsedMilliseconds)
		{
			log.InfoFormat("{0}: Metric {1} {2}ms", Globals.ServerName, api, elapsedMilliseconds);
		}
	}

	/// <summary>
	/// Posts a request object as JSON and reads back the JSON answer; a transport failure or an
	/// HTTP error status throws.
	/// </summary>
	internal static class JsonPost
	{
		static readonly HttpClient client = new HttpClient();

		internal static JObject Send(string url, object request)
		{
			var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
			using (var answer = client.PostAsync(url, content).GetAwaiter().GetResult())
			{
				answer.EnsureSuccessStatusCode();
				return JObject.Parse(answer.Content.ReadAsStringAsync().GetAwaiter().GetResult());
			}
		}
	}

	/// <summary>
	/// One integration-API call: the request object T is posted to {url}/{api}; the answer gives
	/// the response U and its return code. A non-Ok code is returned, not thrown.
	/// </summary>
	public abstract class Command<T, U> : IDisposable where T : class, new() where U : class
	{
		static readonly ILog log = LogManager.GetLogger(typeof(Command<,>));
		readonly string url;
		readonly string api;

		protected Command(string url, string api)
		{
			this.url = url;
			this.api = api;
			Request = new T();
		}

		protected T Request { get; private set; }
		public U Response { get; private set; }
		public ReturnCode ReturnCode { get; private set; }

		public Command<T, U> SetRequestObject(T request)
		{
			Request = request;
			return this;
		}

		public void Execute()
		{
			var stopWatch = Stopwatch.StartNew();
			var answer = JsonPost.Send(url.TrimEnd('/') + "/" + api, Request);
			ReturnCode = answer["returnCode"].ToObject<ReturnCode>();
			Response = answer.ToObject<U>();
			log.InfoFormat("{0}: {1} returned {2} in {3}ms", Globals.ServerName, api, ReturnCode, stopWatch.ElapsedMilliseconds);
			log.DebugFormat("{0}: {1} answer {2}", Globals.ServerName, api, answer.ToString(Formatting.None));
		}

		public void Dispose()
		{
		}
	}
}
