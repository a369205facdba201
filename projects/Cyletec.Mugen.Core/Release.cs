/*
 * Models one installable release and answers questions about it against a loaded context of
 * releases, families, platforms, regions and environments. Import code fills the raw data through
 * the Add methods and the Context setter, which also pushes the context into every dependency and
 * compatibility. Graph views such as dependency releases, add-ons, parents and depth are then
 * resolved lazily from the context and cached in private fields until
 * ClearCachedDependencyCalculations resets them. SetEnvironmentCompatibilities takes the ids of an
 * environment's releases, decides CurrentEnvironmentCompatible and records why any rule was
 * overridden. Download and install progress arrives through the IProgress Report overloads and
 * raises change notifications for ProgressText and related bound properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Infrastructure.Downloads;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using Prism.Mvvm;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a Mugen release.
    /// </summary>
    [DebuggerDisplay("{Name} ({Version}) - {Id}")]
    public class Release : BindableBase, IRelease, Cyletec.NDI.Common.Models.IRelease, IProgress<int>, IProgress<uint>, IProgress<long>, IProgress<DownloadProgress>
    {
        #region Overrides

        /// <summary>
        /// Produces "Name (Version) [Action] - Id", so a release named Foo at version 1.2 with
        /// Action Update reads "Foo (1.2) [Update] - " followed by its Guid.
        /// </summary>
        public override string ToString()
        {
            return this.Name + " (" + this.Version + ") [" + this.Action.ToString() + "] - " + this.Id.ToString();
        }
        #endregion

        #region Fields
        /// <summary>
        /// DisplayVersion compares these three keys against the end of Name, ignoring case, but
        /// only for releases in a documentation family.
        /// </summary>
        public const string EnglishDocumentationKey = "English Document";
        public const string JapaneseDocumentationKey = "Japanese Document";
        public const string BothDocumentationKey = "Documents (English and Japanese)";

        /// <summary>
        /// Filled on the first read of RawSize and never reset afterwards, including by
        /// ClearCachedDependencyCalculations.
        /// </summary>
        private ulong? _rawSize;

        /// <summary>
        /// Memo for DependencyDepth; null means the depth has not been computed since the last
        /// clear.
        /// </summary>
        private int? _cachedDependencyDepth;

        /// <summary>
        /// Resolved dependency lists. They are reset to null by ClearCachedDependencyCalculations
        /// so that the next read looks the releases up again in the current Context.
        /// </summary>
        private IEnumerable<IRelease> _cachedDependencyReleases;

        private IEnumerable<IRelease> _cachedRuntimeDependencyReleases;

        /// <summary>
        /// Memo for AllDependenciesWithAddOnParents; its by-family view below is built from it and
        /// cleared together with it.
        /// </summary>
        private ISet<IRelease> _cachedAllDependenciesWithAddOnParents;

        private ISet<IFamily> _cachedAllDependenciesWithAddOnParentsByFamily;

        private ISet<IRelease> _cachedAllDependencies;

        /// <summary>
        /// Releases whose direct or runtime dependency set contains this release; computing it
        /// reads AllDependencies on every release in the context.
        /// </summary>
        private ISet<IRelease> _cachedDependents;

        private ISet<IFamily> _allDependencyFamilies;

        private IEnumerable<IRelease> _cachedAddOnParents;

        /// <summary>
        /// Releases that list this one as a dependency or as an add-on. DependencyDepth walks
        /// upward through it.
        /// </summary>
        private IEnumerable<IRelease> _cachedDependencyParents;

        /// <summary>
        /// Memo for CompatibleReleases. It is ignored and rebuilt on every read while Context is an
        /// IRecorder.
        /// </summary>
        private IEnumerable<IRelease> _cachedCompatibleReleases;

        /// <summary>
        /// Paired with the flag below, so a null result is cached as well and is not looked up
        /// again. ClearCachedDependencyCalculations does not reset either field.
        /// </summary>
        private IFamily _addOnParentFamily;
        //shouldn't have to worry about reevaluating this since it is internal data
        private bool _cachedAddOnParentFamily;

        /// <summary>
        /// Installation status of the release
        /// </summary>
        private ReleaseInstallationStatus _status;

        /// <summary>
        /// Download progress percentage
        /// </summary>
        private uint _progress;

        /// <summary>
        /// Flat list of every compatibility PackageRef, built by processCompatibilities.
        /// CompatibilityGuidList rebuilds it whenever it is null or empty.
        /// </summary>
        private List<Guid> compatList;

        /// <summary>
        /// Every DownloadProgress reported for this release. All byte totals and time estimates are
        /// sums over this set, and membership depends on DownloadProgress equality.
        /// </summary>
        private readonly ISet<DownloadProgress> _allDownloads = new HashSet<DownloadProgress>();
        /// <summary>
        /// Guards _allDownloads. Report reads BytesTransferred and TotalSizeInBytesToDownload while
        /// it already holds the lock, which works because C# lock is reentrant on the same thread.
        /// </summary>
        private readonly object DownloadProgressLock = new object();

        //This represents the ids of the environment list that we are currently checking against to determine compatibility
        private IEnumerable<Guid> _currentEnvironmentCompatibilityIds;

        /// <summary>
        /// SetEnvironmentCompatibilities reads IsUnsafe and MegazarfMode from this context, so it
        /// must be assigned before that method runs with a non-empty id list.
        /// </summary>
        private IApplicationContext _applicationState;
        /// <summary>
        /// Resolved lazily by Family. A null result is not kept, so the lookup runs again on each
        /// read until a context supplies a match.
        /// </summary>
        private IFamily _family;
        private ISet<IRelease> _addOns;
        /// <summary>
        /// Reassigning this field through the Context setter does not clear the dependency caches;
        /// call ClearCachedDependencyCalculations afterwards.
        /// </summary>
        private MugenContextBase _context;

        /// <summary>
        /// Region Guids matched by Regions; CloneInternal replaces the whole set, so the field
        /// cannot be readonly.
        /// </summary>
        private HashSet<Guid> _regionRefs = new HashSet<Guid>();
        private readonly List<CultureInfo> _locales = new List<CultureInfo>();
        /// <summary>
        /// Serializes SetEnvironmentCompatibilities so that two concurrent evaluations cannot
        /// interleave their writes to the override reasons and CurrentEnvironmentCompatible.
        /// </summary>
        private object syncLock = new object();
        #endregion

        #region Properties

        public IApplicationContext AppContext
        {
            get { return _applicationState; }
            set { _applicationState = value; }
        }

        public Guid Id { get; set; }

        public int ServerVersion { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Uses the word "Documents" in place of the family name for documentation releases, then
        /// appends DisplayVersion after a space.
        /// </summary>
        public string DisplayName
        {
            get { return ( this.Family.IsDocumentationSDK() ? "Documents" : this.Family.Name ) + " " + this.DisplayVersion; }
        }

        public string DisplayVersion
        {
            // The checks run in order. Documentation names pick a language label, then a Unity
            // toolset family with a locale adds that locale, then any release locales are listed,
            // and otherwise the plain Version is returned. A documentation name that matches none
            // of the keys falls through to the later checks.
            get
            {
                if ( this.Family.IsDocumentationSDK() )
                {
                    if ( this.Name.EndsWith( EnglishDocumentationKey, StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        return Localization.Labels_English;
                    }
                    if ( this.Name.EndsWith( JapaneseDocumentationKey, StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        return Localization.Labels_Japanese;
                    }
                    if ( this.Name.EndsWith( BothDocumentationKey, StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        return Localization.Labels_EnglishAndJapanese;
                    }
                }
                // With Version "3.0" and a family UnityLocale of "X", the result is "3.0 (X)", and
                // the release's own Locales are not consulted.
                if ( this.Family.IsUnityToolset() && !string.IsNullOrEmpty( this.Family.UnityLocale ) )
                {
                    return string.Format( "{0} ({1})", this.Version, this.Family.UnityLocale );
                }
                string displayVersion = string.Empty;
                if ( this.Locales.Any() )
                {
                    // Each locale contributes the first two letters of its ISO language name, so
                    // Version "2.1" with en-US and ja-JP gives "2.1 (en, ja)".
                    displayVersion = string.Format( "{0} ({1})", this.Version, string.Join( ", ", this.Locales.Select( l => l.TwoLetterISOLanguageName.Substring( 0, 2 ) ) ) );
                }
                else
                {
                    displayVersion = this.Version;
                }
                return displayVersion;
            }
        }

        /// <summary>
        /// Reads the ids from the most recent SetEnvironmentCompatibilities call. A null or empty
        /// id list gives false, and otherwise the result depends only on whether this Id is in that
        /// list.
        /// </summary>
        public bool IsCurrentlySelectedSDK()
        {
            if ( _currentEnvironmentCompatibilityIds == null || !_currentEnvironmentCompatibilityIds.Any() )
            {
                return false;
            }
            return _currentEnvironmentCompatibilityIds.Contains( this.Id );
        }

        public int Order { get; set; }

        /// <summary>
        /// Call this on every release in the context after the graph or the context changes. Depth,
        /// dependents and parents of one release read the cached values of other releases, so
        /// clearing only one leaves its neighbours stale. _family, _rawSize, compatList and the
        /// add-on parent family stay as they were.
        /// </summary>
        public void ClearCachedDependencyCalculations()
        {
            this._cachedDependencyDepth = default(int?);
            this._cachedDependencyReleases = null;
            this._cachedRuntimeDependencyReleases = null;
            this._cachedAllDependenciesWithAddOnParents = null;
            this._cachedAllDependencies = null;
            this._allDependencyFamilies = null;
            this._cachedAddOnParents = null;
            this._cachedAllDependenciesWithAddOnParentsByFamily = null;
            this._cachedCompatibleReleases = null;
            this._cachedDependents = null;
            this._cachedDependencyParents = null;
            this._addOns = null;
        }

        /// <summary>
        /// Picks the first family in the context whose ReleaseRefs contains this Id. With no
        /// Context the result is null and the lookup is retried on the next read.
        /// </summary>
        public IFamily Family
        {
            get
            {
                if ( _family == null )
                {
                    _family = this.Context == null ? null : this.Context.Families.FirstOrDefault( f => f.ReleaseRefs.Contains( this.Id ) );
                }
                return _family;
            }
        }

        public string Description { get; set; }

        public string EULA { get; set; }

        public string Version { get; set; }

        public string InstallDirectory { get; set; }

        public string Installcmd { get; set; }

        public string Uninstallcmd { get; set; }

        public bool DefaultSelection { get; set; }

        public bool express { get; set; }

        /// <summary>
        /// The url to a documentation website explaining more about the release
        /// </summary>
        public string DetailsUrl { get; set; }

        public bool Downloaded { get; set; }

        /// <summary>
        /// Indicates whether this is the release that was installed 
        /// This is only relevant in the recorder
        /// </summary>
        public bool InstallationRecorded
        {
            // Uses reference identity, so a clone that shares the installed release's Id still
            // reports false.
            get { return object.ReferenceEquals(this.Family.ReleaseInstalled, this); }
        }

        //masterable note
        public string MasterableNote { get; internal set; }

        /// <summary>
        /// Indicates the release installed.
        /// DEPRECATED (pending full removal): Only relevant for packages since the indication of whether the release is installed is on family 
        /// </summary>        
        public bool Installed
        {
            // Compares by Id against the family's ReleasesInstalled. The family must be the
            // concrete Family type, because the cast throws InvalidCastException for any other
            // IFamily implementation.
            get
            {
                var family = this.Family;
                if ( family == null ) { return false; }
                bool installed = false;
                var releaseList = ((Family) family).ReleasesInstalled;
                if ( releaseList != null && releaseList.Any( r => r.Id.Equals( this.Id ) ) )
                {
                    installed = true;
                }
                return installed;
            }
        }
        /// <summary>
        /// Indicates the qualifier ("hard float", "soft float", ...).  
        /// </summary>
        public string Qualifier { get; set; }

        public ReleaseAttributes Attributes { get; set; }

        /// <summary>
        /// The current installation state
        /// </summary>
        public ReleaseInstallationStatus Status
        {
            get { return _status; }
            // ProgressText and HasPendingActions are computed from Status, so their notifications
            // are raised here for bound views to refresh.
            set
            {
                SetProperty( ref _status, value );
                OnPropertyChanged( "ProgressText" );
                OnPropertyChanged( "HasPendingActions" );
                OnPropertyChanged( "HasStatusMessage" );
            }
        }

        public string ProgressText
        {
            get
            {
                // Each status maps to a localized label. A status without a case falls back to its
                // enum name.
                switch ( this.Status )
                {
                    case ReleaseInstallationStatus.None:
                        return Localization.InstallerViewModel_ProgressPending;
                    case ReleaseInstallationStatus.Waiting:
                        return Localization.InstallerViewModel_ProgressWaiting;
                    case ReleaseInstallationStatus.Cancelled:
                        return Localization.InstallerViewModel_ProgressCancelled;
                    case ReleaseInstallationStatus.Downloading:
                        // Until the first bytes are counted across all downloads, the pending text
                        // is shown instead of a size pair.
                        if ( this.BytesTransferred == 0 )
                        {
                            return Localization.InstallerViewModel_ProgressDownloadPending;
                        }
                        // Both figures are sums over every reported download and are formatted
                        // with Utils.SizeConverter.
                        string transferred = Utils.SizeConverter( (ulong)this.BytesTransferred, false );               
                        string total = Utils.SizeConverter( (ulong)this.TotalSizeInBytesToDownload, false );

                        var timeRemaining = TimeRemaining.ToDisplayString();
                        var downloadText = $"{Localization.InstallerViewModel_ProgressDownloading}{transferred}/{total}";
                        // At Progress 100 the completed label is appended. Any other value appends
                        // the summed TimeRemaining followed by "left".
                        if ( Progress == 100 )
                        {
                            downloadText = $"{downloadText} ({Localization.InstallerViewModel_ProgressCompleted})";
                        }
                        else
                        {
                            downloadText = $"{downloadText} ({timeRemaining} left)"; 
                        }
                        return downloadText;
                    case ReleaseInstallationStatus.DownloadFailed:
                        return Localization.InstallerViewModel_ProgressDownloadFailed;
                    case ReleaseInstallationStatus.Precheck:
                        return Localization.InstallerViewModel_ProgressPrecheck;
                    case ReleaseInstallationStatus.PrecheckFailed:
                        return Localization.InstallerViewModel_ProgressPrecheckFailed;
                    case ReleaseInstallationStatus.Prechecked:
                        return Localization.InstallerViewModel_ProgressPrechecked;
                    case ReleaseInstallationStatus.Installing:
                        return Localization.InstallerViewModel_ProgressInstalling;
                    case ReleaseInstallationStatus.Installed:
                        return Localization.InstallerViewModel_ProgressInstallCompleted;
                    case ReleaseInstallationStatus.InstallationFailed:
                        return Localization.InstallerViewModel_ProgressInstallFailed;                    
                    case ReleaseInstallationStatus.PostInstall:
                        return Localization.InstallerViewModel_ProgressPostInstall;
                    case ReleaseInstallationStatus.PostInstallionFailed:
                        return Localization.InstallerViewModel_ProgressPostInstallFailed;
                    case ReleaseInstallationStatus.Uninstalling:
                        return Localization.InstallerViewModel_ProgressUninstalling;
                    case ReleaseInstallationStatus.UninstallFailed:
                        return Localization.InstallerViewModel_ProgressUninstallFailed;
                    case ReleaseInstallationStatus.RollingBack:
                        return Localization.InstallerViewModel_ProgressRollingBack;
                    case ReleaseInstallationStatus.Completed:
                        return Localization.InstallerViewModel_ProgressCompleted;
                }
                return this.Status.ToString();
            }
        }

        public bool HasPendingActions
        {
            get
            {
                // Only seven statuses end pending work: Completed, Cancelled and the five failure
                // statuses. Every other status, including None and Installed, still counts as
                // pending.
                return !(this.Status == ReleaseInstallationStatus.Completed ||
                    this.Status == ReleaseInstallationStatus.DownloadFailed ||
                    this.Status == ReleaseInstallationStatus.InstallationFailed ||
                    this.Status == ReleaseInstallationStatus.PostInstallionFailed ||
                    this.Status == ReleaseInstallationStatus.UninstallFailed ||
                    this.Status == ReleaseInstallationStatus.Cancelled ||
                    this.Status == ReleaseInstallationStatus.PrecheckFailed);
            }
        }

        public bool HasStatusMessage
        {
            get { return !string.IsNullOrEmpty( this.StatusMessage ); }
        }

        public string StatusMessage { get; set; }

        public uint Progress
        {
            get { return this._progress; }
            // ProgressText includes the completed check on Progress, so it is re-announced with
            // every change.
            set
            {
                SetProperty( ref _progress, value );
                OnPropertyChanged( "ProgressText" );
            }
        }

        /// <summary>
        /// Sums the bytes transferred across every reported download, and is 0 before the first
        /// report.
        /// </summary>
        public long BytesTransferred
        {
            get
            {
                lock ( DownloadProgressLock )
                {
                    return this._allDownloads.Sum( d => d.BytesTransferred );
                }
            }
        }

        public long TotalSizeInBytesToDownload
        {
            get
            {
                lock ( DownloadProgressLock )
                {
                    // Snapshots the set into a list before summing, while still holding the lock.
                    return this._allDownloads.ToList().Sum( d => d.TotalBytes );
                }
            }
        }

        public string Size { get { return Utils.SizeConverter( this.RawSize, false ); } }

        /// <summary>
        /// Returns exact size of the release, in bytes (calculated as the sum of pieces)
        /// </summary>
        public ulong RawSize
        {
            // Adds up the piece lengths once and keeps the result; pieces of 100 and 250 bytes
            // give 350. Pieces added after the first read are not counted.
            get { return (this._rawSize ?? (this._rawSize = (ulong)this.Pieces.Sum( p => p.Length ))).Value;
            }
        }

        /// <summary>
        /// Indicates the format of the release's packaging
        /// </summary>
        public PackagingFormat PackagingFormat { get; set; }

        #region Exit code section
        /// <summary>
        /// Exit codes of the release
        /// </summary>
        public IList<IExitCode> ExitCodes { get; set; }
        #endregion

        #region Dependency section

        /// <summary>
        /// Dependencies of the release
        /// </summary>
        public IList<IDependency> Dependencies { get; set; }

        /// <summary>
        /// Referencies of the release
        /// </summary>
        public IList<IDependency> RuntimeDependencies { get; set; }
        public ISet<IRelease> AllDependenciesWithAddOnParents
        {
            // Unions the direct dependencies, the add-on parents of any add-on direct dependency,
            // the runtime dependencies and the add-on parents of any add-on runtime dependency,
            // then removes duplicates. Parents whose family is the currently selected SDK are
            // excluded. For example, an add-on dependency A with parent P yields both A and P,
            // unless P's family is selected. Every add-on dependency must be a concrete Release
            // because of the cast.
            get { return this._cachedAllDependenciesWithAddOnParents ?? (this._cachedAllDependenciesWithAddOnParents = new HashSet<IRelease>( this.DependencyReleases.Union( this.DependencyReleases.Where( r => r.Family.IsAddOn() ).SelectMany( r => ((Release)r).AddOnParents.Where( p => !p.Family.IsCurrentlySelectedSDK() ) ) ).Union( this.RuntimeDependencyReleases ).Union( this.RuntimeDependencyReleases.Where( r => r.Family.IsAddOn() ).SelectMany( r => ((Release)r).AddOnParents.Where( p => !p.Family.IsCurrentlySelectedSDK() ) ) ).Distinct().OrderBy( r => r.Family.IsAddOn() ) )); }
        }

        public ISet<IFamily> AllDependenciesWithAddOnParentsByFamily
        {
            // The distinct families of the set above, ordered by each family's DependencyDepth
            // before being placed in the set.
            get { return this._cachedAllDependenciesWithAddOnParentsByFamily ?? (this._cachedAllDependenciesWithAddOnParentsByFamily = new HashSet<IFamily>( this.AllDependenciesWithAddOnParents.Select( pr => pr.Family ).Distinct().OrderBy( r => r.DependencyDepth ) )); }
        }

        public ISet<IRelease> AllDependents
        {
            get
            {
                if ( this._cachedDependents == null )
                {
                    // Looks one level deep only, because AllDependencies holds just direct and
                    // runtime dependencies. The first read also builds and caches AllDependencies
                    // for every release in the context.
                    var depedents = Context.Releases.Where( r => r.AllDependencies.Contains( this ) );
                    this._cachedDependents = new HashSet<IRelease>( depedents );
                }
                return this._cachedDependents;
            }
        }

        public ISet<IRelease> AllDependencies
        {
            get
            {
                if ( this._cachedAllDependencies == null )
                {
                    // Combines direct and runtime dependencies without following them further, so
                    // a dependency of a dependency is not included.
                    var deps = this.DependencyReleases.Union( this.RuntimeDependencyReleases ).Distinct().OrderBy( d => d.IsAddOn() );
                    this._cachedAllDependencies = new HashSet<IRelease>( deps );
                }
                return this._cachedAllDependencies;
            }
        }

        public ISet<IFamily> AllDependencyFamilies
        {
            // The families of AllDependencies, with a family reached through several releases
            // counted once.
            get { return this._allDependencyFamilies ?? (this._allDependencyFamilies = new HashSet<IFamily>( this.AllDependencies.Select( r => r.Family ) )); }
        }

        public ISet<IRelease> AddOns
        {
            get
            {
                // Cached until ClearCachedDependencyCalculations runs.
                return this._addOns ?? (this._addOns = new HashSet<IRelease>( Context.Releases.Where( r => r.AddOnParentFamily == this.Family && r.AddOnToRefs.Contains( this.Id ) ) ) );
            }
        }

        public IEnumerable<CultureInfo> Locales
        {
            get { return _locales; }
        }

        /// <summary>
        /// Returns a list of dependency releases
        /// </summary>
        public IEnumerable<IRelease> DependencyReleases
        {
            get
            {
                // Returns an empty sequence without caching when there are no dependencies or no
                // context, so a later context is picked up.
                if ( this.Dependencies == null || this.Context == null ) { return Enumerable.Empty<IRelease>(); }
                if ( this._cachedDependencyReleases != null ) { return this._cachedDependencyReleases; }
                // Flattens every PackageRef, drops ids that are missing from the context and
                // resolves the rest. Refs X and Y with Y absent yield just [X], and duplicate refs
                // stay duplicated.
                this._cachedDependencyReleases = this.Dependencies.SelectMany( d => d.PackageRefs ).Where( pid => this.Context.Releases.ContainsKey( pid ) )
                                              .Select( pr => this.Context.Releases.GetById( pr ) ).ToList();
                return this._cachedDependencyReleases;
            }
        }

        /// <summary>
        /// Returns a list of runtime dependency releases
        /// runtime dependency are less relevant and can be ignore safely if it's not installed or if it's not able to be installed
        /// </summary>
        public IEnumerable<IRelease> RuntimeDependencyReleases
        {
            get
            {
                // Follows the same rules as DependencyReleases: nothing is cached without a
                // context, and unknown ids are skipped.
                if ( this.RuntimeDependencies == null || this.Context == null ) { return Enumerable.Empty<IRelease>(); }
                if ( this._cachedRuntimeDependencyReleases != null ) { return this._cachedRuntimeDependencyReleases; }
                this._cachedRuntimeDependencyReleases = this.RuntimeDependencies.SelectMany( d => d.PackageRefs ).Where(pr => this.Context.Releases.ContainsKey(pr) )
                                              .Select( pr => this.Context.Releases.GetById( pr ) ).ToList();
                return this._cachedRuntimeDependencyReleases;
            }
        }

        /// <summary>
        /// Returns a list of compatible releases (themselves included)
        /// </summary>
        public IEnumerable<IRelease> CompatibleReleases
        {
            get
            {
                //need to flush cachedCompatibleReflease list after we import a new context
                if ( this._cachedCompatibleReleases == null || this.Context is IRecorder )
                {
                    if ( this.Compatibilities == null || this.Context == null )
                        return Enumerable.Empty<IRelease>();
                    // Resolves every compatibility PackageRef that the context knows. Duplicates
                    // are kept, and ids the context lacks are skipped.
                    var compatibles = this.Compatibilities.SelectMany( c => c.PackageRefs ).Where( id => this.Context.Releases.ContainsKey( id ) )
                                                     .Select( pr => this.Context.Releases.GetById( pr ) ).ToList();

                    // An SDK release always appears in its own compatible list, even when no
                    // compatibility ref names it.
                    if ( this.IsSDK && !compatibles.Contains( this ) )
                        compatibles.Add( this );
                    this._cachedCompatibleReleases = compatibles;
                }

                return this._cachedCompatibleReleases;
            }
        }

        /// <summary>
        /// Returns compatibility of the release
        /// </summary>
        public IList<ICompatibility> Compatibilities { get; set; }

        /// <summary>
        /// Packages that make of the release separated by data chunks
        /// </summary>
        public IList<IFile> Pieces { get; set; }

        /// <summary>
        /// List of platform releases this release is compatible with.
        /// </summary>
        public IEnumerable<IPlatform> Platforms
        {
            get
            {
                // Builds a fresh list on each read, keeping only the context platforms whose Id is
                // in PlatformRefs.
                if ( Context == null )
                    return Enumerable.Empty<IPlatform>();

                return Context.Platforms.Where( p => PlatformRefs.Contains( p.Id ) ).ToList();
            }
        }

        /// <summary>
        /// List of platform IDs this release is compatible with.
        /// </summary>
        public ISet<Guid> PlatformRefs { get; private set; }

        /// <summary>
        /// List of regions associated with this release.
        /// </summary>
        public IEnumerable<IRegion> Regions
        {
            get
            {
                // Returns a deferred query, so the filter runs each time the result is enumerated,
                // against the context at that moment.
                return Context != null ? Context.Regions.Where( r => _regionRefs.Contains( r.Guid ) ) : Enumerable.Empty<IRegion>();
            }
        }

        ///<summary>
        ///Deepest path links in the release
        ///Is used for importing
        /// </summary>
        public int DeepestPathLength { get; set; }

        internal bool IsValid { get; set; }

        /// <summary>
        /// Indicates whether this is a recorder only release 
        /// This is only relevant for the recorder since it will need to import the unsupported releases
        /// so that the recorder can record the history of a family accurately.
        /// </summary>
        public bool RecorderOnly { get; set; }

        /// <summary>
        /// Getter for filling the list of compatible release
        /// </summary>
        public List<Guid> CompatibilityGuidList
        {

            get
            {
                // An empty list is treated as not built, so a release without compatibilities
                // rebuilds it on every read. A non-empty list is not rebuilt when compatibilities
                // are added later.
                if ( this.compatList == null || compatList.Count == 0 )
                    this.processCompatibilities();
                return compatList;
            }
        }

        #endregion

        /// <summary>
        /// Indicates whether release is compatible to the current environment or 
        /// is compatible by dependency to another release which is compatible
        /// </summary>
        public bool CurrentEnvironmentCompatible { get; set; }

        public OverrideReason CompatibilityOverrideReason { get; internal set; }

        public bool IsCompatibilityOverridden
        {
            get
            {
                // True whenever SetEnvironmentCompatibilities left a reason other than None, such
                // as an unsafe-mode or installed-release override.
                return !this.CompatibilityOverrideReason.Equals( OverrideReason.None );
            }
        }

        public OverrideReason DependencyOverrideReason { get; internal set; }

        public bool IsDependencyOverriden
        {
            get
            {
                // No code in this class assigns DependencyOverrideReason a value other than None;
                // SetEnvironmentCompatibilities resets it, and Clone copies it.
                return !this.DependencyOverrideReason.Equals( OverrideReason.None );
            }
        }

        /// <summary>
        /// When assigned to a specific environment, the provisioning location of the selected environment is remembered and assigned to the release
        /// </summary>
        public string EnvironmentRoot { get; set; }

        /// <summary>
        /// Global accessor to Family.IsSDK 
        /// </summary>
        public bool IsSDK
        {
            get
            {
                // A release whose family cannot be resolved is treated as not being an SDK.
                return this.Family != null ? this.Family.IsSDK : false;
            }
        }

        public InstallerAction Action { get; internal set; }

        /// <summary>
        /// Force a particular action instead of allowing the release to auto calucate the proper action
        /// </summary>
        /// <param name="action"></param>
        public void ForceAction(InstallerAction action) { this.Action = action; }

        public MugenContextBase Context
        {
            get
            {
                return _context;
            }
            // Besides storing the context, every dependency, runtime dependency and compatibility
            // receives it as its Manifest. Each one must therefore be a Dependency instance,
            // compatibilities included, or the cast throws.
            internal set
            {
                _context = value;
                this.Dependencies.ForEach( d => ( (Dependency)d ).Manifest = value );
                this.RuntimeDependencies.ForEach( d => ( (Dependency)d ).Manifest = value );
                this.Compatibilities.ForEach( c => ( (Dependency)c ).Manifest = value );
            }
        }

        /// <summary>
        /// Starts as a List because AddMasterable casts this property to IList when it adds an
        /// item.
        /// </summary>
        public IEnumerable<IMasterable> Masterable { get; internal set; } = new List<IMasterable>();

        public ISet<Guid> AddOnToRefs { get; set; } = new HashSet<Guid>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Release class.
        /// </summary>
        public Release()
        {
            // All collections are created here, so the Add methods and the Context setter can be
            // used right away without null checks.
            this.IsValid = false;
            this.RecorderOnly = false;
            this.ExitCodes = new List<IExitCode>();
            this.Dependencies = new List<IDependency>();
            this.Compatibilities = new List<ICompatibility>();
            this.RuntimeDependencies = new List<IDependency>();
            this.PlatformRefs = new HashSet<Guid>();
            this.Pieces = new List<IFile>();
            this.EULA = string.Empty;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Ignores a null code and returns the live ExitCodes list rather than a copy.
        /// </summary>
        public IList<IExitCode> AddExitCodeAndReturnList( IExitCode code )
        {
            this.AddExitCode( code );

            return ExitCodes;
        }

        public void AddExitCode( IExitCode code )
        {
            if ( code != null )
            {
                this.ExitCodes.Add( code );
            }
        }

        public void AddDependency( IDependency dep )
        {
            if ( dep != null )
            {
                this.Dependencies.Add( dep );
            }
        }

        internal void AddRuntimeDependency( IDependency dependency )
        {
            this.RuntimeDependencies.Add( dependency );
        }

        internal void AddLocale( string locale )
        {
            // The CultureInfo constructor throws CultureNotFoundException for an unknown name.
            // Adding the same locale twice lists it twice in DisplayVersion.
            var ci = new CultureInfo( locale );
            this._locales.Add( ci );
        }

        /// <summary>
        /// Adds the given compatibility to release's compatiblity collection. 
        /// </summary>
        /// <param name="comp"></param>
        public void AddCompatibility( ICompatibility comp )
        {
            if ( comp != null )
            {
                this.Compatibilities.Add( comp );
            }
        }

        /// <summary>
        /// Adds the given buildpiece to the release's piece list.
        /// </summary>
        /// <param name="piece">A package of the piece.</param>
        public void AddPiece( IFile piece )
        {
            if ( piece != null )
            {
                this.Pieces.Add( piece );
            }
        }

        /// <summary>
        /// Adds the given platform to the release's platform list.
        /// </summary>
        /// <param name="platformId">Platform IDs to add</param>
        public void AddPlatform( Guid platformId )
        {
            // PlatformRefs is a set, so adding the same platform twice has no effect.
            this.PlatformRefs.Add( platformId );
        }

        internal void AddRegionRef( Guid regionId )
        {
            _regionRefs.Add( regionId );
        }

        internal void AddMasterable( IMasterable masterable )
        {
            // A null value is ignored. The cast requires Masterable to still hold a list, which is
            // true for the initial value and for clones.
            if ( masterable == null ) { return; }
            ( (IList<IMasterable>)Masterable ).Add( masterable );
        }

        public virtual IRelease Clone()
        {
            // Copies AppContext before the data. The clone has no Context, caches, Status or
            // downloads, so its graph properties stay empty until a Context is assigned.
            var clone = new Release { AppContext = this.AppContext };
            CloneInternal( clone );
            return clone;
        }

        protected void CloneInternal(Release release)
        {
            release.ExitCodes = new List<IExitCode>( this.ExitCodes );
            // Dependencies and compatibilities are cloned item by item, so assigning a Context to
            // the clone rewrites the copies' Manifest and not the original's. Exit codes, pieces
            // and masterables are shallow copies that share their items.
            release.Dependencies = new List<IDependency>( this.Dependencies.Select( d => d.Clone() ) );
            release.Compatibilities = new List<ICompatibility>( this.Compatibilities.Select( c => (ICompatibility)c.Clone() ) );
            release.RuntimeDependencies = new List<IDependency>( this.RuntimeDependencies.Select( d => d.Clone() ) );
            release.Masterable = new List<IMasterable>(this.Masterable);
            release.Pieces = new List<IFile>( this.Pieces );
            release.PlatformRefs = new HashSet<Guid>( this.PlatformRefs );
            release._regionRefs = new HashSet<Guid>( this._regionRefs );
            release.IsCancelable = this.IsCancelable;
            release.DefaultSelection = this.DefaultSelection;
            release.Description = this.Description;
            release.EULA = this.EULA;
            release.DetailsUrl = this.DetailsUrl;
            release.Downloaded = this.Downloaded;
            release.EnvironmentRoot = this.EnvironmentRoot;
            release.express = this.express;
            release.Id = this.Id;
            release.Installcmd = this.Installcmd;
            release.InstallDirectory = this.InstallDirectory;
            release.DeepestPathLength = this.DeepestPathLength;
            release.Name = this.Name;
            release.Order = this.Order;
            release.PackagingFormat = this.PackagingFormat;
            // Going through the Progress setter raises change notifications on the new clone.
            release.Progress = this.Progress;
            release.ServerVersion = this.ServerVersion;
            release.Uninstallcmd = this.Uninstallcmd;
            release.Version = this.Version;
            release.Attributes = this.Attributes;
            release.CompatibilityOverrideReason = this.CompatibilityOverrideReason;
            release.DependencyOverrideReason = this.DependencyOverrideReason;
            release.Qualifier = this.Qualifier;
            release.MasterableNote = this.MasterableNote;
            release.RecorderOnly = this.RecorderOnly;
            release.AddOnToRefs = new HashSet<Guid>( this.AddOnToRefs );
            // _locales is readonly, so it is refilled in place rather than replaced.
            release._locales.Clear();
            release._locales.AddRange( this._locales );
        }

        /// <summary>
        /// Stores the environment ids, resets both override reasons and then decides
        /// CurrentEnvironmentCompatible. A null or empty list means compatible. A global, non-SDK
        /// family whose installed release fails the environment goes through an installed-release
        /// path that can return early. Otherwise the release is compatible by direct Id, by
        /// matching compatibility refs or by unsafe rules, and afterwards Force mode and being the
        /// installed release can still grant compatibility.
        /// </summary>
        public void SetEnvironmentCompatibilities( IEnumerable<Guid> compatibilityIds )
        {
            // Stored before the lock is taken; IsCurrentlySelectedSDK reads this field.
            _currentEnvironmentCompatibilityIds = compatibilityIds;

            lock (this.syncLock)
            {
                bool compatible = true;
                this.CompatibilityOverrideReason = OverrideReason.None;
                this.DependencyOverrideReason = OverrideReason.None;
                // With no ids there is no environment to test against, and compatible keeps its
                // initial value true.
                if ( compatibilityIds != null && compatibilityIds.Any() )
                {
                    bool unsafeModeIsEnabled = this._applicationState.IsUnsafe;
                    var releaseCompatibilities = this.Compatibilities;

                    compatible = false;

                    // This path applies only when the release is global, its family is not an SDK,
                    // and the family's installed release is not compatible with the given ids
                    // under the current unsafe setting.
                    if ( IsGlobal && this.Family.ReleaseInstalled != null && !this.Family.IsSDK && !this.Family.ReleaseInstalled.IsCompatibleWith( compatibilityIds, _applicationState.IsUnsafe ) )
                    {
                        var context = this.Context;
                        bool releaseHasInstalledOverride = false;

                        if ( context != null && context.Environments != null )
                        {
                            // Maps each environment release id to its family id and sorts the
                            // result, so the comparison below ignores order.
                            var orderedCompatibilityFamilies = compatibilityIds.Select( r => Context.Releases[r].Family.Id )
                                                                                .OrderBy( f => f );

                            // Keeps environments whose SDK family ids match the ids above exactly
                            // as sorted sequences. Families F2 and F1 match an environment whose
                            // SDK refs are F1 and F2.
                            var environmentsFamilies = context.Environments
                                                              .Where( e => e.SdkRefs.Select( r => r.FamilyId ).OrderBy( f => f ).SequenceEqual( orderedCompatibilityFamilies ) )
                                                              .ToList();

                            // && binds tighter than ||, so this reads as (unsafe mode and the
                            // installed release is compatible) or (any release of the family is
                            // compatible with the ids).
                            var releaseSatisfiesEnvironments = unsafeModeIsEnabled && this.Family.ReleaseInstalled.CurrentEnvironmentCompatible
                                                           || ( this.Family.Releases.Any( r => r.IsCompatibleWith( compatibilityIds, _applicationState.IsUnsafe ) ) );

                            List<IEnvironmentInfo> environmentsWithoutCurrentEnvironment = environmentsFamilies.ToList();
                            environmentsWithoutCurrentEnvironment.Remove( this.Family.CurrentEnvironment );

                            bool otherCompatibleEnvironmentsToConsider = false;
                            
                            if ( environmentsWithoutCurrentEnvironment.Any() )
                            {
                                // Set only when at least one other matching environment exists
                                // besides the family's current one, and each of them has SDK ids
                                // the same as the given ids.
                                otherCompatibleEnvironmentsToConsider = environmentsWithoutCurrentEnvironment.All( e => e.SdkIds.IsTheSameAs( compatibilityIds ) );
                            }

                            //If there is only a single environment to reference, we can safely assume that the release is compatible & that we do not need to evaluate any other releases
                            if ( environmentsFamilies.Count() == 1 && releaseSatisfiesEnvironments )
                            {
                                releaseHasInstalledOverride = true;
                            }
                            else if ( this.Family.ReleaseInstalled == this && releaseSatisfiesEnvironments )
                            {
                                releaseHasInstalledOverride = true;
                            }
                            else if ( otherCompatibleEnvironmentsToConsider && releaseSatisfiesEnvironments )
                            {
                                releaseHasInstalledOverride = true;
                            }
                        }

                        // Without an override, both outcomes return immediately and skip the
                        // Force-mode and installed-release checks further down.
                        if ( !releaseHasInstalledOverride )
                        {
                            if ( releaseCompatibilities != null )
                            {
                                // A compatibility ref that points into the environment still makes
                                // the release compatible, with the reason
                                // IncompatibleVersionAlreadyInstalled recorded.
                                if ( releaseCompatibilities.SelectMany( c => c.PackageRefs ).Intersect( compatibilityIds ).Any() )
                                {
                                    this.CompatibilityOverrideReason = OverrideReason.IncompatibleVersionAlreadyInstalled;
                                    this.CurrentEnvironmentCompatible = true;
                                    return;
                                }
                            }

                            this.CompatibilityOverrideReason = OverrideReason.None;
                            this.CurrentEnvironmentCompatible = false;
                            return;
                        }
                    }

                    //a release can only be compatible with itself if it is in the compatibilityIds list
                    if ( compatibilityIds.Contains( this.Id ) )
                    {
                        compatible = true;
                    }
                    else if ( releaseCompatibilities != null && releaseCompatibilities.Count > 0 )
                    {
                        //if any compatiblitiy ref id matches the environment id, this release is compatible
                        var validFamilyDependenciesInCompatibilityIds = releaseCompatibilities.SelectMany( c => c.PackageRefs ).Intersect( compatibilityIds );

                        var familyVersionRefTotalCount = compatibilityIds.Count();
                        var familyDependencyCompatibilityIdCount = validFamilyDependenciesInCompatibilityIds.Count();

                        // With environment ids {A, B}, refs covering only A are enough in unsafe
                        // mode, and UnsafeModeEnabled is recorded. When refs cover both A and B,
                        // the release is compatible with no reason set.
                        if ( unsafeModeIsEnabled )
                        {
                            // cool - in unsafe mode if any of the environment releases satisfy a given compatbiliity ref--presto!
                            if ( validFamilyDependenciesInCompatibilityIds.Any() )
                            {
                                compatible = true;
                                if ( familyVersionRefTotalCount != familyDependencyCompatibilityIdCount )
                                    this.CompatibilityOverrideReason = OverrideReason.UnsafeModeEnabled;
                            }
                            //or, in unsafe mode, also check if we have any other releases which satisfy the compat ref by family 
                            else
                            {
                                // Gathers the ids of releases compatible with any release in this
                                // family, and the ids of every release in the families of the
                                // environment's releases. Any overlap between the two lists makes
                                // the release compatible under UnsafeModeEnabled.
                                var installedReleaseCompatibilityFamilyIds = this.Family.Releases.SelectMany( r => r.CompatibleReleases ).Select( r => r.Id ).Distinct().ToList();

                                var compatibilityReleaseFamilyRef = compatibilityIds.Where( cid => this.Context.Releases.ContainsKey( cid ) ).SelectMany( id => this.Context.Releases[id].Family.ReleaseRefs ).Distinct().ToList();

                                if ( installedReleaseCompatibilityFamilyIds.Intersect( compatibilityReleaseFamilyRef ).Any() )
                                {
                                    compatible = true;
                                    this.CompatibilityOverrideReason = OverrideReason.UnsafeModeEnabled;
                                }
                            }
                        }
                        else if ( familyVersionRefTotalCount == familyDependencyCompatibilityIdCount )
                        {
                            // all compatibility dependencies are accounted for
                            compatible = true;
                        }
                        else if ( familyDependencyCompatibilityIdCount > 0 && this.Family.IsSDK && this.Family.IsToolSet() )
                        {
                            // For a toolset SDK with partial coverage, the release is compatible
                            // when an uncovered environment id belongs to this release's own
                            // family. Environment {A, T2} with refs {A}, where T2 is in this
                            // family, leaves T2, so the release is compatible.
                            compatible = compatibilityIds.Except( validFamilyDependenciesInCompatibilityIds ).Select( id => Context.Releases[id].Family ).Any( f => f == this.Family );
                        }
                    }

                }

                // always show all as compatible on unsafe mode, customer may force change sdk version
                if ( _applicationState.MegazarfMode == MegazarfMode.Force && !compatible )
                {
                    this.CompatibilityOverrideReason = OverrideReason.UnsafeModeEnabled;
                    compatible = true;
                }

                //if a release is installed, default it to be compatible
                if ( !compatible && this.Family.ReleaseInstalled == this )
                {
                    this.CompatibilityOverrideReason = OverrideReason.ReleaseCompatibleWithItself;
                    compatible = true;
                }

                this.CurrentEnvironmentCompatible = compatible;
            }
        }

        #region private methods

        /// <summary>
        /// Concatenates every compatibility's PackageRefs in order, keeping duplicates.
        /// </summary>
        private void processCompatibilities()
        {
            this.compatList = new List<Guid>();
            foreach ( var compat in this.Compatibilities )
            {
                this.compatList.AddRange( compat.PackageRefs );
            }

        }

        #endregion
        #endregion

        #region IRelease implementation
        /// <summary>
        /// Alias for Id, which the comparisons in the installation dependency checks use.
        /// </summary>
        public Guid Guid
        {
            get { return this.Id; }
        }

        /// <summary>
        /// The locale argument is ignored here, as it is in GetDescription, GetEULA and
        /// GetMasterableNote, so each always returns the single stored value.
        /// </summary>
        public string GetName( string locale )
        {
            return this.Name;
        }

        public string GetDescription( string locale )
        {
            return this.Description;
        }

        public string GetEULA( string locale )
        {
            return this.EULA;
        }

        public string GetVersion()
        {
            return this.Version;
        }

        /// <summary>
        /// Tests a single flag bit, so Attributes that include IsGlobal alongside other flags still
        /// give true.
        /// </summary>
        public bool IsGlobal { get { return ( this.Attributes & ReleaseAttributes.IsGlobal ) == ReleaseAttributes.IsGlobal; } }

        public bool IsCancelable { get; set; }

        public string UninstallCommandLineArgs
        {
            get { return this.Uninstallcmd; }
        }

        public string InstallCommandLineArgs
        {
            get { return this.Installcmd; }
        }

        public bool IsDeprecated
        {
            // A recorder-only release is reported as deprecated.
            get { return RecorderOnly; }
        }

        public IEnumerable<Cyletec.NDI.Common.Models.IRelease> GetDependencies()
        {
            return DependencyReleases;
        }

        public IEnumerable<Cyletec.NDI.Common.Models.IRelease> GetAddOnTos()
        {
            return AddOnParents;
        }

        public IEnumerable<Cyletec.NDI.Common.Models.IRelease> GetCompatibleReleases()
        {
            return this.CompatibleReleases;
        }

        public IEnumerable<Cyletec.NDI.Common.Models.IPlatform> GetPlatforms()
        {
            return this.Platforms;
        }

        public IEnumerable<IExitCode> GetExitCodes()
        {
            return this.ExitCodes;
        }

        public IEnumerable<IFile> GetFiles()
        {
            return this.Pieces;
        }

        public Cyletec.NDI.Common.Models.IFamily GetFamily()
        {
            // Unlike Family, this throws when more than one family references the Id, and it needs
            // a non-null Context. The result is not cached.
            return this.Context.Families.SingleOrDefault( f => f.ReleaseRefs.Contains( this.Id ) );
        }

        public IEnumerable<Cyletec.NDI.Common.Models.IRelease> GetRuntimeDependencies()
        {
            return RuntimeDependencyReleases;
        }

        public bool IsInstallationRunTimeDependency
        {
            // True when some other release selected for installation lists this release, by Guid,
            // among its runtime dependencies.
            get { return this.ReleasesSelectedForInstallation().Any( r => r.GetRuntimeDependencies().Any( d => d.Guid.Equals( Guid ) ) ); }
        }

        public bool IsInstallationInstallTimeDependency
        {
            get
            {
                // Same test as the runtime check above, but against install-time dependencies.
                return this.ReleasesSelectedForInstallation()
                           .Any( r => r.GetDependencies()
                                       .Any( d => d.Guid.Equals( Guid ) ) );
            }
        }

        private IEnumerable<IRelease> ReleasesSelectedForInstallation()
        {
            // Gives an empty sequence unless this release itself is being installed as a
            // Dependency, Update or Reinstall.
            if ( this.Context == null || ( Action != InstallerAction.Dependency && Action != InstallerAction.Update && Action != InstallerAction.Reinstall ) )
            {
                return Enumerable.Empty<IRelease>();
            }
            // Other releases with one of those three actions, excluding this one by Id. The query
            // is deferred and runs again on each enumeration.
            return this.Context.Releases.Where( r => ( r.Action == InstallerAction.Update
                                       || r.Action == InstallerAction.Reinstall
                                       || r.Action == InstallerAction.Dependency )
                                            && !r.Id.Equals( this.Id ) );
        }

        public IEnumerable<IRegion> GetRegions()
        {
            return this.Regions;
        }

        public IEnumerable<string> GetLocales()
        {
            return this.Locales.Select( l => l.Name );
        }

        public IEnumerable<IRelease> DependencyParents
        {
            get
            {
                // Includes releases that list this one as a dependency or as an add-on. It is
                // cleared by ClearCachedDependencyCalculations.
                return this._cachedDependencyParents ?? (this._cachedDependencyParents = this.Context.Releases.Where( r => r.AllDependencies.Contains( this ) || r.AddOns.Contains( this ) ).ToList());
            }
        }

        /// <summary>
        /// Zero for a release that nothing depends on, otherwise one more than its deepest parent.
        /// If C depends on B and B depends on A, then C is 0, B is 1 and A is 2. Every parent must
        /// be a Release, and the parent graph must have no cycles, since a value is cached only
        /// after the recursion returns.
        /// </summary>
        public int DependencyDepth
        {
            get
            {
                if ( this._cachedDependencyDepth.HasValue )
                {
                    return this._cachedDependencyDepth.Value;
                }
                int depth = 0;
                if ( this.DependencyParents.Any() )
                {
                    depth = this.DependencyParents.Max( p => ( (Release)p ).DependencyDepth ) + 1;
                }
                this._cachedDependencyDepth = depth;
                return depth;
            }
        }

        /// <summary>
        /// Does not reset _cachedAddOnParents, so AddOnParents reflects the new id only after
        /// ClearCachedDependencyCalculations.
        /// </summary>
        internal void AddAddOnToRef( Guid id )
        {
            if ( !this.AddOnToRefs.Contains( id ) )
            {
                this.AddOnToRefs.Add( id );
            }
        }

        public IEnumerable<IMasterable> GetMasterable()
        {
            return this.Masterable;
        }

        public string GetMasterableNote( string locale )
        {
            return this.MasterableNote;
        }

        public IEnumerable<IRelease> AddOnParents
        {
            get
            {
                // Resolves each AddOnToRefs id that the context knows, skipping the rest, and
                // caches the list until cleared.
                return this._cachedAddOnParents ?? (this._cachedAddOnParents = this.AddOnToRefs.Where( id => this.Context.Releases.ContainsKey( id ) ).Select( id => this.Context.Releases[id] ).ToList());
            }
        }

        public IFamily AddOnParentFamily
        {
            get
            {
                // Computed once. A release that is not an add-on, or whose parents cannot be
                // resolved yet, keeps null permanently, because the flag is set either way. The
                // first resolved parent decides the family.
                if ( !this._cachedAddOnParentFamily )
                {
                    if ( this.IsAddOn() )
                    {
                        var parent = this.AddOnParents.FirstOrDefault();
                        if ( parent != null )
                        {
                            this._addOnParentFamily = parent.Family;
                        }
                    }
                    this._cachedAddOnParentFamily = true;
                }
                return this._addOnParentFamily;
            }
        }

        public bool IsCoreRelease
        {
            // Core releases are exactly the SDK releases.
            get { return this.IsSDK; }
        }
        #endregion

        #region IProgress implementation
        public TimeSpan TimeRemaining
        {
            get
            {
                lock ( DownloadProgressLock )
                {
                    // Adds the remaining times of all downloads together rather than taking the
                    // longest one.
                    return this._allDownloads.Aggregate( TimeSpan.Zero, ( ts, dp ) => ts.Add( dp.TimeRemaining ) );
                }
            }
        }

        public uint PercentComplete
        {
            get { return this.Progress; }
            // Alias for Progress, so setting it raises the same notifications.
            set { this.Progress = value; }
        }

        public void Report( int percentage )
        {
            // In an unchecked context a negative value wraps, so -1 becomes 4294967295.
            this.Report( (uint)percentage );
        }

        public void Report( uint percentage )
        {
            this.Progress = percentage;
        }

        public void Report( long percentage )
        {
            // The cast keeps only the low 32 bits of the long.
            this.Report( (uint)percentage );
        }

        /// <summary>
        /// Registers each DownloadProgress once and recomputes the overall percent from the summed
        /// bytes. Downloads at 30 of 100 and 20 of 100 give 50 of 200, which is 25. Progress is
        /// written only when the value changes, to avoid redundant notifications.
        /// </summary>
        public void Report( DownloadProgress downloadProgress )
        {
            lock ( DownloadProgressLock )
            {
                if ( !this._allDownloads.Contains( downloadProgress ) )
                {
                    this._allDownloads.Add( downloadProgress );
                }
                uint percent = (uint)( (double)this.BytesTransferred / (double)this.TotalSizeInBytesToDownload * 100d );
                if ( this.Progress != percent )
                {
                    this.Progress = percent;
                }
            }
        }
        #endregion

        /// <summary>
        /// Shared sentinel releases with no context or family. Reinstall, Uninstall and Rollback
        /// use their localized label as both Name and Version, read once when the type initializes.
        /// </summary>
        public static readonly Release None = new Release { Name = string.Empty, Version = string.Empty };
        public static readonly Release Reinstall = new Release { Name = Localization.InstallerDesktopView_Reinstall, Version = Localization.InstallerDesktopView_Reinstall };
        public static readonly Release Uninstall = new Release { Name = Localization.InstallerDesktopView_Uninstall, Version = Localization.InstallerDesktopView_Uninstall };
        public static readonly Release Rollback = new Release { Name = Localization.InstallerDesktopView_RollbackEx, Version = Localization.InstallerDesktopView_RollbackEx };
    }
}
