/*
 * Declares a logged-in scenario of eight steps: navigate, log on, open a card and its races,
 * return to the cards, read the balance, return to the cards again and log out. Each action comes
 * from the BRISATO_1bm container, or else from Common.
 */
using Scenarios.Website.WebsiteActions;

namespace Scenarios.Website.BRISATO_1bm
{
    public sealed class BRISATO1bm_Navigational : WebsiteActionScenario
    {

        public BRISATO1bm_Navigational()
            : base("BRISATO1bm_Navigational", "BRISATO_1bm",
                new[]
                {
                    WebsiteActionGlossary.Navigate,
                    WebsiteActionGlossary.Logon,
                    WebsiteActionGlossary.ClickCard,
                    WebsiteActionGlossary.ClickRaces,
                    WebsiteActionGlossary.ReturnToCards,
                    WebsiteActionGlossary.GetBalance,
                    WebsiteActionGlossary.ReturnToCards,
                    WebsiteActionGlossary.Logout
                }, false)
        {
        }
    }
}
