/*
 * Shows a connect-to-server popup. It first fills the server, user name and a remembered password
 * from settings and stored credentials, then checks the user name as it is typed. On Connect it
 * starts a session through the session factory. ConnectAsync runs the attempt: on a 407 proxy
 * response it asks for proxy credentials and retries, it honours a pending Cancel once the session
 * call returns, and it saves the credentials if the user chose to remember them. Close saves the
 * chosen server and user name on success and logs the screen trace that the constructor
 * registered. In login mode the application exits after an attempt.
 */
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Cyletec.Mugen
{
  public class AuthenticationPopup : Popup
  {
    private ServerConfiguration _selectedServer;
    private string _userName;
    private SecureString _password;
    private bool _showBusyIndicator;
    private bool _isConnecting;
    private bool _isConnected;
    /// <summary>
    /// Set by Cancel while a connection is in progress, because the popup cannot close mid-attempt;
    /// the finally block of ConnectAsync reads it, resets it and closes with Cancel.
    /// </summary>
    private bool _isCancelling;
    private readonly IUIApplicationState _applicationState;
    private readonly InstallerState _installerState;
    private readonly ISessionFactory _sessionFactory;
    private readonly IACManager _accountManager;
    private readonly IRecorder _recorder;

    public AuthenticationPopup(ISessionFactory sessionFactory, InstallerState installerState, IUIApplicationState applicationState, IACManager accountManager, IRecorder recorder)
    {
      Title = Localization.Dialog_ConnectToServer;

      _sessionFactory = sessionFactory;
      _installerState = installerState;
      _applicationState = applicationState;
      _accountManager = accountManager;
      _recorder = recorder;

      Buttons.Add(new PopupButton(Localization.InstallerViewModel_Cancel, new RelayCommand(() => Cancel()) { MetricName = "Cancel" }) { IsSecondary = true });
      // The command starts ConnectAsync without awaiting it. Its canExecute condition,
      // !IsConnecting, disables Connect until the attempt's finally block clears IsConnecting.
      Buttons.Add(new PopupButton(Localization.Labels_Connect, new RelayCommand(() => ConnectAsync(false), () => !IsConnecting) { MetricName = "Connect" }, true));

      LoadSettings();

      // The trace is added to the navigation flow here and logged as a screen exit in Close, so
      // each popup produces one trace.
      _screenTrace = new NDINavigationScreenTrace();
      _screenTrace.ScreenName = "AuthenticationPopup";
      FillNodeData(_screenTrace.InitialScreenData);
      NDINavigation.Instance.Flow.Add(_screenTrace);
    }

    public void Cancel()
    {
      // Closing is deferred while connecting; ConnectAsync closes with Cancel after its session
      // call returns.
      if (_isConnecting)
      {
        _isCancelling = true;
      }
      else
      {
        Close(PopupResult.Cancel);
      }
    }

    public async Task ConnectAsync(bool suppressErrors = false)
    {
      ShowBusyIndicator = true;
      IsConnecting = true;
      IsConnected = false;

      var tryAgain = false;
      try
      {
        // Returning here still runs the finally block, which clears the busy state and in login
        // mode exits with -1.
        if (HasErrors)
        {
          return;
        }
        await _recorder.InitializeAsync();
        var session = await CreateSessionAsync();
        // CreateSessionAsync does not watch the cancel flag, so a Cancel pressed during it is only
        // honoured at this point, before any settings or credentials are saved.
        if (_isCancelling)
        {
          return;
        }
        if (_installerState.UserDefinedCacheInUse)
        {
          // If the user-defined cache location cannot be applied, the default location is used
          // instead, keeping the same keep-files option.
          var request = _installerState.SetCacheLocation(_installerState.CacheLocation, _installerState.KeepFilesInCache);
          if (request.ResultType != RequestResult.Result.ResultOk)
          {
            _installerState.SetCacheLocation(_installerState.DefaultCacheLocation, _installerState.KeepFilesInCache);
          }
        }
        // Always refresh this setting
        _applicationState.SelectLatestSdk = SelectedServer.SelectLatestSdk;

        if (RememberCredentials)
        {
          // Saved only after the session has started, so credentials that failed to log in are not
          // written to disk.
          session.Server.MugenCredentials.SaveToDisk();
        }

        Session = session;
        IsConnected = true;
        Close(PopupResult.Success);
      }
      catch (OperationCanceledException)
      {
      }
      catch (WebException ex)
      {
        if (!suppressErrors && !_isCancelling)
        {
          var response = ex.Response as HttpWebResponse;
          // Only a 407 response leads to the proxy prompt; a cancelled prompt ends the attempt
          // without a retry.
          if (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
          {
            //Ask for proxy credentials
            var credentialsPopup = new CredentialsPopup
            {
              Title = Localization.Titles_ProxyAuthRequired
            };
            var result = await credentialsPopup.Show();
            if (result == PopupResult.Success)
            {
              Proxy.Credentials = new NetworkCredential(credentialsPopup.UserName, credentialsPopup.Password);
              tryAgain = true;
            }
          }
          else
          {
            await MessagePopup.ShowError(ex.Message);
          }
        }
      }
      catch (Exception e)
      {
        if (!suppressErrors && !_isCancelling)
        {
          await MessagePopup.ShowError(e.Message);
        }
        else
        {
          // A failure that is suppressed or caused by cancelling turns auto-connect off, so the
          // next start does not repeat the failing connection on its own.
          _applicationState.Settings.AddOrUpdateSetting(ConfigurationHelpers.AutoConnectEnabledSetting, false.ToString());
        }
      }
      finally
      {
        ShowBusyIndicator = false;
        IsConnecting = false;
        // This runs after the catch blocks, so a cancel that arrives while an error is being
        // handled still closes the popup as cancelled.
        if (_isCancelling)
        {
          _isCancelling = false;
          IsConnected = false; // Guarantee that this is false
          _applicationState.Settings.AddOrUpdateSetting(ConfigurationHelpers.AutoConnectEnabledSetting, false.ToString());
          Close(PopupResult.Cancel);
        }

        // In login mode the process exits after the attempt, unless a proxy retry follows. The exit code is 0 when connected and
        // -1 otherwise, so the caller can read the outcome.
        if (!tryAgain && _applicationState.Settings.GetSettingValue(ConfigurationHelpers.LOGINMODE_SETTINGNAME, false))
        {
          ApplicationState.IsShuttingDown = true;
          if (IsConnected)
          {
            Application.Current.Shutdown(0);
          }
          else
          {
            Application.Current.Shutdown(-1);
          }
        }

        if (tryAgain)
        {
          //Try to connect again with the proxy credentials
          ConnectAsync(suppressErrors);
        }

        // LoadSettings reads this flag next time and restores the stored proxy credentials only
        // when it is "true".
        if (Proxy.Credentials != null)
        {
          //Leave any additional way to check if the user is trying to connect using a proxy
          _applicationState.Settings.AddOrUpdateSetting("NetworkProxyEnabled", "true");
        }
        else
        {
          _applicationState.Settings.AddOrUpdateSetting("NetworkProxyEnabled", "false");
        }
      }
    }

    /// <summary>
    /// Exceptions from StartAsync are not caught here; they reach the catch blocks in ConnectAsync.
    /// </summary>
    public async Task<ISession> CreateSessionAsync()
    {
      var session = _sessionFactory.CreateSession();
      await session.StartAsync(SelectedServer, UserName, Password);
      // Always refresh this setting
      _applicationState.SelectLatestSdk = SelectedServer.SelectLatestSdk;
      return session;
    }
    /// <summary>
    /// The selected server is written to the field directly, which skips the setter's
    /// PopupManager.Popups check and its ShowPassword notification.
    /// </summary>
    private void LoadSettings()
    {
      if (_applicationState.Settings != null)
      {
        // Always load this setting in popup
        if (_applicationState.Settings.GetSettingValue(ConfigurationHelpers.LOGINMODE_SETTINGNAME, false))
        {
          // The setter writes to the installer state, so login mode also turns remembering on for
          // the rest of the installer.
          RememberCredentials = true;
        }

        if (_applicationState.Settings.ContainsSetting("UserName"))
        {
          UserName = _applicationState.Settings.GetSettingValue("UserName");
        }
        if (_applicationState.Settings.ContainsSetting("Server"))
        {
          var name = _applicationState.Settings.GetSettingValue("Server");
          foreach (var server in Servers)
          {
            if (server.Name == name)
            {
              _selectedServer = server;
              break;
            }
          }
        }
        // If the user has credentials in remember mode, the password will show up for its previous login 
        // even if the server/username combo box changes, the Password box will change.
        if (_installerState.RememberCredentials && SelectedServer != null)
        {
          var credList = CredentialList;
          if (credList != null && credList.Count > 0)
          {
            // Reverse makes the last matching entry win. For example, if the list holds two
            // entries for user "u1" whose locations both map to the selected server's friendly
            // name, the password is taken from the later entry.
            var creds = credList.Reverse().FirstOrDefault(cred => cred.user == UserName && SelectedServer.Name.Equals(_installerState.GetFriendlyLocationName(cred.location)));
            if (creds != null)
            {
              Password = creds.password;
              // Proxy credentials are restored only if the previous run recorded a proxy in use,
              // the proxy user is not blank and a proxy password exists; otherwise any proxy
              // credentials are cleared.
              if (_applicationState.Settings.GetSettingValue("NetworkProxyEnabled", false) && !String.IsNullOrWhiteSpace(creds.ProxyUser) && creds.ProxyPassword != null)
              {
                Proxy.Credentials = new NetworkCredential(creds.ProxyUser, creds.ProxyPassword);
              }
              else
              {
                Proxy.Credentials = null;
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Only a successful close saves the server and user name as settings and in the final trace
    /// data. Every close fills the trace, logs it and then closes the base popup.
    /// </summary>
    public override void Close(PopupResult result)
    {
      if (result == PopupResult.Success)
      {
        if (_applicationState.Settings != null)
        {
          if (SelectedServer != null)
          {
            _applicationState.Settings.AddOrUpdateSetting("Server", SelectedServer.Name);
          }
          _applicationState.Settings.AddOrUpdateSetting("UserName", UserName);
          _screenTrace.FinalScreenData["Server"] = SelectedServer.Name;
          _screenTrace.FinalScreenData["UserName"] = UserName;
        }
      }
      FillNodeData(_screenTrace.FinalScreenData);
      Logger.Instance.LogSingleScreenExitTrace(_screenTrace);
      base.Close(result);
    }

    /// <summary>
    /// Gives text such as "Title: Connect,Server: Main"; with no server selected the name
    /// concatenates as empty, giving "Server: ".
    /// </summary>
    public override string ToString() { return string.Join(",", Data.Select(d => d.Key + ": " + d.Value)); }
    public override IDictionary<string, string> Data { get { return new Dictionary<string, string>{{"Title", Title}, {"Server", this.SelectedServer?.Name } }; } }
    /// <summary>
    /// Builds a new list from the location mapping on each read, so the result reflects the mapping
    /// at the moment of the call.
    /// </summary>
    public IEnumerable<ServerConfiguration> Servers { get { return _applicationState.LocationBaseUriMapping.Values.ToList(); } }

    public ServerConfiguration SelectedServer
    {
      get { return _selectedServer; }
      set
      {
        // Assignments are ignored unless this popup is currently registered with PopupManager.
        if (!PopupManager.Popups.Contains(this))
        {
          return;
        }
        if (SetProperty(ref _selectedServer, value))
        {
          // ShowPassword depends on the server's authentication mode, so it must be re-raised
          // whenever the server changes.
          OnPropertyChanged("ShowPassword");
        }
      }
    }

    /// <summary>
    /// A null or empty user name passes this check. Letters, digits, '_' and '.' are allowed, and
    /// char.IsLetterOrDigit also accepts non-ASCII letters. Example: "a-b-c" yields only '-',
    /// giving the singular message; "a-b#" yields '-' and '#', giving the plural message with
    /// "-,#".
    /// </summary>
    protected override IDictionary<string, string> OnValidate()
    {
      var retVal = base.OnValidate();

      if (!string.IsNullOrEmpty(UserName))
      {
        var invalidChars = new List<char>();
        foreach (var ch in UserName)
        {
          if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '.')  //Only allow numbers, letters and punctuation (NAS requirements)
          {
            invalidChars.Add(ch);
          }
        }

        if (invalidChars.Any())
        {
          invalidChars = invalidChars.Distinct().ToList();
          if (invalidChars.Count == 1)
          {
            retVal["UserName"] = string.Format(Localization.Errors_InvalidUserNameCharacter, invalidChars[0]);
          }
          else
          {
            retVal["UserName"] = string.Format(Localization.Errors_InvalidUserNameCharacters, string.Join(",", invalidChars));
          }
        }
      }

      return retVal;
    }

    public string UserName
    {
      get { return _userName; }
      set
      {
        SetProperty(ref _userName, value);
        // Validation runs on every assignment, so HasErrors in ConnectAsync reflects the current
        // name.
        Validate();
      }
    }
    public SecureString Password
    {
      get { return _password; }
      set
      {
        SetProperty(ref _password, value);
      }
    }
    /// <summary>
    /// No local field backs this property; the value lives in the installer state, and a change is
    /// raised on every assignment, even when the value is the same.
    /// </summary>
    public bool RememberCredentials
    {
      get { return _installerState.RememberCredentials; }
      set
      {
        _installerState.RememberCredentials = value;
        OnPropertyChanged("RememberCredentials");
      }
    }

    public bool ShowBusyIndicator
    {
      get { return _showBusyIndicator; }
      set { SetProperty(ref _showBusyIndicator, value); }
    }
    /// <summary>
    /// The password field shows when no server is chosen or when the server uses credential
    /// authentication.
    /// </summary>
    public bool ShowPassword { get { return SelectedServer == null || SelectedServer.AuthenticationMode == AuthenticationMode.Credentials; } }

    public bool IsConnecting
    {
      get { return _isConnecting; }
      set
      {
        SetProperty(ref _isConnecting, value);
        // Re-evaluates command availability so that the Connect button follows IsConnecting.
        RelayCommand.RefreshCanExecuteChanged();
      }
    }

    public bool IsConnected
    {
      get { return _isConnected; }
      set { SetProperty(ref _isConnected, value); }
    }

    public ISession Session { get; private set; }

    /// <summary>
    /// Returns an empty list when the current user has no credentials, so callers never receive
    /// null.
    /// </summary>
    public IList<ICredentials> CredentialList
    {
      get
      {
        if (_accountManager.CurrentUser.CredentialList == null || _accountManager.CurrentUser.CredentialList.Count == 0)
        {
          return new List<ICredentials>();
        }
        return _accountManager.CurrentUser.CredentialList;
      }
    }
  }
}
