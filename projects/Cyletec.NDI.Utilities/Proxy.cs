using System.Net;

namespace Cyletec.NDI.Utilities
{
    /// <summary>
    /// Represents the static fields providing connection to the network through a proxy server.
    /// </summary>
    public static class Proxy
    {
        /// <summary>
        /// Gets or sets the credentials to authenticate the proxy connection.
        /// </summary>
        /// <value>
        /// The <see cref="NetworkCredential"/> to authenticate proxy connection on <see cref="NDIWebUtils"/>.
        /// </value>
        public static NetworkCredential Credentials { get; set; }
    }
}
