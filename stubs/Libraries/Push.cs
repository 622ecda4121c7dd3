// Stand-in for the maker's push price stream client libraries (Push.Client, Push.Director) and the
// push technology's message enums, which can't be had: TCP to host:port, one JSON message a line.
// The controller connects, opens a session, sets the refresh period, subscribes and unsubscribes;
// the managers listen to what comes back. Their actions fire on acknowledgements only, never on
// price or info data. The metrics database their connection strings name is not rebuilt: the
// managers log what they count.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Push.Client;
using PushTechnology.DiffusionCore.Messaging.Enums;

namespace PushTechnology.DiffusionCore.Messaging.Enums
{
	/// <summary>The kinds of message on the push link; each message names its kind in "type".</summary>
	public enum MessageType
	{
		Session,
		Ping,
		Pong,
		RefreshPeriod,
		SubscribePrices,
		SubscribeInfo,
		Subscribed,
		Prices,
		MarketInfo,
		Unsubscribe,
		Unsubscribed
	}
}

namespace Push.Client
{
	public class ConnectionDetails
	{
		public string BrokerId { get; set; }

		/// <summary>scheme://host:port; the scheme is kept as given, the link is TCP.</summary>
		public string Uri { get; set; }
	}

	/// <summary>
	/// One TCP link: reports each change of connection (alive, whether the client caused it), hands
	/// on each message received and each failure of the link.
	/// </summary>
	public class ClientConnection : IDisposable
	{
		private readonly Action<bool, bool> connectionChanged;
		private readonly Action<MessageType, JObject> messageReceived;
		private readonly Action<Exception> failed;
		private readonly object sendLock = new object();
		private TcpClient client;
		private StreamWriter writer;
		private volatile bool closing;

		public ClientConnection(Action<bool, bool> connectionChanged, Action<MessageType, JObject> messageReceived, Action<Exception> failed)
		{
			this.connectionChanged = connectionChanged;
			this.messageReceived = messageReceived;
			this.failed = failed;
		}

		public bool Connected => client != null && client.Connected && !closing;

		public void Connect(ConnectionDetails details, int timeoutMs)
		{
			var uri = new Uri(details.Uri);
			client = new TcpClient();
			try
			{
				if (!client.ConnectAsync(uri.Host, uri.Port).Wait(timeoutMs))
					throw new TimeoutException("No connection to " + details.Uri + " within " + timeoutMs + "ms");
			}
			catch (Exception ex)
			{
				failed?.Invoke(ex);
				connectionChanged?.Invoke(false, false);
				return;
			}
			var stream = client.GetStream();
			writer = new StreamWriter(stream) { AutoFlush = true };
			connectionChanged?.Invoke(true, false);
			new Thread(() => Read(new StreamReader(stream))) { IsBackground = true }.Start();
		}

		public void Send(MessageType type, object message)
		{
			var json = JObject.FromObject(message);
			json["type"] = type.ToString();
			try
			{
				lock (sendLock)
					writer.WriteLine(json.ToString(Formatting.None));
			}
			catch (Exception ex)
			{
				failed?.Invoke(ex);
			}
		}

		private void Read(StreamReader reader)
		{
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					var message = JObject.Parse(line);
					messageReceived?.Invoke(Enum.Parse<MessageType>((string)message["type"]), message);
				}
			}
			catch (Exception ex) when (!closing)
			{
				failed?.Invoke(ex);
			}
			catch (Exception)
			{
			}
			if (!closing)
				connectionChanged?.Invoke(false, false);
		}

		public void Disconnect()
		{
			if (client == null || closing)
				return;
			closing = true;
			var wasConnected = client.Connected;
			client.Close();
			if (wasConnected)
				connectionChanged?.Invoke(false, true);
		}

		public void Dispose()
		{
			Disconnect();
		}
	}
}

namespace Push.Director
{
	/// <summary>
	/// Drives one push link: connects, opens a session, sets the refresh period, subscribes and
	/// unsubscribes. Calls the stop action when the server closes the link.
	/// </summary>
	public class PushController : IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(PushController));
		private readonly ConnectionDetails details;
		private readonly string id;
		private readonly Action stop;
		private readonly ClientConnection connection;

		public PushController(string brokerId, string scheme, string host, int port, string id, Action stop)
		{
			details = new ConnectionDetails { BrokerId = brokerId, Uri = scheme + "://" + host + ":" + port };
			this.id = id;
			this.stop = stop;
			connection = new ClientConnection(ConnectionChanged, (type, message) => MessageReceived?.Invoke(type, message),
				ex => log.Error(id + ": push link to " + details.Uri + " failed", ex));
		}

		/// <summary>Every message that arrives on the link, for the managers.</summary>
		public event Action<MessageType, JObject> MessageReceived;

		/// <summary>Connects within the timeout, waiting for the link when asked, else in the background.</summary>
		public void Connect(int timeoutMs, bool waitForConnection)
		{
			var connecting = Task.Run(() => connection.Connect(details, timeoutMs));
			if (waitForConnection)
				connecting.Wait();
		}

		private void ConnectionChanged(bool alive, bool clientTriggered)
		{
			log.InfoFormat("{0}: push link to {1} {2}", id, details.Uri, alive ? "connected" : "closed");
			if (!alive && !clientTriggered)
				stop?.Invoke();
		}

		public void CreateAnonymousSession(string version, string priceFormat, string currency, string language, long? integrationPartnerId)
		{
			Send(MessageType.Session, new { brokerId = details.BrokerId, version, priceFormat, currency, language, integrationPartnerId });
		}

		public void LogonPunter(string version, string username, string password, string currency, string language, long? integrationPartnerId)
		{
			Send(MessageType.Session, new { brokerId = details.BrokerId, version, username, password, currency, language, integrationPartnerId });
		}

		public void Ping(long pingId)
		{
			Send(MessageType.Ping, new { pingId });
		}

		public void SetRefreshPeriod(int refreshPeriodMs)
		{
			Send(MessageType.RefreshPeriod, new { refreshPeriodMs });
		}

		public void CreateMarketPriceSubscription(long[] marketIds, int backDepth, int layDepth, decimal marketByVolumeAmount)
		{
			Send(MessageType.SubscribePrices, new { marketIds, backDepth, layDepth, marketByVolumeAmount });
		}

		public void CreateMarketInfoSubscription(long[] marketIds)
		{
			Send(MessageType.SubscribeInfo, new { marketIds });
		}

		/// <summary>Ends the subscription named, or every subscription when none is named.</summary>
		public void Unsubscribe(string subscriptionId = null)
		{
			Send(MessageType.Unsubscribe, new { subscriptionId });
		}

		public void Disconnect()
		{
			connection.Disconnect();
		}

		private void Send(MessageType type, object message)
		{
			if (connection.Connected)
				connection.Send(type, message);
			else
				log.WarnFormat("{0}: not connected, {1} not sent", id, type);
		}

		public void Dispose()
		{
			connection.Dispose();
		}
	}

	/// <summary>Listens to a controller's messages from the time it is made until it is disposed.</summary>
	public abstract class PushManager : IDisposable
	{
		protected readonly ILog log;
		private readonly PushController controller;
		protected readonly string id;

		protected PushManager(PushController controller, string id)
		{
			log = LogManager.GetLogger(GetType());
			this.controller = controller;
			this.id = id;
			controller.MessageReceived += Received;
		}

		protected abstract void Received(MessageType type, JObject message);

		public void Dispose()
		{
			controller.MessageReceived -= Received;
		}
	}

	public class PushSessionManager : PushManager
	{
		private readonly Action established;
		private readonly Action refused;

		public PushSessionManager(PushController controller, string id, Action established, Action refused) : base(controller, id)
		{
			this.established = established;
			this.refused = refused;
		}

		public bool SessionEstablished { get; private set; }

		protected override void Received(MessageType type, JObject message)
		{
			if (type != MessageType.Session)
				return;
			SessionEstablished = (bool)message["established"];
			log.InfoFormat("{0}: push session {1} {2}", id, SessionEstablished ? "established" : "refused", message["reason"]);
			(SessionEstablished ? established : refused)?.Invoke();
		}
	}

	/// <summary>Pings every interval between Start and Stop, and logs each round trip.</summary>
	public class PushPingManager : PushManager
	{
		private readonly PushController controller;
		private readonly int intervalMs;
		private readonly Stopwatch clock = Stopwatch.StartNew();
		private Timer timer;

		public PushPingManager(PushController controller, string id, int intervalMs, string connectionString) : base(controller, id)
		{
			this.controller = controller;
			this.intervalMs = intervalMs;
		}

		public void Start()
		{
			if (intervalMs > 0)
				timer = new Timer(_ => controller.Ping(clock.ElapsedMilliseconds), null, intervalMs, intervalMs);
		}

		public void Stop()
		{
			timer?.Dispose();
			timer = null;
		}

		protected override void Received(MessageType type, JObject message)
		{
			if (type != MessageType.Pong)
				return;
			var sent = (long)message["pingId"];
			log.InfoFormat("{0}: ping round trip {1}ms", id, clock.ElapsedMilliseconds - sent);
		}
	}

	/// <summary>
	/// Counts the data messages of one kind of subscription: all of them, and those of the current
	/// minute, which are logged when the minute rolls over.
	/// </summary>
	public abstract class PushSubscriptionManager : PushManager
	{
		private readonly Action acknowledged;
		private readonly string kind;
		private readonly MessageType data;
		private readonly object counterLock = new object();
		private DateTime minute = DateTime.Now;
		private DateTime? firstMessage;
		private DateTime lastMessage;

		protected PushSubscriptionManager(PushController controller, string id, Action acknowledged, string kind, MessageType data) : base(controller, id)
		{
			this.acknowledged = acknowledged;
			this.kind = kind;
			this.data = data;
		}

		public string SubscriptionId { get; private set; }
		public int InactiveMarkets { get; private set; }
		public long NumberOfMessages { get; private set; }
		public long NumberOfPrices { get; private set; }
		public long MessagesOfLastMinute { get; private set; }
		public long PricesOfLastMinute { get; private set; }

		/// <summary>Mean time between messages, in milliseconds.</summary>
		public double Mtbm => NumberOfMessages > 1 ? (lastMessage - firstMessage.Value).TotalMilliseconds / (NumberOfMessages - 1) : 0;

		protected override void Received(MessageType type, JObject message)
		{
			if (type == MessageType.RefreshPeriod && kind == "prices")
				Acknowledge("refresh period set to " + message["refreshPeriodMs"] + "ms");
			else if (type == MessageType.Subscribed && (string)message["kind"] == kind)
			{
				SubscriptionId = (string)message["subscriptionId"];
				InactiveMarkets = message["inactiveMarkets"]?.Count() ?? 0;
				Acknowledge("subscribed " + SubscriptionId);
			}
			else if (type == MessageType.Unsubscribed && SubscriptionId != null && message["subscriptionIds"].Values<string>().Contains(SubscriptionId))
			{
				Acknowledge("unsubscribed " + SubscriptionId);
				SubscriptionId = null;
			}
			else if (type == data)
				Count(message["markets"].SelectMany(m => m["selections"] ?? new JArray()).Sum(s => (s["backPrices"]?.Count() ?? 0) + (s["layPrices"]?.Count() ?? 0)));
		}

		private void Acknowledge(string what)
		{
			log.DebugFormat("{0}: {1} {2}", id, kind, what);
			acknowledged?.Invoke();
		}

		private void Count(int prices)
		{
			lock (counterLock)
			{
				var now = DateTime.Now;
				if (now - minute >= TimeSpan.FromMinutes(1))
				{
					LogCountersOnMinuteRollover(true);
					minute = now;
				}
				firstMessage = firstMessage ?? now;
				lastMessage = now;
				NumberOfMessages++;
				NumberOfPrices += prices;
				MessagesOfLastMinute++;
				PricesOfLastMinute += prices;
			}
		}

		/// <summary>Logs the current minute's counters, and starts a new minute when it has rolled over.</summary>
		public void LogCountersOnMinuteRollover(bool rolledOver)
		{
			log.InfoFormat("{0}: {1} messages of the last minute={2} / prices={3}", id, kind, MessagesOfLastMinute, PricesOfLastMinute);
			if (rolledOver)
				MessagesOfLastMinute = PricesOfLastMinute = 0;
		}
	}

	public class PushPriceManager : PushSubscriptionManager
	{
		public PushPriceManager(PushController controller, string id, Action acknowledged, string connectionString)
			: base(controller, id, acknowledged, "prices", MessageType.Prices) { }

		public void LogCountersOfLastMinute()
		{
			LogCountersOnMinuteRollover(false);
		}
	}

	public class PushMarketInfoManager : PushSubscriptionManager
	{
		public PushMarketInfoManager(PushController controller, string id, Action acknowledged, string connectionString)
			: base(controller, id, acknowledged, "info", MessageType.MarketInfo) { }
	}
}
