using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public class NDIComponentManager : INDIComponentManager
    {
        private readonly TabMaker _moduleManager;

        public NDIComponentManager(TabMaker moduleManager)
        {
            _moduleManager = moduleManager;
        }
        /// <summary>
        /// Gets a list of every module name that is currently loaded/initialized
        /// </summary>
        /// <returns>An ordered list of every module that is currently loaded</returns>
        public IList<string> GetActiveComponentNames()
        {
            var moduleNames = new List<string>();

            foreach (var module in _moduleManager.Modules)
            {
                // Modules are named by their full type name.
                moduleNames.Add(module.GetType().FullName);
            }

            return moduleNames;
        }

        /// <summary>
        /// Determines whether the supplied module is currently active.
        /// </summary>
        /// <param name="componentName">The name of the component to determine whether is active</param>
        /// <returns>True, if the component is currently active; false, otherwise</returns>
        public bool IsComponentActive(string componentName)
        {
            var active = false;

            foreach (var module in _moduleManager.Modules)
            {
                string moduleName = module.GetType().FullName;
                // Names match case-insensitively; a null componentName throws.
                if (componentName.Equals(moduleName, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    active = true;
                    break;
                }
            }

            return active;
        }
    }
}
