using System.Configuration;
using System.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a collection of Cyletec servers (NDP servers from which manifests can
    /// be retrieved)
    /// </summary>
    [ConfigurationCollection(typeof(ServerConfiguration))]
    public class ServerConfigurationCollection : System.Configuration.ConfigurationElementCollection
    {
        /// <summary>
        /// Constructs an instance of an available Cyletec server.
        /// </summary>
        /// <returns></returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // The configuration system calls this for each server element it reads from the file.
            return new ServerConfiguration();
        }

        /// <summary>
        /// Retrieves the key given a configuration element
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            // Name is the key, so two servers with the same name in one section make the
            // configuration fail to load.
            return ((ServerConfiguration)element).Name;
        }
    }
}
