using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common;
using static Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities.Extensions;
using Cyletec.NDI.Utilities.SemVer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SemVer = Cyletec.NDI.Utilities.SemVer;


namespace Cyletec.Mugen
{
    /// <summary>
    /// A Group of Targeted Releases
    /// </summary>
    [DebuggerDisplay("{Name} - {Id}")]
    public class Family : IFamily
    {
        #region Constants

        /// <summary>
        /// The string for CyletecSDKName.
        /// </summary>
        public const string CyletecSDKName = "CyletecSDK";

        #endregion

        #region Fields

        /// <summary>
        /// Handles users state
        /// </summary>
        private readonly IApplicationContext _applicationState;

        /// <summary>
        /// Variable helping to determine whether or not the Family is a global family or not.
        /// </summary>
        private bool? _global = null;

        /// <summary>
        /// Variable helping to determine whether or not the family is an experience release or not.
        /// </summary>
        private bool? _experienceRelease = null;

        /// <summary>
        /// Synchronization lock for multi-threaded environments
        /// </summary>
        private readonly object _syncLock = new object();

        /// <summary>
        /// The _compatible ids
        /// </summary>
        private List<Guid> _compatibleIds;

        /// <summary>
        /// The _parents
        /// </summary>
        private readonly List<IFamily> _parents = new List<IFamily>();

        /// <summary>
        /// The _platform ids
        /// </summary>
        private IEnumerable<Guid> _platformIds = new List<Guid>();

        /// <summary>
        /// The _previous actions
        /// </summary>
        private readonly Stack<InstallerAction> _previousActions = new Stack<InstallerAction>();

        private List<IRelease> _compatiblePackageList = null;

        /// <summary>
        /// The _package selected
        /// </summary>
        private IRelease _packageSelected = null;

        /// <summary>
        /// The _releases
        /// </summary>
        private IEnumerable<IRelease> _releases;

        /// <summary>
        /// The _releases installed
        /// </summary>
        private IList<IRelease> _releasesInstalled;

        private bool _settingAction;

        /// <summary>
        /// The _setting version
        /// </summary>
        private bool _settingVersion;

        /// <summary>
        /// The _environment
        /// </summary>
        private IEnvironmentInfo _currentEnvironment;

        private string _unityLocale;
        private bool? _isUnity;
        private bool? _isBezelEngine;
        private bool? _isSystemUpdater;

        private bool _addOnParentFound;
        private IFamily _addOnParent;

        /// <summary>
        /// The _dependency depth
        /// </summary>
        private int? _dependencyDepth = null;

        /// <summary>
        /// The _recorder
        /// </summary>
        private IRecorder _recorder;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Family" /> class.
        /// </summary>
        /// <param name="applicationState">State of the application.</param>
        public Family(IApplicationContext applicationState)
            : base()
        {
            ReleaseRefs = new HashSet<Guid>();
            OptionRefs = new HashSet<Guid>();
            _compatibleIds = new List<Guid>();
            _platformIds = new List<Guid>();

            _applicationState = applicationState;
        }

        public override string ToString()
        {
            return $"{Name} - {Id.ToString()}";
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when [SDK changed].
        /// </summary>
        public event Action SdkChanged;

        #endregion

        #region Properties

        #region Public Properties

        /// <summary>
        /// Gets the add ons.
        /// </summary>
        /// <value>The add ons.</value>
        public IEnumerable<IFamily> AddOns => AvailableAddOns.Select(r => r.Family).Distinct();

        public IFamily AddOnParent
        {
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
        /// Gets the available add ons.
        /// </summary>
        /// <value>The available add ons.</value>
        public IEnumerable<IRelease> AvailableAddOns
        {
            get
            {
                var release = (Action == InstallerAction.Rollback) ? RollbackRelease : ReleaseSelected;
                if ((release == null) || this.IsAddOn())
                {
                    return Enumerable.Empty<IRelease>();
                }

                return release.AddOns.Where(r => r.CurrentEnvironmentCompatible);
            }
        }

        /// <summary>
        /// Gets all add ons.
        /// </summary>
        /// <value>All add ons.</value>
        public IEnumerable<IRelease> AllAddOns
        {
            get
            {
                if (this.IsAddOn())
                {
                    return Enumerable.Empty<IRelease>();
                }

                return Releases.SelectMany(r => r.AddOns).Distinct()
                               .Where(r => r.CurrentEnvironmentCompatible);
            }
        }

        /// <summary>
        /// Gets all add on families.
        /// </summary>
        /// <value>All add on families.</value>
        public IEnumerable<IFamily> AllAddOnFamilies => AllAddOns.Select(ao => ao.Family).Distinct();

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>The context.</value>
        internal MugenContextBase Context { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [recorder only].
        /// </summary>
        /// <value><c>true</c> if [recorder only]; otherwise, <c>false</c>.</value>
        public bool RecorderOnly { get; set; }

        /// <summary>
        /// Gets or sets the server version.
        /// </summary>
        /// <value>The server version.</value>
        public int ServerVersion { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <value>The order.</value>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the release refs.
        /// </summary>
        /// <value>The release refs.</value>
        public ISet<Guid> ReleaseRefs { get; internal set; }

        /// <summary>
        /// Gets the packages.
        /// </summary>
        /// <value>The packages.</value>
        public IEnumerable<IRelease> Releases
        {
            get
            {
                if (_releases == null)
                {
                    if (Context == null || ReleaseRefs == null || !ReleaseRefs.Any())
                    {
                        _releases = Enumerable.Empty<IRelease>();
                    }
                    else
                    {
                        var ans = ReleaseRefs.ToList()
                            .Select(rId =>
                             {
                                 IRelease p = null;
                                 Context.Releases.TryGetById(rId, out p);
                                 return p;
                             })
                            .OfType<IRelease>()
                            .ToList();
                        _releases = ans;
                    }
                }

                return _releases;
            }
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the eula.
        /// </summary>
        /// <value>The eula.</value>
        public string EULA { get; set; }

        /// <summary>
        /// Gets a value indicating whether this family has compatible releases.
        /// </summary>
        /// <value><c>true</c> if this family has compatible releases; otherwise, <c>false</c>.</value>
        public bool FamilyCompatible
        {
            get
            {
                if (_compatiblePackageList == null)
                {
                    FilterCompatiblePackages();
                }

                return ((_compatiblePackageList != null && _compatiblePackageList.Count != 0) ||
                        (RecorderOnly && ReleaseInstalled != null && ReleaseInstalled.CurrentEnvironmentCompatible));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is global.
        /// </summary>
        /// <value><c>true</c> if this instance is global; otherwise, <c>false</c>.</value>
        public bool Global
        {
            get
            {
                if (_global == null)
                {
                    _global = Releases.All(r => r.IsGlobal);
                }

                return _global.Value;
            }
        }

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        public FamilyAttributes Attributes { get; set; }

        /// <summary>
        /// Gets or sets the option refs.
        /// </summary>
        /// <value>The option refs.</value>
        public ISet<Guid> OptionRefs { get; protected set; }

        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <value>The options.</value>
        public IEnumerable<IOption> Options
        {
            get
            {
                if (Context == null)
                {
                    return Enumerable.Empty<IOption>();
                }

                return Context.Categories.SelectMany(c => c.Options).Distinct()
                              .Where(o => OptionRefs.Contains(o.Id));
            }
        }

        public bool IsCurrentlySelectedSDK()
        {
            if (!IsSDK || _compatibleIds == null)
            {
                return false;
            }

            return Releases.Select(r => r.Id).Intersect(_compatibleIds).Any();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is SDK.
        /// </summary>
        /// <value><c>true</c> if this instance is SDK; otherwise, <c>false</c>.</value>
        public bool IsSDK
        {
            get
            {
                if (_experienceRelease == null)
                {
                    _experienceRelease = Options.Any(o => o.Category.Id == Cyletec.NDI.Common.Constants.Categories.SDK);
                }

                return _experienceRelease.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is dependent.
        /// </summary>
        /// <value><c>true</c> if this instance is dependent; otherwise, <c>false</c>.</value>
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

        /// <summary>
        /// Gets a value indicating whether this instance has ancestor reinstall.
        /// </summary>
        /// <value><c>true</c> if this instance has ancestor reinstall; otherwise, <c>false</c>.</value>
        private bool HasAncestorReinstall
        {
            get
            {
                return _parents.Any(p => p.Action == InstallerAction.Reinstall || ((Family)p).HasAncestorReinstall);
            }
        }

        /// <summary>
        /// Gets the parents.
        /// </summary>
        /// <value>The parents.</value>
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

        /// <summary>
        /// Tries the get package by id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="package">The package.</param>
        /// <returns><c>true</c> if the release was found, <c>false</c> otherwise.</returns>
        public bool TryGetReleaseById(Guid id, out IRelease package)
        {
            package = null;
            if (Context == null || ReleaseRefs == null || !ReleaseRefs.Any())
            {
                return false;
            }

            return Context.Releases.TryGetById(id, out package);
        }

        public IRelease GetReleaseById(Guid id)
        {
            return Context.Releases[id];
        }

        /// <summary>
        /// Gets the environment compatibility ids.
        /// </summary>
        /// <returns>The environment compatibility ids.</returns>
        public IEnumerable<Guid> GetEnvironmentCompatibilityIds()
        {
            if (_compatibleIds == null || !_compatibleIds.Any())
            {
                return new List<Guid>();
            }

            return _compatibleIds;
        }

        /// <summary>
        /// Sets the environment compatibilities.
        /// </summary>
        /// <param name="compatibleIds">The compatible ids.</param>
        /// <param name="platformIds">The platform ids.</param>
        public void SetEnvironmentCompatibilities(IEnumerable<Guid> compatibleIds,
                                                  IEnumerable<Guid> platformIds)
        {
            if (compatibleIds == null || !compatibleIds.Any())
            {
                _compatibleIds.Clear();
                return;
            }

            _compatibleIds = compatibleIds.ToList();
            _platformIds = platformIds.ToList();
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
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
                            if (!CanReinstallInstalledPackage())
                            {
                                throw new MugenException(Localization.DomainModel_ReinstallError);
                            }

                            if (ReleaseInstalled.CompatibilityOverrideReason != OverrideReason.None && IsSafe)
                            {
                                throw new MugenException(Localization.DomainModel_ReinstallUnsafeError);
                            }

                            ReleaseSelected = Release.Reinstall;

                            break;
                        case InstallerAction.Update:
                            var bestPkg = GetBestReleaseToInstall();
                            if (bestPkg == null)
                            {
                                throw new MugenException(string.Format(Localization.DomainModel_UpdateError, Name));
                            }

                            ReleaseSelected = bestPkg;
                            break;
                        case InstallerAction.Uninstall:
                            if (!CanUninstallInstalledPackage())
                            {
                                throw new MugenException(Localization.DomainModel_UninstallError);
                            }

                            ReleaseSelected = Release.Uninstall;

                            break;
                        case InstallerAction.Rollback:
                            if (!CanRollbackInstalledPackage())
                            {
                                throw new MugenException(Localization.DomainModel_RollbackError);
                            }

                            ReleaseSelected = Release.Rollback;

                            break;
                        case InstallerAction.Dependency:
                            var bestDependent = GetBestReleaseToInstall();
                            if (bestDependent == null)
                            {
                                throw new MugenException(
                                    string.Format(Localization.DomainModel_DependencyError,
                                                  Name));
                            }

                            ReleaseSelected = bestDependent;
                            break;
                    }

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
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets the installed path.
        /// </summary>
        /// <value>The installed path.</value>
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
        /// Gets the version installed.
        /// </summary>
        /// <value>The version installed.</value>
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
        /// Gets the size.
        /// </summary>
        /// <value>The size.</value>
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
        /// Gets the more information URL.
        /// </summary>
        /// <value>The more information URL.</value>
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
        /// Gets or sets the package selected.
        /// </summary>
        /// <value>The package selected.</value>
        public IRelease ReleaseSelected
        {
            get { return _packageSelected; }
            set
            {
                if (_settingVersion)
                {
                    return;
                }

                var previousReleaseSelected = ReleaseSelected;
                var previousFamilyAction = Action;
                var allowBack = true;
                try
                {
                    // The guard flag makes nested assignments from dependencies, add-ons or
                    // compatibility resets return at once, so one selection cannot re-enter
                    // itself; the finally block always clears it.
                    _settingVersion = true;
                    IRelease releaseSelected = null;
                    bool sdkChanged = false;
                    // The dependencies of the old selection are taken before anything changes,
                    // because ResetDependencies later needs the families that the old release
                    // pulled in, not those of the new one.
                    var previousDependents = GetCurrentDependencies().ToList();

                    // The old selected release drops back to NoAction first, so a release that
                    // stops being selected does not keep a stale action.
                    if (_packageSelected != null)
                    {
                        ((Release)_packageSelected).Action = InstallerAction.NoAction;
                    }

                    lock (_syncLock)
                    {
                        // Reinstall
                        if (value == Release.Reinstall)
                        {
                            // Change the path for the current package to reinstall
                            releaseSelected = ReleaseInstalled;
                            ((Release)ReleaseInstalled).Action = InstallerAction.Reinstall;

                            // If this reinstall is an SDK, set sdk compatibilities
                            sdkChanged = SetCompatibilitiesInternally(releaseSelected);
                        }

                        // UnInstall
                        else if (value == Release.Uninstall)
                        {
                            if (this.IsNDIRequiredComponent())
                            {
                                throw new MugenException(Localization.Errors_RequiredComponentsCannotBeUninstalled);
                            }

                            // Change the path for the current package
                            releaseSelected = ReleaseInstalled;
                            ((Release)ReleaseInstalled).Action = InstallerAction.Uninstall;

                            // If this uninstall is an SDK, set sdk compatibilities
                            sdkChanged = SetCompatibilitiesInternally(releaseSelected);
                        }

                        // Rollback
                        else if (value == Release.Rollback)
                        {
                            if (!CanRollbackInstalledPackage())
                            {
                                throw new MugenException(Localization.DomainModel_RollbackError);
                            }

                            // Change the path for the current package
                            releaseSelected = ReleaseInstalled;
                            ((Release)ReleaseInstalled).Action = InstallerAction.Rollback;

                            // If this rollback is an SDK, set sdk compatibilities
                            sdkChanged = SetCompatibilitiesInternally(RollbackRelease);
                        }

                        // Update/Dependency
                        else if (value != null && value != Release.None)
                        {
                            // When an add-on with a parent is being modified directly, the parent must be
                            // valid for the add-on
                            if (this.IsAddOn() && MegazarfMode == MegazarfMode.Disabled)
                            {
                                var parent = (Family)AddOnParent;
                                if (parent == null)
                                {
                                    throw new MugenException(string.Format(Localization.Errors_AddOnIncompatibleParent, Name));
                                }

                                if (!parent.WillBeStillBeAround())
                                {
                                    throw new MugenException(string.Format(Localization.Errors_AddOnXNeedsParentY, Name, parent.Name));
                                }
                            }

                            // Only entries of ReleaseVersions may be selected, which is the
                            // compatible list plus the installed release and the synthetic
                            // choices; any other value leaves releaseSelected null and throws
                            // below.
                            if (ReleaseVersions.Any(v => v == value))
                            {
                                // Change the action and the path for the requested package
                                releaseSelected = value;

                                if (releaseSelected != null)
                                {
                                    // A family pulled in as a dependency keeps the Dependency
                                    // action when its version changes, so it stays tied to the
                                    // parent that required it.
                                    if (previousFamilyAction == InstallerAction.Dependency)
                                    {
                                        ((Release)releaseSelected).Action = InstallerAction.Dependency;

                                    }
                                    else if (releaseSelected == ReleaseInstalled)
                                    {
                                        ((Release)releaseSelected).Action = InstallerAction.NoAction;
                                    }
                                    else
                                    {
                                        ((Release)releaseSelected).Action = InstallerAction.Update;
                                    }

                                    // If this new package is an SDK, set sdk compatibilities
                                    sdkChanged = SetCompatibilitiesInternally(releaseSelected);
                                }
                                else
                                {
                                    throw new MugenException(string.Format(Localization.DomainModel_DependencyError, Name));
                                }
                            }
                            else if (releaseSelected == null)
                            {
                                throw new MugenException(string.Format(Localization.DomainModel_DependencyError, Name));
                            }
                        }

                        // None
                        else
                        {
                            // Change the path for the current package
                            if (!WillBeStillBeAround() && AddOns.Any(a => a.Action == InstallerAction.Dependency))
                            {
                                throw new MugenException(string.Format(Localization.Errors_AddOnNeedsParent, Name));
                            }

                            releaseSelected = ReleaseInstalled;
                            if (releaseSelected != null)
                            {
                                // Set the sdk compatibilities
                                sdkChanged = SetCompatibilitiesInternally(releaseSelected);
                            }
                        }
                    }

                    // From here the same ordering applies to user choices and to choices driven by
                    // dependencies: filter the dependencies of the new release, store the
                    // selection, then filter the current dependencies and add-ons against the
                    // updated set of selected releases.
                    if (releaseSelected != null)
                    {
                        // if this is an unsafe install (from dependency)
                        if (releaseSelected.Action != InstallerAction.Uninstall &&
                            releaseSelected != ReleaseInstalled &&
                            releaseSelected.CompatibilityOverrideReason == OverrideReason.IncompatibleVersionAlreadyInstalled)
                        {
                            // consider this a normal user load failure, for which
                            // we should not send debug information back to NDI.
                            allowBack = false;
                            throw new CompatibilityException(new[] { releaseSelected.Family });
                        }

                        // Filter the package groups for the compatibility of the
                        // new package before you set it as the install package,
                        // so that the order of the processors is the same across
                        // the board, running for both dependencies and for the
                        // first selected package. This prevents bugs dealing with
                        // incorrect flows for the UI with compatibility.
                        var otherSelectedReleases = ((Manifest)Context).SelectedReleases;
                        GetDependencies(releaseSelected).ForEach(pg =>
                        {
                            ((Family)pg).FilterCompatiblePackages(otherSelectedReleases);
                        });

                        // Packages can only be updated if the dependency isn't forcing a different version.
                        // To determine that, we need to know the version that should be installed if
                        // we're not trying to trigger a dependency change.
                        SetPackageSelected(releaseSelected);

                        // filter all dependencies, in case the current selections are incompatible
                        // this has to happen after the selected package is known, as it may not
                        // have any dependencies, and thus, a filter would never run.
                        otherSelectedReleases = ((Manifest)Context).SelectedReleases;
                        GetCurrentDependencies().ForEach(pg =>
                        {
                            ((Family)pg).FilterCompatiblePackages(otherSelectedReleases);
                        });

                        // filter any addons
                        AddOns.ForEach(ao => {
                            ((Family)ao).FilterCompatiblePackages(otherSelectedReleases);
                        });

                        // If you just updated a package that is the currently selected sdk or tools sdk, then you need to
                        // filter compatibility releases again for any package that might have a dependency on the SDK or
                        // ToolsSDK package.
                        if (IsUnity)
                        {
                            // true unity dependents may be part of any family (e.g. megazarf), so we have to check
                            // all releases instead of just getting released from families that are managed by NUP.
                            var releasesDependentOnUnityToolset = Context.Releases
                                .Where(r => r.Family.IsDependentOnUnity())
                                .Select(r => r.Family)
                                .Distinct()
                                .ToList();
                            releasesDependentOnUnityToolset.ForEach(f =>
                            {
                                ((Family)f).FilterCompatiblePackages(otherSelectedReleases);
                            });
                        }

                        if (IsBezel)
                        {
                            // true bezel dependents may be part of any family (e.g. megazarf), so we have to check
                            // all releases instead of just getting released from families that are managed by NUP.
                            var releasesDependentOnBezelEngineTool = Context.Releases
                                .Where(r => r.Family.IsDependentOnBezel())
                                .Select(r => r.Family)
                                .Distinct()
                                .ToList();
                            releasesDependentOnBezelEngineTool.ForEach(f =>
                            {
                                ((Family)f).FilterCompatiblePackages(otherSelectedReleases);
                            });
                        }
                    }
                    else
                    {
                        SetPackageSelected(ReleaseInstalled);
                    }

                    // Clear out add-on selected if needed
                    if (!sdkChanged && Action == InstallerAction.NoAction)
                    {
                        ClearAllAddOns();
                    }

                    // Clean up previous dependencies
                    if (Action == InstallerAction.NoAction || previousFamilyAction != InstallerAction.NoAction)
                    {
                        if (Action != InstallerAction.Uninstall && Action != InstallerAction.Rollback && !sdkChanged)
                        {
                            ResetDependencies(previousDependents);
                        }
                    }

                    // Clean up dependents of add-ons
                    if (Action == InstallerAction.Uninstall && this.IsAddOn())
                    {
                        ResetDependencies(previousDependents);
                    }

                    // Setup New dependencies
                    if (Action != InstallerAction.NoAction && Action != InstallerAction.Uninstall && Action != InstallerAction.Rollback)
                    {
                        SetupDependencies();
                    }

                    // Setup add-on actions ahead of selection version for UI update of family selected version
                    SetupAddOnsFor(InstallerAction.Uninstall);
                    SetupAddOnsFor(InstallerAction.Reinstall);
                    SetupAddOnsFor(InstallerAction.Dependency);
                    SetupAddOnsFor(InstallerAction.Update);

                    // Prepare state for when this add-on ultimately be needed
                    if ((Action == InstallerAction.NoAction) && this.IsAddOn())
                    {
                        _parents.Clear();
                        _compatiblePackageList = null;
                    }

                    if (sdkChanged && SdkChanged != null)
                    {
                        SdkChanged();
                    }
                }
                catch (Exception)
                {
                    if (allowBack)
                    {
                        _settingVersion = false;
                        if (previousReleaseSelected != ReleaseSelected ||
                            Action != previousFamilyAction)
                        {
                            ReleaseSelected = previousReleaseSelected;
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

        /// <summary>
        /// Keeps the manifest's SelectedReleases set in step with _packageSelected: the old release
        /// is removed before the new one is added, and a null selection adds nothing.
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
        /// Spreads this family's action to its add-ons, but only when the action equals the
        /// argument. An update keeps an add-on only if it is installed and unsafe mode is off,
        /// otherwise the add-on is cleared.
        /// </summary>
        private void SetupAddOnsFor(InstallerAction action)
        {
            if (Action != action)
            {
                return;
            }

            foreach (Family addOn in AddOns)
            {
                switch (action)
                {
                    case InstallerAction.NoAction:
                        if (addOn.ParentCount == 0)
                        {
                            addOn.Action = action;
                        }
                        break;
                    case InstallerAction.Update:
                        if (!AvailableAddOns.Contains(addOn.ReleaseSelected))
                        {
                            if (addOn.IsReleaseInstalled() && IsUnsafe == false)
                            {
                                addOn.Action = action;
                            }
                            else
                            {
                                addOn.Action = InstallerAction.NoAction;
                            }
                        }
                        break;
                    case InstallerAction.Dependency:
                        if (addOn.Action == InstallerAction.Dependency && !AvailableAddOns.Contains(addOn.ReleaseSelected))
                        {
                            addOn.Action = InstallerAction.Dependency;
                        }
                        break;
                    default:
                        if (addOn.IsReleaseInstalled())
                        {
                            addOn.Action = action;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Add-ons still held by a parent (ParentCount above zero) are left alone, so clearing this
        /// family cannot undo what another family asked for.
        /// </summary>
        private void ClearAllAddOns()
        {
            foreach (var addOn in AllAddOnFamilies)
            {
                if (addOn.ParentCount == 0)
                {
                    addOn.Action = InstallerAction.NoAction;
                }
            }
        }

        /// <summary>
        /// True when the family will still be installed after the run, either because an action
        /// installs it or because nothing changes and a release is already installed.
        /// </summary>
        private bool WillBeStillBeAround()
        {
            // Ignore actions that would be the result of dependency installations
            return (Action == InstallerAction.Update || Action == InstallerAction.Reinstall || Action == InstallerAction.Rollback || Action == InstallerAction.Dependency || (Action == InstallerAction.NoAction && this.IsReleaseInstalled()));
        }

        /// <summary>
        /// Applies an SDK release as the new environment. Returns false for non-SDK families and
        /// when the environment is unchanged, and true when the environment was replaced. On any
        /// failure it restores the previous compatibility ids, family actions and selection, then
        /// rethrows.
        /// </summary>
        private bool SetCompatibilitiesInternally(IRelease release)
        {
            if (!IsSDK)
            {
                return false;
            }

            var originalCompatibleIds = _compatibleIds.ToList();
            var familyActions = new Dictionary<IFamily, InstallerAction>();
            var selectedPackageBackup = _packageSelected;

            try
            {
                // If the current compatibility set holds none of this family's releases, this
                // family is not the one that defines the environment, so nothing changes.
                if (!_compatibleIds.Intersect(ReleaseRefs).Any())
                {
                    return false;
                }

                if (_compatibleIds.Contains(release.Id))
                {
                    return false;
                }

                // Starts from the environment minus this family's releases. Each other member that
                // cannot work with the new release in either direction is replaced by the
                // lowest-Order release of its own family that is compatible; if no such release
                // exists, the whole change is rejected.
                var newCompatibleIds = _compatibleIds.Except(ReleaseRefs).ToList();
                var otherReleases = newCompatibleIds
                    .Select(id => Context.Releases[id])
                    .ToList();

                foreach (var r in otherReleases)
                {
                    // Remove components that don't work even if they have appropriate dependencies
                    if (!r.IsCompatibleWith(release) &&
                        !release.IsCompatibleWith(r))
                    {
                        var addon = r.Family.Releases.OrderBy(r2 => r2.Order).FirstOrDefault(r2 => r2.IsCompatibleWith(release));
                        if (addon == null)
                        {
                            throw new MugenException($"No releases for {r.Family.Name} are compatible with {release.Name}.");
                        }

                        newCompatibleIds.Remove(r.Id);
                        newCompatibleIds.Add(addon.Id);
                    }
                }

                // Setup newly selected release
                SetPackageSelected(release);

                // Set this package's id to be the compatibility set
                newCompatibleIds.Add(release.Id);
                var sdkReleaseIds = newCompatibleIds;

                // Finally, set to the context as the new environment
                var previousFamilyActions = new Dictionary<IFamily, InstallerAction>();
                // Every family's action is recorded before the reset, so that families adjusted
                // below can be restored from this map if the change fails.
                foreach (var family in Context.Families)
                {
                    previousFamilyActions[family] = family.Action;
                }
                foreach (var family in Context.Families)
                {
                    // Note: Do not reset the family that was originally requested to change
                    // This may result in a selection loop, since this family is triggering the other families

                    if (family != this)
                    {
                        family.Reset(true);
                    }
                }

                ((Manifest)Context).SetSelectedReleases();
                ((Manifest)Context).SetSdkCompatibility(sdkReleaseIds, _platformIds);

                // If this is not a new selection, do not iterate through dependents because we're only trying
                // to reset environmental compatibility, which results in removal of dependencies.
                // This also helps us avoid name collisions for our enumeration.
                if (release.Action == InstallerAction.NoAction && release != RollbackRelease)
                {
                    return true;   // if this is an SDK, return true
                }

                // Return the selectedreleases back to what they were prior to the upgrade calcs,
                // since the family.Reset() causes these to be altered.
                foreach (var releaseId in sdkReleaseIds)
                {
                    var r = Context.Releases[releaseId];
                    if (r.Family.ReleaseSelected != r)
                    {
                        r.Family.ReleaseSelected = r;
                    }
                }

                // For every family, refind their appropriate release state based on the newly
                // selected environment, based on which package group was selected
                var packagesToRemove = new List<IFamily>();
                // Families are visited from shallow to deep dependency depth, so a dependency is
                // adjusted after the families that depend on it.
                foreach (var f in Context.Families.OrderBy(f => ((Family)f).DependencyDepth))
                {
                    // Since you have to iterate through dependents in order, and some of these dependents
                    // may be the NUP itself, you have to make sure that you can't update NUP when it's an
                    // iterated dependent.
                    if (f == this)
                    {
                        continue;
                    }

                    // If this family has a compatible release set, then perform adjustment based
                    // on the resulting calculations based on environment changes.
                    if (f.FamilyCompatible)
                    {
                        if (f.ReleaseInstalled != null)
                        {
                            if (f.ReleaseInstalled.CurrentEnvironmentCompatible == false)
                            {
                                // if this package contains an installed package that's incompatible,
                                // we should attempt to update it to one that's compatible
                                try
                                {
                                    familyActions[f] = previousFamilyActions[f];
                                    // An installed release that does not fit the new environment
                                    // is moved to an update; if that throws, the family is
                                    // collected and reported to the user.
                                    f.Action = InstallerAction.Update;
                                    continue;
                                }
                                catch (Exception)
                                {
                                    // if update fails, we need to force the user to change
                                    packagesToRemove.Add(f);
                                    continue;
                                }
                            }
                            else if (f.ReleaseSelected != null && f.ReleaseSelected.CurrentEnvironmentCompatible == false)
                            {
                                // if this package contains a new package that's incompatible with this environment,
                                // we should change the family action to be the previous selection of NoAction
                                // e.g. updating UnityToolSet3.3, which contains DPM 0.8.5 build#65122 when current DPM is for Unity4.2.
                                // if DPM 0.8.5 65122 is only compatible with Unity4.2.1, we need to deselect an update when switching from Unity
                                // 4.2.2 to 4.2.x or 4.3.x
                                familyActions[f] = previousFamilyActions[f];
                                f.Action = InstallerAction.NoAction;
                                continue;
                            }
                            else if (f.ReleaseInstalled.IsCompatibilityOverridden && IsSafe)
                            {
                                // if the new environment has resulted in an installed release that's 
                                // not compatible but all compatible choices are out of date, then it
                                // doesn't make sense for us to automatically update.
                                if (f.CompatibleReleases.All(cr => cr.IsCompatibilityOverridden))
                                {
                                    packagesToRemove.Add(f);
                                    continue;
                                }

                                if (f.Action != InstallerAction.Dependency)
                                {
                                    try
                                    {
                                        familyActions[f] = previousFamilyActions[f];
                                        f.Action = InstallerAction.Update;
                                        continue;
                                    }
                                    catch (Exception)
                                    {
                                        // if update fails, we need to force the user to change
                                        packagesToRemove.Add(f);
                                        continue;
                                    }
                                }
                            }
                        }
                        else if (previousFamilyActions[f] == InstallerAction.Update && release.Action == InstallerAction.Update)
                        {
                            // if the new environment has new releases for this package family,
                            // then we should set it to update
                            familyActions[f] = previousFamilyActions[f];
                            var nextBestPackage = ((Family)f).GetBestReleaseToInstall();
                            if (nextBestPackage != null)
                            {
                                // Prevent reselection if this is an sdk
                                // AddOns are automatically managed when in unsafe mode or when the compatibility is overridden
                                if (!f.IsSDK)
                                {
                                    f.ReleaseSelected = nextBestPackage;
                                }
                            }
                            else
                            {
                                f.Action = InstallerAction.NoAction;
                            }
                        }
                    }
                    else
                    {
                        // Remove the package if it's incompatible with the sdk environment selected
                        if (f.ReleaseInstalled != null && f.ReleaseInstalled.CurrentEnvironmentCompatible == false && !f.ReleaseInstalled.IsGlobal)
                        {
                            packagesToRemove.Add(f);
                        }
                        else if (f.Action != InstallerAction.NoAction && f.Action != InstallerAction.Dependency)
                        {
                            f.Action = InstallerAction.NoAction;
                        }
                    }
                }

                // Families that could not be brought in line are raised together in a single
                // CompatibilityException, and the catch below rolls back the whole change.
                if (packagesToRemove.Any())
                {
                    var ex = new CompatibilityException(packagesToRemove);
                    throw ex;
                }

                return true;
            }
            catch (Exception)
            {
                // Revert to previous state if something goes wrong
                ((Manifest)Context).SetSdkCompatibility(originalCompatibleIds, _platformIds);
                foreach (var pair in familyActions)
                {
                    if (pair.Value != InstallerAction.Dependency)
                    {
                        pair.Key.Action = pair.Value;
                    }
                }
                ((Release)release).Action = InstallerAction.NoAction;
                SetPackageSelected(selectedPackageBackup);

                // rethrow exception for UI to care about
                throw;
            }
        }

        private void SetupDependencies()
        {
            foreach (var dependendant in GetCurrentDependencies())
            {
                SetupDependency(dependendant);
            }
        }

        /// <summary>
        /// Walks the dependency tree recursively. The parent is recorded and the dependency's
        /// current action is pushed onto a stack, so that ResetDependencies can later pop it back
        /// in the same order.
        /// </summary>
        private void SetupDependency(IFamily dependentGroup)
        {
            // AddOns can have multiple parents, setting them one at a time can cause overrides of other parents
            if (dependentGroup.IsAddOn() && ((Family)dependentGroup).AddOnParent == this)
            {
                return;
            }

            ((Family)dependentGroup).AddParent(this);
            ((Family)dependentGroup)._previousActions.Push(dependentGroup.Action);

            var dependentsComplete = false;
            switch (Action)
            {
                case InstallerAction.Reinstall:
                    // Global/standalone to internal tool, only reinstall if this is also global or if you're in native mode
                    // Downgrades should be prevented from EULA aggregation
                    if (dependentGroup.IsReleaseInstalled())
                    {
                        // A global dependency is reinstalled only when this family is also global,
                        // so reinstalling a local tool does not touch a shared global install.
                        if (IsGlobal || dependentGroup.IsGlobal == false)
                        {
                            dependentGroup.Action = InstallerAction.Reinstall;
                        }
                    }
                    else if (dependentGroup.IsAddOn() == false || ((Family)dependentGroup).AddOnParent != this)
                    {
                        dependentGroup.Action = InstallerAction.Dependency;
                    }
                    break;
                case InstallerAction.Dependency:
                    if (dependentGroup.IsReleaseInstalled() && dependentGroup.CompatibleReleases.Any(p => p == dependentGroup.ReleaseInstalled))
                    {
                        if (dependentGroup.Action != InstallerAction.Dependency)
                        {
                            dependentGroup.Action = InstallerAction.NoAction;  // Change state, but don't set package yet (since this may reset the compatibility or perform unnecessery upgrade calculations).
                        }
                    }
                    else
                    {
                        dependentGroup.Action = InstallerAction.Dependency;
                    }
                    break;
                case InstallerAction.Update:
                    // Update but only if the dependent has installed groups
                    if (dependentGroup.IsReleaseInstalled())
                    {
                        if (dependentGroup.IsGlobal == false || IsGlobal)
                        {
                            // If the current version to be selected is an override, attempt to compensate for the problem that it caused.
                            if (!dependentGroup.ReleaseInstalled.IsCompatibilityOverridden && dependentGroup.CompatibleReleases.Any(p => p == dependentGroup.ReleaseInstalled))
                            {
                                if (_packageSelected.AllDependenciesWithAddOnParents.Contains(dependentGroup.ReleaseInstalled))
                                {
                                    // Don't reinstall if the parent reinstalled
                                    if (!((Family)dependentGroup).HasAncestorReinstall || dependentGroup.Action != InstallerAction.Reinstall)
                                    {
                                        // This explicit check is required to backup the compatibility compensation logic that
                                        // occurs when setting the action. By querying SelectedRelease here, it forces the
                                        // cached selections to change.
                                        if (dependentGroup.GetBestReleaseToInstall() == dependentGroup.ReleaseInstalled)
                                        {
                                            dependentGroup.Action = InstallerAction.NoAction;
                                        }
                                        else
                                        {
                                            dependentGroup.Action = InstallerAction.Dependency;
                                        }
                                    }
                                }
                                else
                                {
                                    // v3.2.0 introduces the ability for unsafe-mode to require dependent updates!
                                    dependentGroup.Action = InstallerAction.Dependency;
                                }
                            }
                            else
                            {
                                dependentGroup.Action = InstallerAction.Dependency;
                            }
                        }
                    }
                    else
                    {
                        if (dependentGroup.IsAddOn() == false || ((Family)dependentGroup).AddOnParent != this)
                        {
                            dependentGroup.Action = InstallerAction.Dependency;
                        }
                    }
                    break;
                case InstallerAction.Uninstall:
                    // Uninstall add-ons but only if the dependent has installed packages
                    if (dependentGroup.IsReleaseInstalled() && dependentGroup.IsAddOn() && ((Family)dependentGroup).AddOnParent == this)
                    {
                        dependentGroup.Action = InstallerAction.Uninstall;
                    }
                    // Uninstall returns here, without recursing into dependencies of dependencies.
                    return;
                case InstallerAction.NoAction:
                    // If the parent is marked for uninstall, or is being updated/is a dependent,
                    // then mark all children as dependents (so they show up as "Keep"),
                    // since they will need to follow behind the parent.
                    if (this.IsDependent && dependentGroup.IsReleaseInstalled() == false)
                    {
                        dependentGroup.Action = InstallerAction.Dependency;
                    }
                    break;
            }

            if (!dependentsComplete)
            {
                ((Family)dependentGroup).SetupDependencies();
            }
        }

        /// <summary>
        /// Resets the dependencies.
        /// </summary>
        /// <param name="dependencies">The dependencies.</param>
        /// <remarks>Sets the action of dependents to be either uninstalled, in the case
        /// that the reset is resulting from the main family being reset to an installed version,
        /// or to None, if the reset is the result of the main family being moved to no change.
        ///
        /// Also removes the family dependency on it's dependents.</remarks>
        private void ResetDependencies(IEnumerable<IFamily> dependencies)
        {
            // Handle Add On Parent than Addons so that add on parent doesn't stomp
            // the addons action
            foreach (var dependency in dependencies.OrderByDescending(d => d.IsAddOn()))
            {
                var dependenciesOfDependency = ((Family)dependency).GetCurrentDependencies();

                var dependentGroupWasRemoved = ((Family)dependency).RemoveParent(this);
                // Pops the action pushed in SetupDependency, falling back to NoAction when the
                // stack is empty.
                var previousDependencyAction = (((Family)dependency)._previousActions.Any()) ? ((Family)dependency)._previousActions.Pop() : InstallerAction.NoAction;

                // Check for dependents before performing any changes to the package action
                if (!dependency.IsDependent)
                {
                    // Do not set the action for another family whose change is unrelated to this
                    // family's action.  e.g. Dependency (not global), change to global package.
                    // AddOn family's action should also be ignored when it is being managed through
                    // it's AddOnParent
                    if ((dependency.IsGlobal == false || IsGlobal == dependency.IsGlobal || dependency.Action == InstallerAction.Dependency) &&
                        (!dependency.IsAddOn() || ((dependency.Action != InstallerAction.Reinstall && dependency.Action != InstallerAction.Update) || (dependency.AddOnParent.Action != InstallerAction.Reinstall && dependency.AddOnParent.Action != InstallerAction.Dependency))))
                    {
                        dependency.Action = previousDependencyAction;
                    }
                }

                // only reset its dependencies if we know for sure that we're no longer depending on this family
                // example.  	UnitySDK8.1.2 to UnitySDK8.1.3 (depends on the removal of SDk8.1.2)
                if (dependentGroupWasRemoved)
                {
                    ((Family)dependency).ResetDependencies(dependenciesOfDependency);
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
        /// Returns nothing for a null release or for one that is not part of this family.
        /// </summary>
        public IEnumerable<IFamily> GetDependencies(IRelease package)
        {
            // ImmutableCollection is defined as HashSet, so ordering is uncertain.
            if (package == null || !Releases.Any() || !Releases.Contains(package))
            {
                return Enumerable.Empty<IFamily>();
            }

            IEnumerable<IFamily> dependencies = package.AllDependenciesWithAddOnParentsByFamily.ToList();

            // Add default parent for add-ons in this state
            if (package.Family.IsCurrentlySelectedSDK() && package.IsAddOn())
            {
                dependencies = dependencies.Union(new[] { package.AddOnParentFamily });
            }

            return dependencies;
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Gets the latest installed release of this family.
        /// </summary>
        public IRelease ReleaseInstalled
        {
            get
            {
                // The last entry of ReleasesInstalled counts as the installed release, so ordering
                // in that list matters for rollback.
                return ReleasesInstalled.LastOrDefault();
            }
        }

        #endregion


        #endregion

        #region Methods

        #region Private Methods

        /// <summary>
        /// Gets the releases installed.
        /// </summary>
        /// <value>The releases installed.</value>
        public IList<IRelease> ReleasesInstalled
        {
            get
            {
                if (_releasesInstalled == null)
                {
                    if (CurrentEnvironment == null)
                    {
                        if (IsGlobal && Recorder != null)
                        {
                            // Installed records are mapped to the Release objects held in the
                            // context, because code downstream compares releases by reference.
                            _releasesInstalled = Recorder.Releases
                                                         .Where(r => r.Family.Id == Id)
                                                         .Select(r => Context.Releases[r.Id]) // IMPORTANT: We need to represent the unique Release objects we have defined, which will allow for consistent behavior in downstream code for this particular package family, which relies on object equivalence for some checks.
                                                         .ToList();
                        }
                        else
                        {
                            _releasesInstalled = new List<IRelease>();
                        }
                    }
                    else
                    {
                        _releasesInstalled = ((EnvironmentInfo)CurrentEnvironment).InstalledReleasesWithRollback
                                                               .Where(r => r.Family.Id == Id)
                                                               .Select(r => Context.Releases[r.Id]) // IMPORTANT: We need to represent the unique Release objects we have defined, which will allow for consistent behavior in downstream code for this particular package family, which relies on object equivalence for some checks.
                                                               .ToList();
                    }
                }

                return _releasesInstalled;
            }
        }

        /// <summary>
        /// Gets or sets the recorder.
        /// </summary>
        /// <value>The recorder.</value>
        internal IRecorder Recorder
        {
            get { return _recorder; }
            set { _recorder = value; }
        }

        /// <summary>
        /// Gets the rollback package.
        /// </summary>
        /// <value>The rollback package.</value>
        public IRelease RollbackRelease
        {
            // Rollback goes to the release second from the end, for example A, B, C installed
            // gives B. It is offered only for SelfUpdate releases without NoRollback and with at
            // least two releases installed.
            get
            {
                if (ReleaseInstalled == null ||
                    ReleaseInstalled.PackagingFormat != PackagingFormat.SelfUpdate ||
                    ReleaseInstalled.Attributes.HasFlag(ReleaseAttributes.NoRollback) ||
                    ReleasesInstalled.Count <= 1)
                {
                    return null;
                }

                return ReleasesInstalled[ReleasesInstalled.Count - 2];
            }
        }

        /// <summary>
        /// Gets the last installed package.
        /// </summary>
        /// <value>The last install package.</value>
        public IRelease LastReleaseInstalled
        {
            get
            {
                if (ReleaseInstalled == null ||
                    ReleaseInstalled.PackagingFormat != PackagingFormat.SelfUpdate ||
                    ReleasesInstalled.Count <= 0)
                {
                    return null;
                }

                return ReleasesInstalled[ReleasesInstalled.Count - 1];
            }
        }

        /// <summary>
        /// Gets the previous installed package.
        /// </summary>
        /// <value>The rollback package.</value>
        public IRelease PreviousReleaseInstalled
        {
            get
            {
                if (ReleaseInstalled == null ||
                    ReleaseInstalled.PackagingFormat != PackagingFormat.SelfUpdate ||
                    ReleasesInstalled.Count <= 1)
                {
                    return null;
                }

                return ReleasesInstalled[ReleasesInstalled.Count - 2];
            }
        }

        /// <summary>
        /// Gets the parent count.
        /// </summary>
        /// <value>The parent count.</value>
        public int ParentCount
        {
            get
            {
                return _parents.Count;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the releases.
        /// </summary>
        /// <value>The releases.</value>
        public IList<IRelease> ReleaseVersions
        {
            // Builds the choices shown to the user: the compatible releases, the installed
            // release, and the synthetic None, Reinstall, Rollback and Uninstall entries where
            // they apply.
            get
            {
                if (_compatiblePackageList == null)
                {
                    // This will only need to be done once to capture any newly added releases
                    FilterCompatiblePackages();
                }

                // don't do this early check below if there is an installed package
                if (((_compatiblePackageList == null) || (_compatiblePackageList.Count == 0))
                    && !(IsGlobal && RecorderOnly && !string.IsNullOrEmpty(VersionInstalled)))
                {
                    return new List<IRelease>();
                }

                var copy = new List<IRelease>();

                // Do not allow re-selection of add-ons that are set to be uninstalled by the main SDK
                if (this.IsAddOn() &&
                    (AddOnParent != null) &&
                    (AddOnParent.Action == InstallerAction.Uninstall))
                {
                    copy.Add(Release.Uninstall);
                    return copy;
                }

                // If there's no package installed and you're not dependent on SDK, you can a None to the selectable packages.
                if (Action != InstallerAction.Dependency && string.IsNullOrEmpty(VersionInstalled) && !this.IsCurrentlySelectedSDK())
                {
                    copy.Add(Release.None);
                }

                lock (_syncLock)
                {
                    if (Context is Manifest)
                    {
                        // Add-Ons should not be shown when the parent reside with in Mugen
                        if (this.IsNDIRequiredComponent())
                        {
                            // A required component offers only its first compatible release, which
                            // is the top of the list in RecorderOnly-then-Order sorting.
                            if (_compatiblePackageList.Any())
                            {
                                copy.Add(_compatiblePackageList.FirstOrDefault());
                            }
                        }
                        else
                        {
                            // Enumerate through a copy, so the list can be altered internally
                            _compatiblePackageList.ForEach(item => copy.Add(item));
                        }
                    }

                    if (ReleaseInstalled != null && !copy.Contains(ReleaseInstalled))
                    {
                        copy.Add(ReleaseInstalled);
                    }
                }

                if (Context is Manifest)
                {
                    if (!string.IsNullOrEmpty(VersionInstalled)
                        && !RecorderOnly
                        && Action != InstallerAction.Dependency) // 3.1.0: We should not allow reinstalls for dependent components. This leaves a ghost-install issue on the tool sdk.
                    {
                        if (((!IsSDK) || (IsSDK && (ReleaseInstalled != null) && (ReleaseInstalled.PackagingFormat == PackagingFormat.SelfUpdate))))     // Do not allow reinstalls for SDKs, because they can cause problems. Normal users don't really want to reinstall anyway.
                        {
                            if (ReleaseInstalled != null && !ReleaseInstalled.RecorderOnly && ReleaseInstalled.CurrentEnvironmentCompatible)
                            {
                                if (IsUnsafe || (!IsUnsafe && !ReleaseInstalled.IsCompatibilityOverridden))
                                {
                                    copy.Add(Release.Reinstall);
                                }
                            }
                        }
                    }

                    if (CanRollbackInstalledPackage())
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

        /// <summary>
        /// Gets all compatible releases.
        /// </summary>
        /// <value>The releases.</value>
        public IList<IRelease> CompatibleReleases
        {
            get
            {
                if (_compatiblePackageList == null)
                {
                    // This will only need to be done once to capture
                    // any newly added releases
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
        /// Gets the latest release.
        /// </summary>
        /// <value>The latest release.</value>
        public IRelease LatestRelease
        {
            // Picks the release to offer as the newest. With nothing installed it is the first
            // compatible release; otherwise it looks for a newer release that suits the installed
            // locales and SemVer line, preferring releases that are not overridden, and falls back
            // to the installed release.
            get
            {
                IRelease latestRelease = null;
                lock (_syncLock)
                {
                    if (_compatiblePackageList == null)
                    {
                        // This will only need to be done once to capture
                        // any newly added releases
                        FilterCompatiblePackages();
                    }

                    if (_compatiblePackageList != null && _compatiblePackageList.Count != 0)
                    {
                        if (!this.IsReleaseInstalled())
                        {
                            latestRelease = _compatiblePackageList[0];
                        }
                        else
                        {
                            List<IRelease> orderedReleases =
                                _compatiblePackageList.Where(p => !p.RecorderOnly)
                                    .ToList();

                            if (this.SupportsSemVer())
                            {
                                // For Cyletec SDK Platform and SDK Packages, also ignore packages that claim to be SemVer but have versions that are WIP or PreBuilds
                                orderedReleases = orderedReleases
                                    .Where(r => string.IsNullOrEmpty(SemVer.Version.Parse(r.Version).GetPreReleaseVersion()))
                                    .ToList();
                            }

                            if (this.SupportsSemVer() && !this.IsNDIComponent() && this.IsCurrentlySelectedSDK())
                            {
                                // Next, for any SemVer NDI components installed, ignore packages that claim to be SemVer but are not compatible with the major & minor version of the selected ndi component sdk.  This ensures that only the major & minor versions are compatible.
                                SemVer.Version currentVersion = SemVer.Version.Parse(ReleaseInstalled.Version);
                                // Keeps only releases whose major and minor numbers match the
                                // installed ones; for example, with 2.3.1 installed, 2.3.4 is kept
                                // and 2.4.0 is dropped.
                                orderedReleases = orderedReleases.Where(r =>
                                                                        {
                                                                            SemVer.Version version = SemVer.Version.Parse(r.Version);
                                                                            return ((version.GetMajorVersion() == currentVersion.GetMajorVersion()) && (version.GetMinorVersion() == currentVersion.GetMinorVersion()));
                                                                        })
                                                             .ToList();
                            }

                            latestRelease = ReleaseInstalled;

                            if (ReleaseInstalled.Locales.Any())
                            {
                                List<string> twoLetterLocales =
                                    ReleaseInstalled.Locales
                                                    .Select(l => l.TwoLetterISOLanguageName)
                                                    .ToList();

                                // Remove any package that doesn't supply one of the two letter locales
                                List<IRelease> compatibleLocalePackages =
                                    orderedReleases.Where(p => !p.Locales.Any() ||
                                                               p.Locales
                                                                .Select(l => l.TwoLetterISOLanguageName)
                                                                .Intersect(twoLetterLocales)
                                                                .Any())
                                                   .ToList();

                                // Order the list of packages based on the installed versioning scheme
                                if (this.SupportsSemVer())
                                {
                                    compatibleLocalePackages =
                                        compatibleLocalePackages.Where(r => SemVer.Version.Parse(r.Version).GreaterThan(SemVer.Version.Parse(ReleaseInstalled.Version)))
                                             .OrderBy(r => r.IsCompatibilityOverridden)
                                             .ThenByDescending(r => r.Version, new VersionComparer())
                                             .ToList();
                                }
                                else
                                {
                                    compatibleLocalePackages =
                                        compatibleLocalePackages.OrderBy(r => r.IsCompatibilityOverridden)
                                                          .ThenBy(r => r.Order)
                                                          .ToList();
                                }

                                if (compatibleLocalePackages.Count > 0)
                                {
                                    latestRelease = compatibleLocalePackages[0];
                                }
                            }
                            else
                            {
                                IEnumerable<IRelease> newPackages =
                                    orderedReleases.Where(p => p.CompatibilityOverrideReason != OverrideReason.IncompatibleVersionAlreadyInstalled);

                                if (newPackages.Any())
                                {
                                    // Order the list of packages based on the installed versioning scheme
                                    if (this.SupportsSemVer())
                                    {
                                        latestRelease =
                                            newPackages.Where(r => SemVer.Version.Parse(r.Version).GreaterThan(SemVer.Version.Parse(ReleaseInstalled.Version)))
                                            .OrderBy(r => r.IsCompatibilityOverridden)
                                            .ThenByDescending(r => r.Version, new VersionComparer())
                                            .FirstOrDefault();
                                    }
                                    else
                                    {
                                        // Prefer non-override No overrides before Other IIncompatibleReason subclasses
                                        latestRelease = newPackages.OrderBy(r => r.IsCompatibilityOverridden)
                                                                    .ThenBy(r => r.Order)
                                                                    .FirstOrDefault();
                                    }

                                    if (latestRelease == null)
                                    {
                                        latestRelease = ReleaseInstalled;
                                    }
                                }

                            }
                        }
                    }
                }

                return latestRelease;
            }
        }

        /// <summary>
        /// Adds the package reference.
        /// </summary>
        /// <param name="pkgref">The PKGREF.</param>
        public void AddPackageRef(Guid pkgref)
        {
            lock (_syncLock)
            {
                if (pkgref != Guid.Empty && !ReleaseRefs.Contains(pkgref))
                {
                    ReleaseRefs.Add(pkgref);
                }
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Reset(bool cleanCompatibilities = true)
        {
            // Resetting with cleanCompatibilities clears the environment stamps on the compatible
            // releases and empties the compatible list and ids, then drops every cache so that it
            // is rebuilt on next use.
            lock (_syncLock)
            {
                if (cleanCompatibilities)
                {
                    if (_compatibleIds != null)
                    {
                        foreach (var id in _compatibleIds)
                        {
                            if (Context.Releases.ContainsKey(id))
                            {
                                SetInstallerPackageCompatibility(Context.Releases[id], Enumerable.Empty<Guid>().ToList());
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
                        IRelease r = null;
                        if (Context.Releases.TryGetById(id, out r))
                        {
                            ((Release)r).ClearCachedDependencyCalculations();
                            ((Release)r).Action = InstallerAction.NoAction;
                        }
                    });
                }

                _previousActions.Clear();
                _addOnParent = null;
                _addOnParentFound = false;
                _parents.Clear();
                _releasesInstalled = null;
                // The selection falls back to the installed release, or to null, without going
                // through the ReleaseSelected setter, so no dependencies or events are triggered.
                _packageSelected = ReleaseInstalled;
                _experienceRelease = null;
                _dependencyDepth = null;
                _releases = null;
            }
        }

        public void SetUnityLocale()
        {
            if (this.IsUnityToolset() && Context != null)
            {
                var sdk_locales =
                    (ReleaseSelected == null ? Releases : ReleaseSelected.AsEnumerable())
                    .SelectMany(r => r.CompatibleReleases)
                    .Where(r => r.Family.Name == CyletecSDKName && r.Family.ReleaseInstalled != null)
                    .Select(r => r.Family.ReleaseInstalled)
                    .SelectMany(r => r.Locales)
                    .Select(l => l.TwoLetterISOLanguageName)
                    .Distinct();

                if (sdk_locales.Any())
                {
                    this._unityLocale = sdk_locales.First();
                }
            }
        }

        /// <summary>
        /// True only when RollbackRelease has a value; the conditions for that are on that
        /// property.
        /// </summary>
        public bool CanRollbackInstalledPackage()
        {
            return RollbackRelease != null;
        }

        public bool CanUninstallInstalledPackage()
        {
            if (string.IsNullOrEmpty(VersionInstalled))
            {
                return false;
            }

            if (this.IsNDIRequiredComponent())
            {
                return false;
            }

            // This ensures that if the primary selected SDK is installed as a global dependency,
            // that the uninstall is only allowed when the selected SDK is standalone.
            if (IsCurrentlySelectedSDK() && !Global)
            {
                return false;
            }

            // A global family cannot be uninstalled while some environment lists its installed
            // release as one of its SDKs.
            if (IsGlobal)
            {
                // This is necessary for global add-on families to be uninstalled by the user,
                // since the family may be installed, and the release installed may be supported by the environment,
                // but the family is no longer enabled by any SDK.  This ensures that should be possible by allowing
                // uninstall.
                if (Context.Environments.Any(e => e.SdkIds.Contains(ReleaseInstalled.Id)))
                {
                    return false;
                }

                return true;
            }
            else if (ReleaseInstalled != null && (ReleaseInstalled.PackagingFormat == PackagingFormat.SelfUpdate))
            {
                return true;
            }

            return false;
        }

        public bool CanReinstallInstalledPackage()
        {
            return !string.IsNullOrEmpty(VersionInstalled);
        }

        public bool CanGetBestReleaseForInstalledPackage()
        {
            return GetBestReleasesToInstall().FirstOrDefault() != null;
        }

        /// <summary>
        /// Filters the compatible packages.
        /// </summary>
        internal void FilterCompatiblePackagesEx()
        {
            // Rebuilds the compatible list from scratch. When no compatibility ids are set, every
            // release is kept no matter what its environment flag says.
            _compatiblePackageList = new List<IRelease>();
            var addCompatiblePackages = !_compatibleIds.Any();

            foreach (var release in Releases)
            {
                // Do not filter NDI Recorder packages, as they do not have a parent family group.
                if (Context is Recorder && release.Family == null)
                {
                    ((Release)release).CurrentEnvironmentCompatible = true;
                    continue;
                }

                // NDI Components are always environment compatible
                if (this.IsNDIComponent())
                {
                    ((Release)release).CurrentEnvironmentCompatible = true;
                    _compatiblePackageList.Add(release);
                    continue;
                }

                var userPlatformCompatible = true;

                // filter release that are only compatible with platforms on which the user has not installed
                if (release.PlatformRefs.Any() && _platformIds.Any() && !release.PlatformRefs.Intersect(_platformIds).Any())
                {
                    // Flag that overrides the intersection of the compatibility
                    // of the release, because it does not support this user platform.
                    ((Release)release).CurrentEnvironmentCompatible = false;
                    userPlatformCompatible = false;
                }

                if (userPlatformCompatible)
                {
                    SetInstallerPackageCompatibility(release, _compatibleIds);
                }

                // Filter incompatible packages.
                // Do not allow Unity base releases to require the user to revert unity toolsets or choose
                // between different toolsets
                if (addCompatiblePackages || release.CurrentEnvironmentCompatible)
                {
                    _compatiblePackageList.Add(release);
                }
            }

            // Check if this is an SDK release group (meaning that it has an environment
            // dependency that the user needs to select) and the package has
            // a dependency on the SDK.
            // Packages that don't belong to an include dependent SDK set can not consider
            // themselves SDK-compatible, hence the need for this flag.
            var sdkDependent = IsSDK &&
                               _compatibleIds.Intersect(ReleaseRefs.ToList()).Any();

            // If we don't have an SDK environment set and we're filtering
            // the compatible packages, it's because we either don't have
            // an SDK, because we've removed the SDK, or we are marking
            // SDK-relevant packages.
            var hasSDKOnlyMappedReleases = Releases.Where(p => p.IsSDK)
                                                .All(p => p.PackagingFormat == PackagingFormat.SelfUpdate);

            // Special case:
            // If we have a family in the manifest that's an SDK, but the supported
            // releases are self-update releases, then they should always show in packages,
            // since the SDK environment cannot apply to them.
            // This is specifically for DPM here.
            foreach (var release in Releases)
            {
                // Self-update releases of an SDK family that belongs to the current environment
                // are always listed, since the SDK environment cannot apply to them.
                if (!_compatiblePackageList.Contains(release) && sdkDependent && hasSDKOnlyMappedReleases && !release.RecorderOnly)
                {
                    _compatiblePackageList.Add(release);
                }
            }
            // The order here is significant: sort first, then narrow by product and by Unity
            // locale.
            SetCompatiblePackageListOrder();

            FilterProductPackages();
            FilterForUnityLocale();
        }

        internal void FilterEnvironmentSensitivePackages(IEnumerable<IRelease> selectedReleases = null)
        {
            // An empty compatible list skips dependency and add-on filtering.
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
                var sdk = Context.Releases[_compatibleIds[0]].Family;
                if (sdk.IsUnityToolset() && !string.IsNullOrEmpty(sdk.UnityLocale))
                {
                    // Only releases that carry the chosen Unity locale stay in the list.
                    _compatiblePackageList.RemoveAll(r => !r.HasLocale(sdk.UnityLocale));
                }
            }
        }

        /// <summary>
        /// Filters the compatible packages.
        /// </summary>
        private void FilterCompatiblePackages(IEnumerable<IRelease> selectedReleases = null)
        {
            lock (_syncLock)
            {
                FilterCompatiblePackagesEx();
                FilterEnvironmentSensitivePackages(selectedReleases);
            }
        }

        /// <summary>
        /// Sets the compatible order.
        /// </summary>
        private void SetCompatiblePackageListOrder()
        {
            // Order packages from highest order number to lowest
            if (_compatiblePackageList.Count > 0)
            {
                // Releases that are not recorder-only come first, then releases sorted by
                // ascending Order.
                _compatiblePackageList = _compatiblePackageList.OrderBy(r => r.RecorderOnly)
                                    .ThenBy(r => r.Order)
                                    .ToList();
            }
        }

        /// <summary>
        /// Sets the compatible ids of the current installer package.
        /// </summary>
        private void SetInstallerPackageCompatibility(IRelease pkg, List<Guid> compatibilityIds)
        {
            pkg.SetEnvironmentCompatibilities(compatibilityIds);
        }

        #endregion

        #region Group stuff

        /// <summary>
        /// Clone this family
        /// </summary>
        /// <returns></returns>
        public virtual IFamily Clone()
        {
            Family family = new Family(_applicationState);
            CloneInternal(family);
            return family;
        }

        /// <summary>
        /// Clone this Family so that changes do not effect the state
        /// Important for Digital deployment
        /// </summary>
        /// <returns></returns>
        protected void CloneInternal(Family family)
        {
            family.Id = Id;
            family.Description = Description;
            family.Name = Name;
            family.Order = Order;
            family.ServerVersion = ServerVersion;
            family.ReleaseRefs = new HashSet<Guid>(ReleaseRefs);
            family.OptionRefs = new HashSet<Guid>(OptionRefs);
            family.Attributes = Attributes;
        }

        /// <summary>
        /// Adds the parent.
        /// </summary>
        /// <param name="package">The package.</param>
        private void AddParent(IFamily package)
        {
            lock (_syncLock)
            {
                _parents.Add(package);
                // Any change to the parents makes the cached compatible list invalid, because
                // filtering depends on what the parents have selected.
                _compatiblePackageList = null;
            }
        }

        /// <summary>
        /// Removes the parent.
        /// </summary>
        /// <param name="package">The package.</param>
        private bool RemoveParent(IFamily package)
        {
            lock (_syncLock)
            {
                var ret = _parents.Remove(package);
                _compatiblePackageList = null;
                return ret;
            }
        }

        public MegazarfMode MegazarfMode
        {
            get { return _applicationState.MegazarfMode; }
        }

        public bool IsUnsafe
        {
            get
            {
                if (_applicationState.Settings == null)
                {
                    return false;
                }

                return _applicationState.IsUnsafe;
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
                FilterAvailableDependenciesBasedOnParentSelections();
                FilterDependenciesBasedOnOtherSelections(selectedReleases);
                FilterDependenciesForUnity();
                FilterDependenciesForBezel();
            }
        }

        private void FilterDependenciesForUnity()
        {
            var unity = Context.Families.FirstOrDefault(f => f.IsUnityToolset());
            if (unity != null && unity.ReleaseSelected != null)
            {
                if (this.IsDependentOnUnity())
                {
                    foreach (var release in _compatiblePackageList.ToList())
                    {
                        if (!release.IsDependentOn(unity.ReleaseSelected))
                        {
                            OverridePackage(release, OverrideReason.Unity);
                        }
                    }
                }
            }
        }

        private void FilterDependenciesForBezel()
        {
            var bezel = Context.Families.FirstOrDefault(f => f.IsBezelEngineToolset());
            if (bezel != null && bezel.ReleaseSelected != null)
            {
                if (this.IsDependentOnBezel())
                {
                    foreach (var release in _compatiblePackageList.ToList())
                    {
                        if (!release.IsDependentOn(bezel.ReleaseSelected))
                        {
                            OverridePackage(release, OverrideReason.Bezel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In unsafe mode a release is only flagged with a dependency override. In safe mode a
        /// release that was never installed is dropped, and an installed one keeps a compatibility
        /// override reason, so it stays visible.
        /// </summary>
        private void OverridePackage(IRelease release, OverrideReason reason)
        {
            if (IsUnsafe)
            {
                // Unsafe mode is a configuration where we know releases depend on other releases and we may be violating this fact.
                ((Release)release).DependencyOverrideReason = reason;
                return;
            }

            // Davinci
            // If Unity 3.4.1 is installed(through some hack), dictate that it can only be uninstalled, not installed.
            // This could be a problem if a customer does a 3.4.2 installation with NUP and wants to revert to 3.4.1,
            // but the intent of 3.4.2 is to add dependency functionality and fix stupidity from earlier versions, so
            // we should not support going back.
            // Long-term: This needs a better treatment, all overrides need a setter and getter to adjust how these values are derived.
            if (!release.InstallationRecorded)
            {
                _compatiblePackageList.Remove(release);
                return;
            }

            ((Release)release).CompatibilityOverrideReason = reason;
        }

        private void ClearDependencyOverrideReasons()
        {
            // Ensure add-ons exposes the proper actions based on the currently selected parent
            foreach (var release in _compatiblePackageList)
            {
                ((Release)release).DependencyOverrideReason = OverrideReason.None;
            }
        }

        private void FilterDependenciesBasedOnOtherSelections(IEnumerable<IRelease> selectedReleases = null)
        {
            if (selectedReleases == null)
            {
                selectedReleases = ((Manifest)Context).SelectedReleases;
            }

            foreach (var otherSelectedPackage in selectedReleases)
            {
                if (otherSelectedPackage.AllDependencyFamilies.Contains(this))
                {
                    foreach (var release in _compatiblePackageList.ToList())
                    {
                        if (!otherSelectedPackage.AllDependencies.Contains(release)) // Do not consider AddOnParent here.
                        {
                            if (!(release.IsSDK))
                            {
                                OverridePackage(release, OverrideReason.UnsafeModeEnabled);
                            }
                        }
                    }
                }
            }
        }

        private void FilterAvailableDependenciesBasedOnParentSelections()
        {
            // Ensure add-ons exposes the proper actions based on the currently selected parent
            foreach (var parentRelease in _parents.Select(p => p.ReleaseSelected).ToList())
            {
                if (parentRelease != null)
                {
                    var parentDependencies = parentRelease.AllDependenciesWithAddOnParents;
                    foreach (var release in _compatiblePackageList.ToList())
                    {
                        // Keep release override reason in tact if it's already set
                        if (!parentDependencies.Contains(release))
                        {
                            OverridePackage(release, OverrideReason.UnsafeModeEnabled);
                        }
                    }
                }
            }
        }

        private void FilterAddOnPackages()
        {
            if (this.IsAddOn() && AddOnParent != null)
            {
                if (!AddOnParent.AvailableAddOns.Any())
                {
                    // When the parent offers no add-ons, only the installed release is kept, and
                    // it is flagged as an already-installed incompatible version.
                    _compatiblePackageList = new List<IRelease>();
                    // Keep installed in case it's overriden
                    if (ReleaseInstalled != null && !_compatiblePackageList.Contains(ReleaseInstalled))
                    {
                        _compatiblePackageList.Add(ReleaseInstalled);
                        ((Release)ReleaseInstalled).DependencyOverrideReason = OverrideReason.IncompatibleVersionAlreadyInstalled;
                    }
                }
                else
                {
                    // Ensure add-ons exposes the proper actions based on the currently selected parent
                    if (IsSafe)
                    {
                        _compatiblePackageList = _compatiblePackageList.Intersect(AddOnParent.AvailableAddOns).ToList();
                        // Keep installed in case it's overriden
                        if (ReleaseInstalled != null && !_compatiblePackageList.Contains(ReleaseInstalled))
                        {
                            _compatiblePackageList.Add(ReleaseInstalled);
                            ((Release)ReleaseInstalled).DependencyOverrideReason = OverrideReason.IncompatibleVersionAlreadyInstalled;
                        }
                    }
                    else
                    {
                        foreach (var release in _compatiblePackageList.Except(AddOnParent.AvailableAddOns).ToList())
                        {
                            ((Release)release).DependencyOverrideReason = OverrideReason.UnsafeModeEnabled;
                        }
                    }

                    if (AddOnParent.ReleaseSelected.IsDependencyOverriden)
                    {
                        // Preserve the specific reason set above
                        foreach (var release in _compatiblePackageList)
                        {
                            if (((Release)release).DependencyOverrideReason == OverrideReason.None)
                            {
                                ((Release)release).DependencyOverrideReason = OverrideReason.ParentIsOverridden;
                            }
                        }
                    }

                    if (AddOnParent.ReleaseSelected.IsCompatibilityOverridden)
                    {
                        // Preserve the specific reason set above
                        foreach (var release in _compatiblePackageList)
                        {
                            if (((Release)release).CompatibilityOverrideReason == OverrideReason.None)
                            {
                                ((Release)release).DependencyOverrideReason = OverrideReason.ParentIsOverridden;
                            }
                        }
                    }
                }
            }
        }

        private void FilterProductPackages()
        {
            var product = CurrentEnvironment?.Product;

            // Do not filter by product if defaulted to NDI products
            if (product == null || product == Cyletec.Mugen.Extensions.ProductExtensions.StandardProduct)
            {
                return;
            }

            // The list is narrowed to the product's releases, but the installed release is always
            // added back with an override reason.
            var releases = _compatiblePackageList.Intersect(product.Releases).ToList();
            if (releases.Count < _compatiblePackageList.Count)
            {
                _compatiblePackageList = releases;
            }

            if (ReleaseInstalled != null && !_compatiblePackageList.Contains(ReleaseInstalled))
            {
                _compatiblePackageList.Add(ReleaseInstalled);
                ((Release)ReleaseInstalled).CompatibilityOverrideReason = OverrideReason.IncompatibleVersionAlreadyInstalled;
            }
        }

        /// <summary>
        /// Gets the best package to install from the family.
        /// </summary>
        /// <returns></returns>
        public IRelease GetBestReleaseToInstall()
        {
            return GetBestReleasesToInstall().FirstOrDefault();
        }

        /// <summary>
        /// Gets the best package to install from the family.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IRelease> GetBestReleasesToInstall()
        {
            // Picks candidate releases. In safe mode a release must be a dependency of every
            // selected parent. In unsafe mode it must be a dependency of at least one parent, and
            // if none qualify the full compatible list is used. After that the current selection,
            // then the installed release, is preferred when it has no override; otherwise releases
            // are ranked.
            lock (_syncLock)
            {
                // Initialize the list if it's null to make things easier, so we can assume there will always be at least one release to install.
                if (_compatiblePackageList == null)
                {
                    // This will only need to be done once to capture
                    // any newly added packages and their compatilibities
                    FilterCompatiblePackages();
                }

                var releasesToInstall = _compatiblePackageList.ToList();

                if (IsSafe)
                {
                    // Remove any package releases that don't meet dependency requirements
                    foreach (var parentRelease in _parents.Select(p => p.ReleaseSelected).ToList())
                    {
                        if (parentRelease != null)
                        {
                            // Manual index loop: the index goes up only when nothing was removed,
                            // so no entry is skipped after RemoveAt.
                            for (var i = 0; i < releasesToInstall.Count;)
                            {
                                var release = releasesToInstall[i];
                                // Keep release override reason in tact if it's already set
                                if (!parentRelease.AllDependenciesWithAddOnParents.Contains(release))
                                {
                                    releasesToInstall.RemoveAt(i);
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
                    for (var i = 0; i < releasesToInstall.Count;)
                    {
                        var packageInGroupAlreadyHasDependency = false;
                        foreach (var parentRelease in _parents.Select(p => p.ReleaseSelected).ToList())
                        {
                            if (parentRelease != null)
                            {
                                var release = releasesToInstall[i];

                                // Keep release override reason in tact if it's already set
                                if (parentRelease.AllDependenciesWithAddOnParents.Contains(release))
                                {
                                    packageInGroupAlreadyHasDependency = true;
                                    break;
                                }
                            }
                        }

                        if (!packageInGroupAlreadyHasDependency)
                        {
                            releasesToInstall.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }

                    // If the compatible list is empty due to there
                    // being one or more environment constraints (like a unity version),
                    // fall back to the environment compatible list.
                    if (!releasesToInstall.Any())
                    {
                        releasesToInstall = _compatiblePackageList.ToList();
                    }
                }

                // Get from package from package group
                if (_packageSelected != null && releasesToInstall.Contains(_packageSelected) && !_packageSelected.IsCompatibilityOverridden && !_packageSelected.IsDependencyOverriden)
                {
                    return _packageSelected.AsEnumerable();
                }
                else if (ReleaseInstalled != null && releasesToInstall.Contains(ReleaseInstalled) && !ReleaseInstalled.IsCompatibilityOverridden && !ReleaseInstalled.IsDependencyOverriden)
                {
                    return ReleaseInstalled.AsEnumerable();
                }
                else
                {
                    string prerelease = this._compatibleIds.Select(id => Context.Releases[id]).GetBuildPreRelease();

                    // Ranking order: releases without an override first, then a pre-release tag
                    // matching the environment's, then more dependent families, then the highest
                    // version or the lowest Order. Deprecated releases are left out.
                    if (this.SupportsSemVer())
                    {
                        return releasesToInstall.Where(r => !r.IsDeprecated)
                                                .OrderByDescending(r => !r.IsCompatibilityOverridden)
                                                .ThenByDescending(r => r.GetBuildPreRelease() == prerelease)
                                                .ThenByDescending(r => r.GetAvailableDependentFamilies().Count())
                                                .ThenByDescending(r => r.Version, new VersionComparer())
                                                .ToList();
                    }
                    else
                    {
                        return releasesToInstall.Where(r => !r.IsDeprecated)
                                                .OrderByDescending(r => !r.IsCompatibilityOverridden)
                                                .ThenByDescending(r => r.GetBuildPreRelease() == prerelease)
                                                .ThenByDescending(r => r.GetAvailableDependentFamilies().Count())
                                                .ThenBy(r => r.Order)
                                                .ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the release by version.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        public IRelease GetReleaseByVersion(string version)
        {
            if (_compatiblePackageList == null || _compatiblePackageList.Count == 0)
            {
                return null;
            }

            return _compatiblePackageList.FirstOrDefault(r => r.Version == version);
        }

        #endregion

        #region IFamily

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
            get { return string.Empty; }
        }

        public string GetName(string locale)
        {
            return (Name);
        }

        public string GetDescription(string locale)
        {
            return (Description);
        }

        public string GetEULA(string locale)
        {
            return (EULA);
        }

        public Guid Guid
        {
            get { return Id; }
        }

        public IEnumerable<Cyletec.NDI.Common.Models.IOption> GetOptions()
        {
            return Options;
        }

        public int DependencyDepth
        {
            get
            {
                if (_dependencyDepth == null)
                {
                    // Cached once: the depth of the selected release, or the deepest release in
                    // the family when nothing real is selected. Reset clears the cache.
                    _dependencyDepth = (ReleaseSelected != null && ReleaseSelected != Release.None) ?
                        ((Release)ReleaseSelected).DependencyDepth :
                        Releases.Max(r => ((Release)r).DependencyDepth);
                }
                return (int)_dependencyDepth;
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
                if (_isUnity == null)
                {
                    _isUnity = Options.Any(o => o.Name == "Unity" && o.Category.Id == Cyletec.NDI.Common.Constants.Categories.Sandbox);
                }

                return (bool)_isUnity;
            }
        }

        public bool IsBezel
        {
            get
            {
                if (_isBezelEngine == null)
                {
                    _isBezelEngine = Options.Any(o => o.Name == "Bezel Engine" && o.Category.Id == Cyletec.NDI.Common.Constants.Categories.Sandbox);
                }

                return (bool)_isBezelEngine;
            }
        }

        public bool IsSystemUpdater
        {
            get
            {
                if (_isSystemUpdater == null)
                {
                    _isSystemUpdater = Options.Any(o => o.Name == "SystemUpdater" && o.Category.Id == Cyletec.NDI.Common.Constants.Categories.Sandbox);
                }

                return (bool)_isSystemUpdater;
            }
        }

        public string UnityLocale
        {
            get
            {
                return _unityLocale;
            }
            set
            {
                // The locale may only be set on the Unity toolset. A non-empty value is lowercased
                // for the check and must be one of the two-letter locales of the compatible SDK
                // releases, unless there are none; the value is stored as given.
                if (!this.IsUnityToolset())
                {
                    throw new Exception("UnityLocale can only be set on Unity.");
                }

                if (!string.IsNullOrEmpty(value))
                {
                    var locale = value.ToLowerInvariant();
                    var sdk_locales =
                        (ReleaseSelected == null ? Releases : ReleaseSelected.AsEnumerable())
                        .SelectMany(r => r.CompatibleReleases)
                        .Where(r => r.Family.Name == CyletecSDKName)
                        .SelectMany(r => r.Locales)
                        .Select(l => l.TwoLetterISOLanguageName)
                        .Distinct();

                    if (sdk_locales.Any() && !sdk_locales.Contains(locale))
                    {
                        throw new Exception("'" + value + "' is not a valid value for UnityLocale.  Must be " + String.Join(",", sdk_locales) + ".");
                    }
                }
                _unityLocale = value;
            }
        }

        #endregion


        #endregion
    }
}
