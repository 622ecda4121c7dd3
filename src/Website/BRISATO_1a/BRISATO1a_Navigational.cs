using Scenarios.Website.WebsiteActions;

namespace Scenarios.Website.BRISATO_1a
{
    /// <summary>
    /// Anonymous navigation, then logon, then card clicks, using actions from the BRISATO_1a
    /// namespace or Common.
    /// </summary>
    public sealed class BRISATO1a_Navigational : WebsiteActionScenario
    {

        public BRISATO1a_Navigational()
            : base("BRISATO1a_Navigational", "BRISATO_1a",
                new[]
                {
                    WebsiteActionGlossary.Navigate,
                    WebsiteActionGlossary.Logon,
                    WebsiteActionGlossary.ClickCards
                }, false)
        {
        }
    }
}
