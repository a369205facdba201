/*
 * Drives a wizard step that finds the update versions each connected device can take and lets the
 * user pick among them. Entering the step clears earlier results and subscribes to the hardware
 * engine's completion event. Once the step is entered, an asynchronous discovery starts for each
 * device in the shared HardwareState. Each completion rebuilds PossibleHardwareConfigurations from
 * the state's potential-version list and applies default selections. CanGoNext turns the current
 * selections into HardwareState.VersionsToConfigure, and GetNextStep gives that same state to one
 * progress view model per device; leaving the step cancels discovery and passes the state to the
 * plugin.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.NDI.Use.SDKAccess;
using System.Windows;
using System.Windows.Threading;
using Cyletec.Common.Extensions;
using Cyletec.NDI.Modules.Hardware;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.vms;

namespace Cyletec.Mugen
{
	public class HardwareConfigurationControlViewModel : WizardControlViewModelBase 
	{
		#region Constructors

		/// <summary>
		/// HWState is required because every step and most properties read or write it; a null
		/// throws ArgumentNullException before any field is set.
		/// </summary>
		public HardwareConfigurationControlViewModel(HardwareState HWState, IMugenUIPlugin plugin)
		{
		    if(HWState == null)
		        throw new ArgumentNullException();
			Plugin = plugin;
			_HWState = HWState;
        }

		#endregion

		#region Fields and Properties

		public IMugenUIPlugin Plugin
		{
			get;
			private set;
		}

		IList<ColumnDescriptor> _DevkitListColumnDescriptors;
		/// <summary>
		/// Raises PropertyChanged only when a different list reference is assigned; assigning the
		/// same list again does nothing.
		/// </summary>
		public IList<ColumnDescriptor> DevkitListColumnDescriptors
		{
			get
			{
				return this._DevkitListColumnDescriptors;
			}
			set
			{
				if (_DevkitListColumnDescriptors == value)
					return;

				this._DevkitListColumnDescriptors = value;
				OnPropertyChanged("DevkitListColumnDescriptors");
			}
		}

		/// <summary>
		/// Contains list of found devkit connected in the usb port.
		/// </summary>
		public NDIObservableCollection<DeviceFound> DevKits
		{
			get
			{
				// Returns the HardwareState's own collection, so the devices shown here are the
				// same ones that discovery, default selection and GetNextStep walk.
				return _HWState.HardwareToConfigure;
			}
		}

        private HardwareState _HWState { get; set; }
 

        private IList<PossibleHardwareConfiguration> _PossibleHardwareConfigurations;
        /// <summary>
        /// _hwListLock is taken when the configuration list is replaced and while
        /// IsUpdateConfigurationValid walks it, so the reference is not swapped in the middle of
        /// building VersionsToConfigure.
        /// </summary>
        object _hwListLock = new object();
        public IList<PossibleHardwareConfiguration> PossibleHardwareConfigurations
        {
            get
            {
                return _PossibleHardwareConfigurations;
            }
            set
            {
                if (_PossibleHardwareConfigurations == value)
                    return;
                lock (_hwListLock)
                {
                    this._PossibleHardwareConfigurations = value;
                }
     
                OnPropertyChanged("PossibleHardwareConfigurations");
            }
        }

        /// <summary>
        /// The completion handler sets this true last, after the error flag, the found-nothing flag
        /// and the message, so anything bound to it sees the final values.
        /// </summary>
        private bool _DiscoverPotentialVersionsHasCompleted;

        public bool DiscoverPotentialVersionsHasCompleted
        {
            get
            {
                return _DiscoverPotentialVersionsHasCompleted;
            }
            set
            {
                if (_DiscoverPotentialVersionsHasCompleted == value)
                    return;

                _DiscoverPotentialVersionsHasCompleted = value;
                OnPropertyChanged("DiscoverPotentialVersionsHasCompleted");
            }
        }

        private bool _DiscoverPotentialVersionsFoundNothing;

        public bool DiscoverPotentialVersionsFoundNothing
        {
            get
            {
                return _DiscoverPotentialVersionsFoundNothing;
            }
            set
            {
                if (_DiscoverPotentialVersionsFoundNothing == value)
                    return;

                _DiscoverPotentialVersionsFoundNothing = value;
                OnPropertyChanged("DiscoverPotentialVersionsFoundNothing");
            }
        }

        public bool _DiscoverPotentialVersionsEncounteredError;

        public bool DiscoverPotentialVersionsEncounteredError
        {
            get
            {
                return _DiscoverPotentialVersionsEncounteredError;
            }
            set
            {
                if (_DiscoverPotentialVersionsEncounteredError == value)
                    return;

                _DiscoverPotentialVersionsEncounteredError = value;
                OnPropertyChanged("DiscoverPotentialVersionsEncounteredError");
            }
        }

        public string _DiscoverPotentialVersionsResultMessage;

        public string DiscoverPotentialVersionsResultMessage
        {
            get
            {
                return _DiscoverPotentialVersionsResultMessage;
            }
            set
            {
                if (_DiscoverPotentialVersionsResultMessage == value)
                    return;

                _DiscoverPotentialVersionsResultMessage = value;
                OnPropertyChanged("DiscoverPotentialVersionsResultMessage");
            }
        }

        /// <summary>
        /// Starts true and, unlike the other properties, raises PropertyChanged on every assignment
        /// even when the value is unchanged; ValidateCanUpdateSdk sets it false while a Menu
        /// Changer update is selected.
        /// </summary>
        private bool _allowSdkUpdate = true;
        public bool AllowSdkUpdate
        {
            get
            {
                return _allowSdkUpdate;
            }
            set
            {
                _allowSdkUpdate = value;
                OnPropertyChanged("AllowSdkUpdate");
            }
        }

        #endregion

        #region Public Members

        public override string ViewTypeName
		{
			get
			{
				// Full type name of the view that goes with this view model.
				return "Cyletec.Mugen.HardwareConfigurationControl";
			}
		}

        #endregion

		#region Public Properties
		public override bool CanGoPrevious
		{
			get
			{
				return true;
			}
		}

        public override bool CanGoNext
        {
            // Evaluated each time the wizard asks, and every evaluation rebuilds
            // HardwareState.VersionsToConfigure as a side effect, so the last evaluation before
            // leaving decides what gets configured.
            get
            {
                return IsUpdateConfigurationValid(); // if device has no compatible updates for the version to be updated, then there isn't an update selected and continue wont be enabled
            }
        }

        #endregion

        #region Public Methods
        public override IMugenStateMachineNode GetNextStep()
        {
            // The next step is a MultipleProgressViewModel holding one WiiUUpdateProgressViewModel
            // per device in HardwareToConfigure, each built with this step's HardwareState.
            MultipleProgressViewModel nextStep = this.ViewModelFactory.GetWizardNode<MultipleProgressViewModel>();
            nextStep.Description = Localization.WiiUPlugin_UIDescription;

            List<WiiUUpdateProgressViewModel> progressModels = _HWState.HardwareToConfigure.Select<DeviceFound, WiiUUpdateProgressViewModel> ((hw) => { return new WiiUUpdateProgressViewModel(this._HWState, hw); })
                                                                                           .ToList<WiiUUpdateProgressViewModel>();
            nextStep.Items = progressModels;

            return nextStep;
        }

        public override System.Threading.Tasks.Task<bool> OnEnteringNode(WizardDirection direction)
        {
            // discover possible versions
            DiscoverPotentialVersionsHasCompleted = false;
            this.DiscoverPotentialVersionsEncounteredError = false;
            this._HWState.HardwareEngine.DiscoverPotentialVersionCompleted += HardwareEngine_DiscoverPotentialVersionsCompleted;
            _HWState.CleanPotentialVersionsList();
            PossibleHardwareConfigurations = null;
            return base.OnEnteringNode(direction);
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            // Both plugin UI handlers are empty; OnNodeExit removes the same handlers.
            Plugin.WizardUIEvent += Plugin_WizardUIEvent;
            Plugin.DialogUIEvent += Plugin_DialogUIEvent;
            // Results come back through the DiscoverPotentialVersionCompleted event that
            // OnEnteringNode subscribed to.
            foreach (var dk in DevKits)
            {
                _HWState.HardwareEngine.DiscoverPotentialVersionsAsync(dk, PluginMode.Graphical);
            }
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            // Pending discoveries are cancelled before the completion handler is removed, so a
            // late result is not applied after the step has been left. Only then is the
            // HardwareState, holding the VersionsToConfigure built by CanGoNext, passed to
            // ConfigureForGraphicalInterface.
            foreach (var dk in DevKits)
            {
                _HWState.HardwareEngine.CancelDiscoverPotentialVersions(dk);
            }
            this._HWState.HardwareEngine.DiscoverPotentialVersionCompleted -= HardwareEngine_DiscoverPotentialVersionsCompleted;
            Plugin.WizardUIEvent -= Plugin_WizardUIEvent;
            Plugin.DialogUIEvent -= Plugin_DialogUIEvent;

            Plugin.ConfigureForGraphicalInterface(_HWState, this.AppContext);
            base.OnNodeExit(direction);
        }
        #endregion

        #region Private Methods
        private bool IsUpdateConfigurationValid()
        {
            // Null until a completion handler builds a list, so Next stays disabled while
            // discovery is still running.
            if (PossibleHardwareConfigurations == null)
            {
                return false;
            }
            bool canContinue = false;
            // Runs before the walk, so a selected Menu Changer update has already cleared the SDK
            // entry's selection index by the time the loop reads it.
            ValidateCanUpdateSdk();
            _HWState.VersionsToConfigure = new System.Collections.Concurrent.ConcurrentBag<DevicePotentialVersion>(); // reset the list on each time we try.
            bool erroredForNoSelection = false;
            lock (_hwListLock)
            {
                // Only entries with IsUpdateSelected count. A selected entry that has a version
                // becomes a DevicePotentialVersion holding the plugin's version object and an
                // EnvironmentSearchCriteria built from the source environment name and root. A
                // selected entry without a version stops the loop; versions added before the stop
                // remain, so canContinue can still be true.
                foreach (var potentialConfig in PossibleHardwareConfigurations)
                {
                    if (potentialConfig.IsUpdateSelected)
                    {
                        if (potentialConfig.SelectedVersion != null)
                        {
                            canContinue = true;
                            DevicePotentialVersion pVer = new DevicePotentialVersion(null, null, null);
                            pVer.version = potentialConfig.SelectedVersion.PluginPotentialVersionObject; // the actual array list
                            EnvironmentSearchCriteria sc = new EnvironmentSearchCriteria();
                            sc.Name = potentialConfig.SelectedVersion.SourceEnvironmentName;
                            sc.Root = potentialConfig.SelectedVersion.SourceEnvironmentRoot;
                            pVer.environment = sc;

                            // then send this potentialversion over to the plugin for flash.
                            if (!this._HWState.VersionsToConfigure.Any(v => v.Equals(pVer)))
                            {
                                this._HWState.VersionsToConfigure.Add(pVer);
                            }
                        }
                        else
                        {
                            erroredForNoSelection = true;
                            break;
                        }
                    }
                }
            }
            if (erroredForNoSelection)
            {
                // BeginInvoke queues the work on the application dispatcher and returns at once,
                // so this evaluation still returns the current canContinue. The queued call
                // reselects defaults and refreshes the commands.
                var fixit = new Action(() =>
                {
                    SetDefaultInAllHardware(); // this call calls refreshcommands so will call again.
                });
                Application.Current.Dispatcher.BeginInvoke(fixit);
            }
            return canContinue;

        }

        #endregion
        /// <summary>
        /// For each device, applies the helper's default update choices to the shared configuration
        /// list, skipping this when the list is null. RefreshCommands runs in every case.
        /// </summary>
        private void SetDefaultInAllHardware()
        {
            foreach (var dk in DevKits)
            {
                if (PossibleHardwareConfigurations != null)
                {
                    HardwarePluginResultReflectionHelper.SelectDefaultUpdateOptions(dk, PossibleHardwareConfigurations);
                }
            }
            this.RefreshCommands();
        }

        /// <summary>
        /// Acts only when both an "SDK" group and a "Menu Changer" group exist; SingleOrDefault
        /// throws if more than one entry has either name. A selected Menu Changer update sets the
        /// SDK index to -1 and disables SDK updates; otherwise SDK updates are allowed again.
        /// </summary>
        private void ValidateCanUpdateSdk()
        {
            var sdkConfig = PossibleHardwareConfigurations.SingleOrDefault((phc)=>{return phc.GroupName == "SDK";});
            var menuConfig = PossibleHardwareConfigurations.SingleOrDefault((phc)=>{return phc.GroupName == "Menu Changer";});
            if(sdkConfig == null || menuConfig == null)
            {
                return;
            }

            if(menuConfig.IsUpdateSelected)
            {
                sdkConfig.SelectedVersionIndex = -1;
                AllowSdkUpdate = false;
            }
            else
            {
                AllowSdkUpdate = true;
            }
        }
        
		/// <summary>
		/// A null result sets the error and found-nothing flags with a localized message and
		/// finishes at once, leaving the configuration list as it was.
		/// </summary>
		private void HardwareEngine_DiscoverPotentialVersionsCompleted(EngineDiscoverPotentialVersionResult obj)
        {
            if (obj == null)
            {
                this.DiscoverPotentialVersionsEncounteredError = true;
                this.DiscoverPotentialVersionsFoundNothing = true;
                this.DiscoverPotentialVersionsResultMessage = Localization.WiiUPlugin_InvalidPotentialVersionResult;
                this.DiscoverPotentialVersionsHasCompleted = true;
                return;
            }
            // The list is rebuilt from the state's whole potential-version list on every call,
            // starting from null, rather than appended to.
            PossibleHardwareConfigurations = null;

            if (_HWState.PotentialVersionsList == null || _HWState.PotentialVersionsList.Count == 0)
            {
                // An empty list, unlike null, marks a finished discovery that found no versions;
                // FoundNothing is set true below.
                PossibleHardwareConfigurations = new List<PossibleHardwareConfiguration>();
            }
		    else
			{
                // reflect each potentialversion and merge the results into one composite list. redundancies removed using the name of the version element
                foreach (var devPotentialVer in _HWState.PotentialVersionsList)
                { 
                    // Only entries whose device is a WiiUDevice contribute. If the list holds
                    // none, the configuration list stays null and FoundNothing becomes true.
                    if (devPotentialVer.device.Device is WiiUDevice)
                    {
                        IList<PossibleHardwareConfiguration> phcList = HardwarePluginResultReflectionHelper.ReflectPotentialVersions(devPotentialVer); // this call collects all versions for all roots and merges them inside
                        if (phcList != null && phcList.Count > 0)
                        {
                            PossibleHardwareConfigurations = HardwarePluginResultReflectionHelper.MergePotentialConfigs(PossibleHardwareConfigurations,phcList);
                        }
                    }
                }
            }
            // Defaults are applied only when something was found. The error flag and message come
            // from the result in every case, so one run can report both found versions and an
            // error.
            DiscoverPotentialVersionsFoundNothing = PossibleHardwareConfigurations == null || PossibleHardwareConfigurations.Count == 0;
            if(!DiscoverPotentialVersionsFoundNothing)
            {
                SetDefaultInAllHardware();
            }
            DiscoverPotentialVersionsEncounteredError = obj.result.ResultType == RequestResult.Result.Error;
            DiscoverPotentialVersionsResultMessage = obj.result.Message;
            DiscoverPotentialVersionsHasCompleted = true; // we're done.
        }

        private void Plugin_WizardUIEvent(IMugenStateMachineNode obj)
        {
        }

        private void Plugin_DialogUIEvent(IWizardDialogNode obj)
        {
        }


        /// <summary>
        /// Header text taken from the localized resources.
        /// </summary>
        public override string Header
		{
			get
			{
				return Localization.Labels_ConfigureHardware;
			}
		}
    }
}
