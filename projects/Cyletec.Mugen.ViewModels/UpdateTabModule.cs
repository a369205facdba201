/*
 * Supplies a tab module for update settings. Its constructor maps UpdateSettingsViewModel to a
 * fixed control name in the view template table and registers it in the Unity container under the
 * name "ComponentSettings". Only the header is localized; the description and icon path are empty,
 * tab content and start node come back null, and Dispose does nothing.
 */
using Cyletec.NDI.Utilities;
using System;

namespace Cyletec.Mugen
{
    public class UpdateTabModule : IMugenTabModule, IDisposable
    {
        public string           Description
        {
            get
            {
                return String.Empty;
            }
        }

        public string           Header
        {
            get
            {
                return Localization.InstallerDesktopView_UpdateTabHeader;
            }
        }

        public string           TabIconPath
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// A fixed ordering value of 2 that the host can use to place this tab among the other
        /// modules.
        /// </summary>
        public uint             TabPreferredOrder
        {
            get
            {
                return 2;
            }
        }

        private readonly string UPDATE_SETTINGS_CONTROL_NAME = "Cyletec.Mugen.UpdateSettingsControl";

        public                  UpdateTabModule(Unity.IUnityContainer unityContainer)
        {
            ViewTemplates.RegisterTemplate(typeof(UpdateSettingsViewModel), UPDATE_SETTINGS_CONTROL_NAME);
            // Because the registration is named, resolving IMugenTabModuleSettings by
            // "ComponentSettings" produces an UpdateSettingsViewModel.
            Unity.UnityContainerExtensions.RegisterType<IMugenTabModuleSettings, UpdateSettingsViewModel>(unityContainer, "ComponentSettings");
        }
        public void Dispose()
        {
        }

        public                  StateMachineViewModelBase CreateTabContent()
        {
            return null;
        }

        public                  StateMachineViewModelBase StartOnNode()
        {
            return null;
        }
    }
}
