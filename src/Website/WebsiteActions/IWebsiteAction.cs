/*
 * The contract each chained action meets: it is configured once with a logger, a driver and
 * parameters, and then Perform is called. ExitOnException decides whether a failure stops the
 * pass.
 */
using log4net;
using OpenQA.Selenium;
using System.Threading;

namespace Scenarios.Website.WebsiteActions
{
    interface IWebsiteAction
    {
        string Name { get; }
        bool ExitOnException { get; }
        bool Configure(ILog log, IWebDriver webdriver, global::Common.NameValue[] parameters);
        void Perform(CancellationToken token);
    }
}
