// The stand-in exchange's integration API (IAPI): one handler per API, each reading or changing the
// state and answering the request object that the client posts with the response and its return code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Calvirio.Api;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.AddPunterTaggedValue.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.CancelOrders.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.CancelPoolBets.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ChangeOrders.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.EstablishSession.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetBalance.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetExchangePrices.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetMultipleBetDetails.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetOrderDetails.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetPoolBetDetails.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetProbables.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetPunterTaggedValue.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetRaces.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetWillPays.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListCards.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListGenericTaggedValues.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListOrdersChangedSince.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListPools.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListRaces.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.LodgeFunds.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlaceMultipleBets.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlaceOrders.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlacePoolBets.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.RequestMultipleBetQuotation.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.V2;
using Newtonsoft.Json.Linq;

namespace Exchange
{
	/// <summary>A handler's answer: its return code, what the printed line says, and the response fields.</summary>
	public class Reply
	{
		public ReturnCode Code;
		public string Detail;
		public object Fields;

		public static Reply Ok(string detail, object fields = null) => new Reply { Code = ReturnCode.Ok, Detail = detail, Fields = fields };
		public static Reply Fail(ReturnCode code, string detail) => new Reply { Code = code, Detail = detail };

		/// <summary>Applies a change to each item; the first failure gives the return code, no item is invalid.</summary>
		public static Reply Each<T>(T[] items, Func<T, long> id, string done, Func<T, ReturnCode> change)
		{
			var results = (items ?? new T[0]).Select(i => new { id = id(i), returnCode = change(i) }).ToArray();
			var failure = results.Select(r => r.returnCode).FirstOrDefault(c => c != ReturnCode.Ok);
			var detail = string.Join(",", results.Select(r => r.id + " " + (r.returnCode == ReturnCode.Ok ? done : r.returnCode.ToString())));
			return new Reply { Code = results.Length == 0 ? ReturnCode.InvalidRequest : failure, Detail = detail, Fields = new { results } };
		}

		/// <summary>The response JSON: the fields with the return code.</summary>
		public JObject ToJson()
		{
			var json = Fields == null ? new JObject() : JObject.FromObject(Fields);
			json["returnCode"] = (int)Code;
			return json;
		}
	}

	public class Iapi
	{
		/// <summary>Who may call: a punter's session only, a session or an integration partner, or anyone.</summary>
		private enum Access { Punter, Reader, Anyone }

		private readonly State state;
		private readonly Dictionary<string, Func<JObject, JObject>> handlers = new Dictionary<string, Func<JObject, JObject>>();

		public Iapi(State state)
		{
			this.state = state;
			On<ListCardsRequest>("ListCards", Access.Reader, ListCards);
			On<ListRacesRequest>("ListRaces", Access.Reader, ListRaces);
			On<ListPoolsRequest>("ListPools", Access.Reader, ListPools);
			On<GetRacesRequest>("GetRaces", Access.Reader, GetRaces);
			On<GetProbablesRequest>("GetProbables", Access.Reader, GetProbables);
			On<GetWillPaysRequest>("GetWillPays", Access.Reader, GetWillPays);
			On<GetExchangePricesRequest>("GetExchangePrices", Access.Reader, GetExchangePrices);
			On<ListGenericTaggedValuesRequest>("ListGenericTaggedValues", Access.Anyone, ListGenericTaggedValues);
			On<GenericRequest>("GetPunterDetails", Access.Punter, (r, p) => Reply.Ok(p.Currency + " " + p.Balance, new { username = p.Username, currency = p.Currency, balance = p.Balance }));
			On<GetPunterTaggedValueRequest>("GetPunterTaggedValue", Access.Punter, GetPunterTaggedValue);
			On<AddPunterTaggedValueRequest>("AddPunterTaggedValue", Access.Punter, AddPunterTaggedValue);
			On<EstablishSessionRequest>("EstablishSession", Access.Anyone, EstablishSession);
			On<GetBalanceRequest>("GetBalance", Access.Punter, (r, p) => Reply.Ok(p.Currency + " " + p.Balance, new { balance = new { amount = p.Balance, currency = p.Currency } }));
			On<LodgeFundsRequest>("LodgeFunds", Access.Punter, LodgeFunds);
			On<PlaceOrdersRequest>("PlaceOrders", Access.Punter, PlaceOrders);
			On<ChangeOrdersRequest>("ChangeOrders", Access.Punter, ChangeOrders);
			On<CancelOrdersRequest>("CancelOrders", Access.Punter, (r, p) => Reply.Each(r.orderIds, id => id, "cancelled", id => state.CancelOrder(p, id)));
			On<GetOrderDetailsRequest>("GetOrderDetails", Access.Punter, GetOrderDetails);
			On<ListOrdersChangedSinceRequest>("ListOrdersChangedSince", Access.Punter, ListOrdersChangedSince);
			On<PlaceMultipleBetsRequest>("PlaceMultipleBets", Access.Punter, PlaceMultipleBets);
			On<RequestMultipleBetQuotationRequest>("RequestMultipleBetQuotation", Access.Punter, RequestMultipleBetQuotation);
			On<GetMultipleBetDetailsRequest>("GetMultipleBetDetails", Access.Punter, GetMultipleBetDetails);
			On<PlacePoolBetsRequest>("PlacePoolBets", Access.Punter, PlacePoolBets);
			On<GetPoolBetDetailsRequest>("GetPoolBetDetails", Access.Punter, GetPoolBetDetails);
			On<CancelPoolBetsRequest>("CancelPoolBets", Access.Punter, (r, p) => Reply.Each(r.poolBetIds, id => id, "cancelled", id => CancelPoolBet(p, id)));
		}

		/// <summary>
		/// Answers one call under the state's lock, printing and recording it; an unknown API is not found.
		/// </summary>
		public JObject Handle(string api, JObject body)
		{
			lock (state)
			{
				if (handlers.TryGetValue(api, out var handler))
					return handler(body);
				state.Record(api, "-", "unknown API", ReturnCode.NotFound);
				return Reply.Fail(ReturnCode.NotFound, null).ToJson();
			}
		}

		private void On<T>(string api, Access access, Func<T, Punter, Reply> handler) where T : GenericRequest
		{
			handlers[api] = body =>
			{
				var request = body.ToObject<T>();
				var punter = state.Punters.FirstOrDefault(p => !string.IsNullOrEmpty(request.sessionToken) && p.SessionToken == request.sessionToken);
				var caller = punter?.Username ?? (request.integrationPartnerId > 0 ? "partner " + request.integrationPartnerId : "anonymous");
				var denied = punter == null && (access == Access.Punter
					|| (access == Access.Reader && (!string.IsNullOrEmpty(request.sessionToken) || request.integrationPartnerId <= 0)));
				var reply = denied ? Reply.Fail(ReturnCode.InvalidSession, "no valid session") : handler(request, punter);
				state.Record(api, caller, reply.Detail, reply.Code);
				return reply.ToJson();
			};
		}

		private static string Ids(IEnumerable<long> ids) => ids == null ? "all" : "[" + string.Join(",", ids) + "]";

		#region Racing

		private Reply ListCards(ListCardsRequest request, Punter punter)
		{
			var cards = state.Cards.Select(c => new { c.CardId, c.Name, c.Type, cardDate = DateTime.Today, c.CurrentRace.RaceId, c.CurrentRace.RaceStatus, c.CurrentRace.PostTime }).ToArray();
			return Reply.Ok("cards " + Ids(cards.Select(c => c.CardId)), new { cards });
		}

		private Reply ListRaces(ListRacesRequest request, Punter punter)
		{
			var races = state.Races
				.Where(r => request.cardIds == null || request.cardIds.Length == 0 || request.cardIds.Contains(r.Card.CardId))
				.Select(r => new { r.RaceId, r.PostTime, r.RaceStatus, cards = new[] { new { r.Card.CardId } } }).ToArray();
			return Reply.Ok("cards " + Ids(request.cardIds) + " races " + Ids(races.Select(r => r.RaceId)), new { races });
		}

		private Reply ListPools(ListPoolsRequest request, Punter punter)
		{
			var pools = state.Pools.Where(p => request.raceIds != null && request.raceIds.Contains(p.Race.RaceId))
				.Select(p => new { p.PoolId, p.Race.Card.CardId, p.PoolTypeName }).ToArray();
			return Reply.Ok("races " + Ids(request.raceIds) + " pools " + Ids(pools.Select(p => p.PoolId)), new { pools });
		}

		private Reply GetRaces(GetRacesRequest request, Punter punter)
		{
			var races = state.Races.Where(r => request.raceIds != null && request.raceIds.Contains(r.RaceId))
				.Select(r => new { r.RaceId, r.PostTime, r.RaceStatus, pools = r.Pools.Select(p => new { p.PoolId, r.Card.CardId, p.PoolTypeName }) }).ToArray();
			return Reply.Ok("races " + Ids(request.raceIds) + " found " + Ids(races.Select(r => r.RaceId)), new { races });
		}

		private Reply GetProbables(GetProbablesRequest request, Punter punter)
		{
			var pools = (request.poolIds ?? new long[0]).Distinct().Select(id => state.Pools.FirstOrDefault(p => p.PoolId == id)).ToArray();
			if (pools.Length == 0 || pools.Contains(null))
				return Reply.Fail(ReturnCode.NotFound, "pools " + Ids(request.poolIds));
			return Reply.Ok("pools " + Ids(request.poolIds), new { probables = pools.Select(p => new { p.PoolId, payouts = p.Payouts() }) });
		}

		/// <summary>Will-pays of a card: the payouts of its current race's WIN pool.</summary>
		private Reply GetWillPays(GetWillPaysRequest request, Punter punter)
		{
			var cards = (request.cardIds ?? new long[0]).Select(id => state.Cards.FirstOrDefault(c => c.CardId == id)).ToArray();
			if (cards.Length == 0 || cards.Contains(null))
				return Reply.Fail(ReturnCode.NotFound, "cards " + Ids(request.cardIds));
			var willPays = cards.Select(c => new { c.CardId, c.CurrentRace.RaceId, payouts = c.CurrentRace.Pools.FirstOrDefault(p => p.PoolTypeName == "WIN")?.Payouts() });
			return Reply.Ok("cards " + Ids(request.cardIds), new { willPays });
		}

		#endregion

		#region Prices

		/// <summary>
		/// The markets named, or else those of the classifier, market type and play-market flag given,
		/// with the best back (for) and lay (against) prices of at least the threshold stake.
		/// </summary>
		private Reply GetExchangePrices(GetExchangePricesRequest request, Punter punter)
		{
			var markets = request.marketIds != null
				? state.Markets.Where(m => request.marketIds.Contains(m.MarketId))
				: state.Markets.Where(m => (request.eventClassifierId <= 0 || m.EventClassifierId == request.eventClassifierId)
					&& (request.marketType <= 0 || m.MarketType == request.marketType)
					&& (!request.playMarketsSpecified || m.IsPlayMarket == request.playMarkets));
			var threshold = request.thresholdAmount?.amount ?? 0;
			var found = markets.Select(m => new
			{
				m.MarketId, m.Name, m.Active,
				selections = m.Selections.Select(s => new
				{
					s.SelectionId, s.Name,
					forPrices = s.Best(true, threshold, request.numberForPricesRequired > 0 ? request.numberForPricesRequired : s.BackPrices.Count),
					againstPrices = s.Best(false, threshold, request.numberAgainstPricesRequired > 0 ? request.numberAgainstPricesRequired : s.LayPrices.Count)
				})
			}).ToArray();
			if (found.Length == 0)
				return Reply.Fail(ReturnCode.NotFound, "no markets");
			return Reply.Ok("markets " + Ids(found.Select(m => m.MarketId)), new { markets = found });
		}

		#endregion

		#region Punter

		private Reply ListGenericTaggedValues(ListGenericTaggedValuesRequest request, Punter punter)
		{
			var pattern = new Regex("^" + string.Join(".*", (request.name ?? "").Split('%').Select(Regex.Escape)) + "$");
			var taggedValues = state.GenericTaggedValues.Where(t => pattern.IsMatch(t.Key)).Select(t => new { name = t.Key, value = t.Value }).ToArray();
			return Reply.Ok(request.name + " matched " + taggedValues.Length, new { taggedValues });
		}

		private Reply GetPunterTaggedValue(GetPunterTaggedValueRequest request, Punter punter)
		{
			if (request.name == null || !punter.TaggedValues.TryGetValue(request.name, out var value))
				return Reply.Fail(ReturnCode.NotFound, request.name);
			return Reply.Ok(request.name + "=" + value, new { request.name, value });
		}

		/// <summary>The punter's session token, for the right username and password.</summary>
		private Reply EstablishSession(EstablishSessionRequest request, Punter punter)
		{
			punter = state.Authenticate(request.partnerUsername, request.cleartextPassword);
			if (punter == null)
				return Reply.Fail(ReturnCode.InvalidCredentials, request.partnerUsername + " wrong username or password");
			return Reply.Ok(punter.Username + " from " + request.clientIdentifier, new { sessionToken = punter.SessionToken });
		}

		private Reply AddPunterTaggedValue(AddPunterTaggedValueRequest request, Punter punter)
		{
			if (request.taggedValues == null || request.taggedValues.Length == 0 || request.taggedValues.Any(t => string.IsNullOrEmpty(t.name)))
				return Reply.Fail(ReturnCode.InvalidRequest, "no tagged values");
			foreach (var taggedValue in request.taggedValues)
				punter.TaggedValues[taggedValue.name] = taggedValue.value;
			return Reply.Ok(string.Join(",", request.taggedValues.Select(t => t.name + "=" + t.value)));
		}

		private Reply LodgeFunds(LodgeFundsRequest request, Punter punter)
		{
			if (request.amount == null || request.amount.amount <= 0 || (request.amount.currency != null && request.amount.currency != punter.Currency))
				return Reply.Fail(ReturnCode.InvalidRequest, "amount not lodged");
			punter.Balance += request.amount.amount;
			return Reply.Ok(string.Format("lodged {0}, balance {1} {2}", request.amount.amount, punter.Currency, punter.Balance), new { balance = new { amount = punter.Balance, currency = punter.Currency } });
		}

		#endregion

		#region Orders

		/// <summary>
		/// Places each order; with all-or-nothing, one failure takes back the orders placed before it.
		/// </summary>
		private Reply PlaceOrders(PlaceOrdersRequest request, Punter punter)
		{
			var balance = punter.Balance;
			var placed = new List<Order>();
			var code = ReturnCode.Ok;
			foreach (var info in request.orders ?? new PlaceOrdersRequestOrderInfo[0])
			{
				Order order = null;
				var result = info.requestedForSideStake == null || info.requestedForSideStake.currency != punter.Currency
					? ReturnCode.InvalidRequest
					: state.PlaceOrder(punter, info.selectionId, info.polarity, info.requestedForSidePrice, info.requestedForSideStake.amount, 0, out order);
				if (result == ReturnCode.Ok)
					placed.Add(order);
				else if (code == ReturnCode.Ok)
					code = result;
			}
			if (code != ReturnCode.Ok && request.wantAllOrNothingBehaviour)
			{
				placed.ForEach(o => state.Orders.Remove(o));
				placed.Clear();
				punter.Balance = balance;
			}
			if (placed.Count == 0 && code == ReturnCode.Ok)
				code = ReturnCode.InvalidRequest;
			var detail = string.Join(",", placed.Select(o => string.Format("order {0} {1} {2}@{3} on {4}", o.orderId, o.polarity ? "back" : "lay", o.stake, o.price, o.selectionId)));
			return new Reply { Code = code, Detail = detail + " balance " + punter.Balance, Fields = new { orders = placed } };
		}

		private Reply ChangeOrders(ChangeOrdersRequest request, Punter punter)
		{
			return Reply.Each(request.orders, o => o.orderId, "changed", o =>
			{
				if (o.deltaAmount != null && o.deltaAmount.currency != null && o.deltaAmount.currency != punter.Currency)
					return ReturnCode.InvalidRequest;
				return state.ChangeOrder(punter, o.orderId, o.requestedForSidePrice, o.deltaAmount?.amount ?? 0);
			});
		}

		private Reply GetOrderDetails(GetOrderDetailsRequest request, Punter punter)
		{
			var order = state.Orders.FirstOrDefault(o => o.orderId == request.orderId && o.username == punter.Username);
			if (order == null)
				return Reply.Fail(ReturnCode.NotFound, "order " + request.orderId);
			return Reply.Ok(string.Format("order {0} {1} {2}@{3}", order.orderId, order.status, order.stake, order.price), new { order });
		}

		private Reply ListOrdersChangedSince(ListOrdersChangedSinceRequest request, Punter punter)
		{
			var orders = state.Orders.Where(o => o.username == punter.Username && o.sequenceNumber > request.sequenceNumber).OrderBy(o => o.sequenceNumber).ToArray();
			return Reply.Ok("since " + request.sequenceNumber + " orders " + Ids(orders.Select(o => o.orderId)), new { orders });
		}

		#endregion

		#region Multiple bets

		/// <summary>A multiple's price: the product of each leg's best back price.</summary>
		private decimal? Quote(long[] selectionIds)
		{
			if (selectionIds == null || selectionIds.Length < 2 || selectionIds.Distinct().Count() != selectionIds.Length)
				return null;
			var legs = selectionIds.Select(id => state.Selections.FirstOrDefault(s => s.SelectionId == id)).ToArray();
			if (legs.Any(s => s == null || !s.Market.Active || s.BackPrices.Count == 0))
				return null;
			return legs.Aggregate(1m, (price, s) => price * s.BackPrices.Max(p => p.price));
		}

		private Reply RequestMultipleBetQuotation(RequestMultipleBetQuotationRequest request, Punter punter)
		{
			var price = Quote(request.selectionIds);
			if (price == null)
				return Reply.Fail(ReturnCode.InvalidRequest, "legs " + Ids(request.selectionIds));
			return Reply.Ok("legs " + Ids(request.selectionIds) + " price " + price, new { price });
		}

		private Reply PlaceMultipleBets(PlaceMultipleBetsRequest request, Punter punter)
		{
			var bets = (request.multipleBets ?? new CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlaceMultipleBets.V2.MultipleBet[0])
				.Select(b => new MultipleBet { username = punter.Username, selectionIds = b.selectionIds, price = Quote(b.selectionIds) ?? 0, stake = b.stake, currency = punter.Currency })
				.ToList();
			var valid = bets.Where(b => b.price > 0 && b.stake > 0).ToList();
			if (valid.Count == 0 || (request.wantAllOrNothing && valid.Count < bets.Count))
				return Reply.Fail(ReturnCode.InvalidRequest, "bets not valid");
			if (valid.Sum(b => b.stake) > punter.Balance)
				return Reply.Fail(ReturnCode.InsufficientFunds, "stake " + valid.Sum(b => b.stake));
			foreach (var bet in valid)
			{
				bet.multipleBetId = state.NewId();
				punter.Balance -= bet.stake;
				state.MultipleBets.Add(bet);
			}
			var detail = string.Join(",", valid.Select(b => string.Format("multiple {0} {1}@{2} on {3}", b.multipleBetId, b.stake, b.price, Ids(b.selectionIds))));
			return new Reply { Code = valid.Count < bets.Count ? ReturnCode.InvalidRequest : ReturnCode.Ok, Detail = detail + " balance " + punter.Balance, Fields = new { multipleBets = valid } };
		}

		private Reply GetMultipleBetDetails(GetMultipleBetDetailsRequest request, Punter punter)
		{
			var bet = state.MultipleBets.FirstOrDefault(b => b.multipleBetId == request.multipleBetId && b.username == punter.Username);
			if (bet == null)
				return Reply.Fail(ReturnCode.NotFound, "multiple " + request.multipleBetId);
			return Reply.Ok(string.Format("multiple {0} {1}@{2}", bet.multipleBetId, bet.stake, bet.price), new { multipleBet = bet });
		}

		#endregion

		#region Pool bets

		/// <summary>
		/// Places the pool bets on open races' pools, all together, when their stakes add up to the
		/// total given; each gets an id and a ticket serial number.
		/// </summary>
		private Reply PlacePoolBets(PlacePoolBetsRequest request, Punter punter)
		{
			var requested = request.poolBets ?? new CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlacePoolBets.V2.PoolBet[0];
			if (requested.Length == 0 || requested.Any(b => b.stake <= 0 || !state.Pools.Any(p => p.PoolId == b.poolId && p.Race.RaceStatus == 1))
				|| requested.Sum(b => b.stake) != request.totalStakePoolCurrency)
				return Reply.Fail(ReturnCode.InvalidRequest, "pool bets not valid");
			if (request.totalStakePoolCurrency > punter.Balance)
				return Reply.Fail(ReturnCode.InsufficientFunds, "stake " + request.totalStakePoolCurrency);
			var placed = requested.Select(b =>
			{
				var id = state.NewId();
				return new PoolBet { poolBetId = id, ticketSerialNumber = "TSN" + id, username = punter.Username, poolId = b.poolId, selections = b.selections, stake = b.stake, status = "Placed" };
			}).ToList();
			state.PoolBets.AddRange(placed);
			punter.Balance -= request.totalStakePoolCurrency;
			var detail = string.Join(",", placed.Select(b => string.Format("pool bet {0} {1} {2} on pool {3}", b.poolBetId, b.ticketSerialNumber, b.stake, b.poolId)));
			return Reply.Ok(detail + " balance " + punter.Balance, new { poolBets = placed });
		}

		private Reply GetPoolBetDetails(GetPoolBetDetailsRequest request, Punter punter)
		{
			var bet = state.PoolBets.FirstOrDefault(b => b.ticketSerialNumber == request.ticketSerialNumber && b.username == punter.Username);
			if (bet == null)
				return Reply.Fail(ReturnCode.NotFound, "ticket " + request.ticketSerialNumber);
			return Reply.Ok(string.Format("ticket {0} pool bet {1} {2}", bet.ticketSerialNumber, bet.poolBetId, bet.status), bet);
		}

		/// <summary>Cancels a placed pool bet and refunds it, until its race is no longer open.</summary>
		private ReturnCode CancelPoolBet(Punter punter, long poolBetId)
		{
			var bet = state.PoolBets.FirstOrDefault(b => b.poolBetId == poolBetId && b.username == punter.Username && b.status == "Placed");
			if (bet == null)
				return ReturnCode.NotFound;
			if (state.Pools.First(p => p.PoolId == bet.poolId).Race.RaceStatus != 1)
				return ReturnCode.MarketNotActive;
			bet.status = "Cancelled";
			punter.Balance += bet.stake;
			return ReturnCode.Ok;
		}

		#endregion
	}
}
