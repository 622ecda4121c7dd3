/*
 * Fetches will-pays for the first card of the first status-1 race produced by the GetRaces step
 * earlier in the chain. Chain caches that race list, execute picks the card and runs the wrapped
 * V2 command, and Dispose releases it once.
 */
namespace Scenarios.IAPI
{
    using ServiceUtilities;
    using global::IAPI.Director;

    using Common;

    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    internal class GetWillPaysChainedCommand : ChainedCommand
    {
        private string username;
        readonly GetWillPaysCommandV2 getWillPays;
        private IEnumerable<Race> races;
        private bool isDisposed = false;

        public GetWillPaysChainedCommand(NameValue[] parameters) : base("GetWillPays")
        {
            username = parameters.GetValue("username");
            getWillPays = new GetWillPaysCommandV2(parameters.GetValue("iapiurl")).SetSessionToken(parameters.GetValue("sessionToken"));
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
            // There is no pool-type filter here, so the first card of the earliest status-1 race
            // is chosen; with none, the request carries card id 0.
            Card firstCard = races.Where(r => r.RaceStatus == 1)
                .SelectMany(r => r.CardList).FirstOrDefault();

            getWillPays.SetCardIds(new[] { firstCard != null ? firstCard.CardId : 0 }).Execute();
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls release the wrapped command only once, while
            // the base Dispose still runs each time.
            if (disposing && !isDisposed)
            {
                getWillPays.Dispose();
                isDisposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
