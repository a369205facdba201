using System.Windows;
using Microsoft.Practices.Unity;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Base application tab module
    /// </summary>
    public class ApplicationTabModule : IMugenTabModule
    {
        #region Member Variables

        /// <summary>
        /// The application settings control name
        /// </summary>
        private readonly string APP_SETTINGS_CONTROL_NAME = "Cyletec.Mugen.ApplicationSettingsControl";

        #endregion Member Variables

        #region Properties

        /// <summary>
        /// The application state
        /// </summary>
        private IUIApplicationState AppState { get; set; }

        /// <summary>
        /// The object creator used to create controls by name
        /// </summary>
        private IObjectCreator ObjCreator { get; set; }

        /// <summary>
        /// The tab description
        /// </summary>
        public string TabDescription
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The tab header
        /// </summary>
        public string TabHeader
        {
            get
            {
                return Localization.InstallerDesktopView_ApplicationTabHeader;
            }
        }

        /// <summary>
        /// The tab icon path
        /// </summary>
        public string TabIconPath
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The preferred tab order multiplier
        /// </summary>
        public uint TabPreferredOrder
        {
            get
            {
                // Zero is the smallest value a uint can take.
                return 0;
            }
        }

        #endregion Properties

        #region IMugenTabModule

        /// <summary>
        /// Initializes the module.
        /// </summary>
        /// <param name="unityContainer">The unity container.</param>
        public void InitializeModule(IUnityContainer unityContainer)
        {
            // Both services are resolved here and nothing else sets them, so CreateSettingsContent
            // must not run before InitializeModule or ObjCreator is still null.
            AppState = unityContainer.Resolve<IUIApplicationState>();
            ObjCreator = unityContainer.Resolve<IObjectCreator>();
        }

        /// <summary>
        /// Shutdowns the module.
        /// </summary>
        public void ShutdownModule()
        {
        }

        /// <summary>
        /// Creates the tab content.
        /// </summary>
        /// <returns></returns>
        public StateMachineViewModelBase CreateTabContent()
        {
            // app tab content has no actions so don't bother
            return null;
        }

        /// <summary>
        /// Creates the settings content.
        /// </summary>
        /// <returns>The control to use as the tab settings content</returns>
        public MugenTabModuleSettingsContent CreateSettingsContent()
        {
            // The control is created by name at runtime, so this file has no compile-time link to
            // its type; the "as" cast yields null when nothing is created or the object is not a
            // FrameworkElement.
            FrameworkElement e = ObjCreator.CreateObjectByName(APP_SETTINGS_CONTROL_NAME) as FrameworkElement;
            // A missing or wrong-typed control throws instead of returning null, so callers always
            // get a usable settings element or an exception.
            if (e == null)
            {
                throw new MugenException(Localization.InstallerViewModel_UnableToCreateAppSettings);
            }

            // A new view model over the shared application state is built on every call, so
            // repeated calls give separate controls bound to the same state.
            ApplicationSettingsViewModel viewmodel = new ApplicationSettingsViewModel(AppState);

            // The binding has to be in place on the element before it is handed back in the
            // settings content.
            e.DataContext = viewmodel;

            return new MugenTabModuleSettingsContent(e, viewmodel, TabHeader);
        }

        /// <summary>
        /// Starts on the node.
        /// </summary>
        /// <returns>The viewmodel as the start node. This is used by state management</returns>
        public StateMachineViewModelBase StartOnNode()
        {
            // app tab content has no actions so don't bother
            return null;
        }

        #endregion IMugenTabModule
    }
}
