/*
 * View model for the wizard step where the user picks a target version for each hardware
 * configuration. On entering, it subscribes to the hardware engine's discovery-completed event,
 * cleans the shared potential-versions list and starts discovery for the first device to
 * configure. The event handler rebuilds PossibleHardwareConfigurations from NX-device results,
 * sets the completion and nothing-found flags and applies default selections. CanGoNext runs
 * IsUpdateConfigurationValid, which also refills HardwareState.VersionsToConfigure from the
 * current selections, so each CanGoNext query rewrites that shared collection. GetNextStep then
 * builds one progress item per device from the same HardwareState.
 */
namespace Cyletec.NDI.Plugins.NX.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Cyletec.Mugen;
    using Cyletec.NDI.UI;
    using Cyletec.NDI.Utilities;

    public class NXConfigurationViewModel : WizardControlViewModelBase
    {
        private readonly HardwareState _hardwareState;
        private string _selectedVersion;
        private IList<PossibleHardwareConfiguration> _possibleHardwareConfigurations;
        private bool _DiscoverPotentialVersionsHasCompleted;
        private bool _DiscoverPotentialVersionsFoundNothing;
        /// <summary>
        /// Guards the list reference shared by the PossibleHardwareConfigurations setter and
        /// IsUpdateConfigurationValid.
        /// </summary>
        private object _hwListLock = new object();

        public NXConfigurationViewModel(HardwareState hwState)
        {
            Argument.ValidateNotNull(() => hwState);

            // Starts as a non-null empty list, so the validity check runs its loop zero times and
            // CanGoNext is false until configurations arrive.
            this.PossibleHardwareConfigurations = new List<PossibleHardwareConfiguration>();
            this._hardwareState = hwState;
        }

        public override string ViewTypeName => "Cyletec.NDI.Plugins.NX.Views.NXConfigurationView";

        public override bool CanGoPrevious => true;

        public override bool CanGoNext => this.IsUpdateConfigurationValid();

        public override IMugenStateMachineNode GetNextStep()
        {
            var vm = this.ViewModelFactory.GetWizardNode<MultipleProgressViewModel>();
            vm.Description = Localization.WiiUPlugin_UIDescription;
            // Every progress item gets the same HardwareState, including the VersionsToConfigure
            // collection filled by the validity check.
            var items = this._hardwareState.HardwareToConfigure.Select(hw => new NXProgressViewModel(this._hardwareState, hw)).ToList();
            vm.Items = items;
            return vm;
        }

        public bool DiscoverPotentialVersionsEncounteredError
        {
            // Always false.
            get => false;
        }

        public bool DiscoverPotentialVersionsHasCompleted
        {
            get
            {
                return this._DiscoverPotentialVersionsHasCompleted;
            }

            set
            {
                this._DiscoverPotentialVersionsHasCompleted = value;
                this.OnPropertyChanged(nameof(this.DiscoverPotentialVersionsHasCompleted));
            }
        }

        public bool DiscoverPotentialVersionsFoundNothing
        {
            get
            {
                return this._DiscoverPotentialVersionsFoundNothing;
            }

            set
            {
                this._DiscoverPotentialVersionsFoundNothing = value;
                this.OnPropertyChanged(nameof(this.DiscoverPotentialVersionsFoundNothing));
            }
        }

        public IList<PossibleHardwareConfiguration> PossibleHardwareConfigurations
        {
            get
            {
                return this._possibleHardwareConfigurations;
            }

            set
            {
                // Compares by reference: assigning the same instance raises no PropertyChanged,
                // and neither do changes made inside the list.
                if (this._possibleHardwareConfigurations == value)
                {
                    return;
                }

                lock (this._hwListLock)
                {
                    this._possibleHardwareConfigurations = value;
                }
                this.OnPropertyChanged(nameof(this.PossibleHardwareConfigurations));
            }
        }

        /// <summary>
        /// False while the list is null. Returns true only when every configuration has a selection;
        /// stops at the first one without, so later selections are not queued.
        /// </summary>
        private bool IsUpdateConfigurationValid()
        {
            bool allConfigAreValid = false;
            lock (this._hwListLock)
            {
                if (this._possibleHardwareConfigurations == null)
                {
                    return false;
                }

                // Fully drained before refilling, so selections from earlier calls or
                // since-cleared choices do not remain.
                while (!this._hardwareState.VersionsToConfigure.IsEmpty)
                {
                    DevicePotentialVersion _;
                    this._hardwareState.VersionsToConfigure.TryTake(out _);
                }

                foreach (var item in this._possibleHardwareConfigurations)
                {
                    if (item.SelectedVersion != null)
                    {
                        allConfigAreValid = true;
                        // Only the version object and the source environment are filled in; the
                        // other constructor arguments stay null.
                        var pVer = new DevicePotentialVersion(null, null, null);
                        pVer.version = item.SelectedVersion.PluginPotentialVersionObject;
                        var eSearchCriteria = new EnvironmentSearchCriteria();
                        eSearchCriteria.Name = item.SelectedVersion.SourceEnvironmentName;
                        eSearchCriteria.Root = item.SelectedVersion.SourceEnvironmentRoot;
                        pVer.environment = eSearchCriteria;
                        // Duplicates, as judged by DevicePotentialVersion.Equals, are skipped, so
                        // two configurations with the same version and environment add only one
                        // entry.
                        if (!this._hardwareState.VersionsToConfigure.Any(v => v.Equals(pVer)))
                        {
                            this._hardwareState.VersionsToConfigure.Add(pVer);
                        }
                    }
                    else
                    {
                        allConfigAreValid = false;
                        break;
                    }
                }
            }

            return allConfigAreValid;
        }

        public override async void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);

            // Subscribed before discovery starts so the completion event can reach this handler;
            // OnNodeExit removes it.
            this._hardwareState.HardwareEngine.DiscoverPotentialVersionCompleted += this.HardwareEngine_DiscoverPotentialVersionCompleted;

            // the hardware configuration step doesn't know how to return back to the environments page to select up or down -grade a new environment, 
            // so we have to remove those. 
            this._hardwareState.CleanPotentialVersionsList();

            try
            {
                // First() throws when there is no hardware to configure. Because this is async
                // void, the catch below is what keeps any failure from escaping; it reports
                // discovery as complete with nothing found.
                DeviceFound device = this._hardwareState.HardwareToConfigure.First();
                IList<System.Threading.Tasks.Task<DevicePotentialVersion>> tasks = this._hardwareState.HardwareEngine.DiscoverPotentialVersionsAsync(device, PluginMode.UnitInitialize);
                await System.Threading.Tasks.Task.WhenAll(tasks);
            }
            catch (Exception)
            {
                // Skipped when the event handler has already set the completion flags, so its
                // results are not overwritten.
                if (!this.DiscoverPotentialVersionsHasCompleted)
                {
                    this.DiscoverPotentialVersionsHasCompleted = true;
                    this.DiscoverPotentialVersionsFoundNothing = true;
                }
            }
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);
            this._hardwareState.HardwareEngine.DiscoverPotentialVersionCompleted -= this.HardwareEngine_DiscoverPotentialVersionCompleted;
        }

        private void HardwareEngine_DiscoverPotentialVersionCompleted(EngineDiscoverPotentialVersionResult obj)
        {
            // Reset to null first so merging starts over and not on top of an earlier result;
            // until the merge ends, the validity check returns false.
            this.PossibleHardwareConfigurations = null;

            if (this._hardwareState.PotentialVersionsList == null || this._hardwareState.PotentialVersionsList.Count == 0)
            {
                this.PossibleHardwareConfigurations = new List<PossibleHardwareConfiguration>();
                this.DiscoverPotentialVersionsHasCompleted = true;
                this.DiscoverPotentialVersionsFoundNothing = true;
                return;
            }

            foreach (DevicePotentialVersion devV in this._hardwareState.PotentialVersionsList)
            {
                // Results for non-NX devices are ignored.
                if (!(devV.device.Device is INXDevice))
                {
                    continue;
                }

                var _ = HardwarePluginResultReflectionHelper.ReflectPotentialVersions(devV);
                if (_ == null || _.Count == 0)
                {
                    continue;
                }

                // On the first usable result the current list is null, so the merge starts from
                // nothing.
                this.PossibleHardwareConfigurations = HardwarePluginResultReflectionHelper.MergePotentialConfigs(this.PossibleHardwareConfigurations, _);
            }

            // With no configurations, discovery is reported as complete with nothing found.
            if (this.PossibleHardwareConfigurations == null || !this.PossibleHardwareConfigurations.Any())
            {
                this.DiscoverPotentialVersionsHasCompleted = true;
                this.DiscoverPotentialVersionsFoundNothing = true;
                return;
            }

            // Removes index 0 from the first configuration's version list only; this throws if
            // that list is empty.
            this.PossibleHardwareConfigurations.First().ComboBoxVersionList.RemoveAt(0);
            this.DiscoverPotentialVersionsHasCompleted = true;
            // Always false here, because an empty list already returned above.
            this.DiscoverPotentialVersionsFoundNothing = (this.PossibleHardwareConfigurations.Any() ? false : true);
            this.SetDefaultInAllHardware();
        }

        /// <summary>
        /// Applies default selections for each device to configure, then calls RefreshCommands once
        /// the selections have changed.
        /// </summary>
        private void SetDefaultInAllHardware()
        {
            foreach (var device in this._hardwareState.HardwareToConfigure)
            {
                if (this.PossibleHardwareConfigurations != null)
                {
                    HardwarePluginResultReflectionHelper.SelectDefaultUpdateOptions(device, this.PossibleHardwareConfigurations);
                }
            }
            this.RefreshCommands();
        }

        public NDIObservableCollection<DeviceFound> DevKits => this._hardwareState.HardwareToConfigure;

        public string SelectedVersion
        {
            get
            {
                return this._selectedVersion;
            }

            set
            {
                // SetProperty stores the value and raises the change notification under this
                // property's name.
                this.SetProperty(ref this._selectedVersion, value, nameof(this.SelectedVersion));
            }
        }

        public override string Header => Localization.Labels_ConfigureHardware;
    }
}
