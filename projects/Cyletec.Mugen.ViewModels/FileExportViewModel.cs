/*
 * Backs one wizard step that chooses where a .megazarf export file is written. What happens next
 * depends on AppContext.MegazarfMode. In BuildFromChecklist mode the fields are editable:
 * OnNodeEntered fills in defaults, and OnExitingNode checks the name and location, then writes
 * NewEnvironmentDetails and an export configuration into the shared installer state for the next
 * node. In any other mode OnNodeEntered reads EnvironmentToExport and sums its piece lengths, and
 * the command runs ExportEnvironment, which checks free space, confirms overwrites and calls the
 * installer engine. The last export location is saved to settings on exit and becomes the next
 * default.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Implements IDataErrorInfo only for ExportFileName. The indexer returns ExportFileNamingError
    /// for that column and null for every other one, and Error is always empty, so a binding shows
    /// the naming message next to the file name box only.
    /// </summary>
    public class FileExportViewModel : WizardControlViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Installer state shared between wizard nodes. It supplies CacheLocation and
        /// InstallRootMRUs, and in BuildFromChecklist mode receives NewEnvironmentDetails and
        /// ExportEnvironmentConfiguration when the user moves forward.
        /// </summary>
        private readonly IInstallerState _installerState;
        private bool _allowOverridingName = false;
        private bool _allowOverridingPathRoot = false;
        private bool _allowOverridingPathLeaf = false;
        /// <summary>
        /// Total bytes of every piece in EnvironmentToExport's installed releases. It is set in
        /// OnNodeEntered only when ReadOnlyEnvironmentInformation is true, and ExportEnvironment
        /// compares it with the drive's free space.
        /// </summary>
        private double _finalExportSize;
        /// <summary>
        /// Localized display text built from _finalExportSize, not a number.
        /// </summary>
        private string _finalArchiveSize = string.Empty;
        private string _exportLocation = string.Empty;
        private string _exportFileName = string.Empty;
        /// <summary>
        /// Empty means the export name and location passed validation; any other text makes
        /// CanGoNext false.
        /// </summary>
        private string _exportFileNamingError = string.Empty;
        private readonly IEnvironmentService _environmentService;
        private readonly IAuthenticationService _authentication;
        private readonly ISessionManager _sessionManager;
        private readonly IMessageDispatcher _messageDispatcher;
        private string _newEnvironmentName = string.Empty;
        private string _newEnvironmentLocation = string.Empty;
        private bool _includeBinaries = true;
        private string _newEnvironmentDescription = string.Empty;

        public FileExportViewModel(
            IInstallerState installerState, IEnvironmentService environmentService, 
            IAuthenticationService authentication, ISessionManager sessionManager, 
            IMessageDispatcher messageDispatcher)
        {
            _installerState = installerState;
            _environmentService = environmentService;
            _authentication = authentication;
            _sessionManager = sessionManager;
            _messageDispatcher = messageDispatcher;
        }

        /// <summary>
        /// Asks the environment service to validate ExportFileName inside ExportLocation, waiting
        /// for the result through .Result. Only if that reports no error is the directory itself
        /// checked. The first failure's message is stored, or an empty string when both pass.
        /// Example: a valid name in a directory that IsDirectoryValid rejects gives the
        /// InvalidExportFullFileNameValidation text.
        /// </summary>
        private void UpdateExportNamingErrors()
        {
            var namingValidity = _environmentService.ValidateNewEnvironmentNamingAsync(ExportLocation, ExportFileName, true).Result;

            if (namingValidity.ErrorType != InstallationNamingErrorType.None)
            {
                ExportFileNamingError = namingValidity.LocalizedErrorMessage;
            }
            else
            {
                if (!FileSystemUtils.IsDirectoryValid(ExportLocation, true))
                {
                    ExportFileNamingError = Localization.InstallerViewModel_InvalidExportFullFileNameValidation;
                }
                else
                {
                    ExportFileNamingError = string.Empty;
                }
            }
        }

        // Property is 'get' only: if user wants to modify the target environment, they should go back to Environment selection step
        public bool ReadOnlyEnvironmentInformation => AppContext.MegazarfMode != MegazarfMode.BuildFromChecklist;

        /// <summary>
        /// Each NewEnvironment* setter also raises CanGoNext, because CanGoNext requires all three
        /// values to be present.
        /// </summary>
        public string NewEnvironmentName
        {
            get => _newEnvironmentName;
            set
            {
                SetProperty(ref _newEnvironmentName, value); OnPropertyChanged(nameof(CanGoNext));
            }

        }

        /// <summary>
        /// Copied into the export configuration as AllowNameOverride.
        /// </summary>
        public bool AllowOverridingName
        {
            get => _allowOverridingName;
            set
            {
                SetProperty(ref _allowOverridingName, value);
            }

        }

        public string NewEnvironmentDescription
        {
            get => _newEnvironmentDescription;
            set
            {
                SetProperty(ref _newEnvironmentDescription, value); OnPropertyChanged(nameof(CanGoNext));
            }
        }
        
        public string NewEnvironmentLocation
        {
            get => _newEnvironmentLocation;
            set
            {
                SetProperty(ref _newEnvironmentLocation, value); OnPropertyChanged(nameof(CanGoNext));
            }
        }

        public bool AllowOverridingPathLeaf
        {
            get => _allowOverridingPathLeaf;
            set
            {
                SetProperty(ref _allowOverridingPathLeaf, value);
            }
        }

        /// <summary>
        /// Copied into the export configuration as AllowLocationOverride.
        /// </summary>
        public bool AllowOverridingPathRoot
        {
            get => _allowOverridingPathRoot;
            set
            {
                SetProperty(ref _allowOverridingPathRoot, value);
            }
        }

        /// <summary>
        /// Copied into the export configuration; it is reset to true on every forward entry.
        /// </summary>
        public bool IncludeBinaries
        {
            get => _includeBinaries;
            set
            {
                SetProperty(ref _includeBinaries, value);
            }
        }

        /// <summary>
        /// Does not use SetProperty, so validation and notifications run even when the value is
        /// unchanged.
        /// </summary>
        public string ExportLocation
        {
            get => _exportLocation;
            set
            {
                _exportLocation = value;
                // Validation runs before the notifications, so bindings that re-read CanGoNext and
                // the error indexer see the new error state.
                UpdateExportNamingErrors();
                OnPropertyChanged(nameof(CanGoNext));
                OnPropertyChanged(nameof(ExportLocation));
                OnPropertyChanged(nameof(ExportFullPath));
                OnPropertyChanged(nameof(ExportFileName));
            }
        }

        /// <summary>
        /// Same pattern as ExportLocation: store the value, revalidate, then notify CanGoNext,
        /// ExportFullPath and this property.
        /// </summary>
        public string ExportFileName
        {
            get => _exportFileName;
            set
            {
                _exportFileName = value;
                UpdateExportNamingErrors();
                OnPropertyChanged(nameof(CanGoNext));
                OnPropertyChanged(nameof(ExportFullPath));
                OnPropertyChanged(nameof(ExportFileName));
            }
        }

        public string ExportFileNamingError
        {
            get => _exportFileNamingError;
            set => SetProperty(ref _exportFileNamingError, value);
        }

        /// <summary>
        /// Resolves ExportLocation to an absolute path and adds the file name plus ".megazarf". For
        /// example, location "C:\Exports" and name "NewExport" give
        /// "C:\Exports\NewExport.megazarf". It returns an empty string when either part is null or
        /// empty, or when path resolution throws one of the caught exceptions, so callers test for
        /// empty instead of catching.
        /// </summary>
        public string ExportFullPath
        {
            get
            {
                if (!string.IsNullOrEmpty(ExportLocation) && !string.IsNullOrEmpty(ExportFileName))
                {
                    try
                    {
                        return Path.Combine(Path.GetFullPath(ExportLocation), ExportFileName + ".megazarf");
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (NotSupportedException)
                    {
                    }
                    catch (PathTooLongException)
                    {
                    }
                    catch (System.Security.SecurityException)
                    {
                    }
                }

                return string.Empty;
            }
        }

        public string FinalArchiveSize
        {
            get => _finalArchiveSize;
            set => SetProperty(ref _finalArchiveSize, value);
        }

        /// <summary>
        /// Backing field for the lazily built command below.
        /// </summary>
        public IAsyncCommand _ExportEnvironmentCommand;
        public IAsyncCommand ExportEnvironmentCommand
        {
            get
            {
                // The command is built once, on first read. The mode at that moment decides which
                // handler it runs for the life of this instance. CanExecute defers to the parent
                // state machine's CanGoNext.
                if (_ExportEnvironmentCommand is null)
                {
                    if (AppContext.MegazarfMode != MegazarfMode.BuildFromChecklist)
                    {
                        _ExportEnvironmentCommand = new AsyncRelayCommand(ExportEnvironment, () => ParentStateMachine.CanGoNext);
                    }
                    else
                    {
                        _ExportEnvironmentCommand = new AsyncRelayCommand(GoNextAfterExportPathCheck, () => ParentStateMachine.CanGoNext);
                    }                   
                }

                return _ExportEnvironmentCommand;
            }

        }

        /// <summary>
        /// Handler used in BuildFromChecklist mode. It confirms an overwrite, checks the new
        /// environment's name and location (which shows its own error), deletes any existing file
        /// at the export path, and then advances the wizard.
        /// </summary>
        public async Task GoNextAfterExportPathCheck()
        {
            // Because of short-circuiting, a declined overwrite skips the naming check and its
            // error popup.
            if (await CheckExportPathAsync() && !await HasNewEnvironmentNamingErrors())
            {
                FileSystemUtils.SafeFileDelete(ExportFullPath);

                await GoNext();
            }
        }

        /// <summary>
        /// Returns true when no file exists at ExportFullPath. If one does, it asks the user, and
        /// only a No or Cancel answer returns false; any other answer lets the caller continue.
        /// </summary>
        private async Task<bool> CheckExportPathAsync()
        {
            bool canContinue = true;

            if (File.Exists(ExportFullPath))
            {
                var userResult = await _messageDispatcher.Show(
                                            Localization.InstallerViewModel_MugenAttention,
                                            string.Format(Localization.InstallerViewModel_FileExistPopup, ExportFullPath),
                                            PopupButtons.YesNo,
                                            PopupIcon.Warning);

                if (userResult == PopupResult.No || userResult == PopupResult.Cancel)
                {
                    canContinue = false;
                }
            }

            return canContinue;
        }

        /// <summary>
        /// Export handler for modes other than BuildFromChecklist. It validates the location,
        /// checks disk space and the file name, confirms an overwrite, deletes the old file,
        /// creates the directory and exports. The busy popup is closed in finally on every exit,
        /// including early returns, and any exception becomes an error message.
        /// </summary>
        public async Task ExportEnvironment()
        {
            BusyPopup busyPopup = new BusyPopup { Title = Localization.InstallerViewModel_ExportingEnvironment };

            try
            {
                PopupManager.Show(busyPopup);

                var engine = _sessionManager.Disconnected.CreateInstallerEngine();
                // GetFullPath can throw on a malformed location; that lands in the catch below and
                // is shown to the user.
                string cleanExportLocation = Path.GetFullPath(_exportLocation);

                // Verify export naming
                var namingValidity = await _environmentService.ValidateNewEnvironmentLocationAsync(cleanExportLocation, true);

                // Only the presence of a message is tested here, not the error type.
                if (!string.IsNullOrEmpty(namingValidity.LocalizedErrorMessage))
                {
                    await _messageDispatcher.Show(
                        Localization.InstallerViewModel_MugenError, 
                        Localization.InstallerViewModel_InvalidExportFullFileName, 
                        PopupButtons.OK, 
                        PopupIcon.Error);

                    return;
                }

                // Calculate space available on local machine
                DriveInfo local = new DriveInfo(Directory.GetDirectoryRoot(cleanExportLocation));
                // Free space is read from the drive holding the export location's root. Example:
                // pieces totalling 5 GB with 2 GB free trigger NoSpaceError, with both sizes
                // formatted by SizeConverter.
                ulong bytesAvailable = (ulong)local.AvailableFreeSpace;

                if (bytesAvailable < _finalExportSize)
                {
                    await _messageDispatcher.Show(
                        Localization.InstallerViewModel_MugenError, 
                        string.Format(Localization.InstallerViewModel_NoSpaceError, Utils.SizeConverter((ulong)_finalExportSize), Utils.SizeConverter(bytesAvailable)), 
                        PopupButtons.OK,
                        PopupIcon.Error);

                    return;
                }

                // An empty full path means ExportFullPath could not build a path. The thrown
                // exception is caught below and its localized message is shown.
                if (string.IsNullOrEmpty(ExportFullPath) || !FileSystemUtils.IsFilenameValid(ExportFileName))
                    throw new MugenException(Localization.InstallerModel_InvalidFileName);

                // Confirm overwrite if the file does exist
                if (!await CheckExportPathAsync())
                {
                    // The user declined to overwrite, so nothing has been deleted or written yet.
                    return;
                }
                                
                // Make sure any potential existing file is deleted first.
                FileSystemUtils.SafeFileDelete(ExportFullPath);

                // Ensure the write location exists            
                if (!FileSystemUtils.DirectoryExists(cleanExportLocation))
                {
                    // Creates the target folder, so a location that does not exist yet can still
                    // be used.
                    Directory.CreateDirectory(cleanExportLocation);
                }

                // Export
                var config = GetExportConfig();

                // The configuration is read from the current properties just before the engine
                // writes to ExportFullPath.
                await engine.ExportEnvironmentAsync(config);

                await _messageDispatcher.Show(
                    Localization.Dialog_Success, 
                    string.Format(Localization.Dialog_MegaZarfCreated, ExportFullPath), 
                    PopupButtons.OK, 
                    PopupIcon.Info);

                // After a successful export the wizard steps back rather than forward.
                await ParentStateMachine.TryGoPreviousAsync();
            }
            catch (Exception ex)
            {
                await _messageDispatcher.ShowError(ex.Message);
            }
            finally
            {
                busyPopup.Close();
            }
        }

        private UserDefinedEnvironmentExportConfiguration GetExportConfig()
        {
            var config = new UserDefinedEnvironmentExportConfiguration
            {
                CacheLocation = _installerState.CacheLocation,
                EnvironmentInformation = EnvironmentToExport,
                Filename = ExportFullPath,
                AllowLocationOverride = AllowOverridingPathRoot,
                AllowNameOverride = AllowOverridingName,
                Description = NewEnvironmentDescription,
                CreatedBy = Environment.UserDomainName + @"\" + Environment.UserName,
                IncludeBinaries = IncludeBinaries
            };

            return config;
        }

        /// <summary>
        /// Must be set before this node is entered in any mode other than BuildFromChecklist;
        /// otherwise OnNodeEntered throws and the wizard goes back.
        /// </summary>
        public IEnvironmentInfo EnvironmentToExport
        {
            get;
            set;
        }

        /// <summary>
        /// A null result keeps the wizard on this step; only BuildFromChecklist continues to a
        /// NewEnvironmentControlViewModel node.
        /// </summary>
        public override IMugenStateMachineNode GetNextStep()
        {
            // In mode BuildFromChecklist: NewEnvironmentDetails still needed before operation to define the MGZ source environment information.
            if (AppContext.MegazarfMode == MegazarfMode.BuildFromChecklist)
            {
                return ViewModelFactory.GetWizardNode<NewEnvironmentControlViewModel>();
            }

            // Default behavior: keep same step
            return null;
        }
        public override string ViewTypeName => "Cyletec.Mugen.Views.FileExportControl";
        public override bool CanChangeSignin => false;
        public override bool CanGoPrevious => true;
        /// <summary>
        /// True only when all five text inputs are present and ExportFileNamingError is empty. In
        /// read-only mode OnNodeEntered fills the three NewEnvironment* values from
        /// EnvironmentToExport, so those checks pass there too.
        /// </summary>
        public override bool CanGoNext
        {
            get
            {
                if (Utils.IsStringMissing(ExportFileName) || 
                    Utils.IsStringMissing(ExportLocation) ||
                    Utils.IsStringMissing(NewEnvironmentLocation) ||
                    Utils.IsStringMissing(NewEnvironmentName) || 
                    Utils.IsStringMissing(NewEnvironmentDescription))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(ExportFileNamingError))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Validates NewEnvironmentName and NewEnvironmentLocation, with environment variables
        /// expanded in the location. It returns false only when both checks report None. Otherwise
        /// it picks one message, shows it, and returns true, so callers only need to stop.
        /// </summary>
        public async Task<bool> HasNewEnvironmentNamingErrors()
        {
            // Input parameters
            string environmentRoot = Environment.ExpandEnvironmentVariables(NewEnvironmentLocation);
            string environmentName = NewEnvironmentName;

            NamingValidationResult nameValidity = string.Empty;
            NamingValidationResult locationValidity = string.Empty;

            nameValidity = _environmentService.ValidateNewEnvironmentNamingAsync(environmentRoot, environmentName, true).Result;
            locationValidity = _environmentService.ValidateNewEnvironmentLocationAsync(environmentRoot).Result;

            // Both checks must report None; one None alongside an error falls through to the
            // selection below.
            if (nameValidity.ErrorType == locationValidity.ErrorType && nameValidity.ErrorType == InstallationNamingErrorType.None)
            {
                return false;
            }

            string errorMessage = null;

            // Give preference to EnvironmentName error over install location error. 
            // Hypothesis: Setting the environment location implies creating the directory.
            // Setting the name does not.
            // Report nameValidity errors first.

            // Display the first error type you encouter. If there are mulitple ones, that's okay.
            if (nameValidity.ErrorType == locationValidity.ErrorType)
            {
                if (nameValidity.ErrorType == InstallationNamingErrorType.EnvironmentName)
                {
                    errorMessage = nameValidity.LocalizedErrorMessage;
                }
                else
                {
                    errorMessage = locationValidity.LocalizedErrorMessage;
                }                    
            }

            if (string.IsNullOrEmpty(errorMessage) && nameValidity.ErrorType != InstallationNamingErrorType.None)
            {
                errorMessage = nameValidity.LocalizedErrorMessage;
            }

            if (string.IsNullOrEmpty(errorMessage) && locationValidity.ErrorType != InstallationNamingErrorType.None)
            {
                errorMessage = locationValidity.LocalizedErrorMessage;
            }

            // The message is shown here, so callers do not display anything themselves.
            await _messageDispatcher.ShowError(errorMessage);

            return true;
        }

        /// <summary>
        /// Runs only in BuildFromChecklist mode when moving Next and not starting over. Returning
        /// false keeps the user on this step; otherwise the values are saved for the following
        /// node.
        /// </summary>
        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            // In mode BuildFromChecklist: save the new environment values to the state so the following step can use them
            if (AppContext.MegazarfMode == MegazarfMode.BuildFromChecklist && (direction == WizardDirection.Next && !ParentStateMachine.IsStartingOver))
            {
                // Check for naming errors
                if (await HasNewEnvironmentNamingErrors())
                {
                    return false;
                }

                // Save values
                _installerState.NewEnvironmentDetails = new NewEnvironmentDetails
                {
                    Name = this.NewEnvironmentName,
                    Root = this.NewEnvironmentLocation
                };

                // This stores the configuration built from the current inputs, so the later node
                // exports with these choices.
                _installerState.ExportEnvironmentConfiguration = GetExportConfig();
            }

            return await base.OnExitingNode(direction);
        }

        /// <summary>
        /// Subscribes to UICultureChanged, which OnNodeExit removes; keeping the pair balanced
        /// avoids stacking handlers on re-entry. A forward entry resets the override flags and
        /// IncludeBinaries to true in every mode.
        /// </summary>
        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);

            AppContext.UICultureChanged += OnUICultureChanged;

            if (direction == WizardDirection.Next)
            {
                // Instantiate the default overrides for all wizard routes
                AllowOverridingName = true;
                AllowOverridingPathLeaf = true;
                AllowOverridingPathRoot = true;
                IncludeBinaries = true;
            }                       

            try
            {
                // ------------------------------------
                // Setup for Environment export wizard chain (Editable User-defined environment properties)
                // ------------------------------------
                if (AppContext.MegazarfMode == MegazarfMode.BuildFromChecklist && direction == WizardDirection.Next)
                {
                    _allowOverridingPathRoot = true;
                    _allowOverridingName = true;
                    
                    if (_installerState.InstallRootMRUs != null && _installerState.InstallRootMRUs.Any())
                    {
                        // The first most-recently-used install root becomes the default location;
                        // if there are none, the previous value stays.
                        NewEnvironmentLocation = _installerState.InstallRootMRUs[0];
                    }

                    NewEnvironmentName = "NewEnvironment";
                    NewEnvironmentDescription = Localization.Labels_Description;
                    // The ExportFileName setter validates against whatever ExportLocation holds at
                    // this point. The error is then cleared, and the ExportLocation assignment
                    // below validates again with both values set.
                    ExportFileName = "NewExport";
                    ExportFileNamingError = string.Empty;

                    // Get the base path for building the default value
                    var defaultExportLocation = Path.Combine(
                                        Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                        "TORRALIX",
                                        "Exports");

                    // Get the default location value from the property bag
                    if (AppContext.Settings.ContainsSetting("DefaultExportEnvironmentLocation"))
                    {
                         // A location saved by OnNodeExit on an earlier visit overrides the
                         // default folder under the user's Personal folder.
                         defaultExportLocation = AppContext.Settings.GetSettingValue("DefaultExportEnvironmentLocation");
                    }
                    // Assign
                    ExportLocation = defaultExportLocation;
                }

                // ------------------------------------
                // End setup for Environment export wizard chain (Editable User-defined environment properties)
                // ------------------------------------


                // ------------------------------------
                // Setup for 'Dump Existing environment' wizard chain (Read-only user-defined environment properties)
                // ------------------------------------
                if (ReadOnlyEnvironmentInformation)
                {
                    // The throw is caught below, which shows the message and steps back.
                    if (EnvironmentToExport == null)
                    {
                        throw new Exception(Localization.InstallerViewModel_ExportFailed);
                    }

                    // Set the environment name and location input fields read only
                    // INTERNAL USE ONLY...
                    // These fields should be set before ExportLocation and ExportName
                    // because of an ugly chain of events
                    _finalExportSize = EnvironmentToExport.InstalledReleases.SelectMany(r => r.Pieces)
                                                     .Sum(p => p.Length);

                    // The sum is cast to ulong for SizeConverter, giving the localized size text
                    // shown on the page.
                    FinalArchiveSize = string.Format(Localization.InstallerViewModel_ExportFinalSize, Utils.SizeConverter((ulong)_finalExportSize));
                    // Filling these from the environment being exported lets CanGoNext's presence
                    // checks pass while the fields are read-only.
                    NewEnvironmentName = EnvironmentToExport.Name;
                    NewEnvironmentLocation = EnvironmentToExport.Root;
                    NewEnvironmentDescription = Localization.Labels_Description;
                    // ------------------------------------
                    // End setup for 'Dump Existing environment' wizard chain (Read-only user-defined environment properties)
                    // ------------------------------------
                }


            }
            catch (Exception ex)
            {
                // Any setup failure is shown and the wizard is sent back. Because this method is
                // void, TryGoPreviousAsync is started without being awaited.
                PopupManager.ShowError(ex.Message);
                ParentStateMachine.TryGoPreviousAsync();
            }
        }

        /// <summary>
        /// Saves ExportLocation in every mode and direction, so the next forward entry in
        /// BuildFromChecklist mode starts from it.
        /// </summary>
        public override void OnNodeExit(WizardDirection direction)
        {
            // Save the export location for easy recall on next use.
            AppContext.Settings.AddOrUpdateSetting("DefaultExportEnvironmentLocation", ExportLocation);

            base.OnNodeExit(direction);
            AppContext.UICultureChanged -= OnUICultureChanged;
        }

        /// <summary>
        /// Button label: "Next" when this step only collects details, "Export" when the command
        /// exports directly.
        /// </summary>
        public String NextText => AppContext.MegazarfMode == MegazarfMode.BuildFromChecklist ? Localization.InstallerViewModel_Next : Localization.InstallerViewModel_Export;
        public override string Header => AppContext.MegazarfMode == MegazarfMode.BuildFromChecklist ? Localization.Labels_ChooseLocation : Localization.Titles_ExportEnvironment;
        public override string Instruction => AppContext.MegazarfMode != MegazarfMode.BuildFromChecklist ? Localization.Instructions_ExportEnvironment : Localization.Instructions_ExportEnvironmentFromSelection;
        private void OnUICultureChanged(object sender, EventArgs e)
        {
        }

        public string Error => string.Empty;

        /// <summary>
        /// Only ExportFileName carries a validation message; other columns return null, meaning no
        /// error.
        /// </summary>
        public string this[string columnName] =>
            columnName == nameof(ExportFileName) ? ExportFileNamingError : null;
    }
}
