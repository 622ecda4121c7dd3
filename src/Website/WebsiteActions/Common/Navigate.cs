/*
 * Loads the page at the url parameter in the driver given to Configure, waiting up to that
 * driver's page-load timeout. As a Common action, it serves any container that lacks its own
 * Navigate.
 */
using System.Threading;
using ServiceUtilities;
using Common;

namespace Scenarios.Website.WebsiteActions.Common
{
    class NavigateParameters : WebsiteActionParameters
    {
        #region Properties

        public string Url { get; private set; }

        #endregion
        #region Overrides

        protected override void extractMyParameters(NameValue[] parameters)
        {
            Url = parameters.GetValue("url");
        }

        #endregion
    }

    class Navigate : WebsiteAction<NavigateParameters>
    {
        public Navigate() : base("Navigate") { }

        protected override void doAction(CancellationToken token)
        {
            webdriver.Navigate().GoToUrl(myParameters.Url);
        }
    }
}
