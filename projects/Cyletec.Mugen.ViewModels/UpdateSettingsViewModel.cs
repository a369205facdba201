using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Cyletec.Mugen.Collections;
using System.Windows.Input;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a view model that can be displayed by the <see cref="InstallerTabModule{T}"/> control.
    /// This VM is meant to not actually *do* the updates itself and simply
    /// act as the hookup, mostly between some old implementations (where the UI was wrapped in a TabItem) and the
    /// the InstallerTabModule.
    /// </summary>
    public class UpdateSettingsViewModel :
        ViewModelBase,
        IMugenTabModuleSettings
    {
        #region Fields

        /// <summary>
        /// The tab is enabled only when the current node's exact type is listed. Derived types do
        /// not match.
        /// </summary>
        private static readonly List<Type> EnabledScreens = new List<Type>()
        {
            typeof(MainWindowViewModel)     // enabled by default
        };

        private ICommand _installUpdatesCommand;
        private bool _installing;
        private BusyPopup _busyPopup;

        private readonly IMugenStateMachine _stateMachine;
        private readonly IAuthenticationService _authentication;

        private readonly NDIObservableCollection<string> _filters;

        private ICollectionView _installationReleaseView;

        private IInstallerEngine _installerEngine;
        private readonly IApplicationContext _applicationState;
        private readonly ISessionManager _sessionManager;

        #endregion

        #region Properties and Constructors
        public UpdateSettingsViewModel(IMugenStateMachine stateMachine,
                                       IAuthenticationService authentication,
                                       IApplicationContext applicationState, ISessionManager sessionManager)
        {
            _stateMachine = stateMachine;
            _authentication = authentication;
            _applicationState = applicationState;
            _sessionManager = sessionManager;
        }

        /// <summary>
        /// Represents the command to install selected updates.
        /// </summary>
        public ICommand InstallUpdatesCommand
        {
            // The command runs the async install through an async lambda.
            get { return _installUpdatesCommand ?? (_installUpdatesCommand = new RelayCommand(async () => await InstallUpdates())); }
        }

        /// <summary>
        /// Determines if the release list has anything in it
        /// </summary>
        public bool ShowReleaseGrid
        {
            get
            {
                return InstallationReleaseView != null && !InstallationReleaseView.IsEmpty;
            }
        }

        /// <summary>
        /// Installs any packages that are currently staged to be downloaded.
        /// </summary>
        public async Task InstallUpdates()
        {
            // The user is asked only when at least one family has an action other than Ignore.
            if (InstallationFamilies.Any(f => f.InstallationFamily.Action != InstallerAction.Ignore))
            {
                var question = await PopupManager.ShowQuestion(Localization.InstallerViewModel_MugenQuestion, Localization.InstallerViewModel_ExecuteUpdatesQuestion);
                if (question == PopupResult.Cancel || question == PopupResult.No)
                {
                    return;
                }

                await ExecuteInstallationProcedure();
            }
            else
            {
                await PopupManager.ShowMessage(Localization.InstallerViewModel_MugenAttention, Localization.InstallerViewModel_NoUpdatesSelected);
            }
        }

        private async Task ExecuteInstallationProcedure()
        {
            //Already have a window up to show status on? Go back!
            if (_installing)
                return;

            // A popup left from an earlier run is closed before a new one is shown.
            if (_busyPopup != null)
            {
                _busyPopup.Close();
            }
            _busyPopup = new BusyPopup() { Title = Localization.InstallerViewModel_UpdatingNDIComponents };
            PopupManager.Show(_busyPopup);

            _installing = true;

            // ToList takes a snapshot, so removing from the live collection does not disturb
            // enumeration. All is used only to drive Remove, and it stops at the first Remove that
            // returns false.
            InstallationFamilies.ToList().Where(fr => fr.Action == InstallerAction.Ignore).All(f => InstallationFamilies.Remove(f));

            _installerEngine.RequireDependencyValidation = false;

            try
            {
                // No cancellation token is supplied, so the run cannot be cancelled from here.
                await _installerEngine.RunAsync(false, CancellationToken.None);
            }
            catch (Exception e)
            {
                // The popup is closed before the error is shown. The finally block closes it
                // again.
                _busyPopup.Close();
                Logger.Instance.Log(e, true);
                await PopupManager.ShowError(e);
            }
            finally
            {
                //reload the installer engine to clear out the previosuly selected items
                _installerEngine = _sessionManager.Current.CreateInstallerEngine();

                // Replaces the families collection, so the grid view must be rebuilt below.
                ClearState(true);
                FindInstalledReleaseVM();
                UpdateViewModelsForUpdateReleases();
                // Nulling the view makes the next read build it over the new collection.
                _installationReleaseView = null;
                this.OnPropertyChanged(nameof(InstallationReleaseView));

                //we're done with installation, close the busy popup
                if (_busyPopup != null)
                {
                    _busyPopup.Close();
                }
            }
        }

        /// <summary>
        /// Gets the collection view associated with the release grid view.  Used when multiple installation packages are updated.
        /// </summary>
        public ICollectionView InstallationReleaseView
        {
            get
            {
                //we declared custom sorting so that it is always the same even after the data changes.
                //Which it does a few times in this view model when installing a package
                if (_installationReleaseView == null && InstallationFamilies != null)
                {
                    // Built lazily over the current collection. It must be reset whenever
                    // InstallationFamilies is replaced, or it keeps showing the old collection.
                    _installationReleaseView = new ListCollectionView(InstallationFamilies) { CustomSort = new ReleaseSelectionViewModel.FamilyInstallationViewModelComparer() };
                    _installationReleaseView.Filter = FilterInstallationReleasesByUpdateAttribute;
                }
                return _installationReleaseView;
            }
        }

        private void UpdateViewModelsForUpdateReleases()
        {
            // Includes families with either update attribute, together with all of their add-ons.
            foreach (var family in ActiveContext.Families.Where(f => f.HasAttribute(FamilyAttributes.NDIUpdate) || f.HasAttribute(FamilyAttributes.FirmwareUpdate)))
            {
                CreateViewModelFor(family);

                foreach (var addon in family.AllAddOnFamilies)
                {
                    CreateViewModelFor(addon);
                }
            }

            // An empty name signals that every property has changed.
            OnPropertyChanged(string.Empty);
        }

        private void CreateViewModelFor(IFamily family)
        {
            // Skips families that already have a view model, so repeated rebuilds add no
            // duplicates.
            if (InstallationFamilies.Any(f => f.InstallationFamily == family))
                return;

            var familyVM = new InstallationFamilyViewModel(null, InstallationFamilies, PopupManager) { InstallationFamily = family };
            InstallationFamilies.Add(familyVM);
            familyVM.RefreshVM();
        }

        private void OnAuthenticationChanged(bool connected)
        {
            // The collection is renewed before rebuilding, so entries from the earlier connection
            // state are discarded.
            ClearState(renewInstallationFamilies: true);
            if (_installerEngine == null)
            {
                _installerEngine = _sessionManager.Current.CreateInstallerEngine();
            }
            UpdateViewModelsForUpdateReleases();
            FindInstalledReleaseVM();
            _installationReleaseView = null;
            this.OnPropertyChanged(nameof(InstallationReleaseView));
        }

        /// <summary>
        /// Collection filter to remove releases, which are not TORRALIX components
        /// </summary>
        private bool FilterInstallationReleasesByUpdateAttribute(object item)
        {
            var family = item as InstallationFamilyViewModel;
            // Only installation family view models with a family pass.
            if (family == null || family.InstallationFamily == null)
                return false;

            if (!family.InstallationFamily.IsNDIComponent())
                return false;

            // remove addons from this tab
            if (family.InstallationFamily.IsAddOn() && family.InstallationFamily.AddOnParent != null)
                return false;

            if (_filters == null)
                return true;

            foreach (string filter in _filters)
            {
                // Name and more-info text are matched by case-insensitive substring. Option names
                // must match the filter exactly, ignoring case.
                string searchFilter = filter.ToLowerInvariant();

                if (!family.Name.ToLowerInvariant().Contains(searchFilter) && !family.MoreInfoText.ToLowerInvariant().Contains(searchFilter) &&
                    !family.InstallationFamily.Options.Any(o => o.Name.Equals(searchFilter, StringComparison.InvariantCultureIgnoreCase)))
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Display the TORRALIX Family Installation Interface
        /// </summary>
        public NDIObservableCollection<InstallationFamilyViewModel> InstallationFamilies { get; set; }

        /// <summary>
        /// The active installer engine
        /// </summary>
        private IMugenContext ActiveContext
        {
            get
            {
                return _installerEngine.ActiveContext;
            }
        }


        #endregion


        #region IMugenTabModuleSettings Implementation

        /// <summary>
        /// Used to call by the hosted installer tab module to understand if the settings are ready to be recorded.
        /// </summary>
        public async Task<bool> ValidateModuleSettings()
        {
            //still doing busy work.
            if (_installing)
                return false;

            if (InstallationFamilies != null)
            {

                // Pending non-Ignore selections require the user to confirm closing without
                // installing.
                if (InstallationFamilies.Any(f => f.InstallationFamily.Action != InstallerAction.Ignore))
                {
                    var question = await PopupManager.ShowQuestion(Localization.InstallerViewModel_MugenQuestion, Localization.InstallerViewModel_CloseWithoutUpdatesQuestion);
                    if (question == PopupResult.Cancel || question == PopupResult.No)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Used by the hosting installer tab module to save any changed settings when closing.
        /// </summary>
        public void SaveModuleSettings()
        {
            //No settings for us to save here, folks.
        }

        /// <summary>
        /// Clean up any internal state and allow for UI updates to be made again.
        /// </summary>
        private void ClearState(bool renewInstallationFamilies = false)
        {
            //Allow for updates once again.
            _installing = false;

            //re-create families, this should force a rebind hopefully!
            if (renewInstallationFamilies)
            {
                // A new collection instance makes bindings reattach to it.
                this.InstallationFamilies = new NDIObservableCollection<InstallationFamilyViewModel>();
            }
        }

        /// <summary>
        /// Applies effects when the module is loaded.
        /// </summary>
        public void Load()
        {
            ClearState(renewInstallationFamilies: true);

            // Subscribed before the early return, so a connection finishing later still triggers a
            // rebuild.
            _authentication.ConnectionChanged += OnAuthenticationChanged;
            // While connecting, the engine is not created here. The ConnectionChanged handler
            // rebuilds the state instead.
            if (_authentication.IsConnecting)
            {
                return;
            }

            //We might come back here later on and not resume the same engine here. Recreating just to be safe that we start off fresh
            _installerEngine = _sessionManager.Current.CreateInstallerEngine();
            FindInstalledReleaseVM();

            UpdateViewModelsForUpdateReleases();
        }

        /// <summary>
        /// Opposite of Load.
        /// </summary>
        public void Unload()
        {
            // Must pair with Load, or the handler stays subscribed after unloading.
            _authentication.ConnectionChanged -= OnAuthenticationChanged;
        }

        private void FindInstalledReleaseVM()
        {
            this.OnPropertyChanged(nameof(ShowReleaseGrid));
        }

        #endregion

        #region IMugenTabModule<WizardTabConfiguration> interface implementation

        /// <summary>
        /// Determines whether specified module should be accessible at specified time.
        /// </summary>
        public bool IsEnabled
        {
            // Returns false when there is no current node.
            get { return EnabledScreens.Any(t => _stateMachine.CurrentNode != null && t == _stateMachine.CurrentNode.GetType()); }
        }

        /// <summary>
        /// Indicates reason, why is this module not accessible (non-<c>null</c> when <see cref="IsEnabled"/> is false).
        /// </summary>
        public string ToolTip
        {
            get { return IsEnabled ? string.Empty : Localization.ToolTips_ComponentsModuleDisabled; }
        }

        /// <summary>
        /// Header of this module (tab name/page title).
        /// </summary>
        public string Header
        {
            get { return Localization.InstallerDesktopView_UpdateTabHeader; }
        }

        /// <summary>
        /// Denotes, whether this hosted module should receive focus upon creation/import.
        /// </summary>
        public bool FocusRequested { get; private set; }

        /// <summary>
        /// Called by the hosting installer tab module to set up the focus request mechanism.
        /// </summary>
        public void SetFocusRequestSuccessful() { }

        #endregion

    }
}
