using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

using Microsoft.Practices.Unity;

using Cyletec.Mugen.Servers;
using Cyletec.NDI.AccountManagerInterfaces;
using Cyletec.NDI.Common;
using Cyletec.NDI.Installer.Installation;
using Cyletec.NDI.ManifestParserInterfaces;
using Cyletec.NDI.Utilities.Extensions;
using UnityContainer = Microsoft.Practices.Unity.UnityContainer;

using Cyletec.NDI.PluginInterfaces;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    /// <summary>
    /// This class holds the URIs read in from a web service.
    /// </summary>
    public abstract class ServerInfo : IServerInfo
    {
        /// <summary>
        /// Gets the HTTP request method for login
        /// </summary>
        public static readonly string POST_METHOD = "POST";

        /// <summary>
        /// Gets the HTTP request content type for login
        /// </summary>
        public static readonly string POST_CONTENT_TYPE = "application/x-www-form-urlencoded";

        /// <summary>
        /// Gets the location of the Manifest in the URI Dictionary
        /// </summary>
        public static readonly string MANIFEST_DICTIONARY_KEY = "Manifest";

        /// <summary>
        /// Gets the location of the Authentication URL in the URI Dictionary
        /// </summary>
        public static readonly string AUTHENTICATION_DICTIONARY_KEY = "Authentication";

        /// <summary>
        /// Gets the name of the Node containing URLs in the NAL2 XML
        /// </summary>
        public static readonly string URL_LIST_NODE = "EndpointList";

        /// <summary>
        /// Gets the name of the Node containing Errors in the NAL2 XML
        /// </summary>
        public static readonly string ERROR_NODE = "Error";

        /// <summary>
        /// Gets the name of the Node containing the Authentication URL in the NAL2 XML
        /// </summary>
        public static readonly string AUTHENTICATION_NODE = "ActionURL";

        /// <summary>
        /// Gets the name of the Node containing the Login Status Description in the NAL2 XML
        /// </summary>
        public static readonly string DESCRIPTION_NODE = "Description";

        /// <summary>
        /// Gets the name of the Node containing the Login Status Reason in the NAL2 XML
        /// </summary>
        public static readonly string REASON_NODE = "Reason";

        /// <summary>
        /// Gets the HTTP Header to negotiate and advertise schema versions
        /// </summary>
        public static readonly string NdiVersionHeader = string.Format("X-Cyletec-NDI-Schema-Versions: {0}",
            string.Join(",", Manifest.SupportedSchemaVersions.OrderByDescending(i => i)));

        /// <summary>
        /// Gets an instance of ServerInfo in a disconnected state
        /// </summary>
        public static readonly IServerInfo Disconnected = new DisconnectedServerInfo();

        /// <summary>
        /// Holds the dictionary of URIs accessible from the API via GetUrl
        /// </summary>
        protected Dictionary<string, Uri> uriDic = new Dictionary<string, Uri>();

        /// <summary>
        /// A private object for locking and synchronization
        /// </summary>
        protected object syncLock = new object();

        private ServerInfo()
        {
        }

        /// <summary>
        /// Constructs a new ServerInfo instance
        /// </summary>
        public ServerInfo(ServerConfiguration serverConfiguration, ICredentials credentials)
            : this(serverConfiguration, credentials, null)
        {
        }

        /// <summary>
        /// Constructs a new ServerInfo instance
        /// </summary>
        public ServerInfo(ServerConfiguration serverConfiguration, ICredentials credentials, string manifestName = null)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException("credentials");
            }

            _serverConfiguration = serverConfiguration;

            this.IsAuthenticated = false;
            this.MugenCredentials = credentials;
            this.AuthenticationUri = null;
            this.Mode = serverConfiguration.AuthenticationMode;

            // Sets a process-wide callback each time an instance is built; any certificate with a
            // policy error fails validation for every request in the process.
            ServicePointManager.ServerCertificateValidationCallback = delegate(object s, X509Certificate cert, X509Chain chain, SslPolicyErrors ssl) { return ssl == SslPolicyErrors.None; };
        }
        
        /// <summary>
        /// Picks the concrete type from the configured authentication mode; a mode other than
        /// SingleSignOn, Internal or Offline throws ArgumentException.
        /// </summary>
        public static IServerInfo CreateInstance(ServerConfiguration serverConfiguration, ICredentials credentials, string locale, string manifestName = null)
        {
            if (string.IsNullOrEmpty(locale))
            {
                throw new ArgumentNullException("locale");
            }

            IServerInfo result = null;
            switch (serverConfiguration.AuthenticationMode)
            {
                case AuthenticationMode.SingleSignOn:
                    result = new OAuthServerInfo(serverConfiguration, credentials, manifestName) {Locale = locale};
                    break;

                case AuthenticationMode.Internal:
                    result = new InternalServerInfo(serverConfiguration, credentials, manifestName) {Locale = locale};
                    break;

                case AuthenticationMode.Offline:
                    result = new OfflineInfo(serverConfiguration, credentials, manifestName) {Locale = locale};
                    break;

                default:
                    throw new ArgumentException("mode");
            }

            // Each created instance gets its own context id so its log lines can be grouped.
            var guid = Guid.NewGuid();
            result.Context = guid;
            
            return result;
        }

        /// <summary>
        /// Clears any server-provided URLs and authentication failures, etc.
        /// </summary>
        public virtual void Reset()
        {
            Logger.Instance.Log("Starting ServerInfo.Reset", Context);

            IsAuthenticated = false;
            LoginStatusCode = HttpStatusCode.OK;
            LoginStatusDescription = string.Empty;
            AuthenticationUri = null;

            lock (syncLock)
            {
                uriDic = new Dictionary<string, Uri>();
            }
        }

        public string Cyletec3PTServerDomainEndText
        {
            get { return _serverConfiguration.Uri.Host; }
        }
        public string Cyletec3PTServerPathStartText { get; set; }
        public string Cyletec3PTServerPathHomeText { get; set; }

        #region IServerInfo implementation. Unless otherwise noted, just implementing the interface.
        public abstract Task<bool> LoginAsync();

        public virtual string Locale { get; private set; }
        // Server Configuration is a new idea. The thought is that, inside a session, we've already
        // figured out which server we're talking to. This allows us to "stash" that knowledge in
        // the ServerInfo for use in an Installer session. 
        public ServerConfiguration ServerConfiguration { get { return _serverConfiguration; } }
        private readonly ServerConfiguration _serverConfiguration;
        
        public Guid Context {
            // Lazily creates a context id on first read, so an instance never reports an empty
            // Guid here.
            get { return (Guid)(context ?? (context = Guid.NewGuid())); }
            set { context = (Guid?)value; }
        }
        
        private Guid? context;

        // Copied from the interface for clarity.

        /// <summary>
        /// Obtain a set of credentials to use for any web requests to the given endpoint
        /// </summary>
        /// <param name="endpoint">The URI being accessed</param>
        /// <returns>A set of credentials for the request</returns>
        public virtual System.Net.ICredentials GetCredentials(Uri endpoint)
        {
            throw new NotImplementedException("GetCredentials");
        }

        /// <summary>
        /// Get a list of headers to add to all requests
        /// </summary>
        /// <returns>The request headers</returns>
        public virtual IList<string> GetHeaders()
        {
            return new List<string> { NdiVersionHeader };
        }

        public virtual IDictionary<string, string> GetHeadersEx()
        {
            return null;
        }

        /// <summary>
        /// Helper function to parse the XML response and pull out the URIs for us.
        /// </summary>
        /// <param name="serverResponse">The HTML response from the server</param>
        protected void ReadUrisFromServer(HttpWebResponse serverResponse)
        {
            // reset
            this.AuthenticationUri = null;
            // The dictionary is replaced rather than cleared, so a reference taken earlier from
            // ServerUris keeps the old entries.
            uriDic = new Dictionary<string, Uri>();

            // only authorized/unauthorized should contain endpoint lists
            if (serverResponse == null
                || serverResponse.StatusCode != HttpStatusCode.OK
                && serverResponse.StatusCode != HttpStatusCode.Unauthorized)
            {
                return;
            }


            string xmlResponseString = string.Empty;
            using (var responseStream = new StreamReader(serverResponse.GetResponseStream()))
            {
                if (!responseStream.EndOfStream)
                {
                    xmlResponseString = responseStream.ReadToEnd();
                }
            }

            var urlListFound = false;
            var errorFound = false;

            Logger.Instance.Log(string.Format("Reading 3PT Response URIs from response:{0}{1}{0}", Environment.NewLine, !string.IsNullOrWhiteSpace(xmlResponseString) ? xmlResponseString : "Empty"), Context);

            Logger.Instance.Log(String.Format("Trying to parse response as XML:{0}{1}{0}", Environment.NewLine, xmlResponseString), Context);

            if (!string.IsNullOrEmpty(xmlResponseString))
            {
                try
                {
                    using (var stringReader = new StringReader(xmlResponseString))
                    {
                        using(XmlReader reader = XmlReader.Create(stringReader))
                        {
                            while (reader.Read())
                            {
                                if (reader.IsStartElement())
                                {
                                    if (reader.LocalName.Equals(ERROR_NODE))
                                    {
                                        errorFound = true;
                                    }

                                    // Every element inside EndpointList is read as key = element
                                    // name, value = its text; a repeated name makes Add throw,
                                    // which the catch below logs, leaving the entries read so far.
                                    if (reader.LocalName.Equals(URL_LIST_NODE))
                                    {
                                        urlListFound = true;
                                    }
                                    else if (urlListFound)
                                    {
                                        var key = reader.LocalName;
                                        var address = reader.ReadString();
                                        lock (syncLock)
                                        {
                                            uriDic.Add(key, new Uri(address));
                                        }
                                    }
                                    else if (errorFound && reader.LocalName.Equals(AUTHENTICATION_NODE))
                                    {
                                        string uriString = reader.ReadString();
                                        if (!string.IsNullOrEmpty(uriString))
                                        {
                                            try
                                            {
                                                // For an "/authorized?" URL the user's name is added
                                                // as ndid and no_popup=true, e.g.
                                                // ".../authorized?x=1" becomes
                                                // ".../authorized?x=1&ndid=<user>&no_popup=true".
                                                if (uriString.ToLowerInvariant().Contains("/authorized?"))
                                                {
                                                    var b = new UriBuilder(uriString);
                                                    var collection = HttpUtility.ParseQueryString(b.Query);

                                                    // we need the user's login name. 
                                                    collection["ndid"] = UserName;
                                                    collection["no_popup"] = "true";

                                                    b.Query = collection.ToString();
                                                    uriString = b.ToString();
                                                }
                                                AuthenticationUri = new Uri(uriString);
                                            }
                                            catch (UriFormatException)
                                            {
                                                //Log a nifty little malformed URI error
                                                Logger.Instance.Log(
                                                    "Server returned an malformed URL in actionURL node for the login request.",
                                                    Context, null, ErrorLevel.Error, true, true);
                                            }
                                        }
                                        else
                                        {
                                            //Log an error about being unable to find the authentication URL
                                            Logger.Instance.Log(
                                                "Server returned an empty URL in actionURL node for the login request.",
                                                Context, null, ErrorLevel.Error, true, true);
                                        }
                                    }
                                    else if (errorFound && reader.LocalName.Equals(DESCRIPTION_NODE))
                                    {
                                        string description = reader.ReadString();
                                        this.LoginStatusDescription = description;
                                    }
                                    else if (errorFound && reader.LocalName.Equals(REASON_NODE))
                                    {
                                        string reason = reader.ReadString();
                                        this.LoginStatusReason = reason;
                                    }
                                }
                                else if (XmlNodeType.EndElement == reader.NodeType && reader.Name.Equals(ERROR_NODE))
                                {
                                    errorFound = false;
                                }
                                else if (XmlNodeType.EndElement == reader.NodeType && reader.Name.Equals(URL_LIST_NODE))
                                {
                                    urlListFound = false;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(ex, Context);
                }
            }
        }

        /// <summary>
        /// Gets the HTTP status code that will be returned when the client connects to the M server.
        /// </summary>
        public HttpStatusCode LoginStatusCode { get; protected set; }

        /// <summary>
        /// Gets the HTTP status decsription that will be returned when the client connects to the M server.
        /// </summary>
        public string LoginStatusDescription { get; protected set; }

        /// <summary>
        /// Gets the XML status reason that will be returned when the client connects to the M server.
        /// </summary>
        public string LoginStatusReason { get; protected set; }


        /// <summary>
        /// Gets a flag that tells whether we're authenticated to the server. 
        /// </summary>
        public bool IsAuthenticated { get; protected set; }

        /// <summary>
        /// Get a dictionary of URIs that this object maintains.
        /// </summary>
        public Dictionary<string, Uri> ServerUris
        {
            get { return uriDic; }
        }

        /// <summary>
        /// The current authentication state
        /// </summary>
        public AuthenticationMode Mode { get; protected set; }

        /// <summary>
        /// Gets the URI used to authenticate with 3PT
        /// </summary>
        public Uri AuthenticationUri { get; protected set; }

        /// <summary>
        /// Gets the set of credentials used to supply tokens for M2 authentication
        /// </summary>
        public ICredentials MugenCredentials { get; protected set; }
        #endregion

        /// <summary>
        /// Gets the current token used for M2 authentication
        /// </summary>
        public Guid CurrentToken
        {
            get { return MugenCredentials.CurrentToken; }
        }
        public string UserName
        {
            get { return MugenCredentials.user; }
        }

        /// <summary>
        /// Add an url address with a key for convenient access
        /// if the key already exists, the address will be update.
        /// </summary>
        /// <param name="Name">The name of the accessing key</param>
        /// <param name="Address">The associate Uri address. Can't be null value. </param>
        public void AddUrl(string Name, Uri Address)
        {
            if (string.IsNullOrEmpty(Name))
            {
                throw new ArgumentException("name");
            }
            if (Address == null)
            {
                throw new ArgumentNullException("address");
            }

            lock (syncLock)
            {
                // Adding under an existing name replaces the address instead of throwing.
                if (uriDic.ContainsKey(Name))
                {
                    uriDic[Name] = Address; // update the address
                }
                else
                {
                    uriDic.Add(Name, Address); // insert a new address
                }
            }
        }

        /// <summary>
        /// Try to get an url associate with a key.
        /// </summary>
        /// <param name="Name">The Name for the url</param>
        /// <param name="Address">The associate URL. Null is right</param>
        /// <returns>true for success and false for if the key doesn't exist.</returns>
        public virtual bool TryGetUrl(string Name, out Uri Address)
        {
            if (string.IsNullOrEmpty(Name))
            {
                throw new ArgumentException("name");
            }

            lock (syncLock)
            {
                Address = null;
                bool result = false;
                if (uriDic.ContainsKey(Name))
                {
                    if (Name == ServerInfo.MANIFEST_DICTIONARY_KEY)
                    {
                        Address = new Uri(string.Format("{0}?locale={1}", uriDic[Name], Locale));
                    }
                    else
                    {
                        Address = uriDic[Name];
                    }

                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Saves the provided proxy credentials to the live M3SDKCredentials
        /// instance and to disk
        /// </summary>
        /// <param name="proxyCredential">A valid set of proxy credentials</param>
        public virtual void SaveProxyAuthentication(NetworkCredential proxyCredential)
        {
            if (MugenCredentials == null)
            {
                return;
            }

            if (proxyCredential == null)
            {
                return;
            }
            
            var proxyUser = string.Empty;
            var proxyPassword = string.Empty;
            // Blank or whitespace-only user name or password is saved as an empty string rather
            // than null.
            if (!string.IsNullOrWhiteSpace(proxyCredential.UserName))
            {
                proxyUser = proxyCredential.UserName;
            }

            if (!string.IsNullOrWhiteSpace(proxyCredential.Password))
            {
                proxyPassword = proxyCredential.Password;    
            }

            MugenCredentials.ProxyUser = proxyUser;
            var ss = new SecureString();
            proxyPassword.ForEach(c => ss.AppendChar(c));
            MugenCredentials.ProxyPassword = ss;

            // The proxy user and password are set on the live credentials first, then written to
            // disk.
            MugenCredentials.SaveToDisk();
        }
    }
}
