/*
 * Builds the fixed sequence of chained IAPI calls for a punter logon scenario, reading optional
 * run-time feed settings from the parameters. The order in the array matters: GetRaces reads the
 * ListRaces step at index 3, and GetProbables and GetWillPays read the GetRaces step at index 4.
 */
namespace Scenarios.IAPI
{
    using ServiceUtilities;

    using Common;
    using System.Collections.Generic;

    public class LogonViaIAPI : ExecuteChainedCommands
    {
        protected override IEnumerable<IChainedCommand> GenerateCommands(NameValue[] parameters)
        {
            // feed stays null unless a non-blank runTimeFeedInformation value is supplied.
            LogonIAPIRunTimeFeedInformation feed = null;
            if (parameters.ContainsKey("runTimeFeedInformation") && !string.IsNullOrWhiteSpace(parameters.GetValue("runTimeFeedInformation")))
            {
                feed = Util.DeserialiseObject<LogonIAPIRunTimeFeedInformation>(parameters.GetValue("runTimeFeedInformation"));
            }

            // useFeed stays false unless a non-blank useRunTimeFeedInformation value deserialises
            // to true.
            bool useFeed = false;
            if (parameters.ContainsKey("useRunTimeFeedInformation") && !string.IsNullOrWhiteSpace(parameters.GetValue("useRunTimeFeedInformation")))
            {
                useFeed = Util.DeserialiseObject<bool>(parameters.GetValue("useRunTimeFeedInformation"));
            }

            // Inserting or removing a command before position 5 shifts the indices that later
            // steps cast, and those casts then fail.
            return new IChainedCommand[]
            {
                new GetPunterDetailsChainedCommand(parameters)
                ,new GetPunterTaggedValueChainedCommand(parameters, "BRISATO.Preferences")
                ,new ListCardsChainedCommand(parameters)
                ,new ListRacesChainedCommand(parameters)
                ,new GetRacesChainedCommand(parameters, useFeed, feed)
                ,new GetPunterTaggedValueChainedCommand(parameters, "BRISATO.HomeTracks")
                ,new GetPunterTaggedValueChainedCommand(parameters, "BRISATO.MyTracks")
                ,new GetPunterTaggedValueChainedCommand(parameters, "BRISATO.Preferences")
                ,new ListGenericTaggedValuesChainedCommand(parameters, "HealthCheckTest")
                ,new ListGenericTaggedValuesChainedCommand(parameters, "DailyMessage.%.Today")
                ,new GetProbablesChainedCommand(parameters)
                ,new GetWillPaysChainedCommand(parameters)
                ,new GetBalanceChainedCommand(parameters)
            };
        }

        protected override bool StopOnError
        {
            get { return false; }
        }
    }
}
