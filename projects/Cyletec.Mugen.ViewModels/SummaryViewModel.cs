/*
 * Wizard step that shows the release sequence the installer engine is about to apply, with its
 * total download size, and picks the label for the Next button. On entering, it marks the sequence
 * not ready, reads the sequence from the engine on a worker thread, then marks it ready. Marking
 * it ready completes the task that WaitAsync callers await and enables Next. Setting the sequence
 * recomputes TotalSize from the releases that need real work. UnsafePackageWarningPopup is an
 * OK/Cancel dialog that reads and writes a one-element bool array shared with whoever creates it.
 */
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Displays a summary of the software to be installed.
    /// </summary>
    public class SummaryViewModel : WizardControlViewModelBase
    {
        private readonly IInstallerState _installerState;
        /// <summary>
        /// Replaced with a new source each time InstallationSequenceReady goes false, and completed
        /// when it goes true. It stays null until the first OnNodeEntered, so until then WaitAsync
        /// returns at once.
        /// </summary>
        private TaskCompletionSource<bool> _viewModelReady;

        public override bool CanGoPrevious { get; protected set; } = true;

        public SummaryViewModel(IInstallerState installerState)
        {
            _installerState = installerState;
        }

        public override IMugenStateMachineNode GetNextStep()
        {
            return ViewModelFactory.GetWizardNode<InstallReleasesControlViewModel>();
        }

        public override async void OnNodeEntered(WizardDirection direction)
        {
            // Set false first so CanGoNext turns off and a fresh completion source exists before
            // loading starts. A WaitAsync call made during the load then waits for the ready flag
            // set inside the task.
            InstallationSequenceReady = false;

            // The engine's sequence is read off the calling thread, and both property setters
            // below run on the worker thread.
            await Task.Run(() =>
            {
                InstallationSequence = _installerState.InstallerEngine.InstallationSequence;
                // The sequence is assigned before this flag, so TotalSize is already computed when
                // waiters resume.
                InstallationSequenceReady = true;
            });

            // This runs after the await, so it is evaluated only once the sequence has been read.
            bool includeUnsafeNotification = _installerState.InstallerEngine.ActiveContext.HasUnsafePackage();
            IncludeUnsafeNotification = includeUnsafeNotification;

            base.OnNodeEntered(direction);
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            if (direction == WizardDirection.Next)
            {
                // Moving forward clears the app-wide unsafe flag; going back leaves it unchanged.
                AppContext.IsUnsafe = false;
            }

            base.OnNodeExit(direction);
        }

        /// <summary>
        /// Drops releases whose action is Ignore, MasterInstalled or MasterNotCurrent and sums
        /// RawSize of the rest. For example, releases of 100, 200 and 50 bytes where the 200 one is
        /// Ignore give 150. InstallationSequence must be non-null here because the setter calls
        /// this.
        /// </summary>
        private ulong GetTotalSize()
        {
            return InstallationSequence
                .Where(r =>
                {
                    return r.Action != InstallerAction.Ignore &&
                           r.Action != InstallerAction.MasterInstalled &&
                           r.Action != InstallerAction.MasterNotCurrent;
                })
                .Sum(r => r.RawSize);
        }

        public async Task WaitAsync()
        {
            if (_viewModelReady != null)
            {
                await _viewModelReady.Task;
            }
        }

        public IEnumerable<IRelease> InstallationSequence
        {
            get { return _InstallationSequence; }
            set
            {
                this.SetProperty(ref _InstallationSequence, value, nameof(InstallationSequence));
                // TotalSize is a plain auto-property, so its change notification is raised by hand
                // on the next line.
                TotalSize = $"{Localization.Labels_DownloadSize}: {Utils.SizeConverter(GetTotalSize(), false)}";
                this.OnPropertyChanged(nameof(TotalSize));
            }
        }
        private IEnumerable<IRelease> _InstallationSequence;

        public bool InstallationSequenceReady
        {
            get
            {
                return _InstallationSequenceReady;
            }

            set
            {
                this.SetProperty(ref _InstallationSequenceReady, value, nameof(InstallationSequenceReady));
                // Bindings re-read the sequence when readiness flips.
                this.OnPropertyChanged(nameof(InstallationSequence));

                // CanGoNext returns this flag, so commands re-query it.
                RelayCommand.RefreshCanExecuteChanged();

                // _viewModelReady is a signaling system allowing other code to wait for this view model's data to be prepped
                if (value)
                {
                    // The IsCompleted check avoids the exception SetResult throws on an already
                    // completed source when the flag is set true twice in a row.
                    if (_viewModelReady != null && !_viewModelReady.Task.IsCompleted)
                    {
                        _viewModelReady.SetResult(true);
                    }
                }
                else
                {
                    // A new source is created because a completed TaskCompletionSource cannot be
                    // reset.
                    _viewModelReady = new TaskCompletionSource<bool>();
                }
            }
        }

        private bool _InstallationSequenceReady;
        public string TotalSize { get; set; }

        public override bool CanGoNext
        {
            get { return InstallationSequenceReady; }
        }

        public bool IsChangingExistingEnvironment
        {
            get
            {
                // This holds only when the wizard arrived from AdvancedSelectionViewModel; from
                // any other page it is false.
                if (ParentStateMachine.LastActiveNode is AdvancedSelectionViewModel)
                {
                    AdvancedSelectionViewModel advanceSelectionViewModel = ParentStateMachine.LastActiveNode as AdvancedSelectionViewModel;
                    return advanceSelectionViewModel.IsChangingExistingEnvironment;
                }
                return false;
            }
        }

        public bool IsExportMode
        {
            get
            {
                // The previous advanced-selection page takes precedence over the app-wide mode.
                // Coming from that page with IsExportMode false returns false even when
                // MegazarfMode is Export.
                if (ParentStateMachine.LastActiveNode is AdvancedSelectionViewModel)
                {
                    AdvancedSelectionViewModel advanceSelectionViewModel = ParentStateMachine.LastActiveNode as AdvancedSelectionViewModel;
                    return advanceSelectionViewModel.IsExportMode;
                }
                else if (AppContext.MegazarfMode == MegazarfMode.Export)
                {
                    return true;
                }

                return false;
            }
        }

        public string NextText
        {
            get
            {
                // Changing an existing environment wins over export, and export wins over the
                // default install label.
                if (IsChangingExistingEnvironment)
                {
                    return Localization.InstallerViewModel_ApplyChanges;
                }
                else if (IsExportMode)
                {
                    return Localization.InstallerViewModel_Export;
                }

                return Localization.InstallerDesktopView_Install;
            }
        }

        public override string Header
        {
            get { return Localization.Labels_ConfigureEnvironment; }
        }

        public override string Instruction
        {
            get { return string.Format(Localization.Instructions_Summary, _installerState.SelectedEnvironmentInstance.GetInstallationPath()); }
        }

        public override string ViewTypeName
        {
            get { return "Cyletec.Mugen.Views.SummaryView"; }
        }

        public bool IncludeUnsafeNotification
        {
            get { return _includeUnsafeNotification; }
            set { this.SetProperty(ref _includeUnsafeNotification, value, nameof(IncludeUnsafeNotification)); }
        }
        private bool _includeUnsafeNotification;
        
    }

    /// <summary>
    /// This class defines a popup box that requests confirmation for unsafe package selections.
    /// </summary>
    internal class UnsafePackageWarningPopup : OKCancelPopup
    {
        private readonly IApplicationContext _applicationState;
        private bool _unsafeEnabled;
        private bool[] _unsafeChangedAry;

        /// <summary>
        /// The array must have at least one element, since element 0 is read here.
        /// </summary>
        public UnsafePackageWarningPopup(IApplicationContext applicationState, bool[] unsafeChangedAry) : 
            base(Localization.InstallerViewModel_Save)
        {
            // The Cancel button is inserted at index 0, ahead of the buttons the base class adds.
            Buttons.Insert(0, new PopupButton(Localization.InstallerViewModel_Cancel, new RelayCommand(Cancel, CanCancel), false) { IsSecondary = true });
            Title = Localization.InstallerAction_CompatibilityOptions;
            _applicationState = applicationState;
            _unsafeChangedAry = unsafeChangedAry;
            // Element 0 seeds the checkbox state; only OK writes the value back, so closing any
            // other way leaves the caller's array unchanged.
            UnsafePackageSelectionEnabled = _unsafeChangedAry[0];
        }

        public bool UnsafePackageSelectionEnabled
        {
            get { return _unsafeEnabled; }
            set { this.SetProperty(ref _unsafeEnabled, value, nameof(UnsafePackageSelectionEnabled)); }
        }

        public override void OK()
        {
            _unsafeChangedAry[0] = _unsafeEnabled;
            base.OK();
        }
    }
}
