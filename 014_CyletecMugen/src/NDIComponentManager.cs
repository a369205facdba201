using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.App.Utilities;

namespace Cyletec.Mugen
{
    /// <summary>
    /// 'Component Manager' Class. Contains functionality to read and extract basic information about dynamically loaded modules
    /// </summary>
    public class NDIComponentManager : INDIComponentManager
    {
        /// <summary>
        /// A list of all tab component classes dynamically loaded from plugin DLL.
        /// </summary>
        private IList<IMugenTabModule> components;

        /// <summary>
        /// Private default constructor. Do not allow declartion until later date see 
        /// <see cref="NDIComponentManager(IList{IMugenTabModule})"/> constructor for details.
        /// </summary>
        private NDIComponentManager()
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="components">List of tab component classes dynamically loaded from DLL</param>
        public NDIComponentManager(IList<IMugenTabModule> components)
        {
            // An empty list is rejected the same way as null, so every instance holds at least one
            // module.
            if (components == null || !components.Any())
            {
                throw new NullReferenceException("components");
            }

            this.components = components;
        }

        /// <summary>
        /// Gets the list of active component names.
        /// </summary>
        /// <returns>The list of active component names.</returns>
        public IList<string> GetActiveComponentNames()
        {
            // Names are full type names, one per module, including duplicates if a type is loaded
            // twice.
            List<string> component_names = new List<string>();
            foreach (var component in components)
            {
                string full_name = component.GetType().FullName;
                component_names.Add(full_name);
            }

            return component_names;
        }

        public bool IsComponentActive(string componentName)
        {
            bool isActive = false;
            foreach (var component in components)
            {
                string full_name = component.GetType().FullName;
                // Matching ignores case; a null componentName throws here rather than returning
                // false.
                if (componentName.Equals(full_name, StringComparison.InvariantCultureIgnoreCase))
                {
                    isActive = true;
                    break;
                }
            }

            return isActive;
        }
    }

}
