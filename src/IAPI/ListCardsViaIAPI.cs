/*
 * Times a single ListCards call and records the time as a metric. Configure builds the command
 * from iapiurl and sessionToken and returns false if reading the parameters throws. Run checks
 * once for cancellation, runs the command inside a using block that disposes it, and records the
 * elapsed time only when Execute did not throw. Each Run needs a fresh Configure, because Run
 * always disposes the command.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using log4net;
using Common;
using ServiceUtilities;
using IAPI.Director;

namespace Scenarios.IAPI
{
	public class ListCardsViaIAPI : IRunnable
	{
		#region Data Members
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ListCardsCommandV2 listCards;
		#endregion

		#region IRunnable Properties
		public string Id { get; set; }
		#endregion

		#region IRunnable Interface Implementation
		public bool Configure(Common.NameValue[] parameters)
		{
			try
			{
				var sb = new System.Text.StringBuilder();

				const string iapiUrlKey = "iapiurl";
				const string userNameKey = "userName";
				const string passwordKey = "password";
				const string sessionTokenKey = "sessionToken";

				var iapiUrl = parameters.GetValue(iapiUrlKey);
				var userName = parameters.GetValue(userNameKey);
				var password = parameters.GetValue(passwordKey);
				var sessionToken = parameters.GetValue(sessionTokenKey);
				this.listCards = new ListCardsCommandV2(iapiUrl).SetSessionToken(sessionToken);
			}
			catch (Exception e)
			{
				log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", e);
				return false;
			}
			return true;
		}

		public void Run(CancellationToken token)
		{
			var cancelled = false;
			// The registration only sets a local flag, and it is checked once before the call. A
			// cancel that arrives during Execute does not stop it.
			using var registration = token.Register(() => cancelled = true); // To stop the test you call cancel on the token source that created this token.

			log.InfoFormat("{0}: Starting {1}", this.Id, this.GetType().Name);
			if (token.IsCancellationRequested || cancelled)
			{
				log.InfoFormat("{0}: Cancelled {1}", this.Id, this.GetType().Name);
				// On this early return the using block below is skipped, so the command is
				// disposed here.
				this.listCards.Dispose();
				return;
			}

			var stopWatch = new Stopwatch();
			var isSuccess = true;
			using (var command = this.listCards)
			{
				try
				{
					stopWatch.Start();
					// The stopwatch measures only Execute. An exception is logged and stops the
					// metric from being recorded.
					command.Execute();
				}
				catch (Exception ex)
				{
					isSuccess = false;
					log.Error(Globals.ServerName + ": Exception doing List Cards Via IAPI", ex);
				}
				finally
				{
					stopWatch.Stop();
				}
			}
			if (isSuccess)
			{
				DbUtil.RecordApiMetric("ListCards", stopWatch.ElapsedMilliseconds);
			}

			log.InfoFormat("{0}: Stopped {1}", this.Id, this.GetType().Name);
		}
		#endregion
	}
}
