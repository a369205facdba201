using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
namespace Cyletec.Mugen
{
    /// <summary>
    /// Contract for a server session: login, credentials, headers and known endpoint URLs.
    /// </summary>
    public interface IServerInfo
    {
        /// <summary>
        /// Resets the complete state of the ServerInfo, requiring a new login before
        /// any other commands are issued.
        /// </summary>
        void Reset();

        /// <summary>
        /// Begin NAT login.
        /// </summary>
        Task<bool> LoginAsync();

        /// <summary>
        /// Gets NetworkCredentials appropriate to the specified endpoint.
        /// </summary>
        System.Net.ICredentials GetCredentials(Uri endpoint);

        /// <summary>
        /// Returns a list of HTTP headers to send to HTTP streaming endpoints.
        /// </summary>
        IList<string> GetHeaders();

        /// <summary>
        /// A dictionary of header names to values. ServerInfoExtensions checks the result for null
        /// before adding each pair to an HttpClient.
        /// </summary>
        IDictionary<string, string> GetHeadersEx();

        /// <summary>
        /// A long string that describes the NAT Login status code's meaning.
        /// </summary>
        string LoginStatusDescription { get; }

        /// <summary>
        /// A string indentifier for the NAT Login status code.
        /// </summary>
        string LoginStatusReason { get; }

        /// <summary>
        /// The staus code returned by the most recent call to LoginAsync.
        /// </summary>
        HttpStatusCode LoginStatusCode { get; }

        /// <summary>
        /// True if the server has responded with confirmation that this server
        /// credential has been sucessfully authenticated.
        /// </summary>
        bool IsAuthenticated { get; }

        /// <summary>
        /// Collection of all urls known from the most recent login attempt.
        /// </summary>
        Dictionary<string, Uri> ServerUris { get; }

        /// <summary>
        /// Domain to connect for using 3rd party servers.
        /// </summary>
        string Cyletec3PTServerDomainEndText { get; }

        /// <summary>
        /// What path to begin the connection for 3rd party servers (i.e.: meta/)
        /// </summary>
        string Cyletec3PTServerPathStartText { get; set; }

        /// <summary>
        /// The home endpoint to talk to when using a Cyletec hosted 3rd party server.
        /// </summary>
        string Cyletec3PTServerPathHomeText { get; set; }

        /// <summary>
        /// The Authentication method used by NAT requests
        /// </summary>
        AuthenticationMode Mode { get; }

        /// <summary>
        /// The Authentication Endpoint used by NAT requests
        /// </summary>
        Uri AuthenticationUri { get; }

        /// <summary>
        /// The NAT user name and auth token used by newer NAT requests.
        /// </summary>
        ICredentials MugenCredentials { get; }

        /// <summary>
        /// Token and user name of the current session. Reset requires a new login before other
        /// commands are issued.
        /// </summary>
        Guid CurrentToken { get; }

        string UserName { get; }

        /// <summary>
        /// Adds a named endpoint. TryGetUrl reads it back, returning false with no address when the
        /// name is unknown.
        /// </summary>
        void AddUrl( string Name, Uri Address );

        bool TryGetUrl( string Name, out Uri Address );

        /// <summary>
        /// Stores proxy credentials supplied by the user.
        /// </summary>
        void SaveProxyAuthentication( NetworkCredential credentials );

        /// <summary>
        /// Gets the client locale defined for the device.
        /// This value determines the region of content catalogs to synchronize.
        /// </summary>
        string Locale { get; }
    }
}
