/*
 * View model for the connect-to-server dialog. It holds the server choice, user name, password and
 * remember-credentials flag, loads their saved values at construction and creates a session on
 * connect. ConnectAsync drives the IsConnecting, IsConnected, ShowBusyIndicator and _isCancelling
 * flags. It either returns a PopupResult or, when throwErrors is set, rethrows; an HTTP 407
 * response leads to a proxy credentials prompt and a retry. Close with OK persists the server and
 * user name and sets the session manager's current session. Cancel during a connection only sets a
 * flag that ConnectAsync handles. In login mode, the finally block of every ConnectAsync call
 * shuts the host down.
 */
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Windows;

namespace Cyletec.Mugen
{
    public class AuthenticationPopup : StandardPopup, IAuthenticationPopup
    {
        /// <summary>
        /// Settings key for the persisted flag; it is also passed to SetProperty by
        /// RememberCredentials.
        /// </summary>
        private const string RememberCredentialsSetting = "RememberCredentials";

        private bool _showBusyIndicator = false;
        private bool _isConnecting = false;
        private bool _isConnected = false;
        /// <summary>
        /// Set by Cancel while a connection runs; ConnectAsync reads it after the session is
        /// created and resets it in finally.
        /// </summary>
        private bool _isCancelling = false;
        private string _userName;
        private SecureString _password;
        private ServerConfiguration _selectedServer;
        private readonly IApplicationContext _applicationState;
        private readonly ISessionManager _sessionFactory;
        private readonly IACManager _accountManager;
        private readonly IMessageDispatcher _messageDispatcher;
        private readonly IPopupManager _popupManager;
        private bool _rememberCredentials;

        public IEnumerable<ServerConfiguration> Servers
        {
            // Returns a new list of the configured servers on each read, built from the mapping's
            // values.
            get { return _applicationState.LocationBaseUriMapping.Values.ToList(); }
        }

        public ServerConfiguration SelectedServer
        {
            get { return _selectedServer; }
            set
            {
                // ShowPassword is re-announced only when the server actually changes, because it
                // depends on the server's authentication mode.
                if (SetProperty(ref _selectedServer, value))
                {
                    OnPropertyChanged("ShowPassword");
                }
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                SetProperty(ref _userName, value);
                // Validation runs on every assignment, so OnValidate's character check updates the
                // errors immediately.
                base.Validate();
            }
        }

        public SecureString Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public bool RememberCredentials
        {
            get { return _rememberCredentials; }
            set { SetProperty(ref _rememberCredentials, value, RememberCredentialsSetting); }
        }

        public bool ShowBusyIndicator
        {
            get { return _showBusyIndicator; }
            set { SetProperty(ref _showBusyIndicator, value); }
        }

        public bool ShowPassword
        {
            get
            {
                // True when no server is chosen or its mode is ReferenceServerV1, OAuthEx or
                // DeathRay1; every other mode hides the password.
                if (SelectedServer == null || 
                SelectedServer.AuthenticationMode == AuthenticationMode.ReferenceServerV1 ||
                SelectedServer.AuthenticationMode == AuthenticationMode.OAuthEx ||
                SelectedServer.AuthenticationMode == AuthenticationMode.DeathRay1)
                {
                    return true;
                }
                else return false;
            }
        }

        public bool IsConnecting
        {
            get { return _isConnecting; }
            set
            {
                // The Connect button's CanExecute reads this flag, so command state is refreshed
                // after each change.
                SetProperty(ref _isConnecting, value);
                //update AsyncRelayCommand
                RelayCommand.RefreshCanExecuteChanged();
            }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set { SetProperty(ref _isConnected, value); }
        }

        public ISession Session { get; private set; }

        public IList<ICredentials> CredentialList
        {
            get
            {
                // Never returns null: when the current user has no credentials, a new empty list
                // is returned.
                if (_accountManager.CurrentUser.CredentialList == null || _accountManager.CurrentUser.CredentialList.Count == 0)
                    return new List<ICredentials>();
                else
                    return _accountManager.CurrentUser.CredentialList;
            }
        }

        public Exception FailureReason { get; set; }

        public AuthenticationPopup(ISessionManager sessionFactory, IApplicationContext applicationState, IACManager accountManager,
            IMessageDispatcher messageDispatcher, IPopupManager popupManager)
        {
            Title = Localization.Dialog_ConnectToServer;
            _sessionFactory = sessionFactory;
            _applicationState = applicationState;
            _accountManager = accountManager;
            _messageDispatcher = messageDispatcher;
            _popupManager = popupManager;

            // Set up buttons
            Buttons.Add(new PopupButton(Localization.InstallerViewModel_Cancel, new RelayCommand(() => Cancel()), false){ IsSecondary = true});
            // Connect is disabled while IsConnecting is true; the IsConnecting setter refreshes
            // this.
            Buttons.Add(new PopupButton(Localization.Labels_Connect, new AsyncRelayCommand(() => ConnectAsync(), () => !IsConnecting), true));

            // Load settings from disk
            LoadSettings();
        }

        /// <summary>
        /// Cancel connection opearation in progress...
        /// </summary>
        public void Cancel()
        {
            // Outside a connection the dialog closes at once. During one, only the flag is set,
            // and ConnectAsync completes the cancel in its finally block.
            if (!_isConnecting)
            {
                Close(PopupResult.Cancel);
            }
            else
            {
                _isCancelling = true;
            }
        }

        public async System.Threading.Tasks.Task<PopupResult> ConnectAsync(bool throwErrors = false)
        {
            // Cleared at the start so a previous attempt's failure does not linger.
            FailureReason = null;
            ShowBusyIndicator = true;
            IsConnecting = true;
            IsConnected = false;
            try
            {
                // Validation errors, such as invalid user name characters, stop the attempt with
                // Cancel; the finally block still runs.
                if (HasErrors)
                    return PopupResult.Cancel;

                // Create the session instance
                var sessionTask = CreateSessionAsync();
                var session = await sessionTask;

                // Cancel was requested while the session was being created, so it is not stored in
                // Session, and finally closes the dialog with Cancel.
                if (_isCancelling)
                    return PopupResult.Cancel;
                else
                {
                    _applicationState.SelectLatestSdk = SelectedServer.SelectLatestSdk;
                    if (RememberCredentials)
                    {
                        // The credentials saved here come from the session's server, not from the
                        // dialog fields.
                        session.Server.MugenCredentials.SaveToDisk();
                    }
                    // Persisted on every success, whether or not credentials were saved, so
                    // LoadSettings restores the choice next time.
                    _applicationState.Settings.AddOrUpdateSetting(RememberCredentialsSetting, RememberCredentials);  
                    Session = session;
                    IsConnected = true;
                    // Close(OK) persists the server and user name and sets the session manager's
                    // current session to Session.
                    Close(PopupResult.OK);

                    return PopupResult.OK;
                }
            }
            catch (OperationCanceledException)
            {
                // Logging in was cancelled, do nothing here
            }
            catch (WebException wex)
            {
                // With throwErrors the WebException is rethrown unchanged. Otherwise it is handled
                // unless a cancel is pending, with 407 treated separately.
                if (!throwErrors && !_isCancelling)
                {
                    var response = wex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        // Proxy authentication is required, so the user is asked for proxy
                        // credentials and ConnectAsync is retried recursively with the same
                        // throwErrors.
                        var credentialsPopup = new CredentialsPopup()
                        {
                            Title = Localization.Titles_ProxyAuthRequired
                        };

                        var popupResult = await _popupManager.Show(credentialsPopup);

                        if (popupResult == PopupResult.OK)
                        {
                            // Assigned before the retry so that the new request can use these
                            // proxy credentials.
                            Proxy.Credentials = new NetworkCredential(credentialsPopup.UserName, credentialsPopup.Password);
                            popupResult = await ConnectAsync(throwErrors);

                            if (popupResult == PopupResult.OK)
                            {
                                // The retry's outcome decides whether proxy use is recorded as
                                // enabled. A non-OK credentials prompt is returned as is, with no
                                // retry and no settings change.
                                _applicationState.Settings.AddOrUpdateSetting("NetworkProxyEnabled", "true");
                            }
                            else
                            {
                                _applicationState.Settings.AddOrUpdateSetting("NetworkProxyEnabled", "false");
                            }
                        }
                        return popupResult;
                    }
                    else
                    {
                        // Any other web error is shown to the user, and the method falls through
                        // to return Cancel.
                        await _messageDispatcher.ShowError(wex);
                    }
                }
                else if (throwErrors)
                {
                    // re-throw exception
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Only non-web failures are recorded; a WebException leaves FailureReason null.
                FailureReason = ex;
                if (!throwErrors && !_isCancelling)
                {
                    await _messageDispatcher.ShowError(ex);
                }
                else if (throwErrors)
                {
                    // A failed connect with throwErrors disables auto-connect before rethrowing,
                    // so the next start does not retry automatically.
                    _applicationState.Settings.AddOrUpdateSetting(ConfigurationHelpers.AutoConnectEnabledSetting, false.ToString());
                    // re-throw exception
                    throw;
                }
            }
            finally
            {
                ShowBusyIndicator = false;
                IsConnecting = false;

                // Runs on every exit path, including success and early returns. A pending cancel
                // resets the flags, disables auto-connect and closes with Cancel.
                if (_isCancelling)
                {
                    _isCancelling = false;
                    IsConnected = false;
                    _applicationState.Settings.AddOrUpdateSetting(ConfigurationHelpers.AutoConnectEnabledSetting, false.ToString());
                    // KVR 44903
                    Close(PopupResult.Cancel);
                }

                // Login mode is a one-shot run: the app is marked as shutting down and exits with
                // 0 when connected, -1 otherwise.
                if (_applicationState.Settings.GetSettingValue(ConfigurationHelpers.LOGINMODE_SETTINGNAME, false))
                {
                    // KVR 46105 move code here as this makes more sense
                    // Set flag for "silent mode"
                    _applicationState.IsShuttingDown = true;
                    if (IsConnected)
                    {
                        WpfHost.Shutdown(0);
                    }
                    else
                    {
                        WpfHost.Shutdown(-1);
                    }
                }
            }
            // Reached after handled exceptions (cancelled operation, errors shown to the user),
            // all of which count as Cancel.
            return PopupResult.Cancel;
        }

        public async System.Threading.Tasks.Task<ISession> CreateSessionAsync()
        {
            // Spin up the new session
            var session = _sessionFactory.CreateSession();
            // Starts the session with the dialog's current server, user name and password. Any
            // exception propagates to ConnectAsync's handlers.
            await session.StartAsync(SelectedServer, UserName, Password);
            // Also set here, so callers of CreateSessionAsync alone get SelectLatestSdk updated.
            _applicationState.SelectLatestSdk = SelectedServer.SelectLatestSdk;
            return session;
        }

        private void LoadSettings()
        {
            // Without a settings store the dialog keeps its default values.
            if (_applicationState.Settings == null)
                return;

            RememberCredentials = _applicationState.Settings.GetSettingValue(RememberCredentialsSetting, false);
            if (_applicationState.Settings.GetSettingValue(ConfigurationHelpers.LOGINMODE_SETTINGNAME, false))
            {
                // Login mode forces remembering credentials regardless of the stored flag.
                RememberCredentials = true;
            }
            if (_applicationState.Settings.ContainsSetting("UserName"))
                UserName = _applicationState.Settings.GetSettingValue("UserName");

            // Try to match a saved server with the ones found in uri-set.xml
            if (_applicationState.Settings.ContainsSetting("Server"))
            {
                var server = _applicationState.Settings.GetSettingValue("Server");
                foreach (var srv in Servers)
                {
                    if (srv.Name == server)
                    {
                        // The backing field is set directly, so no change notification or
                        // ShowPassword refresh happens here.
                        _selectedServer = srv;
                        break;
                    }
                }
            }

            if (RememberCredentials && SelectedServer != null)
            {
                var credentialList = CredentialList;
                if (credentialList != null && credentialList.Count > 0)
                {
                    // Reverse then FirstOrDefault picks the last entry in list order that matches
                    // both the user name and the server URI.
                    var credentials = credentialList.Reverse().FirstOrDefault((cred) => (cred.user == UserName) && SelectedServer.Uri.Equals(cred.location));
                    if (credentials != null)
                    {
                        Password = credentials.password;
                        // Proxy credentials are applied only when proxy use is enabled and the
                        // saved entry has both a proxy user and a proxy password; otherwise they
                        // are cleared.
                        if (_applicationState.Settings.GetSettingValue("NetworkProxyEnabled", false) &&
                            !string.IsNullOrWhiteSpace(credentials.ProxyUser) &&
                            credentials.ProxyPassword != null)
                        {
                            Proxy.Credentials = new NetworkCredential(credentials.ProxyUser, credentials.ProxyPassword);
                        }
                        else
                        {
                            Proxy.Credentials = null;
                        }
                    }
                }
            }
        }

        public override void Close(PopupResult result)
        {
            // Only an OK close persists the server and user name and hands Session to the session
            // manager; other results just close the dialog.
            if (result == PopupResult.OK)
            {
                if (_applicationState.Settings != null)
                {
                    if (SelectedServer != null)
                    {
                        _applicationState.Settings.AddOrUpdateSetting("Server", SelectedServer.Name);
                    }
                    // Saved even when UserName is empty or null.
                    _applicationState.Settings.AddOrUpdateSetting("UserName", UserName);
                }
                _sessionFactory.Current = Session;
            }
            base.Close(result);
        }

        /// <summary>
        /// Restricts user names to letters, digits, underscores and dots.
        /// </summary>
        /// <returns>A dictionary of validation errors.</returns>
        protected override IDictionary<string, string> OnValidate()
        {
            // Starts from the base class's errors and adds or overwrites a UserName entry.
            IDictionary<string, string> baseValidationErrors = base.OnValidate();

            // Now check internal properties
            if (!string.IsNullOrEmpty(UserName))
            {
                List<char> invalidNamingCharacters = new List<char>();

                foreach (char c in UserName)
                {
                    // char.IsLetterOrDigit accepts Unicode letters and digits, plus underscore and
                    // dot. Example: "john.doe_1" passes, while "john doe!" collects ' ' and '!'.
                    if (!char.IsLetterOrDigit(c) && c != '_' && c != '.')
                    {
                        invalidNamingCharacters.Add(c);
                    }
                }

                if (invalidNamingCharacters.Any())
                {
                    // Duplicates are removed, so "a!!b" reports '!' once, and a single distinct
                    // character uses the singular message.
                    invalidNamingCharacters = invalidNamingCharacters.Distinct().ToList();
                    baseValidationErrors["UserName"] = (invalidNamingCharacters.Count == 1)
                    ? string.Format(Localization.Errors_InvalidUserNameCharacter, invalidNamingCharacters[0])
                    : string.Format(Localization.Errors_InvalidUserNameCharacters, string.Join(",", invalidNamingCharacters));
                }
            }
            return baseValidationErrors;
        }
    }
}
