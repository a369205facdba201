/*
 * Drives the wizard step where the user picks hardware to update. It mirrors the state's
 * SelectableHardwareList into a sorted, checkable list and runs device discovery through the
 * hardware engine. Entering the step subscribes to list changes; going forward, it also rebuilds
 * the list and scans when the list is empty. Leaving unsubscribes; going forward, it also cancels
 * discovery, copies the selection into HardwareToConfigure and starts version discovery for each
 * chosen device. Full-rescan selectors are dropped on cancel, while manual-search selectors
 * persist until a search for them finds nothing. The selection is held to one platform at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyletec.NDI.UI;
using System.Windows;
using Cyletec.Mugen.Collections;
using System.Windows.Input;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Models;
using Cyletec.NDI.Utilities.Extensions;
using System.Threading.Tasks;
using Cyletec.NDI.UI.CommandWrapper;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.PluginInterfaces;
using Task = System.Threading.Tasks.Task;

namespace Cyletec.Mugen
{
    public class HardwareSelectionControlViewModel : WizardControlViewModelBase
    {
        /// <summary>
        /// A null state is rejected. When the engine reports no supported platforms, the flag set
        /// below makes Instruction return the no-platform text, and commands are refreshed.
        /// </summary>
        public HardwareSelectionControlViewModel(HardwareState HWState)
        {
            if (HWState == null)
            {
                throw new ArgumentNullException();
            }
            _hardwareState = HWState;

            // Refresh supported platforms
            IDictionary<string, Guid> supportedHWPlatforms = _hardwareState.HardwareEngine.SupportedPlatforms;
            // A null dictionary and an empty one are both treated as no plugins.
            if (supportedHWPlatforms == null || supportedHWPlatforms.Count == 0)
            {
                _noPluginsFound = true;
                RefreshCommands();
            }
        }

        private readonly HardwareState _hardwareState;
        private bool _isManuallyAddingDevice;
        private bool _isScanningForHardware;
        private IList<ColumnDescriptor> _columns;
        private bool _noPluginsFound;

        /// <summary>
        /// Created lazily by InitializeMergedHardwareList. OnNodeEntered sets it back to null when
        /// entering forward, so the next read builds a new collection and a new sorted view.
        /// </summary>
        private NDISynchronizedObservableCollection<SelectableItem<DeviceFound>> _mergedHardwareList;
        public NDISynchronizedObservableCollection<SelectableItem<DeviceFound>> MergedHardwareList
        {
            get
            {
                // Both getters go through the initializer, so the list and its view are always
                // created together, whichever property is read first.
                InitializeMergedHardwareList();
                return _mergedHardwareList;
            }
        }

        private ICollectionView _view;
        public ICollectionView MergedHardwareListView
        {
            get
            {
                InitializeMergedHardwareList();
                return _view;
            }
        }

        /// <summary>
        /// Custom sorting class for the hardware list views. Necessary due to lack of Linq/IComparer support in the
        /// CollectionView - due to type SelectableItem<DeviceFound> not being supported.
        /// </summary>
        private class CustomDeviceSorter : IComparer
        {
            /// <summary>
            /// Orders items by device Type, then by Name. A non-item argument sorts before an item:
            /// comparing an item x with a null y returns 1. Names use string CompareTo, so "COM10"
            /// sorts before "COM3" because '1' comes before '3'.
            /// </summary>
            public int Compare(object x, object y)
            {
                var itemX = x as SelectableItem<DeviceFound>;
                var itemY = y as SelectableItem<DeviceFound>;

                if (itemX == null && itemY == null)
                {
                    return 0;
                }
                if (itemY == null)
                {
                    return 1;
                }
                if (itemX == null)
                {
                    return -1;
                }

                int result = itemX.Item.Device.Type.CompareTo(itemY.Item.Device.Type);
                
                // for devices of the same type, sort names alphabetically (system11 COMs)
                if (result == 0)
                {
                    result = itemX.Item.Device.Name.CompareTo(itemY.Item.Device.Name);
                }

                return result;
            }
        }

        /// <summary>
        /// The ListCollectionView applies CustomDeviceSorter for display, while the underlying
        /// collection keeps insertion order. SelectedHardwareItems and First() read that insertion
        /// order.
        /// </summary>
        private void InitializeMergedHardwareList()
        {
            if (_mergedHardwareList == null)
            {
                _mergedHardwareList = new NDISynchronizedObservableCollection<SelectableItem<DeviceFound>>();
                var j = new ListCollectionView(_mergedHardwareList);
                j.CustomSort = new CustomDeviceSorter();
                _view = j;
            }
        }

        public IEnumerable<DeviceFound> SelectedHardwareItems
        {
            get
            {
                lock (_syncLock)
                {
                    // The snapshot is taken under _syncLock, the same lock the collection-changed
                    // handler holds. ToList gives callers a copy that later additions or removals
                    // cannot change mid-enumeration.
                    IEnumerable<DeviceFound> selectedItems = MergedHardwareList.Where(i => i.IsSelected).Select(i => i.Item);
                    return selectedItems.ToList();
                }
            }
        }

        /// <summary>
        /// Set to false when each full rescan starts and to true once every plugin's discovery task
        /// has ended, whatever the outcome.
        /// </summary>
        private bool _subnetSearchComplete;
        public bool SubnetSearchComplete
        {
            get { return _subnetSearchComplete; }
            set
            {
                if (_subnetSearchComplete == value)
                {
                    return;
                }
                _subnetSearchComplete = value;
                OnPropertyChanged("SubnetSearchComplete");
            }
        }

        private bool _subnetSearchEncounteredErrors;
        public bool SubnetSearchEncounteredErrors
        {
            get { return _subnetSearchEncounteredErrors; }
            set
            {
                if (_subnetSearchEncounteredErrors == value)
                {
                    return;
                }
                _subnetSearchEncounteredErrors = value;
                OnPropertyChanged("SubnetSearchEncounteredErrors");
            }
        }

        private string _subnetSearchErrorString;
        public string SubnetSearchErrorString
        {
            get { return _subnetSearchErrorString; }
            set
            {
                if (_subnetSearchErrorString == value)
                {
                    return;
                }
                _subnetSearchErrorString = value;
                OnPropertyChanged("SubnetSearchErrorString");
            }
        }

        /// <summary>
        /// _manualSelectors survives cancels and rescans until a search with that selector returns
        /// zero devices. _rescanSelectors holds only the current full rescan's selectors and is
        /// cleared when they are cancelled.
        /// </summary>
        private readonly List<DeviceSelector> _manualSelectors = new List<DeviceSelector>();
        private readonly List<DeviceSelector> _rescanSelectors = new List<DeviceSelector>();

        private readonly object _syncLock = new object();
        private string _manualSearchInputValue = string.Empty;
        public string ManualSearchInputValue
        {
            get { return _manualSearchInputValue; }
            set
            {
                // Any edit to the search text resets the state to NoSearchHappening, so a Success
                // or Failure result is cleared once the text changes.
                if (value != _manualSearchInputValue)
                {
                    _manualSearchInputValue = value;
                    OnPropertyChanged("ManualSearchInputValue");
                    ManualSearchState = ManualKitSearchState.NoSearchHappening;
                }
            }
        }

        private ManualKitSearchState _manualSearchState = ManualKitSearchState.NoSearchHappening;
        public ManualKitSearchState ManualSearchState
        {
            get { return _manualSearchState; }
            set
            {
                if (value != _manualSearchState)
                {
                    _manualSearchState = value;
                    OnPropertyChanged("ManualSearchState");
                }
            }
        }

        private RelayCommand _manualAddDevkitCommand;
        public ICommand ManualAddDevkitCommand
        {
            get
            {
                if (_manualAddDevkitCommand == null)
                {
                    // Built on first read. CanBeginManualDevkitAdd enables it only when there is
                    // search text and no manual search is running.
                    _manualAddDevkitCommand = new RelayCommand(BeginManualDevkitRefresh, CanBeginManualDevkitAdd);
                }
                return _manualAddDevkitCommand;
            }
        }

        private RelayCommand _rescanAllCommand;
        public ICommand RescanAllCommand
        {
            get
            {
                if (_rescanAllCommand == null)
                {
                    _rescanAllCommand = new RelayCommand(BeginFullRescan, CanRescanAll);
                }
                return _rescanAllCommand;
            }
        }

        /// <summary>
        /// Refreshes every kept manual selector. When there is search text, it also searches with
        /// one new selector per UI-enabled plugin's platform. It then updates _manualSelectors from
        /// the results and sets ManualSearchState. BeginFullRescan also calls it, and with empty
        /// text only kept selectors are refreshed.
        /// </summary>
        private async void BeginManualDevkitRefresh()
        {
            // Returns when a manual search is already running, or when there is neither text to
            // search for nor a kept selector to refresh.
            if (IsManuallyAddingDevice || (string.IsNullOrEmpty(ManualSearchInputValue) && !_manualSelectors.Any()))
            {
                return;
            }

            // refresh manually-added kits
            var discoverTasks = new List<Task<DiscoverDeviceResult>>();
            // This is set before the first await, so a second call made while the search runs
            // returns at the guard above.
            IsManuallyAddingDevice = true;

            // Cancel any and all prior manually-discovered devices
            CancelDiscoverDevices(_manualSelectors, false);

            var _newSearchSelectors = new List<DeviceSelector>();

            if (!string.IsNullOrEmpty(ManualSearchInputValue))
            {
                foreach (IMugenPlugin plugin in PlatformServices.UiEnabledPlugins)
                {
                    DeviceSelector ds = new DeviceSelector(plugin.Platform, null, null, ManualSearchInputValue);
                    if (!_manualSelectors.Contains(ds))
                    {
                        // Only selectors not already kept are added here, because the loop below
                        // refreshes every kept selector anyway.
                        _newSearchSelectors.Add(ds);
                    }
                }
            }

            foreach (var selector in _manualSelectors.ToList())
            {
                discoverTasks.Add(_hardwareState.HardwareEngine.DiscoverDevicesAsync(selector, PluginMode.Update));
            }

            if (_newSearchSelectors.Any())
            {
                foreach (var selector in _newSearchSelectors.ToList())
                {
                    discoverTasks.Add(_hardwareState.HardwareEngine.DiscoverDevicesAsync(selector, PluginMode.Update));
                }
            }


            ManualSearchState = ManualKitSearchState.Searching;
            try
            {
                // WhenAll rethrows if any search faulted or was cancelled, but each task still
                // holds its own outcome, and the loop below reads those outcomes.
                await Task.WhenAll(discoverTasks);
            }
            catch (Exception)
            {
                // Faulted or cancelled searches are skipped in the loop below.
            }

            // determine if the search actually came up 'blank'
            // this case can only occur when a search is manually initiated (not when re-discovering known kits)

            bool device_found = false;

            // Worked case: text "X" with two plugins gives new selectors A and B. If A finds 2
            // devices and B finds 0, A is added to _manualSelectors, B is not kept, device_found
            // becomes true, and the state ends as Success. A kept selector that now finds 0
            // devices is removed.
            foreach (Task<DiscoverDeviceResult> task in discoverTasks)
            {
                // Only completed tasks with a result are read, because reading Result on a faulted
                // or cancelled task would throw.
                if (task.Status != TaskStatus.RanToCompletion || task.Result == null)
                {
                    continue;
                }

                // if a device was not found, purge from the manual selectors list so we can keep searching
                if (task.Result.count == 0)
                {
                    if (_manualSelectors.Contains(task.Result.selector))
                    {
                        _manualSelectors.Remove(task.Result.selector);
                    }
                }
                else if (_newSearchSelectors.Any() && _newSearchSelectors.Contains(task.Result.selector))
                {
                    device_found = true;

                    if (!_manualSelectors.Contains(task.Result.selector))
                    {
                        _manualSelectors.Add(task.Result.selector);
                    }
                }
            }

            // Success or Failure is reported only when there is search text. A refresh of kept
            // selectors with empty text ends at NoSearchHappening.
            if (!string.IsNullOrEmpty(ManualSearchInputValue))
            {
                ManualSearchState = device_found ? ManualKitSearchState.Success : ManualKitSearchState.Failure;
            }
            else
            {
                ManualSearchState = ManualKitSearchState.NoSearchHappening;
            }

            IsManuallyAddingDevice = false;
        }

        private bool CanBeginManualDevkitAdd()
        {
            return !string.IsNullOrEmpty(ManualSearchInputValue) && !IsManuallyAddingDevice;
        }

        /// <summary>
        /// Called from BeginFullRescan and from a forward OnNodeExit. Rescan selectors are
        /// cancelled and cleared; manual selectors are cancelled but kept, so the next manual
        /// refresh searches them again.
        /// </summary>
        private void CancelDiscoverDevices()
        {
            CancelDiscoverDevices(_rescanSelectors);

            // manually discovered devices will continue to be refreshed until the user hits the Rescan All button
            CancelDiscoverDevices(_manualSelectors, false);
        }

        private void CancelDiscoverDevices(IList<DeviceSelector> selectors, bool clearList = true)
        {
            // An empty list skips the engine call. With clearList set to false, the cancelled
            // selectors stay in the list for a later refresh.
            if (selectors.Any())
            {
                _hardwareState.HardwareEngine.CancelDiscoverDevicesAll(selectors);
                if (clearList)
                {
                    selectors.Clear();
                }
            }
        }

        public bool CanRescanAll()
        {
            // The IsScanningForHardware setter refreshes command availability, so this is
            // re-checked as each rescan starts and ends.
            return !IsScanningForHardware;
        }

        /// <summary>
        /// Cancels all discovery and version queries and empties the list. It then starts a manual
        /// refresh, which is not awaited and runs alongside, and launches one full discovery per
        /// UI-enabled plugin before reporting the outcome. The finally block clears
        /// IsScanningForHardware even if a step above throws.
        /// </summary>
        private async void BeginFullRescan()
        {
            try
            {
                IsScanningForHardware = true;
                CancelDiscoverDevices();

                foreach (DeviceFound hw in MergedHardwareList.Select(hw => hw.Item))
                {
                    _hardwareState.HardwareEngine.CancelDiscoverVersions(hw);
                }

                // After this, devices enter the list only through the collection-changed handler,
                // as the state's SelectableHardwareList gains items.
                MergedHardwareList.Clear();
                BeginManualDevkitRefresh();

                SubnetSearchComplete = false;
                SubnetSearchEncounteredErrors = false;
                SubnetSearchErrorString = string.Empty;

                var tasks = new List<Task>();

                foreach (IMugenPlugin plugin in PlatformServices.UiEnabledPlugins)
                {
                    var selector = new DeviceSelector(plugin.Platform, plugin, null, string.Empty);
                    // Each selector is recorded so that CancelDiscoverDevices can cancel it later.
                    _rescanSelectors.Add(selector);
                    tasks.Add(_hardwareState.HardwareEngine.DiscoverDevicesAsync(selector, PluginMode.Update));
                }

                try
                {
                    await Task.WhenAll(tasks);
                }
                catch (Exception)
                {
                    // Failed plugin scans are reported through the task status check below.
                }

                SubnetSearchComplete = true;
                // Any task that did not reach RanToCompletion counts as an error. A cancelled scan
                // therefore sets the flag but adds no text below, because a cancelled task has a
                // null Exception.
                SubnetSearchEncounteredErrors = tasks.Any(t => t.Status != TaskStatus.RanToCompletion);

                if (SubnetSearchEncounteredErrors)
                {
                    // Joins the Message of each faulted task's AggregateException, with a newline
                    // after each one. For example, two failures give "msgA", newline, "msgB",
                    // newline.
                    SubnetSearchErrorString = tasks.Where(t => t.Exception != null).Aggregate(string.Empty, (message, t) => message += t.Exception.Message + Environment.NewLine);
                }
            }
#pragma warning disable RECS0022 // A catch clause that catches System.Exception and has an empty body
            catch (Exception)
#pragma warning restore RECS0022 // A catch clause that catches System.Exception and has an empty body
            {
            }
            finally
            {
                IsScanningForHardware = false;
            }
        }

        public override string ViewTypeName
        {
            get { return "Cyletec.Mugen.HardwareSelectionControl"; }
        }

        public bool IsManuallyAddingDevice
        {
            get { return _isManuallyAddingDevice; }
            set
            {
                SetProperty(ref _isManuallyAddingDevice, value, "IsManuallyAddingDevice");
            }
        }

        public bool IsScanningForHardware
        {
            get
            {
                return _isScanningForHardware;
            }
            set
            {
                // RefreshCanExecuteChanged is called on the RelayCommand type, so every
                // RelayCommand re-queries CanExecute whenever scanning starts or stops.
                SetProperty(ref _isScanningForHardware, value, "IsScanningForHardware");
                RelayCommand.RefreshCanExecuteChanged();
            }
        }

        public override bool CanGoNext
        {
            get
            {
                // Disable the next button if no hardware is selected.
                return SelectedHardwareItems.Any();
            }
        }

        public override bool CanGoPrevious
        {
            get
            {
                return true;
            }
        }

        private IMugenStateMachineNode NextStep { get; set; }

        /// <summary>
        /// NextStep is reset on each call, so every forward move asks the engine again and blocks
        /// on the task's Result. It returns null after the popup to stay on this step. A null from
        /// the engine is raised as a HardwareException instead.
        /// </summary>
        public override IMugenStateMachineNode GetNextStep()
        {
            NextStep = null;

            // With no environments, only a selection that includes Cyletec3DS hardware may
            // proceed; any other selection gets an info popup and stays on this step.
            if (_hardwareState.HardwareEngine.Environments.Count == 0 && SelectedHardwareItems.Any())
            {
                // All is true for an empty sequence, but the outer check already requires a
                // selection, so this branch runs only when every selected device is on another
                // platform.
                if (SelectedHardwareItems.All(hw => hw.platformId != Constants.Platforms.Cyletec3DS))
                {
                    PopupManager.Show(Localization.InstallerViewModel_MugenQuestion, Localization.InstallerViewModel_NoEnvironmentsToUpdateHardware, PopupButtons.OK, PopupIcon.INFO);
                    return null;
                }
            }
            // Only the first selected device is passed. OnSelectedHardwareItemsChanged keeps every
            // selected device on that device's platform.
            NextStep = _hardwareState.HardwareEngine.PrepareUpdateConfigurationUIAsync(SelectedHardwareItems.First(), _hardwareState, AppContext).Result;

            // if this result is null we can't do anything else because UI is required.
            // this condition can occur when hardware is not of a type that requires UI to presented.
            if (NextStep == null)
            {
                throw new HardwareException(Localization.HWPlugins_UINotReceived);
            }
            return NextStep;  
        }

        /// <summary>
        /// Subscribes on every entry, paired with the unsubscribe on every exit. Only a forward
        /// entry rebuilds the list from the state; coming back keeps the existing list and its
        /// selection.
        /// </summary>
        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);

            _hardwareState.SelectableHardwareList.CollectionChanged += SelectableHardwareList_CollectionChanged;

            if (direction == WizardDirection.Next)
            {
                // Clearing the field makes the next MergedHardwareList read create a new
                // collection and view, and earlier selections are lost.
                _mergedHardwareList = null;

                foreach (DeviceFound hw in _hardwareState.SelectableHardwareList)
                {
                    MergedHardwareList.Add(new SelectableItem<DeviceFound>(hw));
                }

                // Scan if empty lists
                if (MergedHardwareList.Count == 0)
                {
                    BeginFullRescan();
                }
                else
                {
                    // With devices already listed, no scan runs. If an earlier pass chose hardware
                    // to configure, versions are refreshed for every listed device, not only the
                    // chosen ones.
                    UpdateColumns();

                    // Update all kits selected in a manual prior configure
                    if (_hardwareState.HardwareToConfigure != null && _hardwareState.HardwareToConfigure.Count > 0)
                    {
                        var hardware = new List<DeviceFound>();
                        foreach (DeviceFound hw in MergedHardwareList.Select(hw => hw.Item))
                        {
                            hardware.Add(hw);
                        }
                        _hardwareState.HardwareEngine.RefreshAllVersions(hardware);
                    }
                }
            }
        }

        private void SelectableHardwareList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (_syncLock)
            {
                // Runs under _syncLock, which SelectedHardwareItems shares. Replace and Move
                // actions change nothing here apart from the null purge and the column rebuild
                // below.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        {
                            foreach (DeviceFound item in e.NewItems)
                            {
                                // An added device is skipped when one with the same Name and
                                // Location is already listed, so the same device arriving twice
                                // appears once.
                                if (!MergedHardwareList.Any(hw => hw.Item.Device.Name == item.Device.Name && hw.Item.Device.Location == item.Device.Location))
                                {
                                    var s = new SelectableItem<DeviceFound>(item);
                                    MergedHardwareList.Add(s);
                                }
                            }
                        }
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        {
                            foreach (DeviceFound item in e.OldItems)
                            {
                                // Removal matches by reference to the DeviceFound object, not by
                                // Name and Location.
                                MergedHardwareList.RemoveAll(i => i != null && i.Item == item);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        MergedHardwareList.Clear();
                        break;
                }

                MergedHardwareList.RemoveAll(i => i == null);

                UpdateColumns();
            }
        }

        /// <summary>
        /// Custom equality comparer class to compare two hardware plugins.
        /// </summary>
        private class PluginPlatformEqualityComparer : IEqualityComparer<IMugenPlugin>
        {
            public bool Equals(IMugenPlugin x, IMugenPlugin y)
            {
                // Two plugins are equal when both are non-null and share a Platform, so Distinct
                // in UpdateColumns keeps the first plugin seen for each platform.
                return (x != null && y != null && x.Platform == y.Platform);
            }

            // if two plugins are of the same platform they are expected to share the exact same descriptors, so just pick one plugin from the list of duplicates.
            public int GetHashCode(IMugenPlugin obj)
            {
                // A constant hash puts every plugin in one bucket, so Distinct decides purely by
                // Equals, comparing each plugin with those already kept.
                return 0;
            }
        }

        /// <summary>
        /// Takes one plugin per platform, flattens their columns, and keeps the first column per
        /// BindingPath. It copies each column with the path prefixed, so "Serial" becomes
        /// "Device.Serial". DeviceColumns is replaced only on the first build or when a new column
        /// has no existing match in path, DisplayText and Width. A column that disappeared does not
        /// by itself cause a replacement.
        /// </summary>
        private void UpdateColumns()
        {
            var newColumns = MergedHardwareList.Select(i => i.Item.plugin)
                .Where(p => p != null)
                .Distinct(new PluginPlatformEqualityComparer())
                .SelectMany(p => p.Columns)
                .GroupBy(c => c.BindingPath)
                .Select(g => g.First())
                .Select(c =>
                {
                    ColumnDescriptor r = new ColumnDescriptor()
                    {
                        BindingPath = "Device." + c.BindingPath
                    };
                    r.DisplayTextEn = c.DisplayTextEn;
                    r.DisplayTextJa = c.DisplayTextJa;
                    r.Width = c.Width;
                    return r;
                })
                .ToList();

            if (DeviceColumns == null)
            {
                DeviceColumns = newColumns;
            }
            else
            {
                foreach (ColumnDescriptor newColumn in newColumns)
                {
                    // Do nothing if we already have a binding path with the exact same text
                    if (!DeviceColumns.Any(column => (column.BindingPath == newColumn.BindingPath && column.DisplayText == newColumn.DisplayText && column.Width == newColumn.Width)))
                    {
                        DeviceColumns = newColumns;
                        break;
                    }
                }
            }
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            // Always unsubscribes. A forward exit also cancels discovery and version queries for
            // every listed device, and replaces HardwareToConfigure with the current selection. It
            // then starts version discovery for each chosen device without awaiting, so that work
            // continues after the step is left.
            base.OnNodeExit(direction);
            _hardwareState.SelectableHardwareList.CollectionChanged -= SelectableHardwareList_CollectionChanged;
            if (direction == WizardDirection.Next)
            {
                CancelDiscoverDevices();

                foreach (DeviceFound hw in MergedHardwareList.Select(i => i.Item).ToList())
                {
                    _hardwareState.HardwareEngine.CancelDiscoverVersions(hw);
                }

                // Set Hardware to configure
                _hardwareState.HardwareToConfigure.Clear();
                _hardwareState.HardwareToConfigure.AddRange(SelectedHardwareItems);

                foreach (DeviceFound hw in _hardwareState.HardwareToConfigure)
                {
                    _hardwareState.HardwareEngine.DiscoverVersionsAsync(hw, PluginMode.Update);
                }
            }
        }

        /// <summary>
        /// Implement this method to respond to the IsSelected property change.
        /// </summary>
        public void OnSelectedHardwareItemsChanged()
        {
            // if the list of selected items is empty, re-enable all the checkboxes
            if (!SelectedHardwareItems.Any())
            {
                MergedHardwareList.ForEach(i =>
                {
                    i.IsEnabled = true;
                });
                // Clearing the platform lets the next first selection fix a new platform.
                _selectedPlatformId = null;
                return;
            }

            // initialize the selected platform id so we can keep this class agnostic to the actual hardware type they select
            if (!_selectedPlatformId.HasValue)
            {
                // The first selected item, in list insertion order, fixes the platform. For
                // example, checking a device of platform P disables every device of any other
                // platform until nothing is selected again.
                DeviceFound hw = SelectedHardwareItems.First();
                _selectedPlatformId = hw.platformId;
            }

            // make selectable hardware items of the invalid platform un-selectable by the user
            MergedHardwareList.ForEach(i =>
            {
                DeviceFound temp = i.Item;
                i.IsEnabled = (temp.platformId == _selectedPlatformId) ? true : false;

                // if any hw items of an invalid platform are currently selected, deselect them
                if (i.IsSelected && (i.Item.platformId != _selectedPlatformId))
                {
                    // Items of another platform that are already selected, such as those set
                    // before this call, are unchecked so the selection stays on one platform.
                    i.IsSelected = false;
                }
            });
        }

        private void _state_EnvironmentListChanged()
        {
            // re-check if the deploy flag condition is still valid
            ParentStateMachine.TryGoToAsync(this);
        }

        public override string Header
        {
            get { return Localization.Labels_SelectHardware; }
        }

        public override string Instruction
        {
            get
            {
                // The flag is set only in the constructor, so this text does not change if plugins
                // appear later.
                if (!_noPluginsFound)
                {
                    return Localization.Instructions_HardwareSelection;
                }
                else
                {
                    return Localization.InstallerViewModel_NoSupportedHWPlatformFound;
                }
            }
        }

        public IList<ColumnDescriptor> DeviceColumns
        {
            get { return _columns; }
            set
            {
                SetProperty(ref _columns, value, "DeviceColumns");
            }
        }

        /// <summary>
        /// Null while nothing is selected. It is set from the first selected device and cleared
        /// when the selection becomes empty.
        /// </summary>
        private Guid? _selectedPlatformId;
    }
}
