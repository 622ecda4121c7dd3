/*
 * Declares an anonymous scenario with no Logon step: Navigate, ClickCard and ClickRaces run in
 * order, each resolved first from the BRISATO_1ba container and otherwise from Common, on the
 * default PhantomJS driver.
 */
using Scenarios.Website.WebsiteActions;
using Common;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using log4net;
using ServiceUtilities;

namespace Scenarios.Website.BRISATO_1b
{
    public sealed class BRISATO1ba_Navigational : WebsiteActionScenario
    {

        public BRISATO1ba_Navigational()
            : base("BRISATO1ba_Navigational", "BRISATO_1ba",
                new[]
                {
                    WebsiteActionGlossary.Navigate,
                    WebsiteActionGlossary.ClickCard,
                    WebsiteActionGlossary.ClickRaces
                }, false)
        {
        }
    }
}
