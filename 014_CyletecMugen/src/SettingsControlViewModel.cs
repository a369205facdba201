/*
 * Shows the settings popup, with one tab per settings module supplied by TabMaker and with Cancel
 * and Save buttons. The constructor takes each tab's settings interface into
 * _moduleSettingsInterfaces in tab order, so index i there means tab i and SelectedIndex.
 * InitializeSettingsPanels loads the enabled modules and picks the tab to show. Cancel unloads the
 * enabled modules without saving. Save validates every enabled module before it saves or unloads
 * any of them, and the popup stays open if one fails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.PackageGroupInterfaces;
using PopupResult = Cyletec.NDI.UI.Dialogs.PopupResult;

namespace Cyletec.Mugen
{
    public class SettingsControlViewModel : Popup
    {
        /// <summary>
        /// Matches ModuleSettingsTabs position for position; InitializeSettingsPanels tolerates
        /// null entries here.
        /// </summary>
        readonly IList<IMugenTabModuleSettings> _moduleSettingsInterfaces;
        IList<MugenTabModuleSettingsContent> _moduleSettingsTabs;
        ICommand _CancelSettingsDialog;
        ICommand _SaveSettings;

        public SettingsControlViewModel()
        {
            // The tabs must be set before the next line, which projects the interfaces from them.
            ModuleSettingsTabs = TabMaker.Singleton.CreateSettingsTabs();
            _moduleSettingsInterfaces = ModuleSettingsTabs.Select(mt => mt.SettingsInterface).ToList();

            Buttons.Add(new PopupButton(Localization.InstallerViewModel_Cancel, CancelSettingsDialog, false) { IsSecondary = true });
            Buttons.Add(new PopupButton(Localization.InstallerDesktopView_Save, SaveSettings, true));
            Title = Localization.Labels_Settings;
            // The first tab is shown until InitializeSettingsPanels picks one.
            SelectedIndex = 0;
        }

        /// <summary>
        /// Loads every enabled module and selects the first one that asked for focus. For example,
        /// with module 0 disabled, 1 enabled with no request, and 2 and 3 enabled and both
        /// requesting focus, modules 1, 2 and 3 are loaded, SelectedIndex becomes 2, and only
        /// module 2 is told its request succeeded. With no request at all, SelectedIndex is 0.
        /// </summary>
        public void InitializeSettingsPanels()
        {
            int selectedIndex = 0;
            bool panelLoaded = false;
            if (_moduleSettingsInterfaces != null)
            {
                for (int i = 0; i < _moduleSettingsInterfaces.Count; i++)
                {
                    IMugenTabModuleSettings moduleSettingsInterface = _moduleSettingsInterfaces[i];
                    if (moduleSettingsInterface != null && moduleSettingsInterface.IsEnabled)
                    {
                        moduleSettingsInterface.Load();
                        if (moduleSettingsInterface.FocusRequested && !panelLoaded)
                        {
                            panelLoaded = true;
                            selectedIndex = i;
                        }
                    }
                }
            }

            if (panelLoaded)
            {
                // Runs only when a request was found, so selectedIndex points at an enabled,
                // loaded module.
                _moduleSettingsInterfaces[selectedIndex].SetFocusRequestSuccessful();
            }

            // SelectedIndex is a plain auto-property and raises no change notification.
            SelectedIndex = selectedIndex;
        }

        public override string ToString()
        {
            // Data holds only the title, so this gives "Title: " followed by the title.
            return string.Join(",", Data.Select(d => d.Key + ": " + d.Value));
        }

        public override IDictionary<string, string> Data
        {
            // A new dictionary is built on each read.
            get { return new Dictionary<string, string>
            {
                { "Title", Title }
            };}
        }

        public int SelectedIndex
        {
            get;
            set;
        }

        public IList<MugenTabModuleSettingsContent> ModuleSettingsTabs
        {
            get { return _moduleSettingsTabs; }
            private set
            {
                // This check stops PropertyChanged from firing when the same list instance is
                // assigned again.
                if (_moduleSettingsTabs == value)
                {
                    return;
                }
                _moduleSettingsTabs = value;
                OnPropertyChanged();
            }
        }

        public ICommand CancelSettingsDialog
        {
            get
            {
                // The command is created on first read, and later reads return that same instance.
                if (_CancelSettingsDialog == null)
                {
                    _CancelSettingsDialog = new RelayCommand(CancelAppSettingsAndClose);
                }
                return _CancelSettingsDialog;
            }
        }

        public ICommand SaveSettings
        {
            get
            {
                if (_SaveSettings == null)
                {
                    _SaveSettings = new RelayCommand(SaveAppSettingsAndClose);
                }
                return _SaveSettings;
            }
        }

        /// <summary>
        /// Enabled modules are unloaded without being saved.
        /// </summary>
        void CancelAppSettingsAndClose()
        {
            foreach (IMugenTabModuleSettings moduleSettingsInterface in _moduleSettingsInterfaces)
            {
                if (moduleSettingsInterface.IsEnabled)
                {
                    moduleSettingsInterface.Unload();
                }
            }

            Close(PopupResult.Cancel);
        }

        /// <summary>
        /// Runs two passes so that nothing is saved unless every enabled module validates.
        /// </summary>
        async void SaveAppSettingsAndClose()
        {
            foreach (IMugenTabModuleSettings moduleSettingsInterface in _moduleSettingsInterfaces)
            {
                if (moduleSettingsInterface.IsEnabled)
                {
                    // The method stops at the first failed validation. Later modules are not
                    // validated, nothing is saved or unloaded, and the popup stays open.
                    if (!await moduleSettingsInterface.ValidateModuleSettings())
                    {
                        return;
                    }
                }
            }

            // This pass runs only after all enabled modules have validated.
            foreach (IMugenTabModuleSettings moduleSettingsInterface in _moduleSettingsInterfaces)
            {
                if (moduleSettingsInterface.IsEnabled)
                {
                    moduleSettingsInterface.SaveModuleSettings();
                    moduleSettingsInterface.Unload();
                }
            }

            Close(PopupResult.OK);
        }
    }
}
