// The stand-in exchange's in-memory state, loaded from exchange.json: punters, tagged values, cards,
// races and pools of today (post times relative to the start), markets with prices, and what the
// calls store (orders, multiple bets, pool bets). Every call is printed and recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calvirio.Api;
using Newtonsoft.Json;

namespace Exchange
{
	public class Punter
	{
		public string Username { get; set; }
		public string Password { get; set; }
		public string SessionToken { get; set; }
		public string Currency { get; set; }
		public decimal Balance { get; set; }
		public Dictionary<string, string> TaggedValues { get; set; } = new Dictionary<string, string>();
	}

	public class Card
	{
		public long CardId { get; set; }
		public string Name { get; set; }
		/// <summary>The kind of racing, as the sites class the card: thoroughbred, harness, ...</summary>
		public string Type { get; set; }
		public List<RaceData> Races { get; set; }

		/// <summary>
		/// The card's current race: its first open race by post time, else its last race.
		/// </summary>
		public RaceData CurrentRace => Races.OrderBy(r => r.PostTime).FirstOrDefault(r => r.RaceStatus == 1) ?? Races.OrderBy(r => r.PostTime).Last();
	}

	public class RaceData
	{
		public long RaceId { get; set; }
		public double MinutesToPost { get; set; }
		public int RaceStatus { get; set; }
		public List<PoolData> Pools { get; set; }
		[JsonIgnore] public DateTime PostTime { get; set; }
		[JsonIgnore] public Card Card { get; set; }
	}

	public class PoolData
	{
		public long PoolId { get; set; }
		public string PoolTypeName { get; set; }
		/// <summary>The amount bet on each runner, runner 1 first.</summary>
		public decimal[] Totals { get; set; }
		[JsonIgnore] public RaceData Race { get; set; }

		/// <summary>
		/// What a unit stake on each runner would pay: the pool less a fifth, shared by that runner's bets.
		/// </summary>
		public object[] Payouts()
		{
			var pool = Totals.Sum() * 0.8m;
			return Totals.Select((amount, i) => new { runner = i + 1, payout = amount > 0 ? Math.Round(pool / amount, 2) : 0 }).ToArray();
		}
	}

	/// <summary>An event of the exchange site's left navigation; its markets are those of its classifier id.</summary>
	public class SiteEvent
	{
		public long EventClassifierId { get; set; }
		public string Name { get; set; }
		public long? ParentId { get; set; }
	}

	public class Price
	{
		public decimal price { get; set; }
		public decimal stake { get; set; }
	}

	public class Selection
	{
		public long SelectionId { get; set; }
		public string Name { get; set; }
		public List<Price> BackPrices { get; set; }
		public List<Price> LayPrices { get; set; }
		[JsonIgnore] public Market Market { get; set; }

		/// <summary>
		/// The best prices of one side (back: highest first, lay: lowest first) offering at least the
		/// stake given, at most depth of them.
		/// </summary>
		public Price[] Best(bool back, decimal minimumStake, int depth)
		{
			var prices = back ? BackPrices.OrderByDescending(p => p.price) : LayPrices.OrderBy(p => p.price);
			return prices.Where(p => p.stake >= minimumStake).Take(depth).ToArray();
		}
	}

	public class Market
	{
		public long MarketId { get; set; }
		public string Name { get; set; }
		public long EventClassifierId { get; set; }
		public int MarketType { get; set; }
		public bool IsPlayMarket { get; set; }
		public bool Active { get; set; }
		public List<Selection> Selections { get; set; }
	}

	public class Order
	{
		public long orderId;
		public string username;
		public long selectionId;
		public bool polarity;
		public decimal price;
		public decimal stake;
		public string currency;
		public string status;
		public long sequenceNumber;
		public long retailBetId;

		/// <summary>What the order holds of the punter's money: the stake of a back, the liability of a lay.</summary>
		[JsonIgnore] public decimal Exposure => polarity ? stake : stake * (price - 1);
	}

	public class MultipleBet
	{
		public long multipleBetId;
		public string username;
		public long[] selectionIds;
		public decimal price;
		public decimal stake;
		public string currency;
	}

	public class PoolBet
	{
		public long poolBetId;
		public string ticketSerialNumber;
		public string username;
		public long poolId;
		public string selections;
		public decimal stake;
		public string status;
	}

	/// <summary>One call as the exchange printed it.</summary>
	public class Call
	{
		public string Api { get; set; }
		public string Caller { get; set; }
		public string Detail { get; set; }
		public ReturnCode ReturnCode { get; set; }

		public override string ToString() => string.Format("{0} {1} {2} -> {3}", Api, Caller, Detail, ReturnCode);
	}

	public class State
	{
		public List<Punter> Punters { get; set; }
		public Dictionary<string, string> GenericTaggedValues { get; set; }
		public List<Card> Cards { get; set; }
		public List<Market> Markets { get; set; }
		public List<SiteEvent> Events { get; set; }

		[JsonIgnore] public List<Order> Orders { get; } = new List<Order>();
		[JsonIgnore] public List<MultipleBet> MultipleBets { get; } = new List<MultipleBet>();
		[JsonIgnore] public List<PoolBet> PoolBets { get; } = new List<PoolBet>();
		[JsonIgnore] public List<Call> Calls { get; } = new List<Call>();
		private long lastId = 1000;
		private long lastSequenceNumber;

		public static State Load(string path)
		{
			var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(path));
			var now = DateTime.Now;
			foreach (var card in state.Cards)
				foreach (var race in card.Races)
				{
					race.Card = card;
					race.PostTime = now.AddMinutes(race.MinutesToPost);
					race.Pools.ForEach(p => p.Race = race);
				}
			foreach (var market in state.Markets)
				market.Selections.ForEach(s => s.Market = market);
			return state;
		}

		public IEnumerable<RaceData> Races => Cards.SelectMany(c => c.Races);
		public IEnumerable<PoolData> Pools => Races.SelectMany(r => r.Pools);
		public IEnumerable<Selection> Selections => Markets.SelectMany(m => m.Selections);

		public long NewId() => ++lastId;

		/// <summary>The punter with that username and password, else null.</summary>
		public Punter Authenticate(string username, string password) => Punters.FirstOrDefault(p => p.Username == username && p.Password == password);

		public void Record(string api, string caller, string detail, ReturnCode code)
		{
			var call = new Call { Api = api, Caller = caller, Detail = detail, ReturnCode = code };
			Calls.Add(call);
			Console.WriteLine(call);
		}

		/// <summary>
		/// Stores a new order for the punter and takes its exposure from the balance.
		/// </summary>
		public ReturnCode PlaceOrder(Punter punter, long selectionId, bool back, decimal price, decimal stake, long retailBetId, out Order order)
		{
			order = null;
			var selection = Selections.FirstOrDefault(s => s.SelectionId == selectionId);
			if (selection == null)
				return ReturnCode.NotFound;
			if (!selection.Market.Active)
				return ReturnCode.MarketNotActive;
			if (price <= 1 || stake <= 0)
				return ReturnCode.InvalidRequest;
			var placed = new Order { orderId = NewId(), username = punter.Username, selectionId = selectionId, polarity = back, price = price, stake = stake, currency = punter.Currency, status = "Active", retailBetId = retailBetId, sequenceNumber = ++lastSequenceNumber };
			if (placed.Exposure > punter.Balance)
				return ReturnCode.InsufficientFunds;
			punter.Balance -= placed.Exposure;
			Orders.Add(order = placed);
			return ReturnCode.Ok;
		}

		/// <summary>
		/// Changes an active order's price (when given) and stake by the delta, moving the difference
		/// in exposure.
		/// </summary>
		public ReturnCode ChangeOrder(Punter punter, long orderId, decimal price, decimal deltaStake)
		{
			var order = Orders.FirstOrDefault(o => o.orderId == orderId && o.username == punter.Username && o.status == "Active");
			if (order == null)
				return ReturnCode.NotFound;
			var changed = new Order { polarity = order.polarity, price = price > 0 ? price : order.price, stake = order.stake + deltaStake };
			if (changed.price <= 1 || changed.stake <= 0)
				return ReturnCode.InvalidRequest;
			if (changed.Exposure - order.Exposure > punter.Balance)
				return ReturnCode.InsufficientFunds;
			punter.Balance -= changed.Exposure - order.Exposure;
			order.price = changed.price;
			order.stake = changed.stake;
			order.sequenceNumber = ++lastSequenceNumber;
			return ReturnCode.Ok;
		}

		public ReturnCode CancelOrder(Punter punter, long orderId)
		{
			var order = Orders.FirstOrDefault(o => o.orderId == orderId && o.username == punter.Username && o.status == "Active");
			if (order == null)
				return ReturnCode.NotFound;
			punter.Balance += order.Exposure;
			order.status = "Cancelled";
			order.sequenceNumber = ++lastSequenceNumber;
			return ReturnCode.Ok;
		}
	}
}
