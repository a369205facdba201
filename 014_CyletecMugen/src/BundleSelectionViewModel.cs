/*
 * Drives the bundle-selection step of the new-environment wizard. Entering forward creates and
 * registers a fresh environment, and every entry starts a background package selection. The bundle
 * list is built once per environment, from the first non-empty installation sequence. Each
 * checkbox change, select-all or details request queues another selection through
 * SelectPackagesAsync. That method keeps at most one running run and one waiting run, and a shared
 * semaphore makes runs and the sequence refresh in OnNodeEntered take turns. Leaving the step
 * waits for the queued runs, and going back removes the environment again.
 */
using JetBrains.Annotations;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.InstallerModel;
using Cyletec.NDI.PluginInterfaces;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities.Extensions;
using Cyletec.NDI.ZarfLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    public class BundleSelectionViewModel : InstallerWizardControlViewModelBase
    {
        /// <summary>
        /// Candidate names for the bundle SelectUnityBundle checks for Unity environments. The
        /// first item in Bundles order whose name equals any of them is picked.
        /// </summary>
        private static readonly IEnumerable<string> UnityBundleNames = new[] { "Developer:Unity", "Unity", "Unity Developer" };
        /// <summary>
        /// Held by each DoSelectPackagesAsync run for its whole duration, and by OnNodeEntered
        /// while it refreshes the sequence. Only one of them touches the engine's selection at a
        /// time.
        /// </summary>
        private readonly SemaphoreSlim SelectPackagesSempahore = new SemaphoreSlim(1);
        private ICommand _customizeSelectionCommand;
        private ICommand _selectAllCommand;
        private ICommand _showDetailsCommand;
        /// <summary>
        /// Set by SelectAll while it flips every checkbox, so OnBundleChanged skips the per-item
        /// conflict check and selection request.
        /// </summary>
        private bool _ignoreBundleSelectionPropertyChangeEvent;
        private IEnumerable<SelectableItem<IBundle>> _bundles;
        private readonly InstallerState _installerState;
        private bool _promptedForUnityBundle;
        /// <summary>
        /// Queue state: _runningTask is the run currently owning the queue, and _waitingTask is at
        /// most one run queued behind it. _waitingCancellation is the source used to cancel the
        /// waiting run when a newer request replaces it.
        /// </summary>
        private Task _waitingTask;
        private Task _runningTask;
        private CancellationTokenSource _waitingCancellation;
        /// <summary>
        /// Reset to false on each forward entry. UpdateAvailableBundles sets it once the list
        /// exists.
        /// </summary>
        private bool _bundleListReady;

        public BundleSelectionViewModel([NotNull] InstallerState installerState, IUIApplicationState appState) : base(installerState, appState)
        {
            _installerState = installerState;
        }

        public override string ViewTypeName => "Cyletec.Mugen.Views.BundleSelectionView";
        /// <summary>
        /// Next is blocked until the bundle list has been built and the checked bundles have no
        /// conflicts.
        /// </summary>
        public override bool CanGoNext => BundleListReady && BundleSelectionOK;
        public bool BundleSelectionOK => !BundleExtensions.CheckForBundleConflicts(SelectedBundles).Any();
        public string NextText => Localization.InstallerViewModel_Next;

        public override IMugenStateMachineNode GetNextStep()
        {
            return WizardFlows.NewEnvironmentFlow.GetStep<SummaryViewModel>();
        }

        public override async Task<bool> OnEnteringNode(WizardDirection direction)
        {
            // On forward entry the new environment is added to the active context. OnExitingNode
            // removes it again when the wizard goes back.
            var context = _InstallerState.InstallerEngine.ActiveContext;

            if (direction == WizardDirection.Forward)
            {
                _promptedForUnityBundle = false;
                var environment = _InstallerState.CreateEnvironment();
                context.AddEnvironment(environment);
                if (_appState.MegazarfMode == MegazarfMode.Generate && _InstallerState.ExportEnvironmentConfiguration != null)
                {
                    _InstallerState.ExportEnvironmentConfiguration.EnvironmentInformation = environment;
                }
                // Clears the previous environment's list. The queued selection then starts with no
                // checked bundles, and UpdateAvailableBundles rebuilds the list for the new
                // environment.
                Bundles = new List<SelectableItem<IBundle>>();
                BundleListReady = false;
            }

            // Get a fresh set of families after configuring the environment and installer.
            _InstallerState.InitializeAllCollections();
            // This runs on every entry, forward or back, so selection always starts from freshly
            // built collections bound to the selected environment.
            _InstallerState.InstallerEngine.SetEnvironment(_InstallerState.SelectedEnvironmentInstance).ThrowIfFailure();

            // Not awaited, so entering the step does not wait for package selection to finish.
            _ = SelectPackagesAsync();

            return await base.OnEnteringNode(direction);
        }

        public override async void OnNodeEntered(WizardDirection direction)
        {
            // The first call shows whatever sequence the engine already has. The second runs only
            // after any selection holding the semaphore releases it, so it shows that run's
            // result.
            UpdateInstallationSequence();
            await SelectPackagesSempahore.WaitAsync();
            try
            {
                UpdateInstallationSequence();
            }
            finally
            {
                SelectPackagesSempahore.Release();
            }
            base.OnNodeEntered(direction);
        }

        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            // Wait for selection to complete
            _waitingCancellation?.Cancel();
            // Any waiting run is cancelled first, then the running run and the waiting run are
            // awaited. This lets no selection touch the context while the step exits or removes
            // the environment.
            if (_runningTask is not null)
            {
                try
                {
                    await _runningTask;
                }
                catch { }   // Error should have been captured and reported by the completion of the running task
            }

            if (_waitingTask is not null)
            {
                try
                {
                    await _waitingTask;
                }
                catch { }   // Error should have been captured and reported by the completion of the running task
            }

            // Backward or other non-forward exits undo what forward entry added: the environment
            // and the compatible-bundle list stored on the installer state.
            if (direction != WizardDirection.Forward)
            {
                if (_InstallerState.SelectedEnvironmentInstance != null)
                {
                    _InstallerState.InstallerEngine.ActiveContext.RemoveEnvironment(_InstallerState.SelectedEnvironmentInstance.Id);
                }
                _installerState.CompatibleBundles = null;
            }

            return await base.OnExitingNode(direction);
        }

        /// <summary>
        /// Reconciles the mugen to match the provided list of bundles (should correspond to the currently checked bundles) and triggers the creation of the required download fragments when applicable
        /// </summary>
        /// <returns>A task running the metadata update process</returns>
        private async Task SelectPackagesAsync(IEnumerable<IBundle> bundles = null, bool updateInstallationSequence = true)
        {
            // A newer request supersedes a queued one: its token is cancelled and it is dropped.
            // Example: A is running and B is waiting when C arrives. B is cancelled and C becomes
            // the waiting run.
            if (_waitingTask is not null)
            {
                _waitingCancellation.Cancel();
                _waitingTask = null;
            }

            Task ownTask;
            if (_runningTask is null)
            {
                // With nothing running, this request runs with no token, so it cannot be
                // cancelled.
                ownTask = _runningTask = DoSelectPackagesAsync(bundles, CancellationToken.None, updateInstallationSequence);
            }
            else
            {
                // The waiting run is created right away but blocks on the semaphore inside
                // DoSelectPackagesAsync until the running run releases it.
                _waitingCancellation = new CancellationTokenSource();
                ownTask = _waitingTask = DoSelectPackagesAsync(bundles, _waitingCancellation.Token, updateInstallationSequence);
            }

            var runningTask = _runningTask;
            try
            {
                // A caller that started the waiting task awaits the running one first and its
                // own work after it.
                await runningTask;
            }
            finally
            {
                // Promotes the waiting task so later callers and OnExitingNode await it. If a
                // newer request replaced the waiting task meanwhile, that one is promoted instead.
                // Only the first caller finishing with this running task promotes.
                if (_runningTask == runningTask)
                {
                    _runningTask = _waitingTask;
                    _waitingTask = null;
                }
            }

            // Awaiting ownTask rethrows this request's own failure or cancellation to the caller,
            // and ShowDetails relies on that.
            await ownTask;
        }

        private async Task DoSelectPackagesAsync(IEnumerable<IBundle> bundles = null, CancellationToken cancellationToken = default, bool updateInstallationSequence = true)
        {
            // The token is checked only after the semaphore is taken. A run cancelled while it
            // waited ends before calling the engine.
            await SelectPackagesSempahore.WaitAsync();
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // With no explicit list, the checked bundles are read here, after the wait, so the
                // latest checkbox state is used.
                await _InstallerState.SelectPackagesAsync(bundles ?? SelectedBundles, cancellationToken);
                if (updateInstallationSequence)
                {
                    UpdateInstallationSequence();
                }
            }
            catch (CompatibilityException ex)
            {
                // An empty family list gets a generic message. Otherwise each offending family is
                // listed on its own line with its installed version and the environments it is
                // installed in.
                var families = ex.IncompatibleFamilies.ToList();
                if (!families.Any())
                {
                    //Eliding the details of why setting the globals fails because it would pull in way too much legacy stuff and everything promises to instead be a UX disaster
                    _ = await MessagePopup.ShowError(Localization.InstallerViewModel_GenericFailureDueToIncompatibleFamilies);
                }
                else
                {
                    _ = await MessagePopup.ShowError(string.Format(Localization.InstallerViewModel_GlobalsThatCannotBeUpgradedWithoutBreakingEnvs,
                            string.Join("\r\n", families.Select(f => $"{f.Name} {f.VersionInstalled} - {string.Join<IEnvironmentInfo>(",", f.GetEnvironmentsWhereInstalled())}"))));
                }
                // Deselect the globals that caused the problem
                foreach (var f in _InstallerState.InstallerEngine.ActiveContext.Families
                    .Where(f => !f.RecorderOnly && f.Action != InstallerAction.None)
                    .OrderBy(f => f.DependencyDepth))
                {
                    try
                    {
                        f.Action = InstallerAction.None;
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                // The displayed sequence is refreshed before the error goes to the caller, and
                // this includes cancellations.
                UpdateInstallationSequence();
                throw ex;
            }
            finally
            {
                SelectPackagesSempahore.Release();
            }
        }

        public void SelectAll(bool state = true)
        {
            // Suppression covers the whole loop, so conflicts are checked, marked and shown once
            // rather than once per bundle. A single selection request is queued.
            _ignoreBundleSelectionPropertyChangeEvent = true;
            Bundles.ForEach(r => r.IsSelected = state);

            var conflicts = BundleExtensions.CheckForBundleConflicts(SelectedBundles).ToList();
            MarkBundleConflicts(conflicts);
            Bundles.ForEach(r => r.IsHighlighted = r.Item.HasConflicts);
            if (!BundleSelectionOK)
            {
                new DisplayBundleConflictsPopup(conflicts).Show();
            }
            _ = SelectPackagesAsync();
            _ignoreBundleSelectionPropertyChangeEvent = false;
        }

        public bool CanShowDetails(SelectableItem<IBundle> b) => BundleSelectionOK;

        public async void ShowDetails(SelectableItem<IBundle> item)
        {
            // Stays empty unless the selection fails with an AggregateException. Its inner
            // exceptions are then passed to the popup.
            IEnumerable<SelectionException> errors = Enumerable.Empty<SelectionException>();
            var hasBundle = false;
            try
            {
                hasBundle = SelectedBundles.Any(b => b == item.Item);
                // An unchecked bundle is added to the current selection only for this preview.
                var selection = hasBundle ? SelectedBundles : SelectedBundles.Union(new[] { item.Item });

                // Passing false skips the on-screen sequence refresh, and the popup reads the
                // engine's sequence directly.
                await SelectPackagesAsync(selection, false);
            }
            catch (AggregateException ex)
            {
                errors = ex.InnerExceptions.Cast<SelectionException>();
            }
            catch (OperationCanceledException)
            {
                // A newer selection request replaced this one before it ran.
            }

            var result = _installerState.InstallerEngine.GetFinalInstallationSequence();
            await new BundleDetailsPopup(item.Item, result, errors).Show();

            // If the bundle was only added for the details, restore the previous selection.
            if (!hasBundle)
            {
                // Queues a new run with the actual checked bundles, which undoes the preview's
                // extra bundle in the engine.
                _ = SelectPackagesAsync();
            }
        }

        public void OnBundleChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSelected changes do work here, and not while SelectAll is flipping every
            // item. The tri-state header and the OK flag are re-announced for any change.
            if (!_ignoreBundleSelectionPropertyChangeEvent && e.PropertyName == "IsSelected")
            {
                // We should not run into a situation where there are initial conflicts, but let's detect and handle them anyway
                var conflicts = BundleExtensions.CheckForBundleConflicts(SelectedBundles).ToList();
                MarkBundleConflicts(conflicts);
                Bundles.ForEach(b => b.IsHighlighted = b.Item.HasConflicts);
                if (!BundleSelectionOK)
                {
                    new DisplayBundleConflictsPopup(conflicts).Show();
                }
                // Trigger selection 
                _ = SelectPackagesAsync();
            }
            
            OnPropertyChanged(nameof(CheckAll));
            OnPropertyChanged(nameof(BundleSelectionOK));
        }
        
        public void MarkBundleConflicts(IEnumerable<BundleConflict> conflicts)
        {
            List<BundleConflict> result = conflicts.ToList();
            // Every flag is cleared first, so a bundle no longer in any conflict loses its mark. A
            // conflict with no releases also leaves its bundle unmarked.
            Bundles.ForEach(b => b.Item.HasConflicts = false);
            result.ForEach(c => c.Bundle.HasConflicts = c.Releases.Any());
        }

        public IEnumerable<IBundle> SelectedBundles => Bundles.Where(r => r.IsSelected).Select(r => r.Item);

        public IEnumerable<SelectableItem<IBundle>> Bundles
        {
            get => _bundles;
            // Moves the change subscription from the old items to the new ones, so replaced items
            // no longer trigger selections.
            private set
            {
                _bundles?.ForEach(r => r.PropertyChanged -= OnBundleChanged);
                value?.ForEach(r => r.PropertyChanged += OnBundleChanged);
                SetProperty(ref _bundles, value);
            }
        }

        /// <summary>
        /// Stays true until the list is built, then reports whether it has any items.
        /// </summary>
        public bool AnyBundles => !BundleListReady || Bundles.Any();

        /// <summary>
        /// Tri-state header checkbox: true when all items are checked, false when none are or the
        /// list is empty, and null for a mix. Setting null selects nothing and only re-raises the
        /// change.
        /// </summary>
        public bool? CheckAll
        {
            get
            {
                if (Bundles.Any() == false)
                    return false;

                if (Bundles.All(r => r.IsSelected))
                    return true;

                if (Bundles.All(r => !r.IsSelected))
                    return false;

                return null;
            }
            set
            {
                if (value == true)
                {
                    SelectAll();
                }
                else if (value == false)
                {
                    SelectAll(false);
                }
                OnPropertyChanged(nameof(CheckAll));
            }
        }

        public bool BundleListReady
        {
            get => _bundleListReady;
            set => SetProperty(ref _bundleListReady, value);
        }

        public IEnumerable<IRelease> InstallationSequence { get; set; }
        public string TotalSize { get; set; }

        /// <summary>
        /// Each command is created once on first read and cached. This one moves the wizard to the
        /// advanced-selection step.
        /// </summary>
        public ICommand CustomizeSelectionCommand => _customizeSelectionCommand ??= new RelayCommand(() =>
                    ParentStateMachine.TryGoNextAsync(WizardFlows.NewEnvironmentFlow.GetStep<AdvancedSelectionViewModel>()))
            { MetricName = "CustomizeSelection" };

        public ICommand ShowDetailsCommand => _showDetailsCommand ??= new RelayCommand<SelectableItem<IBundle>>(ShowDetails, CanShowDetails)
            { MetricName = "ShowBundle" };

        public ICommand SelectAllCommand => _selectAllCommand ??= new RelayCommand(() => SelectAll())
            { MetricName = "SelectAllBundles" };

        public override string Header => Localization.Labels_ConfigureEnvironment;
        public override string Instruction => Localization.Instructions_BundlesView;
        public override bool CanChangeSettings => false;

        #region implementation details
        /// <summary>
        /// Releases being deleted, recycled or kept add nothing. Example: sizes 300 (installed) and
        /// 200 (Keep) give 300.
        /// </summary>
        private ulong GetTotalSize() => InstallationSequence.Where(r => r.Action != InstallerAction.Delete &&
                                                                        r.Action != InstallerAction.Recycle &&
                                                                        r.Action != InstallerAction.Keep)
                                                                   .Sum(r => r.RawSize);

        /// <summary>
        /// Runs on the UI thread. OnNodeEntered calls it again once no package selection holds
        /// the semaphore, and the bundle list is built only once.
        /// </summary>
        private void UpdateInstallationSequence()
        {
            // The sequence comes straight from the engine, and both values are announced so bound
            // views refresh.
            InstallationSequence = _installerState.InstallerEngine.GetFinalInstallationSequence();
            TotalSize = $"{Localization.Labels_DownloadSize}: {Utils.SizeConverter(GetTotalSize())}";
            OnPropertyChanged(nameof(InstallationSequence));
            OnPropertyChanged(nameof(TotalSize));

            // The list is built only after the engine reports at least one release, because the
            // bundles are filtered against that sequence.
            if (InstallationSequence.Any())
            {
                UpdateAvailableBundles();
            }
        }

        private void UpdateAvailableBundles()
        {
            // only do this once per env
            if (BundleListReady)
            {
                return;
            }

            // Compatible bundles come from the SDK, add-ons and product of the new environment,
            // sorted by BundleOrderComparer, then filtered against the installation sequence.
            var librarybundlesForEnv = BundleExtensions.GetCompatibleBundlesInContext(_InstallerState.InstallerEngine.ActiveContext,
             _InstallerState.NewEnvironmentDetails.Sdk,
             _InstallerState.NewEnvironmentDetails.AddOns,
             _InstallerState.SelectedEnvironmentInstance.Product)
             .OrderBy(b => b, new BundleOrderComparer()).ToList();

            var bundles = librarybundlesForEnv.FilterBundlesForInstallation(InstallationSequence);


            // Id and name pairs stored on the installer state. OnExitingNode clears them when the
            // wizard goes back.
            _installerState.CompatibleBundles = bundles.Select(b => new Option { Name = b.Name, Id = b.Id }).ToList();

            this.Bundles = bundles.Select(b => new SelectableItem<IBundle>(b)).ToList();

            BundleListReady = true;

            OnPropertyChanged(nameof(Bundles));
            OnPropertyChanged(nameof(AnyBundles));
            OnPropertyChanged(nameof(CanGoNext));
            RelayCommand.RefreshCanExecuteChanged();
            // Called last, so checking the Unity bundle goes through OnBundleChanged against the
            // completed list and queues a selection.
            SelectUnityBundle();
        }

        private async void SelectUnityBundle()
        {
            // Prompts at most once per forward entry, because OnEnteringNode resets the flag.
            if (_promptedForUnityBundle)
            {
                return;
            }

            _promptedForUnityBundle = true;

            if (_installerState.NewEnvironmentDetails.IsUnityEnvironment())
            {
                var unityBundle = Bundles.FirstOrDefault(b => UnityBundleNames.Contains(b.Item.Name));

                if (unityBundle != null)
                {
                    unityBundle.IsSelected = true;
                    await MessagePopup.Show(Localization.Titles_SelectUnityBundle, string.Format(Localization.Messages_SelectUnityBundle, unityBundle.Item.Name));
                }
            }
        }

        #endregion
    }
}
