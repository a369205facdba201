using Cyletec.NDI.AppStateCheckpoints;
using System.Configuration;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represent a section in the application's configuration file (App.config) which
    /// specifies Cyletec Developer Portal (NDP) servers. The NDP server declarations define
    /// the URL locations used to retrieve manifests.
    /// </summary>
    public class ServerConfigurationSection : ConfigurationSection
    {
        //--------------------------------------------------------------------------------------------
        #region Properties

        /// <summary>
        /// Gets the collection of Cyletec servers defined in the configuration file
        /// </summary>
        [ConfigurationProperty("servers")]
        [ConfigurationCollection(typeof(ServerConfigurationCollection))]
        public ServerConfigurationCollection Servers
        {
            // Reads the "servers" child element; the collection type supplies the element factory
            // and the key.
            get => (ServerConfigurationCollection)base["servers"];
            set => base["servers"] = value;
        }

        #endregion
    }
}
