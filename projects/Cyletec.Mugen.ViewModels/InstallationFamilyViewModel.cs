/*
 * Wraps one installer family so a package selection view can bind to it, turning the family's
 * releases, install state and options into display values and commands. Almost every property
 * reads through the family assigned via InstallationFamily, so that family must be set before the
 * view binds. Every version change goes through ChangeVersionSelected. It writes the family's
 * selected release, then raises change notifications on this object and on each view model in the
 * shared collection. The same collection is used to find add-ons and the parent, and the installer
 * state supplies the compatible bundles that the cached option list draws on.
 */
namespace Cyletec.Mugen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using System.Text;
    using Cyletec.NDI.Common;
    using Cyletec.NDI.Common.Models;
    using Cyletec.NDI.UI;
    using Cyletec.NDI.Utilities.Extensions;
    using Cyletec.NDI.UI.Dialogs;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Cyletec.Mugen.Extensions;

    /// <summary>
    /// This class is intended only to act as a wrapper over the IInstallerState for the View to bind to
    /// This class should not contain too much logic, other than validation and formatting
    /// </summary>
    public class InstallationFamilyViewModel : ViewModelBase
    {
        #region Member Variables

        /// <summary>
        /// Source of the compatible bundles and of the engine's active context when Options is
        /// built. When it is null, no bundle options are listed at all.
        /// </summary>
        private IInstallerState _installerState;

        /// <summary>
        /// The wrapped family. Nearly every property dereferences it, so it must be assigned
        /// through InstallationFamily before any of them is read.
        /// </summary>
        private IFamily _originalFamily;

        private ICommand _releaseVersionChangedCommand;
        private ICommand _toggleVersionCommand;
        private ICommand _showMoreInfoCommand;

        /// <summary>
        /// Shared collection of family view models. It is used to refresh siblings after a version
        /// change and to resolve add-ons and the parent.
        /// </summary>
        private IEnumerable<InstallationFamilyViewModel> _installationFamilies;
        private IList<IOption> _options;
        private readonly IPopupManager _popupManager;

        /// <summary>
        /// Re-entrancy guard, true while ChangeVersionSelected runs. A nested set, such as one
        /// raised by the refresh that method triggers, is ignored and returns false.
        /// </summary>
        private bool _settingVersion;

        #endregion

        #region ctor

        /// <summary>
        /// The family is not passed here, so InstallationFamily has to be assigned after
        /// construction.
        /// </summary>
        public InstallationFamilyViewModel(IInstallerState model, IEnumerable<InstallationFamilyViewModel> installationFamilies, IPopupManager popupManager)
        {
            _installerState = model;
            _installationFamilies = installationFamilies;
            _popupManager = popupManager;
        }

        #endregion

        #region Properties

        /// <summary>
        /// This method should be called when the binding project view model 
        /// needs to recalculate its state. 
        /// 
        /// This method is used in the time when you set a property in one of 
        /// the models that there is a ViewModel for and the Model and its ViewModel
        /// may not be refreshed without this call.
        /// </summary>
        public void RefreshVM()
        {
            // An empty property name tells WPF bindings that every property on this object
            // changed, so all bound values are read again.
            this.OnPropertyChanged(string.Empty);
        }

        public bool ShowMoreInfoByDefault
        {
            get
            {
                return _originalFamily.IsSDK;
            }
        }

        public IFamily InstallationFamily
        {
            get
            {
                return _originalFamily;
            }
            set
            {
                _originalFamily = value;
            }
        }

        public int ParentCount
        {
            get
            {
                return _originalFamily.ParentCount;
            }
        }

        public int Order
        {
            get
            {
                return _originalFamily.Order;
            }
        }

        public IRelease InstallationReleaseSelected
        {
            get
            {
                return _originalFamily.ReleaseSelected;
            }
        }

        public IList<IOption> Options
        {
            get
            {
                // These should never change until the session object is destroyed
                if (_options == null)
                {
                    // Add everything but the category options, these are handled below
                    _options = _originalFamily.Options.Where(o =>
                        o.Category.Id != Constants.Categories.SDK &&
                        o.Category.Id != Constants.Categories.Bundle).ToList();
                    // The first filter already removed bundle-category options, so without
                    // installer state or compatible bundles this family shows no bundles.
                    if (_installerState != null && _installerState.CompatibleBundles != null)
                    {
                        // Normally options are added to the index only when they are compatible and proper to install (as handled by the DB build
                        // However bundles are unique in that they are considered a meta concept that doesn't quite necessarily align with the other options existing
                        // As a result we want to still allow showing the options even if they either 1) don't have family selected as it's a prepopulated bundle or 2) are incompatible
                        IEnumerable<IOption> compatibleBundles = _installerState.CompatibleBundles
                            .Where(o => _installerState.InstallerEngine.ActiveContext.Bundles.ContainsKey(o.Id))
                            .Select(o => _installerState.InstallerEngine.ActiveContext.Bundles[o.Id])
                            .Where(b => b.Families.Contains(_originalFamily) ||
                                        b.Releases.Select(r => r.Family).Contains(_originalFamily))
                            .Select(b => _installerState.CompatibleBundles.First(o => o.Id == b.Id));
                        // Picks the bundles in the engine's active context that contain this
                        // family, either directly or through one of their releases. Each one is
                        // mapped back to the first compatible-bundle option with the same id, so
                        // the list gains the option object, not the bundle.
                        _options.AddRange(compatibleBundles);
                        // Compatible bundles whose id also appears among this family's own
                        // options (bundles made from a legacy bundle option are not in the
                        // context's bundles above), unless added above.
                        IEnumerable<IOption> ownCompatibleBundles = _installerState.CompatibleBundles.Where(o =>
                            _originalFamily.Options.Any(o2 => o2.Id == o.Id) && !_options.Contains(o));
                        // The Contains check against the list built so far stops a bundle already
                        // added above from being added twice. It works because First returned the
                        // same option instances.
                        _options.AddRange(ownCompatibleBundles);
                        // Bundle options of this family whose id is not among the compatible
                        // bundles.
                        IEnumerable<IOption> incompatibleBundles = _originalFamily.Options.Where(o =>
                            o.Category.Id == Constants.Categories.Bundle &&
                            !_installerState.CompatibleBundles.Any(o2 => o2.Id == o.Id));
                        // The resulting order is the ordinary options, then context bundles, then
                        // this family's own compatible bundles, then incompatible bundles.
                        _options.AddRange(incompatibleBundles);
                    }
                }
                // Every read returns the same list instance, built on the first call.
                return _options;
            }
        }

        public bool VersionSelectionEnabled
        {
            get
            {
                return true;
            }
        }

        public bool Global
        {
            get
            {
                return _originalFamily.IsGlobal;
            }
        }

        public bool ExperienceRelease
        {
            get
            {
                return _originalFamily.IsSDK;
            }
        }

        public IRelease LatestVersion
        {
            get
            {
                return _originalFamily.LatestRelease;
            }
        }

        public string Name
        {
            get
            {
                return _originalFamily.Name;
            }
        }

        public bool IsAddOn
        {
            get
            {
                return _originalFamily.IsAddOn();
            }
        }

        public IList<IRelease> Versions
        {
            get
            {
                return _originalFamily.ReleaseVersions;
            }
        }

        public string VersionInstalled
        {
            get
            {
                return _originalFamily.VersionInstalled;
            }
        }

        public string PopupDisplayText
        {
            get
            {
                // The unavailable check comes before the incompatible one, so a release that is
                // both shows the unavailable text. Otherwise the installed path is shown.
                if (IsUnavailable)
                {
                    return string.Format(Localization.InstallerDesktopView_UnavailablePackage);
                }
                else if (IsIncompatible)
                {
                    return string.Format(Localization.InstallerDesktopView_IncompatibleVersion, VersionInstalled);
                }
                return InstalledPath;
            }
        }

        /// <summary>
        /// Uses the same precedence as PopupDisplayText but falls back to the installed version
        /// string.
        /// </summary>
        public string VersionInstalledText
        {
            get
            {
                if (IsUnavailable)
                {
                    return string.Format(Localization.InstallerDesktopView_UnavailablePackage);
                }
                else if (IsIncompatible)
                {
                    return string.Format(Localization.InstallerDesktopView_IncompatibleVersion, VersionInstalled);
                }
                return VersionInstalled;
            }
        }

        public string InstalledPath
        {
            get
            {
                return _originalFamily.InstalledPath;
            }
        }

        /// <summary>
        /// For an installed, non-global family exactly one of the question mark and the exclamation
        /// icon shows. When nothing is installed, neither shows.
        /// </summary>
        public bool QuestionMarkVisible
        { get { return _originalFamily.ReleaseInstalled != null && !ExclamationVisible && !Global; } }

        public bool ExclamationVisible
        { get { return _originalFamily.ReleaseInstalled != null && (IsIncompatible || IsUnavailable); } }

        /// <summary>
        /// True only when an installed release exists and its RecorderOnly flag is set.
        /// </summary>
        public bool IsUnavailable
        { get { return _originalFamily.ReleaseInstalled != null && _originalFamily.ReleaseInstalled.RecorderOnly; } }

        /// <summary>
        /// Compares release ids, not references. For example, an installed id of 7 with compatible
        /// ids 5 and 6 gives true. When nothing is installed the result is false.
        /// </summary>
        public bool IsIncompatible
        { get { return _originalFamily.ReleaseInstalled != null && !_originalFamily.CompatibleReleases.Any(p => p.Id == _originalFamily.ReleaseInstalled.Id); } }

        public bool IsDeprecated
        { get { return _originalFamily.RecorderOnly; } }

        public IRelease ReleaseInstalled
        { get { return _originalFamily.ReleaseInstalled; } }

        public string Size
        {
            get
            {
                // Prefers the selected release's size, then the installed release's size, and
                // otherwise returns an empty string.
                if (_originalFamily != null && _originalFamily.ReleaseSelected != null)
                {
                    return _originalFamily.ReleaseSelected.Size;

                }
                else if (_originalFamily.ReleaseInstalled != null)
                {
                    return _originalFamily.ReleaseInstalled.Size;
                }
                return string.Empty;
            }
        }

        public string MoreInfoText
        {
            get
            {
                string moreInfoQueryResult = string.Empty;
                // When a release is selected, only its description is used and the family
                // description is ignored. A null or empty result falls back to the localized
                // "description unavailable" text.
                if (_originalFamily.ReleaseSelected == null)
                {
                    moreInfoQueryResult = _originalFamily.Description;
                }
                else
                {
                    var stringBuilder = new StringBuilder();
                    stringBuilder.Append(_originalFamily.ReleaseSelected.Description);
                    moreInfoQueryResult = stringBuilder.ToString();
                }

                if (string.IsNullOrEmpty(moreInfoQueryResult))
                {
                    moreInfoQueryResult = Localization.InstallerDesktopView_DescriptionUnavailable;
                }
                return moreInfoQueryResult;
            }
        }

        public string MoreInfoUrl
        {
            get
            {
                return _originalFamily.MoreInfoUrl;
            }
        }

        public InstallerAction Action
        {
            get
            {
                return _originalFamily.Action;
            }
        }

        public bool IsUpgradeAvailable
        {
            get
            {
                return _originalFamily.IsUpgradeAvailable();
            }
        }

        /// <summary>
        /// Uses a reference comparison, so it is true only when the selected release is the same
        /// object as LatestRelease.
        /// </summary>
        public bool IsUpgradeSelected
        { get { return _originalFamily.ReleaseSelected != null && _originalFamily.ReleaseSelected == LatestVersion; } }

        public string UpgradeAvailableToolTip
        {
            get { return Localization.InstallerViewModel_UpgradeAvailable; }
        }

        public bool HasAction
        {
            get { return Action != InstallerAction.None; }
        }

        public IEnumerable<string> RequiredReleases
        {
            get
            {
                // Returns the dependency names of the selected release, or an empty list when
                // nothing is selected.
                return InstallationReleaseSelected == null ? new List<string>() : InstallationReleaseSelected.DependencyReleases.Select(p => p.Name);
            }
        }

        public string RollbackVersion
        {
            get
            {
                // Returns an empty string when the family has no rollback release.
                return _originalFamily.RollbackRelease != null ? _originalFamily.RollbackRelease.Version : string.Empty;
            }
        }

        public void OnReleaseVersionChanged(ComboBox param)
        {
            // Ignored while the static BatchExecution flag is set, so bulk selection changes
            // bypass this per-combo handler.
            if (ReleaseSelectionViewModel.BatchExecution)
                return;

            var comboBox = param;
            var bindingExpression = comboBox.GetBindingExpression(Selector.SelectedItemProperty);
            if (comboBox.SelectedItem == null)
            {
                // Occasionally this gets set to null even at the proper out of callstack places
                // The most common of these is during initialization, unfortunately we also break if 
                // the user selects 'back' in the wizard, this causes the MJIRootViewModel to reinit clearing out the combobox selection
                return;
            }

            // The assignment goes through ChangeVersionSelected. UpdateTarget then pushes the view
            // model's value back into the combo box, so the box shows what VersionSelected now
            // returns. That can be an action placeholder such as Release.Uninstall rather than the
            // picked item.
            VersionSelected = (IRelease)comboBox.SelectedItem;
            bindingExpression.UpdateTarget();
        }

        public ICommand ReleaseVersionChangedCommand
        {
            get
            {
                return _releaseVersionChangedCommand ?? (_releaseVersionChangedCommand = new RelayCommand<ComboBox>(OnReleaseVersionChanged));
            }
        }

        /// <summary>
        /// Steps to the previous entry in Versions, wrapping from the first entry to the last. For
        /// example, with three versions and the second selected it selects the first, and with the
        /// first selected it selects the third. A current value not in the list, such as
        /// Release.None or an action placeholder, falls through to the first version. With one
        /// version or none, nothing happens.
        /// </summary>
        public void ToggleVersion()
        {
            if (Versions.Count <= 1)
            {
                return;
            }
            IRelease currentVersion = VersionSelected;
            for (int i = 0; i < Versions.Count; i++)
            {
                if (Versions[i] == currentVersion)
                {
                    if (i == 0)
                    {
                        VersionSelected = Versions[Versions.Count - 1];
                    }
                    else
                    {
                        VersionSelected = Versions[i - 1];
                    }
                    return;
                }
            }
            if (Versions.Count > 0)
            {
                VersionSelected = Versions.First();
            }
        }

        /// <summary>
        /// Logic to run when the version is selected
        /// </summary>
        /// <param name="value"></param>
        public bool ChangeVersionSelected(IRelease value, bool refresh = true, bool suppressErrors = false)
        {
            // A null value, or a nested call while another is running, returns false without
            // touching the family.
            if (_settingVersion || value == null) { return false; }
            _settingVersion = true;

            try
            {
                // Any exception from the family's setter is caught below, reported, and turned
                // into a false result instead of being thrown to the caller.
                _originalFamily.ReleaseSelected = value;
                return true;
            }
            catch (MugenException e)
            {
                // This shouldn't occur anymore, but we're logging it for debugging purposes
                IRelease valueOfFailure = (IRelease)value;
                var releaseId = string.Empty;
                if (valueOfFailure != null)
                {
                    releaseId = valueOfFailure.Id.ToString();
                }
                else if (_originalFamily.ReleaseInstalled != null)
                {
                    releaseId = _originalFamily.ReleaseInstalled.Id.ToString();
                }
                // Logs the exception message, the family name, the release id and the family's
                // environment compatibility ids, keeping the original exception as the inner one.
                Logger.Instance.Log(new MugenException("Exception in pkg selection logic:" + Environment.NewLine +
                    string.Format("{0}" + Environment.NewLine + "ReleaseName: {1}" + Environment.NewLine +
                    "ReleaseId: {2}" + Environment.NewLine +
                    "CompatibilityId(s): {3}" + Environment.NewLine,
                    e.Message, Name, releaseId,
                    String.Join(",", _originalFamily.GetEnvironmentCompatibilityIds())), e),
                    true);
                // suppressErrors hides the popup only for MugenException. Every other exception
                // shows one.
                if (!suppressErrors)
                {
                    _popupManager.ShowError(e);
                }
                return false;
            }
            catch (Exception e)
            {
                _popupManager.ShowError(e);
                return false;
            }
            finally
            {
                // Runs after failures too, so the views re-read the family's actual selection.
                if (refresh)
                {
                    OnPropertyChanged(string.Empty);                    // We are using a binding list to circumvent the "IsChecked" toggle back and forth between the Combobox selections
                    // Every view model in the shared collection is refreshed while the static
                    // IgnoreActionChanges flag is true, and the flag is lowered straight
                    // afterwards.
                    AdvancedSelectionViewModel.IgnoreActionChanges = true;
                    _installationFamilies.ForEach(g => g.RefreshVM());
                    AdvancedSelectionViewModel.IgnoreActionChanges = false;
                }
                // Cleared only after the refresh, so any VersionSelected set raised during the
                // refresh is rejected by the guard.
                _settingVersion = false;
            }
        }

        public void ShowMoreInfo()
        {
            var infoForMoreInfo = new HtmlPopup(MoreInfoText);
            // The popup is titled as release notes for the selected version's name unless
            // VersionSelected is null or Release.None. In that case it is titled as family
            // details. An action placeholder still counts as a version here.
            infoForMoreInfo.Title = VersionSelected != null && VersionSelected != Release.None ?
                string.Format(Localization.Titles_ReleaseNotes, VersionSelected.Name) :
                string.Format(Localization.Titles_FamilyDetails, Name);
            _popupManager.Show(infoForMoreInfo);
        }

        public IRelease VersionSelected
        {
            get
            {
                // Maps the family state to a combo box item. With nothing selected it returns
                // Release.None. For Uninstall, Reinstall and Rollback it returns the matching
                // placeholder. Otherwise it returns the selected release itself.
                if (_originalFamily.ReleaseSelected == null)
                {
                    return Release.None;
                }
                else
                {
                    switch (Action)
                    {
                        case InstallerAction.Uninstall:
                            return Release.Uninstall;
                        case InstallerAction.Reinstall:
                            return Release.Reinstall;
                        case InstallerAction.Rollback:
                            return Release.Rollback;
                        default:
                            {
                                return _originalFamily.ReleaseSelected;
                            }
                    }
                }
            }
            set
            {
                // Failures are reported and swallowed inside ChangeVersionSelected, so a set from
                // a binding never throws.
                ChangeVersionSelected(value);
            }
        }

        public ICommand ToggleVersionCommand
        {
            get
            {
                return _toggleVersionCommand ?? (_toggleVersionCommand = new RelayCommand(ToggleVersion));
            }
        }

        public ICommand ShowMoreInfoCommand
        {
            get
            {
                return _showMoreInfoCommand ?? (_showMoreInfoCommand = new RelayCommand(ShowMoreInfo));
            }
        }

        public string DependencyToolTip
        {
            get { return Localization.ToolTips_Dependency; }
        }

        public string DeprecatedTooltip
        {
            get
            {
                return Localization.ToolTips_DeprecatedOrRemoved;
            }
        }

        public override string ToString()
        {
            // Gives the family name and action, for example "Core - Action:Install".
            return $"{Name} - Action:{Action}";
        }

        #endregion

        #region AddOns
        /// <summary>
        /// Maps each add-on family to its view model in the shared collection. An add-on without a
        /// view model becomes a null entry, and SingleOrDefault throws if two view models wrap the
        /// same family.
        /// </summary>
        public IList<InstallationFamilyViewModel> AddOns
        {
            get
            {
                return InstallationFamily.AddOns.Select(ao =>
                _installationFamilies.SingleOrDefault(f => f.InstallationFamily == ao)).ToList();
            }
        }

        public IList<InstallationFamilyViewModel> AllAddOns
        {
            get
            {
                // Same mapping as AddOns, but over AllAddOnFamilies.
                return InstallationFamily.AllAddOnFamilies.Select(ao =>
                _installationFamilies.SingleOrDefault(f => f.InstallationFamily == ao)).ToList();
            }
        }

        public InstallationFamilyViewModel Parent
        {
            get
            {
                if (InstallationFamily.IsAddOn())
                {
                    // Returns the first view model whose AddOns list contains this instance. The
                    // result is null when none does, and also when the family is not an add-on.
                    return _installationFamilies.FirstOrDefault(f => f.AddOns.Contains(this));
                }

                return null;
            }
        }
        #endregion
    }
}
