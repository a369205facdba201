/*
 * Manages the application's sign-in state around one AuthenticationPopup view model, which holds
 * the live connection, credentials and session. Construction calls Disconnect to create a fresh
 * popup. It then shows that popup in login mode and starts a silent connect unless the
 * LOGINMODE_MEGAZARFINSTALL setting exists. SignIn, SignOut, EnsureAsync and the silent connect
 * route results through OnPopupClosed, which publishes the session to the session manager,
 * persists auto-connect and raises ConnectionChanged. The runningSilentReconnection flag, shared
 * by EnsureAsync and OnPopupClosed, mutes ConnectionChanged while EnsureAsync reconnects.
 * Disconnect replaces the Popup instance each time, so consumers must re-read Popup rather than
 * keep a reference.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Events;
using System.Linq;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Describes a connection to a build management server.
    /// </summary>
    public class Authentication : BindableBase, IAuthenticationService
    {
        /// <summary>
        /// Raised with Popup.IsConnected after a popup result is processed, and with false when
        /// Disconnect drops a live connection. It is not raised during EnsureAsync's silent
        /// reconnection.
        /// </summary>
        public event Action<bool> ConnectionChanged;

        private ICommand _signInCommand;
        private ICommand _signOutCommand;

        private IApplicationContext _applicationState;
        private AuthenticationPopup _popup;
        /// <summary>
        /// True only while EnsureAsync awaits TrySilentConnectAsync; it blocks a second
        /// reconnection and mutes ConnectionChanged.
        /// </summary>
        private volatile bool runningSilentReconnection;

        private IViewModelFactory _viewModelFactory;
        private readonly IPopupManager _popupManager;
        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// gets or sets the connection components Popup!
        /// </summary>
        public AuthenticationPopup Popup
        {
            get { return _popup; }
            set { SetProperty(ref _popup, value); }
        }

        private IMugenStateMachine StateMachine { get; set; }

        public Authentication(IApplicationContext applicationState, IViewModelFactory viewModelFactory,
            IMugenStateMachine stateMachine, IPopupManager popupManager, ISessionManager sessionManager)
        {
            _viewModelFactory = viewModelFactory;
            StateMachine = stateMachine;
            _popupManager = popupManager;
            _sessionManager = sessionManager;
            // InitializeInternally stores the application state before calling Disconnect, because
            // Disconnect throws when that state is null.
            InitializeInternally(applicationState);
        }

        private void InitializeInternally(IApplicationContext applicationState)
        {
            _applicationState = applicationState;
            // Used here to end any current session and create the first Popup; no
            // ConnectionChanged fires because the old Popup is null.
            Disconnect();
            if (applicationState.Settings.GetSettingValue(ConfigurationHelpers.LOGINMODE_SETTINGNAME, false))
            {
                // Login mode shows the popup immediately. The show task is not awaited, so
                // construction continues to the silent connect while the popup is open.
                _popupManager.Show((StandardPopup)Popup);
            }

            if (!applicationState.Settings.ContainsSetting(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL))
            {
                // Not awaited, so the constructor returns before the silent connection finishes.
                TrySilentConnectAsync();
            }
        }

        /// <summary>
        /// Show an Authentication Popup with Connect in progress!
        /// </summary>
        private async Task TrySilentConnectAsync()
        {
            // In command-line mode the silent connect is skipped entirely and nothing is logged.
            if (_applicationState.IsCommandLine) return;

            Logger.Instance.Log("TORRALIX Authentication: executing TrySilentConnectAsync...", ErrorLevel.Info);
            if (Popup.SelectedServer != null)
            {
                // An Offline server blocks auto-connect unless login mode is on.
                var forceOffline = (Popup.SelectedServer.AuthenticationMode == AuthenticationMode.Offline);
                var loginMode = _applicationState.Settings.GetSettingValue(ConfigurationHelpers.LOGINMODE_SETTINGNAME, false);
                var autoConnectEnabled =
                    _applicationState.Settings.GetSettingValue(ConfigurationHelpers.AutoConnectEnabledSetting, false);;
                // Example: login mode off, auto-connect on, server Offline: no connect. Login mode
                // on: connects even when the server is Offline. ConnectAsync(true) rethrows
                // failures instead of showing them, so exceptions leave this method.
                if (loginMode || ((autoConnectEnabled || _applicationState.IsInternal) && !forceOffline))
                    OnPopupClosed(await Popup.ConnectAsync(true));
            }
            Logger.Instance.Log("TORRALIX Authentication: TrySilentConnectAsync completed.", ErrorLevel.Info);
        }

        /// <summary>
        /// used on successful login and silent login!
        /// </summary>
        private void OnPopupClosed(PopupResult result)
        {
            // An empty property name tells bindings that every property may have changed, since
            // IsConnected, IsConnecting, UserName and Server all derive from Popup.
            base.OnPropertyChanged(string.Empty);

            // Requires both an OK result and a connected popup. The popup's session then becomes
            // the shared current session, and auto-connect is enabled for the next start.
            if (result == PopupResult.OK && Popup.IsConnected)
            {
                _sessionManager.Current = Popup.Session;
                _applicationState.Settings.AddOrUpdateSetting(ConfigurationHelpers.AutoConnectEnabledSetting, true.ToString());
            }

            // Skipped during silent reconnection, so EnsureAsync's refresh is not reported to
            // listeners as a connection change.
            if (ConnectionChanged != null && !runningSilentReconnection)
            {
                ConnectionChanged(Popup.IsConnected);
            }
        }

        public async void SignIn()
        {
            // Restart flow if necessary
            if (StateMachine.CurrentNode.RequireStartOverOnSignIn)
            {
                // Sign-in in this node restarts the workflow, so the user confirms first; No or
                // Cancel aborts before the login popup is shown.
                var result = await _popupManager.ShowMessage(Localization.Titles_SignIn, Localization.Messages_SignIn,
                    PopupButtons.YesNo, PopupIcon.Question);
                if (result == PopupResult.No || result == PopupResult.Cancel)
                    return;
            }

            // OnPopupClosed receives OK here, but it still checks Popup.IsConnected before
            // publishing the session.
            if (await _popupManager.Show(Popup) == PopupResult.OK)
            {
                OnPopupClosed(PopupResult.OK);
                _applicationState.Settings.AddOrUpdateSetting(ConfigurationHelpers.AutoConnectEnabledSetting,
                    true.ToString());

                // Re-checked after the awaits, so StartOver runs only if the node current at that
                // moment still requires it.
                if (StateMachine.CurrentNode.RequireStartOverOnSignIn)
                    await StateMachine.StartOver();
            }
        }

        public bool CanSignIn()
        {
            // Disabled while a connection attempt runs; IsConnecting returns false when Popup is
            // null.
            return !IsConnecting;
        }

        /// <summary>
        /// Disconnect from the server!
        /// </summary>
        public void Disconnect(bool keepSessionAlive = false)
        {
            // Throws if called before InitializeInternally has stored the application state.
            if (_applicationState == null)
                throw new AuthenticationException("Authentication has not been initialized.");

            // With keepSessionAlive true, the session manager's current session keeps running
            // while the popup is replaced.
            if (!keepSessionAlive)
                _sessionManager.Current?.End();

            if (Popup != null)
            {
                // Captured before Popup is cleared, so listeners are notified only when a live
                // connection is actually dropped.
                var wasConnected = Popup.IsConnected;
                Popup = null;
				if (wasConnected)
				{
					base.OnPropertyChanged(string.Empty);
					ConnectionChanged?.Invoke(false);
				}
            }

            // Create a new popup dialog
            Popup = _viewModelFactory.GetPopup<AuthenticationPopup>();
        }

        /// <summary>
        /// Calls <see cref="Disconnect"/>.
        /// </summary>
        public async Task SignOut(bool force = false)
        {
            // The confirmation appears only when all of these hold: connected, in a node that
            // restarts on sign-in, and not forced. force skips the prompt.
            if (Popup.IsConnected && 
                StateMachine != null && 
                StateMachine.CurrentNode != null && 
                StateMachine.CurrentNode.RequireStartOverOnSignIn &&
                !force)
            {
                var result = await _popupManager.ShowMessage(Localization.Titles_SignOut, Localization.Messages_SignOut,
                    PopupButtons.YesNo, PopupIcon.Question);
                if (result == PopupResult.No || result == PopupResult.Cancel)
                    return;
            }

            // Disconnect ends the session and replaces the popup. Auto-connect is then turned off
            // so the next start does not reconnect silently.
            Disconnect();
            _applicationState.Settings.AddOrUpdateSetting(ConfigurationHelpers.AutoConnectEnabledSetting,
                false.ToString());

            if (StateMachine.CurrentNode != null && StateMachine.CurrentNode.RequireStartOverOnSignIn)
            {
                // Reset the workflow
                StateMachine.Flow = null;
                // Flow has just been cleared, so StartOver begins with no workflow.
                await StateMachine.StartOver();
            }
        }

        public bool CanSignOut()
        {
            return true;
        }

        /// <summary>
        /// Ensures connection opens Popup! if needed!
        /// </summary>
        public async Task<bool> EnsureAsync(bool showBusyPopup = false, bool skipReconnect = false)
        {
            // Always false at this point, so the first check reduces to Popup.IsConnected.
            var isReconnectNeeded = false;

            if (!isReconnectNeeded && Popup.IsConnected)
            {
                // Example: internal mode, connected, skipReconnect false: a silent reconnect
                // follows. Not internal and connected: returns true at once.
                if (_applicationState.IsInternal && !skipReconnect)
                {
                    Logger.Instance.Log("TORRALIX Authentication: AlwaysRefreshServerConnection mode.", ErrorLevel.Info);
                    isReconnectNeeded = true;
                }
                else
                {
                    return true;
                }
            }
            
            // try to re-establish connection
            if (isReconnectNeeded && !runningSilentReconnection)
            {
                // Show busy popup
                var busyPopup = new BusyPopup
                {
                    Title = Localization.InstallerViewModel_GettingManifest
                };

                // The flag is set inside try and cleared in finally, so a failing
                // TrySilentConnectAsync still resets it and closes the busy popup.
                try
                {
                    if (showBusyPopup)
                    {
                        // Not awaited; the busy popup stays open until busyPopup.Close in finally.
                        _popupManager.Show(busyPopup);
                    }
                    runningSilentReconnection = true;
                    await TrySilentConnectAsync();
                }
                finally
                {
                    // Hide busy popup in any case
                    busyPopup.Close();
                    runningSilentReconnection = false;
                }
            } 

            // If the popup is still not connected after any reconnect, the interactive popup is
            // shown, and only an OK result makes this method return true.
            var result = PopupResult.OK;
            if (!Popup.IsConnected)
            {
                // Open popup dialog
                result = await _popupManager.Show(Popup);
                OnPopupClosed(result);
            }
            return (result == PopupResult.OK);
        }

        public ICommand SignInCommand
        {
            get
            {
                // Created once on first access and cached; CanSignIn gates execution on
                // IsConnecting.
                return _signInCommand ?? (_signInCommand = new RelayCommand(SignIn, CanSignIn));
            }
        }

        public ICommand SignOutCommand
        {
            get
            {
                // Awaits SignOut with force false, so the confirmation prompt can appear.
                return _signOutCommand ?? (_signOutCommand = new RelayCommand(async () =>
                {
                    await SignOut();
                }, CanSignOut));
            }
        }

        public bool IsConnected
        {
            get
            {
                // Null check needed because Disconnect sets Popup to null before assigning the new
                // one.
                return ((Popup != null) && Popup.IsConnected);
            }
        }

        public bool IsConnecting
        {
            get
            {
                return ((Popup != null) && Popup.IsConnecting);
            }
        }

        public string UserName
        {
            get
            {
                // Returns an empty string, never null, when not connected.
                if (!IsConnected)
                    return string.Empty;
                else
                    return Popup.UserName;
            }
        }

        public string Server
        {
            get
            {
                // Returns an empty string when not connected; otherwise the selected server's
                // display name.
                if (!IsConnected)
                    return string.Empty;
                else
                    return Popup.SelectedServer.Name;
            }
        }
    }
}
