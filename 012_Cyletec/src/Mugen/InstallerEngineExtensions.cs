/*
 * Switches an installer engine to offline mode by setting fixed offline credentials, Basic
 * authentication and the cached-manifest override URI.
 */
using Cyletec.NDI.InstallerModel;
using System;

namespace Cyletec.Mugen
{
    public static class InstallerEngineExtensions
    {
        private const string OfflineName = "offline";
        
        public static IServerInfo SetCredentialsForOfflineMode(this IInstallerEngine engine, string locale)
        {
           return engine.SetCredentials(OfflineName, OfflineName, new Uri(ConfigurationHelpers.NDI_MANIFEST_IN_CACHE_OVERRIDE), AuthenticationMode.Basic, locale);
        }
        
    }
}
