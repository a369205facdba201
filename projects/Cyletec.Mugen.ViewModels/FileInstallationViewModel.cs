/*
 * Drives one wizard step that creates a new environment from an archive file the user picks.
 * Setting ZarfFileLocation to an existing file stores it in the import configuration and starts
 * RetrieveZarfMetadata. That method loads distribution metadata behind a busy popup, fills the
 * environment name, install root and description, and lets UpdateFieldStates decide which fields
 * stay editable. Every change to the name or root reruns UpdateEnvironmentNamingErrors, whose
 * results feed EnvironmentDataError, CanGoNext and the IDataErrorInfo indexer.
 * ImportEnvironmentAsync validates once more, hands the values to a MegaZarfEngine, and on failure
 * deletes any environment already recorded under the same root and name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyletec.NDI.App.Engines;
using Cyletec.NDI.Infrastructure.Events;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using Prism.Events;
using Unity;
using Cyletec.NDI.Utilities;
using System.ComponentModel;

namespace Cyletec.Mugen
{
    public class FileInstallationViewModel : WizardControlViewModelBase, IDataErrorInfo
    {
        private readonly IInstallerState _installerState;
        /// <summary>
        /// Created once in the constructor and reused for every load; ZarfFileLocation sets its
        /// Filename before metadata is requested.
        /// </summary>
        private UserDefinedEnviromentImportConfiguration _environmentConfig;
        /// <summary>
        /// Result of the last metadata load, or null before any load or after a failed one; while
        /// null, UpdateFieldStates does nothing and NewEnvironmentDescription reads as empty.
        /// </summary>
        private FileEnvironmentImportConfiguration _importConfig;
        /// <summary>
        /// Unsubscribed from ExitImportWarning in the finally block of each import attempt.
        /// </summary>
        private ApplicationExitingEvent _exitEvent;
        private readonly IEnvironmentService _environmentService;
        private readonly IUnityContainer _services;
        private readonly IRecorder _recorder;
        private readonly ISessionManager _sessionManager;

        public FileInstallationViewModel(IInstallerState installerState,
            IEnvironmentService environmentService, IEventAggregator eventAggregator, IUnityContainer services,
            IRecorder recorder, ISessionManager sessionManager)
        {
            _installerState = installerState;
            _environmentConfig = new UserDefinedEnviromentImportConfiguration();
            _exitEvent = eventAggregator.GetEvent<ApplicationExitingEvent>();
            _environmentService = environmentService;
            _services = services;
            _recorder = recorder;
            _sessionManager = sessionManager;
        }

        /// <summary>
        /// Written only by UpdateEnvironmentNamingErrors; ImportEnvironmentAsync checks it right
        /// after calling that method to decide whether to import.
        /// </summary>
        private bool NamingErrorsFound { get; set; }

        /// <summary>
        /// Validates the install root and name and sets the two error strings that the fields
        /// display. The checks run in order: an empty root, a root that GetFullPath cannot resolve,
        /// then the service's name check and its location check. Only the first failure is
        /// reported.
        /// </summary>
        private void UpdateEnvironmentNamingErrors()
        {
            try
            {
                // Empty root dir
                if (string.IsNullOrWhiteSpace(NewEnvironmentInstallRoot))
                {
                    // The naming error is cleared so that only the location field shows a message
                    // while the root is blank.
                    NamingErrorsFound = true;
                    NewEnvironmentNamingError = string.Empty;
                    NewEnvironmentLocationError = Localization.InstallerModel_InvalidRootOrEnvName;
                    return;
                }

                NamingValidationResult nameValidation = string.Empty;
                NamingValidationResult locationValidation = string.Empty;

                string combinedPath = string.Empty;
                try
                {
                    // Resolves a relative root against the current directory. If a partly typed
                    // path throws, combinedPath stays empty and the check below reports it as a
                    // location error.
                    combinedPath = Path.GetFullPath(NewEnvironmentInstallRoot);
                }
                catch (ArgumentException)
                {
                    // ignore - happens while typing a path in.  
                }
                catch (NotSupportedException)
                {
                    // ignore - happens while typing a path in.  
                }
                catch (PathTooLongException)
                {
                    // ignore - happens while typing a path in.  
                }
                catch (System.Security.SecurityException)
                {
                    // ignore - happens while typing a path in.  
                }

                //Empty or Invalid root dir
                if (string.IsNullOrEmpty(combinedPath))
                {
                    // On this path NewEnvironmentNamingError is left at whatever value it last
                    // had.
                    NamingErrorsFound = true;
                    NewEnvironmentLocationError = Localization.InstallerModel_InvalidRootOrEnvName;
                    return;
                }

                // get validation errors
                nameValidation = _environmentService.ValidateNewEnvironmentNamingAsync(combinedPath, NewEnvironmentName, false).Result;
                // Both service calls are blocked on with Result, so the name or root setter that
                // triggered validation returns only after both checks finish.
                locationValidation = _environmentService.ValidateNewEnvironmentLocationAsync(combinedPath, false).Result;

                // clear errors
                NamingErrorsFound = false;
                NewEnvironmentNamingError = string.Empty;
                NewEnvironmentLocationError = string.Empty;

                // set errors, stop on the first error as each error type has priority.
                if (nameValidation.ErrorType != InstallationNamingErrorType.None)
                {
                    // A name-check failure takes priority and the location result is ignored.
                    NamingErrorsFound = true;

                    // The error type, not which check failed, picks the field that shows the
                    // message. A name check that reports a non-naming type shows its message under
                    // the root field.
                    if (nameValidation.ErrorType == InstallationNamingErrorType.EnvironmentNaming)
                    {
                        NewEnvironmentLocationError = string.Empty;
                        NewEnvironmentNamingError = nameValidation.LocalizedErrorMessage;
                    }
                    else
                    {
                        NewEnvironmentNamingError = string.Empty;
                        NewEnvironmentLocationError = nameValidation.LocalizedErrorMessage;
                    }

                    return;
                }
                else if (locationValidation.ErrorType != InstallationNamingErrorType.None)
                {
                    NamingErrorsFound = true;

                    if (locationValidation.ErrorType == InstallationNamingErrorType.EnvironmentNaming)
                    {
                        NewEnvironmentLocationError = string.Empty;
                        NewEnvironmentNamingError = locationValidation.LocalizedErrorMessage;
                    }
                    else
                    {
                        NewEnvironmentNamingError = string.Empty;
                        NewEnvironmentLocationError = locationValidation.LocalizedErrorMessage;
                    }
                }
            }
            finally
            {
                // Runs on every exit, including early returns, so bound fields, CanGoNext inputs
                // and the combined error text refresh after each validation.
                OnPropertyChanged(nameof(NewEnvironmentInstallRoot));
                OnPropertyChanged(nameof(NewEnvironmentName));
                OnPropertyChanged(nameof(EnvironmentDataError));
                OnPropertyChanged(nameof(NewEnvironmentError));
            }
        }

        /// <summary>
        /// True when the file location, root or name is missing as judged by Utils.IsStringMissing,
        /// or when a naming or file error is set. CanGoNext is its negation.
        /// </summary>
        public bool EnvironmentDataError
        {
            get
            {
                if (Utils.IsStringMissing(ZarfFileLocation) || Utils.IsStringMissing(NewEnvironmentInstallRoot) || Utils.IsStringMissing(NewEnvironmentName))
                {
                    return true;
                }

                if (NamingErrorsFound || !string.IsNullOrEmpty(ZarfFileLocationError))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Applies the loaded configuration's override flags: the location field and its browse
        /// button are enabled together, and the name field follows AllowNameOverride.
        /// </summary>
        private void UpdateFieldStates()
        {
            if (_importConfig != null)
            {
                if (_importConfig.AllowLocationOverride)
                {
                    IsEnvironmentLocationReadOnly = false;
                    IsEnvironmentLocationBrowseEnabled = true;
                }
                else
                {
                    IsEnvironmentLocationReadOnly = true;
                    IsEnvironmentLocationBrowseEnabled = false;
                }

                IsEnvironmentNameReadOnly = !_importConfig.AllowNameOverride;

                // Raised here because the description getter depends on _importConfig, which has
                // just changed.
                OnPropertyChanged(nameof(NewEnvironmentDescription));
            }
        }

        private string _newEnvironmentName = string.Empty;

        private string _newEnvironmentLocationError = string.Empty;

        private string _newEnvironmentNamingError = string.Empty;

        private string _newEnvironmentInstallRoot = string.Empty;

        private string _newEnvironmentDescription = string.Empty;

        private string _zarfFileLocation = String.Empty;
        private string _zarfFileLocationError = string.Empty;
        private bool _isEnvironmentLocationBrowseEnabled;
        /// <summary>
        /// Replaced at the start of each retrieve, so WaitForRetrieve waits on the most recent one.
        /// </summary>
        TaskCompletionSource<bool> _retrieveCompletion;

        /// <summary>
        /// Shows a busy popup for the length of the load and closes it in finally, even when the
        /// engine throws. It passes null and CancellationToken.None, so the load cannot be
        /// cancelled from here.
        /// </summary>
        private async Task<FileEnvironmentImportConfiguration> LoadZarfMetadataAsync()
        {
            var popup = new BusyPopup
            {
                Title = Localization.InstallerViewModel_UnpackingMegaZarf
            };
            PopupManager.Show(popup);
            try
            {
                return await _installerState.InstallerEngine.LoadEnvironmentDistributionMetadataAsync(_environmentConfig, null, CancellationToken.None);
            }
            finally
            {
                popup.Close();
            }
        }

        public override bool RequireStartOverOnSignIn => false;

        /// <summary>
        /// Returns to the caller at the first await. Failures are logged, shown in a popup and
        /// turned into a file error here, and callers that need the outcome use WaitForRetrieve.
        /// </summary>
        public async void RetrieveZarfMetadata()
        {
            var completion = new TaskCompletionSource<bool>();
            try
            {
                _retrieveCompletion = completion;
                _importConfig = await LoadZarfMetadataAsync();
                if (_importConfig != null)
                {
                    NewEnvironmentName = _importConfig.EnvironmentName;
                    // Expands environment variables in the configured location, so
                    // %USERPROFILE%\Envs becomes the user's profile folder followed by \Envs.
                    // Assigning the result reruns validation.
                    NewEnvironmentInstallRoot = Environment.ExpandEnvironmentVariables(_importConfig.EnvironmentLocation);
                    NewEnvironmentDescription = _importConfig.Description;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex, true);
                _importConfig = null;
                await PopupManager.ShowError(ex.Message);
                ZarfFileLocationError = Localization.InstallerViewModel_MegazarfNotFound;
                OnPropertyChanged(nameof(ZarfFileLocation));
                // Faulting the task makes the finally block skip SetResult, and WaitForRetrieve
                // then throws an AggregateException that wraps ex.
                completion.SetException(ex);
            }
            finally
            {
                // Runs on success and failure alike, so field states and command availability
                // always match the current _importConfig.
                UpdateFieldStates();
                RelayCommand.RefreshCanExecuteChanged();
                if (!completion.Task.IsFaulted)
                {
                    completion.SetResult(true);
                }
            }

        }

        /// <summary>
        /// Blocks the calling thread until the latest retrieve completes. It does nothing if no
        /// retrieve has started.
        /// </summary>
        public void WaitForRetrieve()
        {
            _retrieveCompletion?.Task.Wait();
        }

        /// <summary>
        /// Adds the unfinished-import warning only when no other message is queued, so an earlier
        /// message takes precedence.
        /// </summary>
        private void ExitImportWarning(List<string> messages)
        {
            if (!messages.Any())
            {
                messages.Add(string.Format(Localization.InstallerDesktopView_ExitBadEnvironmentWarning, NewEnvironmentName));
            }
        }

        public async Task ImportEnvironmentAsync()
        {
            // Validates again before importing. On errors it returns without a popup, leaving the
            // field error texts to explain why.
            UpdateEnvironmentNamingErrors();
            if (NamingErrorsFound)
            {
                return;
            }
            try
            {
                var megaZarfEngine = _services.Resolve<MegaZarfEngine>();
                var installReleaseViewModel = ViewModelFactory.GetWizardNode<InstallReleasesControlViewModel>();
                // The release-install step shares this step's state machine, so the engine can
                // move the wizard on.
                installReleaseViewModel.ParentStateMachine = ParentStateMachine;

                await megaZarfEngine.ImportEnvironmentAsync(ZarfFileLocation, NewEnvironmentInstallRoot,
                    NewEnvironmentName, installReleaseViewModel);
            }
            catch (Exception ex)
            {
                // Looks up an environment whose root and name exactly match the inputs, so a
                // partly created one is deleted before the error is shown.
                var environment = ((IMugenContext)_recorder).Environments.FirstOrDefault(x =>
                x.Root == NewEnvironmentInstallRoot && x.Name == NewEnvironmentName);

                if (environment != null)
                {
                    await _environmentService.DeleteEnvironmentAsync(environment, CancellationToken.None);
                }

                await PopupManager.ShowError(ex.Message);
            }
            finally
            {
                _exitEvent.Unsubscribe(ExitImportWarning);
            }
        }

        /// <summary>
        /// Returns the naming error first, then the location error, and otherwise the target
        /// folder. For example, root C:\Envs and name Demo give C:\Envs\Demo.
        /// </summary>
        public string NewEnvironmentError
        {
            get
            {
                if (!string.IsNullOrEmpty(NewEnvironmentNamingError))
                {
                    return this.NewEnvironmentNamingError;
                }
                else if (!string.IsNullOrEmpty(this.NewEnvironmentLocationError))
                {
                    return this.NewEnvironmentLocationError;
                }
                string returnString = string.Empty;
                try
                {
                    // Any exception from Combine leaves the result empty.
                    returnString = Path.Combine(NewEnvironmentInstallRoot, NewEnvironmentName);
                }
                catch (Exception)
                {
                    // In some cases we'll get exceptions thrown, like where there are invalid characters in a dir name.  
                    // In that case we will just return an empty string.
                }
                return returnString;
            }
        }

        public string NewEnvironmentInstallRoot
        {
            get { return _newEnvironmentInstallRoot; }
            set
            {
                // Unchanged values are ignored. The name setter has no such check, so it validates
                // and notifies on every assignment.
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
                _newEnvironmentName = value;
                UpdateEnvironmentNamingErrors();
                OnPropertyChanged(nameof(NewEnvironmentName));
            }
        }

        public string NewEnvironmentLocationError
        {
            get { return _newEnvironmentLocationError; }
            private set
            {
                SetProperty(ref _newEnvironmentLocationError, value, nameof(NewEnvironmentLocationError));
                // EnvironmentDataError reads both error strings, so it is re-raised whenever
                // either one changes.
                OnPropertyChanged(nameof(EnvironmentDataError));
            }
        }

        public string NewEnvironmentNamingError
        {
            get { return _newEnvironmentNamingError; }
            private set
            {
                SetProperty(ref _newEnvironmentNamingError, value, nameof(NewEnvironmentNamingError));
                OnPropertyChanged(nameof(EnvironmentDataError));
            }
        }

        public string NewEnvironmentDescription
        {
            get
            {
                // Hidden until metadata has loaded, even if a value was stored earlier.
                if (_importConfig == null)
                {
                    return string.Empty;
                }
                return _newEnvironmentDescription;
            }
            set { SetProperty(ref _newEnvironmentDescription, value, nameof(NewEnvironmentDescription)); OnPropertyChanged(nameof(NewEnvironmentDescription)); }
        }

        /// <summary>
        /// File.Exists returns false for null, empty or missing paths; in that case only the error
        /// is set, and Filename and _importConfig keep their earlier values. For an existing file,
        /// loading starts in the background and the setter returns right away.
        /// </summary>
        public string ZarfFileLocation
        {
            get { return _zarfFileLocation; }
            set
            {
                _zarfFileLocation = value;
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

                // CanGoNext depends on the file error through EnvironmentDataError.
                OnPropertyChanged(nameof(CanGoNext));
            }
        }

        public string ZarfFileLocationError
        {
            get { return _zarfFileLocationError; }
            set { SetProperty(ref _zarfFileLocationError, value, nameof(ZarfFileLocationError)); }
        }

        /// <summary>
        /// Starts read-only until a loaded configuration allows the name to be overridden.
        /// </summary>
        private bool _isEnvironmentNameReadOnly = true;

        public bool IsEnvironmentNameReadOnly
        {
            get { return _isEnvironmentNameReadOnly; }
            set { SetProperty(ref _isEnvironmentNameReadOnly, value, nameof(IsEnvironmentNameReadOnly)); }
        }

        /// <summary>
        /// Starts read-only until a loaded configuration allows the location to be overridden.
        /// </summary>
        private bool _isEnvironmentLocationReadOnly = true;

        public bool IsEnvironmentLocationReadOnly
        {
            get { return _isEnvironmentLocationReadOnly; }
            set { SetProperty(ref _isEnvironmentLocationReadOnly, value, nameof(IsEnvironmentLocationReadOnly)); }
        }

        public bool IsEnvironmentLocationBrowseEnabled
        {
            get { return _isEnvironmentLocationBrowseEnabled; }
            set { SetProperty(ref _isEnvironmentLocationBrowseEnabled, value, nameof(IsEnvironmentLocationBrowseEnabled)); }
        }

        public IAsyncCommand ImportEnvironmentCommand
        {
            get
            {
                // Created on first access. Whether it can run is decided by the parent state
                // machine's CanGoNext at query time.
                if (_ImportEnvironmentCommand == null)
                {
                    _ImportEnvironmentCommand = new AsyncRelayCommand(async () =>
                    {
                        await ImportEnvironmentAsync();
                    }, () => ParentStateMachine.CanGoNext);
                }
                return _ImportEnvironmentCommand;
            }
        }

        public IAsyncCommand _ImportEnvironmentCommand;

        public override string ViewTypeName => "Cyletec.Mugen.Views.FileInstallationControl";

        public override bool CanChangeSignin => false;

        public override bool CanGoPrevious => true;

        public override bool CanGoNext => !EnvironmentDataError;

        /// <summary>
        /// The installer engine is created before any preset file location is applied, because
        /// applying one starts a metadata load that uses this engine.
        /// </summary>
        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            _installerState.InstallerEngine = _sessionManager.Current.CreateInstallerEngine();

            if (AppContext.Settings.ContainsSetting(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL))
            {
                // A location preset in settings goes through the same setter as user input, so it
                // validates and loads metadata the same way.
                this.ZarfFileLocation = AppContext.Settings.GetSettingValue(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL);
            }

            AppContext.UICultureChanged += OnUICultureChanged;
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);
            AppContext.UICultureChanged -= OnUICultureChanged;

            // Removing the setting on exit means the preset applies to only one visit of this
            // step.
            if (AppContext.Settings.ContainsSetting(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL))
            {
                // Remove the setting so that it does not remain on this view session next time the user wants to import one.
                AppContext.Settings.RemoveSetting(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL);
            }


        }

        public string NextText => Localization.InstallerAction_Install;

        public override string Header => Localization.Titles_CreateFromArchive;

        public override string Instruction => Localization.Instructions_CreateFromArchive;

        private void OnUICultureChanged(object sender, EventArgs e)
        {
        }

        public string Error => string.Empty;

        /// <summary>
        /// Maps the three bound property names to their error strings. Any other name yields null,
        /// and Error is always empty, so only field-level errors are reported.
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
    }
}
