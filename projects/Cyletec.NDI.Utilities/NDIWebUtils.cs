using System;
using System.Net;

namespace Cyletec.NDI.Utilities
{
    /// <summary>
    /// Represents the NDI utilities for <see cref="WebRequest"/>.
    /// </summary>
    public static class NDIWebUtils
    {
        /// <summary>
        /// Creates a <see cref="WebRequest"/> object for the specified <see cref="Uri"/>,
        /// with special network settings, such as proxy server, authenticate credentials.
        /// </summary>
        /// <param name="remoteUri">The URI that identifies the Internet network resource.</param>
        /// <returns>A <see cref="WebRequest"/> object for the specified URI.</returns>
        public static WebRequest GetNDIWebRequest(Uri remoteUri)
        {
            // The system proxy is assigned to the process-wide default on every call, so it
            // affects every WebRequest created afterwards, not only this one.
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();

            // A null credential leaves whatever credentials the default proxy already carries.
            if (Proxy.Credentials != null)
            {
                WebRequest.DefaultWebProxy.Credentials = Proxy.Credentials;
            }

            WebRequest request = WebRequest.Create(remoteUri);

            // Create may return a request whose Proxy is null, so the credentials are set only
            // when a proxy is present.
            if ((Proxy.Credentials != null) && (request.Proxy != null))
            {
                request.Proxy.Credentials = Proxy.Credentials;
            }

            return request;
        }

        /// <summary>
        /// Creates a <see cref="WebRequest"/> object for the specified URL string,
        /// with special network settings, such as proxy server, authenticate credentials.
        /// </summary>
        /// <param name="remoteUrl">The URL that identifies the Internet network resource.</param>
        /// <returns>A <see cref="WebRequest"/> object for the specified URL string.</returns>
        /// <exception cref="ArgumentNullException">remoteUrl is null, or <see cref="String.Empty"/></exception>
        public static WebRequest GetNDIWebRequest(string remoteUrl)
        {
            if (string.IsNullOrWhiteSpace(remoteUrl))
            {
                // Whitespace-only strings are rejected as well, before the Uri constructor would
                // throw a less specific error.
                throw new ArgumentNullException("remoteUrl");
            }

            return GetNDIWebRequest(new Uri(remoteUrl));
        }
    }
}
