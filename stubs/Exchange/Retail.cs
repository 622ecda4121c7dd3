// The stand-in exchange's retail secure service: each operation checks the username and password,
// then places, changes or cancels the orders it is given in the same state as the integration API.
using System;
using System.Collections.Generic;
using System.Linq;
using Calvirio.Api;
using ExternalApi.Director.SecureService;
using Newtonsoft.Json.Linq;

namespace Exchange
{
	public class Retail
	{
		private readonly State state;

		public Retail(State state)
		{
			this.state = state;
		}

		public JObject Handle(string operation, JObject body)
		{
			lock (state)
			{
				var username = (string)body["username"];
				var punter = state.Authenticate(username, (string)body["password"]);
				var orders = body["orders"] as JArray ?? new JArray();
				Reply reply;
				if (punter == null)
					reply = Reply.Fail(ReturnCode.InvalidCredentials, "wrong username or password");
				else if (operation == "PlaceOrdersNoReceipt")
					reply = Place(punter, orders.ToObject<SimpleOrderRequest[]>());
				else if (operation == "UpdateOrdersNoReceipt")
					reply = Reply.Each(orders.ToObject<UpdateOrdersNoReceiptRequestItem[]>(), o => o.betId, "changed", o => state.ChangeOrder(punter, o.betId, o.price, o.deltaStake));
				else if (operation == "CancelOrders")
					reply = Reply.Each(orders.ToObject<long[]>(), id => id, "cancelled", id => state.CancelOrder(punter, id));
				else
					reply = Reply.Fail(ReturnCode.NotFound, "unknown operation");
				state.Record("Retail." + operation, username, reply.Detail, reply.Code);
				return reply.ToJson();
			}
		}

		/// <summary>Places each order on its market's selection: Buy backs it, Sell lays it.</summary>
		private Reply Place(Punter punter, SimpleOrderRequest[] orders)
		{
			var placed = new List<Order>();
			var reply = Reply.Each(orders, o => o.selectionId, "placed", o =>
			{
				if (!state.Selections.Any(s => s.SelectionId == o.selectionId && s.Market.MarketId == o.marketId))
					return ReturnCode.NotFound;
				var code = state.PlaceOrder(punter, o.selectionId, o.buyOrSell == BuyOrSell.Buy, (decimal)o.odds, (decimal)o.stake, o.retailBetId, out var order);
				if (order != null)
					placed.Add(order);
				return code;
			});
			reply.Detail += string.Concat(placed.Select(o => string.Format(", order {0} {1} {2}@{3} retail bet {4}", o.orderId, o.polarity ? "back" : "lay", o.stake, o.price, o.retailBetId)));
			return reply;
		}
	}
}
