using Cyletec.NDI.UI;
using System;
using System.IO;
using System.Windows.Input;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Wizard step that picks a name and location for copying the selected environment. Validation
    /// errors are shown through IDataErrorInfo on NewEnvironmentName.
    /// </summary>
    public class CopyEnvironmentControlViewModel : WizardControlViewModelBase, System.ComponentModel.IDataErrorInfo
    {
        private string _selectedEnvName = string.Empty;
        private string _installLocation = string.Empty;
        private string _copyEnvironmentNamingError = string.Empty;
        private string _newEnvironmentName = string.Empty;


        #region properties
        Cyletec.NDI.UI.NDISynchronizedObservableCollection<string> _installRootMRUs;
        private IInstallationServices _installationServices;

        private ProgressControlViewModel ProgressControlListener { get; set; }

        private InstallerState _InstallerState { get; set; }

        private bool _InvalidCopyEnvironmentNaming;
        #endregion

        public CopyEnvironmentControlViewModel(InstallerState InstallerState, IUIApplicationState state) : base(state)
        {
            if (InstallerState == null)
            {
                // Thrown with no parameter name, so the message does not say which argument was
                // null.
                throw new ArgumentNullException();
            }


            _InstallerState = InstallerState;

            _installationServices = new InstallationServices(InstallerState.InstallerEngine);

            //Probably unnecessary but we need to set to a default value.
            OnPropertyChanged("SelectedEnvName");
            OnPropertyChanged("SelectedEnvRoot");
            OnPropertyChanged("SelectedEnvExperience");
            OnPropertyChanged("SelectedEnvVersion");
            OnPropertyChanged("ShowEnvironmentInfo");
        }

        #region interface

        public override string Header
        {
            get
            {
                return Localization.Labels_BackupEnvironmentHeader;
            }
        }

        /// <summary>
        /// Returns the selected environment name.
        /// </summary>
        public string SelectedEnvName
        {
            get
            {
                // Requires SelectedEnvironmentInstance to be set before the view binds; otherwise
                // this getter throws.
                return _InstallerState.SelectedEnvironmentInstance.Name;
            }
        }

        /// <summary>
        /// Returns the selected environment root.
        /// </summary>
        public string SelectedEnvRoot
        {
            get
            {
                return _InstallerState.SelectedEnvironmentInstance.Root;
            }
        }

        /// <summary>
        /// Returns the Selected Environment Instance
        /// </summary>
        public IEnvironmentInfo SelectedEnvironment
        {
            get
            {
                return _InstallerState.SelectedEnvironmentInstance;
            }
        }

        /// <summary>
        /// Bind to me to show the list of paths we have attemped to install to via this tool
        /// </summary>
        public Cyletec.NDI.UI.NDISynchronizedObservableCollection<string> InstallRootMRUs
        {
            get
            {
                if (_installRootMRUs == null)
                {
                    // Created on first read from the engine's list and then kept, so later changes
                    // to the engine list are not picked up here.
                    _installRootMRUs = new Cyletec.NDI.UI.NDISynchronizedObservableCollection<string>(_InstallerState.InstallerEngine.InstallRootMRUs);
                }
                return _installRootMRUs;
            }
        }

        /// <summary>
        /// Bind this to the Create Button in a CopyEnvironment scenario
        /// </summary>
        public bool InvalidCopyEnvironmentNaming
        {
            get
            {
                return _InvalidCopyEnvironmentNaming;
            }
            private set
            {
                if (_InvalidCopyEnvironmentNaming == value)
                {
                    return;
                }
                _InvalidCopyEnvironmentNaming = value;
                OnPropertyChanged("InvalidCopyEnvironmentNaming");
            }
        }

        /// <summary>
        /// Bind this to the Copy Naming Error of new environment name when doing a copy
        /// </summary>
        public string CopyEnvironmentNamingError
        {
            get
            {
                return _copyEnvironmentNamingError;
            }
            private set
            {
                _copyEnvironmentNamingError = value;
                OnPropertyChanged("CopyEnvironmentNamingError");
            }
        }

        //We are overriding the install location checking for this specific view model, since during
        //backup and restore, we care only about names, not content. We are also checking for valid names.
        public string InstallLocation
        {
            get
            {
                return _installLocation;
            }
            set
            {
                if (_installLocation == value)
                {
                    return;
                }
                _installLocation = value;

                // Changing the location marks the release collection for reload by whatever reads
                // IsReleaseCollectionDirty.
                _InstallerState.IsReleaseCollectionDirty = true;

                // Validation runs before the change notifications so the error properties already
                // hold the result when bindings refresh.
                UpdateCopyEnvironmentNamingErrors();

                OnPropertyChanged("InstallLocation");
                // NewEnvironmentName is raised as well so the binding re-queries IDataErrorInfo
                // for that field with the new location.
                OnPropertyChanged("NewEnvironmentName");
            }
        }

        /// <summary>
        /// Name of the new environment when doing a copy
        /// </summary>
        public string NewEnvironmentName
        {
            get
            {
                return _newEnvironmentName;
            }
            set
            {
                if (_newEnvironmentName == value)
                {
                    return;
                }
                _newEnvironmentName = value;

                UpdateCopyEnvironmentNamingErrors();

                OnPropertyChanged("NewEnvironmentName");
            }
        }

        public override string ViewTypeName
        {
            get
            {
                return "Cyletec.Mugen.CopyEnvironmentControl";
            }
        }

        public override bool CanChangeSignin
        {
            get
            {
                //No need to go back to other controls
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
                // Next is blocked while the last naming check failed. Empty input validates as
                // valid unless the validator reports an error.
                return !_InvalidCopyEnvironmentNaming;
            }
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            // Clears any stale error shown on entry, but leaves InvalidCopyEnvironmentNaming as it
            // was.
            CopyEnvironmentNamingError = null;

            // The subscription is paired with the removal in OnNodeExit, so handlers do not pile
            // up when the node is re-entered.
            _appState.UICultureChanged += OnUICultureChanged;
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);

            _appState.UICultureChanged -= OnUICultureChanged;
        }

        private void OnUICultureChanged(object sender, EventArgs e)
        {
            // Re-validates so the localized error message follows the new UI language.
            UpdateCopyEnvironmentNamingErrors();
        }

        public override bool CanChangeSettings
        {
            get
            {
                return false;
            }
        }

        #endregion



        #region IDataErrorInfo members

        public string Error
        {
            get { return string.Empty; }
        }

        public string this[string columnName]
        {
            get
            {
                if (columnName == "NewEnvironmentName")
                {
                    // Only NewEnvironmentName reports an error; location problems show up on that
                    // field too.
                    return CopyEnvironmentNamingError;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion
        #region commands
        public System.Windows.Input.ICommand _PerformCopyCommand;

        public System.Windows.Input.ICommand PerformCopyCommand
        {
            get
            {
                if (_PerformCopyCommand == null)
                {
                    _PerformCopyCommand = new RelayCommand(async () =>
                    {
                        //Validate new name
                        if (!Utils.IsEnvironmentPathValid(InstallLocation, NewEnvironmentName, true))
                        {
                            CopyEnvironmentNamingError = Localization.InstallerViewModel_NewInstallNamingNotValid;
                            await MugenDialogHelper.MugenDialog(Localization.InstallerDesktopView_Error, CopyEnvironmentNamingError, true);
                            return;
                        }

                        //Check if we have enough physical space to backup this environment
                        DriveInfo driveInfo = new DriveInfo(Directory.GetDirectoryRoot(InstallLocation));
                        ulong availableSpace = (ulong)driveInfo.AvailableFreeSpace;
                        // Compares the whole source folder size with free space on the target
                        // drive. For example, 12 GB to copy with 10 GB free is refused.
                        ulong totalFolderSize = Utils.GetFolderSize(_InstallerState.SelectedEnvironmentInstance.GetInstallationPath());
                        if (availableSpace < totalFolderSize)
                        {
                            await MessagePopup.Show(Localization.InstallerViewModel_MugenError, string.Format(Localization.InstallerViewModel_NoSpaceError, Utils.SizeConverter(totalFolderSize), Utils.SizeConverter(availableSpace), PopupButtons.Ok, PopupIcon.Error));
                            return;
                        }

                        // Navigation is started but not awaited; the copy itself begins when the
                        // progress node is entered.
                        JumpToCopyProgressAndStartCopy();
                    }, () => !_InvalidCopyEnvironmentNaming);
                }
                return _PerformCopyCommand;
            }
        }
        #endregion


        #region internal

        /// <summary>
        /// Looks at the data currently in the VM and asks environment's validation method 
        /// for copy whether we should be showing any warnings or errors in the UI.
        /// </summary>
        private void UpdateCopyEnvironmentNamingErrors()
        {
            // Blocks on .Result synchronously from a property setter, so every keystroke waits for
            // validation on the calling thread.
            NamingValidationResult validation = _installationServices.ValidateNewExperienceNamingAsync(_installLocation, _newEnvironmentName, false).Result;

            SetCopyEnvironmentNamingErrors(_installLocation, _newEnvironmentName, validation);
        }

        private void SetCopyEnvironmentNamingErrors(string validatedInstallRoot, string validatedName, NamingValidationResult newError)
        {
            // The result is discarded if the location or name changed after the check started, so
            // an old result never overrides newer input.
            if (string.IsNullOrEmpty(newError.LocalizedErrorMessage)
                || String.Compare(validatedInstallRoot, this.InstallLocation) != 0
                || String.Compare(validatedName, this.NewEnvironmentName) != 0)
            {
                CopyEnvironmentNamingError = null;
                InvalidCopyEnvironmentNaming = false;
            }
            else // Copy naming is invalid, so we want to present it in the UI.
            {
                CopyEnvironmentNamingError = newError.LocalizedErrorMessage;
                InvalidCopyEnvironmentNaming = true;
            }
        }

        /// <summary>
        /// This function shows the copy progress control, without destroying the current
        /// environment instance. It must then swap the progress control to wire up to the backup
        /// instead of restore if we want to continue using this viewmodel.
        /// </summary>
        private void JumpToCopyProgressAndStartCopy()
        {
            ProgressCopyEnvironmentViewModel copyVM = new ProgressCopyEnvironmentViewModel(
                new CopyEnvironmentSettings()
                {
                    SourceEnvironment = _InstallerState.SelectedEnvironmentInstance,
                    DestinationRoot = this.InstallLocation,
                    DestinationName = this.NewEnvironmentName
                },
                _InstallerState,
                _appState);

            // The returned task is not awaited, so a refusal by the next node's OnEnteringNode is
            // not seen here.
            ParentStateMachine.TryGoNextAsync(copyVM);
        }
        #endregion

    }
}
