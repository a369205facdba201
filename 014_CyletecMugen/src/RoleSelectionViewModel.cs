using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common;
using Cyletec.NDI.InstallerEngine;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.UI.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    /// <summary>
    /// View model for the role selection screen.
    /// </summary>
    public class RoleSelectionViewModel : InstallerWizardControlViewModelBase
    {
        #region Fields

        /// <summary>
        /// The command to move on to the advanced selection of the packages.
        /// </summary>
        private ICommand _customizeSelectionCommand = null;

        /// <summary>
        /// The command to select all items in the list.
        /// </summary>
        private ICommand _selectAllCommand = null;

        /// <summary>
        /// The command to compare the selected items.
        /// </summary>
        private ICommand _compareSelectedCommand = null;

        /// <summary>
        /// The command to show the details of an item.
        /// </summary>
        private ICommand _showDetailsCommand = null;

        /// <summary>
        /// The list of the roles to show.
        /// </summary>
        private IEnumerable<SelectableItem<IOption>> _roles = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RoleSelectionViewModel"/> class.
        /// </summary>
        /// <param name="installerState">An instance of the current state of the installer.</param>
        /// <param name="appState">An instance of the application state of the installer.</param>
        public RoleSelectionViewModel(InstallerState installerState, IUIApplicationState appState) : base(installerState, appState)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets an additional type name to help with control location lookup in MEF.
        /// </summary>
        public override string ViewTypeName
        {
            get
            {
                // This name is matched as a string during the MEF lookup, so it must be kept in
                // step if the view is renamed or moved.
                return "Cyletec.Mugen.controls.BundlesView";
            }
        }

        /// <summary>
        /// Gets the text to be displayed in the Next button.
        /// </summary>
        public string NextText
        {
            get
            {
                return Localization.InstallerViewModel_Next;
            }
        }

        /// <summary>
        /// Override this method to return the next step in the workflow.
        /// </summary>
        /// <returns>
        /// Returns the next step in the end user experience.
        /// </returns>
        public override IMugenStateMachineNode GetNextStep()
        {
            // Return the new step
            return WizardFlows.NewEnvironmentFlow.GetStep<SummaryViewModel>();
        }

        /// <summary>
        /// Method when the node is entered.
        /// </summary>
        /// <param name="direction">The direction in which the node is being travelled.</param>
        /// <returns>
        /// Returns true if the node is allowed to be entered; otherwise, false to indicate the node can't be entered.
        /// </returns>
        public async override Task<bool> OnEnteringNode(WizardDirection direction)
        {
            // If we're going forwards
            if (direction == WizardDirection.Forwards)
            {
                // Sync up the installed state of everything based on the new clean environment
                await _InstallerState.InstallerEngine.FindInstalledReleasesAsync();

                // Add the environment that the user wants to create
                EnvironmentInfo env = new EnvironmentInfo()
                {
                    Name = _InstallerState.NewEnvironmentDetails.Name,
                    Root = _InstallerState.NewEnvironmentDetails.Root,
                    UseDate = DateTime.Now
                };

                // Get the sdk of the new environment
                IRelease sdk = _InstallerState.NewEnvironmentDetails.Sdk;

                // Add the chosen sdk
                env.AddSdk(sdk.Family.Id, sdk.Id);

                // Get the tool set release for this new environment
                IRelease toolset = GetToolset();

                // If we have a toolset and it's also an SDK
                if (toolset != null && toolset.Family.IsSDK())
                {
                    // Add the toolset as an sdk
                    env.AddSdk(toolset.Family.Id, toolset.Id);

                    // Clear the toolset so we don't apply it later
                    toolset = null;
                }

                // Make this env the selected one
                _InstallerState.SelectedEnvironmentInstance = env;

                // Add this environment
                _InstallerState.InstallerEngine.ActiveContext.AddEnvironment(env);

                // If we're in export mode and we have an environment configuration
                if (_appState.MegazarfMode == MegazarfMode.Export &&
                    _InstallerState.ExportEnvironmentConfiguration != null)
                {
                    // Store the environment in the export
                    _InstallerState.ExportEnvironmentConfiguration.EnvironmentInformation = env;
                }

                // Initialize all the collections
                _InstallerState.InitializeAllCollections();

                // Set the active environment
                _InstallerState.InstallerEngine.SetEnvironment(_InstallerState.SelectedEnvironmentInstance).ThrowIfFailure();

                // Sync up the installed state of everything based on the new clean environment
                await _InstallerState.InstallerEngine.FindInstalledReleasesAsync();

                // Get all of the bundles that we support
                var roles = _InstallerState.InstallerEngine.ActiveContext.Releases
                    // Make sure the release doesn't support the recorder AND
                    // Should only show releases that are valid for this current environment
                    .Where(r => !r.RecorderOnly && r.CurrentEnvironmentCompatible)
                    // Get its family
                    .Select(r => r.Family)
                    // Get all of the options
                    .SelectMany(f => f.Options)
                    // Get distinct items since many will have the same options
                    .Distinct()
                    // Only get bundles
                    .Where(o => o.Category.Id == Constants.Categories.Bundle);

                // If we are recording
                if (_appState.MegazarfMode == MegazarfMode.Export &&
                    _InstallerState.ExportEnvironmentConfiguration != null)
                {
                    // Make sure that no global families are expected to be installed
                    _InstallerState.InstallerEngine.ActiveContext.Families.ForEach(f =>
                    {
                        // Because the roles query above is deferred, it only runs at roles.Any()
                        // below, after this loop. Only families that are global and report an
                        // installed release are reset. SetVersionInstalled with an empty list
                        // makes them read as not installed, so the recording expects them to be
                        // installed instead of taking them as already present.
                        if (f != null && f.IsGlobal && f.ReleaseInstalled != null)
                        {
                            // We're going to pretend that no globals are installed so that
                            // we can properly record what we are expecting in the recording
                            f.SetVersionInstalled(new List<Guid>());
                        }
                    });
                }

                // If we found any bundles
                if (roles.Any())
                {
                    // Compare the names
                    IComparer<IOption> compareOptions = new OptionNameComparer(this.AppState.ManifestLocale);

                    // Make a temp list
                    List<IOption> options = roles.ToList();

                    // Sort in place so that we don't use more memory
                    options.Sort(compareOptions);

                    // Convert them to our UI type
                    this.Roles = options
                        .Select(o => new SelectableItem<IOption>(o))
                        .OrderBy(s => s.Item.Order)
                        .ToList();
                }
                else
                {
                    // Return an empty list
                    this.Roles = Enumerable.Empty<SelectableItem<IOption>>();
                }
            }

            // Call the base class
            return await base.OnEnteringNode(direction);
        }

        /// <summary>
        /// Gets the toolset release that matches the chosen toolset option and sdk of the new environment.
        /// </summary>
        /// <returns>
        /// The toolset release to use, or null if no toolset option was chosen or no release matches.
        /// </returns>
        private IRelease GetToolset()
        {
            // If no toolset option was chosen
            if (_InstallerState.NewEnvironmentDetails.ToolsetOption == null)
            {
                // There is no toolset
                return null;
            }

            // The toolset to return
            IRelease toolset = null;

            // Whether or not to use the stable releases
            bool useStable = _InstallerState.NewEnvironmentDetails.UseStable;

            // Get the releases of the toolset that are compatible with the chosen sdk
            List<IRelease> releases = _InstallerState.NewEnvironmentDetails.ToolsetOption.GetReleases()
                // Only keep the stable or the preview releases
                .Where(r => (useStable && !r.Attributes.HasFlag(ReleaseAttributes.Preview)) ||
                    (!useStable && r.Attributes.HasFlag(ReleaseAttributes.Preview)))
                // Only keep the releases compatible with the sdk
                .Where(r => r.GetCompatibleReleases().Select(c => c.Guid).Contains(_InstallerState.NewEnvironmentDetails.Sdk.Id))
                // Sort them by their order
                .OrderBy(r => r.Order)
                .ToList();

            // If we found any releases
            if (releases.Any())
            {
                // Take the first one
                toolset = releases.First();

                // Get its family
                IFamily family = toolset.Family;

                // If the family is global and already installed
                if (family.IsGlobal && family.ReleaseInstalled != null)
                {
                    // If the installed release is compatible
                    if (releases.Contains(family.ReleaseInstalled))
                    {
                        // Use the installed release
                        toolset = family.ReleaseInstalled;
                    }
                    else
                    {
                        // The installed release can't be used with this sdk
                        throw new MugenException(string.Format(Localization.Errors_IncompatibleToolset,
                            _InstallerState.NewEnvironmentDetails.ToolsetOption.Name,
                            family.ReleaseInstalled.Version,
                            _InstallerState.NewEnvironmentDetails.Sdk.Family.Name,
                            _InstallerState.NewEnvironmentDetails.Sdk.Version));
                    }
                }
            }

            // Return the toolset
            return toolset;
        }

        /// <summary>
        /// Method when the node is being travelled away from.
        /// </summary>
        /// <param name="direction">The direction in which the node is being travelled.</param>
        /// <returns>
        /// Returns true if the currently selected node can move away; otherwise, false to stay at this node.
        /// </returns>
        public async override Task<bool> OnExitingNode(WizardDirection direction)
        {
            // If we're going forwards
            if (direction == WizardDirection.Forwards)
            {
                // Only CompatibilityException is handled here; any other exception from
                // SelectPackagesAsync leaves this method. When the exception names no families
                // there is nothing specific to show, so the recorder data and manifest are saved
                // to the log under a fresh Guid and a generic error is shown. On any clash, every
                // action set on a non-recorder family is put back to None, and false keeps the
                // wizard on this step so the selection can be changed.
                try
                {
                    // Attempt to select these packages
                    await SelectPackagesAsync();
                }
                catch (CompatibilityException ex)
                {
                    // Get the families that are incompatible
                    IEnumerable<IFamily> expectedIncompatibleFamilies = ex.IncompatibleFamilies;

                    // If there are none
                    if (!expectedIncompatibleFamilies.Any())
                    {
                        // Save off the files for this case
                        Utils.SaveRecorderDataAndManifestInLog(Guid.NewGuid());

                        // Show the dialog
                        await MessagePopup.ShowError(Localization.InstallerViewModel_GenericFailureDueToIncompatibleFamilies);
                    }
                    else
                    {
                        // Show the message
                        await MessagePopup.ShowError(string.Format(Localization.InstallerViewModel_GlobalsThatCannotBeUpgradedWithoutBreakingEnvs,
                            string.Join("\r\n", expectedIncompatibleFamilies.Select(f => f.Name + " " + f.VersionInstalled + " - " + string.Join(",", f.GetEnvironmentsWhereInstalled())))));
                    }

                    // Now clear the action
                    foreach (var family in this._InstallerState.InstallerEngine.ActiveContext.Families.Where(f => !f.RecorderOnly && f.Action != InstallerAction.None).OrderBy(f => f.DependencyDepth))
                    {
                        // A failed reset is swallowed so the remaining families are still reset.
                        // Families are walked by rising DependencyDepth.
                        try
                        {
                            // Reset the action
                            family.Action = InstallerAction.None;
                        }
                        catch { }
                    }

                    // Do not go forwards
                    return false;
                }
            }
            else
            {
                // If we have a newly created environment
                if (_InstallerState.SelectedEnvironmentInstance != null)
                {
                    // Remove this environment since we're not going to do anything with it
                    _InstallerState.InstallerEngine.ActiveContext.RemoveEnvironment(_InstallerState.SelectedEnvironmentInstance);
                }
            }

            // Call the base class
            return await base.OnExitingNode(direction);
        }

        /// <summary>
        /// Handles selecting all of the packages for installation for rapid and advanced modes.
        /// </summary>
        /// <param name="roles">
        /// An optional list of roles that should be selected. If not provided, the roles that the user selected on this page will be used.
        /// </param>
        /// <returns>
        /// An asynchronous task that is running.
        /// </returns>
        private async Task SelectPackagesAsync(IEnumerable<IOption> roles = null)
        {
            // Set the active environment
            _InstallerState.InstallerEngine.SetEnvironment(_InstallerState.SelectedEnvironmentInstance).ThrowIfFailure();

            // Sync up the installed state of everything based on the new clean environment
            await _InstallerState.InstallerEngine.FindInstalledReleasesAsync();

            // Mark the middleware for installation
            foreach (var middleware in _InstallerState.SelectedEnvironmentInstance.Sdks)
            {
                // Ensure all of the SDKs are set at the global level for this context
                middleware.Family.ReleaseSelected = middleware;
            }

            // Get the installed release toolset
            IRelease toolset = GetToolset();

            // If we have a toolset and it's not also an SDK
            if (toolset != null && _InstallerState.SelectedEnvironmentInstance.Sdks.All(sdk => sdk != toolset))
            {
                // Ensure the toolset is set for the automatic installation
                toolset.Family.ReleaseSelected = toolset;
            }

            // Store the roles, use the selected roles by default
            IEnumerable<IOption> selectedRoles = null;

            // If roles are not provided
            if (roles == null)
            {
                // Store the selected roles here
                selectedRoles = this.SelectedRoles;
            }
            else
            {
                // Use the provided roles
                selectedRoles = roles;
            }

            // Select the release
            foreach (IFamily family in _InstallerState.InstallerEngine.ActiveContext.Families
                .Where(f => !f.RecorderOnly)
                .OrderBy(f => f.DependencyDepth))
            {
                // Make sure the family is compatible and not currently flagged for install
                if (family.FamilyCompatible && family.Action == InstallerAction.None)
                {
                    // If the options are found in the role
                    if (family.Options.Intersect(selectedRoles).Any())
                    {
                        // Flag the family to be installed
                        family.Action = InstallerAction.Install;
                    }
                }
                // If the family belongs only to roles that are no longer selected
                else if (family.Action == InstallerAction.Install &&
                    family.Options.Intersect(this.Roles.Select(r => r.Item)).Any() &&
                    !family.Options.Intersect(selectedRoles).Any() &&
                    _InstallerState.SelectedEnvironmentInstance.Sdks.All(sdk => sdk.Family != family) &&
                    (toolset == null || toolset.Family != family))
                {
                    // Clear the install flag
                    family.Action = InstallerAction.None;
                }
            }

            // If we're using add-ons
            if (_InstallerState.NewEnvironmentDetails.AddOns != null)
            {
                // Install any family that has an updated add-on and is required per dependency depth
                foreach (var addon in _InstallerState.NewEnvironmentDetails.AddOns.OrderBy(ao => ao.DependencyDepth))
                {
                    // Ensure the release is selected
                    addon.Family.ReleaseSelected = addon;
                }
            }
        }

        /// <summary>
        /// Selects all the items in the list.
        /// </summary>
        public void SelectAll(bool state = true)
        {
            // Select all the items
            this.Roles.ForEach(r => r.IsSelected = state);
        }

        /// <summary>
        /// Compares the selected roles.
        /// </summary>
        public void CompareSelected()
        {
            // If we can
            if (this.CanCompareSelected())
            {
                // Show the compare dialog
                new CompareRolesPopup(this.SelectedRoles, this.SelectPackagesAsync).Show();
            }
        }

        /// <summary>
        /// Shows the details of the item selected.
        /// </summary>
        /// <param name="item">The item to show the details of.</param>
        public void ShowDetails(SelectableItem<IOption> item)
        {
            // Details reuse the compare popup with only this item's option. The popup also gets
            // SelectPackagesAsync, whose roles parameter lets it apply a set of roles other than
            // the ones ticked on this page.
            new CompareRolesPopup(item.Item.AsEnumerable(), this.SelectPackagesAsync).Show();
        }

        /// <summary>
        /// Checks if we can compare the selected roles.
        /// </summary>
        /// <returns>True if so, false if not.</returns>
        public bool CanCompareSelected()
        {
            // Roles is null until the node has been entered going forwards, so this and the other
            // readers of Roles rely on that having happened first. This is also the can-execute
            // check of CompareSelectedCommand.
            return this.SelectedRoles.Any();
        }

        /// <summary>
        /// Called when the roles changed.
        /// </summary>
        /// <param name="sender">The object in which the message originated.</param>
        /// <param name="e">The event information.</param>
        public void OnRoleChanged(object sender, PropertyChangedEventArgs e)
        {
            // Calculate the install size
            this.CalculateInstallSize();

            // Raise the check all changed event
            this.OnPropertyChanged(nameof(this.CheckAll));
        }

        /// <summary>
        /// Calculates the install size.
        /// </summary>
        public async void CalculateInstallSize()
        {
            // Generate the list of releases that we will need
            try
            {
                // Get the list of releases that are selected
                await SelectPackagesAsync();

                // Fetch the raw size of the operations
                ulong size = _InstallerState.InstallerEngine.ActiveContext.Families
                    // Get the releases that we will be acting upon
                    .Where(f => f.Action != InstallerAction.None)
                    // Get the selected release that we will be replacing
                    .Select(f => f.ReleaseSelected)
                    // Filter by the actions
                    .Where(r => r.Action != InstallerAction.Unregister &&
                        r.Action != InstallerAction.UpdatePartial &&
                        r.Action != InstallerAction.Uninstall)
                    // Get the sum of its size
                    .Sum(r => r.RawSize);

                // Store the size of the operation
                InstallSize = Manifest.sizeConverter(size);
            }
            catch (Exception)
            {
                // It's unknown because something is unoperational
                InstallSize = Localization.Errors_na;
            }

            // Raise that the property has changed
            this.OnPropertyChanged(nameof(this.InstallSize));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the selected roles.
        /// </summary>
        public IEnumerable<IOption> SelectedRoles
        {
            // This is a deferred query, so each enumeration reads IsSelected afresh.
            // SelectPackagesAsync intersects family options with it at the moment it runs.
            get
            {
                // Return the selected items
                return this.Roles.Where(r => r.IsSelected).Select(r => r.Item);
            }
        }

        /// <summary>
        /// The list of the roles.
        /// </summary>
        public IEnumerable<SelectableItem<IOption>> Roles
        {
            get
            {
                // Return the roles
                return _roles;
            }

            // Handlers are removed from the old items before the new ones are hooked. A replaced
            // list then no longer triggers OnRoleChanged, and an item present in both lists is not
            // subscribed twice. Each assignment also recalculates the install size, which runs
            // SelectPackagesAsync against the current ticks.
            private set
            {
                // Reset state on each role
                _roles?.ForEach(role => role.PropertyChanged -= OnRoleChanged);

                // Hook up state changes
                value?.ForEach(role => role.PropertyChanged += OnRoleChanged);

                // Set the property
                this.SetProperty(ref _roles, value);

                // Calculate the install size
                this.CalculateInstallSize();
            }
        }

        /// <summary>
        /// Gets whether or not there are any roles found.
        /// </summary>
        public bool AnyRoles
        {
            get
            {
                // An empty list gives false.
                return this.Roles.Any();
            }
        }

        /// <summary>
        /// Gets the install size.
        /// </summary>
        public string InstallSize
        {
            // Holds the text from Manifest.sizeConverter, or Errors_na when the calculation
            // throws. The auto-property raises no change event itself, so CalculateInstallSize
            // raises it after each update.
            get;
            private set;
        }

        /// <summary>
        /// Gets whether or not to enable the select all checkbox.
        /// </summary>
        public bool? CheckAll
        {
            // The select-all checkbox has three states: true when every role is selected, false
            // when none is, and null when the selection is mixed. An empty list gives true, since
            // All is true for an empty sequence and that check comes first.
            get
            {
                // If all of the roles are selected
                if (this.Roles.All(r => r.IsSelected))
                {
                    // Return true, we're done
                    return true;
                }

                // If none of the roles are selected
                if (this.Roles.All(r => !r.IsSelected))
                {
                    // Return false, we're done
                    return false;
                }

                // Return unknown we have some roles but not all of them
                return null; 
            }

            // A null value, as a three-state checkbox can send, changes no role. The change event
            // is still raised so the box re-reads the getter and shows the real state. Each role
            // whose IsSelected change raises PropertyChanged runs OnRoleChanged, so the install
            // size is recalculated once per such role.
            set
            {
                // If it's true
                if (value == true)
                {
                    // Select all of the roles
                    SelectAll(true);
                }
                // If it's false
                else if (value == false)
                {
                    // Deselect all of the roles
                    SelectAll(false);
                }

                // Raise that the property has changed
                this.OnPropertyChanged(nameof(CheckAll));
            }
        }

        /// <summary>
        /// Gets the command to move on to the advanced selection of the packages.
        /// </summary>
        public ICommand CustomizeSelectionCommand
        {
            get
            {
                // Created once and cached so every binding gets the same command. It jumps to
                // AdvancedSelectionViewModel, not to the summary step that GetNextStep returns.
                return _customizeSelectionCommand
                    ?? (_customizeSelectionCommand = new RelayCommand(() => this.ParentStateMachine.TryGoNextAsync(
                        WizardFlows.NewEnvironmentFlow.GetStep<AdvancedSelectionViewModel>()))
                        { MetricName = "CustomizeSelection" });
            }
        }

        /// <summary>
        /// Gets the command to show the details of an item.
        /// </summary>
        public ICommand ShowDetailsCommand
        {
            get
            {
                return _showDetailsCommand
                    ?? (_showDetailsCommand = new RelayCommand<SelectableItem<IOption>>(ShowDetails)
                    { MetricName = "ShowBundle" });
            }
        }


        /// <summary>
        /// Gets the command to select all items in the list.
        /// </summary>
        public ICommand SelectAllCommand
        {
            get
            {
                // This command always selects; clearing every role goes through CheckAll set to
                // false.
                return _selectAllCommand
                    ?? (_selectAllCommand = new RelayCommand(() => SelectAll())
                    { MetricName = "SelectAllRoles" });
            }
        }

        /// <summary>
        /// Gets the command to compare the selected items.
        /// </summary>
        public ICommand CompareSelectedCommand
        {
            get
            {
                // Compare is enabled only while at least one role is selected.
                return _compareSelectedCommand
                    ?? (_compareSelectedCommand = new RelayCommand(CompareSelected, CanCompareSelected)
                    { MetricName = "CompareSelectedRoles" });
            }
        }

        /// <summary>
        /// Gets the header to be shown on the view.
        /// </summary>
        public override string Header
        {
            get
            {
                return Localization.Labels_ConfigureEnvironment;
            }
        }

        /// <summary>
        /// Gets the instruction to be displayed on the view.
        /// </summary>
        public override string Instruction
        {
            get
            {
                return Localization.Instructions_BundlesView;
            }
        }

        /// <summary>
        /// Gets whether or not to display the settings button.
        /// </summary>
        public override bool CanChangeSettings
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
