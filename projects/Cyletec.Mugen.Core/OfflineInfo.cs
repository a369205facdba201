using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Stands in for a server when working offline. It does no network sign-in and resolves only
    /// the manifest address.
    /// </summary>
    public class OfflineInfo : ServerInfo
    {
        public OfflineInfo(ServerConfiguration serverConfiguration, ICredentials credentials) : base(serverConfiguration, credentials)
        {
        }

        public override Task LoginAsync()
        {
            //There is no server to verify with so nothing to do here.
            AuthenticationUri = null;
            // Offline login always succeeds.
            IsAuthenticated = true;

            // Because we skip verify, we need to manually populate the NDI URI map
            uriDic = new Dictionary<string, Uri>();
            AddUrl(MANIFEST_DICTIONARY_KEY, new Uri(ConfigurationHelpers.NDI_MANIFEST_IN_CACHE_OVERRIDE));

            return Task.CompletedTask;
        }

        public override System.Net.ICredentials GetCredentials(Uri endpoint)
        {
            // Returns the process's default credentials for Basic on the endpoint.
            return CredentialCache.DefaultNetworkCredentials.GetCredential(endpoint, "Basic");
        }

        public override IList<string> GetHeaders()
        {
            return new List<string>();
        }

        /// <summary>
        /// Use the method in IServerInfo.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Address"></param>
        /// <returns></returns>
        public override bool TryGetUrl(string Name, out Uri Address)
        {
            // An empty or null name throws instead of returning false.
            if (String.IsNullOrEmpty(Name))
                throw new ArgumentException("name");

            // Reads take the same syncLock that guards the map.
            lock (syncLock)
            {
                Address = null;
                bool retVal = false;

                if (uriDic.ContainsKey(Name))
                {
                    Address = uriDic[Name];
                    retVal = true;
                }

                return retVal;
            }
        }
    }
}
