/*
 * Runs a GetProbables call against pools picked at random from today's racing, and records the
 * call time as an API metric when it succeeds. The abstract base reads the endpoint from "url",
 * builds the command and, in Run, asks the subclass for pool ids before timing only the Execute
 * call. GetProbablesWithPoolIdsViaIAPI supplies the ids by finding today's latest card, drawing a
 * race from it and drawing pools from that race. It caches card, races and pools in static state
 * shared by every instance. Both classes listen for Globals.ReInitialise, which replaces the
 * random sources and empties the caches.
 */
using Common;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetOrderDetails.V2;
using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetProbables.V2;
using log4net;
using ServiceUtilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using NameValueExtensions = ServiceUtilities.NameValueExtensions;
using Globals = ServiceUtilities.Globals;
using IAPI.Director;
using DbUtil = ServiceUtilities.DbUtil;

namespace Scenarios.IAPI
{
    public abstract class GetProbablesViaIAPI : IRunnable
    {
        protected static Random randomRace;
        protected static Random randomNumberOfPools;
        protected static Random randomPool;
        protected static readonly ILog log;
        string url;
        GetProbablesCommandV2 getProbables;

        static GetProbablesViaIAPI()
        {
            randomRace = Globals.GetServerHashCode();
            randomNumberOfPools = Globals.GetServerHashCode();
            randomPool = Globals.GetServerHashCode();
            log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // Registered once, when the type is first used. This handler recreates the three
            // random sources and leaves the subclass caches to that class's own handler.
            Globals.ReInitialise += Globals_ReInitialise;
        }

        static void Globals_ReInitialise(object sender, EventArgs e)
        {
            log.InfoFormat("Reinitalise GetProbablesViaIAPI");
            randomRace = Globals.GetServerHashCode();
            randomNumberOfPools = Globals.GetServerHashCode();
            randomPool = Globals.GetServerHashCode();
        }

        public string Id { get; set; }

        public bool Configure(NameValue[] parameters)
        {
            try
            {
                // Reads the endpoint from the "url" key, not "iapiurl" as the other IAPI runnables
                // do, and keeps it for the list calls made in Run.
                url = parameters.GetValue("url");
                getProbables = new GetProbablesCommandV2(url);
            }
            catch (Exception ex)
            {
                log.Error(Globals.ServerName + ": Parameter Format Error - Check Inputs", ex);
                return false;
            }

            return true;
        }

        public void Run(CancellationToken token)
        {
            bool cancelled = false;
            using var registration = token.Register(() => cancelled = true);

            log.InfoFormat("{0}: Starting {1}", Globals.ServerName, GetType().Name);

            if (token.IsCancellationRequested || cancelled)
            {
                log.InfoFormat("{0}: Cancelled {1}",
                                Globals.ServerName,
                                GetType().Name);
                getProbables.Dispose();
                return;
            }

            // Timing covers the probables call alone, so the list calls made on a cache miss are
            // not in the recorded time.
            Stopwatch sw = new Stopwatch();
            // Set to false on any exception, including one thrown while choosing pool ids. In that
            // case no metric is written, and the logged time is whatever the stopwatch held, which
            // is 0 if it never started.
            bool success = true;
            using (getProbables)
            {
                try
                {
                    // The request is filled at run time because listPoolsIds may make network
                    // calls and draws a fresh random set of pools for every run.
                    getProbables
                    .SetRequestObject(new GetProbablesRequest()
                    {
                        integrationPartnerId = 1,
                        punterIPAddress = Globals.ServerIp,
                        poolIds = listPoolsIds(url)
                    });
                    sw.Start();
                    getProbables.Execute();


                }
                catch (Exception ex)
                {
                    success = false;
                    log.Error(Globals.ServerName + ": Exception doing GetProbables Via IAPI", ex);
                }
                finally
                {
                    sw.Stop();
                }
            }
            if (success)
            {
                DbUtil.RecordApiMetric("GetProbables", sw.ElapsedMilliseconds);
            }

            log.InfoFormat("{0}: Stopped {1} TimeTaken {2}",
                            Globals.ServerName,
                            GetType().Name,
                            sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Subclasses return the pool ids to request; any exception they throw is caught by Run and
        /// counted as a failed run.
        /// </summary>
        protected abstract long[] listPoolsIds(string url);
    }

    public sealed class GetProbablesWithPoolIdsViaIAPI : GetProbablesViaIAPI
    {
        /// <summary>
        /// Card, race list and pool ids are cached across all instances until ReInitialise clears
        /// them; syncLock guards all three and the draws from the shared random sources.
        /// </summary>
        private static readonly object syncLock;
        /// <summary>
        /// Null means no card is cached yet; getLastCard sets it and ReInitialise clears it.
        /// </summary>
        private static long? lastCardId;
        private static List<CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListRaces.V2.Race> listOfRaces;
        /// <summary>
        /// Maps each race id drawn so far to every pool id listed for it, so the pools of a race
        /// are fetched at most once between reinitialisations.
        /// </summary>
        private readonly static Dictionary<long, long[]> poolIdsForRaceIds;

        static GetProbablesWithPoolIdsViaIAPI()
        {
            syncLock = new object();
            lastCardId = null;
            listOfRaces = null;
            poolIdsForRaceIds = new Dictionary<long,long[]>();
            Globals.ReInitialise += Globals_ReInitialise;
        }

        /// <summary>
        /// Takes syncLock, so a reset cannot interleave with a draw or a cache fill in progress.
        /// </summary>
        static void Globals_ReInitialise(object sender, EventArgs e)
        {
            lock (syncLock)
            {
                GetProbablesViaIAPI.log.InfoFormat("Reinitalise GetProbablesWithPoolIdsViaIAPI");
                lastCardId = null;
                listOfRaces = null;
                poolIdsForRaceIds.Clear();
            }
        }

        private long getLastCard(string url)
        {
            lock (syncLock) if (lastCardId.HasValue) return lastCardId.Value;

            // The lookup runs outside the lock, so concurrent runs that all miss may each call
            // ListCards; each stores its pick, and the last write stays.
            using (ListCardsCommandV2 listCards = new ListCardsCommandV2(url))
            {
                listCards
                    .SetRequestObject(new CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListCards.V2.ListCardsRequest()
                    {
                        integrationPartnerId = 1,
                        punterIPAddress = Globals.ServerIp
                    })
                    .Execute();

                // Rejects a missing or empty card list, and also one whose first card has raceId
                // 0.
                if (listCards.Response == null || listCards.Response.cards == null || listCards.Response.cards.Length == 0 || listCards.Response.cards.First().raceId == 0)
                    throw new Exception("Error in list cards response");

                // Keeps only cards whose cardDate equals DateTime.Today exactly (local midnight,
                // so a date with a time part does not match) and whose raceStatus is 1.
                var cards = listCards.Response.cards.Where(card => (card.cardDate == DateTime.Today && card.raceStatus == 1))
                                                            .Select(card => card)
                                                            .ToArray();

                if (cards.Count() == 0)
                    throw new Exception("No cards available today");


                // Of those, the card with the latest postTime is cached and returned; for example,
                // post times 13:00 and 15:30 select the 15:30 card.
                lock(syncLock) return (lastCardId = cards.OrderByDescending(a => a.postTime).First().cardId).Value;
            }
        }
                
        private long getRandomRace(string url, long cardId)
        {
            // The race list is fetched once per card and kept; a change of card is only seen after
            // ReInitialise.
            // The list is read and the race drawn under the lock, so a ReInitialise cannot null the
            // list first and no two runs draw from the shared random source at once.
            List<CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListRaces.V2.Race> races;
            int randomRaceIndex;
            lock (syncLock)
            {
                // getCurrentRaces runs under the lock, so other runs wait for the race list rather
                // than fetching it too. If it throws, the field stays null and the next run tries
                // again.
                if (listOfRaces == null) { listOfRaces = getCurrentRaces(url, cardId); }

                // The index is drawn from 0 to Count - 1, so 8 races give 0 to 7. The list is
                // never empty because getCurrentRaces throws on an empty response.
                races = listOfRaces;

                //Select a Random Race Id
                randomRaceIndex = randomRace.Next(0, races.Count());
            }

            log.Info(Globals.ServerName + ": Listing pools using RaceId = " + races[randomRaceIndex].raceId);

            return races[randomRaceIndex].raceId;
        }

        /// <summary>
        /// Not cached itself; getRandomRace stores the result. Any response problem throws, which
        /// listPoolsIds logs and rethrows.
        /// </summary>
        private static List<CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListRaces.V2.Race> getCurrentRaces(string url, long cardId)
        {
            List<CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListRaces.V2.Race> currentRaces;

            using (ListRacesCommandV2 listRaces = new ListRacesCommandV2(url))
            {
                listRaces
                .SetRequestObject(new CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListRaces.V2.ListRacesRequest()
                {
                    integrationPartnerId = 1,
                    punterIPAddress = Globals.ServerIp,
                    cardIds = new long[] { cardId }
                })
                .Execute();

                // A null or empty race list is treated as an error rather than an empty result,
                // which keeps the random index draw in range.
                if (listRaces.Response == null || listRaces.Response.races == null || listRaces.Response.races.Length == 0)
                    throw new Exception("Error in list races response");

                currentRaces = listRaces.Response.races.ToList();
            }
            return currentRaces;
        }

        protected override long[] listPoolsIds(string url)
        {
            try
            {
                var raceId = getRandomRace(url, getLastCard(url));

                lock (syncLock)
                {
                    if (!poolIdsForRaceIds.ContainsKey(raceId))
                    {
                        // The pool list is fetched while holding syncLock, so every other run that
                        // needs the lock waits on this call.
                        using (ListPoolsCommandV2 listPools = new ListPoolsCommandV2(url))
                        {
                            listPools
                            .SetRequestObject(new CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.ListPools.V2.ListPoolsRequest()
                            {
                                integrationPartnerId = 1,
                                punterIPAddress = Globals.ServerIp,
                                raceIds = new long[] { raceId }
                            })
                            .Execute();

                            if (listPools.Response == null || listPools.Response.pools == null || listPools.Response.pools.Length == 0)
                                throw new Exception("Error in list pools response");

                            poolIdsForRaceIds.Add(raceId, listPools.Response.pools.Select(a => a.poolId).ToArray());
                        }
                    }
                    // Read and drawn from under the same lock, so a ReInitialise cannot clear the
                    // entry first.
                    return getRandomListOfPools(poolIdsForRaceIds[raceId]);
                }
            }
            catch (Exception ex)
            {
                log.Error(Globals.ServerName + ": Exception in listPoolsIds", ex);
                // Rethrown after logging so Run marks the run as failed and skips the metric.
                throw;
            }
        }

        /// <summary>
        /// Called only under syncLock, so the two shared random sources are not used by two runs at
        /// once. Picks are made with replacement, so an id can repeat.
        /// </summary>
        private static long[] getRandomListOfPools(long[] poolIds)
        {
            List<long> listOfPools = new List<long>();

            // The bound is drawn again on every pass, and the loop ends at the first draw not
            // above i. The first draw is at least 1, so at least one pool is picked, and no draw
            // exceeds the pool count, so 3 pools give 1 to 3 ids.
            for (int i = 0; i < randomNumberOfPools.Next(1, poolIds.Count() + 1); i++)
            {
                listOfPools.Add(poolIds[randomPool.Next(0, poolIds.Count())]);
            }
            return listOfPools.ToArray();
        }
    }
}
