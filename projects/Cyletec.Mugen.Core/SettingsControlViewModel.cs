/*
 * A popup that shows one settings tab per module, with Cancel and Save buttons.
 * InitializeSettingsPanels loads every enabled module and selects the first tab that asks for
 * focus. Save validates all enabled modules first, and only when every one passes does it save and
 * unload them and close with Accept. Cancel unloads the enabled modules without saving and closes
 * with Cancel.
 */
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    public class SettingsControlViewModel : StandardPopup
    {
        public SettingsControlViewModel(IEnumerable<IMugenTabModuleSettings> settings)
        {
            // ToList takes a snapshot, so later changes to the source sequence are not seen; a
            // null source stays null.
            _moduleSettingsInterfaces = settings?.ToList();
            Buttons.Add(new PopupButton(Localization.InstallerViewModel_Cancel, CancelSettingsDialog, false)
            {
                IsSecondary = true
            });
            Buttons.Add(new PopupButton(Localization.InstallerDesktopView_Save, SaveSettings, true));
            Title = Localization.Labels_Settings;
            SelectedIndex = 0;
        }

        public void InitializeSettingsPanels()
        {
            var focusIndex = 0;
            var found = false;
            if(_moduleSettingsInterfaces != null)
            {
                var i = 0;
                // i counts every entry, including null and disabled ones, so focusIndex is a
                // position in ModuleSettingsTabs. For example, [disabled, enabled, enabled and
                // asking for focus] gives focusIndex 2. If no module asks for focus, the first tab
                // (0) is selected.
                foreach (var moduleSetting in _moduleSettingsInterfaces)
                {
                    if (moduleSetting != null && moduleSetting.IsEnabled)
                    {
                        moduleSetting.Load();
                        if (moduleSetting.FocusRequested && !found)
                        {
                            found = true;
                            focusIndex = i;
                        }
                    }
                    i++;
                }
            }
            if(found)
                _moduleSettingsInterfaces.Skip(focusIndex).First().SetFocusRequestSuccessful();
            SelectedIndex = focusIndex;
        }

        public int SelectedIndex { get; set; }

        private readonly IEnumerable<IMugenTabModuleSettings> _moduleSettingsInterfaces;
        private ICommand _CancelSettingsDialog;
        public ICommand CancelSettingsDialog
        {
            get
            {
                // The command is created once on first read and reused after that.
                if (ReferenceEquals(_CancelSettingsDialog, null))
                    _CancelSettingsDialog = new RelayCommand(CancelAppSettingsAndClose);
                return _CancelSettingsDialog;
            }
        }

        private ICommand _SaveSettings;
        public ICommand SaveSettings
        {
            get
            {
                if (ReferenceEquals(_SaveSettings, null))
                    _SaveSettings = new RelayCommand(SaveAppSettingsAndClose);
                return _SaveSettings;
            }
        }

        public IEnumerable<IMugenTabModuleSettings> ModuleSettingsTabs => _moduleSettingsInterfaces;

        private void CancelAppSettingsAndClose()
        {
            foreach (var modSettings in _moduleSettingsInterfaces)
            {
                if (modSettings.IsEnabled)
                    modSettings.Unload();
            }
            Close(PopupResult.Cancel);
        }

        private async void SaveAppSettingsAndClose()
        {
            foreach (var modSettings in _moduleSettingsInterfaces)
            {
                if (modSettings.IsEnabled)
                {
                    // The first failed validation returns before any module is saved or unloaded,
                    // so the popup stays open with nothing saved.
                    if (await modSettings.ValidateModuleSettings() == false)
                        return;
                }
            }
            foreach (var modSettings in _moduleSettingsInterfaces)
            {
                if (modSettings.IsEnabled)
                {
                    modSettings.SaveModuleSettings();
                    modSettings.Unload();
                }
            }
            Close(PopupResult.Accept);
        }
    }
}
