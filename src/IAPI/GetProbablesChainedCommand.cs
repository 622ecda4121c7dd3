/*
 * Fetches probables for one WIN pool picked from the races that an earlier GetRaces step in the
 * same chain produced. Chain runs first and caches that step's race list. execute then picks the
 * pool and runs the wrapped V2 command, and Dispose releases that command once.
 */
namespace Scenarios.IAPI
{
    using ServiceUtilities;
    using global::IAPI.Director;

    using Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    internal class GetProbablesChainedCommand : ChainedCommand
    {
        private string username;
        readonly GetProbablesCommandV2 getProbables;
        private IEnumerable<Race> races;
        private bool isDisposed = false;

        public GetProbablesChainedCommand(NameValue[] parameters) : base("GetProbables")
        {
            username = parameters.GetValue("username");
            // The partner id goes through Convert.ToInt64, so a missing value becomes 0 and a
            // non-numeric value throws here at construction.
            getProbables = new GetProbablesCommandV2(parameters.GetValue("iapiurl")).SetIntegrationPartnerId(Convert.ToInt64(parameters.GetValue("integrationPartnerId")));

            if (parameters.ContainsKey("punterIpAddress") && !string.IsNullOrWhiteSpace(parameters.GetValue("punterIpAddress")))
            {
                getProbables.SetPunterIPAddress(parameters.GetValue("punterIpAddress"));
            }
        }

        public override void Chain(IEnumerable<IChainedCommand> commands)
        {
            // Position 4 of the command list must hold the GetRacesChainedCommand, or this cast
            // throws.
            IEnumerable<Race> getRaces = ((GetRacesChainedCommand)commands.ElementAt(4)).Races;
            races = getRaces == null ? Enumerable.Empty<Race>() : getRaces;
        }

        protected override void execute(CancellationToken cancellationToken)
        {
            // Only races with status 1 count. For example, with race A (status 2) and race B
            // (status 1, pools PLC then WIN), B's WIN pool is chosen.
            Pool firstPool = races.Where(r => r.RaceStatus == 1)
                .SelectMany(r => r.PoolList.Where(p => p.PoolTypeName == "WIN")).FirstOrDefault();

            // When no status-1 race has a WIN pool, the request is still sent, with pool id 0.
            getProbables.SetPoolIds(new[] { firstPool != null ? firstPool.PoolId : 0 }).Execute();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !isDisposed)
            {
                getProbables.Dispose();
                isDisposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
