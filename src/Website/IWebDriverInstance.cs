/*
 * Gives access to a Selenium web driver through a disposable holder.
 */
namespace Scenarios.Website
{
    using OpenQA.Selenium;

    internal interface IWebDriverInstance : System.IDisposable
    {
        IWebDriver WebDriver { get; }
    }
}
