namespace Cyletec.Mugen
{
    #region Using Directives


    using Cyletec.Mugen.Extensions;
    using Cyletec.Mugen.Models;
    using Cyletec.NDI.Common;
    using Cyletec.NDI.Common.Models;
    using Cyletec.NDI.Utilities;
    using Cyletec.NDI.Utilities.Extensions;

    using System;
    using System.Collections.Generic;
    using System.Linq;


    #endregion // Using Directives

    /// <summary>
    /// Models a single entity of make tool-chain software (i.e. A C++ or C# compiler.)  See the
    /// <see cref="T:Cyletec.Mugen.Package" />  type for more information.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name} - {Id}")]
    public class Family : IFamily
    {
        public const string CyletecSDKName = "CyletecSDK";

        /// <summary>
        /// Is this SDK a global?  Must be true for all releases in the family.
        /// </summary>
        private bool? _global;

        private List<Guid> _compatibleIds;

        private List<IRelease> _compatiblePackageList;

        private bool? _experienceRelease;

        private readonly object _syncLock = new object();

        private readonly List<IFamily> _parents = new List<IFamily>();

        private IRelease _packageSelected;

        private IEnumerable<IRelease> _releases;

        private IList<IRelease> _releasesInstalled;

        private readonly Stack<InstallerAction> _previousActions = new Stack<InstallerAction>();

        /// <summary>
        /// This flag represents internal state so we know we're in the middle
        /// of a version setting to avoid stackoverflow exceptions.
        /// </summary>
        private bool _settingAction;

        private bool _settingVersion;

        private IEnvironmentInfo _currentEnvironment;

        private string _unityLocale;

        private bool? _isUnity;

        private bool _addOnParentFound;

        private IFamily _addOnParent;

        /// <summary>
        /// Creates a new instance of <see cref="T:Cyletec.Mugen.Family" /> with the default settings.
        /// </summary>
        public Family()
        {
            ReleaseRefs = new HashSet<Guid>();
            OptionRefs = new HashSet<Guid>();
            _compatibleIds = new List<Guid>();
        }

        /// <summary>
        /// See <see cref="M:System.Object.ToString" /> documentation for more information.
        /// </summary>
        public override string ToString()
        {
            return Name + " - " + Id;
        }

        /// <summary>
        /// Returns the available add-ons for an Experience Family.
        /// </summary>
        public IEnumerable<IFamily> AddOns
        {
            get { return AvailableAddOns.Select(r => r.Family).Distinct(); }
        }

        /// <summary>
        /// Returns the parent IFamily for this Add-On IFamily, or NULL.
        /// Add-Ons are represented by one IFamily for the Add-On Family, and one IRelease for each compatible Experience
        /// Release.
        /// For example, if Beans 2.3 and Beans 3.0 are both marked as compatible with ApplePie 2.7,
        /// We will have an Add-On IFamily for Grounds, with 2 IRelease's (one for 2.3 and one for 3.0)
        /// When Beans 3.0 depends on Grounds 1.0, and Beance 2.3 depends on Grounds 0.0,
        /// Beans 3.0s ParentFamily property will be ApplePie, because it is the actual direct dependency of the IRelease
        /// Beans 2.3s ParentFamily property will be Beans, because it is NOT the actual direct dependency of the IRelease
        /// See the FamilyTests for the full setup of this test scenario.
        /// </summary>
        public IFamily AddOnParent
        {
            // Computed once per Reset. The first release's add-on parent stands for the whole
            // family.
            get
            {
                if (!_addOnParentFound)
                {
                    if (this.IsAddOn())
                    {
                        _addOnParent = Releases.FirstOrDefault()?.AddOnParentFamily;
                    }
                    _addOnParentFound = true;
                }
                return _addOnParent;
            }
        }

        /// <summary>
        /// Returns the available add-ons for the currently selected version of the SDK.  If there
        /// is no currently selected version of the SDK, and empty collection is returned.
        /// </summary>
        public IEnumerable<IRelease> AvailableAddOns
        {
            get
            {
                // During a rollback, add-ons come from the release being rolled back to rather
                // than from the selection.
                var pg = Action == InstallerAction.Rollback ?
                    RollbackRelease :
                    ReleaseSelected;
                if (pg == null || this.IsAddOn())
                {
                    return Enumerable.Empty<IRelease>();
                }
                return pg.AddOns.Where(r => r.CurrentEnvironmentCompatible);
            }
        }

        /// <summary>
        /// Returns all addons (compatible or not) for all available releases.
        /// </summary>
        public IEnumerable<IRelease> AllAddOns
        {
            get
            {
                if (this.IsAddOn())
                {
                    return Enumerable.Empty<IRelease>();
                }
                return Releases.SelectMany(r => r.AddOns).Distinct().Where(r => r.CurrentEnvironmentCompatible);
            }
        }

        /// <summary>
        /// Returns the families of all add-ons returned by <see cref="AllAddOns"/>.
        /// </summary>
        public IEnumerable<IFamily> AllAddOnFamilies
        {
            get { return AllAddOns.Select(ao => ao.Family).Distinct(); }
        }

        internal MugenContextBase Context { get; set; }

        /// <summary>
        /// This flag identifies that this release is only associated with recorded installations.
        /// That is, there is an installed release in the system that is still associated with this
        /// release family, but there are not any compatible releases left in the collection.
        /// </summary>
        public bool RecorderOnly { get; set; }

        /// <summary>
        /// The version of the server to use.
        /// </summary>
        public int ServerVersion { get; set; }

        /// <summary>
        /// The Order of this package in the global list of packages.  This is used to order how packages
        /// are displayed in the UI, and to give an indication of how dependencies are selected.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// The References to all Package's that constitute the list of available selections.
        /// </summary>
        public ISet<Guid> ReleaseRefs { get; internal set; }

        /// <summary>
        /// Returns all <see cref="IRelease" />'s that are available for this <see cref="IFamily"/>.
        /// </summary>
        public IEnumerable<IRelease> Releases
        {
            get
            {
                // Cached until Reset. References that do not resolve in the context are skipped
                // instead of returned as null.
                if (_releases == null)
                {
                    if (Context == null || ReleaseRefs == null || !ReleaseRefs.Any())
                    {
                        _releases = Enumerable.Empty<IRelease>();
                    }
                    else
                    {
                        var pkgs =
                            ReleaseRefs
                            .ToList()
                            .Select(rId =>
                            {
                                IRelease result = null;
                                Context.Releases.TryGetById(rId, out result);
                                return result;
                            })
                            .OfType<IRelease>()
                            .ToList();
                        _releases = pkgs;
                    }
                }
                return _releases;
            }
        }

        /// <summary>
        /// Identifies the unique ID for this <see cref="T:Cyletec.Mugen.Family"/>.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The description of this family of <see cref="T:Cyletec.Mugen.Release" />.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The end user license agreement for this Family.
        /// </summary>
        public string EULA { get; set; }

        /// <summary>
        /// Returns true if any of the available releases for the "currently selected" version of an SDK would be compatible
        /// with this Family of Releases.  If there is no SDK currently selected in the collection, returns whether any
        /// releases are compatible with the operating system.  (You can call Family.Reset() to clear any selected
        /// SDK's from the collection.)
        /// </summary>
        public bool FamilyCompatible
        {
            get
            {
                // A recorder-only family still counts as compatible while its installed release
                // fits the environment.
                if (_compatiblePackageList == null)
                {
                    FilterCompatiblePackages();
                }
                return (_compatiblePackageList != null && _compatiblePackageList.Count != 0) ||
                       (RecorderOnly && ReleaseInstalled != null && ReleaseInstalled.CurrentEnvironmentCompatible);
            }
        }

        /// <summary>
        /// Identifies the "global" status of the package family.  In the context of a Manifest tool, this
        /// will be true if all the packages in the family are marked as "global" packages.  This indicates
        /// that the rest of the environment (The docker container, the operating system, etc.) should be
        /// considered when calculating compatible updates.
        /// In the context of the installed system, this will be true if one of the installed releases for
        /// this family is set to "global."  This allows the system to report scenarios where development
        /// environments that are running on different machines (i.e. a Linux server and a Windows client)
        /// have incompatible versions of global packages.
        /// </summary>
        public bool Global
        {
            get
            {
                if (!_global.HasValue)
                {
                    // True only when every release is global; an empty family also gives true.
                    // IsGlobal below uses Any instead.
                    _global = Releases.All(r => r.IsGlobal);
                }
                return _global.Value;
            }
        }


        /// <summary>
        /// Gets or sets enumeration flags providing extra information about components.
        /// </summary>
        public Cyletec.NDI.Common.FamilyAttributes Attributes { get; set; }

        public ISet<Guid> OptionRefs { get; protected set; }

        /// <summary>
        /// Gets the <see cref="IOption"/>(s) that have been selected for this family.
        /// </summary>
        public IEnumerable<IOption> Options
        {
            get
            {
                if (Context == null)
                {
                    return Enumerable.Empty<IOption>();
                }
                return
                    Context.Categories.SelectMany(c => c.Options).Distinct()
                        .Where(o => OptionRefs.Contains(o.Id));
            }
        }

        public bool IsCurrentlySelectedSDK()
        {
            if (!IsSDK || _compatibleIds == null)
            {
                return false;
            }
            return _compatibleIds.Intersect(Releases.Select(r => r.Id)).Any();
        }

        public bool IsSDK
        {
            get
            {
                if (!_experienceRelease.HasValue)
                {
                    // Cached until Reset; a family is an SDK if any of its options is in the SDK
                    // category.
                    _experienceRelease = Options.Any(o => o.Category.Id == Constants.Categories.SDK);
                }
                return _experienceRelease.Value;
            }
        }

        public bool IsDependent
        {
            get
            {
                lock (_syncLock)
                {
                    return _parents.Any();
                }
            }
        }

        private bool HasAncestorReinstall
        {
            get
            {
                // Walks all parents recursively; the parent graph must not contain a cycle.
                return _parents.Any(p => p.Action == InstallerAction.Reinstall || ((Family)p).HasAncestorReinstall);
            }
        }

        public IEnumerable<IFamily> Parents
        {
            get
            {
                lock (_syncLock)
                {
                    return _parents.ToList();
                }
            }
        }

        public bool TryGetReleaseById(Guid id, out IRelease package)
        {
            package = null;
            if (Context == null || ReleaseRefs == null || !ReleaseRefs.Any())
            {
                return false;
            }

            return Context.Releases.TryGetById(id, out package);
        }

        /// <summary>
        /// Called from within the Family to return a IRelease by Id for a product with a given versionid.
        /// </summary>
        public IRelease GetReleaseById(Guid id)
        {
            return Context.Releases[id];
        }

        /// <summary>
        /// Returns the GUIDs of the product releases with which this family is compatible.
        /// </summary>
        public IEnumerable<Guid> GetEnvironmentCompatibilityIds()
        {
            if (_compatibleIds == null || !_compatibleIds.Any())
            {
                return new List<Guid>();
            }
            return _compatibleIds;
        }

        /// <summary>
        /// Used set the SDK IRelease compatibilities so that any other packages are in the
        /// appropriate state of compatibility.
        /// </summary>
        /// <param name="compatibleIds">The list of id's that the SDK is setting to be its own compatibility (i.e. the
        /// list of all IRelease's that are compatible with this SDK family's
        /// currently selected IRelease.)</param>
        public void SetEnvironmentCompatibilities(IEnumerable<Guid> compatibleIds)
        {
            // Null or empty clears the existing list in place; otherwise the list is replaced by a
            // copy.
            if ((compatibleIds == null) || !compatibleIds.Any())
            {
                _compatibleIds.Clear();
                return;
            }
            _compatibleIds = compatibleIds.ToList();
        }

        /// <summary>
        /// Keeps the manifest's SelectedReleases in step with this family, removing the old release
        /// before adding the new one.
        /// </summary>
        private void SetPackageSelected(IRelease selectedPackage)
        {
            if (_packageSelected != null)
            {
                ((Manifest)Context).SelectedReleases.Remove(_packageSelected);
            }

            _packageSelected = selectedPackage;

            if (_packageSelected != null)
            {
                ((Manifest)Context).SelectedReleases.Add(_packageSelected);
            }
        }

        /// <summary>
        /// Returns or sets the current install action of the <see cref="T:Cyletec.Mugen.Family" /> (i.e. Install,
        /// Reinstall, Uninstall or NoAction.)  The best <see cref="IRelease"/> is chosen
        /// for the appropriate action (i.e. Update or Install) and the <see cref="ReleaseSelected" />
        /// property is set appropriately.
        /// </summary>
        /// <exception cref="T:Cyletec.Mugen.MugenException">If the desired action will create an improper state for the Family.</exception>
        public InstallerAction Action
        {
            get
            {
                if (_packageSelected == null)
                {
                    return InstallerAction.NoAction;
                }
                return _packageSelected.Action;
            }
            set
            {
                // Re-entry guard: the ReleaseSelected setter changes Action on releases and
                // families, and that can come back here.
                if (_settingAction)
                {
                    return;
                }
                try
                {
                    _settingAction = true;
                    switch (value)
                    {
                        case InstallerAction.NoAction:
                            ReleaseSelected = Release.None;
                            break;
                        case InstallerAction.Reinstall:
                            if (String.IsNullOrEmpty(VersionInstalled))
                            {
                                throw new MugenException(Localization.DomainModel_ReinstallError);
                            }
                            if ((ReleaseInstalled.CompatibilityOverrideReason != OverrideReason.None) && IsSafe)
                            {
                                throw new MugenException(Localization.DomainModel_ReinstallUnsafeError);
                            }
                            ReleaseSelected = Release.Reinstall;
                            break;
                        // GetBestReleaseToInstall applies the parent constraints again to the full
                        // compatible list; this is why the shared filtered list is not used
                        // directly.
                        case InstallerAction.Update:
                            // You can't use just _compatible packages here,
                            // because _compatiblePackages may have been filtered
                            // out to remove *installed* packages that are incompatible
                            // because they're older than a required dependency.
                            var pkg = GetBestReleaseToInstall();
                            if (pkg == null)
                            {
                                throw new MugenException(String.Format(Localization.DomainModel_UpdateError, Name));
                            }
                            ReleaseSelected = pkg;
                            break;
                        case InstallerAction.Uninstall:
                            if (!CanUninstallInstalledPackage())
                            {
                                throw new MugenException(Localization.DomainModel_UninstallError);
                            }
                            ReleaseSelected = Release.Uninstall;
                            break;
                        case InstallerAction.Rollback:
                            if (!CanRollback())
                            {
                                throw new MugenException(Localization.DomainModel_RollbackError);
                            }
                            ReleaseSelected = Release.Rollback;
                            break;
                        case InstallerAction.Dependency:
                            // You can't use just _compatible packages here,
                            // because _compatiblePackages may have been filtered
                            // out to remove *installed* packages that are incompatible
                            // because they're older than a required dependency.
                            var pg = GetBestReleaseToInstall();
                            if (pg == null)
                            {
                                throw new MugenException(String.Format(Localization.DomainModel_DependencyError, Name));
                            }
                            ReleaseSelected = pg;
                            break;
                    }
                    // The chosen action is written onto the selected release, because the getter
                    // above reads the family's Action from that release.
                    if (_packageSelected != null)
                    {
                        ((Release)_packageSelected).Action = value;
                    }
                }
                finally
                {
                    _settingAction = false;
                }
            }
        }

        /// <summary>
        /// The name of the product family.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The installed path of the family (NULL if not installed).  This provides the package path on disk where
        /// the currently selected IFamily is installed.
        /// </summary>
        public string InstalledPath
        {
            get
            {
                if (ReleaseInstalled != null)
                {
                    return ReleaseInstalled.InstallDirectory;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The version of this IRelease that is currently installed (null if not installed.)
        /// This provides the installed Version of the SelectedProduct, if it is Installed in this environment.
        /// </summary>
        public string VersionInstalled
        {
            get
            {
                if (ReleaseInstalled == null)
                {
                    return string.Empty;
                }
                return ReleaseInstalled.Version;
            }
        }

        /// <summary>
        /// The size of the currently selected IRelease.
        /// </summary>
        public string Size
        {
            get
            {
                if (_packageSelected != null)
                {
                    return _packageSelected.Size;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The more info URL of the currently selected IRelease.
        /// </summary>
        public string MoreInfoUrl
        {
            get
            {
                if (_packageSelected != null)
                {
                    return _packageSelected.DetailsUrl;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the currently selected version.  When set, this code in the
        /// Family with automatically choose the correct <see cref="Action"/>
        /// (i.e. "NoAction", "Update", "Reinstall" or "Uninstall")
        /// based upon the current version installed on the system, the value of the
        /// passed version, and the ServerVersion of both.
        /// </summary>
        /// <exception cref="T:Cyletec.Mugen.MugenException">If the desired version will create an improper state for the Family.</exception>
        public IRelease ReleaseSelected
        {
            get
            {
                return _packageSelected;
            }

            set
            {
                // Re-entry guard: setting ReleaseSelected sets other families' Action and
                // ReleaseSelected, and those can call back into this setter; a nested call while a
                // set is in progress returns without doing anything.
                if (_settingVersion)
                {
                    return;
                }

                // The prior release and action are captured before anything changes, so the catch
                // block can put them back if a later step throws.
                var oldVersion = ReleaseSelected;
                var oldAction = Action;
                var canRestore = true;

                try
                {
                    _settingVersion = true;

                    IRelease packageToInstall = null;
                    var wasSDK = false;
                    // Dependencies of the old selection are taken before the selection changes,
                    // because ResetDependencies needs the families this family used to hold as a
                    // parent.
                    var oldDependencies = GetCurrentDependencies().ToList();

                    // The old release's action is cleared first so that only the newly chosen
                    // release carries a non-NoAction state.
                    if (_packageSelected != null)
                    {
                        ((Release)_packageSelected).Action = InstallerAction.NoAction;
                    }

                    lock (_syncLock)
                    {
                        // Reinstall, Uninstall and Rollback are marker releases and never become
                        // the selection themselves; the installed release is selected and carries
                        // the action.
                        if (value == Release.Reinstall)
                        {
                            packageToInstall = ReleaseInstalled;
                            ((Release)ReleaseInstalled).Action = InstallerAction.Reinstall;
                            wasSDK = SetCompatibilitiesInternally(packageToInstall);
                        }
                        else if (value == Release.Uninstall)
                        {
                            packageToInstall = ReleaseInstalled;
                            ((Release)ReleaseInstalled).Action = InstallerAction.Uninstall;
                            wasSDK = SetCompatibilitiesInternally(packageToInstall);
                        }
                        else if (value == Release.Rollback)
                        {
                            if (!CanRollback())
                            {
                                throw new MugenException(Localization.DomainModel_RollbackError);
                            }
                            packageToInstall = ReleaseInstalled;
                            ((Release)ReleaseInstalled).Action = InstallerAction.Rollback;
                            // For a rollback, SDK compatibilities are computed from the release
                            // being rolled back to, while the installed release is what stays
                            // selected.
                            wasSDK = SetCompatibilitiesInternally(RollbackRelease);
                        }
                        else if ((value != null) && (value != Release.None))
                        {
                            // An add-on can only be chosen when its parent family will still be
                            // present after the pending actions, unless MegazarfMode is on, which
                            // skips this check.
                            if (this.IsAddOn() && MegazarfMode == MegazarfMode.None)
                            {
                                var d = (Family)AddOnParent;
                                if (d == null)
                                {
                                    throw new MugenException(String.Format(Localization.Errors_AddOnIncompatibleParent, Name));
                                }
                                if (!d.WillBeStillBeAround())
                                {
                                    throw new MugenException(String.Format(Localization.Errors_AddOnXNeedsParentY, Name, d.Name));
                                }
                            }
                            // Only entries offered by ReleaseVersions can be selected; any other
                            // release is rejected.
                            if (ReleaseVersions.Any(v => v == value))
                            {
                                packageToInstall = value;
                                if (packageToInstall != null)
                                {
                                    // Setup the actions for the version to be updated.
                                    if (oldAction == InstallerAction.Dependency)
                                    {
                                        ((Release)packageToInstall).Action = InstallerAction.Dependency;
                                    }
                                    else if (packageToInstall == ReleaseInstalled)
                                    {
                                        ((Release)packageToInstall).Action = InstallerAction.NoAction;
                                    }
                                    else
                                    {
                                        ((Release)packageToInstall).Action = InstallerAction.Update;
                                    }
                                    wasSDK = SetCompatibilitiesInternally(packageToInstall);
                                }
                                else
                                {
                                    throw new MugenException(String.Format(Localization.DomainModel_DependencyError, Name));
                                }
                            }
                            else if (packageToInstall == null)
                            {
                                throw new MugenException(String.Format(Localization.DomainModel_DependencyError, Name));
                            }
                        }
                        else // if value == Release.None
                        {
                            if (!WillBeStillBeAround())
                            {
                                foreach (var addOn in AddOns)
                                {
                                    if (addOn.Action == InstallerAction.Dependency)
                                    {
                                        throw new MugenException(String.Format(Localization.Errors_AddOnNeedsParent, Name));
                                    }
                                }
                            }
                            // None chosen.
                            packageToInstall = ReleaseInstalled;
                            if (packageToInstall != null)
                            {
                                wasSDK = SetCompatibilitiesInternally(packageToInstall);
                            }
                        }
                    }

                    if (packageToInstall != null)
                    {
                        // Before we set the selected version, check for one last error we couldn't
                        // detect until now... Selecting a version that has CompatibilityOverridden,
                        // When an incompatible version is already installed for the IRelease.
                        if ((packageToInstall.Action != InstallerAction.Uninstall) && (packageToInstall != ReleaseInstalled) &&
                            (packageToInstall.CompatibilityOverrideReason == OverrideReason.IncompatibleVersionAlreadyInstalled))
                        {
                            canRestore = false;
                            throw new CompatibilityException(new[] { packageToInstall.Family });
                        }

                        // Dependencies of the incoming release are filtered against the current
                        // selections before this family's own selection changes. They are filtered
                        // again after SetPackageSelected, so each family's list also reflects the
                        // new selection.
                        var currentSelections = ((Manifest)Context).SelectedReleases;
                        GetDependencies(packageToInstall).ForEach(pg => ((Family)pg).FilterCompatiblePackages(currentSelections));

                        // Set the version;
                        SetPackageSelected(packageToInstall);

                        currentSelections = ((Manifest)Context).SelectedReleases;
                        GetCurrentDependencies().ForEach(pg => ((Family)pg).FilterCompatiblePackages(currentSelections));
                        AddOns.ForEach(ao => ((Family)ao).FilterCompatiblePackages(currentSelections));
                    }
                    else
                    {
                        SetPackageSelected(ReleaseInstalled);
                    }

                    // Reset dependencies (or remove incompatible ones)
                    // if necessary.
                    if ((!wasSDK) && (Action == InstallerAction.NoAction))
                    {
                        ClearAllAddOns();
                    }
                    // Dependencies are restored only when the action actually changed or was
                    // cleared. Uninstall and Rollback keep them as they are, and an SDK change has
                    // already reset every family.
                    if ((Action == InstallerAction.NoAction) || (oldAction != Action))
                    {
                        if ((Action != InstallerAction.Uninstall) && (Action != InstallerAction.Rollback) && !wasSDK)
                        {
                            ResetDependencies(oldDependencies);
                        }
                    }
                    // An add-on being uninstalled releases its dependencies even though uninstall
                    // normally leaves them alone.
                    if ((Action == InstallerAction.Uninstall) && this.IsAddOn())
                    {
                        ResetDependencies(oldDependencies);
                    }
                    // Only install-type actions (Update, Reinstall, Dependency) push requirements
                    // down the dependency tree.
                    if ((Action != InstallerAction.NoAction) && (Action != InstallerAction.Uninstall) && (Action != InstallerAction.Rollback))
                    {
                        SetupDependencies();
                    }

                    // Now, set the actions for the add-ons.
                    SetupAddOnsFor(InstallerAction.Uninstall);
                    SetupAddOnsFor(InstallerAction.Reinstall);
                    SetupAddOnsFor(InstallerAction.Dependency);
                    SetupAddOnsFor(InstallerAction.Update);

                    // An add-on that ends with no action drops its parents and its cached
                    // compatible list, so the next read recomputes the list without the old
                    // constraints.
                    if ((Action == InstallerAction.NoAction) && this.IsAddOn())
                    {
                        _parents.Clear();
                        _compatiblePackageList = null;
                    }

                    // SdkChanged is raised only after the whole selection has been applied, and
                    // only when the SDK compatibilities really changed.
                    if (wasSDK && SdkChanged != null)
                    {
                        SdkChanged();
                    }
                }
                catch (Exception)
                {
                    if (canRestore)
                    {
                        _settingVersion = false;
                        if ((oldVersion != ReleaseSelected) || (Action != oldAction))
                        {
                            ReleaseSelected = oldVersion;
                        }
                    }
                    throw;
                }
                finally
                {
                    _settingVersion = false;
                }
            }
        }

        public event Action SdkChanged;

        private void SetupAddOnsFor(InstallerAction action)
        {
            // Only the pass matching the current action runs.
            if (Action != action)
            {
                return;
            }
            foreach (var ao in AddOns)
            {
                switch (action)
                {
                    case InstallerAction.NoAction:
                        if (ao.ParentCount == 0)
                        {
                            ao.Action = action;
                        }
                        break;
                    case InstallerAction.Update:
                        // Update only changes add-ons whose selection the new parent release no
                        // longer offers; in unsafe mode they are cleared instead of locked to the
                        // installed release.
                        if (!AvailableAddOns.Contains(ao.ReleaseSelected))
                        {
                            // If it's installed, it will be locked to it's installation, if that's allowed.
                            if (ao.IsReleaseInstalled() && !IsUnsafe)
                            {
                                ao.Action = action;
                            }
                            else
                            {
                                // Otherwise, if we are unsafe, we need to set this going down our tree... we don't want it installed.
                                ao.Action = InstallerAction.NoAction;
                            }
                        }
                        break;
                    case InstallerAction.Dependency:
                        // Some AddOns are tied to IFamily's that are Dependencies.
                        // If we select an AddOn (by choosing to install parent), then that dependency
                        // currently IN NoAction mode shouldn't be redixed to be a dependency unless it was already a dependency..
                        if ((ao.Action == InstallerAction.Dependency) && !AvailableAddOns.Contains(ao.ReleaseSelected))
                        {
                            ao.Action = InstallerAction.Dependency;
                        }
                        break;
                    default:
                        if (ao.IsReleaseInstalled())
                        {
                            ao.Action = action;
                        }
                        break;
                }
            }
        }

        private void ClearAllAddOns()
        {
            foreach (var ao in AllAddOnFamilies)
            {
                // Add-ons still claimed by another parent keep their action.
                if (ao.ParentCount == 0)
                {
                    ao.Action = InstallerAction.NoAction;
                }
            }
        }

        private bool WillBeStillBeAround()
        {
            return
                (Action == InstallerAction.Update) ||
                (Action == InstallerAction.Reinstall) ||
                (Action == InstallerAction.Rollback) ||
                (Action == InstallerAction.Dependency) ||
                ((Action == InstallerAction.NoAction) && this.IsReleaseInstalled());
        }

        /// <summary>
        /// Runs only for SDK families. It returns true when the SDK choice changed compatibilities
        /// across the context, and false when nothing needed to change.
        /// </summary>
        private bool SetCompatibilitiesInternally(IRelease release)
        {
            // We need to filter down versions of software that are compatible with this, but aren't
            // compatible with each other (or the OS).  This code does the following:
            // 1.) Remove SDK IDs from _compatibleIds that are known to the new SDK.
            // 2.) Re-Add's the SDK to be _compatibleIds with the OS.
            // 3.) Adds releases to the "_compatibleIds" based upon the new SDK.
            if (!IsSDK)
            {
                return false;
            }
            // These snapshots let the catch block restore the old compatibility IDs, the
            // children's actions and the previously selected package.
            var oldChildrenIds = _compatibleIds.ToList();
            var childrenChanges = new Dictionary<IFamily, InstallerAction>();
            var oldPackage = _packageSelected;
            try
            {

                // If none of this family's releases are currently in the compatibility set, this
                // SDK is not the one in use and nothing is recomputed.
                if (!_compatibleIds.Intersect(ReleaseRefs).Any())
                {
                    return false;
                }
                // Choosing a release that is already in the compatibility set changes nothing.
                if (_compatibleIds.Contains(release.Id))
                {
                    return false;
                }
                // The IDs kept are those of other families. Each one that is incompatible both
                // ways with the new release is swapped for the lowest-Order release of the same
                // family that is compatible with it.
                var newCompatibleIDs = _compatibleIds.Except(ReleaseRefs).ToList();
                foreach (var id in newCompatibleIDs.Select(id => Context.Releases[id]).ToList())
                {
                    if (!id.IsCompatibleWith(release) && !release.IsCompatibleWith(id))
                    {
                        // need to find a new compatible version...'
                        // We do that by going through all releases in our current one's family in order,
                        // such that the first ones are the most "desireable", and choose the one that is
                        // compatible.  If there are no compatible releases, throw an error msg.
                        var bestCompatibleRelease = id.Family.Releases.OrderBy(r => r.Order).FirstOrDefault(r => r.IsCompatibleWith(release));
                        if (bestCompatibleRelease == null)
                        {
                            // There is no fallback here: if no release of a linked family can pair
                            // with the new SDK release, the whole selection fails.
                            throw new MugenException(String.Format("No releases for {0} are compatible with {1}.", id.Family.Name, release.Name));
                        }
                        // Replace our compatible 'i' with bestCompatibleRelease
                        newCompatibleIDs.Remove(id.Id);
                        newCompatibleIDs.Add(bestCompatibleRelease.Id);
                    }
                }

                // The new release is selected before the Reset calls below, so that the
                // recomputation sees the new SDK.
                SetPackageSelected(release);
                newCompatibleIDs.Add(release.Id);

                var setting = newCompatibleIDs;

                // This saves a "dictionary" of changed "Actions" in releases so we can revert
                // code that got re-compatible'd in SetPackageSelected and handle the scenario where
                // our software we're investigating is incompatible with the
                // environment.
                var state = new Dictionary<IFamily, InstallerAction>();
                // Actions are captured before the other families are reset, because Reset clears
                // them and childrenChanges records the values from before the reset.
                foreach (var f in Context.Families)
                {
                    state[f] = f.Action;
                }

                // Set the action on the SDK, which, potentially re-compatibilizes our environment
                // causing changes that we don't want:
                // 1.) Forcibly remove ourselves from any parents that we potentially just
                //     compatibilized. If we didn't do this, with a "Scope" of
                //     SDK == this group, we could find out that setting our action
                //     *causes* incompatibilities!  BLECH!
                // 2.) Restore our prior selected package so that recompatibilization of
                //     environments does not leave us with incompatible options.
                foreach (var f in Context.Families)
                {
                    if (f != this)
                    {
                        f.Reset();
                    }
                }

                // Note: We're not using the selected releases code here because we quite
                // specifically want to ignore *OTHER* the SDK *version* and rather calculate it using names, instead.
                // This means that you can upgrade across SDK versions, and Mugen will still work so long as the
                // version we're upgrading to has the names we need in the packages.
                ((Manifest)Context).SetSelectedReleases();
                ((Manifest)Context).SetSdkCompatibility(setting);

                // A plain selection of the installed release with no action stops here; the
                // families are already reset and nothing needs to be re-selected.
                if ((release.Action == InstallerAction.NoAction) && (release != RollbackRelease))
                {
                    return true;
                }

                // Each linked release is bound to its family before the compatibility pass below,
                // because that pass builds on these selections.
                foreach (var compatible in setting)
                {
                    // Bind each "new" version of software to its IRelease
                    // We need to do this *BEFORE* we recalculate versions because
                    // IFamily.ReleaseSelected will recalculate newly selected versions
                    // based upon what we had before...
                    var v = Context.Releases[compatible];
                    if (v.Family.ReleaseSelected != v)
                    {
                        v.Family.ReleaseSelected = v;
                    }
                }

                // We need to reset the current compatibility IFamily List...
                // Now, go through our selections, from children only to parents, and test their compatibility
                // with their parents in turn.
                var incompatibles = new List<IFamily>();
                var context = Context;
                // Families are visited in ascending DependencyDepth, so the ones with fewer
                // dependencies are settled before the ones that depend on them.
                foreach (var f in context.Families.OrderBy(f => ((Family)f).DependencyDepth))
                {
                    // First get the current selected IRelease.
                    // NOTE:  We currently use Family.ReleaseSelected.CompatibleReleases to test
                    // for installed versions of software with a compatibility mode of "None"
                    // (or no "SDK" cross compatibility test.)  This is
                    // better returning a version of software that is explicitly designed to work
                    // with an SDK that might not be in the tool chain.
                    if (f != this)
                    {
                        if (f.FamilyCompatible)
                        {
                            if (f.ReleaseInstalled != null)
                            {
                                if (!f.ReleaseInstalled.CurrentEnvironmentCompatible)
                                {
                                    // A failed update for one family is collected rather than
                                    // thrown, so all incompatible families are reported together.
                                    try
                                    {
                                        childrenChanges[f] = state[f];
                                        f.Action = InstallerAction.Update;
                                    }
                                    catch (Exception)
                                    {
                                        incompatibles.Add(f);
                                    }
                                }
                                else if (f.ReleaseSelected != null && !f.ReleaseSelected.CurrentEnvironmentCompatible)
                                {
                                    // Un-select our release because it is incompatible with the SDK.
                                    childrenChanges[f] = state[f];
                                    f.Action = InstallerAction.NoAction;
                                }
                                else if (f.ReleaseInstalled.IsCompatibilityOverridden && (IsSafe))
                                {
                                    // If all our compatible releases are overridden, just tell the developer.
                                    if (f.CompatibleReleases.All(cr => cr.IsCompatibilityOverridden))
                                    {
                                        incompatibles.Add(f);
                                    }
                                    else
                                    {
                                        // Otherwise choose the next best IRelease....
                                        if (f.Action != InstallerAction.Dependency)
                                        {
                                            try
                                            {
                                                childrenChanges[f] = state[f];
                                                f.Action = InstallerAction.Update;
                                            }
                                            catch (Exception)
                                            {
                                                incompatibles.Add(f);
                                            }
                                        }
                                    }
                                }
                                // NOTE:  We used to force Family.ReleaseSelected = Family.ReleaseInstalled here
                                // in situations where we could leave the releases in the dependency tree as they were
                                // previously.  However, this caused more problems than it solved as generally the "Actions"
                                // were still being set appropriately when the installed version was selected...
                                // HOWEVER, there are edge case scenarios where the Action was not set appropriately and this
                                // was necessary to get the ReleaseSelected back to normal so that we didn't cause problems.
                            }
                            else
                            {
                                // A family that was set to update before the reset is moved to its
                                // best new release, but only while the SDK itself is updating.
                                if (state[f] == InstallerAction.Update)
                                {
                                    if (release.Action == InstallerAction.Update)
                                    {
                                        childrenChanges[f] = state[f];
                                        // Make sure the version is always selected properly.
                                        // This temporarily suppresses SDK setting of selected release.
                                        var pkg = ((Family)f).GetBestReleaseToInstall();
                                        if (pkg != null)
                                        {
                                            // We don't bother setting the version of the SDK because
                                            // this is likely an IDE selection that would mess everything
                                            // up.
                                            if (!f.IsSDK)
                                            {
                                                // Don't just arbitrarily update the version of the component,
                                                // only set this IFamily to update if it will actually do
                                                // something...
                                                f.ReleaseSelected = pkg;
                                            }
                                        }
                                        else
                                        {
                                            f.Action = InstallerAction.NoAction;
                                        }
                                    }
                                }
                            }
                        }
                        else if ((f.ReleaseInstalled != null) && !f.ReleaseInstalled.CurrentEnvironmentCompatible &&
                            !f.ReleaseInstalled.IsGlobal)
                        {
                            // If we're not displaying the incompatible software, then anything that
                            // the IDE will "break" must be considered incompatible.
                            incompatibles.Add(f);
                        }
                        else
                        {
                            if (f.Action != InstallerAction.NoAction)
                            {
                                // This can result in Dependencies not having the right version
                                // IRelease selected if the SDK version is changed in the family
                                // in Action set in the member, meaning they will be marked as
                                // not compatible to tell the developer to reconcile the environment.)
                                // However, also blindly setting it back to NoAction will cause the
                                // existing selected version to be reset regardless of requirements.
                                // Therefore, we just won't set dependencies back to NoAction.
                                if (f.Action != InstallerAction.Dependency)
                                {
                                    f.Action = InstallerAction.NoAction;
                                }
                            }
                        }
                    }
                }

                // The exception lists every incompatible family found; the catch below undoes the
                // changes before it propagates.
                if (incompatibles.Any())
                {
                    throw new CompatibilityException(incompatibles);
                }
                return true;
            }
            catch (Exception)
            {
                // Now, re-compatibilize, and re-set our package to minimize the side effects.
                ((Manifest)Context).SetSdkCompatibility(oldChildrenIds);
                foreach (var action in childrenChanges)
                {
                    if (action.Value != InstallerAction.Dependency)
                    {
                        action.Key.Action = action.Value;
                    }
                }
                ((Release)release).Action = InstallerAction.NoAction;
                SetPackageSelected(oldPackage);
                throw;
            }
        }

        private void SetupDependencies()
        {
            foreach (var d in GetCurrentDependencies())
            {
                SetupDependency(d);
            }
        }

        /// <summary>
        /// Records this family as a parent of the dependency, pushes the dependency's current
        /// action so ResetDependencies can restore it, and then maps this family's action onto it,
        /// working down the tree.
        /// </summary>
        private void SetupDependency(IFamily dependentGroup)
        {
            // An add-on of this family is not treated as a dependency, to avoid a cycle between
            // parent and add-on.
            if (dependentGroup.IsAddOn() && ((Family)dependentGroup).AddOnParent == this)
            {
                return;
            }
            ((Family)dependentGroup).AddParent(this);
            ((Family)dependentGroup)._previousActions.Push(dependentGroup.Action);

            switch (Action)
            {
                case InstallerAction.Reinstall:
                    if (dependentGroup.IsReleaseInstalled())
                    {
                        // Reinstall spreads to a global dependency only when this family is global
                        // too.
                        if (IsGlobal || !dependentGroup.IsGlobal)
                        {
                            dependentGroup.Action = InstallerAction.Reinstall;
                        }
                    }
                    else
                    {
                        if (!dependentGroup.IsAddOn() || ((Family)dependentGroup).AddOnParent != this)
                        {
                            dependentGroup.Action = InstallerAction.Dependency;
                        }
                    }
                    break;
                case InstallerAction.Dependency:
                    if (!dependentGroup.IsReleaseInstalled() ||
                        !dependentGroup.CompatibleReleases.Any(p => p == dependentGroup.ReleaseInstalled))
                    {
                        dependentGroup.Action = InstallerAction.Dependency;
                    }
                    else
                    {
                        if (dependentGroup.Action != InstallerAction.Dependency)
                        {
                            dependentGroup.Action = InstallerAction.NoAction;
                        }
                    }
                    break;
                case InstallerAction.Update:
                    if (!dependentGroup.IsReleaseInstalled())
                    {
                        if (!dependentGroup.IsAddOn() || ((Family)dependentGroup).AddOnParent != this)
                        {
                            dependentGroup.Action = InstallerAction.Dependency;
                        }
                    }
                    else if (!dependentGroup.IsGlobal || this.IsGlobal)
                    {
                        if (!dependentGroup.ReleaseInstalled.IsCompatibilityOverridden &&
                            dependentGroup.CompatibleReleases.Any(p => p == dependentGroup.ReleaseInstalled))
                        {
                            // A dependency is left alone when its installed release already meets
                            // this selection. It is not set to NoAction while it is reinstalling
                            // under a reinstalling ancestor, which keeps it from being downgraded.
                            if (_packageSelected.AllDependenciesWithAddOnParents.Contains(dependentGroup.ReleaseInstalled))
                            {
                                // Force all packages up the tree that are in reinstall mode to not downgrade.
                                if (!((Family)dependentGroup).HasAncestorReinstall || dependentGroup.Action != InstallerAction.Reinstall)
                                {
                                    dependentGroup.Action = InstallerAction.NoAction;
                                }
                            }
                            else
                            {
                                dependentGroup.Action = InstallerAction.Dependency;
                            }
                        }
                        else
                        {
                            dependentGroup.Action = InstallerAction.Dependency;
                        }
                    }
                    break;
                case InstallerAction.Uninstall:
                    if (dependentGroup.IsReleaseInstalled())
                    {
                        if (dependentGroup.IsAddOn() && ((Family)dependentGroup).AddOnParent == this)
                        {
                            dependentGroup.Action = InstallerAction.Uninstall;
                        }
                    }
                    // Returns instead of breaking: an uninstall does not recurse further into the
                    // dependency tree.
                    return; // No need to propagate dependencies, everything should be uninstalled.
                case InstallerAction.NoAction:
                    if (IsDependent && !dependentGroup.IsReleaseInstalled())
                    {
                        dependentGroup.Action = InstallerAction.Dependency;
                    }
                    break;
            }
            ((Family)dependentGroup).SetupDependencies();
        }

        /// <summary>
        /// The reverse of SetupDependency. Add-ons are handled first; each dependency loses this
        /// parent and gets back the action pushed for it, but only once no parent is left.
        /// </summary>
        private void ResetDependencies(IEnumerable<IFamily> dependencies)
        {
            Func<IFamily, bool> dependencyOrder =
                (IFamily d) =>
                {
                    return d.IsAddOn();
                };

            dependencies = dependencies.OrderByDescending(dependencyOrder);
            foreach (var dependentGroup in dependencies)
            {
                // The dependency's own dependencies are read before its action is restored,
                // because restoring the action can change its selection.
                var nextDependencies = ((Family)dependentGroup).GetCurrentDependencies();

                // Remove the previous parent.
                var parentRemoved = ((Family)dependentGroup).RemoveParent(this);

                // Get the old action.
                var oldAction = ((Family)dependentGroup)._previousActions.Any() ? ((Family)dependentGroup)._previousActions.Pop() : InstallerAction.NoAction;

                if (!dependentGroup.IsDependent)
                {
                    if (
                        !dependentGroup.IsGlobal ||
                        (IsGlobal == dependentGroup.IsGlobal) ||
                        (dependentGroup.Action == InstallerAction.Dependency))
                    {
                        // Don't propagate add-ons if we're selecting an add-on but returning it other
                        // versions can become selected.
                        if (!dependentGroup.IsAddOn() ||
                             ((dependentGroup.Action != InstallerAction.Reinstall) &&
                              (dependentGroup.Action != InstallerAction.Update)) ||
                             ((dependentGroup.AddOnParent.Action != InstallerAction.Reinstall) &&
                              (dependentGroup.AddOnParent.Action != InstallerAction.Dependency)))
                        {
                            dependentGroup.Action = oldAction;
                        }
                    }
                }
                // Recursion happens only when this family really was a parent, so branches it
                // never claimed are left alone.
                if (parentRemoved)
                {
                    ((Family)dependentGroup).ResetDependencies(nextDependencies);
                }
            }
        }

        private IEnumerable<IFamily> GetCurrentDependencies()
        {
            if (ReleaseSelected == null)
            {
                return new List<IFamily>();
            }
            return GetDependencies(ReleaseSelected);
        }

        /// <summary>
        /// Gets a flattened unordered list of <code>IFamily</code> objects
        /// from which the <code>IRelease</code> depends.
        /// </summary>
        /// <param name="package">The <code>IRelease</code> whose dependencies are to be fetched.</param>
        /// <returns>A collection of <code>IFamily</code> objects.</returns>
        public IEnumerable<IFamily> GetDependencies(IRelease package)
        {
            // Only releases of this family are resolved; a release from another family gives an
            // empty result.
            if ((package == null) || !Releases.Any() || !Releases.Contains(package))
            {
                return Enumerable.Empty<IFamily>();
            }

            var deps = package.AllDependenciesWithAddOnParentsByFamily.ToList();

            // For an add-on of the current SDK, its parent family is added to the dependency list.
            if (package.Family.IsCurrentlySelectedSDK() && package.IsAddOn())
            {
                deps = deps.Union(new[] { package.AddOnParentFamily }).ToList();
            }
            return deps;
        }

        /// <summary>
        /// Returns the IRelease that is currently physically available on the system, or NULL if that IRelease is
        /// not installed.
        /// </summary>
        public IRelease ReleaseInstalled
        {
            // Will return the last release installed.
            get { return ReleasesInstalled.LastOrDefault(); }
        }

        /// <summary>
        /// Returns all installed releases for this family within the current environment, even if some are not compatible with eachother.
        /// </summary>
        public IList<IRelease> ReleasesInstalled
        {
            get
            {
                // Cached until Reset. Without an environment, only global families read the
                // recorder. The last entry is treated as the current install.
                if (_releasesInstalled == null)
                {
                    if (CurrentEnvironment == null)
                    {
                        if (IsGlobal && Recorder != null)
                        {
                            _releasesInstalled = Recorder.Releases.Where(r => r.Family.Id == Id).Select(r => Context.Releases[r.Id]).ToList();
                        }
                        else
                        {
                            _releasesInstalled = new List<IRelease>();
                        }
                    }
                    else
                    {
                        _releasesInstalled = ((EnvironmentInfo)CurrentEnvironment).InstalledReleasesWithRollback.Where(r => r.Family.Id == Id).Select(r => Context.Releases[r.Id]).ToList();
                    }
                }
                return _releasesInstalled;
            }
        }

        internal IRecorder Recorder { get; set; }

        /// <summary>
        /// When this IFamily is recorded as having a rollback available, this provides access to the previously recorded Release.
        /// When a stack has rollback available, package.Find().ReleaseInstalled provides the last recorded release
        /// (the version released before an update), whereas package.Find().RollbackRelease provides the second to last row
        /// (the version released before that.)
        /// This reliably always the second to last recorded release for the package, or NULL if there are not enough recorded
        /// releases to enable a rollback.
        /// </summary>
        public IRelease RollbackRelease
        {
            // Rollback needs at least two recorded ZARF installs and no UnRollbackable flag; it
            // targets the second-to-last one. For example, with [1.0, 1.1] recorded, 1.0 is the
            // rollback target.
            get
            {
                if (null == ReleaseInstalled || ReleaseInstalled.PackagingFormat != PackagingFormat.ZARF ||
                    ReleaseInstalled.Attributes.HasFlag(ReleaseAttributes.UnRollbackable) ||
                    ReleasesInstalled.Count <= 1)
                {
                    return null;
                }
                return ReleasesInstalled[ReleasesInstalled.Count - 2];
            }
        }

        /// <summary>
        /// This provides access to the last installed Release regardless of whether rollback is available.
        /// When a stack has rollback available, package.Find().ReleaseInstalled provides the last recorded release
        /// (the version released before an update), whereas package.Find().LastReleaseInstalled provides the latest
        /// installed Release.
        /// </summary>
        public IRelease LastReleaseInstalled
        {
            get
            {
                if (null == ReleaseInstalled || ReleaseInstalled.PackagingFormat != PackagingFormat.ZARF ||
                    ReleasesInstalled.Count <= 0)
                {
                    return null;
                }
                return ReleasesInstalled[ReleasesInstalled.Count - 1];
            }
        }

        /// <summary>
        /// This provides access to the last installed run. If nothing is installed yet, null is returned.
        /// </summary>
        public IRelease PreviousReleaseInstalled
        {
            get
            {
                if (null == ReleaseInstalled || ReleaseInstalled.PackagingFormat != PackagingFormat.ZARF ||
                    ReleasesInstalled.Count <= 1)
                {
                    return null;
                }
                return ReleasesInstalled[ReleasesInstalled.Count - 2];
            }
        }

        /// <summary>
        /// Gets the number of dependents of the <code>IFamily</code> instance.
        /// </summary>
        public int ParentCount
        {
            get { return _parents.Count; }
        }

        /// <summary>
        /// The list of versions available for this product.  Are sorted by ServerVersion, descending.
        /// Uses Reinstall instead of Update if Update is the latest selected version of the product.
        /// </summary>
        public IList<IRelease> ReleaseVersions
        {
            // Returns the choices offered for this family: an optional "none", the compatible
            // versions, the installed release, and then the Reinstall, Rollback and Uninstall
            // markers that apply. An add-on whose parent is being uninstalled offers only
            // Uninstall.
            get
            {
                if (_compatiblePackageList == null)
                {
                    FilterCompatiblePackages();
                }
                if (_compatiblePackageList == null || _compatiblePackageList.Count == 0)
                {
                    // With no compatible releases, a list is still built only for a global family
                    // that is recorder-only and still installed.
                    if (!IsGlobal || !RecorderOnly || String.IsNullOrEmpty(VersionInstalled))
                    {
                        return new List<IRelease>();
                    }
                }

                var copy = new List<IRelease>();
                if (this.IsAddOn() && AddOnParent != null &&
                    (AddOnParent.Action == InstallerAction.Uninstall))
                {
                    copy.Add(Release.Uninstall);
                    return copy;
                }

                // "None" is offered only when nothing is installed, the family is not held as a
                // dependency, and it is not the selected SDK.
                if ((Action != InstallerAction.Dependency) && (String.IsNullOrEmpty(VersionInstalled)) && (!IsCurrentlySelectedSDK()))
                {
                    copy.Add(Release.None);
                }

                lock (_syncLock)
                {
                    if (Context is Manifest)
                    {
                        // A required component offers just one version, the first compatible one.
                        if (this.IsNDIRequiredComponent())
                        {
                            // If we're fetching this for the first time, we've probably already done the "difficult" release.., so we'll just return the first package compatible.
                            if (_compatiblePackageList.Any())
                            {
                                copy.Add(_compatiblePackageList.FirstOrDefault());
                            }
                        }
                        else
                        {
                            _compatiblePackageList.ForEach(item => copy.Add(item));
                        }
                    }

                    if ((ReleaseInstalled != null) && (!copy.Contains(ReleaseInstalled)))
                    {
                        copy.Add(ReleaseInstalled);
                    }
                }

                if (Context is Manifest)
                {
                    if ((!String.IsNullOrEmpty(VersionInstalled)) && (!RecorderOnly) && (Action != InstallerAction.Dependency))
                    {
                        // We want to make sure users can always fix blank files/missing deps with reinstall, and we
                        // want to make sure users can always repair an SDK...
                        if (!IsSDK || (IsSDK && ReleaseInstalled != null && ReleaseInstalled.PackagingFormat == PackagingFormat.ZARF))
                        {
                            if (ReleaseInstalled != null)
                            {
                                // It's possible that the user cannot reinstall because the installed version is not selected,
                                // due to a new version being compatible that is higher than the current version.
                                if (!ReleaseInstalled.RecorderOnly && ReleaseInstalled.CurrentEnvironmentCompatible)
                                {
                                    // In unsafe mode reinstall is offered even when compatibility
                                    // is overridden.
                                    if (IsUnsafe)
                                    {
                                        copy.Add(Release.Reinstall);
                                    }
                                    else if ((IsSafe) && (!ReleaseInstalled.IsCompatibilityOverridden))
                                    {
                                        copy.Add(Release.Reinstall);
                                    }
                                }
                            }
                        }
                    }
                    if (CanRollback())
                    {
                        copy.Add(Release.Rollback);
                    }
                }

                if (CanUninstallInstalledPackage())
                {
                    copy.Add(Release.Uninstall);
                }
                return copy;
            }
        }

        public IList<IRelease> CompatibleReleases
        {
            get
            {
                if (_compatiblePackageList == null)
                {
                    FilterCompatiblePackages();
                }
                if (_compatiblePackageList == null || _compatiblePackageList.Count == 0)
                {
                    return new List<IRelease>();
                }
                return _compatiblePackageList;
            }
        }

        /// <summary>
        /// This is the latest version that is compatible with the current system.
        /// </summary>
        public IRelease LatestRelease
        {
            // With nothing installed, this is the first compatible release. With a release
            // installed, SemVer SDKs are limited to the same major.minor; for example, with 2.3.1
            // installed, 2.3.5 qualifies and 2.4.0 does not.
            get
            {
                IRelease result = null;
                lock (_syncLock)
                {
                    if (_compatiblePackageList == null)
                    {
                        FilterCompatiblePackages();
                    }
                    if ((_compatiblePackageList != null) && (_compatiblePackageList.Count != 0))
                    {
                        if (!this.IsReleaseInstalled())
                        {
                            result = _compatiblePackageList[0];
                        }
                        else
                        {
                            var packages = _compatiblePackageList.ToList();
                            if (this.SupportsSemVer() && (!this.IsNDIComponent()) && IsSDK)
                            {
                                // If this is the SDK, only releases with the installed major and minor version
                                // are considered.
                                var currentVersion = Cyletec.NDI.Utilities.SemVer.Version.Parse(ReleaseInstalled.Version);
                                packages = packages.Where(r =>
                                    {
                                        var v = Cyletec.NDI.Utilities.SemVer.Version.Parse(r.Version);
                                        return (v.GetMajorVersion() == currentVersion.GetMajorVersion()) && (v.GetMinorVersion() == currentVersion.GetMinorVersion());
                                    }).ToList();
                            }
                            result = ReleaseInstalled;
                            List<IRelease> languageRestrictedPackages;
                            // When the installed release has locales, the first release sharing a
                            // locale, or having none, wins. Otherwise the installed release is
                            // kept and the Order rule below is skipped.
                            if (ReleaseInstalled.Locales.Any())
                            {
                                languageRestrictedPackages =
                                    packages.Where(p => !p.Locales.Any() || p.Locales.Intersect(ReleaseInstalled.Locales).Any()).ToList();
                                if (languageRestrictedPackages.Any())
                                {
                                    result = languageRestrictedPackages[0];
                                }
                                return result;
                            }
                            // Releases flagged as an already-installed incompatible version are
                            // passed over, and the lowest Order wins.
                            var compatiblePackages = packages.Where(r => r.CompatibilityOverrideReason != OverrideReason.IncompatibleVersionAlreadyInstalled);
                            if (compatiblePackages.Any())
                            {
                                // ReSharper disable once PossibleMultipleEnumeration
                                result = compatiblePackages.OrderBy(r => r.Order).First();
                            }
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Used by the Store to store the reference
        /// to a package version of this family.
        /// </summary>
        public void AddPackageRef(Guid pkgref)
        {
            lock (_syncLock)
            {
                // Move the check here to insure that
                // no dupe entries enter the package refs.
                if ((pkgref != Guid.Empty) && !ReleaseRefs.Contains(pkgref))
                {
                    ReleaseRefs.Add(pkgref);
                }
            }
        }

        /// <summary>
        /// Resets all version
        /// and action values for the <see cref="T:Cyletec.Mugen.Family" />.
        /// </summary>
        public void Reset(bool cleanCompatibilities = true)
        {
            // Clears the cached state. By default it also clears the compatibility of linked
            // releases, so a family left from a failed SDK change does not keep stale links.
            lock (_syncLock)
            {
                if (cleanCompatibilities)
                {
                    if (_compatibleIds != null)
                    {
                        // Basically, handle a CompatibilityException where there are 5 "things".  Pkg 1 and the SDK, Pkg2 and the sdk,etc.
                        // We need to clear the cached produce IDs so that the selected package isn't incorrectly handled for all 5
                        // Packages.
                        foreach (var id in _compatibleIds)
                        {
                            if (Context.Releases.ContainsKey(id))
                            {
                                setInstallerPackageCompatibility(Context.Releases[id], Enumerable.Empty<Guid>().ToList());
                            }
                        }
                    }

                    _compatiblePackageList = null;
                    _compatibleIds.Clear();
                }
                if (ReleaseRefs.Any() && Context != null)
                {
                    ReleaseRefs.ForEach(id =>
                    {
                        IRelease p = null;
                        if (Context.Releases.TryGetById(id, out p))
                        {
                            ((Release)p).ClearCachedDependencyCalculations();
                            ((Release)p).Action = InstallerAction.NoAction;
                        }
                    });
                }
                _previousActions.Clear();
                _addOnParent = null;
                _addOnParentFound = false;
                _parents.Clear();
                _releasesInstalled = null;
                // Selection goes back to the installed release, set directly without the
                // ReleaseSelected setter, so nothing propagates.
                _packageSelected = ReleaseInstalled;
                _experienceRelease = null;
                _releases = null;
            }
        }

        public void SetUnityLocale()
        {
            if (this.IsUnityToolset() && Context != null)
            {
                // Takes the first locale of the installed SDK; nothing changes if the SDK is
                // missing or has no locale.
                var sdk = Context.Families.FirstOrDefault(f => f.Name == CyletecSDKName);
                if (sdk != null)
                {
                    if (sdk.ReleaseInstalled != null)
                    {
                        if (sdk.ReleaseInstalled.Locales.Any())
                        {
                            UnityLocale = sdk.ReleaseInstalled.Locales.First().TwoLetterISOLanguageName;
                        }
                    }
                }
            }
        }

        private bool CanRollback()
        {
            return RollbackRelease != null;
        }

        /// <summary>
        /// Uninstall is refused for required components, non-global SDKs, and global releases
        /// referenced by an environment. Other families can be uninstalled only when the installed
        /// release is ZARF.
        /// </summary>
        private bool CanUninstallInstalledPackage()
        {
            if (String.IsNullOrEmpty(VersionInstalled))
            {
                return false;
            }
            // We can't allow folks to figure out how to uninstall the manifest file or the EULA...
            if (this.IsNDIRequiredComponent())
            {
                return false;
            }
            if (this.IsSDK && !Global)
            {
                return false;
            }
            if (IsGlobal)
            {
                // Cannot uninstall product versions that are part of an environment.
                if (Context.Environments.Any(e => e.SdkIds.Contains(this.ReleaseInstalled.Id)))
                {
                    return false;
                }
                return true;
            }
            // Only packages installed with a format of _binary can be uninstalled (for now)
            // via Mugin (if you want to exec the uninstaller some other way you can.)
            if (ReleaseInstalled != null && ReleaseInstalled.PackagingFormat == PackagingFormat.ZARF)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This performs much of the filtering resulting in the compatible package
        /// list from the Releases member, above.  The IRelease list is
        /// ordered by Release.  That is, all explicitly compatible releases are first,
        /// sorted in reverse Order, followed by incompatible releases sorted in Order.
        /// </summary>
        internal void FilterCompatiblePackagesEx()
        {
            // Builds the list from scratch. An empty compatibility set means no SDK is chosen, so
            // every release counts as compatible.
            _compatiblePackageList = new List<IRelease>();
            var isEmpty = !_compatibleIds.Any();
            foreach (var pkg in Releases)
            {
                // Are we on a recorder?
                if (!(Context is Recorder) || pkg.Family != null)
                {

                    // Releases marked by IsNDIComponent bypass SDK filtering and are always
                    // compatible.
                    if (!this.IsNDIComponent())
                    {
                        // Filter this IRelease in or out of the list of compatible versions
                        // based upon the state of the SDK that we've
                        // been given (or not given).
                        setInstallerPackageCompatibility(pkg, _compatibleIds);
                        if (isEmpty || pkg.CurrentEnvironmentCompatible)
                        {
                            _compatiblePackageList.Add(pkg);
                        }
                    }
                    else
                    {
                        ((Release)pkg).CurrentEnvironmentCompatible = true;
                        _compatiblePackageList.Add(pkg);
                    }
                }
                else
                {
                    // Always show a recorder package...
                    ((Release)pkg).CurrentEnvironmentCompatible = true;
                }
            }
            // When this SDK is in use and all its SDK releases are ZARF, releases that were
            // filtered out are added back, except recorder-only ones. This keeps the other
            // installed SDK versions available.
            var usingSDK = IsSDK && (_compatibleIds.Intersect(ReleaseRefs.ToList()).Any());

            var allOld = Releases.Where(p => p.IsSDK).All(p => p.PackagingFormat == PackagingFormat.ZARF);
            foreach (var pkg in Releases.Where(pkg => !_compatiblePackageList.Contains(pkg) && usingSDK && allOld && !pkg.RecorderOnly))
            {
                _compatiblePackageList.Add(pkg);
            }
            // Order matters: sort first, then narrow to the product, then to the Unity locale. The
            // product and locale steps keep the sort order.
            SetCompatiblePackageListOrder();
            FilterProductPackages();
            FilterForUnityLocale();
        }

        /// <summary>
        /// If the "environment" is set such that certain IDs are compatible with a package,
        /// this internal-only project is used to calculate the list of packages that are available
        /// given a selected "environment."
        /// NOTE:  The release list is already ordered in the SetCompatiblePackageListOrder
        /// function.
        /// </summary>
        internal void FilterEnvironmentSensitivePackages(IEnumerable<IRelease> selectedReleases = null)
        {
            // An empty list has nothing to narrow, and parent or add-on filtering could not add
            // releases.
            if (_compatiblePackageList.Count == 0)
            {
                return;
            }

            FilterDependentPackages(selectedReleases);
            FilterAddOnPackages();
        }

        private void FilterForUnityLocale()
        {
            if (_compatibleIds.Count > 0)
            {
                // The first compatibility ID is taken as the SDK release that decides the Unity
                // locale.
                var sdk = Context.Releases[_compatibleIds[0]].Family;
                if (sdk.IsUnityToolset())
                {
                    if (!string.IsNullOrEmpty(sdk.UnityLocale))
                    {
                        _compatiblePackageList.RemoveAll(r => !r.HasLocale(sdk.UnityLocale));
                    }
                }
            }
        }

        /// <summary>
        /// This is the complex method that determines what IRelease's are compatible with the currentlyselected
        /// tool-chain and test suites.
        /// </summary>
        private void FilterCompatiblePackages(IEnumerable<IRelease> selectedReleases = null)
        {
            // Both filtering passes run under one lock, so no reader sees a list that is only
            // partly filtered.
            lock (_syncLock)
            {
                FilterCompatiblePackagesEx();
                FilterEnvironmentSensitivePackages(selectedReleases);
            }
        }

        /// <summary>
        /// This sorts the packages in a "display order."
        /// Non-recorder releases come first, followed by recorder releases, each group ordered by Order.
        /// </summary>
        private void SetCompatiblePackageListOrder()
        {
            if (_compatiblePackageList.Count > 0)
            {
                _compatiblePackageList = _compatiblePackageList
                    .OrderBy(r => r.RecorderOnly)
                    .ThenBy(r => r.Order)
                    .ToList();
            }
        }

        private void setInstallerPackageCompatibility(IRelease pkg, List<Guid> compatibilityIds)
        {
            pkg.SetEnvironmentCompatibilities(compatibilityIds);
        }

        /// <summary>
        /// A method to clone this <see cref="IFamily" />.  Clones will only reference any currently selected actions
        /// on this package.
        /// </summary>
        public virtual IFamily Clone()
        {
            Family package = new Family();
            CloneInternal(package);
            return package;
        }

        protected void CloneInternal(Family family)
        {
            family.Id = this.Id;
            family.Description = Description;
            family.Name = Name;
            family.Order = Order;
            family.ServerVersion = ServerVersion;
            family.ReleaseRefs = new HashSet<Guid>(ReleaseRefs);
            family.OptionRefs = new HashSet<Guid>(OptionRefs);
            family.Attributes = this.Attributes;
        }

        /// <summary>
        /// Any change of parents invalidates the cached compatible list, because parents'
        /// selections filter it.
        /// </summary>
        private void AddParent(IFamily package)
        {
            lock (_syncLock)
            {
                _parents.Add(package);
                _compatiblePackageList = null;
            }
        }

        private bool RemoveParent(IFamily package)
        {
            lock (_syncLock)
            {
                var result = _parents.Remove(package);
                _compatiblePackageList = null;
                return result;
            }
        }

        /// <summary>
        /// Determines whether the Release should be installed regardless of conflicts.
        /// </summary>
        public MegazarfMode MegazarfMode
        {
            get
            {
                return ApplicationState.GlobalMegazarfMode;
            }
        }

        public bool IsUnsafe
        {
            get
            {
                if (ApplicationState.GlobalSettings == null)
                {
                    return false;
                }
                return ApplicationState.IsUnsafe;
            }
        }

        public bool IsSafe
        {
            get { return !IsUnsafe; }
        }

        private void FilterDependentPackages(IEnumerable<IRelease> selectedReleases = null)
        {
            lock (_syncLock)
            {
                ClearDependencyOverrideReasons();

                // 1.)  Eliminate from the list packages that are not compatible with our dependants.
                FilterAvailableDependenciesBasedOnParentSelections();

                // 2.)  Go through all the things we're currently installing/updating, and remove
                // packages that are not compatible with them.
                FilterDependenciesBasedOnOtherSelections(selectedReleases);
            }
        }

        private void ClearDependencyOverrideReasons()
        {
            foreach (var pkg in _compatiblePackageList)
            {
                ((Release) pkg).DependencyOverrideReason = OverrideReason.None;
            }
        }

        /// <summary>
        /// A release that some other selection's dependency graph does not accept is dropped in
        /// safe mode. It is kept but flagged when it is installed, or when unsafe mode is on. SDK
        /// releases are never dropped by this test.
        /// </summary>
        private void FilterDependenciesBasedOnOtherSelections(IEnumerable<IRelease> selectedReleases = null)
        {
            if (selectedReleases == null)
            {
                selectedReleases = ((Manifest)Context).SelectedReleases;
            }
            var isUnsafe = IsUnsafe;
            foreach (var sp in selectedReleases)
            {
                if (sp.AllDependencyFamilies.Contains(this))
                {
                    // Iterate over a copy so that _compatiblePackageList can be
                    // changed safely inside the loop.
                    foreach (var p in _compatiblePackageList.ToList())
                    {
                        // If the selected package is not compatible with this package,
                        // then eliminate this package from the list.
                        if (!sp.AllDependencies.Contains(p))
                        {
                            // Can't eliminate the SDK using this test...
                            if (!p.IsSDK)
                            {
                                if (isUnsafe)
                                {
                                    ((Release)p).DependencyOverrideReason = OverrideReason.UnsafeModeEnabled;
                                }
                                else
                                {
                                    if (!p.InstallationRecorded)
                                    {
                                        _compatiblePackageList.Remove(p);
                                    }
                                    else
                                    {
                                        ((Release) p).CompatibilityOverrideReason = OverrideReason.UnsafeModeEnabled;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as for other selections, applied to each parent's selected release, add-on
        /// parents included.
        /// </summary>
        private void FilterAvailableDependenciesBasedOnParentSelections()
        {
            // Step 1.) Filter based upon our dependants.
            foreach (var selectedParentPackage in _parents.Select(p => p.ReleaseSelected))
            {
                if (selectedParentPackage != null)
                {
                    var requirements = selectedParentPackage.AllDependenciesWithAddOnParents;

                    foreach (var p in _compatiblePackageList.ToList())
                    {
                        // If the selected package is not compatible with this package,
                        // then eliminate this package from the list.
                        if (!requirements.Contains(p))
                        {
                            if (IsUnsafe)
                            {
                                ((Release)p).DependencyOverrideReason = OverrideReason.UnsafeModeEnabled;
                            }
                            else
                            {
                                if (!p.InstallationRecorded)
                                {
                                    _compatiblePackageList.Remove(p);
                                }
                                else
                                {
                                    ((Release)p).CompatibilityOverrideReason = OverrideReason.UnsafeModeEnabled;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void FilterAddOnPackages()
        {
            if (!this.IsAddOn() || (AddOnParent == null))
            {
                return;
            }
            // When the parent offers no add-ons, only the installed release is listed, flagged as
            // already installed, so it can still be restored.
            if (!AddOnParent.AvailableAddOns.Any())
            {
                _compatiblePackageList = new List<IRelease>();
                if (ReleaseInstalled != null)
                {
                    // We can always restore the already installed version...
                    if (!_compatiblePackageList.Contains(ReleaseInstalled))
                    {
                        _compatiblePackageList.Add(ReleaseInstalled);
                        ((Release)ReleaseInstalled).DependencyOverrideReason = OverrideReason.IncompatibleVersionAlreadyInstalled;
                    }
                }
                return;
            }

            if (IsSafe)
            {
                // In safe mode the list is narrowed to the add-ons the parent currently offers,
                // with the installed release always kept; in unsafe mode nothing is removed and
                // extra releases are only flagged.
                _compatiblePackageList = _compatiblePackageList.Intersect(AddOnParent.AvailableAddOns).ToList();
                if (ReleaseInstalled != null)
                {
                    if (!(_compatiblePackageList.Contains(ReleaseInstalled)))
                    {
                        _compatiblePackageList.Add(ReleaseInstalled);
                        ((Release)ReleaseInstalled).DependencyOverrideReason = OverrideReason.IncompatibleVersionAlreadyInstalled;
                    }
                }
            }
            else
            {
                foreach (var pkg in _compatiblePackageList.Except(AddOnParent.AvailableAddOns))
                {
                    ((Release)pkg).DependencyOverrideReason = OverrideReason.UnsafeModeEnabled;
                }
            }
            // Override flags are passed down from the parent's selection without replacing a
            // reason that is already set.
            if (AddOnParent.ReleaseSelected.IsDependencyOverriden)
            {
                foreach (var pkg in _compatiblePackageList)
                {
                    if (pkg.DependencyOverrideReason == OverrideReason.None)
                    {
                        ((Release)pkg).DependencyOverrideReason = OverrideReason.ParentIsOverridden;
                    }
                }
            }
            if (AddOnParent.ReleaseSelected.IsCompatibilityOverridden)
            {
                foreach (var pkg in _compatiblePackageList)
                {
                    if (pkg.CompatibilityOverrideReason == OverrideReason.None)
                    {
                        ((Release)pkg).DependencyOverrideReason = OverrideReason.ParentIsOverridden;
                    }
                }
            }
        }

        private void FilterProductPackages()
        {
            var product = CurrentEnvironment?.Product;

            if (product == null || product == ProductExtensions.StandardProduct)
            {
                return;
            }

            var pkgsForProduct = _compatiblePackageList.Intersect(product.Releases).ToList();
            // The list is replaced only when the product actually removes releases; the installed
            // release is always added back with an override reason.
            if (pkgsForProduct.Count < _compatiblePackageList.Count)
            {
                _compatiblePackageList = pkgsForProduct;
            }
            if (ReleaseInstalled != null)
            {
                // We can always restore the already installed version...
                if (!_compatiblePackageList.Contains(ReleaseInstalled))
                {
                    _compatiblePackageList.Add(ReleaseInstalled);
                    ((Release)ReleaseInstalled).CompatibilityOverrideReason = OverrideReason.IncompatibleVersionAlreadyInstalled;
                }
            }
        }

        public IRelease GetBestReleaseToInstall()
        {
            return GetBestReleasesToInstall().FirstOrDefault();
        }

        /// <summary>
        /// Without parent selections this keeps the whole list. Otherwise the order of preference
        /// is: the current selection if it is still allowed, then the installed release, then
        /// matching pre-release status, then releases without a compatibility override, then
        /// ascending Order.
        /// </summary>
        public IEnumerable<IRelease> GetBestReleasesToInstall()
        {
            lock (_syncLock)
            {

                if (_compatiblePackageList == null)
                {
                    FilterCompatiblePackages();
                }
                var compatiblePackages = _compatiblePackageList.ToList();
                // In safe mode each parent's selection narrows the list, so only releases that
                // every parent's selection accepts remain.
                if (IsSafe)
                {
                    // Restrict to versions of dependent software the CT can support
                    foreach (var p in _parents.Select(p => p.ReleaseSelected).ToList())
                    {
                        if (p != null)
                        {
                            // The index only advances when nothing is removed, so removing an
                            // element does not skip the one after it.
                            for (var i = 0; i < compatiblePackages.Count;)
                            {
                                var o = compatiblePackages[i];
                                if (!p.AllDependenciesWithAddOnParents.Contains(o))
                                {
                                    compatiblePackages.RemoveAt(i);
                                }
                                else
                                {
                                    i++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // "Ignore failing environmental constraints"
                    // Restrict to versions of dependent software only if the dependencies are fulfilled.
                    // Yes, this is weird behavior.  It's "lefty mode"...
                    for (var i = 0; i < compatiblePackages.Count; )
                    {
                        var conflicted = false;
                        foreach (var p in _parents.Select(p => p.ReleaseSelected).ToList())
                        {
                            if (p != null)
                            {
                                var o = compatiblePackages[i];
                                if (p.AllDependenciesWithAddOnParents.Contains(o))
                                {
                                    conflicted = true;
                                    break;
                                }
                            }
                        }
                        if (!conflicted)
                        {
                            compatiblePackages.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                    if (!compatiblePackages.Any())
                    {
                        // Return to just assuming that all versions are ok.
                        compatiblePackages = _compatiblePackageList.ToList();
                    }
                }

                if (_packageSelected != null && compatiblePackages.Contains(_packageSelected) &&
                    !_packageSelected.IsCompatibilityOverridden && !_packageSelected.IsDependencyOverriden)
                {
                    return _packageSelected.AsEnumerable();
                }
                if (ReleaseInstalled != null && compatiblePackages.Contains(ReleaseInstalled) &&
                    !ReleaseInstalled.IsCompatibilityOverridden && !ReleaseInstalled.IsDependencyOverriden)
                {
                    return ReleaseInstalled.AsEnumerable();
                }
                // The pre-release build of the current SDK selection is preferred; for example,
                // with a beta SDK, beta releases are ranked before stable ones.
                var preRelease = _compatibleIds.Select(id => Context.Releases[id]).GetBuildPreRelease();

                // Looking through compatible packages, choose the best non-experimental package that is
                // compatible.
                return compatiblePackages.OrderByDescending(r => r.GetBuildPreRelease() == preRelease)
                    .ThenByDescending(r => !r.IsCompatibilityOverridden)
                    .ThenBy(r => r.Order).ToList();
            }
        }

        public IRelease GetReleaseByVersion(string version)
        {
            // Only versions in the filtered compatible list are found; no filtering is triggered
            // here.
            if (_compatiblePackageList == null || _compatiblePackageList.Count == 0)
            {
                return null;
            }

            return _compatiblePackageList.FirstOrDefault(r => r.Version == version);
        }

        public bool IsGlobal
        {
            get
            {
                return Releases.Any(r => r.IsGlobal);
            }
        }

        public bool IsDeprecated
        {
            get { return RecorderOnly; }
        }

        public IEnumerable<Cyletec.NDI.Common.Models.IRelease> GetReleases()
        {
            return Releases;
        }

        public string InstallDirectory
        {
            get { return String.Empty; }
        }

        public string GetName(string locale)
        {
            return this.Name;
        }

        public string GetDescription(string locale)
        {
            return this.Description;
        }

        public string GetEULA(string locale)
        {
            return EULA;
        }

        public Guid Guid
        {
            get { return this.Id; }
        }

        public IEnumerable<Cyletec.NDI.Common.Models.IOption> GetOptions()
        {
            return this.Options;
        }

        public int DependencyDepth
        {
            get
            {
                if ((ReleaseSelected != null) && (ReleaseSelected != Release.None))
                {
                    return ((Release)ReleaseSelected).DependencyDepth;
                }
                // With nothing selected, the deepest release is used; Max throws if the family has
                // no releases.
                return Releases.Max(r => ((Release)r).DependencyDepth);
            }
        }

        public IEnvironmentInfo CurrentEnvironment
        {
            get { return _currentEnvironment; }
            internal set { _currentEnvironment = value; }
        }

        public bool IsUnity
        {
            get
            {
                if (!_isUnity.HasValue)
                {
                    _isUnity = Options.Any(o => o.Name == "Unity" && o.Category.Id == Constants.Categories.Sandbox);
                }
                return _isUnity.Value;
            }
        }

        /// <summary>
        /// For Unity, gets or sets the two letter language ISO value, such as "en",
        /// that the CyletecSDK added to the project.
        /// </summary>
        public string UnityLocale
        {
            get { return _unityLocale; }

            // Only Unity toolsets accept a locale. It is matched case-insensitively against the
            // locales of the linked SDK releases; an empty value clears it.
            set
            {
                if (!this.IsUnityToolset())
                {
                    throw new Exception("UnityLocale can only be set on Unity.");
                }

                if (!String.IsNullOrEmpty(value))
                {

                    var v = value.ToLowerInvariant();
                    var languages =
                        (ReleaseSelected == null ? Releases : ReleaseSelected.AsEnumerable())
                    .SelectMany(r => r.CompatibleReleases)
                    .Where(r => r.Family.Name == CyletecSDKName)
                    .SelectMany(r => r.Locales)
                    .Select(l => l.TwoLetterISOLanguageName)
                    .Distinct();

                    if (languages.Any())
                    {
                        if (!languages.Contains(v))
                        {
                            throw new Exception(String.Format("'{0}' is not a valid value for UnityLocale.  Must be {1}.", value, String.Join(",", languages)));
                        }
                    }
                }
                _unityLocale = value;
            }
        }
    }
}
