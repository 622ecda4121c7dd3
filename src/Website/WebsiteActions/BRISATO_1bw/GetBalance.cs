/*
 * Returns to the top document, enters the loginFrame5 frame, and clicks the element with the
 * gep-refresh class, with 1 s pauses. On both success and failure, it switches back to the top
 * document before returning. The empty parameter class reads nothing.
 */
using System.Threading;
using log4net;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.Extensions;
using OpenQA.Selenium.Support.UI;
using ServiceUtilities;

namespace Scenarios.Website.WebsiteActions.BRISATO_1bw
{
    class GetBalanceParameters : WebsiteActionParameters
    {
        protected override void extractMyParameters(global::Common.NameValue[] parameters) { }
    }

    class GetBalance : WebsiteAction<GetBalanceParameters>
    {
        public GetBalance()
            : base("GetBalance") { }

        protected override void doAction(CancellationToken token)
        {
            var username = myParameters.Username;

            try
            {
                // loginFrame5 is looked up from the top document, while an earlier action such as
                // ClickCard may have left the driver inside the fragment iframe.
                webdriver.SwitchTo().DefaultContent();
                webdriver.SwitchTo().Frame(webdriver.FindElement(By.Id("loginFrame5")));
                Thread.Sleep(1000);
                webdriver.FindElement(By.ClassName("gep-refresh")).Click();
                Thread.Sleep(1000);
            }
            finally
            {
                // Runs even when the frame lookup or the click throws, so the next action starts
                // from the top document while the exception still propagates.
                webdriver.SwitchTo().DefaultContent();
            }
        }

        public override bool ExitOnException
        {
            get { return false; }
        }
    }
}
