using Cyletec.Mugen;

namespace Cyletec.NDI.Infrastructure.Servers
{
    /// <summary>
    /// Class to assist with creating instances of the IServerInfo interface.
    /// </summary>
    public interface IServerInfoFactory
    {
        /// <summary>
        /// Creates server info for the given configuration and credentials.
        /// </summary>
        IServerInfo CreateInstance(ServerConfiguration serverConfiguration, ICredentials credentials);
    }
}
