/*
 * Runs one ListOrdersChangedSince call for a session. Configure builds the command and its
 * request, setting sequenceNumber from the orderitem parameter. Run checks for cancellation, runs
 * the call once inside a using block, and logs any exception. No timing or metric is recorded.
 */
using System;
using System.Reflection;
using System.Threading;
using log4net;
using Common;
using ServiceUtilities;
using IAPI.Director;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListOrdersChangedSince.V2;

namespace Scenarios.IAPI
{
	public class ListOrdersChangedSinceViaIAPI : IRunnable
	{
		#region Data Members
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ListOrdersChangedSinceCommand listOrdersChangedSince;
		#endregion

		#region IRunnable Properties
		public string Id { get; set; }
		#endregion

		#region IRunnable Interface Implementation
		public bool Configure(Common.NameValue[] parameters)
		{
			try
			{
				//Parameters
				const string iapiUrl = "iapiurl";
				const string sessionTokenKey = "sessionToken";
				const string orderItem = "orderitem";

				var url = parameters.GetValue(iapiUrl);
				this.listOrdersChangedSince = new ListOrdersChangedSinceCommand(url);
				// Convert.ToInt64 throws on a non-numeric orderitem. That exception is caught
				// below and makes Configure return false.
				this.listOrdersChangedSince.SetRequestObject(new ListOrdersChangedSinceRequest
				{
					sessionToken = parameters.GetValue(sessionTokenKey),
					sequenceNumber = Convert.ToInt64(parameters.GetValue(orderItem))
				});
			}
			catch (Exception e)
			{
				log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", e);
				// The null-conditional call covers a failure before the command was created. A
				// command that was created before the conversion failed is disposed here.
				this.listOrdersChangedSince?.Dispose();
				return false;
			}
			return true;
		}

		public void Run(CancellationToken token)
		{
			log.InfoFormat("{0}: Starting {1}", this.Id, this.GetType().Name);
			if (token.IsCancellationRequested)
			{
				log.InfoFormat("{0}: Cancelled {1}", this.Id, this.GetType().Name);
				this.listOrdersChangedSince.Dispose();
				return;
			}

			// The command is disposed after this single call, so each Run needs a fresh Configure.
			using (var command = this.listOrdersChangedSince)
			{
				try
				{
					command.Execute();
				}
				catch (Exception ex)
				{
					log.Error(Globals.ServerName + ": Exception doing locs Via IAPI", ex);
				}
			}

			log.InfoFormat("{0}: Stopped {1}", this.Id, this.GetType().Name);
		}
		#endregion
	}
}
