using Prism.Events;
using System;
using System.Collections.Generic;
using Unity;
using System.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Indicates the mode that Megazarf is running in.
    /// </summary>
    public enum MegazarfMode
    {
        /// <summary>
        /// None is the default value.
        /// </summary>
        None,
        Import,
        ExportFromExistingEnvironment,
        ExportFromSelection,
        /// <summary>A megazarf of documentation only (the documentation step creates the environment).</summary>
        DocumentationOnly,
        // Names other files use for the same modes.
        Disabled = None,
        Mode_NONE = None,
        Drop = ExportFromSelection,
        BuildFromChecklist = ExportFromSelection,
        Export = ExportFromSelection,
        Active = Import,
        Force = Import
    }

    /// <summary>
    /// Provides basic information about the nature of the application,
    /// such as a locked environment, interactive mode, and current 
    /// environment path.
    /// </summary>
    public interface IApplicationContext
    {

        /// <summary>Gets the current state of megazarf.</summary>
        MegazarfMode MegazarfMode { get; set; }

        /// <summary>
        /// Network proxy enabled or disabled
        /// </summary>
        bool NetworkProxyEnabled { get; set; }

        /// <summary>
        /// IsUnsafe has no description here; its meaning depends on the implementation.
        /// </summary>
        bool IsUnsafe { get; set; }

        List<string> SupportedLanguages { get; }

        string SelectedLanguage { get; set; }

        IMugenSettings Settings { get; }

        /// <summary>
        /// Exit code the application returns when it ends.
        /// </summary>
        int ApplicationReturnCode { get; set; }

        /// <summary>
        /// The command-line arguments, kept as a settable list.
        /// </summary>
        List<string> CommandLineParameters { get; set; }

        /// <summary>
        /// Returns true when the C2Client is running in a command line terminal.
        /// </summary>
        bool IsCommandLine { get; }

        /// <summary>
        /// Indicates internal debugging settings enabled.
        /// </summary>
        bool IsInternal { get; }

        // BEGIN: Moved Destination

        /// <summary>
        /// URIs of the environment server.
        /// </summary>
        Dictionary<string, ServerConfiguration> LocationBaseUriMapping { get; set; }

        /// <summary>
        /// If users are able to select the latest SDK version.
        /// </summary>
        bool SelectLatestSdk { get; set; }

        /// <summary>
        /// Return true if we are shutting down, false otherwise.
        /// </summary>
        bool IsShuttingDown { get; set; }

        //END: Moved Destination

        /// <summary>
        /// This will get raised when the UICulture is changed.
        /// </summary>
        event EventHandler UICultureChanged;


        // The order of Auto Accept License is important because it can be set from command line and later be overwritten in Settings
        bool AutoAcceptLicenseTerms { get; set; }


        /// <summary>
        /// The container and event aggregator are exposed here for other code to use.
        /// </summary>
        IUnityContainer Services { get; }
        IEventAggregator Events { get; }
    }


}
