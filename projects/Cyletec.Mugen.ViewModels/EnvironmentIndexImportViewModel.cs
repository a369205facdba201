/*
 * Lets the user point at an existing environment folder on disk and import it through the
 * environment service, as the final wizard step. Setting SelectedSearchLocation validates the
 * folder at once (exists, naming, not already recorded, indexed) and sets PathError,
 * PathErrorString and IsActionReady. IndexCommand then runs the import without awaiting it. The
 * import switches IndexImportComplete and IndexImportSuccess, which drive the instruction text,
 * the success message and CanGoNext, and the wizard then goes on to environment selection.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    public class EnvironmentIndexImportViewModel : InstallerWizardControlViewModelBase
    {
        private readonly IEnvironmentService _envService;

        private string _envInstallationRoot;
        private string _envName;

        private ICommand _indexCommand;

        private string _selectedSearchLocation;

        private bool _indexImportComplete;
        private bool _indexImportSuccess;

        private string _pathErrorString;
        private bool _pathError;

        private NDIObservableCollection<string> _searchLocations;
        
        private bool _isActionReady;

        private string _indexSuccessDescription;

        public EnvironmentIndexImportViewModel(IInstallerState installerState, IApplicationContext appState, IEnvironmentService environmentService)
            : base(installerState)
        {
            _envService = environmentService;
        }

        public override bool RequireStartOverOnSignIn
        {
            get { return false; }
        }
        public override bool IsFinalStep
        {
            get { return true; }
        }
        public override bool CanGoNext
        {
            // Next is enabled only after an import succeeds.
            get { return IndexImportSuccess; }
        }
        public override string ViewTypeName
        {
            get { return "Cyletec.Mugen.Views.EnvironmentIndexImportView"; }
        }
        public override string Header
        {
            get { return Localization.Labels_EnvironmentIndexImport; }
        }
        public override string Instruction
        {
            // The instruction is hidden once an import has finished, whether it succeeded or
            // failed.
            get { return IndexImportComplete ? string.Empty : Localization.Instructions_EnvironmentIndexImport; }
        }
        public override IMugenStateMachineNode GetNextStep()
        {
            return ViewModelFactory.GetWizardNode<SelectEnvironmentControlViewModel>();
        }

        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            return await base.OnExitingNode(direction);
        }

        private void ImportIndex()
        {
            IndexImportEnvironment();
        }

        // using Task to fire and forget within this model.
#pragma warning disable 4014
        private async void IndexImportEnvironment()
        {
            try
            {
                // Reset state
                IndexImportComplete = false;

                // ImportEnvironment is not awaited, so success is recorded as soon as the call
                // returns without throwing.
                _envService.ImportEnvironment(SelectedSearchLocation);

                IndexImportSuccess = true;
            }
            catch (Exception ex)
            {
                // On failure the exception is logged, shown along with the log file path, and
                // success is set false.
                Logger.Instance.Log(ex, true);
                var text = string.Format(Localization.App_UnhandledExceptionText, Logger.Instance.LogFilePath) + "\n\n" + ex.ToString();
                await PopupManager.ShowError(text);
                
                IndexImportSuccess = false;
            }
            finally
            {
                // Runs for both outcomes; through its setter this also clears IsActionReady and
                // refreshes Instruction.
                IndexImportComplete = true;
            }
        }
#pragma warning restore 4014

        /// <summary>
        /// Checks run in order, and the first failure sets PathErrorString, which also sets
        /// PathError true, then returns false. A null path returns false and leaves the message
        /// unchanged.
        /// </summary>
        private bool ValidateSearchEnvironment(string fullPath)
        {
            if (fullPath == null)
            {
                return false;
            }

            if (!Directory.Exists(fullPath))
            {
                PathErrorString = Localization.Installer_SourceDirDoesNotExist;
                return false;
            }

            // Splits the path for the naming check, e.g. "D:\Envs\Main" gives root "D:\Envs" and
            // name "Main"; _envName is kept even if a later check fails and is used in the success
            // message.
            _envInstallationRoot = Path.GetDirectoryName(fullPath);
            _envName = Path.GetFileName(fullPath);

            var result = _envService.ValidateNewEnvironmentNaming(_envInstallationRoot, _envName, true);
            if (result.ErrorType != InstallationNamingErrorType.None)
            {
                PathErrorString = result.LocalizedErrorMessage;
                return false;
            }

            if(_envService.IsRecorded(fullPath))
            {
                PathErrorString = Localization.InstallerViewModel_NewInstallEnvAlreadyExist;
                return false;
            }

            // Called from the setter after SetProperty, so SelectedSearchLocation is expected to
            // hold the same value as fullPath here.
            if (!_envService.IsIndexed(SelectedSearchLocation))
            {
                PathErrorString = Localization.InstallerViewModel_EnvironmentHasNoIndex;
                return false;
            }

            // Setting null does not reset PathError; the setter of SelectedSearchLocation does
            // that from this method's result.
            PathErrorString = null;

            return true;
        }

        // Imports the selected environment
        public ICommand IndexCommand
        {
            // Created on first read and reused afterwards.
            get { return _indexCommand ?? (_indexCommand = new RelayCommand(() => this.ImportIndex())); }
        }

        // Search location that was selected/typed in the install location combobox
        public string SelectedSearchLocation
        {
            get { return _selectedSearchLocation; }
            set
            {
                SetProperty(ref _selectedSearchLocation, value);
                // Re-validates on every assignment, and readiness is always the inverse of the
                // error flag.
                PathError = !ValidateSearchEnvironment(value);
                IsActionReady = !PathError;
            }
        }

        // Indicates that Index Import flow has cpompleted in either SUCCESS/FAILURE
        public bool IndexImportComplete
        {
            get { return _indexImportComplete; }
            // Any assignment, true or false, clears IsActionReady and announces Instruction,
            // because Instruction is derived from this flag.
            set { SetProperty(ref _indexImportComplete, value); OnPropertyChanged("Instruction"); IsActionReady = false; }
        }
        // Used to show the environment import success/failure message.
        public bool IndexImportSuccess
        {
            get { return _indexImportSuccess; }
            set
            {
                SetProperty(ref _indexImportSuccess, value);

                if (value)
                {
                    // The message uses the name taken during the last validation, so the path must
                    // have been validated before the import.
                    this.IndexSuccessDescription = string.Format(Localization.InstallerViewModel__IndexSuccessDescription, _envName);
                }
            }
        }

        // Status update on whether there is a valid environment at the search location selected combobox
        public string PathErrorString
        {
            get { return _pathErrorString; }
            set
            {
                // Only a non-null message sets PathError; clearing the message leaves the flag for
                // the caller to reset.
                if (value != null)
                {
                    PathError = true;
                }
                SetProperty(ref _pathErrorString, value);
                OnPropertyChanged("IsActionReady");
            }
        }

        public bool PathError
        {
            get { return _pathError; }
            set
            {
                SetProperty(ref _pathError, value);
            }
        }

        // Recently selected install roots, for the install root combobox.
        public NDIObservableCollection<string> SearchLocations
        {
            get
            {
                // Built once from the MRU list on first read, so later changes to InstallRootMRUs
                // are not reflected here.
                if (_searchLocations == null)
                {
                    _searchLocations = new NDIObservableCollection<string>(
                        InstallerState.InstallRootMRUs?.ToList());
                    OnPropertyChanged("SearchLocations");
                }
                return _searchLocations;
            }
        }

        public bool IsActionReady
        {
            get { return _isActionReady; }
            set { SetProperty(ref _isActionReady, value); }
        }

        public string IndexSuccessDescription
        {
            get { return _indexSuccessDescription; }
            set { SetProperty(ref _indexSuccessDescription, value); }
        }
    }
}
