using Cyletec.NDI.UI;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Interface for ApplicationState
    /// </summary>
    public interface IApplicationState
    {
        /// <summary>
        /// Gets or sets MegazarfMode
        /// </summary>
        MegazarfMode MegazarfMode { get; set; }

        /// <summary>
        /// Gets URL after host name in 3PT server URL
        /// </summary>
        string Cyletec3PTServerDomainEndText { get; }

        /// <summary>
        /// Gets start of URLs We Support for 3PT server URL
        /// </summary>
        string Cyletec3PTServerPathStartText { get; }

        /// <summary>
        /// Read-only here like the two server URL parts above; only implementers supply the value.
        /// </summary>
        string Cyletec3PTServerPathHomeText { get; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the network proxy is enabled
        /// </summary>
        bool NetworkProxyEnabled { get; set; }
        
        /// <summary>
        /// Gets or setse selection indicating if unsafe channel items should be permitted in UI for selection
        /// </summary>
        bool UnsafePackageSelectionEnabled { get; set; }

        /// <summary>
        /// Gets Index of Login Tab
        /// </summary>
        int IndexOfLoginTab { get; }

        /// <summary>
        /// Gets path to application config file
        /// </summary>
        string AppConfigPath { get; }

        /// <summary>
        /// Gets the authentication mode selected by the user
        /// </summary>
        AuthenticationMode TargetAuthenticationMode { get; }

        /// <summary>
        /// Gets the languages that Mugen UI supports for localization purposes
        /// </summary>
        List<string> SupportedLanguages { get; }

        /// <summary>
        /// Gets or Sets the selected language by user in settings panel
        /// </summary>
        string SelectedLanguage { get; set; }

        /// <summary>
        /// Gets the manifest language selected by user in settings panel
        /// <para>WCAG 3.1.2 Requires that all content in a given dialog be available in a single language</para>
        /// </summary>
        string ManifestLanguage { get; }
        
        /// <summary>
        /// Gets the manifest locale selected by user in settings panel
        /// <para>WCAG 3.1.2 Requires that all content in a given dialog be available in a single language</para>
        /// </summary>
        CultureInfo ManifestLocale { get; }
        
        /// <summary>
        /// Gets or sets the Target Server to Authenticate (Account)
        /// </summary>
        string TargetAuthenticationServer { get; set; }
        
        /// <summary>
        /// Gets setting manager for the application
        /// </summary>
        MugenSettings Settings { get; }

        /// <summary>
        /// Gets the return code that the process should return once it exits
        /// </summary>
        int ApplicationReturnCode { get; set; }

        /// <summary>
        /// Gets the username or id that the user uses to authenticate with Server Services
        /// </summary>
        string AuthenticationUserName { get; set; }

        /// <summary>
        /// Gets the command line arguments passed to Mugen UI
        /// </summary>
        List<string> CommandLineParameters { get; set; }

        /// <summary>
        /// Gets the location base uri mapping. This maps textual name to Location Uri.
        /// </summary>
        Dictionary<string, ServerConfiguration> LocationBaseUriMapping { get; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the client should automatically select the highest version sdk when see a title on a device that requires update
        /// to check if a sdk is required to update or not
        /// </summary>
        bool SelectLatestSdk { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not license acceptance should be automatically answered with yes
        /// </summary>
        bool AutoAcceptLicenseTerms { get; set; }
    }
}
