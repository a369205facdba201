using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

using Cyletec.NDI.Installer;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    public class OfflineInfo : ServerInfo 
    {
        /// <summary>
        /// Constructs a new ServerInfo instance
        /// </summary>
        public OfflineInfo(ServerConfiguration serverConfiguration, ICredentials credentials)
            : this(serverConfiguration, credentials, null)
        {
        }
        
        /// <summary>
        /// Constructs a new ServerInfo instance
        /// </summary>
        public OfflineInfo(ServerConfiguration serverConfiguration, ICredentials credentials, string manifestName = null)
            : base(serverConfiguration, credentials, manifestName)
        {
        }

        /// <summary>
        /// Authenticate with the server
        /// </summary>
        /// <returns>true if the user is now authenticated</returns>
        public override Task<bool> LoginAsync()
        {
            AuthenticationUri = null;
            IsAuthenticated = true;
            LoginStatusCode = HttpStatusCode.OK;
            
            uriDic = new Dictionary<string, Uri>();
            // Always add the "Manifest" endpoint
            AddUrl(ServerInfo.MANIFEST_DICTIONARY_KEY, new Uri(ConfigurationHelpers.NDI_MANIFEST_IN_CACHE_OVERRIDE));
            
            return Task.FromResult(true);
        }

        public override System.Net.ICredentials GetCredentials(Uri endpoint)
        {
            // Looks up Basic credentials for the endpoint from the process's default network
            // credentials.
            System.Net.ICredentials credientials = CredentialCache.DefaultNetworkCredentials;
            return credientials.GetCredential(endpoint, "Basic");
        }

        public override IList<string> GetHeaders()
        {
            return new List<string>();
        }
        
        /// <summary>
        /// Try to get an url associate with a key.
        /// </summary>
        /// <param name="Name">The Name for the url</param>
        /// <param name="Address">The associate URL. Null is right</param>
        /// <returns>true for success and false for if the key doesn't exist.</returns>
        public override bool TryGetUrl(string Name, out Uri Address)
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
                    Address = uriDic[Name];
                    result = true;
                }
                return result;
            }
        }
        
    }
}
