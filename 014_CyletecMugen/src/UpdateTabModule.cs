/*
 * A tab module that contributes only a settings page. CreateTabContent and StartOnNode return
 * null, so TabMaker.CreateTabs adds no tab for it. InitializeModule must run first to resolve the
 * IObjectCreator that CreateSettingsContent uses. That method builds the control by its type name
 * and sets a new view model as its DataContext.
 */
using Microsoft.Practices.Unity;
using Cyletec.NDI.Localization;

namespace Cyletec.Mugen
{
    public class UpdateTabModule : IMugenTabModule
    {
        private readonly string UPDATE_SETTINGS_CONTROL_NAME = "Cyletec.Mugen.UpdateSettingsControl";


        private IObjectCreator ObjCreator { get; set; }

        public string TabDescription
        {
            get
            {
                return string.Empty;
            }
        }

        public string TabHeader
        {
            get
            {
                return Localization.InstallerDesktopView_UpdateTabHeader;
            }
        }

        public string TabIconPath
        {
            get
            {
                return string.Empty;
            }
        }

        public uint TabPreferredOrder
        {
            get
            {
                // Sorted by this value against other modules; it comes after any module with a
                // lower number.
                return 2u;
            }
        }

        public void InitializeModule(IUnityContainer unityContainer)
        {
            //Resolve injections
            ObjCreator = unityContainer.Resolve<IObjectCreator>();
        }

        public void ShutdownModule()
        {
        }

        public StateMachineViewModelBase CreateTabContent()
        {
            return null;
        }

        public MugenTabModuleSettingsContent CreateSettingsContent()
        {
            // The as-cast yields null both when nothing is created and when the object is not a
            // UserControl, and either case throws below. Calling this before InitializeModule
            // dereferences a null ObjCreator.
            var settingsControl = ObjCreator.CreateObjectByName(UPDATE_SETTINGS_CONTROL_NAME) as System.Windows.Controls.UserControl;
            if (settingsControl == null)
            {
                throw new MugenException(Localization.InstallerViewModel_UnableToCreateAppSettings);
            }

            var settingsViewModel = new UpdateSettingsViewModel();

            settingsControl.DataContext = settingsViewModel;
            return new MugenTabModuleSettingsContent(settingsControl, settingsViewModel, TabHeader);
        }

        public StateMachineViewModelBase StartOnNode()
        {
            return null;
        }
    }
}
