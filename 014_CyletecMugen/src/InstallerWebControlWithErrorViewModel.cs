using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Navigation;
using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Base WebControlWithErrorViewModel which adds the necessary Event handlers so the _InstallerState is correctly updated if the user changes the settings
    /// </summary>
    public abstract class InstallerWebControlWithErrorViewModel : WebControlWithErrorViewModel
    {
        /// <summary>
        /// Reference on to the InstallerState
        /// </summary>
        protected InstallerState _InstallerState { get; set; }

        /// <summary>
        /// Constructor of InstallerWebControlWithErrorViewModel
        /// </summary>
        /// <param name="InstallerState">Reference to InstallerState in use</param>
        /// <param name="state">Reference to IUIApplicationState</param>
        /// <param name="startUrl">URL to start with</param>
        public InstallerWebControlWithErrorViewModel(InstallerState InstallerState, IUIApplicationState state, string startUrl)
            : base(state, startUrl)
        {
            if (InstallerState == null)
            {
                throw new ArgumentNullException("InstallerState");
            }
            _InstallerState = InstallerState;
        }
        /// <summary>
        /// If there are changes in the settings, the InstallerState is updated too
        /// </summary>
        /// <param name="e">Event arguments</param>
        void Settings_ApplicationWideSettingChanged(object sender, NDI.ConnectivityInterfaces.ChangedSettingEventArgs e)
        {
            // This mirrors the non-web base class, but this class does not handle the engine's
            // AuthenticationRequired event.
            if (e.SettingName.Equals("UserName")
                || e.SettingName.Equals("Server")
                || e.SettingName.Equals("SelectedManifestLanguage"))
            {
                _InstallerState.UserName = _appState.Settings.GetSettingValue("UserName");
                _InstallerState.FriendlyLocation = _appState.Settings.GetSettingValue("Server");
                ParentStateMachine.StartOver();
            }
        }

        /// <summary>
        /// Gets called, when the Node gets entered
        /// </summary>
        /// <param name="direction">Direction we want to go with entering the Node</param>
        public override void OnNodeEntered(Cyletec.NDI.UI.Navigation.WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            // The subscription is kept only while the node is active. OnNodeExit removes it so
            // that an inactive page cannot restart the wizard.
            _appState.Settings.ApplicationWideSettingChanged += Settings_ApplicationWideSettingChanged;
        }
        /// <summary>
        /// Gets called, when the Node gets exited
        /// </summary>
        /// <param name="direction">Direction we want to go with exiting the Node</param>
        public override void OnNodeExit(Cyletec.NDI.UI.Navigation.WizardDirection direction)
        {
            base.OnNodeExit(direction);
            _appState.Settings.ApplicationWideSettingChanged -= Settings_ApplicationWideSettingChanged;
        }
    }
}
