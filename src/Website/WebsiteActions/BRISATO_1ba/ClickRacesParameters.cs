using Common;
using ServiceUtilities;
using System;

namespace Scenarios.Website.WebsiteActions.BRISATO_1ba
{
    class ClickRacesParameters : WebsiteActionParameters
    {
        #region Properties

        public double ActivityRate { get; private set; }
        public double Interval { get; private set; }

        #endregion

        #region Overrides

        /// <summary>
        /// Both values must be present and numeric or Configure fails.
        /// </summary>
        protected override void extractMyParameters(NameValue[] parameters)
        {
            ActivityRate = Convert.ToDouble(parameters.GetValue("activityRate"));
            Interval = Convert.ToDouble(parameters.GetValue("interval"));
        }

        #endregion
    }
}
