/*
 * Base for wizard nodes that hold the installer state and restart the wizard when certain
 * application-wide settings change. The constructor rejects a null state. OnNodeEntered subscribes
 * to the settings-changed event and OnNodeExit unsubscribes, so only an entered node reacts. A
 * change to the user name, server or manifest language sends the parent state machine back to its
 * start.
 */
namespace Cyletec.Mugen
{
    using System;

    public abstract class InstallerWizardControlViewModelBase : WizardControlViewModelBase
    {
        [TelemetryIgnore]
        protected IInstallerState InstallerState { get; set; }

        public InstallerWizardControlViewModelBase(IInstallerState InstallerState)
        {
            if(InstallerState == null)
            {
                throw new ArgumentNullException(nameof(InstallerState));
            }
            this.InstallerState = InstallerState;
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            AppContext.Settings.ApplicationWideSettingChanged += Settings_ApplicationWideSettingChanged;
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);
            AppContext.Settings.ApplicationWideSettingChanged -= Settings_ApplicationWideSettingChanged;
        }

        private void Settings_ApplicationWideSettingChanged(object sender, ChangedSettingEventArgs e)
        {
            // Setting names are matched exactly and case-sensitively, and any other setting is
            // ignored.
            if (e.SettingName.Equals("UserName") ||
                e.SettingName.Equals("Server") ||
                e.SettingName.Equals("SelectedManifestLanguage"))
            {
                ParentStateMachine.StartOver();
            }
        }
    }
}
