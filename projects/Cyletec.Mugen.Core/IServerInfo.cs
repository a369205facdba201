/*
 * Describes a server connection: login, credentials and headers for requests, the authentication
 * mode and URI, named URLs, proxy credentials, locale, configuration and a downloader.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyletec.NDI.Infrastructure.Downloads;

namespace Cyletec.Mugen
{
    /// <summary>Information about a server the user is signed in to.</summary>
    public interface IServerInfo
    {
        Task LoginAsync();

        System.Net.ICredentials GetCredentials(Uri endpoint);

        IDictionary<string, string> GetHeadersEx();

        bool IsAuthenticated { get; }

        AuthenticationMode Mode { get; }

        Uri AuthenticationUri { get; }

        ICredentials MugenCredentials { get; }

        string UserName { get; }

        /// <summary>
        /// Follows the Try pattern: the return value says whether a URL exists for the given name.
        /// </summary>
        bool TryGetUrl(string Name, out Uri Address);

        void SaveProxyAuthentication(System.Net.NetworkCredential credentials);

        string Locale { get; }

        ServerConfiguration Configuration { get; }

        IDownloader GetDownloader();
    }
}
