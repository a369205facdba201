using Microsoft.Practices.Unity;
using System.ComponentModel.Composition;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Defines the module which will be allowed into the MEF managed collection object. 
    /// </summary>
    /// <remarks>
    /// This is what defines a "Tab" in the Mugen Official Installer application.
    /// </remarks>
    [InheritedExport(typeof(IMugenTabModule))]
    public interface IMugenTabModule
    {
        #region Plugin UI Properties
        /// <summary>
        /// Title header for the MUGEN Tab.
        /// </summary>
        string TabHeader { get; }

        /// <summary>
        /// Detailed tooltip description of the MUGEN plugin tab.
        /// </summary>
        string TabDescription { get; }

        /// <summary>
        /// An application relative path to an image file that will be used as the plugin tab image display.
        /// </summary>
        string TabIconPath { get; }

        /// <summary>
        /// Defines a 1-index based ordering of each of the tabs.
        /// </summary>
        /// <remarks>
        /// Reserved ordering values:
        ///     0 - Automatically enumerate wherever it shows up in the list.
        ///     1 - Reserved for the Add device tab.
        ///     9999.. & Above - Reserved for the About tab and other run of the mill tabs.
        /// </remarks>
        uint TabPreferredOrder { get; }
        #endregion

        /// <summary>
        /// Receives the shared application state, container and object creator; tab and settings
        /// content are created from the other members of this interface.
        /// </summary>
        void InitializeModule(IUIApplicationState AppState, IUnityContainer UnityContainer, IObjectCreator ObjCreator);
        void ShutdownModule();

        /// <summary>
        /// This creates the UI content for a given module, along with binding it to the view, as per WPF and MVVM
        /// concepts.
        /// </summary>
        StateMachineViewModelBase CreateTabContent();

        /// <summary>
        /// Creates the MUGEN specific module settings that lives at the module level and persists between the application calls.
        /// </summary>
        MugenTabModuleSettingsContent CreateSettingsContent();

        /// <summary>
        /// Given an intial UI state, initialize the VM into a SM (state machine) object
        /// </summary>
        StateMachineViewModelBase StartOnNode();
    }

    /// <summary>
    /// An object that will allow us to pull MUGEN setting content onto each one of the plugin tabs.
    /// </summary>
    public interface IMugenTabModuleSettings
    {
        /// <summary>
        /// Sets an atomic true the flag that focus change has been requested
        /// </summary>
        void SetFocusRequestSuccessful();

        /// <summary>
        /// Checks an atomic bool flag if anyone has requested to change focus to the current module.
        /// </summary>
        bool FocusRequested { get; }

        /// <summary>
        /// When a module looses focus as being the focal point of user attention.
        /// </summary>
        void Unload();

        /// <summary>
        /// When a module gains focus as being the focal point of user attention. Unload and Load are guaranteed to be called 
        /// at least once each.
        /// </summary>
        void Load();

        /// <summary>
        /// [Asynchronous] Checks if the current environmental settings are still valid. 
        /// </summary>
        /// <remarks>
        /// This is called prior to each time we allow the user to save MUGEN settings. This function will be checked
        /// for each of the modules to potentially veto the installer settings save operation.
        /// </remarks>
        System.Threading.Tasks.Task<bool> ValidateModuleSettings();

        /// <summary>
        /// Saves the settings associated with the current plugin.
        /// </summary>
        void SaveModuleSettings();

        /// <summary>
        /// Whether or not the plugin is enabled (as specified in the MUGEN settings).
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Provides a tooltip message in case the plugin is disabled/ for the title
        /// </summary>
        string ToolTip { get; }
    }
}
