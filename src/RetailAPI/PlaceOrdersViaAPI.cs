/*
 * Three runnable scenarios cancel, update or place orders on the retail secure service. RetailAPI
 * turns the NameValue array into a dictionary and gives each instance its own SecureService. Each
 * configure sets that service's Url, reads the credentials and "orderitem", and builds one
 * command. A missing key or bad input is logged and returns false. Each Run then either disposes
 * the command when cancellation is already requested, or executes it once inside a using block and
 * logs any exception.
 */
using ExternalApi.Director.RetailAPICommands.SecureCommands;
using ServiceUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Scenarios.RetailAPI
{
	public abstract class RetailAPI : Common.IRunnable
	{
		public string Id
		{
			get;
			set;
		}

		protected abstract bool configure(Dictionary<string, string> parameters);

		public bool Configure(Common.NameValue[] parameters)
		{
			// ToDictionary throws ArgumentException on duplicate names. That happens outside
			// configure's try, so the exception reaches the caller.
			return configure(parameters.ToDictionary(p => p.Name, p => p.Value));
		}

		public abstract void Run(CancellationToken token);

		/// <summary>
		/// configure writes the Url of this per-instance service before any command is built on it.
		/// </summary>
		protected readonly ExternalApi.Director.SecureService.SecureService secureService = new ExternalApi.Director.SecureService.SecureService();
	}

	public class CancelOrdersViaAPI : RetailAPI
	{
		#region Configure

		private ExternalApi.Director.RetailAPICommands.SecureCommands.CancelOrdersCommand cancelOrders;

		static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		protected override bool configure(Dictionary<string, string> parameters)
		{
			try
			{
				secureService.Url = parameters["apiurl"];
				string username = parameters["username"];
				string password = parameters["password"];
				// For cancel, "orderitem" is a single numeric order id, so "42" becomes 42, not
				// JSON.
				long orderId = Convert.ToInt64(parameters["orderitem"]);

				cancelOrders = new ExternalApi.Director.RetailAPICommands.SecureCommands.CancelOrdersCommand(secureService, username, password).AddOrderIdToList(orderId);
			}
			catch (Exception ex)
			{
				log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", ex);
				return false;
			}

			return true;
		}

		#endregion Configure

		#region Run

		public override void Run(CancellationToken token)
		{
			bool cancelled = false;
			// Register runs the callback at once if the token is already cancelled, so cancelled
			// is set before the check. Nothing reads the flag after the check, so a later
			// cancellation does not interrupt Execute.
			using var registration = token.Register(() => { cancelled = true; });
			log.InfoFormat("{0}: Starting {1}", Id, this.GetType().Name);

			if (token.IsCancellationRequested || cancelled)
			{
				log.InfoFormat("{0}: Cancelled {1}", Id, this.GetType().Name);
				cancelOrders.Dispose();
				return;
			}

			// Disposing c disposes cancelOrders itself, so a second Run would use a disposed
			// command.
			using (CancelOrdersCommand c = cancelOrders)
			{
				try
				{
					cancelOrders.Execute();
				}
				catch (Exception ex)
				{
					log.Error(Globals.ServerName + ": Exception doing Cancel Orders Via API", ex);
				}
			}

			log.InfoFormat("{0}: Stopped {1}", Id, this.GetType().Name);
		}

		#endregion Run
	}

	public class ChangeOrdersViaAPI : RetailAPI
	{
		#region Configure

		private ExternalApi.Director.RetailAPICommands.SecureCommands.UpdateOrdersNoReceiptCommand changeOrders;
		static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		protected override bool configure(Dictionary<string, string> parameters)
		{
			try
			{
				secureService.Url = parameters["apiurl"];
				string username = parameters["username"];
				string password = parameters["password"];

				// For change, "orderitem" holds one order as JSON, which becomes one update
				// request.
				changeOrders = new ExternalApi.Director.RetailAPICommands.SecureCommands.UpdateOrdersNoReceiptCommand(secureService, username, password).AddOrderToOrderList(ChangeOrdersAPIItem.FromJson(parameters["orderitem"]).ToSimpleAPIUpdateOrderRequest());
			}
			catch (Exception ex)
			{
				log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", ex);
				return false;
			}

			return true;
		}

		#endregion Configure

		#region Run

		public override void Run(CancellationToken token)
		{
			bool cancelled = false;
			using var registration = token.Register(() => { cancelled = true; });
			log.InfoFormat("{0}: Starting {1}", Id, this.GetType().Name);

			if (token.IsCancellationRequested || cancelled)
			{
				log.InfoFormat("{0}: Cancelled {1}", Id, this.GetType().Name);
				changeOrders.Dispose();
				return;
			}

			using (UpdateOrdersNoReceiptCommand c = changeOrders)
			{
				try
				{
					changeOrders.Execute();
				}
				catch (Exception ex)
				{
					log.Error(Globals.ServerName + ": Exception doing Change Orders Via API", ex);
				}
			}

			log.InfoFormat("{0}: Stopped {1}", Id, this.GetType().Name);
		}
		#endregion Run
	}

	internal class PlaceOrdersAPIOrderItem
	{
		#region Helpers

		/// <summary>
		/// Expects a JSON array of NewAPIOrder objects and converts each in turn. "[]" gives an
		/// empty array. A bad enum name or id throws, and configure catches it.
		/// </summary>
		internal static ExternalApi.Director.SecureService.SimpleOrderRequest[] ProcessJsonOrders(string json)
		{
			return Util.DeserialiseObject<NewAPIOrder[]>(json).Select(a => a.ToSimpleOrderRequest()).ToArray();
		}

		#endregion Helpers
	}

	public class PlaceOrdersViaAPI : RetailAPI
	{
		#region Configure

		private PlaceOrdersNoReceiptCommand placeOrders;
		static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		protected override bool configure(Dictionary<string, string> parameters)
		{
			try
			{
				secureService.Url = parameters["apiurl"];
				string username = parameters["username"];
				string password = parameters["password"];
				// For place, "orderitem" is a JSON array, so one run can place several orders.
				placeOrders = new PlaceOrdersNoReceiptCommand(secureService, username, password).AddOrdersToOrderList(PlaceOrdersAPIOrderItem.ProcessJsonOrders(parameters["orderitem"]));
			}
			catch (Exception ex)
			{
				log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", ex);
				return false;
			}

			return true;
		}

		#endregion Configure

		#region Run

		public override void Run(CancellationToken token)
		{
			bool cancelled = false;
			using var registration = token.Register(() => { cancelled = true; });
			log.InfoFormat("{0}: Starting {1}", Id, this.GetType().Name);
			
			if (token.IsCancellationRequested || cancelled)
			{
				log.InfoFormat("{0}: Cancelled {1}", Id, this.GetType().Name);
				placeOrders.Dispose();
				return;
			}

			using (PlaceOrdersNoReceiptCommand c = placeOrders)
			{
				try
				{
					placeOrders.Execute();
				}
				catch (Exception ex)
				{
					log.Error(Globals.ServerName + ": Exception doing Place Orders Via API", ex);
				}
			}

			log.InfoFormat("{0}: Stopped {1}", Id, this.GetType().Name);
		}

		#endregion Run
	}
}
