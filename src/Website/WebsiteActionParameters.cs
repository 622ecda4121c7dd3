/*
 * Every action's parameters read username first (null when the key is absent), and then the
 * subclass reads its own keys from the same array.
 */
using Common;
using ServiceUtilities;

namespace Scenarios.Website
{
    abstract class WebsiteActionParameters
    {
        protected abstract void extractMyParameters(NameValue[] parameters);

        public void ExtractMyParameters(NameValue[] parameters)
        {
            Username = parameters.ContainsKey("username") ? parameters.GetValue("username") : null;
            extractMyParameters(parameters);
        }

        public string Username { get; private set; }
    }
}
