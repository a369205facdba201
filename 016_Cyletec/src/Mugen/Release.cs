/*
 * Models one installable release: its metadata, install and uninstall commands, downloadable
 * pieces, locales, dependency and compatibility references, and download progress. Most
 * relationship properties resolve stored Guid references against the owning MugenContextBase
 * (Context.Releases, Families, Platforms, Regions) on first read and keep the result in private
 * cache fields. ClearCachedDependencyCalculations resets the dependency-graph caches, so it must
 * be called after the context's release graph changes. It leaves _family, _rawSize, compatList and
 * the add-on parent family flag alone. SetEnvironmentCompatibilities takes the currently selected
 * compatibility ids and decides CurrentEnvironmentCompatible and the override reasons under
 * syncLock. A separate lock guards the byte counter that drives Progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
	[System.Diagnostics.DebuggerDisplay("{Name} ({Version}) - {Id}")]
	public
	class Release
		: IRelease
	{
		public override string ToString()
		{
			// Unlike the debugger display, this text also shows the current installer Action.
			return $"{Name} ({Version}) [{this.Action}] - {Id}";
		}

		public Guid Id { get; set; }
		public int ServerVersion { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// Documentation SDK families show the fixed word "Documents" instead of the family name.
		/// Otherwise family "Foo" with DisplayVersion "1.2" gives "Foo 1.2".
		/// </summary>
		public string DisplayName => $"{(Family.IsDocumentationSDK() ? "Documents" : Family.Name)} {DisplayVersion}";
		public string DisplayVersion
		{
			// The rules are tried in order: documentation-name suffix, then Unity locale, then the
			// release's own locales, then the plain Version. A documentation release whose Name
			// ends with none of the three keys falls through to the later rules.
			get
			{
				// Documentation only version handling
				if (Family.IsDocumentationSDK())
				{
					if (this.Name.EndsWith(EnglishDocumentationKey, StringComparison.InvariantCultureIgnoreCase))
					{
						return Localization.Labels_English;
					}
					if (this.Name.EndsWith(JapaneseDocumentationKey, StringComparison.InvariantCultureIgnoreCase))
					{
						return Localization.Labels_Japanese;
					}
					if (this.Name.EndsWith(BothDocumentationKey, StringComparison.InvariantCultureIgnoreCase))
					{
						return Localization.Labels_EnglishAndJapanese;
					}
				}
				// Unity SDK locale handling
				if (Family.IsUnityToolset() && !string.IsNullOrEmpty(Family.UnityLocale))
				{
					return $"{Version} ({Family.UnityLocale})";
				}
				// Locale suffix handling
				string result = String.Empty;
				if (Locales.Any())
				{
					// Each culture contributes the first two letters of its two-letter ISO name.
					// For example, Version "2.0" with cultures en-US and ja-JP gives "2.0 (en,
					// ja)".
					result = $"{Version} ({string.Join(", ", Locales.Select(l => l.TwoLetterISOLanguageName.Substring(0, 2)))})";
				}
				else
				{
					result = Version;
				}
				return result;
			}
		}
		/// <summary>
		/// True only when this Id is among the ids most recently passed to
		/// SetEnvironmentCompatibilities. It is false before any call and after a call with null or
		/// no ids.
		/// </summary>
		public bool IsCurrentlySelectedSDK()
		{
			if (_currentEnvironmentCompatibilityIds == null || _currentEnvironmentCompatibilityIds.Any() == false)
			{
				return false;
			}
			return _currentEnvironmentCompatibilityIds.Contains(Id);
		}
		public int Order { get; set; }
		/// <summary>
		/// Call this after releases, dependencies or add-on references in the context change,
		/// because every graph property below returns its cached value until reset. _family,
		/// _rawSize, compatList and the AddOnParentFamily flag are not reset here.
		/// </summary>
		public void ClearCachedDependencyCalculations()
		{
			_cachedDependencyDepth = null;
			_cachedDependencyReleases = null;
			_cachedRuntimeDependencyReleases = null;
			_cachedAllDependenciesWithAddOnParents = null;
			_cachedAllDependencies = null;
			_allDependencyFamilies = null;
			_cachedAddOnParents = null;
			_cachedAllDependenciesWithAddOnParentsByFamily = null;
			_cachedCompatibleReleases = null;
			_cachedDependencyParents = null;
			_addOns = null;
		}
		public string Description { get; set; }
		public string EULA { get; set; }
		public string Version { get; set; }
		public string InstallDirectory { get; set; }
		public string Installcmd { get; set; }
		public string Uninstallcmd { get; set; }
		public bool DefaultSelection { get; set; }
		public bool express { get; set; }
		public string DetailsUrl { get; set; }
		public bool Downloaded { get; set; }
		public bool InstallationRecorded
		{
			get
			{
				// This compares object references with the family's installed release, so a clone
				// that shares this Id does not count. Installed, below, matches by Id instead.
				return this.Family.ReleaseInstalled == this ? true : false;
			}
		}
		public string MasterableNote { get; internal set; }
		public bool Installed
		{
			get
			{
				IFamily family = this.Family;
				if (family == null)
				{
					return false;
				}

				bool isInstalled = false;

				// The family is cast to the concrete Family type to read ReleasesInstalled. A
				// release with the same Id anywhere in that list makes this true.
				var installed = ((global::Cyletec.Mugen.Family)family).ReleasesInstalled;
				if (installed != null
					&& installed.Any(r => r.Id.Equals(Id)))
				{
					isInstalled = true;
				}

				return isInstalled;
			}
		} 

		public string Qualifier { get; set; }

		public Cyletec.NDI.Common.ReleaseAttributes Attributes { get; set; }
		public ReleaseInstallationStatus Status { get; set; }
		public string StatusMessage { get; set; }
		public uint Progress { get; set; }
		/// <summary>
		/// The delta may be negative to undo bytes, and the total is clamped at 0. The percentage
		/// only ever raises Progress. For example, 250 of 1000 bytes sets Progress to 25; rolling
		/// back to 100 bytes computes 10, and Progress stays at 25.
		/// </summary>
		public void AddBytesTransferred(long bytes, bool updateProgress = true)
		{
			lock (_bytesLock)
			{
				_bytesTransferred += bytes;
				if (_bytesTransferred < 0)
				{
					_bytesTransferred = 0;
				}
				if (updateProgress && TotalSizeInBytesToDownload > 0)
				{
					// The arithmetic is float, then rounded, so 333 of 1000 bytes gives 33. More
					// bytes than the total are capped at 100.
					uint newPercent = (uint)Math.Round(_bytesTransferred * 100f / TotalSizeInBytesToDownload);
					if (newPercent > 100)
					{
						newPercent = 100;
					}
					if (newPercent > Progress)
					{
						Progress = newPercent;
					}
				}
			}
		}
		public long BytesTransferred
		{
			// The getter reads without the lock. The setter takes _bytesLock so it cannot
			// interleave with AddBytesTransferred.
			get
			{
				return _bytesTransferred;
			}
			set
			{
				lock (_bytesLock)
				{
					if (value < 0)
					{
						_bytesTransferred = 0;
						return;
					}
					_bytesTransferred = value;
				}
			}
		}
		/// <summary>
		/// This total is the denominator for the Progress percentage. At 0 or below,
		/// AddBytesTransferred counts bytes but leaves Progress unchanged.
		/// </summary>
		public long TotalSizeInBytesToDownload { get; set; }
		public string Size => Utils.SizeConverter(RawSize);
		/// <summary>
		/// The sum of piece lengths is computed on the first read and kept. Pieces added later do
		/// not change RawSize, and ClearCachedDependencyCalculations does not reset it.
		/// </summary>
		public ulong RawSize => (_rawSize ?? (_rawSize = (ulong)Pieces.Sum(p => p.Length))).Value;
		public PackagingFormat PackagingFormat { get; set; }
		public IList<IExitCode> ExitCodes { get; set; }
		public IList<IDependency> Dependencies { get; set; }
		public IList<IDependency> RuntimeDependencies { get; set; }
		public ISet<IRelease> AllDependenciesWithAddOnParents
		{
			get
			{
				// The set combines install-time and runtime dependency releases. For each add-on
				// among them, it adds that add-on's parents, skipping parents whose family is the
				// currently selected SDK. Non-add-ons are sorted before add-ons before the set is
				// filled. Dependency releases are cast to Release, so they must be that type.
				return _cachedAllDependenciesWithAddOnParents ?? (_cachedAllDependenciesWithAddOnParents = new HashSet<IRelease>(
					DependencyReleases
						.Union(
							DependencyReleases
								.Where(r => r.Family.IsAddOn())
								.SelectMany(
									r => ((Release)r).AddOnParents.Where(p => !p.Family.IsCurrentlySelectedSDK()))
							)
						.Union(RuntimeDependencyReleases)
						.Union(
							RuntimeDependencyReleases
								.Where(r => r.Family.IsAddOn())
								.SelectMany(
									r => ((Release)r).AddOnParents.Where(p => !p.Family.IsCurrentlySelectedSDK()))
							)
						.Distinct()
						.OrderBy(r => r.Family.IsAddOn())
					));
			} 
		}
		public ISet<IFamily> AllDependenciesWithAddOnParentsByFamily
		{
			get
			{
				// These are the distinct families of the set above, sorted by each family's
				// DependencyDepth before being copied into the set, and cached.
				return _cachedAllDependenciesWithAddOnParentsByFamily ?? (_cachedAllDependenciesWithAddOnParentsByFamily = new HashSet<IFamily>(
						AllDependenciesWithAddOnParents
							.Select(pr => pr.Family)
							.Distinct()
							.OrderBy(r => r.DependencyDepth)));
			} 
		}

		public ISet<IRelease> AllDependencies
		{
			get
			{
				if (_cachedAllDependencies == null)
				{
					// This is the union of install-time and runtime dependency releases without
					// add-on parents. It is ordered by the release's own IsAddOn rather than its
					// family's, unlike AllDependenciesWithAddOnParents.
					var deps = DependencyReleases.Union(RuntimeDependencyReleases).Distinct().OrderBy(d => d.IsAddOn());
					_cachedAllDependencies = new HashSet<IRelease>(deps);
				}
				return _cachedAllDependencies;
			}
		}
		
		public ISet<IFamily> AllDependencyFamilies
		{
			get
			{
				if (_allDependencyFamilies == null)
				{
					// The families are derived from the cached AllDependencies, so they follow the
					// same reset rule.
					_allDependencyFamilies = new HashSet<IFamily>(
						AllDependencies.Select(r=>r.Family));
				}

				return _allDependencyFamilies;
			}
		} 

		public ISet<IRelease> AddOns
		{
			get
			{
				// Add-ons are the context's releases whose parent family is this family and which
				// name this release's Id. The set is cached until ClearCachedDependencyCalculations runs.
				return _addOns ?? (_addOns = new HashSet<IRelease>(
					Context.Releases
						.Where(r => r.AddOnParentFamily == this.Family && r.AddOnToRefs.Contains(this.Id))));
			}
		}

		/// <summary>
		/// AddMasterable casts this value to IList, so anything assigned through the internal
		/// setter must be a list. Clone assigns a List.
		/// </summary>
		public IEnumerable<NDI.Common.Models.IMasterable> Masterable { get; internal set; } = new List<NDI.Common.Models.IMasterable>();
		/// <summary>
		/// These are the ids of releases this one is an add-on to. AddOnParents resolves them here,
		/// and other releases' AddOns read them to find their add-ons.
		/// </summary>
		public ISet<Guid> AddOnToRefs { get; private set; } = new HashSet<Guid>();
		

		public IEnumerable<System.Globalization.CultureInfo> Locales
		{
			get { return _locales; }
		}

		public IEnumerable<IRelease> DependencyReleases
		{
			get
			{
				// With no Dependencies or no Context, an empty sequence is returned and nothing is
				// cached, so a later read after Context is set still resolves.
				if (this.Dependencies == null || this.Context == null)
				{
					return Enumerable.Empty<IRelease>();
				}
				else if (_cachedDependencyReleases != null)
				{
					return _cachedDependencyReleases;
				}
				else
				{
					// Package refs of all dependencies are flattened, ids unknown to the context
					// are dropped, and the rest are resolved. Refs {A, B} with only A in the
					// context give [A]. A ref named by two dependencies appears twice.
					_cachedDependencyReleases = Dependencies.SelectMany(d => d.PackageRefs).Where(pr => Context.Releases.ContainsKey(pr)).Select(pr => Context.Releases.GetById(pr)).ToList();
					return _cachedDependencyReleases;
				}
			}
		}

		public IEnumerable<IRelease> RuntimeDependencyReleases
		{
			get
			{
				if (this.RuntimeDependencies == null || this.Context == null)
				{
					return Enumerable.Empty<IRelease>();
				}
				else if (_cachedRuntimeDependencyReleases != null)
				{
					return _cachedRuntimeDependencyReleases;
				}
				else
				{
					// Same resolution as DependencyReleases, applied to the runtime dependency
					// list and cached separately.
					_cachedRuntimeDependencyReleases = RuntimeDependencies.SelectMany(d => d.PackageRefs).Where(pr => Context.Releases.ContainsKey(pr)).Select(pr => Context.Releases.GetById(pr)).ToList();
					return _cachedRuntimeDependencyReleases;
				}
			}
		}

		public IEnumerable<IRelease> CompatibleReleases
		{
			get
			{
				if (this._cachedCompatibleReleases == null// it hasn't been created yet, or...
					|| this.Context is IRecorder)// this is a recorder, and we always need to recalculate since it can change
				{
					// With no Compatibilities or Context, an empty sequence is returned without
					// caching.
					if (this.Compatibilities == null || this.Context == null)
					{
						return Enumerable.Empty<IRelease>();
					}
					var releases = this.Compatibilities
						.SelectMany(c => c.PackageRefs)
						.Where(id => Context.Releases.ContainsKey(id))
						.Select(pr => Context.Releases.GetById(pr)).ToList();
					// An SDK release always counts as compatible with itself. SDK X with
					// compatibility refs {Y} yields [Y, X].
					if (IsSDK && !releases.Contains(this))
					{
						releases.Add(this);
					}
					this._cachedCompatibleReleases = releases;
				}
				return _cachedCompatibleReleases;
			}
		}

		public IList<ICompatibility> Compatibilities { get; set; }
		public IList<IFile> Pieces { get; set; }
		public IEnumerable<IPlatform> Platforms
		{
			get
			{
				if (this.Context == null)
				{
					return Enumerable.Empty<IPlatform>();
				}
				// This is filtered from the context on every read and is not cached.
				return Context.Platforms.Where(p => PlatformRefs.Contains(p.Id)).ToList();
			}
		}
		public ISet<Guid> PlatformRefs { get; private set; }

		public IEnumerable<NDI.Common.Models.IRegion> Regions
		{
			get
			{
				if (this.Context != null)
				{
					// This is a lazy filter, so it reflects the context's regions and _regionRefs
					// at the time it is enumerated.
					return Context.Regions.Where(r => _regionRefs.Contains(r.Guid));
				}

				return Enumerable.Empty<NDI.Common.Models.IRegion>();
			}
		}

		public int DeepestPathLength { get; set; }
		internal bool IsValid { get; set; }
		public bool RecorderOnly { get; set; }
		public List<Guid> CompatibilityGuidList
		{
			get
			{
				// An empty list is rebuilt on every read, so a release with no compatibility refs
				// recomputes each time. A non-empty list is not rebuilt when AddCompatibility adds
				// more.
				if (compatList == null
					||
					compatList.Count == 0)
				{
					processCompatibilities();
				}
				return this.compatList;
			}
		}
		private HashSet<Guid> _regionRefs = new HashSet<Guid>();
		private readonly List<System.Globalization.CultureInfo> _locales = new List<System.Globalization.CultureInfo>();

		/// <summary>
		/// syncLock serializes SetEnvironmentCompatibilities, and _bytesLock serializes updates to
		/// _bytesTransferred.
		/// </summary>
		private object syncLock = new Object();
		private object _bytesLock = new object();
		public bool CurrentEnvironmentCompatible { get; set; }
		public OverrideReason CompatibilityOverrideReason { get; internal set; }
		public bool IsCompatibilityOverridden
		{
			get
			{
				if (this.CompatibilityOverrideReason == OverrideReason.None)
				{
					return false;
				}
				return true;
			}
		}
		public OverrideReason DependencyOverrideReason { get; internal set; }
		public bool IsDependencyOverriden
		{
			get
			{
				if (this.DependencyOverrideReason == OverrideReason.None)
				{
					return false;
				}
				return true;
			}
		}
		public string EnvironmentRoot { get; set; }

		public bool IsSDK
		{
			get
			{
				// This is false when no family can be found, for example before Context is set.
				return this.Family == null ? false : this.Family.IsSDK;
			}
		}
		
		public InstallerAction Action
		{
			get;
			internal set;
		}

		public IFamily Family
		{
			get
			{
				if (this._family == null)
				{
					// The first family in the context that lists this Id is kept. A null result is
					// not remembered, so the lookup is retried on the next read.
					this._family = Context == null ? null : Context.Families.FirstOrDefault(f => f.ReleaseRefs.Contains(this.Id));
				}
				return this._family;
			}
		}

		private IFamily _addOnParentFamily;
		private bool _cachedAddOnParentFamily = false;
		public IFamily AddOnParentFamily
		{
			get
			{
				// The flag is set even when no parent was found, so a null result is final.
				// ClearCachedDependencyCalculations does not reset it.
				if (!_cachedAddOnParentFamily)
				{
					if(this.IsAddOn())
					{
						var addOnParent = this.AddOnParents.FirstOrDefault();
						if (addOnParent != null)
						{
							// The family is taken from the first resolved add-on parent only.
							_addOnParentFamily = addOnParent.Family;
						}
					}
					_cachedAddOnParentFamily = true;
				}
				return _addOnParentFamily;
			}
		}

		public bool IsCoreRelease
		{
			get
			{
				    return IsSDK;
			}
		}

		private MugenContextBase _context;
		public MugenContextBase Context
		{
			get
			{
				return this._context;
			}
			internal set
			{
				this._context = value;
				// The new context is pushed into each dependency, runtime dependency and
				// compatibility by casting to Dependency, so all three lists must hold Dependency
				// instances. Setting the context does not clear any caches.
				Dependencies.ForEach(d => ((Dependency)d).Manifest = value);
				RuntimeDependencies.ForEach(d => ((Dependency)d).Manifest = value);
				Compatibilities.ForEach(c => ((Dependency)c).Manifest = value);
			}
		}


		/// <summary>
		/// These shared sentinel releases stand for pseudo-choices and have no context.
		/// DependencyReleases, Platforms and Regions return empty for them, and Family returns
		/// null.
		/// </summary>
		public static readonly Release None = new Release() { Name = string.Empty, Version = string.Empty };
		public static readonly Release Reinstall = new Release() { Name = Localization.InstallerDesktopView_Reinstall, Version = Localization.InstallerDesktopView_Reinstall };
		public static readonly Release Uninstall = new Release() { Name = Localization.InstallerDesktopView_Uninstall, Version = Localization.InstallerDesktopView_Uninstall };
		public static readonly Release Rollback = new Release() { Name = Localization.InstallerDesktopView_RollbackEx, Version = Localization.InstallerDesktopView_RollbackEx }; 
		#region private variables
		private ulong? _rawSize; 
		/// <summary>
		/// DisplayVersion matches these keys against the end of Name, ignoring case.
		/// </summary>
		public const string EnglishDocumentationKey = "English Document";
		public const string JapaneseDocumentationKey = "Japanese Document";
		public const string BothDocumentationKey = "Documents (English and Japanese)";
		private int? _cachedDependencyDepth;
		private IEnumerable<IRelease> _cachedDependencyReleases;
		private IEnumerable<IRelease> _cachedRuntimeDependencyReleases;
		private ISet<IRelease> _cachedAllDependenciesWithAddOnParents;
		private ISet<IFamily> _cachedAllDependenciesWithAddOnParentsByFamily;
		private ISet<IRelease> _cachedAllDependencies;
		private ISet<IFamily> _allDependencyFamilies;
		private IEnumerable<IRelease> _cachedAddOnParents;
		private IEnumerable<IRelease> _cachedDependencyParents;
		private IEnumerable<IRelease> _cachedCompatibleReleases;
		private List<Guid> compatList;
		private IEnumerable<Guid> _currentEnvironmentCompatibilityIds;
		private IFamily _family;
		
		private long _bytesTransferred = 0;
		private ISet<IRelease> _addOns;

		#endregion

		/// <summary>
		/// The collections are created here so that the Add methods and the Context setter can run
		/// without null checks. IsValid stays false until set internally.
		/// </summary>
		public Release()
		{
			IsValid = false;
			RecorderOnly = false;
			ExitCodes = new List<IExitCode>();
			Dependencies = new List<IDependency>();
			Compatibilities = new List<ICompatibility>();
			RuntimeDependencies = new List<IDependency>();
			PlatformRefs = new HashSet<Guid>();
			Pieces = new List<IFile>();

			this.EULA = string.Empty;
		}

		public IList<IExitCode> AddExitCodeAndReturnList(IExitCode code)
		{
			AddExitCode(code);
			return this.ExitCodes;
		}
		/// <summary>
		/// Null exit codes are ignored; the same holds in AddDependency, AddCompatibility and
		/// AddPiece.
		/// </summary>
		public void AddExitCode(IExitCode code)
		{
			if (code != null)
			{
				this.ExitCodes.Add(code);
			}
		}

		public void AddDependency(IDependency dep)
		{
			if (dep != null)
			{
				this.Dependencies.Add(dep);
			}
		}
		
		internal void AddRuntimeDependency(IDependency dependency)
		{
			this.RuntimeDependencies.Add(dependency);
		}

		internal void AddLocale(string locale)
		{
			// The CultureInfo constructor throws for a name the runtime does not recognize, so no
			// locale is added in that case.
			var norm = new System.Globalization.CultureInfo(locale);

			this._locales.Add(norm);
		}

		public void AddCompatibility(ICompatibility comp)
		{
			if (comp != null)
			{
				this.Compatibilities.Add(comp);
			}
		}

		public void AddPiece(IFile piece)
		{
			if (piece != null)
			{
				this.Pieces.Add(piece);
			}
		}

		public void AddPlatform(Guid platformId)
		{
			// PlatformRefs is a set, so adding the same id twice has no effect.
			this.PlatformRefs.Add(platformId);
		}

		internal void AddRegionRef(Guid regionId)
		{
			this._regionRefs.Add(regionId);
		}

		internal void AddMasterable(NDI.Common.Models.IMasterable masterable)
		{
			if (masterable == null)
			{
				return;
			}

			((IList<NDI.Common.Models.IMasterable>)this.Masterable).Add(masterable);
		}

		/// <summary>
		/// Subclasses can override this to construct their own type and reuse CloneInternal to copy
		/// the shared fields.
		/// </summary>
		public virtual IRelease Clone()
		{
			var release = new Release();
			CloneInternal(release);
			return release;
		}

		/// <summary>
		/// Dependencies and compatibilities are cloned one by one. Exit codes, pieces and
		/// masterables are the same objects in new lists. Context, Family, Action, Status,
		/// StatusMessage, bytes transferred, CurrentEnvironmentCompatible and every cache are not
		/// copied, so the clone needs Context set before graph properties resolve.
		/// </summary>
		protected void CloneInternal(Release release)
		{
			release.ExitCodes = new List<IExitCode>(ExitCodes);
			release.Dependencies = new List<IDependency>(Dependencies.Select(d => d.Clone()));
			release.Compatibilities = new List<ICompatibility>(Compatibilities.Select(c => (ICompatibility)c.Clone()));
			release.RuntimeDependencies = new List<IDependency>(RuntimeDependencies.Select(d => d.Clone()));
			release.Masterable = new List<NDI.Common.Models.IMasterable>(this.Masterable);
			release.Pieces = new List<IFile>(Pieces);
			release.PlatformRefs = new HashSet<Guid>(PlatformRefs);
			release._regionRefs = new HashSet<Guid>(this._regionRefs);
			
			release.IsCancelable = IsCancelable;
			release.DefaultSelection = DefaultSelection;
			release.Description = Description;
			release.EULA = EULA;
			release.DetailsUrl = DetailsUrl;
			release.Downloaded = Downloaded;
			release.EnvironmentRoot = EnvironmentRoot;
			release.express = express;
			release.Id = Id;
			release.Installcmd = Installcmd;
			release.InstallDirectory = InstallDirectory;
			release.DeepestPathLength = DeepestPathLength;
			release.Name = Name;
			release.Order = Order;
			release.PackagingFormat = PackagingFormat;
			release.Progress = Progress;
			release.ServerVersion = ServerVersion;
			release.TotalSizeInBytesToDownload = TotalSizeInBytesToDownload;
			release.Uninstallcmd = Uninstallcmd;
			release.Version = Version;
			release.Attributes = Attributes;
			release.CompatibilityOverrideReason = this.CompatibilityOverrideReason;
			release.DependencyOverrideReason = this.DependencyOverrideReason;
			release.Qualifier = this.Qualifier;
			release.MasterableNote = this.MasterableNote;
			release.RecorderOnly = this.RecorderOnly;
			release.AddOnToRefs = new HashSet<Guid>(AddOnToRefs);

			release._locales.Clear();
			release._locales.AddRange(_locales);
		}

		public void SetEnvironmentCompatibilities(IEnumerable<Guid> compatibilityIds)
		{
			// The ids are stored before the lock is taken, and IsCurrentlySelectedSDK reads them.
			this._currentEnvironmentCompatibilityIds = compatibilityIds;
			lock (this.syncLock)
			{
				Boolean result = true;

				// Both reasons are reset on every call, so a reason from an earlier selection
				// never persists.
				CompatibilityOverrideReason = OverrideReason.None;
				DependencyOverrideReason = OverrideReason.None;

				// With null or empty ids, result stays true and the release counts as compatible.
				if (compatibilityIds != null && compatibilityIds.Any())
				{
					var isUnSafeMode = ApplicationState.IsUnsafe;

					var compList = this.Compatibilities;
					result = false;

					// first check for unity exact match
					if (this.IsGlobal && this.Family.ReleaseInstalled != null && !this.Family.IsSDK
						&& !this.Family.ReleaseInstalled.IsCompatibleWith(compatibilityIds))
					{
						var ctx = Context;
						bool isUnityExactMatch = false;
						if (ctx != null && ctx.Environments != null)
						{
							// Each selected id is mapped to its family id and sorted. Environments
							// whose SDK family ids, also sorted, equal that list are candidates.
							// Selected families {F2, F1} match an environment with SdkRefs
							// families {F1, F2}.
							var orderedCompatibilityFamilies = compatibilityIds.Select(r => Context.Releases[r].Family.Id).OrderBy(f => f);

							var potentialEnvironments = ctx.Environments
								.Where(e => e.SdkRefs.Select(r => r.FamilyId).OrderBy(f => f).SequenceEqual(orderedCompatibilityFamilies)).ToList();

							// The installed setup counts as valid in two cases. In unsafe mode,
							// the installed release must already be marked compatible. Otherwise,
							// some release of this family must be compatible with the selection.
							bool isInstalledEnvironmentValid = (isUnSafeMode && this.Family.ReleaseInstalled.CurrentEnvironmentCompatible) || this.Family.Releases.Any(r => r.IsCompatibleWith(compatibilityIds));
							// The rest of the candidates exclude the family's current environment.
							// They count only if at least one remains and each has SdkIds equal to
							// the selection.
							var restOfEnvironmnets = potentialEnvironments.ToList();
							restOfEnvironmnets.Remove(this.Family.CurrentEnvironment);
							bool isRestOfEnvironmentsValid = false;
							if (restOfEnvironmnets.Any())
							{
								isRestOfEnvironmentsValid = restOfEnvironmnets.All(e => e.SdkIds.IsTheSameAs(compatibilityIds));
							}

							if (potentialEnvironments.Count() == 1 && isInstalledEnvironmentValid)
							{
								isUnityExactMatch = true;
							}
							else if (this.Family.ReleaseInstalled == this && isInstalledEnvironmentValid) // Always isCompatible when Installed Release
							{
								isUnityExactMatch = true;
							}
							else if (isRestOfEnvironmentsValid && isInstalledEnvironmentValid)// Always isCompatible when rest of Environments match Compatibilities
							{
								isUnityExactMatch = true;
							}
						}
						// There is no match, so compatibility depends on the release's own refs.
						// Any selected ref makes it compatible with reason
						// IncompatibleVersionAlreadyInstalled; otherwise it is incompatible. Both
						// paths return before the unsafe-mode and self-compatibility checks below.
						if (!isUnityExactMatch)
						{
							if (compList != null)
							{
								if (compList.SelectMany(c => c.PackageRefs).Intersect(compatibilityIds).Any())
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

					// A release that is itself among the selected ids is compatible.
					if (compatibilityIds.Contains(this.Id))
					{
						result = true;
					}
					else if (compList != null && compList.Count > 0) // this release has compatibilities
					{
						// Intersect yields distinct ids. For example, selection {A, B} and own
						// refs {A, C} give overlap {A}, with numComps 2 and numOverlap 1.
						var overlap = compList.SelectMany(c => c.PackageRefs).Intersect(compatibilityIds);
						var numComps = compatibilityIds.Count();
						var numOverlap = overlap.Count();
						if (isUnSafeMode)
						{
							if (overlap.Any())
							{
								result = true;

								// In unsafe mode, a partial overlap is accepted but flagged with
								// UnsafeModeEnabled. A full overlap leaves the reason at None.
								if (numComps != numOverlap)
								{
									this.CompatibilityOverrideReason = OverrideReason.UnsafeModeEnabled;
								}
							}
							else // see if it's a transitive toolset compatibility problem
							{
								// This gathers every id compatible with any release of this
								// family, and every release id of the selected releases' families.
								// Any shared id accepts the release under UnsafeModeEnabled.
								var fams = this.Family.Releases.SelectMany(r => r.CompatibleReleases).Select(r => r.Id).Distinct().ToList();
								var pfams = compatibilityIds.Where(cid => Context.Releases.ContainsKey(cid))
															.SelectMany(id => Context.Releases[id].Family.ReleaseRefs)
															.Distinct()
															.ToList();

								if (fams.Intersect(pfams).Any())
								{
									result = true;
									this.CompatibilityOverrideReason = OverrideReason.UnsafeModeEnabled;
								}
							}
						}
						else
						{
							// In safe mode, every selected id must appear in this release's
							// compatibility refs.
							if (numComps == numOverlap)
							{
								result = true;
							}
							else if (numOverlap > 0 && this.Family.IsSDK && this.Family.IsToolSet()) // special handling for toolset compatibility for SDKs
							{
								// For an SDK toolset, a partial overlap is still accepted if some
								// selected id outside the overlap belongs to this same family. For
								// example, selection {A, X2}, where X2 is a sibling release and
								// this release's refs include A, gives true.
								result = compatibilityIds.Except(overlap)
											.Select(id => Context.Releases[id].Family)
											.Any(f => f == this.Family);
							}
						}
					}
					// now check for unsafe mode
					if (!result && ApplicationState.GlobalMegazarfMode == MegazarfMode.Unsafe)
					{
						this.CompatibilityOverrideReason = OverrideReason.UnsafeModeEnabled;
						result = true;
					}
				}
				// The installed release of the family stays compatible with itself, with reason
				// ReleaseCompatibleWithItself.
				if (!result
					&& this.Family.ReleaseInstalled == this)
				{
					this.CompatibilityOverrideReason = OverrideReason.ReleaseCompatibleWithItself;
					result = true;
				}
				this.CurrentEnvironmentCompatible = result;
			}
		}

		private void processCompatibilities()
		{
			// Package refs of all compatibilities are concatenated in order, and duplicates are
			// kept.
			this.compatList = new List<Guid>();
			foreach (var comp in Compatibilities)
			{
				this.compatList.AddRange(comp.PackageRefs);
			}
		}

		public Guid Guid
		{
			get
			{
				return Id;
			}
		}

		/// <summary>
		/// The locale argument is ignored here and in GetDescription, GetEULA and
		/// GetMasterableNote. Each returns the single stored value.
		/// </summary>
		public string GetName(string locale)
		{
			return Name;
		}

		public string GetDescription(string locale)
		{
			return Description;
		}

		public string GetEULA(string locale)
		{
			return EULA;
		}

		public string GetVersion()
		{
			return Version;
		}

		public bool IsGlobal
		{
			get
			{
				// This is true only when the Global bit is set in Attributes.
				return (this.Attributes & Cyletec.NDI.Common.ReleaseAttributes.Global) == Cyletec.NDI.Common.ReleaseAttributes.Global;
			}
		}

		public bool IsCancelable { get; set; }

		public string UninstallCommandLineArgs
		{
			get
			{
				return this.Uninstallcmd;
			}
		}

		public string InstallCommandLineArgs
		{
			get
			{
				return this.Installcmd;
			}
		}

		public bool IsDeprecated
		{
			get
			{
				// A release is treated as deprecated exactly when it is flagged recorder-only.
				return this.RecorderOnly;
			}
		}

		public IEnumerable<NDI.Common.Models.IRelease> GetDependencies()
		{
			return this.DependencyReleases;
		}

		public IEnumerable<NDI.Common.Models.IRelease> GetAddOnTos()
		{
			return this.AddOnParents;
		}

		public IEnumerable<NDI.Common.Models.IRelease> GetCompatibleReleases()
		{
			return this.CompatibleReleases;
		}

		public IEnumerable<NDI.Common.Models.IPlatform> GetPlatforms()
		{
			return this.Platforms;
		}

		public IEnumerable<NDI.Common.Models.IExitCode> GetExitCodes()
		{
			return this.ExitCodes;
		}

		public IEnumerable<NDI.Common.Models.IFile> GetFiles()
		{
			return this.Pieces;
		}

		public NDI.Common.Models.IFamily GetFamily()
		{
			// Unlike the cached Family property, this looks the family up on every call with
			// SingleOrDefault. It throws when more than one family lists this Id and needs a
			// non-null Context.
			return this.Context.Families.SingleOrDefault(f => f.ReleaseRefs.Contains(this.Id));
		}

		public IEnumerable<NDI.Common.Models.IRelease> GetRuntimeDependencies()
		{
			return this.RuntimeDependencyReleases;
		}

		public bool IsInstallationRunTimeDependency
		{
			get
			{
				// This is true when another release queued for update, reinstall or dependency
				// install lists this one, by Guid, among its runtime dependencies.
				return ReleasesSelectedForInstallation().Any(r => r.GetRuntimeDependencies().Any(d => d.Guid.Equals(Guid)));
			}
		}

		public bool IsInstallationInstallTimeDependency
		{
			get
			{
				return ReleasesSelectedForInstallation().Any(r => r.GetDependencies().Any(d => d.Guid.Equals(Guid)));
			}
		}

		IEnumerable<IRelease> ReleasesSelectedForInstallation()
		{
			// Nothing is returned unless there is a Context and this release's own Action is
			// Dependency, Update or Reinstall.
			if (Context == null || (!(Action == InstallerAction.Dependency || Action == InstallerAction.Update || Action == InstallerAction.Reinstall)))
			{
				return Enumerable.Empty<IRelease>();
			}

			// This release itself is excluded by Id, so it never counts as its own dependency.
			return Context.Releases.Where(r => (r.Action == InstallerAction.Update || r.Action == InstallerAction.Reinstall || r.Action == InstallerAction.Dependency) && !r.Id.Equals(Id));
		}

		public IEnumerable<NDI.Common.Models.IRegion> GetRegions()
		{
			return this.Regions;
		}

		public IEnumerable<string> GetLocales()
		{
			return this.Locales.Select(l => l.Name);
		}

		public IEnumerable<IRelease> DependencyParents
		{
			get
			{
				// A parent is any release in the context whose dependencies or add-ons contain
				// this one. The list is cached until ClearCachedDependencyCalculations runs.
				return _cachedDependencyParents ?? (_cachedDependencyParents = Context.Releases.Where(r => r.AllDependencies.Contains(this) || r.AddOns.Contains(this)).ToList());
			}
		}

		public int DependencyDepth
		{
			get
			{
				// Roots with no parents have depth 0, and every other release is one more than its
				// deepest parent. If A depends on B and B on C, then A is 0, B is 1 and C is 2.
				// The value is cached until ClearCachedDependencyCalculations runs.
				if (_cachedDependencyDepth.HasValue)
				{
					return _cachedDependencyDepth.Value;
				}

				int retVal = 0;
				if (DependencyParents.Any())
				{
					// Parents are cast to Release to reach their cached depth, so every parent
					// must be that type.
					retVal = DependencyParents.Max(p => ((Release)p).DependencyDepth)+1;
				}

				_cachedDependencyDepth = retVal;

				return retVal;
			}
		}

		internal void AddAddOnToRef(Guid id)
		{
			// Adding a ref does not reset the cached AddOnParents or AddOns. Call
			// ClearCachedDependencyCalculations afterwards.
			if (!AddOnToRefs.Contains(id))
			{
				AddOnToRefs.Add(id);
			}
		}

		public IEnumerable<NDI.Common.Models.IMasterable> GetMasterable()
		{
			return this.Masterable;
		}

		public string GetMasterableNote(string locale)
		{
			return this.MasterableNote;
		}

		public IEnumerable<IRelease> AddOnParents
		{
			get
			{
				// Only refs present in the context are resolved, in AddOnToRefs enumeration order.
				// The list is cached until ClearCachedDependencyCalculations runs.
				return _cachedAddOnParents ?? (_cachedAddOnParents = AddOnToRefs.Where(id => Context.Releases.ContainsKey(id)).Select(id => Context.Releases[id]).ToList());
			}
		}
	}
}
