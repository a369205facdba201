/*
 * Drives the wizard step where bundles are picked for a new environment. Entering forward creates
 * the environment and starts a package selection run; each run passes the selected bundles to
 * InstallerState.SelectPackagesAsync under a one-slot semaphore and then refreshes the
 * installation sequence, which the first time it is non-empty builds the bundle list and
 * auto-selects bundles for the chosen toolset. Runs are kept to one running and one queued, a
 * newer request cancelling the queued one. Checkbox changes mark conflicts, show a conflict popup
 * and start a new run; Next needs a built list with no conflicts, and exit waits for runs to
 * finish. A popup class renders bundle conflicts as rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities.Extensions;
using Microsoft.Win32;

namespace Cyletec.Mugen
{
    public class BundleSelectionViewModel
        : InstallerWizardControlViewModelBase
    {
        /// <summary>
        /// The command fields below are created on first read of their properties and reused
        /// afterwards.
        /// </summary>
        private IAsyncCommand _customizeSelectionCommand;

        private ICommand _selectAllCommand;
        private ICommand _showDetailsCommand;

        /// <summary>
        /// Set only for the span of SelectAll, so that per-bundle IsSelected changes skip the
        /// conflict check and selection run in OnBundleChanged; the property notifications there
        /// still fire.
        /// </summary>
        bool _ignoreBundleSelectionPropertyChangeEvent = false;

        /// <summary>
        /// Each item in this sequence has OnBundleChanged attached through the Bundles setter.
        /// </summary>
        private IEnumerable<SelectableItem<IBundle>> _bundles;

        private readonly IInstallerState _installerState;

        /// <summary>
        /// Flag to avoid repeat automatic selection of bundles.
        /// True if on entering the node bundles were automatically selected.
        /// False otherwise.
        /// </summary>
        private bool _automaticallySelectedBundles;
        /// <summary>
        /// Shared by DoSelectPackagesAsync and OnNodeEntered, so an engine selection run and the
        /// sequence refresh after entering never overlap.
        /// </summary>
        private readonly SemaphoreSlim SelectPackagesSempahore = new SemaphoreSlim(1);

        /// <summary>
        /// Holds at most one queued selection run; SelectPackagesAsync cancels and drops it when a
        /// newer request arrives, and promotes it to _runningTask once the running one finishes.
        /// </summary>
        private Task _waitingTask;
        private Task _runningTask;

        /// <summary>
        /// Token source for the queued run only; a run started while nothing is running gets
        /// CancellationToken.None and cannot be cancelled.
        /// </summary>
        private CancellationTokenSource _waitingCancellation;
        /// <summary>
        /// Completed with true when BundleListReady becomes true and replaced by a new source each
        /// time it becomes false; WaitAsync awaits it.
        /// </summary>
        private TaskCompletionSource<bool> _viewModelReady;
        private readonly IEnvironmentService _environmentService;
        private readonly IMessageDispatcher _messageDispatcher;

        public BundleSelectionViewModel(IInstallerState installerState, IEnvironmentService environmentService, IMessageDispatcher messageDispatcher)
            : base(installerState)
        {
            _installerState = installerState;
            _environmentService = environmentService;
            _messageDispatcher = messageDispatcher;
        }

        public override string ViewTypeName
        {
            get { return "Cyletec.Mugen.Views.BundleSelectionView"; }
        }

        /// <summary>
        /// Both parts are recomputed on every read; UpdateAvailableBundles raises the change
        /// notification once the list is built.
        /// </summary>
        public override bool CanGoNext
        {
            get
            {
                return
                    BundleListReady &&
                    BundleSelectionOK;
            }
        }

        public bool BundleSelectionOK
        {
            get
            {
                return !SelectedBundles.CheckForBundleConflicts().Any();
            }
        }

        public string NextText
        {
            get
            {
                return Localization.InstallerViewModel_Next;
            }
        }

        /// <summary>
        /// Next leads to the summary step whatever is selected.
        /// </summary>
        public override IMugenStateMachineNode GetNextStep()
        {

            return ViewModelFactory.GetWizardNode<SummaryViewModel>();

        }

        public override async Task<bool> OnEnteringNode(WizardDirection direction)
        {
            var c = InstallerState.InstallerEngine.ActiveContext;
            // Going forward starts a fresh environment: it is built from the new environment
            // details, set as the selected instance and added to the active context, and
            // OnExitingNode removes it again when leaving in any other direction.
            if(direction == WizardDirection.Next)
            {
                this._automaticallySelectedBundles = false;
                var env = _environmentService.CreateEnvironment(InstallerState.NewEnvironmentDetails);
                InstallerState.SelectedEnvironmentInstance = env;
                c.AddEnvironment(env);
                // In Export mode the export configuration, when present, records the same
                // environment object.
                if (this.AppContext.MegazarfMode == MegazarfMode.Export)
                {
                    if(this.InstallerState.ExportEnvironmentConfiguration !=null)
                    {
                        this.InstallerState.ExportEnvironmentConfiguration.EnvironmentInformation = env;
                    }
                }
                // Replacing the list detaches the old items' handlers; clearing BundleListReady
                // lets UpdateAvailableBundles rebuild the list and creates a new pending
                // _viewModelReady. Coming back from a later step leaves both alone, so the earlier
                // list and selection survive.
                this.Bundles = new List<SelectableItem<IBundle>>();
                this.BundleListReady = false;
            }
            else if(direction == WizardDirection.Previous)
            {
                AppContext.IsUnsafe = false;
            }
            // Not awaited, so entry completes while the run continues; OnExitingNode waits for it
            // through WaitAsync.
            SelectPackagesAsync();

            return await base.OnEnteringNode(direction);
        }

        public override async void OnNodeEntered(WizardDirection direction)
        {
            // The first refresh runs at once with whatever sequence the engine holds; the second
            // waits for the semaphore, so it reads the sequence only after any selection run in
            // progress has released it, and runs on a pool thread.
            UpdateInstallationSequence();
            await SelectPackagesSempahore.WaitAsync();
            try
            {
                this.InstallationSequence = await Task.Run(() =>
                {
                    UpdateInstallationSequence();
                    return this.InstallationSequence;
                });
            }
            finally
            {
                SelectPackagesSempahore.Release();
            }
            base.OnNodeEntered(direction);
        }

        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            // Only the queued run is cancelled; a run already executing is awaited to completion
            // by WaitAsync.
            if (_waitingCancellation != null)
            {
                _waitingCancellation.Cancel();
            }
            await WaitAsync();

            // Any direction other than forward undoes the entry work: the environment added in
            // OnEnteringNode leaves the active context and the compatible bundle options are
            // cleared.
            if (direction != WizardDirection.Next)
            {
                if(InstallerState.SelectedEnvironmentInstance != null)
                {
                    InstallerState.InstallerEngine.ActiveContext.RemoveEnvironment(InstallerState.SelectedEnvironmentInstance.Id);
                }
                this._installerState.CompatibleBundles = null;
            }

            return await base.OnExitingNode(direction);
        }

        /// <summary>
        /// Swallows failures of both selection tasks. Then it waits until the bundle list is ready;
        /// if the finished runs left it not ready, the pending wait is released instead.
        /// </summary>
        public async Task WaitAsync()
        {
            if (_runningTask != null)
            {
                try
                {
                    await _runningTask;
                }
                catch { }
            }
            if (_waitingTask != null)
            {
                try
                {
                    await _waitingTask;
                }
                catch { }
            }
            // Without the false result the await below would last until something set
            // BundleListReady to true; with it, the await still completes when no run built the
            // list.
            if(this._viewModelReady != null)
            {
                if (!BundleListReady)
                {
                    this._viewModelReady.TrySetResult(false);
                }
                await this._viewModelReady.Task;
            }
        }

        /// <summary>
        /// Keeps at most one running and one queued run: a call with nothing running starts a run
        /// with no cancellation, while a call during a run cancels any earlier queued run and
        /// queues its own. Example: calls A, B, C in quick succession leave A running, B cancelled
        /// and C queued.
        /// </summary>
        private async Task SelectPackagesAsync(IEnumerable<IBundle> bundles = null, bool updateInstallationSequence = true)
        {
            if (_waitingTask != null)
            {
                _waitingCancellation.Cancel();
                _waitingTask = null;
            }
            if (_runningTask == null)
            {
                _runningTask = DoSelectPackagesAsync(bundles, CancellationToken.None, updateInstallationSequence);
            }
            else
            {
                _waitingCancellation = new CancellationTokenSource();
                _waitingTask = DoSelectPackagesAsync(bundles, _waitingCancellation.Token, updateInstallationSequence);
            }
            try
            {
                // Every caller awaits the task running at this point, which for a queued request
                // is the earlier run rather than its own; a failure of that run surfaces here only
                // to callers that await.
                await _runningTask;
            }
            finally
            {
                // Once the running task ends, the queued one, if any, becomes the running one and
                // the queue slot is cleared.
                _runningTask = _waitingTask;
                _waitingTask = null;
            }
        }

        /// <summary>
        /// Cancellation is checked only after the semaphore is acquired, so a cancelled queued run
        /// still waits its turn but then leaves without calling the engine. A null bundle list
        /// means the current selection, read when the engine enumerates it.
        /// </summary>
        private async Task DoSelectPackagesAsync(IEnumerable<IBundle> bundles = null, CancellationToken cancellationToken = default(CancellationToken), bool updateInstallationSequence = true)
        {
            await SelectPackagesSempahore.WaitAsync();

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                await InstallerState.SelectPackagesAsync(bundles ?? SelectedBundles, cancellationToken);
                if (updateInstallationSequence)
                {
                    UpdateInstallationSequence();
                }
            }
            catch (CompatibilityException ex)
            {
                var conflictingFamilies = ex.IncompatibleFamilies.ToList();

                // With no family listed a generic message is shown; otherwise one line per family
                // gives name, installed version and the comma-joined environments using it, e.g. F
                // 2.1 - EnvA,EnvB.
                if (!conflictingFamilies.Any())
                {
                    await PopupManager.ShowError(Localization.InstallerViewModel_GenericFailureDueToIncompatibleFamilies);
                }
                else
                {
                    var errorMessage = string.Format(Localization.InstallerViewModel_GlobalsThatCannotBeUpgradedWithoutBreakingEnvs, string.Join("\r\n", from f in conflictingFamilies select (f.Name + " " + f.VersionInstalled + " - " + string.Join(",", f.GetEnvironmentsWhereInstalled()))));
                    await PopupManager.ShowError( errorMessage);
                }

                // After the error, every family that is not recorder-only and not already ignored
                // is set to Ignore, lowest DependencyDepth first; a failure on one family is
                // swallowed so the rest are still set.
                foreach (var f in InstallerState.InstallerEngine.ActiveContext.Families.Where(f=>!f.RecorderOnly && f.Action != InstallerAction.Ignore).OrderBy(f=> f.DependencyDepth))
                {
                    try
                    {
                        f.Action = InstallerAction.Ignore;
                    }
                    catch { }
                }
                // The compatibility failure ends here: the method completes normally, the finally
                // block still releases the semaphore, and callers see no exception.
                return;
            }
            catch (Exception ex)
            {
                // Any other failure, including the OperationCanceledException of a cancelled
                // queued run, refreshes the sequence before the exception is rethrown.
                UpdateInstallationSequence();
                throw ex;
            }
            finally
            {
                SelectPackagesSempahore.Release();
            }
        }

        /// <summary>
        /// Selects or clears every bundle in one pass, then checks conflicts and starts a selection
        /// run once instead of once per bundle.
        /// </summary>
        public void SelectAll(bool state = true)
        {
            _ignoreBundleSelectionPropertyChangeEvent = true; // Stop bundle onchanges from re-running selection engine

            // Select all bundles
            Bundles.ForEach(r => r.IsSelected = state);

            var conflicts = SelectedBundles.CheckForBundleConflicts().ToList();

            MarkBundleConflicts(conflicts);

            // Highlight the bundles with conflicts
            Bundles.ForEach(r => r.IsHighlighted = r.Item.HasConflicts);

            if (!BundleSelectionOK)
            {
                PopupManager.Show(new DisplayBundleConflictsPopup(conflicts));
            }

            SelectPackagesAsync();

            // The flag is cleared as soon as the run has been started, not when it finishes; the
            // run reads the IsSelected values already set above.
            _ignoreBundleSelectionPropertyChangeEvent = false;
        }

        /// <summary>
        /// The item is not consulted; details are offered only while the selection has no
        /// conflicts.
        /// </summary>
        public bool CanShowDetails(SelectableItem<IBundle> b)
        {
            return BundleSelectionOK;
        }

        /// <summary>
        /// Previews the item by running selection on the current bundles plus this one without
        /// touching InstallationSequence or the bundle list, shows the engine's resulting sequence,
        /// then re-runs selection on the real selection if the item was added only for the preview.
        /// </summary>
        public async void ShowDetails(SelectableItem<IBundle> item)
        {
            var errors = Enumerable.Empty<SelectionException>();
            bool hasBundle = false;
            try
            {
                hasBundle = SelectedBundles.Any(b => b == item.Item);
                var bundlesForDetails = hasBundle ? SelectedBundles : SelectedBundles.Union(new[] { item.Item });
                await SelectPackagesAsync(bundlesForDetails, false);
            }
            catch (AggregateException ex)
            {
                // Inner exceptions are taken as selection errors for the popup; any other
                // exception is ignored and the popup is still shown.
                errors = ex.InnerExceptions.Cast<SelectionException>();
            }
            catch (Exception)
            {
            }

            // Read from the engine rather than the InstallationSequence property, since the
            // preview run skipped the property update.
            var sequence = _installerState.InstallerEngine.InstallationSequence;
            await PopupManager.Show(new BundleDetailsPopup(item.Item, sequence, errors));

            if(!hasBundle)
            {
                SelectPackagesAsync();
            }
        }

        public void OnBundleChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Skipped while SelectAll is changing many items; otherwise each checkbox change
            // re-checks conflicts, shows a popup when there are any, and starts a selection run.
            if (!_ignoreBundleSelectionPropertyChangeEvent && e.PropertyName == "IsSelected")
            {
                var conflicts = SelectedBundles.CheckForBundleConflicts().ToList();
                MarkBundleConflicts(conflicts);
                Bundles.ForEach(b => b.IsHighlighted = b.Item.HasConflicts);
                if (!BundleSelectionOK)
                    PopupManager.Show(new DisplayBundleConflictsPopup(conflicts));
                SelectPackagesAsync();
            }
            // These notifications fire for every property change, including during SelectAll, so
            // the tri-state box and conflict state stay current.
            OnPropertyChanged("CheckAll");
            OnPropertyChanged("BundleSelectionOK");
        }

        /// <summary>
        /// Flags are reset on every listed bundle before conflicts are applied, so a bundle missing
        /// from the conflict list loses its flag; a conflict with no releases leaves its bundle
        /// unflagged.
        /// </summary>
        public void MarkBundleConflicts(IEnumerable<BundleConflict> conflicts)
        {
            var conflictList = conflicts.ToList();

            // clear conflicts
            Bundles.ForEach(b => b.Item.HasConflicts = false);

            // set new conflicts
            conflictList.ForEach(c => { c.Bundle.HasConflicts = c.Releases.Any(); });
        }

        /// <summary>
        /// Returns whatever node is current after the navigation attempt, cast to the advanced
        /// selection view model.
        /// </summary>
        public async Task<AdvancedSelectionViewModel> GoToAdvancedPackageSelection()
        {
            await ParentStateMachine.TryGoNextAsync(ViewModelFactory.GetWizardNode<AdvancedSelectionViewModel>());
            return (AdvancedSelectionViewModel)ParentStateMachine.CurrentNode;
        }

        /// <summary>
        /// Deferred query: each enumeration reflects the IsSelected values at that moment.
        /// </summary>
        public IEnumerable<IBundle> SelectedBundles
        {
            get
            {
                return Bundles.Where(r => r.IsSelected).Select(r => r.Item);
            }
        }

        public IEnumerable<SelectableItem<IBundle>> Bundles
        {
            get
            {
                return _bundles;
            }
            // Moves the OnBundleChanged subscription from the old items to the new ones, so
            // replaced items no longer trigger selection runs; a deferred sequence that creates
            // items on each enumeration would attach the handler to items that later enumerations
            // do not return.
            private set
            {
                var b = _bundles;
                if (null != b)
                {
                    b.ForEach(r => r.PropertyChanged -= OnBundleChanged);
                }

                if (null != value)
                {
                    value.ForEach(r => r.PropertyChanged += OnBundleChanged);
                }
                SetProperty(ref _bundles, value);
            }
        }

        /// <summary>
        /// Reports true until the list is built, so false means a built list came out empty.
        /// </summary>
        public bool AnyBundles
        {
            get
            {
                if (!BundleListReady)
                {
                    return true;
                }
                return this.Bundles.Any();
            }
        }

        /// <summary>
        /// Tri-state: true when all are selected, false when none are or the list is empty, null
        /// when mixed; e.g. two of three selected gives null.
        /// </summary>
        public bool? CheckAll
        {
            get
            {
                if (!Bundles.Any())
                    return false;
                if (Bundles.All(r => r.IsSelected))
                    return true;
                if (Bundles.All(r => !r.IsSelected))
                    return false;
                return null;
            }
            set
            {
                // A null from the view changes nothing but still raises the notification, which
                // sends the computed state back.
                if (value == true)
                    SelectAll();
                else if (value == false)
                    SelectAll(false);
                OnPropertyChanged("CheckAll");
            }
        }
        private bool _bundleListReady = false;

        public bool BundleListReady
        {
            get
            {
                return _bundleListReady;
            }

            // Each false creates a fresh pending source, so a later true completes only the newest
            // one; a true with the source already complete does nothing more.
            set
            {
                SetProperty(ref _bundleListReady, value);
                if (value)
                {
                    if (_viewModelReady != null && !_viewModelReady.Task.IsCompleted)
                    {
                        _viewModelReady.SetResult(true);
                    }
                }
                else
                {
                    _viewModelReady = new TaskCompletionSource<bool>();
                }
                
            }
        }

        /// <summary>
        /// Set from the engine in UpdateInstallationSequence, which raises its change notification
        /// by hand.
        /// </summary>
        public IEnumerable<IRelease> InstallationSequence { get; set; }

        public string TotalSize { get; set; }

        public IAsyncCommand CustomizeSelectionCommand
        {
            get
            {
                return _customizeSelectionCommand ?? (
                    _customizeSelectionCommand = new AsyncRelayCommand(
                        GoToAdvancedPackageSelection));
            }
        }

        public ICommand ShowDetailsCommand
        {
            get
            {
                return _showDetailsCommand ?? (
                    _showDetailsCommand = new RelayCommand<SelectableItem<IBundle>>(
                        ShowDetails, CanShowDetails
                    ));
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                return _selectAllCommand ?? (_selectAllCommand = new RelayCommand(() => SelectAll()));
            }
        }

        public override string Header
        {
            get { return Localization.Labels_ConfigureEnvironment; }
        }

        public override string Instruction
        {
            get { return Localization.Instructions_BundlesView; }
        }

        public override bool CanChangeSettings
        {
            get { return false; }
        }

        /// <summary>
        /// Sums RawSize over releases whose action is none of Keep, Uninstall or Update; e.g.
        /// releases of 300 and 200 where the 200 one is kept total 300.
        /// </summary>
        private ulong GetTotalSize()
        {
            var installseq = this.InstallationSequence.Where(r => r.Action != InstallerAction.Keep && r.Action != InstallerAction.Uninstall && r.Action != InstallerAction.Update);
            return installseq.Sum(r => r.RawSize);
        }

        /// <summary>
        /// The bundle list is built the first time the engine reports a non-empty sequence; an
        /// empty sequence only updates the size label.
        /// </summary>
        private void UpdateInstallationSequence()
        {
            this.InstallationSequence = _installerState.InstallerEngine.InstallationSequence;
            TotalSize = Localization.Labels_DownloadSize + ": " + Utils.SizeConverter(GetTotalSize(), false);
            OnPropertyChanged("InstallationSequence");
            OnPropertyChanged("TotalSize");
            if (InstallationSequence.Any())
            {
                UpdateAvailableBundles();
            }
        }

        private void UpdateAvailableBundles()
        {
            if (BundleListReady)
            {
                return; //already selected, don't want to lose current selection
            }
            // Bundles compatible with the new environment's SDK, add-ons and product, ordered by
            // BundleOrderComparer and narrowed to those fitting the installation sequence and the
            // chosen toolset.
            var bundles = InstallerState.InstallerEngine.ActiveContext
                        .GetCompatibleBundlesInContext(InstallerState.NewEnvironmentDetails.Sdk, InstallerState.NewEnvironmentDetails.AddOns, InstallerState.SelectedEnvironmentInstance.Product, true)
                        .OrderBy(b => b, new BundleOrderComparer()).ToList()
                        .FilterBundlesForInstallation(InstallationSequence)
                        .FilterBundlesForToolset(InstallerState.NewEnvironmentDetails.ToolsetOption);

            // Their names and ids go into the installer state; OnExitingNode clears them when
            // leaving in any direction but forward.
            _installerState.CompatibleBundles = bundles.Select(b => new Option { Name = b.Name, Id = b.Id }).ToList<IOption>();

            Bundles = bundles.Select(b => new SelectableItem<IBundle>(b)).ToList();


            // Setting this completes the pending _viewModelReady, which releases WaitAsync.
            BundleListReady = true;
            OnPropertyChanged("Bundles");
            OnPropertyChanged("AnyBundles");
            OnPropertyChanged("CanGoNext");

            // Command CanExecute states depend on BundleListReady and on conflicts, so they are
            // queried again now.
            RelayCommand.RefreshCanExecuteChanged();

            // Runs after the items are subscribed, so each automatic selection goes through
            // OnBundleChanged and starts its own selection run, queued behind any run still
            // holding the semaphore.
            AutomaticallySelectedBundles();
        }

        private void AutomaticallySelectedBundles()
        {
            if (_automaticallySelectedBundles)
            {
                return;
            }
            _automaticallySelectedBundles = true;

            if (InstallerState.NewEnvironmentDetails.ToolsetOption!=null)
            {
                var selectedList = new List<string>();
                foreach (var b in this.Bundles)
                {
                    // A bundle is chosen only when its ToolsetAutoSelect map has the chosen
                    // toolset's id mapped to true; a missing id leaves it unselected.
                    if (b.Item.ToolsetAutoSelect.ContainsKey(InstallerState.NewEnvironmentDetails.ToolsetOption.Id) && b.Item.ToolsetAutoSelect[InstallerState.NewEnvironmentDetails.ToolsetOption.Id])
                    {
                        b.IsSelected = true;
                        selectedList.Add(b.Item.Name);
                    }
                }
                // One name uses the singular message and several are joined with commas, e.g. A,
                // B; none shows no message.
                if (selectedList.Count == 1)
                {
                    this._messageDispatcher.Show(Localization.Titles_BundlesSelected, string.Format(Localization.Messages_BundleSelected, selectedList[0]));
                }
                else if (selectedList.Count > 1)
                {
                    this._messageDispatcher.Show(Localization.Titles_BundlesSelected, string.Format(Localization.Messages_BundlesSelected, string.Join(", ", selectedList)));

                }
            }

        }
    }
    /// <summary>
    /// Turns each conflict into a row of bundle name, number of conflicting releases and their
    /// names, shown with a single OK button that closes with Yes.
    /// </summary>
    public class DisplayBundleConflictsPopup : StandardPopup
    {
        private readonly IList<ConflictDetail> _dataTable;

        public DisplayBundleConflictsPopup(IEnumerable<BundleConflict> conflicts)
        {
            // A null list is rejected; an empty one yields an empty table.
            if (conflicts == null)
                throw new ArgumentNullException("conflicts");

            _dataTable = new List<ConflictDetail>();

            foreach (var c in conflicts)
            {
                var detail = new ConflictDetail();
                detail.Name = c.Bundle.Name;
                detail.Number = c.Releases.Count();
                detail.Names = new List<string>(c.Releases.Select(r => r.Name));
                _dataTable.Add(detail);
            }

            this.Title = Localization.Titles_BundleConflict;
            Instructions = Localization.Instructions_DeselectConflictingBundles;
            Buttons.Add(new PopupButton(Localization.InstallerViewModel_OK, new RelayCommand(() => Close(PopupResult.Yes)), true));
        }

        public string Instructions { get; set; }
        public IEnumerable<ConflictDetail> ConflictTable
        {
            get { return _dataTable; }
        }

        /// <summary>
        /// Number is the count of Names as built by the popup constructor.
        /// </summary>
        public class ConflictDetail
        {
            public string Name { get; set; }
            public int Number { get; set; }
            public IEnumerable<string> Names { get; set; }
        }
    }

}
