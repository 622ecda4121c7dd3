/*
 * Times a single ListRaces call and records the time as a metric. Subclasses decide which card ids
 * go into the request. Configure builds the command from the url parameter. Run builds the
 * request, times only Execute, and records the metric on success. One subclass sends no card ids.
 * The other fetches them through ListCards and keeps them in a static cache for 15 minutes.
 */
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListCards.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListRaces.V2;
using Common;
using IAPI.Director;
using log4net;
using ServiceUtilities;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Scenarios.IAPI
{
	public abstract class ListRacesViaIAPI : IRunnable
	{
		#region Data Members
		protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string url;

		private ListRacesCommandV2 listRaces;
		#endregion

		#region IRunnable Properties
		public string Id { get; set; }
		#endregion

		#region IRunnable Interface Implementation
		public bool Configure(Common.NameValue[] parameters)
		{
			try
			{
				//Test Parameters
				const string urlKey = "url";
				// This key is url, not the iapiurl key that the other scenarios read.
				this.url = parameters.GetValue(urlKey);

				this.listRaces = new ListRacesCommandV2(url);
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
			using var registration = token.Register(() => cancelled = true); // To stop the test you call cancel on the token source that created this token.

			log.InfoFormat("{0}: Starting {1}", Globals.ServerName, this.GetType().Name);
			if (token.IsCancellationRequested || cancelled)
			{
				log.InfoFormat("{0}: Cancelled {1}", Globals.ServerName, this.GetType().Name);
				// On this early return the using block below is skipped, so the command is
				// disposed here.
				this.listRaces.Dispose();
				return;
			}

			var stopWatch = new Stopwatch();
			var isSuccess = true;
			using (var command = this.listRaces)
			{
				try
				{
					// The request uses integration partner 1 and the server IP. Any exception
					// raised while it is being built is caught below, just as a failure of Execute
					// is.
					command.SetRequestObject(new ListRacesRequest
					{
						integrationPartnerId = 1,
						punterIPAddress = Globals.ServerIp,
						cardIds = this.getCardsIds(this.url)
					});
					// The timer starts after getCardsIds, so a ListCards call made to fetch card ids
					// is not counted in the ListRaces time.
					stopWatch.Start();
					command.Execute();
				}
				catch (Exception ex)
				{
					isSuccess = false;
					log.Error(Globals.ServerName + ": Exception doing List Races Via IAPI", ex);
				}
				finally
				{
					stopWatch.Stop();
				}
			}
			if (isSuccess)
			{
				DbUtil.RecordApiMetric("ListRaces", stopWatch.ElapsedMilliseconds);
			}

			// The elapsed time is logged even after a failure, in which case it is not recorded as
			// a metric.
			log.InfoFormat("{0}: Stopped {1} TimeTaken {2}", Globals.ServerName, this.GetType().Name, stopWatch.ElapsedMilliseconds);
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Implementations may return null, and Run passes that unchanged as cardIds.
		/// </summary>
		protected abstract long[] getCardsIds(string url);
		#endregion
	}

	public sealed class ListRacesNoCardIdsViaIAPI : ListRacesViaIAPI
	{
		#region Protected Methods
		protected override long[] getCardsIds(string url)
		{
			return null;
		}
		#endregion
	}

	public sealed class ListRacesWithCardIdsViaIAPI : ListRacesViaIAPI
	{
		#region Data Members
		/// <summary>
		/// Setting CardIds stamps CreateTime with the current UTC time. UseCardIds is true only for
		/// non-null ids younger than 15 minutes. For example, ids set at 10:00 are reused at 10:14
		/// and fetched again at 10:15.
		/// </summary>
		private class Cards
		{
			#region Properties
			public long[] CardIds
			{
				get { return this.cardIds; }
				set
				{
					this.cardIds = value;
					this.CreateTime = DateTime.UtcNow;
				}
			}
			private long[] cardIds;

			public DateTime? CreateTime { get; private set; }

			public Boolean UseCardIds
			{
				get
				{
					return this.CardIds != null
					       && (this.CreateTime != null && (DateTime.UtcNow.Subtract(CreateTime.Value) < TimeSpan.FromMinutes(15)));
				}
			}
			#endregion
		}
		#endregion

		#region Data Members
		/// <summary>
		/// Being static, the cache is shared by every instance of this class in the process.
		/// </summary>
		private static readonly Cards cards = new Cards();
		#endregion

		#region Protected Methods
		protected override long[] getCardsIds(string url)
		{
			if (cards.UseCardIds)
			{
				return cards.CardIds;
			}

			try
			{
				// The ListCards call uses the same url as ListRaces and is not timed by Run.
				using (var command = new ListCardsCommandV2(url))
				{
					command.SetRequestObject(new ListCardsRequest
					{
						integrationPartnerId = 1,
						punterIPAddress = Globals.ServerIp
					});
					command.Execute();

					// A null card list is stored as null, so UseCardIds stays false and the next
					// call fetches again.
					cards.CardIds = command.Response.cards == null
						? null
						: command.Response.cards.Select(c => c.cardId).ToArray();

					return cards.CardIds;
				}
			}
			catch (Exception ex)
			{
				log.Error(Globals.ServerName + ": Exception listing cards for listRaces", ex);
				// On failure the cache is left unchanged and the request goes out with null card
				// ids.
				return null;
			}
		}
		#endregion
	}
}
