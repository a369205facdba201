using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Interface of a component manager
    /// </summary>
    public interface INDIComponentManager
    {
        /// <summary>
        /// Get a list of names of active components
        /// </summary>
        /// <returns>List of names of the active components</returns>
        IList<string> GetActiveComponentNames();

        /// <summary>
        /// Determine that whether a component is active
        /// </summary>
        /// <param name="componentName">Name of the component</param>
        /// <returns>Whether this component is active</returns>
        bool IsComponentActive(string componentName);
    }
}
