/*
 * Discovers action types once and builds ordered action lists. The singleton constructor loads
 * every Scenario*.dll in /var/www/html/bin. It registers each class that implements IWebsiteAction
 * and has a public parameterless constructor, keyed first by the last segment of its namespace and
 * then by its class name. ConstructScenario turns action names into new instances, looking first
 * in the requested container and then in Common.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Scenarios.Website.WebsiteActions
{
    sealed class WebsiteActionFactory
    { 
        #region Instance

        private static readonly WebsiteActionFactory instance = new WebsiteActionFactory();

        private WebsiteActionFactory()
        {
            Directory.GetFiles("/var/www/html/bin", "Scenario*.dll").ToList()
                .ForEach(file =>
                {
                    Assembly.LoadFrom(file)
                        .GetTypes()
                        .Where(
                            t =>
                                t.GetInterfaces().Contains(typeof (IWebsiteAction)) && t.IsClass &&
                                t.GetConstructor(Type.EmptyTypes) != null)
                        .ToList()
                        .ForEach(t =>
                        {
                            // For example, Scenarios.Website.WebsiteActions.BRISATO_1a.Logon goes
                            // under container BRISATO_1a with the key Logon.
                            var container = extractContainer(t.Namespace);
                            if (!websiteActions.ContainsKey(container))
                            {
                                websiteActions.Add(container, new Dictionary<string, Type>());
                            }

                            // A second type with the same name in one container makes Add throw,
                            // which fails the static initialization of the factory.
                            websiteActions[container].Add(t.Name, t);
                        });
                });
        }

        #endregion

        #region Properties

        public static WebsiteActionFactory Factory { get { return instance; } }

        #endregion


        /// <summary>
        /// Instance field initializers run before the constructor body, so this dictionary already
        /// exists when registration starts.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Type>> websiteActions = new Dictionary<string, Dictionary<string, Type>>(); 

        #region Methods

        private static string extractContainer(string namespaceString)
        {
            var namespaceArray = namespaceString.Split('.');
            return namespaceArray[namespaceArray.Length - 1];
        }

        public IEnumerable<IWebsiteAction> ConstructScenario(string container, IEnumerable<string> actions)
        {
            // An unregistered container, or a name found in neither that container nor Common,
            // throws KeyNotFoundException.
            return actions.ToList().Select(action => websiteActions[container].ContainsKey(action) ? (IWebsiteAction)Activator.CreateInstance(websiteActions[container][action]) : (IWebsiteAction)Activator.CreateInstance(websiteActions["Common"][action])).ToList();
        }

        #endregion
    }
}
