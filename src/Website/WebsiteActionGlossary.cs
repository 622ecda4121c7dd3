/*
 * Action names used in scenario definitions. Each must match the class name of an action type
 * registered by WebsiteActionFactory in a scenario's container or in Common.
 */
namespace Scenarios.Website
{
    class WebsiteActionGlossary
    {
        public const string Navigate = "Navigate";
        public const string Logon = "Logon";
        public const string ClickCard = "ClickCard";
        public const string ClickCards = "ClickCards";
        public const string ReturnToCards = "ReturnToCards";
        public const string ClickRaces = "ClickRaces";
        public const string GetBalance = "GetBalance";
        public const string Logout = "Logout";
    }
}
