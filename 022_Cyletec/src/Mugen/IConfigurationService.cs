using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Interface for configuration service
    /// </summary>
    public interface IConfigurationService
    {
        /// <summary>
        /// Gets path to the global application config file
        /// </summary>
        string GlobalAppConfigFile { get; }

        /// <summary>
        /// Gets the configuration section
        /// </summary>
        /// <param name="sectionName">section name</param>
        /// <returns>The configuration section</returns>
        Dictionary<string, string> GetConfigurationSection(string sectionName);
    }
}
