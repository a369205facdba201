using Cyletec.NDI.UI.Dialogs;
using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Base ControlWithErrorViewModel which adds the necessary Event handlers so the _InstallerState is correctly updated if the user changes the settings
    /// </summary>
    public abstract class InstallerControlWithErrorViewModel : ControlWithErrorViewModel
    {
        /// <summary>
        /// Reference on to the InstallerState
        /// </summary>
        protected InstallerState _InstallerState { get; set; }
        /// <summary>
        /// Event to be subscribed on, to get notified when a re-authentication is not possible
        /// </summary>
        public event Action UnableToReAuthenticate;
        /// <summary>
        /// _syncLock is not used in any of the code shown in this class.
        /// </summary>
        object _syncLock = new object();

        /// <summary>
        /// Constructor of InstallerControlWithErrorViewModel
        /// </summary>
        /// <param name="InstallerState">Reference to InstallerState in use</param>
        /// <param name="state">Reference to IUIApplicationState</param>
        public InstallerControlWithErrorViewModel(InstallerState InstallerState, IUIApplicationState state)
            : base(state)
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
            // Any change to these settings refreshes the user and server taken from settings and
            // restarts the wizard from the beginning. A change to SelectedManifestLanguage alone
            // also triggers the restart.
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
        public override void OnNodeEntered(Cyletec.NDI.UI.Navigation.WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            // Handlers are attached only while this node is active and detached in OnNodeExit, so
            // a node that has been left never restarts the wizard or re-authenticates.
            _appState.Settings.ApplicationWideSettingChanged += Settings_ApplicationWideSettingChanged;
            _InstallerState.InstallerEngine.AuthenticationRequired += _engine_AuthenticationRequired;
        }
        
        /// <summary>
        /// Gets called, when the Node gets exited
        /// </summary>
        /// <param name="direction">Direction we want to go with exiting the Node</param>
        public override void OnNodeExit(Cyletec.NDI.UI.Navigation.WizardDirection direction)
        {
            base.OnNodeExit(direction);
            _appState.Settings.ApplicationWideSettingChanged -= Settings_ApplicationWideSettingChanged;
            _InstallerState.InstallerEngine.AuthenticationRequired -= _engine_AuthenticationRequired;
        }
        void _engine_AuthenticationRequired(Cyletec.NDI.AccountManagerInterfaces.AuthenticationRequiredEventArgs args)
        {
            if (args.ServerInfo != null)
            {
                if (args.ServerInfo.Mode == AuthenticationMode.Token || args.ServerInfo.Mode == AuthenticationMode.Credentials)
                {
                    // The engine event may be raised off the UI thread. Re-authentication is
                    // therefore queued on the WPF dispatcher and not run inline.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        AuthenticationHelper.NodeReauthenticator(this, _InstallerState, args);
                    }));
                    return;
                }
            }
            // Servers whose mode is neither Token nor Credentials, and events without server info,
            // cannot re-authenticate and only raise this event.
            if (UnableToReAuthenticate != null)
            {
                UnableToReAuthenticate();
            }
        }
    }
}
