/*
 * A wizard step view model for picking package releases for a new or existing environment. It
 * keeps the engine's installation sequence, download size and unsafe-package flag up to date.
 * Filter strings and selected tags are observable collections, and any change to them re-runs the
 * release view's filter. A reconnect or an SDK change detaches the per-family handlers and
 * rebuilds everything through SetupEverything, which recreates the family view models and
 * recomputes the sequence. Entering the node subscribes to connection changes and leaving removes
 * that subscription. Panel visibility and widths are stored in app settings.
 */
using Infralution.Localization;
using Newtonsoft.Json;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Cyletec.Mugen.Extensions.FamilyExtensions;

namespace Cyletec.Mugen
{
	public class AdvancedSelectionViewModel : ReleaseSelectionViewModel
	{
		/// <summary>
		/// Free-text filters. A family must match each entry, by substring in its name or more-info
		/// text, or by a whole option name.
		/// </summary>
		private NDIObservableCollection<string> _filters;

		/// <summary>
		/// Stays null until DetermineFinalInstallationSequence first runs, which CanGoNext guards
		/// against.
		/// </summary>
		private IEnumerable<IRelease> _installationSequence;
		/// <summary>
		/// Tags picked from Categories; a family passes when one of its options has the same Id as
		/// any of these.
		/// </summary>
		private NDIObservableCollection<IOption> _selectedTags;
		private readonly IAuthenticationService _authentication;
		private readonly ISessionManager _sessionManager;

		/// <summary>
		/// Static, so one flag covers every instance; while it is true, family Action changes don't
		/// recompute the sequence.
		/// </summary>
		public static bool IgnoreActionChanges { get; set; }

        private ICommand _selectTagCommand;
        private ICommand _copyPackageInfoComand;
        private ICommand _copyInstallationSequenceInfoCommand;

        private string _totalSize;
        private const string InstallationSequenceTelemetryString = "InstallationSequence";

        private readonly object _sequenceLock = new object();
        /// <summary>
        /// Holds the textual sequence under the InstallationSequence key; each new non-empty
        /// sequence overwrites it.
        /// </summary>
        private Dictionary<string, string> _extraTelemetryData = new Dictionary<string, string>();

        private readonly IMessageDispatcher _messageDispatcher;

        public AdvancedSelectionViewModel(IInstallerState installerState, IAuthenticationService authentication, IMouseService mouseService, ISessionManager sessionManager, IMessageDispatcher messageDispatcher)
			: base(installerState, authentication, mouseService)
		{
			_authentication = authentication;
			_sessionManager = sessionManager;
			_messageDispatcher = messageDispatcher;

			// Both collections share one handler, so adding, removing or clearing a filter or tag
			// re-filters the release view on the dispatcher.
			_filters = new NDIObservableCollection<string>();
			_filters.CollectionChanged += HandleCollectionChanged;

			_selectedTags = new NDIObservableCollection<IOption>();
			_selectedTags.CollectionChanged += HandleCollectionChanged;
		}

		private void HandleCollectionChanged(object s, NotifyCollectionChangedEventArgs e) => ExecuteFromDispatcher(InstallationReleaseView.Refresh);

		public override string ViewTypeName => "Cyletec.Mugen.Views.PackageSelectionControl";

		public override bool CanChangeSignin => false;
		/// <summary>
		/// A new environment forces a restart on sign-in; changing an existing one does not.
		/// </summary>
		public override bool RequireStartOverOnSignIn => !IsChangingExistingEnvironment;

		/// <summary>
		/// Items are cast directly, so the view must hold InstallationFamilyViewModel. With filters
		/// ["sdk"], a family named "Advanced SDK" passes through the substring test. The option
		/// test needs the whole name to match, ignoring case.
		/// </summary>
		protected override bool FilterInstallationReleasesByEnvironmentCompatibility(object item)
		{
			var vm = (InstallationFamilyViewModel)item;
			if ((vm.InstallationFamily.IsAddOn() && vm.InstallationFamily.AddOnParent != null) ||
				vm.InstallationFamily.IsNDIComponent())
			{
				return false;
			}

			if (vm.InstallationFamily.IsDocumentationSDK())
			{
				return false;
			}

			foreach (var filter in Filters)
			{
				var searchFilter = filter.ToLowerInvariant();

                if (vm.Name.ToLowerInvariant().Contains(searchFilter) ||
					vm.MoreInfoText.ToLowerInvariant().Contains(searchFilter) ||
					vm.Options.Any(o => o.Name.Equals(searchFilter, StringComparison.InvariantCultureIgnoreCase)))
				{
					continue;
				}

                return false;
			}
			
			// An empty tag set doesn't restrict anything; otherwise one matching tag is enough.
			if (SelectedTags.Any())
			{
				bool flag = false;
				foreach (var tag in SelectedTags)
				{
					if (vm.Options.Any(o => o.Id == tag.Id))
					{
						flag = true;
						break;
					}
				}

				return flag;
			}

			return true;
		}

		public override IMugenStateMachineNode GetNextStep()
		{
			return ViewModelFactory.GetWizardNode<SummaryViewModel>();
		}

		/// <summary>
		/// Filters and tags are cleared first, and each Clear refreshes the view. The family list
		/// is then rebuilt and _categories dropped, so Categories regroups from the new families
		/// before the sequence and the base setup run.
		/// </summary>
		protected override void SetupEverything()
		{
			SelectedTags.Clear();
			Filters.Clear();
			InstallationFamilies = new NDIObservableCollection<InstallationFamilyViewModel>();
			UpdateViewModelsForCompatibility();
			_categories = null;
			DetermineFinalInstallationSequence();
			base.SetupEverything();
		}

		private IDictionary<ICategory, List<IOption>> _categories;

		public override void OnNodeEntered(WizardDirection direction)
		{
			// Dropped on every entry so Categories is regrouped against the current families.
			_categories = null;

			if (direction == WizardDirection.Forward)
			{
				//Unsafe is a valid option only if we are expanding.
				if (IsChangingExistingEnvironment)
				{
					// For an existing environment, the unsafe flag starts from whether the active
					// context already holds an unsafe package. UnsafeEnableChanged is started
					// without awaiting.
					UnsafePackageSelectionEnabled = _InstallerState.InstallerEngine.ActiveContext.HasUnsafePackage();
					UnsafeEnableChanged();
				}
				else
				{
					UnsafePackageSelectionEnabled = false;
				}
			}
			
			base.OnNodeEntered(direction);
			// Added on each entry and removed in OnNodeExit, so matched enter/exit pairs keep one
			// subscription.
			_authentication.ConnectionChanged += OnAuthenticationChanged;
			UpdateSdkSelection();
		}

		private void OnAuthenticationChanged(bool connected)
		{
			// Old family view models are detached before SetupEverything replaces them, so they
			// stop calling back into this instance.
			UnsubscribeFromEvents();

			if (connected || IsChangingExistingEnvironment)
			{
				// This will eliminate all prior data in InstallerState and InstallerEngine, so we have to restore them
				var environment = _InstallerState.SelectedEnvironmentInstance;

				// Re-resolved by Id from the current context before the engine is replaced, then
				// applied to the new engine, state and export configuration.
				environment = GetActiveEnvironment(environment);

				_InstallerState.InstallerEngine = _sessionManager.Current.CreateInstallerEngine();
				
				_InstallerState.InstallerEngine.SetEnvironment(environment);
				_InstallerState.SelectedEnvironmentInstance = environment;
				if (AppContext.MegazarfMode == MegazarfMode.Export &&
					_InstallerState.ExportEnvironmentConfiguration != null)
				{
					_InstallerState.ExportEnvironmentConfiguration.EnvironmentInformation = environment;
				}
			}

			// Regenerate everything
			SetupEverything();

			// An empty property name tells bindings that every property may have changed.
			OnPropertyChanged(string.Empty);
		}

		/// <summary>
		/// A plain indexer lookup by the environment's Id; what a missing Id does depends on the
		/// Environments collection.
		/// </summary>
		private IEnvironmentInfo GetActiveEnvironment(IEnvironmentInfo environment)
		{
			var guid = environment.Id;

			// Try directly in active context
			var result = ActiveContext.Environments[guid];

			return result;
		}

		/// <summary>
		/// Callers don't await it. A failure is shown through the dispatcher and the sequence is
		/// recomputed, and the finally block always refreshes command CanExecute state.
		/// </summary>
		public async Task UnsafeEnableChanged()
		{
			try
			{
				_InstallerState.InstallerEngine.SetEnvironment(_InstallerState.SelectedEnvironmentInstance);
				// OnSdkChanged rebuilds all family view models and raises change notifications for
				// the view and categories.
				OnSdkChanged();

				//When first starting, these are set - don't reapply unless there were changes.
				if (!IsChangingExistingEnvironment)
				{
					foreach (var sdk in _InstallerState.SelectedEnvironmentInstance.Sdks)
					{
						sdk.Family.ReleaseSelected = sdk;
					}
					// Add-ons are reselected by ascending DependencyDepth, so shallower ones are
					// set before those deeper in the chain; a null AddOns list counts as empty.
					foreach (var addon in (_InstallerState.NewEnvironmentDetails.AddOns ?? Enumerable.Empty<IRelease>()).OrderBy(ao => ao.DependencyDepth))
					{
						addon.Family.ReleaseSelected = addon;
					}
					DetermineFinalInstallationSequence();
				}
			}
			catch (Exception ex)
			{
				await _messageDispatcher.ShowError(ex);
				DetermineFinalInstallationSequence();
			}
			finally
			{
				RelayCommand.RefreshCanExecuteChanged();
			}
		}

		public override void OnNodeExit(WizardDirection direction)
		{
			base.OnNodeExit(direction);
			_authentication.ConnectionChanged -= OnAuthenticationChanged;
			UnsubscribeFromEvents();
		}

		/// <summary>
		/// Works on the current InstallationFamilies. It must run before that collection is
		/// replaced in SetupEverything, or the old view models keep their handlers.
		/// </summary>
		private void UnsubscribeFromEvents()
		{
			InstallationFamilies.ForEach(f =>
			{
				f.PropertyChanged -= OnFamilyViewModelPropertyChanged;
				f.InstallationFamily.SdkChanged -= OnSdkChanged;
			});
		}

		/// <summary>
		/// Only compatible families and their add-on families get view models; CreateViewModelFor
		/// skips any that already have one.
		/// </summary>
		public void UpdateViewModelsForCompatibility()
		{
			foreach (var family in ActiveContext.Families.Where(f => f.FamilyCompatible))
			{
				CreateViewModelFor(family);

				foreach (var addon in family.AllAddOnFamilies)
				{
					CreateViewModelFor(addon);
				}
			}
		}

		/// <summary>
		/// Matches families by reference. Each new view model subscribes to PropertyChanged and
		/// SdkChanged, which UnsubscribeFromEvents later removes.
		/// </summary>
		private void CreateViewModelFor(IFamily family)
		{
			if (InstallationFamilies.Any(f => f.InstallationFamily == family))
			{
				return;
			}

			var familyViewModel = new InstallationFamilyViewModel(_InstallerState, InstallationFamilies, PopupManager) { InstallationFamily = family };
			familyViewModel.PropertyChanged += OnFamilyViewModelPropertyChanged;
			familyViewModel.InstallationFamily.SdkChanged += OnSdkChanged;
			InstallationFamilies.Add(familyViewModel);
		}

		private void OnSdkChanged()
		{
			UnsubscribeFromEvents();
			// This causes us to recalculate addons or other linked dependencies
			SetupEverything();

			OnPropertyChanged("InstallationReleaseView");
			OnPropertyChanged("Categories");
		}

		private void OnSelectedAddOnPlatformsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			DetermineFinalInstallationSequence();
		}

		private void OnFamilyViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (IgnoreActionChanges)
			{
				return;
			}

			// An empty name means all properties changed, so it is treated like an Action change.
			if (e.PropertyName == "Action" || e.PropertyName == string.Empty)
			{
				DetermineFinalInstallationSequence();
			}
		}

		/// <summary>
		/// Runs synchronously. It reads the engine's sequence (the setter records telemetry and
		/// refreshes commands), formats the download size and re-checks for unsafe packages.
		/// </summary>
		public void DetermineFinalInstallationSequence()
		{
			InstallationSequence = _InstallerState.InstallerEngine.InstallationSequence;
			TotalSize = $"{Localization.Labels_DownloadSize}: {Utils.SizeConverter(GetTotalSize())}";

			IsIncludeUnsafePackage = _InstallerState.InstallerEngine.ActiveContext.HasUnsafePackage();
		}
		
		[Obsolete("DetermineFinalInstallationSequence runs synchronously, so this call doesn't do anything")]
		public Task WaitForInstallationSequence()
		{
			return Task.CompletedTask;
        }

		/// <summary>
		/// Yields a single menu item bound to UpgradeAllCommand.
		/// </summary>
		public IEnumerable<object> OtherActions
		{
			get
			{
				yield return new MenuItem { Header = Localization.InstallerAction_All_Update, Command = UpgradeAllCommand };
			}
		}

		/// <summary>
		/// BestFit, Keep and Tweak releases add nothing. For example, a 100-byte release with
		/// another action plus a 50-byte Keep release gives 100.
		/// </summary>
		private ulong GetTotalSize()
		{
			return InstallationSequence.Where(r => r.Action != InstallerAction.BestFit && r.Action != InstallerAction.Keep && r.Action != InstallerAction.Tweak).Sum(r => r.RawSize);
		}

		/// <summary>
		/// Leaves selections alone when local packages are installed. For each SDK, a missing
		/// family view model ends the whole loop, not just that SDK. A family with no versions is
		/// skipped. The SDK's own release is kept if listed, otherwise the first non-null one is
		/// used and a recorded environment is pushed to the engine.
		/// </summary>
		public void UpdateSdkSelection()
		{
			if (_InstallerState.SelectedEnvironmentInstance.AnyLocalPackagesInstalled())
			{
				return;
			}

			foreach (var sdk in _InstallerState.SelectedEnvironmentInstance.Sdks)
			{
				var familyViewModel = InstallationFamilies.FirstOrDefault(f => f.InstallationFamily.Id == sdk.Family.Id);
				if (familyViewModel == null)
				{
					return;
				}

				var releaseVersions = familyViewModel.InstallationFamily.ReleaseVersions;
				if (!releaseVersions.Any())
				{
					continue;
				}

				IRelease selectedRelease;
				if (releaseVersions.Contains(sdk))
				{
					selectedRelease = sdk;
				}
				else
				{
					selectedRelease = releaseVersions.First(x => x != null);
					var environment = _InstallerState.SelectedEnvironmentInstance;
					if (environment.IsRecorded)
					{
						_InstallerState.InstallerEngine.UpdateEnvironment(environment);
					}
				}

				// Assigned only on a real change, so an unchanged selection raises no
				// notification.
				if (selectedRelease != null && familyViewModel.VersionSelected != selectedRelease)
				{
					familyViewModel.VersionSelected = selectedRelease;
				}
			}
		}

		public NDIObservableCollection<string> Filters => _filters;

		public IEnumerable<IRelease> InstallationSequence
		{
			get => _installationSequence;

			private set
			{
				// An empty sequence leaves the previous telemetry entry in place. Two releases A
				// (Keep) and B (Tweak) would record "[A,Keep] [B,Tweak] ".
				SetProperty(ref _installationSequence, value);

				if (_installationSequence.Any())
				{
					var sb = new StringBuilder();
					_installationSequence.ForEach(r => sb.Append($"[{r.Name},{r.Action.ToString()}] "));
					_extraTelemetryData[InstallationSequenceTelemetryString] = sb.ToString();
				}

                RelayCommand.RefreshCanExecuteChanged();
			}
		}
		public string TotalSize
		{
			get => _totalSize;
			set => SetProperty(ref _totalSize, value);
		}

		/// <summary>
		/// A lazy cache, cleared in SetupEverything and OnNodeEntered. Options from all families
		/// are de-duplicated and grouped by category, leaving out SDK, Bundle and Sandbox. Each
		/// list is ordered by Order, then Name.
		/// </summary>
		public IDictionary<ICategory, List<IOption>> Categories
		{
			get
			{
				if (_categories == null)
				{
					_categories = InstallationFamilies.SelectMany(vm => vm.InstallationFamily.Options)
						.Distinct()
						.GroupBy(o => o.Category)
						.Where(g => g.Key.Id != Cyletec.NDI.Common.Constants.Categories.SDK && g.Key.Id != Cyletec.NDI.Common.Constants.Categories.Bundle && g.Key.Id != Cyletec.NDI.Common.Constants.Categories.Sandbox)
						.ToDictionary(g => g.Key, g => g.OrderBy(o => o.Order).ThenBy(o => o.Name).ToList());

					if (_InstallerState.CompatibleBundles != null &&
						_InstallerState.CompatibleBundles.Any())
					{
						//Work around a limitation of OBs not being able to mutate within a LINQ statement.
						_categories[new Category { Name = Localization.Labels_Bundle }] = _InstallerState.CompatibleBundles.ToList();
					}
				}
				return _categories;
			}
		}

		public NDIObservableCollection<IOption> SelectedTags => _selectedTags;

		/// <summary>
		/// Created on first access and reused after that; the other command properties follow the
		/// same pattern.
		/// </summary>
		public ICommand SelectTagCommand
		{
			get => _selectTagCommand ?? (_selectTagCommand = new RelayCommand<IOption>(SelectTag));
		}

		public ICommand CopyPackageInfoCommand
		{
			get => _copyPackageInfoComand ?? (_copyPackageInfoComand = new RelayCommand<IRelease>(CopyPackageInfoToClipboard));
		}

        public ICommand CopyInstallationSequenceInfoCommand
        {
			get => _copyInstallationSequenceInfoCommand ?? (_copyInstallationSequenceInfoCommand = new RelayCommand(CopyInstallationSequenceInfoToClipboard));
		}

		public bool IsInstallationViewVisible
		{
			get => AppContext.Settings.GetSettingValue<bool>("InstallationViewVisible", true);
			set
			{
				AppContext.Settings.AddOrUpdateSetting("InstallationViewVisible", value.ToString());
				OnPropertyChanged();
			}
		}

		public bool IsFilterViewVisible
		{
			// Hidden whenever Categories is empty, whatever the setting says; reading it builds
			// Categories if needed.
			get => AppContext.Settings.GetSettingValue<bool>("FilterViewVisible", true) && Categories.Any();
			set
			{
				AppContext.Settings.AddOrUpdateSetting("FilterViewVisible", value.ToString());
				OnPropertyChanged();
			}
		}

		public double InstallationViewWidth
		{
			// Falls back to 200 when no width has been stored.
			get => AppContext.Settings.GetSettingValue<int>("InstallationViewWidth", 200);
			set
			{
				AppContext.Settings.AddOrUpdateSetting("InstallationViewWidth", value.ToString());
				OnPropertyChanged();
			}
		}

		public double FilterViewWidth
		{
			get => AppContext.Settings.GetSettingValue<int>("FilterViewWidth", 200);
			set
			{
				AppContext.Settings.AddOrUpdateSetting("FilterViewWidth", value.ToString());
				OnPropertyChanged();
			}
		}
		public override String Header => Localization.Labels_ConfigureEnvironment;
		public override bool CanChangeSettings => true;

		/// <summary>
		/// True when an environment-selection node was visited or was the last active node, unless
		/// a new-environment node was visited.
		/// </summary>
		public bool IsChangingExistingEnvironment =>
			(ParentStateMachine.VisitedNodes.Any(n => n is SelectEnvironmentControlViewModel) ||
					  ParentStateMachine.LastActiveNode is SelectEnvironmentControlViewModel) && !ParentStateMachine.VisitedNodes.Any(n => n is NewEnvironmentControlViewModel);

		public bool IsExportMode => AppContext.MegazarfMode == MegazarfMode.Export;

		/// <summary>
		/// Next stays disabled until a sequence exists and contains at least one release.
		/// </summary>
		public override bool CanGoNext => InstallationSequence != null && InstallationSequence.Any();

		/// <summary>
		/// Toggles the option: selecting it a second time removes it, and each change re-filters
		/// the view.
		/// </summary>
		public void SelectTag(IOption option)
		{
			if (SelectedTags.Contains(option))
			{
				SelectedTags.Remove(option);
			}
			else
			{
				SelectedTags.Add(option);
			}
		}

		public void CopyPackageInfoToClipboard(IRelease package)
		{
			Clipboard.SetText($"{package.Family.Name}\t{package.DisplayVersion}");
		}

		/// <summary>
		/// Builds one line per release, with the family name, a tab, the display version and a
		/// newline.
		/// </summary>
		public void CopyInstallationSequenceInfoToClipboard()
        {
			StringBuilder clipboardText = new StringBuilder();

			InstallationSequence.ForEach(r => clipboardText.Append($"{r.Family.Name}\t{r.DisplayVersion}\n"));

			Clipboard.SetText($"{ clipboardText.ToString() }");
		}

		private bool _isIncludeUnsafePackage;
		/// <summary>
		/// IncludeUnsafeNotification follows only real changes. Turning the flag on shows the
		/// notification, and turning it off clears it.
		/// </summary>
		public bool IsIncludeUnsafePackage
		{
			get => _isIncludeUnsafePackage;
			set
			{
				if (value != _isIncludeUnsafePackage)
				{
					IncludeUnsafeNotification = value;
				}

				SetProperty(ref _isIncludeUnsafePackage, value);
			}
		}

		private bool _includeUnsafeNotification;
		public bool IncludeUnsafeNotification
		{
			get => _includeUnsafeNotification;
			set => SetProperty(ref _includeUnsafeNotification, value);
		}

		protected override void RefreshInterface()
		{
			base.RefreshInterface();

			DetermineFinalInstallationSequence();
			InstallationReleaseView.Refresh();
		}

		/// <summary>
		/// The popup gets a one-element array it may write into. After OK, a changed value is
		/// applied and UnsafeEnableChanged starts without awaiting; any other result leaves
		/// everything as it was.
		/// </summary>
		public async void ShowUnsafePackageWarning(IRelease release)
		{
			var oldUnsafe = UnsafePackageSelectionEnabled;
			var unsafeAry = new[]
			{
				oldUnsafe
			};
			var popup = new UnsafePackageWarningPopup(AppContext, unsafeAry);

			if (await PopupManager.Show(popup) == PopupResult.Ok)
			{
				bool updated = false;
				if (oldUnsafe != unsafeAry[0])
				{
					updated = true;
					UnsafePackageSelectionEnabled = unsafeAry[0];
				}

				if (updated)
				{
					UnsafeEnableChanged();
				}
			}
		}
		
		[TelemetryIgnore]
		public ICommand ShowUnsafePackageWarningCommand
		{
			get => _showUnsafePackageWarningCommand ?? (_showUnsafePackageWarningCommand = new RelayCommand<IRelease>(ShowUnsafePackageWarning));
		}
		private ICommand _showUnsafePackageWarningCommand;

		/// <summary>
		/// The value lives in AppContext.IsUnsafe, shared beyond this view model; assigning the
		/// current value does nothing.
		/// </summary>
		public override bool UnsafePackageSelectionEnabled
		{
			get => AppContext.IsUnsafe;
			set
			{
				var oldUnsafe = AppContext.IsUnsafe;

				if (oldUnsafe != value)
				{
					AppContext.IsUnsafe = value;
					SetProperty(ref oldUnsafe, value);
				}
			}
		}
	}
}
