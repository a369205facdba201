namespace Cyletec.Mugen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Cyletec.NDI.UI.Dialogs;
    using Mugen.Extensions;
    using Cyletec.NDI.Common;
    using Cyletec.NDI.Common.Models;
    using Cyletec.NDI.Utilities;
    using Cyletec.NDI.UI;
    using Cyletec.NDI.Utilities.Extensions;

    /// <summary>
    /// Defines the view model used to display a package, its status, and handle requested actions.
    /// </summary>
    public class InstallationFamilyViewModel : ViewModelBase
    {
        private InstallerState _installerState;
        private IFamily _originalFamily;
        private ICommand _releaseVersionChangedCommand;
        private ICommand _toggleVersionCommand;
        private ICommand _showMoreInfoCommand;
        private IList<IOption> _options;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationFamilyViewModel"/> class.
        /// </summary>
        /// <param name="model">The installer state.</param>
        public InstallationFamilyViewModel(InstallerState model)
        {
            _installerState = model;
        }

        /// <summary>
        /// Notifies the view that all properties have changed.
        /// </summary>
        public void RefreshVM()
        {
            // An empty property name tells WPF that every binding on this object must re-read its
            // value.
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Gets a value indicating whether [show more information by default].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show more information by default]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowMoreInfoByDefault
        {
            get { return _originalFamily.IsSDK; }
        }

        /// <summary>
        /// Gets or sets the original family used by the view.
        /// </summary>
        /// <value>
        /// The original family.
        /// </value>
        public IFamily InstallationFamily 
        {
            get { return _originalFamily; } 
            set { _originalFamily = value; }
        }

        /// <summary>
        /// Gets the number of parent families this family has.
        /// </summary>
        /// <value>
        /// The parent count.
        /// </value>
        public int ParentCount 
        {
            get { return _originalFamily.ParentCount; }
        }

        /// <summary>
        /// Gets the order this family appears in the UI.
        /// </summary>
        /// <value>
        /// The order.
        /// </value>
        public int Order
        {
            get { return _originalFamily.Order;  }
        }

        /// <summary>
        /// Gets the release selected that the family installation action is performed on.
        /// </summary>
        /// <value>
        /// The installation release selected.
        /// </value>
        public IRelease InstallationReleaseSelected
        {
            get { return _originalFamily.ReleaseSelected; }
        }

        /// <summary>
        /// Gets the list of options available for the family.
        /// </summary>
        /// <value>
        /// The options.
        /// </value>
        public IList<IOption> Options
        {
            get 
            {
                // The list is built once on first access and cached. Later changes to the family
                // options or to CompatibleBundles are not picked up.
                if (_options == null)
                {
                    // SDK and bundle options are left out here. Bundles come back below only if
                    // they appear in CompatibleBundles.
                    _options =
                        _originalFamily.Options.Where(o => o.Category.Id != Constants.Categories.SDK && o.Category.Id != Constants.Categories.Bundle)
                            .ToList();

                    if (_installerState.CompatibleBundles != null)
                    {
                        // Picks compatible bundles that exist in the active context and contain
                        // this family, either directly or through one of their releases. The
                        // result is mapped back to the option object from CompatibleBundles.
                        IEnumerable<IOption> compatibleBundleOptionsContainingFamily =
                            _installerState.CompatibleBundles
                                .Where(o => _installerState.InstallerEngine.ActiveContext.Bundles.ContainsKey(o.Id))
                                .Select(o => _installerState.InstallerEngine.ActiveContext.Bundles[o.Id])
                                .ToList()
                                .Where(b => b.Families.Contains(_originalFamily) ||
                                            b.Releases.Select(r => r.Family).Contains(_originalFamily))
                                .ToList()
                                .Select(b => _installerState.CompatibleBundles.First(o => o.Id == b.Id));
                        _options.AddRange(compatibleBundleOptionsContainingFamily);

                        // Also adds compatible bundles whose id matches one of this family's own
                        // options, unless added above.
                        IEnumerable<IOption> optionsContainingCompatibleBundle =
                                                _installerState.CompatibleBundles.Where(
                                                        o =>
                                                        _originalFamily.Options.Any(o2 =>
                                                                                    o2.Id ==
                                                                                    o.Id) &&
                                                        !_options.Contains(o));
                        _options.AddRange(optionsContainingCompatibleBundle);
                    }
                }

                return _options;
            }
        }

        /// <summary>
        /// Gets a value indicating whether version selection is enabled for the family.
        /// </summary>
        /// <value>
        ///   <c>true</c> if version selection is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool VersionSelectionEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether release is global.
        /// </summary>
        /// <value>
        ///   <c>true</c> if release is global; otherwise, <c>false</c>.
        /// </value>
        public bool Global
        {
            get { return _originalFamily.IsGlobal; }
        }


        /// <summary>
        /// Gets a value indicating whether release designated as experience release.
        /// </summary>
        /// <value>
        ///   <c>true</c> if release is designated as experience release; otherwise, <c>false</c>.
        /// </value>
        public bool ExperienceRelease
        {
            get { return _originalFamily.IsSDK; }
        }

        /// <summary>
        /// Gets the latest version of a family's release.
        /// </summary>
        /// <value>
        /// The latest version.
        /// </value>
        public IRelease LatestVersion
        {
            get { return _originalFamily.LatestRelease; }
        }

        /// <summary>
        /// Gets the name of the family.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return _originalFamily.Name; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is an add-on.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is an add-on; otherwise, <c>false</c>.
        /// </value>
        public bool IsAddOn
        {
            get { return _originalFamily.IsAddOn(); }
        }

        /// <summary>
        /// Gets the versions available for this family.
        /// </summary>
        /// <value>
        /// The versions.
        /// </value>
        public IList<IRelease> Versions
        {
            get { return _originalFamily.ReleaseVersions; }
        }

        /// <summary>
        /// Gets the version installed.
        /// </summary>
        /// <value>
        /// The version installed.
        /// </value>
        public string VersionInstalled
        {
            get { return _originalFamily.VersionInstalled; }
        }

        /// <summary>
        /// Gets the display text used by popup control.
        /// </summary>
        /// <value>
        /// The display text.
        /// </value>
        public string PopupDisplayText
        {
            get
            {
                // Unavailable is checked before incompatible, so an installed release that is both
                // shows the unavailable text.
                if (IsUnavailable)
                    return string.Format(Cyletec.Mugen.Localization.InstallerDesktopView_UnavailablePackage);
                if (IsIncompatible)
                    return string.Format(Cyletec.Mugen.Localization.InstallerDesktopView_IncompatibleVersion, VersionInstalled);

                return InstalledPath;
            }
        }

        /// <summary>
        /// Gets the version installed text.
        /// </summary>
        /// <value>
        /// The version installed text.
        /// </value>
        public string VersionInstalledText
        {
            get
            {
                if (IsUnavailable)
                    return string.Format(Cyletec.Mugen.Localization.InstallerDesktopView_UnavailablePackage);
                if (IsIncompatible)
                    return string.Format(Cyletec.Mugen.Localization.InstallerDesktopView_IncompatibleVersion, VersionInstalled);

                return VersionInstalled;
            }
        }

        /// <summary>
        /// Gets the install path.
        /// </summary>
        /// <value>
        /// The install path.
        /// </value>
        public string InstalledPath
        {
            get { return _originalFamily.InstalledPath; }
        }

        /// <summary>
        /// Gets a value indicating whether question mark is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if question mark is visible; otherwise, <c>false</c>.
        /// </value>
        public bool QuestionMarkVisible
        {
            // The question mark shows only for a non-global family with an installed release and
            // no exclamation mark, so the two marks never appear together.
            get { return _originalFamily.ReleaseInstalled != null && !ExclamationVisible && !Global; }
        }

        /// <summary>
        /// Gets a value indicating whether exclamation mark is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if exclamation mark is visible; otherwise, <c>false</c>.
        /// </value>
        public bool ExclamationVisible
        {
            get { return _originalFamily.ReleaseInstalled != null && (IsIncompatible || IsUnavailable); }
        }

        /// <summary>
        /// Gets a value indicating whether release installed is unavailable.
        /// </summary>
        /// <value>
        /// <c>true</c> if is unavailable; otherwise, <c>false</c>.
        /// </value>
        public bool IsUnavailable
        {
            get { return _originalFamily.ReleaseInstalled != null && _originalFamily.ReleaseInstalled.RecorderOnly; }
        }

        /// <summary>
        /// Gets a value indicating whether release installed is incompatible.
        /// </summary>
        /// <value>
        /// <c>true</c> if is incompatible; otherwise, <c>false</c>.
        /// </value>
        public bool IsIncompatible
        {
            get
            {
                // Incompatible means the installed release id is missing from CompatibleReleases.
                // With nothing installed, this is always false.
                return _originalFamily.ReleaseInstalled != null &&
                       !_originalFamily.CompatibleReleases.Any(p => p.Id == _originalFamily.ReleaseInstalled.Id);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the family is deprecated.
        /// </summary>
        /// <value>
        /// <c>true</c> if is deprecated; otherwise, <c>false</c>.
        /// </value>
        public bool IsDeprecated
        {
            get { return _originalFamily.RecorderOnly; }
        }


        /// <summary>
        /// Gets the release installed.
        /// </summary>
        /// <value>
        /// The release installed.
        /// </value>
        public IRelease ReleaseInstalled
        {
            get { return _originalFamily.ReleaseInstalled; }
        }

        /// <summary>
        /// Gets the release size.
        /// </summary>
        /// <value>
        /// The release size.
        /// </value>
        public string Size
        {
            get 
            {
                // Falls back to the installed release's size, then to an empty string when nothing
                // is selected or installed.
                if (_originalFamily.ReleaseSelected == null)
                {
                    if (_originalFamily.ReleaseInstalled != null)
                        return _originalFamily.ReleaseInstalled.Size;

                    return string.Empty;
                }

                return _originalFamily.ReleaseSelected.Size; 
            }
        }

        /// <summary>
        /// Gets the more information text.
        /// </summary>
        /// <value>
        /// The more information text.
        /// </value>
        public string MoreInfoText
        {
            get
            {
                string info = string.Empty;

                if (_originalFamily.ReleaseSelected == null)
                {
                    info = _originalFamily.Description;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(_originalFamily.ReleaseSelected.Description);

                    info = sb.ToString();
                }

                // A null or empty description is replaced by the localized placeholder text.
                if (string.IsNullOrEmpty(info))
                    info = Cyletec.Mugen.Localization.InstallerDesktopView_DescriptionUnavailable;

                return info;
            }
        }

        /// <summary>
        /// Gets the more information URL.
        /// </summary>
        /// <value>
        /// The more information URL.
        /// </value>
        public string MoreInfoUrl
        {
            get { return _originalFamily.MoreInfoUrl; }
        }

        /// <summary>
        /// Gets the action for this family based on the family release selected by the user.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public InstallerAction Action
        {
            get { return _originalFamily.Action; }
        }

        /// <summary>
        /// Gets a value indicating whether this family has an upgrade available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has upgrade available; otherwise, <c>false</c>.
        /// </value>
        public bool IsUpgradeAvailable
        {
            get { return _originalFamily.IsUpgradeAvailable(); }
        }

        /// <summary>
        /// Gets a value indicating whether this family has its latest version selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has latest version selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsUpgradeSelected
        {
            // Reference comparison with the family's latest release object.
            get { return _originalFamily.ReleaseSelected != null && _originalFamily.ReleaseSelected == LatestVersion; }
        }

        /// <summary>
        /// Gets the tool tip text for the upgrade avaialble indicator.
        /// </summary>
        /// <value>
        /// The upgrade available tool tip.
        /// </value>
        public string UpgradeAvailableToolTip
        {
            get { return Cyletec.Mugen.Localization.InstallerViewModel_UpgradeAvailable; }
        }

        /// <summary>
        /// Gets a value indicating whether family has an action.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has action; otherwise, <c>false</c>.
        /// </value>
        public bool HasAction
        {
            get { return Action != InstallerAction.None; }
        }

        /// <summary>
        /// Gets the list of required releases for the version of this family, if any.
        /// </summary>
        /// <value>
        /// The required releases.
        /// </value>
        public IEnumerable<string> RequiredReleases
        {
            get
            {
                // Returns an empty list instead of null when no release is selected, so bindings
                // can enumerate it.
                if (InstallationReleaseSelected == null)
                    return new List<string>();

                return InstallationReleaseSelected.DependencyReleases.Select(p => p.Name);
            }
        }

        /// <summary>
        /// Gets the rollback version, if the release has a rollback release.
        /// </summary>
        /// <value>
        /// The rollback version.
        /// </value>
        public string RollbackVersion
        {
            get
            {
                if (_originalFamily.RollbackRelease != null)
                    return _originalFamily.RollbackRelease.Version;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Handles the event when package selected changes.
        /// Performs logic necessary to change the advanced selection selected 
        /// item when the Version dropdown changes.
        /// </summary>
        /// <param name="param">The param.</param>
        public void OnReleaseVersionChanged(ComboBox param)
        {
            // Ignored while a batch selection runs, so programmatic changes to the combo box do
            // not feed back into the engine.
            if (ReleaseSelectionViewModel.BatchExecution)
                return;

            var comboBox = param;

            var bindingExpression = comboBox.GetBindingExpression(System.Windows.Controls.Primitives.Selector.SelectedItemProperty);

            // The combo box reports a null item while its items are being replaced, and that must
            // not clear the selection.
            if (comboBox.SelectedItem == null)
                return;

            // The setter may refuse the value or turn it into a pseudo-release. UpdateTarget pulls
            // VersionSelected back into the combo box so it shows what the engine actually holds.
            VersionSelected = (IRelease)comboBox.SelectedItem;
            bindingExpression.UpdateTarget();
        }

        /// <summary>
        /// Gets the release version changed command.
        /// </summary>
        /// <value>
        /// The release version changed command.
        /// </value>
        public ICommand ReleaseVersionChangedCommand
        {
            get { return _releaseVersionChangedCommand ?? (_releaseVersionChangedCommand = new RelayCommand<ComboBox>(OnReleaseVersionChanged)); }
        }

        /// <summary>
        /// Toggles the version. Only implemented for phone UI 
        /// for simple version selection with two versions.
        /// </summary>
        public void ToggleVersion()
        {
            // Toggling needs at least two versions.
            if (Versions.Count <= 1)
                return;

            var selected = VersionSelected;

            // Steps backwards through Versions and wraps from the first entry to the last. With 3
            // versions, index 0 goes to 2 and index 2 goes to 1. Matching is by reference.
            for (int i = 0; i < Versions.Count; i++)
            {
                if (Versions[i] == selected)
                {
                    if (i == 0)
                    {
                        VersionSelected = Versions.Last();
                        return;
                    }
                    else
                    {
                        VersionSelected = Versions[i - 1];
                        return;
                    }
                }
            }

            // When the current selection is not in the list, for example the Release.None
            // pseudo-release, the first version is picked.
            if (Versions.Count > 0)
                VersionSelected = Versions[0];
        }

        private bool _settingVersion;
        /// <summary>
        /// Changes the version selected. This is control path for a version selection via any UI element. 
        /// Mugen core integration occurs here, exceptions are handled here.
        /// End states of this method are:
        ///   Setting was successful
        ///   Exception was thrown and user was notified with desktop modal error dialog. Additional exception logging occurs within Mugen.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="refresh">if set to <c>true</c> [refresh].</param>
        /// <param name="suppressErrors">if set to <c>true</c> suppress errors with the assumption that 
        /// those errors are handled elsewhere.</param>
        /// <returns></returns>
        public bool ChangeVersionSelected(IRelease value, bool refresh = true, bool suppressErrors = false)
        {
            // Re-entrancy guard. Assigning ReleaseSelected, or the refresh in the finally block,
            // can make bindings write VersionSelected again. While this flag is set, those nested
            // calls return false and leave the engine alone. A null value is rejected before the
            // flag is touched.
            if (_settingVersion || value == null)
                return false;

            _settingVersion = true;

            // The engine may reject the selection by throwing. Only MugenException gets logging
            // and the optional modal dialog; any other exception is shown through MessagePopup and
            // is not logged here.
            try
            {
                // Set the version in the Mugen Core Engine!!!.
                _originalFamily.ReleaseSelected = value; 
                return true;
            }
            catch (MugenException mex)
            {
                var pkg = value;
                var id = string.Empty;

                if (pkg != null)
                    id = pkg.Id.ToString();
                else if (_originalFamily.ReleaseInstalled != null)
                    id = _originalFamily.ReleaseInstalled.Id.ToString();

                // The engine exception is wrapped so the log shows the family name, release id and
                // environment compatibility ids. The original exception is kept as the inner
                // exception.
                Logger.Instance.Log(new MugenException("Exception in pkg selection logic:" + Environment.NewLine +
                    string.Format("{0}" + Environment.NewLine +
                    "ReleaseName: {1}" + Environment.NewLine +
                    "ReleaseId: {2}" + Environment.NewLine +
                    "CompatibilityId(s): {3}" + Environment.NewLine, mex.Message, Name, id,
                    string.Join(",", _originalFamily.GetEnvironmentCompatibilityIds())), mex));

                // Callers that pass suppressErrors get only the log entry and no modal dialog, so
                // a batch of changes does not raise one dialog per failure.
                if (!suppressErrors)
                {
                    MugenDialogHelper.MugenDialog(Cyletec.Mugen.Localization.InstallerDesktopView_Error, mex.Message, true);
                }

                return false;
            }
            catch (Exception ex)
            {
                // suppressErrors does not apply to this path, so non-Mugen exceptions always reach
                // the user.
                MessagePopup.ShowError(ex);
                return false;
            }
            finally
            {
                // The refresh runs in finally, so the UI re-reads engine state after a failure as
                // well as after a success. Every family view model is refreshed because they all
                // read the same InstallerState, not just this one.
                if (refresh)
                {
                    this.OnPropertyChanged(string.Empty);

                    // Stops AdvancedSelectionViewModel from reacting to the Action changes that
                    // the refresh below raises. The flag is reset only if no RefreshVM call
                    // throws.
                    AdvancedSelectionViewModel.IgnoreActionChanges = true;
                    _installerState.InstallationFamilies.ForEach(g => g.RefreshVM());
                    AdvancedSelectionViewModel.IgnoreActionChanges = false;
                }

                // Cleared last so that writes triggered by the refresh are still rejected as
                // re-entrant.
                _settingVersion = false;
            }
        }

        /// <summary>
        /// Shows the more information.
        /// </summary>
        public void ShowMoreInfo()
        {
            Popup popup = new HtmlPopup(MoreInfoText);
            // The title uses the family name when no real release is selected, and the release
            // name otherwise.
            popup.Title = VersionSelected == null || VersionSelected == Release.None ? string.Format(Cyletec.Mugen.Localization.Titles_FamilyDetails, Name) : string.Format(Cyletec.Mugen.Localization.Titles_ReleaseNotes, VersionSelected.Name);
            popup.Show();
        }

        /// <summary>
        /// Gets or sets the version selected.
        /// </summary>
        /// <value>
        /// The version selected.
        /// </value>
        public IRelease VersionSelected
        {
            get 
            {
                // A null engine selection is shown as Release.None. Uninstall, reinstall and
                // rollback actions are shown as pseudo-releases, so the combo box can list them
                // alongside real versions.
                if (_originalFamily.ReleaseSelected == null)
                    return Release.None;

                switch(Action)
                {
                    case InstallerAction.Uninstall:
                        return Release.Uninstall;
                    case InstallerAction.Reinstall:
                        return Release.Reinstall;
                    case InstallerAction.Rollback:
                        return Release.Rollback;
                    default:
                        return _originalFamily.ReleaseSelected;
                }
            }
            set 
            {
                // The setter's return value is dropped. A rejected change leaves the old
                // selection, and the refresh in ChangeVersionSelected updates the view.
                ChangeVersionSelected(value);
            }
        }

        /// <summary>
        /// Gets the toggle version command.
        /// </summary>
        /// <value>
        /// The toggle version command.
        /// </value>
        public ICommand ToggleVersionCommand
        {
            get { return _toggleVersionCommand ?? (_toggleVersionCommand = new RelayCommand(ToggleVersion)); }
        }

        /// <summary>
        /// Gets the show more information command.
        /// </summary>
        /// <value>
        /// The show more information command.
        /// </value>
        public ICommand ShowMoreInfoCommand
        {
            get { return _showMoreInfoCommand ?? (_showMoreInfoCommand = new RelayCommand(ShowMoreInfo)); }
        }

        /// <summary>
        /// Gets the tooltoip string for the information icon.
        /// </summary>
        /// <value>
        /// The information indicator tool tip.
        /// </value>
        public string DependencyToolTip
        {
            get { return Cyletec.Mugen.Localization.ToolTips_Dependency; }
        }

        /// <summary>
        /// Gets the tooltoip string for the reicon icon.
        /// </summary>
        /// <value>
        /// The reicon indicator tool tip.
        /// </value>
        public string DeprecatedTooltip
        {
            get { return Cyletec.Mugen.Localization.ToolTips_DeprecatedOrRemoved; }
        }

        /// <summary>
        /// Prints the object as a string.
        /// </summary>
        /// <returns>A string representing the object.</returns>
        public override string ToString()
        {
            return string.Format("{0} - Action:{1}", Name, Action);
        }

        /// <summary>
        /// Gets the add ons.
        /// </summary>
        /// <value>
        /// The add ons.
        /// </value>
        public IList<InstallationFamilyViewModel> AddOns
        {
            get
            {
                // Each add-on family is mapped to its view model. An entry is null when no view
                // model wraps that family, and SingleOrDefault throws if two do.
                return InstallationFamily.AddOns.Select(ao =>
                                    _installerState.InstallationFamilies.SingleOrDefault(f => f.InstallationFamily == ao)).ToList();
            }
        }

        /// <summary>
        /// Gets all add ons (including Deprecated).
        /// </summary>
        /// <value>
        /// All add ons.
        /// </value>
        public IList<InstallationFamilyViewModel> AllAddOns
        {
            get
            {
                return InstallationFamily.AllAddOnFamilies.Select(ao =>
                    _installerState.InstallationFamilies.SingleOrDefault(f => f.InstallationFamily == ao)).ToList();
            }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public InstallationFamilyViewModel Parent
        {
            get
            {
                if (!InstallationFamily.IsAddOn())
                    return null;

                // Scans every family and builds its AddOns list on each call. Matching is by
                // reference to this instance.
                return _installerState.InstallationFamilies.FirstOrDefault(f => f.AddOns.Contains(this));
            }
        }
    }
}
