/*
 * Drives a wizard step that either exports an existing environment to an archive file or, in New
 * mode, collects a name, root, description and export path for a new environment and then moves
 * on. Editing ExportLocation or ExportFileName re-runs naming validation and stores the message in
 * ExportFileNamingError, which both CanGoNext and the IDataErrorInfo indexer read. The command
 * given to the view is built once: outside New mode it runs ExportEnvironment, which checks free
 * space and overwriting before calling the installer engine. In New mode it checks the path and
 * naming, then advances, and OnExitingNode copies the chosen values into the shared
 * InstallerState. OnNodeEntered seeds defaults, and OnNodeExit saves the export location as a
 * setting.
 */
using Infralution.Localization.Wpf;
using Newtonsoft.Json;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.IO;
using System.Linq;

namespace Cyletec.Mugen
{
    public class FileExportViewModel : WizardControlViewModelBase, IDataErrorInfo
    {
        #region privates

        /// <summary>
        /// Shared with other wizard steps. It supplies CacheLocation and the install-root MRU list,
        /// and in New mode it receives NewEnvironmentDetails and the export configuration when the
        /// wizard moves forward.
        /// </summary>
        private readonly InstallerState _installerState;

        private string _finalArchiveSize = string.Empty;
        private string _exportLocation = string.Empty;
        private string _exportFileName = string.Empty;
        private string _exportFileNamingError = string.Empty;

        private string _newEnvironmentName = string.Empty;
        private string _newEnvironmentLocation = string.Empty;
        private bool _allowOverridingName;
        private bool _allowOverridingPathRoot;
        private bool _allowOverridingPathLeaf;
        private bool _includeBinaries = true;
        private string _newEnvironmentDescription = string.Empty;

        /// <summary>
        /// Sum of piece lengths across all installed releases, set on entry only when environment
        /// information is read-only. Before exporting it is compared with the drive's free space,
        /// so it stays zero until OnNodeEntered computes it.
        /// </summary>
        private double _finalExportSize;

        /// <summary>
        /// Filled lazily by ExportEnvironmentCommand. Once built, its action stays fixed even if
        /// the mode changes later.
        /// </summary>
        public ICommand _ExportEnvironmentCommand;

        #endregion



        public FileExportViewModel(InstallerState installerState,
                                   IUIApplicationState appState,
                                   IMugenStateMachineNode previousNode)
            : base(appState, previousNode)
        {
            _installerState = installerState;
        }

        #region privates

        /// <summary>
        /// A naming result other than None takes priority over the directory check, so the
        /// validator's message wins over the generic invalid-path message. An empty string means no
        /// error. The async validation is waited on through Result.
        /// </summary>
        private void UpdateExportNamingErrors()
        {
            NamingValidationResult result = EnvironmentInfo.ValidateNewEnvironmentNamingAsync(this.ExportLocation, this.ExportFileName, true).Result;
            if (result.ErrorType != InstallationNamingErrorType.None)
                this.ExportFileNamingError = result.LocalizedErrorMessage;
            else if (!Utils.IsDirectoryValid(this.ExportLocation, true))
                this.ExportFileNamingError = Localization.InstallerViewModel_InvalidExportFullFileNameValidation;
            else
                this.ExportFileNamingError = string.Empty;
        }

        /// <summary>
        /// Steps run in this order: show the busy popup, validate the normalized location, compare
        /// free space, validate the file name, confirm overwriting, delete any old file, create the
        /// folder, build the configuration, export, report success and step back. Any exception is
        /// shown as an error. The popup closes in finally, which also covers the early returns.
        /// </summary>
        public async void ExportEnvironment()
        {
            BusyPopup popup = new BusyPopup()
            {
                Title = Localization.InstallerViewModel_ExportingEnvironment
            };
            try
            {
                popup.Show();
                IInstallerEngine installerEngine = Session.Disconnected.CreateInstallerEngine();
                // GetFullPath resolves relative segments, so "C:\Exports\..\Out" becomes "C:\Out".
                // An invalid path throws here and is reported by the catch.
                var cleanExportLocation = Path.GetFullPath(_exportLocation);
                var validationLocation = EnvironmentInfo.ValidateNewEnvironmentLocationAsync(cleanExportLocation, true);

                // Any non-empty validator message aborts the export with the generic invalid-name
                // popup, not the validator's own text.
                if (!string.IsNullOrEmpty(validationLocation.Result.LocalizedErrorMessage))
                {
                    await MessagePopup.Show(Localization.InstallerViewModel_MugenError,
                       Localization.InstallerViewModel_InvalidExportFullFileName, PopupButtons.OK, PopupIcon.Error);

                    return;
                }

                // Free space is measured on the root of the target path, e.g. "C:\" for
                // "C:\Exports\Sub".
                DriveInfo drive = new DriveInfo(Directory.GetDirectoryRoot(cleanExportLocation));
                ulong leftSpace = (ulong)drive.AvailableFreeSpace;

                // The required size is the raw sum of piece lengths. For example, 5 GB of pieces
                // with 3 GB free stops here, and the popup shows both sizes.
                if (leftSpace < _finalExportSize)
                {
                   await MessagePopup.Show(Localization.InstallerViewModel_MugenError,
                       string.Format(Localization.InstallerViewModel_NoSpaceError,Utils.SizeConverter((ulong)_finalExportSize), Utils.SizeConverter(leftSpace)), PopupButtons.OK, PopupIcon.Error);

                    return;
                }

                // ExportFullPath is empty when either part is empty or combining the path throws,
                // so this also rejects unusable paths. The exception text reaches the user through
                // the catch.
                if (string.IsNullOrEmpty(ExportFullPath) || !Utils.IsFilenameValid(ExportFileName))
                    throw new MugenException(Localization.InstallerModel_InvalidFileName);
                if (!await this.CheckExportPathAsync())
                    return;
                // Reached only when no file exists or the user agreed to overwrite it. The old
                // archive is removed before the export writes a new one.
                Utils.SafeFileDelete(this.ExportFullPath, 1);

                if (!Directory.Exists(cleanExportLocation))
                    Directory.CreateDirectory(cleanExportLocation);

                UserDefinedEnvironmentExportConfiguration configuration = GetExportConfig();
                if (!Authentication.Instance.IsConnected)
                    _ = ((EnvironmentInfo)this.EnvironmentToExport).Context;
                // No progress reporter and no cancellation token are passed, so the export runs to
                // completion while the busy popup stays open.
                await installerEngine.ExportEnvironmentAsync(configuration, null, CancellationToken.None);
                await MessagePopup.Show(Localization.Dialog_Success, string.Format(Localization.Dialog_MegaZarfCreated,(object) this.ExportFullPath), PopupButtons.OK, PopupIcon.Information);
                this.ParentStateMachine.TryGoPreviousAsync();
            }
            catch (Exception ex)
            {
                MessagePopup.ShowError(ex.Message);
            }
            finally
            {
                popup.Close();
            }
        }


        private UserDefinedEnvironmentExportConfiguration GetExportConfig()
        {
            UserDefinedEnvironmentExportConfiguration configuration = new UserDefinedEnvironmentExportConfiguration()
            {
                CacheLocation = this._installerState.CacheLocation,
                EnvironmentInformation = this.EnvironmentToExport,
                Filename = this.ExportFullPath,
                AllowLocationOverride = AllowOverridingPathRoot,
                AllowNameOverride = AllowOverridingName,
                Description = NewEnvironmentDescription,
                CreatedBy = Environment.UserDomainName + @"\" + Environment.UserName,
                IncludeBinaries = IncludeBinaries
            };
            return configuration;
        }
        #endregion


        #region Properties

        /// <summary>
        /// The setters of this property and of NewEnvironmentName and NewEnvironmentDescription
        /// also raise CanGoNext, because all three are required there.
        /// </summary>
        public string NewEnvironmentLocation
        {
            get
            {
                return this._newEnvironmentLocation;
            }
            set
            {
                this.SetProperty<String>(ref this._newEnvironmentLocation, value, "NewEnvironmentLocation");
                OnPropertyChanged("CanGoNext");
            }
        }

        public bool AllowOverridingPathLeaf
        {
            get
            {
                return this._allowOverridingPathLeaf;
            }
            set
            {
                this.SetProperty<Boolean>(ref this._allowOverridingPathLeaf, value, "AllowOverridingPathLeaf");
            }
        }

        public bool AllowOverridingPathRoot
        {
            get
            {
                return this._allowOverridingPathRoot;
            }
            set
            {
                this.SetProperty<Boolean>(ref this._allowOverridingPathRoot, value, "AllowOverridingPathRoot");
            }
        }

        public bool IncludeBinaries
        {
            get
            {
                return this._includeBinaries;
            }
            set
            {
                this.SetProperty<Boolean>(ref this._includeBinaries, value, "IncludeBinaries");
            }
        }



        /// <summary>
        /// True in every mode except New. In those modes the name and location are taken from
        /// EnvironmentToExport when the step is entered.
        /// </summary>
        public bool ReadOnlyEnvironmentInformation
        {
            get
            {
                return !(this._appState.MegazarfMode == MegazarfMode.New);
            }
        }
        public string NewEnvironmentName
        {
            get
            {
                return this._newEnvironmentName;
            }
            set
            {
                SetProperty<String>(ref this._newEnvironmentName, value, "NewEnvironmentName");
                OnPropertyChanged("CanGoNext");
            }
        }

        public bool AllowOverridingName
        {
            get
            {
                return this._allowOverridingName;
            }
            set
            {
                SetProperty<Boolean>(ref this._allowOverridingName, value, "AllowOverridingName");
            }
        }

        public string NewEnvironmentDescription
        {
            get
            {
                return this._newEnvironmentDescription;
            }
            set
            {
                SetProperty<String>(ref this._newEnvironmentDescription, value, "NewEnvironmentDescription");
                OnPropertyChanged("CanGoNext");
            }
        }


        /// <summary>
        /// Writes the field directly rather than through SetProperty, so validation and
        /// notifications run even when the value is unchanged. Validation runs first, so bound
        /// views see the updated error. ExportFullPath is derived from this value and is notified
        /// as well.
        /// </summary>
        public string ExportLocation
        {
            get
            {
                return this._exportLocation;
            }
            set
            {
                _exportLocation = value;
                this.UpdateExportNamingErrors();
                OnPropertyChanged("CanGoNext");
                OnPropertyChanged("ExportLocation");
                OnPropertyChanged("ExportFullPath");
                OnPropertyChanged("ExportFileName");
            }
        }

        /// <summary>
        /// Same pattern as ExportLocation: re-validate, then notify the derived full path and
        /// CanGoNext.
        /// </summary>
        public string ExportFileName
        {
            get
            {
                return this._exportFileName;
            }
            set
            {
                _exportFileName = value;
                this.UpdateExportNamingErrors();
                OnPropertyChanged("CanGoNext");
                OnPropertyChanged("ExportFullPath");
                OnPropertyChanged("ExportFileName");
            }
        }

        public string ExportFileNamingError
        {
            get
            {
                return this._exportFileNamingError;
            }
            set
            {
                SetProperty<String>(ref this._exportFileNamingError, value, "ExportFileNamingError");
            }
        }
        /// <summary>
        /// For example, location "C:\Exports" and name "Env1" give "C:\Exports\Env1.megazarf". It
        /// returns empty when either part is empty or the path APIs reject the input (bad
        /// characters, unsupported format, too long, or access denied), and callers treat empty as
        /// invalid.
        /// </summary>
        private string ExportFullPath
        {
            get
            {
                var validLocation = !string.IsNullOrEmpty(ExportLocation);
                var validFileName = !string.IsNullOrEmpty(ExportFileName);
                if (validLocation && validFileName)
                {
                    try
                    {
                        return Path.Combine(Path.GetFullPath(ExportLocation), ExportFileName + ".megazarf");
                    }
                    catch (ArgumentException) { }
                    catch (NotSupportedException) { }
                    catch (PathTooLongException) { }
                    catch (System.Security.SecurityException) { }
                }

                return string.Empty;
            }
        }

        public string FinalArchiveSize
        {
            get
            {
                return _finalArchiveSize;
            }
            set
            {
                SetProperty<string>(ref _finalArchiveSize, value, nameof(FinalArchiveSize));
            }
        }

        /// <summary>
        /// The mode is checked only on first access. Both variants take CanExecute from the parent
        /// state machine's CanGoNext.
        /// </summary>
        public ICommand ExportEnvironmentCommand
        {
            get
            {
                if (this._ExportEnvironmentCommand == null)
                {
                    if (this._appState.MegazarfMode != MegazarfMode.New)
                    {
                        this._ExportEnvironmentCommand = new RelayCommand((Action)(() => this.ExportEnvironment()), () => this.ParentStateMachine.CanGoNext);
                    }
                    else
                    {
                        this._ExportEnvironmentCommand = new RelayCommand(GoNextAfterExportPathCheck, () => this.ParentStateMachine.CanGoNext);
                    }
                }
                return this._ExportEnvironmentCommand;
            }
        }

        /// <summary>
        /// Advances only if overwriting is accepted and the new environment's name and root
        /// validate. The existing archive file is deleted before GoNext.
        /// HasNewEnvironmentNamingErrors shows its own popup when it fails, and OnExitingNode runs
        /// it again on the way out.
        /// </summary>
        public async void GoNextAfterExportPathCheck()
        {
            if (await this.CheckExportPathAsync() && !this.HasNewEnvironmentNamingErrors())
            {
                Utils.SafeFileDelete(this.ExportFullPath, 1);
                base.GoNext();
            }
        }

        /// <summary>
        /// Returns true when no file exists at ExportFullPath or the user answers Yes. No or Cancel
        /// returns false. An empty path makes File.Exists return false, so this returns true
        /// without asking.
        /// </summary>
        private async Task<bool> CheckExportPathAsync()
        {
            bool canContinue = true;
            if (File.Exists(this.ExportFullPath))
            {
                PopupResult val = await MessagePopup.Show(Localization.InstallerViewModel_MugenAttention, string.Format(Localization.InstallerViewModel_FileExistPopup,(object)this.ExportFullPath), PopupButtons.YesNo);
                if (val == PopupResult.No || val == PopupResult.Cancel)
                    canContinue = false;
            }
            return canContinue;
        }

        public IEnvironmentInfo EnvironmentToExport { get; set; }

        #endregion

        #region implemented abstract members of StateMachineViewModelBase

        /// <summary>
        /// Only New mode has a following step, the new-environment step. Every other mode returns
        /// null.
        /// </summary>
        public override IMugenStateMachineNode GetNextStep()
        {
            if (this._appState.MegazarfMode == MegazarfMode.New)
                return (IMugenStateMachineNode)WizardFlows.NewEnvironmentFlow.GetStep<NewEnvironmentControlViewModel>();
            return null;
        }

        public override string ViewTypeName => "Cyletec.Mugen.Views.FileExportControl";

        public override bool CanChangeSignin => false;

        public override bool CanGoPrevious => true;

        /// <summary>
        /// Requires all five text fields to be present and no export naming error. The naming error
        /// is kept current by the ExportLocation and ExportFileName setters.
        /// </summary>
        public override bool CanGoNext
        {
            get
            {

                if (Utils.IsStringMissing(this.ExportFileName))
                    return false;
                if (Utils.IsStringMissing(this.ExportLocation))
                    return false;
                if (Utils.IsStringMissing(this.NewEnvironmentLocation))
                    return false;
                if (Utils.IsStringMissing(this.NewEnvironmentName))
                    return false;
                if (Utils.IsStringMissing(this.NewEnvironmentDescription))
                    return false;
                if (!string.IsNullOrEmpty(this.ExportFileNamingError))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Returns false only when both the name result and the location result are None. Otherwise
        /// it picks one message, shows it and returns true. When both results have the same type, a
        /// NameConflict uses the name message and any other type uses the location message. When
        /// the types differ, the name message is used if the name has an error, else the location
        /// message. Example: name None and location invalid gives the location message.
        /// </summary>
        private bool HasNewEnvironmentNamingErrors()
        {
            // Variables such as %USERPROFILE% are expanded only for validation. The stored
            // NewEnvironmentLocation, which becomes Root on exit, stays unexpanded.
            var environmentRootPath = Environment.ExpandEnvironmentVariables(NewEnvironmentLocation);
            var environmentName = NewEnvironmentName;
            NamingValidationResult nameResult = (NamingValidationResult)string.Empty;
            NamingValidationResult locationResult = (NamingValidationResult)string.Empty;

            nameResult = EnvironmentInfo.ValidateNewEnvironmentNamingAsync(environmentRootPath, environmentName, true).Result;
            locationResult = EnvironmentInfo.ValidateNewEnvironmentLocationAsync(environmentRootPath, false).Result;

            string errorMessage = null;

            if(nameResult.ErrorType == locationResult.ErrorType && nameResult.ErrorType == InstallationNamingErrorType.None)
            {
                return false;
            }

            if(nameResult.ErrorType == locationResult.ErrorType)
            {
                if (nameResult.ErrorType == InstallationNamingErrorType.NameConflict)
                {
                    errorMessage = nameResult.LocalizedErrorMessage;
                }
                else
                {
                    errorMessage = locationResult.LocalizedErrorMessage;
                }
                
            }
            if (string.IsNullOrEmpty(errorMessage) && nameResult.ErrorType != InstallationNamingErrorType.None)
            {
                errorMessage = nameResult.LocalizedErrorMessage;
            }

            if(string.IsNullOrEmpty(errorMessage) && locationResult.ErrorType != InstallationNamingErrorType.None)
            {
                errorMessage = locationResult.LocalizedErrorMessage;
            }

            MessagePopup.ShowError(errorMessage);

            return true;
        }

        /// <summary>
        /// Checks run only when moving forward in New mode and not starting over. A naming error
        /// returns false, which keeps the wizard on this step. Otherwise the name, root and export
        /// configuration are stored in the shared state before the base logic runs.
        /// </summary>
        public override Task<bool> OnExitingNode(WizardDirection direction)
        {
            if (_appState.MegazarfMode == MegazarfMode.New && direction == WizardDirection.GoNext && !ParentStateMachine.IsStartingOver)
            {
                if (HasNewEnvironmentNamingErrors())
                {
                    return Task.FromResult(false);
                }

                _installerState.NewEnvironmentDetails = new NewEnvironmentDetails
                {
                    Name = this.NewEnvironmentName,
                    Root = this.NewEnvironmentLocation
                };
                _installerState.ExportEnvironmentConfiguration = GetExportConfig();
            }
            return base.OnExitingNode(direction);
        }


        /// <summary>
        /// The culture subscription made here is removed in OnNodeExit. Entering forward resets the
        /// override flags and IncludeBinaries to true, while entering backward keeps the user's
        /// earlier choices.
        /// </summary>
        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            this._appState.UICultureChanged += OnUICultureChanged;
            if (direction == WizardDirection.GoNext)
            {
                this.AllowOverridingName      = true;
                this.AllowOverridingPathLeaf  = true;
                this.AllowOverridingPathRoot  = true;
                this.IncludeBinaries          = true;
            }
            try
            {
                if (this._appState.MegazarfMode == MegazarfMode.New && direction == WizardDirection.GoNext)
                {
                    this._allowOverridingPathRoot = true;
                    this._allowOverridingName = true;
                    // The first MRU entry becomes the default root. If the list is null or empty,
                    // the location keeps its previous value.
                    if (this._installerState.InstallRootMRUs != null && this._installerState.InstallRootMRUs.Any())
                    {
                        NewEnvironmentLocation = this._installerState.InstallRootMRUs[0];
                    }
                    NewEnvironmentName = "NewEnvironment";
                    NewEnvironmentDescription = Localization.Labels_Description;
                    // Setting the file name validates it against the previous location. The error
                    // is then cleared, and assigning ExportLocation below validates again with
                    // both values set.
                    ExportFileName = @"NewExport";
                    ExportFileNamingError = string.Empty;

                    // The default is a folder under the user's personal folder, unless a saved
                    // setting exists. OnNodeExit writes that setting.
                    string defaultLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NDI", "Exports");
                    if (_appState.Settings.ContainsSetting("DefaultExportEnvironmentLocation"))
                    {
                        defaultLocation = _appState.Settings.GetSettingValue("DefaultExportEnvironmentLocation");
                    }

                    ExportLocation = defaultLocation;
                }
                // Any mode other than New needs EnvironmentToExport. If it is null, the thrown
                // message is shown and the wizard steps back through the catch.
                if (this.ReadOnlyEnvironmentInformation)
                {
                    if (this.EnvironmentToExport == null)
                        throw new Exception(Localization.InstallerViewModel_ExportFailed);
                    // Each piece length is widened to long before summing. For example, pieces of
                    // 100 and 250 bytes in one release and 50 in another give 400.
                    _finalExportSize = this.EnvironmentToExport.InstalledReleases.SelectMany(r => r.Pieces).Sum(p => (long)p.Length);
                    this.FinalArchiveSize = String.Format(Localization.InstallerViewModel_ExportFinalSize, Utils.SizeConverter((ulong)this._finalExportSize));
                    this.NewEnvironmentName = this.EnvironmentToExport.Name;
                    this.NewEnvironmentLocation = this.EnvironmentToExport.Root;
                    this.NewEnvironmentDescription = Localization.Labels_Description;
                }
            }
            catch (Exception ex)
            {
                MessagePopup.ShowError(ex.Message);
                this.ParentStateMachine.TryGoPreviousAsync();
            }

        }

        /// <summary>
        /// The current ExportLocation is saved in every direction, empty or not, and becomes the
        /// default the next time New mode enters this step.
        /// </summary>
        public override void OnNodeExit(WizardDirection direction)
        {
            _appState.Settings.AddOrUpdateSetting("DefaultExportEnvironmentLocation", ExportLocation);
            base.OnNodeExit(direction);
            this._appState.UICultureChanged -= OnUICultureChanged;
        }

        public string NextText
        {
            get
            {
                if (this._appState.MegazarfMode != MegazarfMode.New)
                    return Localization.InstallerViewModel_Export;
                else
                    return Localization.InstallerViewModel_Next;
            }
        }

        public override string Header
        {
            get
            {
                if (this._appState.MegazarfMode == MegazarfMode.New)
                    return Localization.Labels_ChooseLocation;
                else
                    return Localization.Titles_ExportEnvironment;
            }
        }

        public override string Instruction
        {
            get
            {
                if (this._appState.MegazarfMode != MegazarfMode.New)
                    return Localization.Instructions_ExportEnvironment;
                else
                    return Localization.Instructions_ExportEnvironmentFromSelection;
            }
        }

        #endregion

        #region UI Localization Events

        private void OnUICultureChanged(object sender, EventArgs e)
        {
        }

        #endregion

        #region IDataErrorInfo implementation

        public string Error
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only ExportFileName reports an error, using the text kept by UpdateExportNamingErrors.
        /// Other columns return null, which WPF validation treats as no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string str = null;
                if (columnName == "ExportFileName")
                    str = this.ExportFileNamingError;
                return str;
            }
        }
        #endregion
    }

}
