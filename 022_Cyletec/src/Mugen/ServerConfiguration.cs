using System;
using System.Configuration;
using System.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// A single server element: a display name, the manifest URI and the authentication mode.
    /// </summary>
    public class ServerConfiguration : ConfigurationElement
    {
        /// <summary>
        /// Retrieves the friendly name of the server. This is what will be displayed
        /// in UI rendered elements.
        /// </summary>
        [ConfigurationProperty("name")]
        public string Name
        {
            get => (string)this["name"];
            set => this["name"] = value;
        }

        /// <summary>
        /// Retrieves the URI of the server Manifest
        /// </summary>
        [ConfigurationProperty("uri")]
        public Uri Uri
        {
            get => (Uri)this["uri"];
            set => this["uri"] = value;
        }

        /// <summary>
        /// Returns True if Dev Portal authentication is enabled for this server.
        /// This is used to filter the displayed list of Manifest servers.
        /// </summary>
        [ConfigurationProperty("authenticationMode")]
        public AuthenticationMode AuthenticationMode
        {
            // The cast to the enum requires the attribute text to match an AuthenticationMode
            // member name.
            get => (AuthenticationMode)this["authenticationMode"];
            set => this["authenticationMode"] = value;
        }

        /// <summary>
        /// If non-null, specifies whether "Automatically Select Latest SDK" is 
        /// checked (true) or not checked (false)
        /// </summary>
        [ConfigurationProperty("selectLatestSdk", DefaultValue = false, IsRequired = false)]
        public bool SelectLatestSdk
        {
            // An absent attribute reads as false.
            get => (bool)this["selectLatestSdk"];
            set => this["selectLatestSdk"] = value;
        }

        /// <summary>
        /// This is a hardcoded server configuration for the Cached Manifest/Offline Mode
        /// Uri = ConfigurationHelpers.NDI_MANIFEST_IN_CACHE_OVERRIDE, but the name = Localization.InstallerDesktopView_UseCachedManifest;
        /// And the autheticationMode should be None. This could be used in other assemblies other than Mugen.Wpf and it's considered part
        /// of the configuration elemnts as Wpf finds anything that derives from ConfigurationElement. 
        /// </summary>
        public static readonly ServerConfiguration Offline = new ServerConfiguration() { Name = Localization.InstallerDesktopView_UseCachedManifest, Uri = new Uri(ConfigurationHelpers.NDI_MANIFEST_IN_CACHE_OVERRIDE), AuthenticationMode = AuthenticationMode.None };
    }
}
