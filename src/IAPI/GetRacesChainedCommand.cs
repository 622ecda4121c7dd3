/*
 * Runs GetRaces for a set of race ids and turns the reply into the program's own Race, Card and
 * Pool objects, exposed through Races for later steps such as GetProbables and GetWillPays. Chain
 * chooses the ids, either from the run-time feed or from the ListRaces step at position 3, and
 * execute sends them and builds the list. In feed mode the race, card and pool ids in the result
 * are replaced by the feed's values, and every race gets status 1, so later steps that filter on
 * status 1 take them.
 */
namespace Scenarios.IAPI
{
    using ServiceUtilities;

    using global::IAPI.Director;
    using Common;
    using System.Linq;
    using System;
    using System.Threading;
    using System.Collections.Generic;

    internal class GetRacesChainedCommand : ChainedCommand
    {
        private string username;
        readonly GetRacesCommandV2 getRaces;
        private bool useFeed;
        private LogonIAPIRunTimeFeedInformation feed;
        private IEnumerable<long> raceIdsList;
        private bool isDisposed = false;

        /// <summary>
        /// Stays null until execute finishes building the list; the chained GetProbables and
        /// GetWillPays steps treat null as empty.
        /// </summary>
        public IEnumerable<Race> Races { get; private set; }

        public GetRacesChainedCommand(NameValue[] parameters, bool useFeed, LogonIAPIRunTimeFeedInformation feed) : base("GetRaces")
        {
            this.useFeed = useFeed;
            this.feed = feed;
            username = parameters.GetValue("username");
            getRaces = new GetRacesCommandV2(parameters.GetValue("iapiurl")).SetSessionToken(parameters.GetValue("sessionToken"));

            if (parameters.ContainsKey("punterIpAddress") && !string.IsNullOrWhiteSpace(parameters.GetValue("punterIpAddress")))
            {
                getRaces.SetPunterIPAddress(parameters.GetValue("punterIpAddress"));
            }
        }

        public override void Chain(IEnumerable<IChainedCommand> commands)
        {
            IEnumerable<long> races;

            if (useFeed)
            {
                races = feed.RaceIds;
            }
            else
            {
                // Position 3 of the generated command list must hold the ListRacesChainedCommand,
                // or this cast throws.
                races = ((ListRacesChainedCommand)commands.ElementAt(3)).RaceIds;
            }

            // An absent or empty id list becomes a one-element array holding 0, so the request
            // still carries one id.
            raceIdsList = races != null && races.Count() > 0 ? races : new long[1];
        }

        protected override void execute(CancellationToken cancellationToken)
        {
            getRaces.SetRaceIds(raceIdsList.ToArray()).Execute();

            var raceFinalList = new List<Race>();
            // An absent reply or an empty race list raises ArgumentException naming the punter,
            // and Races keeps whatever value it had before.
            if (getRaces.Response != null && getRaces.Response.races != null && getRaces.Response.races.Count() > 0)
            {
                // Races are sorted by post time, earliest first, so the FirstOrDefault calls in
                // later steps pick the earliest matching race.
                List<global::CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.GetRaces.V2.Race> raceList = getRaces.Response.races.OrderBy(race => race.postTime).ToList();
                raceList.ForEach(race =>
                {
                    // Races without pools are skipped entirely and never reach Races.
                    if (race.pools != null)
                    {
                        // Each pool yields one Card and one Pool. In feed mode every race gets the
                        // first feed race id; for example, feed ids {7, 9} give RaceId 7 to all
                        // races.
                        var raceTemp = new Race
                        {
                            RaceId = useFeed ? feed.RaceIds.FirstOrDefault() : race.raceId,
                            PostTime = race.postTime,
                            RaceStatus = useFeed ? 1 : race.raceStatus,
                            CardList = race.pools != null ? new List<Card>(race.pools.Select(c => new Card { CardId = useFeed ? feed.CardId : c.cardId })) : new List<Card>(),
                            PoolList = race.pools != null ? new List<Pool>(race.pools.Select(p => new Pool { PoolId = useFeed ? feed.PoolId : p.poolId, PoolTypeName = p.poolTypeName })) : new List<Pool>()
                        };

                        raceFinalList.Add(raceTemp);
                    }
                });
            }
            else
            {
                throw new ArgumentException(string.Format("Punter {0}: No races were retrieved from GetRaces", username));
            }

            Races = raceFinalList;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !isDisposed)
            {
                getRaces.Dispose();
                isDisposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
