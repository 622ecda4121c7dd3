/*
 * Describes a named website step that takes a logger, a Selenium driver and name-value parameters,
 * and runs under a cancellation token.
 */
namespace Scenarios.Website
{
    using System.Threading;
    using Common;
    using log4net;
    using OpenQA.Selenium;

    internal interface IWebsiteAction
    {
        bool Configure(ILog log, IWebDriver webdriver, NameValue[] parameters);

        void Perform(CancellationToken token);

        string Name { get; }

        bool ExitOnException { get; }
    }
}
