// Stand-in for the maker's retail secure-service client, which can't be had: each secure command
// posts its orders, with the username and password, as JSON to {SecureService.Url}/{operation};
// a call that the service rejects throws.
using System;
using System.Collections.Generic;
using Calvirio.Api;
using ExternalApi.Director.SecureService;
using log4net;
using ServiceUtilities;

namespace ExternalApi.Director.SecureService
{
	public class SecureService
	{
		public string Url { get; set; }
	}

	public enum BettingTypes
	{
		Win,
		Place
	}

	public enum BuyOrSell
	{
		Buy,
		Sell
	}

	public class SimpleOrderRequest
	{
		public long marketId;
		public long selectionId;
		public double odds;
		public double stake;
		public double ticketReturns;
		public BettingTypes bettingType;
		public BuyOrSell buyOrSell;
		public long retailBetId;
		public decimal price;
		public decimal exchangeStake;
		public byte polarity;
		public byte killType;
		public byte withdrawalRepriceOption;
		public DateTime expiresAt;
		public bool restrictOrderToBroker;
		public string channelTypeInfo;
		public bool cancelIfSelectionReset;
		public bool cancelOnInRunning;
		public byte expectedSelectionResetCount;
		public byte expectedWithdrawalSequenceNumber;
	}

	public class SimpleOrder
	{
	}

	public class UpdateOrdersNoReceiptRequestItem
	{
		public long betId;
		public decimal price;
		public decimal deltaStake;
		public bool cancelIfSelectionReset;
		public bool cancelOnInRunning;
		public byte expectedSelectionResetCount;
		public byte expectedWithdrawalSequenceNumber;
	}
}

namespace ExternalApi.Director.RetailAPICommands
{
	public class BuildSimpleOrderRequest
	{
		public SimpleOrderRequest Order { get; } = new SimpleOrderRequest();

		public BuildSimpleOrderRequest SetCancelIfSelectionReset(bool value) { Order.cancelIfSelectionReset = value; return this; }
		public BuildSimpleOrderRequest SetCancelOnInRunning(bool value) { Order.cancelOnInRunning = value; return this; }
		public BuildSimpleOrderRequest SetChannelTypeInfo(string value) { Order.channelTypeInfo = value; return this; }
		public BuildSimpleOrderRequest SetExpectedSelectionResetCount(byte value) { Order.expectedSelectionResetCount = value; return this; }
		public BuildSimpleOrderRequest SetExpectedWithdrawalSequenceNumber(byte value) { Order.expectedWithdrawalSequenceNumber = value; return this; }
		public BuildSimpleOrderRequest SetExpiresAt(DateTime value) { Order.expiresAt = value; return this; }
		public BuildSimpleOrderRequest SetKillType(byte value) { Order.killType = value; return this; }
		public BuildSimpleOrderRequest SetPolarity(byte value) { Order.polarity = value; return this; }
		public BuildSimpleOrderRequest SetPrice(decimal value) { Order.price = value; return this; }
		public BuildSimpleOrderRequest SetRestrictOrderToBroker(bool value) { Order.restrictOrderToBroker = value; return this; }
		public BuildSimpleOrderRequest SetSelectionId(long value) { Order.selectionId = value; return this; }
		public BuildSimpleOrderRequest SetStake(decimal value) { Order.exchangeStake = value; return this; }
		public BuildSimpleOrderRequest SetWithdrawalRepriceOption(byte value) { Order.withdrawalRepriceOption = value; return this; }
	}

	public class BuildUpdateOrderRequest
	{
		public UpdateOrdersNoReceiptRequestItem Order { get; } = new UpdateOrdersNoReceiptRequestItem();

		public BuildUpdateOrderRequest SetCancelIfSelectionReset(bool value) { Order.cancelIfSelectionReset = value; return this; }
		public BuildUpdateOrderRequest SetCancelOnInRunning(bool value) { Order.cancelOnInRunning = value; return this; }
		public BuildUpdateOrderRequest SetExpectedSelectionResetCount(byte value) { Order.expectedSelectionResetCount = value; return this; }
		public BuildUpdateOrderRequest SetExpectedWithdrawalSequenceNumber(byte value) { Order.expectedWithdrawalSequenceNumber = value; return this; }
		public BuildUpdateOrderRequest SetPrice(decimal value) { Order.price = value; return this; }
		public BuildUpdateOrderRequest SetDeltaStake(decimal value) { Order.deltaStake = value; return this; }
		public BuildUpdateOrderRequest SetBetId(long value) { Order.betId = value; return this; }
	}
}

namespace ExternalApi.Director.RetailAPICommands.SecureCommands
{
	/// <summary>
	/// One secure-service call: posts {username, password, orders} and throws unless the service
	/// answers with return code 0.
	/// </summary>
	public abstract class SecureCommand<T> : IDisposable
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(SecureCommand<>));
		private readonly SecureService.SecureService secureService;
		private readonly string operation;
		private readonly string username;
		private readonly string password;
		protected readonly List<T> orders = new List<T>();

		protected SecureCommand(SecureService.SecureService secureService, string operation, string username, string password)
		{
			this.secureService = secureService;
			this.operation = operation;
			this.username = username;
			this.password = password;
		}

		public void Execute()
		{
			var answer = JsonPost.Send(secureService.Url.TrimEnd('/') + "/" + operation, new { username, password, orders });
			var code = answer["returnCode"].ToObject<ReturnCode>();
			if (code != ReturnCode.Ok)
				throw new InvalidOperationException(string.Format("{0} rejected: {1}", operation, code));
			log.InfoFormat("{0}: {1} returned {2}", Globals.ServerName, operation, code);
		}

		public void Dispose()
		{
		}
	}

	public class PlaceOrdersNoReceiptCommand : SecureCommand<SimpleOrderRequest>
	{
		public PlaceOrdersNoReceiptCommand(SecureService.SecureService secureService, string username, string password)
			: base(secureService, "PlaceOrdersNoReceipt", username, password) { }

		public PlaceOrdersNoReceiptCommand AddOrdersToOrderList(SimpleOrderRequest[] newOrders) { orders.AddRange(newOrders); return this; }
	}

	public class UpdateOrdersNoReceiptCommand : SecureCommand<UpdateOrdersNoReceiptRequestItem>
	{
		public UpdateOrdersNoReceiptCommand(SecureService.SecureService secureService, string username, string password)
			: base(secureService, "UpdateOrdersNoReceipt", username, password) { }

		public UpdateOrdersNoReceiptCommand AddOrderToOrderList(UpdateOrdersNoReceiptRequestItem order) { orders.Add(order); return this; }
	}

	public class CancelOrdersCommand : SecureCommand<long>
	{
		public CancelOrdersCommand(SecureService.SecureService secureService, string username, string password)
			: base(secureService, "CancelOrders", username, password) { }

		public CancelOrdersCommand AddOrderIdToList(long orderId) { orders.Add(orderId); return this; }
	}
}
