/*
 * Backs a wizard step that creates an environment from an archive file. Assigning ZarfFileLocation
 * checks that the file exists, then RetrieveZarfMetadata loads an import configuration through the
 * installer engine. That configuration fills in the name, root and description, and
 * UpdateFieldStates uses its override flags to decide which fields the user may edit. Any change
 * to name or root reruns UpdateEnvironmentNamingErrors, whose results feed EnvironmentDataError,
 * CanGoNext and the IDataErrorInfo indexer. OnNodeEntered must run before metadata loading,
 * because it creates the InstallerEngine that the load uses.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Implements IDataErrorInfo so bound controls for the name, the root and the file path can
    /// show the error strings this class maintains.
    /// </summary>
    public class FileInstallationViewModel : WizardControlViewModelBase, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Its InstallerEngine is replaced on every OnNodeEntered, and LoadZarfMetadataAsync reads
        /// it.
        /// </summary>
        private readonly InstallerState _installerState;
        /// <summary>
        /// Created once in the constructor. Its Filename is updated only when an assigned
        /// ZarfFileLocation exists on disk, and it is then passed to the metadata load.
        /// </summary>
        private UserDefinedEnviromentImportConfiguration  _environmentConfig;
        /// <summary>
        /// Stays null until metadata loads successfully and is reset to null on failure. Both
        /// UpdateFieldStates and the NewEnvironmentDescription getter check it.
        /// </summary>
        private FileEnvironmentImportConfiguration _importConfig;
        private bool _isEnvironmentLocationBrowseEnabled;
        private bool hasEnoughSpace;
        private InstallReleasesControlViewModel _installationViewModel;
        /// <summary>
        /// When non-null, InstallationViewModel_Done writes its value back to the app state's
        /// UnsafePackageSelectionEnabled.
        /// </summary>
        private bool? currentUnsafeSettingState;
        private MegaZarfSession _session;

        /// <summary>
        /// Backing field for ImportEnvironmentCommand, created on first access.
        /// </summary>
        public ICommand _ImportEnvironmentCommand;
        private string _newEnvironmentName = string.Empty;
        private string _newEnvironmentLocationError = string.Empty;
        private string _newEnvironmentNamingError = string.Empty;
        private string _newEnvironmentInstallRoot = string.Empty;
        private string _newEnvironmentDescription = string.Empty;
        private string _zarfFileLocation = string.Empty;
        private string _zarfFileLocationError = string.Empty;
        /// <summary>
        /// Both fields start read-only, and only UpdateFieldStates unlocks them after a successful
        /// metadata load.
        /// </summary>
        private bool _isEnvironmentNameReadOnly = true;
        private bool _isEnvironmentLocationReadOnly = true;
        #endregion

        #region Constructor

        public FileInstallationViewModel(InstallerState installerState, IUIApplicationState appState, IMugenStateMachineNode previousNode)
            : base(appState, previousNode)
        {
            _installerState = installerState;
            _environmentConfig = new UserDefinedEnviromentImportConfiguration();
        }
        #endregion

        #region NamingValidation

        /// <summary>
        /// Written only by UpdateEnvironmentNamingErrors. EnvironmentDataError and
        /// ImportEnvironment read it.
        /// </summary>
        bool NamingErrorsFound { get; set; }

        /// <summary>
        /// Runs synchronously from the name and root setters and blocks on two async validations.
        /// The naming result is checked first, and the location result counts only when naming
        /// reports no error. Each early return still passes through the finally block, so bindings
        /// always see the new state.
        /// </summary>
        private void UpdateEnvironmentNamingErrors()
        {
            // update the validation on the fly to ensure the command button state is updated before any event fires off related to the new validation data.
            // for example, if the textfield loses focus after a new error is set the change will 'change' the state of the Next button, which relies on validation if executed.

            try
            {
                // A blank root fails at once with a generic message placed on the location error,
                // and any naming error is cleared.
                if (string.IsNullOrWhiteSpace(NewEnvironmentInstallRoot))
                {
                    NamingErrorsFound = true;
                    NewEnvironmentNamingError = string.Empty;
                    NewEnvironmentLocationError = Localization.InstallerModel_InvalidRootOrEnvName;
                    return;
                }

                // If GetFullPath throws, this stays empty and the check below treats the root as
                // invalid. For example, a relative "envs" instead expands to a full path under the
                // current directory.
                string installLocation = string.Empty;

                try
                {
                    // InstallLocation may not be an absolute path, expand it.
                    installLocation = Path.GetFullPath(NewEnvironmentInstallRoot);
                }
                catch (ArgumentException) { }
                catch (NotSupportedException) { }
                catch (PathTooLongException) { }
                catch (SecurityException) { }

                if (string.IsNullOrEmpty(installLocation))
                {
                    NamingErrorsFound = true;
                    NewEnvironmentLocationError = Localization.InstallerModel_InvalidRootOrEnvName;
                    return;
                }

                // .Result blocks the calling thread until each validation completes. Both calls
                // receive the expanded path, not the raw text.
                NamingValidationResult installEnvironmentLocationResult = EnvironmentInfo.ValidateNewEnvironmentNamingAsync(installLocation, NewEnvironmentName, false).Result;
                NamingValidationResult installLocationResult = EnvironmentInfo.ValidateNewEnvironmentLocationAsync(installLocation, false).Result;

                // Resetting before checking clears messages left over from the previous run.
                NamingErrorsFound = false;
                NewEnvironmentNamingError = string.Empty;
                NewEnvironmentLocationError = string.Empty;

                // When the first result has an error it wins, and the return skips the second
                // result entirely.
                if (installEnvironmentLocationResult.ErrorType != InstallationNamingErrorType.None)
                {
                    NamingErrorsFound = true;

                    // An EnvironmentName error type is shown as a naming error, and every other
                    // type as a location error. The opposite message is cleared so that only one
                    // shows.
                    if (installEnvironmentLocationResult.ErrorType == InstallationNamingErrorType.EnvironmentName)
                    {
                        // name error
                        NewEnvironmentLocationError = string.Empty;
                        NewEnvironmentNamingError = installEnvironmentLocationResult.LocalizedErrorMessage;
                    }
                    else
                    {
                        // location error
                        NewEnvironmentNamingError = string.Empty;
                        NewEnvironmentLocationError = installEnvironmentLocationResult.LocalizedErrorMessage;
                    }

                    return;
                }

                // Reached only when the naming check passed. It applies the same routing to the
                // location result.
                if (installLocationResult.ErrorType != InstallationNamingErrorType.None)
                {
                    NamingErrorsFound = true;

                    if (installLocationResult.ErrorType == InstallationNamingErrorType.EnvironmentName)
                    {
                        // name error
                        NewEnvironmentLocationError = string.Empty;
                        NewEnvironmentNamingError = installLocationResult.LocalizedErrorMessage;
                    }
                    else
                    {
                        // location error
                        NewEnvironmentNamingError = string.Empty;
                        NewEnvironmentLocationError = installLocationResult.LocalizedErrorMessage;
                    }
                }
            }
            finally
            {
                // The root setter raises no notification of its own, so the one raised here is its
                // only one.
                OnPropertyChanged("NewEnvironmentInstallRoot");
                OnPropertyChanged("NewEnvironmentName");
                OnPropertyChanged("EnvironmentDataError");
                OnPropertyChanged("NewEnvironmentError");
            }
        }
        #endregion
       
        #region File Location

        /// <summary>
        /// True when the file path, the root or the name is missing according to
        /// Utils.IsStringMissing, when a naming error exists, or when the file error text is
        /// non-empty. CanGoNext is its negation.
        /// </summary>
        public bool EnvironmentDataError
        {
            get
            {
                if (Utils.IsStringMissing(ZarfFileLocation) || Utils.IsStringMissing(NewEnvironmentInstallRoot) || Utils.IsStringMissing(NewEnvironmentName))
                {
                    return true;
                }

                if (NamingErrorsFound || string.IsNullOrEmpty(ZarfFileLocationError) == false)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Maps the loaded configuration's override permissions onto the editable and browse flags.
        /// </summary>
        private void UpdateFieldStates()
        {
            // This function assumes that _importConfig is already set to a valid FS result 
            if (_importConfig == null)
            {
                return;
            }

            // The location text box and the browse button are unlocked or locked together.
            if (_importConfig.AllowLocationOverride == true)
            {
                IsEnvironmentLocationReadOnly = false;
                IsEnvironmentLocationBrowseEnabled = true;
            }
            else
            {
                IsEnvironmentLocationReadOnly = true;
                IsEnvironmentLocationBrowseEnabled = false;
            }

            // The name becomes editable only when the configuration allows a name override.
            IsEnvironmentNameReadOnly = !_importConfig.AllowNameOverride;
            // The description getter depends on _importConfig, so it must be re-read after the
            // configuration changes.
            OnPropertyChanged("NewEnvironmentDescription");
        }

        /// <summary>
        /// Passes CancellationToken.None, so the load cannot be cancelled from here.
        /// </summary>
        private async Task<FileEnvironmentImportConfiguration> LoadZarfMetadataAsync()
        {
            return await _installerState.InstallerEngine.LoadEnvironmentDistributionMetadataAsync(_environmentConfig, null, CancellationToken.None);
        }

        #endregion

        public override bool RequireStartOverOnSignIn
        {
            get
            {
                return false;
            }
        }

        #region Commands
        /// <summary>
        /// Because this is async void, the ZarfFileLocation setter does not wait for it and returns
        /// before the metadata arrives. All exceptions are caught here. The fields are filled
        /// through their setters, and each assignment triggers a validation run.
        /// </summary>
        public async void RetrieveZarfMetadata()
        {
            BusyPopup busyPopup = new BusyPopup
            {
                Title = Localization.InstallerViewModel_UnpackingMegaZarf
            };

            try
            {
                hasEnoughSpace = false;
                busyPopup.Show();
                _importConfig = await LoadZarfMetadataAsync();

                // Populate the fields
                if (_importConfig != null)
                {
                    NewEnvironmentName = _importConfig.EnvironmentName;
                    // Environment variables in the configured location are expanded, so
                    // "%ProgramData%\Envs" becomes a concrete path before validation runs.
                    NewEnvironmentInstallRoot = System.Environment.ExpandEnvironmentVariables(_importConfig.EnvironmentLocation);
                    NewEnvironmentDescription = _importConfig.Description;
                }
            }
            catch (Exception ex)
            {
                // On failure it logs, drops the configuration, shows the message and marks the
                // file as not found. Notifying ZarfFileLocation makes the view re-query the
                // indexer, which returns the new error.
                Logger.Instance.Log(ex, true);
                _importConfig = null;
                MessagePopup.ShowError(ex.Message);
                ZarfFileLocationError = Localization.InstallerViewModel_MegazarfNotFound;
                OnPropertyChanged("ZarfFileLocation");
            }
            finally
            {
                // Runs whether the load succeeded or not. RefreshCanExecuteChanged makes commands
                // re-query CanExecute, which for the import command is
                // ParentStateMachine.CanGoNext.
                UpdateFieldStates();
                RelayCommand.RefreshCanExecuteChanged();
                busyPopup.Close();
            }
        }

        /// <summary>
        /// Revalidates before starting and then runs the import under a busy popup. If the import
        /// throws, any environment already registered under the entered root and name is deleted.
        /// </summary>
        public async void ImportEnvironment()
        {
            // The button manager performs validation before raising this condition
            // Just to be safe, we'll do a cursory check for errors again
            UpdateEnvironmentNamingErrors();

            // Returns silently here, because the error strings are already bound and visible.
            if (NamingErrorsFound)
            {
                return;
            }

            BusyPopup busyPopup = new BusyPopup
            {
                Title = Localization.InstallerViewModel_UnpackingMegaZarf
            };

            try
            {
                busyPopup.Show();

                // A new engine is built for each import and given the popup's default dispatcher.
                MegaZarfEngine megaZarfEngine = new MegaZarfEngine(_appState, _installerState, _installerState, MessagePopup.DefaultDispatcher);
                await megaZarfEngine.ImportEnvironmentAsync(ZarfFileLocation, NewEnvironmentInstallRoot, NewEnvironmentName, ParentStateMachine);
            }
            catch (Exception ex)
            {
                // Matches on exact string equality of Root and Name against the values entered, so
                // a differently cased or formatted path would not be found.
                IEnvironmentInfo newEnvironment = ((IMugenContext)ServiceLocator.Get<IRecorder>()).Environments.FirstOrDefault(e => e.Root == NewEnvironmentInstallRoot && e.Name == NewEnvironmentName);

                if (newEnvironment != null)
                {
                    // Deletes the environment the failed import left registered before the error
                    // is shown.
                    await Cyletec.Mugen.ServiceLocator.Get<IEnvironmentService>().DeleteEnvironmentAsync(newEnvironment, CancellationToken.None, null);
                }

                MessagePopup.ShowError(ex.Message);
            }
            finally
            {
               busyPopup.Close();
            }
        }

        /// <summary>
        /// Resets the megazarf mode to none and restores the saved unsafe-selection setting. It
        /// then unsubscribes itself and ends any open session, clearing the reference.
        /// </summary>
        private void InstallationViewModel_Done()
        {
            _appState.MegazarfMode = MegazarfMode.Mode_NONE;

            if (currentUnsafeSettingState != null)
            {
                _appState.UnsafePackageSelectionEnabled = currentUnsafeSettingState.Value;
            }

            if (_installationViewModel != null)
            {
                _installationViewModel.Done -= InstallationViewModel_Done;
            }

            if (_session != null)
            {
                _session.End();
            }

            _session = null;
        }
        #endregion

        #region UI bindings

        /// <summary>
        /// Prefers the naming error, then the location error. With neither, it returns the combined
        /// target path as a preview, for example root "C:\Envs" and name "Dev" give "C:\Envs\Dev".
        /// </summary>
        public string NewEnvironmentError
        {
            get
            {
                if (string.IsNullOrEmpty(NewEnvironmentNamingError) == false)
                {
                    return NewEnvironmentNamingError;
                }

                if (string.IsNullOrEmpty(NewEnvironmentLocationError) == false)
                {
                    return NewEnvironmentLocationError;
                }

                string path = string.Empty;

                try
                {
                    // If Combine throws, for example on a null part or invalid characters, the
                    // preview is empty instead.
                    path = Path.Combine(NewEnvironmentInstallRoot, NewEnvironmentName);
                }
                catch (Exception)
                {
                    // exception safe
                }

                return path;
            }
        }

        public string NewEnvironmentInstallRoot
        {
            get
            {
                return _newEnvironmentInstallRoot;
            }

            set
            {
                // An unchanged value skips revalidation. Notifications come from
                // UpdateEnvironmentNamingErrors, not from this setter.
                if (_newEnvironmentInstallRoot == value)
                {
                    return;
                }
                
                _newEnvironmentInstallRoot = value;
                UpdateEnvironmentNamingErrors();
            }
        }

        public string NewEnvironmentName
        {
            get
            {
                return _newEnvironmentName;
            }

            set
            {
                // There is no equality check, so every assignment revalidates, and the name is
                // notified both here and in the validation's finally block.
                _newEnvironmentName = value;
                UpdateEnvironmentNamingErrors();
                OnPropertyChanged("NewEnvironmentName");
            }
        }

        public string NewEnvironmentLocationError
        {
            get
            {
                return _newEnvironmentLocationError;
            }

            // Private setter. Each change also notifies EnvironmentDataError, because that
            // property depends on this text.
            private set
            {
                SetProperty(ref _newEnvironmentLocationError, value, "NewEnvironmentLocationError");
                OnPropertyChanged("EnvironmentDataError");
            }
        }

        public string NewEnvironmentNamingError
        {
            get
            {
                return _newEnvironmentNamingError;
            }

            // Private setter, kept in step with EnvironmentDataError in the same way as the
            // location error.
            private set
            {
                SetProperty(ref _newEnvironmentNamingError, value, "NewEnvironmentNamingError");
                OnPropertyChanged("EnvironmentDataError");
            }
        }

        public string NewEnvironmentDescription
        {
            get
            {
                // Shows nothing until a configuration has loaded, even if the field holds stale
                // text.
                if (_importConfig == null)
                {
                    return string.Empty;
                }

                return _newEnvironmentDescription;
            }
            set
            {
                SetProperty(ref _newEnvironmentDescription, value, "NewEnvironmentDescription");
                OnPropertyChanged("NewEnvironmentDescription");
            }
        }

        public string ZarfFileLocation
        {
            get
            {
                return _zarfFileLocation;
            }
            set
            {
                // The value is stored before the existence check, so an invalid path stays in the
                // bound text box.
                _zarfFileLocation = value;

                // This can be set from A. LoginModeSelectionViewModel B. FileLocationDropDown C. BrowseButton Control
                // Before anything else, validate that the file exists
                if (File.Exists(_zarfFileLocation))
                {
                    _environmentConfig.Filename = value;
                    ZarfFileLocationError = string.Empty;
                    RetrieveZarfMetadata();
                }
                else
                {
                    ZarfFileLocationError = Localization.InstallerViewModel_MegazarfNotFound;
                }

                // Lets the wizard re-read CanGoNext, which depends on ZarfFileLocationError
                // through EnvironmentDataError.
                OnPropertyChanged("CanGoNext");
            }
        }

        public string ZarfFileLocationError
        {
            get
            {
                return _zarfFileLocationError;
            }

            set
            {
                SetProperty(ref _zarfFileLocationError, value, "ZarfFileLocationError");
            }
        }

        public bool IsEnvironmentNameReadOnly
        {
            get
            {
                return _isEnvironmentNameReadOnly;
            }

            set
            {
                SetProperty(ref _isEnvironmentNameReadOnly, value, "IsEnvironmentNameReadOnly");
            }
        }

        public bool IsEnvironmentLocationReadOnly
        {
            get
            {
                return _isEnvironmentLocationReadOnly;
            }

            set
            {
                SetProperty(ref _isEnvironmentLocationReadOnly, value, "IsEnvironmentLocationReadOnly");
            }
        }

        public bool IsEnvironmentLocationBrowseEnabled
        {
            get
            {
                return _isEnvironmentLocationBrowseEnabled;
            }

            set
            {
                SetProperty(ref _isEnvironmentLocationBrowseEnabled, value, "IsEnvironmentLocationBrowseEnabled");
            }
        }

        public override string ViewTypeName
        {
            get
            {
                // The view named here is used to display this view model.
                return "Cyletec.Mugen.Views.FileInstallationControl";
            }
        }

        public ICommand ImportEnvironmentCommand
        {
            get
            {
                if (_ImportEnvironmentCommand == null)
                {
                    // Execution fires the async void ImportEnvironment without waiting for it.
                    // Availability follows the parent state machine's CanGoNext, not this class's
                    // directly.
                    _ImportEnvironmentCommand = new RelayCommand(() => ImportEnvironment(),
                                                                 () => ParentStateMachine.CanGoNext);
                }

                return _ImportEnvironmentCommand;
            }
        }

        public override bool CanChangeSignin
        {
            get
            {
                return false;
            }
        }

        public override bool CanGoPrevious
        {
            get
            {
                return true;
            }
        }

        public override bool CanGoNext
        {
            get
            {
                // Navigation is allowed only when all three fields are filled and no naming or
                // file error is recorded.
                return EnvironmentDataError == false;
            }
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);

            // A fresh installer engine is created on each entry, before any metadata load can run.
            _installerState.InstallerEngine = Session.Current.CreateInstallerEngine();

            // A preset path from settings is applied through the ZarfFileLocation setter, which
            // starts the existence check and the metadata load.
            if(_appState.Settings.ContainsSetting(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL))
            {
                ZarfFileLocation = _appState.Settings.GetSettingValue(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL);
            }

            // Subscribed here and removed in OnNodeExit, so each entry must be matched by an exit
            // to avoid duplicate handlers.
            this._appState.UICultureChanged += this.OnUICultureChanged;
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);
            this._appState.UICultureChanged -= this.OnUICultureChanged;

            if (_appState.Settings.ContainsSetting(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL))
            {
                // Removing the preset means that re-entering the step does not load the same file
                // automatically.
                _appState.Settings.RemoveSetting(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL);
            }
        }
       
        public string NextText
        {
            get
            {
                return Localization.InstallerAction_Install;
            }
        }

        public override string Header
        {
            get
            {
                return Localization.Titles_CreateFromArchive;
            }
        }

        public override string Instruction
        {
            get
            {
                return Localization.Instructions_CreateFromArchive;
            }
        }
        #endregion

        #region Support functions
        private void OnUICultureChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region IDataErrorInfo
        /// <summary>
        /// No object-level error is reported. Errors exist only per property, through the indexer.
        /// </summary>
        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps each bound property to its error string. An unknown name returns null, which means
        /// no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "NewEnvironmentName":
                        return NewEnvironmentNamingError;
                    case "NewEnvironmentInstallRoot":
                        return NewEnvironmentLocationError;
                    case "ZarfFileLocation":
                        return ZarfFileLocationError;
                    default:
                        return null;
                }
            }
        }
        #endregion
    }
}
