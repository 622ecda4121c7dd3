/*
 * Places a pool bet as an optional step of a command chain, switched by the placePoolBet
 * parameter. When the step is enabled, the constructor deserialises the request item and builds
 * the V2 command from its pool bets, total stake and channel information; execute sends it and
 * keeps the reply in Response. When it is disabled, no command is built and Perform returns false
 * to the base class.
 */
namespace Scenarios.IAPI
{
    using ServiceUtilities;
    using global::IAPI.Director;

    using Common;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using CALLETIX.CALLETIXIntegration.IAPI.ServiceLayer.APIs.PlacePoolBets.V2;

    internal class PlacePoolBetChainedCommand : ChainedCommand
    {
        readonly PlacePoolBetCommandV2 placePoolBet;
        readonly string sessionToken;
        readonly bool perform;
        private bool isDisposed = false;

        public PlacePoolBetsResponse Response { get; private set; }

        public PlacePoolBetChainedCommand(NameValue[] parameters) : base("PlacePoolBet")
        {
            // Convert.ToBoolean treats a missing value as false and throws FormatException for any
            // text other than true or false, in any letter case.
            perform = Convert.ToBoolean(parameters.GetValue("placePoolBet"));

            if (perform)
            {
                sessionToken = parameters.GetValue("sessionToken");

                var requestItem = Util.DeserialiseObject<PlacePoolBetsRequest>(parameters.GetValue("requestItem"));

                placePoolBet = new PlacePoolBetCommandV2(parameters.GetValue("iapiurl"))
                    .SetSessionToken(parameters.GetValue("sessionToken"))
                    .SetPoolBets(requestItem.poolBets)
                    .SetTotalStakePoolCurrency(requestItem.totalStakePoolCurrency)
                    .SetChannelInformation(requestItem.channelInformation);
            }
        }

        protected override bool Perform
        {
            get { return perform; }
        }

        public override void Chain(IEnumerable<IChainedCommand> commands)
        {
            //Nothing to pass for this command
        }

        /// <summary>
        /// placePoolBet exists only when perform is true, so this body depends on being reached
        /// only in that case.
        /// </summary>
        protected override void execute(CancellationToken cancellationToken)
        {
            placePoolBet.Execute();
            Response = placePoolBet.Response;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !isDisposed)
            {
                // The null check covers the disabled case, where the constructor never built the
                // command.
                if (placePoolBet != null)
                {
                    placePoolBet.Dispose();
                }

                isDisposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
