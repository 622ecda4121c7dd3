/*
 * Declares a scenario that runs Navigate, Logon, GetBalance, ClickCard and ClickRaces in that
 * order in one browser per pass, resolving each action in the "BRISATO_1bw" container and falling
 * back to Common, on the default PhantomJS driver.
 */
using Common;
using log4net;
using OpenQA.Selenium.Firefox;
using ServiceUtilities;
using Scenarios.Website.WebsiteActions;

namespace Scenarios.Website.BRISATO_1b
{
    public sealed class BRISATO1b_Navigational : WebsiteActionScenario
    {

        public BRISATO1b_Navigational()
            : base("BRISATO1b_Navigational", "BRISATO_1bw",
                new[]
                {
                    WebsiteActionGlossary.Navigate,
                    WebsiteActionGlossary.Logon,
                    WebsiteActionGlossary.GetBalance,
                    WebsiteActionGlossary.ClickCard,
                    WebsiteActionGlossary.ClickRaces
                }, false)
        {
        }
    }
}
