// The stand-in exchange's push price stream: a TCP listener on 127.0.0.1, one JSON message a line,
// on the same state as the other APIs. Each link opens an anonymous or logged-on session, is
// pinged, keeps its refresh period, and subscribes to market prices (depth per side, prices of at
// least the volume amount) or market info, sent at once and then every refresh period until
// unsubscribed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Calvirio.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PushTechnology.DiffusionCore.Messaging.Enums;

namespace Exchange
{
	public class PushServer
	{
		private readonly State state;
		private readonly TcpListener listener;
		private int lastSubscriptionId;

		public PushServer(State state, int port)
		{
			this.state = state;
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

		public void Start()
		{
			listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient client;
					try { client = await listener.AcceptTcpClientAsync(); }
					catch (Exception) { return; }
					var link = new Link(this, client);
					_ = Task.Run(link.Serve);
				}
			});
		}

		public void Stop() => listener.Stop();

		private void Record(string what, Link link, string detail, ReturnCode code = ReturnCode.Ok)
		{
			lock (state)
				state.Record("Push." + what, link.Caller, detail, code);
		}

		/// <summary>One client's link and its subscriptions.</summary>
		private class Link
		{
			private readonly PushServer server;
			private readonly TcpClient client;
			private readonly StreamWriter writer;
			private readonly Dictionary<string, Subscription> subscriptions = new Dictionary<string, Subscription>();
			private int refreshPeriodMs = 1000;
			private bool session;

			public Link(PushServer server, TcpClient client)
			{
				this.server = server;
				this.client = client;
				writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
			}

			public string Caller { get; private set; } = "anonymous";

			public void Serve()
			{
				server.Record("Connect", this, client.Client.RemoteEndPoint.ToString());
				try
				{
					using (var reader = new StreamReader(client.GetStream()))
					{
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							var message = JObject.Parse(line);
							Handle(Enum.Parse<MessageType>((string)message["type"]), message);
						}
					}
				}
				catch (IOException)
				{
				}
				lock (this)
					foreach (var id in subscriptions.Keys.ToList())
						End(id);
				client.Close();
				server.Record("Disconnect", this, "link closed");
			}

			private void Send(MessageType type, object message)
			{
				var json = message as JObject ?? JObject.FromObject(message);
				json["type"] = type.ToString();
				lock (this)
					writer.WriteLine(json.ToString(Formatting.None));
			}

			private void Handle(MessageType type, JObject message)
			{
				if (type == MessageType.Session)
					OpenSession(message);
				else if (type == MessageType.Ping)
				{
					server.Record("Ping", this, "ping " + message["pingId"]);
					Send(MessageType.Pong, new { pingId = (long)message["pingId"] });
				}
				else if (!session)
				{
					server.Record(type.ToString(), this, "no session", ReturnCode.InvalidSession);
					Send(MessageType.Session, new { established = false, reason = "no session" });
				}
				else if (type == MessageType.RefreshPeriod)
				{
					refreshPeriodMs = (int)message["refreshPeriodMs"];
					server.Record("RefreshPeriod", this, refreshPeriodMs + "ms");
					Send(MessageType.RefreshPeriod, new { refreshPeriodMs });
				}
				else if (type == MessageType.SubscribePrices || type == MessageType.SubscribeInfo)
					Subscribe(type, message);
				else if (type == MessageType.Unsubscribe)
				{
					var subscriptionId = (string)message["subscriptionId"];
					string[] ended;
					lock (this)
					{
						ended = subscriptions.Keys.Where(id => subscriptionId == null || id == subscriptionId).ToArray();
						foreach (var id in ended)
							End(id);
					}
					Send(MessageType.Unsubscribed, new { subscriptionIds = ended });
				}
			}

			/// <summary>An anonymous session is always opened; a logon needs the punter's password.</summary>
			private void OpenSession(JObject message)
			{
				var username = (string)message["username"];
				Punter punter = null;
				if (username != null)
					lock (server.state)
						punter = server.state.Authenticate(username, (string)message["password"]);
				session = username == null || punter != null;
				if (punter != null)
					Caller = punter.Username;
				server.Record("Session", this, string.Format("{0} broker {1} version {2} {3} {4}", username == null ? "anonymous" : "logon " + username,
					message["brokerId"], message["version"], message["currency"], message["language"]), session ? ReturnCode.Ok : ReturnCode.InvalidCredentials);
				Send(MessageType.Session, new { established = session, reason = session ? "" : "wrong username or password" });
			}

			private void Subscribe(MessageType type, JObject message)
			{
				var prices = type == MessageType.SubscribePrices;
				var marketIds = message["marketIds"].Values<long>().ToArray();
				long[] inactive;
				lock (server.state)
					inactive = marketIds.Where(id => !server.state.Markets.Any(m => m.MarketId == id && m.Active)).ToArray();
				var subscription = new Subscription
				{
					Id = (prices ? "p" : "i") + Interlocked.Increment(ref server.lastSubscriptionId),
					Kind = prices ? MessageType.Prices : MessageType.MarketInfo,
					MarketIds = marketIds.Except(inactive).ToArray(),
					BackDepth = (int?)message["backDepth"] ?? 0,
					LayDepth = (int?)message["layDepth"] ?? 0,
					Amount = (decimal?)message["marketByVolumeAmount"] ?? 0
				};
				server.Record("Subscribe", this, string.Format("{0} {1} markets [{2}] depth {3}/{4} amount {5} inactive [{6}] every {7}ms",
					subscription.Id, prices ? "prices" : "info", string.Join(",", marketIds), subscription.BackDepth, subscription.LayDepth,
					subscription.Amount, string.Join(",", inactive), refreshPeriodMs));
				lock (this)
				{
					Send(MessageType.Subscribed, new { kind = prices ? "prices" : "info", subscriptionId = subscription.Id, inactiveMarkets = inactive });
					subscriptions[subscription.Id] = subscription;
					subscription.Timer = new Timer(_ => Publish(subscription), null, 0, refreshPeriodMs);
				}
			}

			/// <summary>Sends the subscription's markets as they stand now.</summary>
			private void Publish(Subscription subscription)
			{
				object[] markets;
				lock (server.state)
					markets = server.state.Markets.Where(m => subscription.MarketIds.Contains(m.MarketId)).Select(m => subscription.Kind == MessageType.MarketInfo
						? (object)new { m.MarketId, m.Name, m.Active }
						: new
						{
							m.MarketId,
							selections = m.Selections.Select(s => new
							{
								s.SelectionId,
								backPrices = s.Best(true, subscription.Amount, subscription.BackDepth),
								layPrices = s.Best(false, subscription.Amount, subscription.LayDepth)
							}).ToArray()
						}).ToArray();
				var message = JObject.FromObject(new { subscriptionId = subscription.Id, markets });
				lock (this)
				{
					if (!subscription.Active)
						return;
					try
					{
						Send(subscription.Kind, message);
					}
					catch (Exception)
					{
						return;
					}
					subscription.Messages++;
					subscription.Prices += message["markets"].SelectMany(m => m["selections"] ?? new JArray()).Sum(s => s["backPrices"].Count() + s["layPrices"].Count());
				}
			}

			/// <summary>Stops a subscription (under the link's lock) and prints what it sent.</summary>
			private void End(string id)
			{
				var subscription = subscriptions[id];
				subscription.Active = false;
				subscription.Timer.Dispose();
				subscriptions.Remove(id);
				server.Record("Unsubscribe", this, string.Format("{0} sent {1} messages {2} prices", id, subscription.Messages, subscription.Prices));
			}
		}

		private class Subscription
		{
			public string Id;
			public MessageType Kind;
			public long[] MarketIds;
			public int BackDepth;
			public int LayDepth;
			public decimal Amount;
			public Timer Timer;
			public bool Active = true;
			public long Messages;
			public long Prices;
		}
	}
}
