/*
 * Keeps a persisted record of installed releases, their families, options, categories, platforms,
 * products, environments and per-platform default environments, and reads it from and writes it to
 * an XML file through RecorderSerializer. The constructor blocks until Initialize has read the
 * file, added missing platform entries, dropped releases without a family and registered each
 * environment's installation path with the logger blacklist. Public methods that change the record
 * take _saveLock and end with Save. Batch operations clear _doSaves while they call RemovePackage
 * repeatedly, so each inner call skips its own save, then restore it and save once. The lock is
 * reentrant, so a method that holds it may call another that takes it again.
 */
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Localization;
using Cyletec.NDI.Utilities.Extensions;
using Cyletec.NDI.App.Utilities;
using Cyletec.Mugen.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Cyletec.Mugen
{
	public class Recorder : MugenContextBase, IRecorder
	{
		/// <summary>
		/// Used by the parameterless constructor.
		/// </summary>
		public static readonly string DefaultRecorderFile = Path.Combine(Utils.NDIApplicationDataFolder, "recorder.xml");

		public const int Version = 11;

		private readonly RecorderSerializer _recorderSerializer;

		/// <summary>
		/// Set once, so a second InitializeAsync call returns this task instead of reading the file
		/// again.
		/// </summary>
		private Task _initializationTask;

		/// <summary>
		/// While false, RecordPackage and RemovePackage return false instead of calling Save;
		/// KillPackage, RemovePackageGroup and RemoveEnvironment clear it around their inner
		/// removals.
		/// </summary>
		private bool _doSaves = true;

		public IMugenSet<DefaultEnvironment> DefaultEnvironments
		{
			get
			{
				return _defaultEnvironments;
			}
		}

		/// <summary>
		/// Keyed by platform id, so each platform has at most one default environment.
		/// </summary>
		private readonly MugenSet<DefaultEnvironment> _defaultEnvironments = new MugenSet<DefaultEnvironment>();

		private readonly object _saveLock = new object();

		public Recorder()
			: this(DefaultRecorderFile)
		{
		}

		/// <summary>
		/// Initialization finishes before the constructor returns, so a new instance already holds
		/// the loaded data.
		/// </summary>
		public Recorder(string recorderFile)
		{
			_recorderSerializer = new RecorderSerializer(recorderFile);
			InitializeAsync();
		}

		/// <summary>
		/// Waits for the task before returning, so the caller always gets a finished task.
		/// </summary>
		public Task InitializeAsync()
		{
			if (this._initializationTask != null)
			{
				return this._initializationTask;
			}
			// Initialize runs on a pool thread, and the Wait below blocks the caller; an exception
			// from Initialize surfaces from Wait wrapped in an AggregateException.
			this._initializationTask = Task.Run(() => this.Initialize());
			this._initializationTask.Wait();
			return this._initializationTask;
		}

		/// <summary>
		/// Reading must come first, because Load and VerifyPackagesAfterLoad work on the releases
		/// and platforms it fills in. The blacklist alias holds the path length padded to three
		/// digits. For example, a 42-character path gets "[NDIEnvPath_Len_042]".
		/// </summary>
		public override void Initialize()
		{
			lock (_saveLock)
			{
				_recorderSerializer.Read(this);
				Load();
				VerifyPackagesAfterLoad();
				Environments.ForEach(delegate(IEnvironmentInfo e)
				{
					string installationPath = e.GetInstallationPath();
					string alias = string.Format("[NDIEnvPath_Len_{0}]", installationPath.Length.ToString("000"));
					Logger.Instance.AddEntryToBlacklist(installationPath, alias);
				});
			}
		}

		/// <summary>
		/// For each of five known platform ids, adds a Platform entry only when none is recorded
		/// and some release lists that id in PlatformRefs, so every such reference has a matching
		/// entry.
		/// </summary>
		private void Load()
		{
			try
			{
				lock (_saveLock)
				{
					if (!Platforms.ContainsKey(Platforms.WiiU) && Releases.Any((IRelease r) => r.PlatformRefs.Contains(Platforms.WiiU)))
					{
						AddPlatform(new Platform
						{
							Id = Platforms.WiiU,
							Name = PlatformNames.WiiU
						});
					}
					if (!Platforms.ContainsKey(Platforms.NX) && Releases.Any((IRelease r) => r.PlatformRefs.Contains(Platforms.NX)))
					{
						AddPlatform(new Platform
						{
							Id = Platforms.NX,
							Name = PlatformNames.NX
						});
					}
					if (!Platforms.ContainsKey(Platforms.Cyletec3DS) && Releases.Any((IRelease r) => r.PlatformRefs.Contains(Platforms.Cyletec3DS)))
					{
						AddPlatform(new Platform
						{
							Id = Platforms.Cyletec3DS,
							Name = PlatformNames.Cyletec3DS
						});
					}
					if (!Platforms.ContainsKey(Platforms.Wii) && Releases.Any((IRelease r) => r.PlatformRefs.Contains(Platforms.Wii)))
					{
						AddPlatform(new Platform
						{
							Id = Platforms.Wii,
							Name = PlatformNames.Wii
						});
					}
					if (!Platforms.ContainsKey(Platforms.CyletecDS) && Releases.Any((IRelease r) => r.PlatformRefs.Contains(Platforms.CyletecDS)))
					{
						AddPlatform(new Platform
						{
							Id = Platforms.CyletecDS,
							Name = PlatformNames.CyletecDS
						});
					}
				}
			}
			catch (FileNotFoundException)
			{
			}
			catch (Exception ex)
			{
				// A missing file is ignored. Any other failure is logged and the serializer makes
				// a backup, and whatever was already read stays in memory.
				ex.Log();
				_recorderSerializer.MakeBackup();
			}
		}

		/// <summary>
		/// Writes the whole record under the lock and returns the serializer's result; it does not
		/// check _doSaves.
		/// </summary>
		public bool Save()
		{
			lock (_saveLock)
			{
				return _recorderSerializer.Write(this);
			}
		}

		/// <summary>
		/// Used by RecordEnvironment for each SDK. It records a clone of the release if its id is
		/// new, ensures the family exists and lists the release, then merges the family's options
		/// and the release's platforms. Unlike RecordPackage, it leaves the family's OptionRefs
		/// alone.
		/// </summary>
		private void AddSdk(IRelease pkg)
		{
			IRelease release;
			if (!Releases.ContainsKey(pkg.Id))
			{
				release = pkg.Clone();
				AddRelease(release);
			}
			// Reads back the recorded instance, so later steps use the record's copy whether or
			// not it was just added.
			release = Releases.GetById(pkg.Id);
			if (!Families.ContainsKey(pkg.Family.Id))
			{
				IFamily family = pkg.Family.Clone();
				// Cleared so the recorded family lists only releases that are actually added to
				// this record.
				family.ReleaseRefs.Clear();
				AddFamily(family);
			}
			if (!Families.GetById(pkg.Family.Id).ReleaseRefs.Contains(release.Id))
			{
				Families.GetById(pkg.Family.Id).ReleaseRefs.Add(release.Id);
			}
			pkg.Family.Options.ForEach(AddOption);
			pkg.Platforms.Select((IPlatform p) => p.Clone()).ForEach(AddPlatform);
		}

		/// <summary>
		/// Clones the option's category on first sight, then adds a clone of the option unless that
		/// category already holds an option with the same id. The clone's Category is pointed at
		/// the recorded category, not the caller's.
		/// </summary>
		private void AddOption(IOption option)
		{
			if (!Categories.ContainsKey(option.Category.Id))
			{
				ICategory category = option.Category.Clone();
				((MugenSet<ICategory>)Categories).Add(category.Id, category);
			}
			Category category2 = Categories[option.Category.Id] as Category;
			if (!category2.Options.Select((IOption o) => o.Id).Any((Guid id) => id == option.Id))
			{
				Option option2 = option.Clone() as Option;
				option2.Category = category2;
				category2.Options.Add(option2);
			}
		}

		/// <summary>
		/// Gathers the family id of every SDK ref in every environment and removes duplicates. For
		/// example, two environments both using family F give [F]. Returns an empty list when there
		/// are no environments.
		/// </summary>
		public IList<Guid> GetAllInstalledSDKFamilies()
		{
			List<Guid> families = new List<Guid>();
			lock (this._saveLock)
			{
				if (!this.Environments.Any())
				{
					return families;
				}
				foreach (IEnvironmentInfo environment in this.Environments)
				{
					families.AddRange(environment.SdkRefs.Select((SdkRef rf) => rf.FamilyId));
				}
				families = families.Distinct().ToList();
			}
			return families;
		}

		/// <summary>
		/// Follows the same steps as AddSdk, and also adds each family option id missing from the
		/// recorded family's OptionRefs, resetting the family after each addition. Options and
		/// platforms are merged from both the incoming package and the recorded release, which can
		/// differ when the release was recorded earlier. This overload takes no lock of its own.
		/// </summary>
		public void RecordPackage(IRelease pkg)
		{
			IRelease release;
			if (!Releases.ContainsKey(pkg.Id))
			{
				release = pkg.Clone();
				AddRelease(release);
			}
			release = Releases.GetById(pkg.Id);
			if (!Families.ContainsKey(pkg.Family.Id))
			{
				IFamily family = pkg.Family.Clone();
				family.ReleaseRefs.Clear();
				AddFamily(family);
			}
			if (!Families.GetById(pkg.Family.Id).ReleaseRefs.Contains(release.Id))
			{
				Families.GetById(pkg.Family.Id).ReleaseRefs.Add(release.Id);
			}
			foreach (IOption option in pkg.Family.Options)
			{
				IFamily family2 = Families[pkg.Family.Id];
				if (!family2.OptionRefs.Contains(option.Id))
				{
					family2.OptionRefs.Add(option.Id);
					family2.Reset(resetContext: true);
				}
			}
			pkg.Family.Options.ForEach(AddOption);
			pkg.Platforms.Select((IPlatform p) => p.Clone()).ForEach(AddPlatform);
			release.Family.Options.ForEach(AddOption);
			release.Platforms.Select((IPlatform p) => p.Clone()).ForEach(AddPlatform);
		}

		/// <summary>
		/// A global package is recorded without an environment. Any other package needs a recorded
		/// environment, otherwise the method returns false. The recorded release, not pkg, is then
		/// added to that environment and its SDK refs are synced.
		/// </summary>
		public bool RecordPackage(IRelease pkg, Guid environmentId)
		{
			Argument.ValidateNotNullAndLog(() => pkg);
			lock (_saveLock)
			{
				if (pkg.IsGlobal)
				{
					RecordPackage(pkg);
				}
				else
				{
					if (!Environments.ContainsKey(environmentId))
					{
						return false;
					}
					RecordPackage(pkg);
					IEnvironmentInfo environment = Environments[environmentId];
					IRelease release = Releases[pkg.Id];
					((EnvironmentInfo)environment).AddPackagesToEnvironment(new Guid[1] { release.Id });
					SyncSdks((EnvironmentInfo)environment, release);
				}
				if (!_doSaves)
				{
					return false;
				}
				return Save();
			}
		}

		/// <summary>
		/// If the environment already has an SDK ref for the release's family, that ref is swapped
		/// for the new release, and the replaced release is dropped from the record when no
		/// environment still uses it. Environments with no SDK of that family stay unchanged. For a
		/// release that is both an SDK and global, the swap also runs on every other recorded
		/// environment.
		/// </summary>
		private void SyncSdks(EnvironmentInfo environment, IRelease release)
		{
			if (environment == null)
			{
				return;
			}
			// Captured so the loop below skips the environment handled first.
			Guid oldEnvId = environment.Id;
			Action<EnvironmentInfo, IRelease> addSdk = delegate(EnvironmentInfo env, IRelease rel)
			{
				SdkRef oldSdk = env.SdkRefs.FirstOrDefault((SdkRef sdk) => sdk.FamilyId == rel.Family.Id);
				if (oldSdk != null)
				{
					env.RemoveSdk(oldSdk.SdkId);
					env.AddSdk(release.Family.Id, rel.Id);
					RemoveFromRecorderIfNotInstalledAnywhere(Releases.FirstOrDefault((IRelease r) => r.Id == oldSdk.SdkId));
				}
			};
			addSdk(environment, release);
			if (!release.IsSDK || !release.IsGlobal)
			{
				return;
			}
			foreach (IEnvironmentInfo environment2 in Environments)
			{
				if (!environment2.Id.Equals(oldEnvId))
				{
					addSdk((EnvironmentInfo)environment2, release);
				}
			}
		}

		/// <summary>
		/// Acts only when the release is one of the environment's SDKs. It removes it, then scans
		/// the installed packages from last to first and makes the first one of the same family the
		/// SDK. For example, installed [A1, B, A2] with family A gives A2. With no match, the
		/// environment keeps no SDK for that family.
		/// </summary>
		private void RevertSdks(EnvironmentInfo environment, IRelease release)
		{
			if (!environment.SdkIds.Contains(release.Id))
			{
				return;
			}
			environment.RemoveSdk(release.Id);
			List<Guid> packageIds = environment.InstalledPackageIds.ToList();
			for (int i = packageIds.Count() - 1; i >= 0; i--)
			{
				IRelease package = environment.Context.Releases[packageIds[i]];
				if (package.Family.Id == release.Family.Id)
				{
					environment.AddSdk(package.Family.Id, package.Id);
					break;
				}
			}
		}

		/// <summary>
		/// Unknown ids count as success. Global releases leave the record directly, others are
		/// removed from each recorded environment. Saves are suspended during the loop, and one
		/// Save follows. It returns true whatever Save returns.
		/// </summary>
		public bool KillPackage(Guid releaseId)
		{
			lock (_saveLock)
			{
				IRelease release = null;
				if (!Releases.TryGetById(releaseId, out release))
				{
					return true;
				}
				_doSaves = false;
				if (release.IsGlobal)
				{
					RemoveGlobalPackage(release);
				}
				else
				{
					foreach (IEnvironmentInfo recorded in _environments)
					{
						RemovePackage(release.Id, recorded.Id);
					}
				}
				_doSaves = true;
				Save();
			}
			return true;
		}

		/// <summary>
		/// Iterates a copy, because killing a release removes its id from ReleaseRefs and may
		/// remove the family itself. Ids no longer recorded are skipped.
		/// </summary>
		public bool KillPackageGroup(Guid familyId)
		{
			lock (_saveLock)
			{
				IFamily family = null;
				if (!Families.TryGetById(familyId, out family))
				{
					return true;
				}
				foreach (Guid releaseId in family.ReleaseRefs.ToList())
				{
					if (Releases.ContainsKey(releaseId))
					{
						KillPackage(releaseId);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns false when the release or environment id is unknown. An environment owned by
		/// another context is updated too, then the call repeats on the recorded environment with
		/// the same id. That repeat returns false when the recorded environment's context is a
		/// manifest.
		/// </summary>
		public bool RemovePackage(Guid releaseId, Guid environmentId)
		{
			IRelease release = null;
			Releases.TryGetById(releaseId, out release);
			IEnvironmentInfo environment = null;
			Environments.TryGetById(environmentId, out environment);
			if (release == null || environment == null)
			{
				return false;
			}
			lock (_saveLock)
			{
				if (((EnvironmentInfo)environment).Context != this)
				{
					((EnvironmentInfo)environment).RemovePackageFromEnvironment(release.Id);
					RevertSdks((EnvironmentInfo)environment, release);
					Guid pkgEnvId = environment.Id;
					// Switches to the recorded release instance when the caller's one belongs to
					// another context.
					if (((Release)release).Context != this && Releases.ContainsKey(release.Id))
					{
						release = Releases[release.Id];
					}
					if (!Environments.ContainsKey(pkgEnvId))
					{
						Logger.Instance.Log($"Trying to remove package {release.Name} from the environment {environment.Name} which is not found in internal dictionary");
						return false;
					}
					IEnvironmentInfo recorded = Environments[pkgEnvId];
					if (((EnvironmentInfo)recorded).Context is IManifest)
					{
						return false;
					}
					return RemovePackage(release.Id, recorded.Id);
				}
				// Nothing recorded to remove, so it counts as success without saving.
				if (!Releases.Contains(release))
				{
					return true;
				}
				((EnvironmentInfo)environment).RemovePackageFromEnvironment(release.Id);
				RevertSdks((EnvironmentInfo)environment, release);
				// The release stays recorded while any environment still lists it.
				RemoveFromRecorderIfNotInstalledAnywhere(release);
				if (!_doSaves)
				{
					return false;
				}
				return Save();
			}
		}

		/// <summary>
		/// Returns false for an unknown family or when either the family's release list or the
		/// record is empty; otherwise it returns the result of the single final Save. Ids are first
		/// intersected with recorded ids, so stale refs are skipped. The list is materialized
		/// because each removal edits these collections.
		/// </summary>
		public bool RemovePackageGroup(Guid familyId, Guid environmentKey)
		{
			IFamily family = null;
			if (!Families.TryGetById(familyId, out family))
			{
				return false;
			}
			lock (_saveLock)
			{
				if (family.ReleaseRefs != null && family.ReleaseRefs.Any() && Releases != null && Releases.Any())
				{
					_doSaves = false;
					foreach (IRelease release in family.ReleaseRefs.Intersect(Releases.Ids).Select((Guid pid) => Releases[pid]).ToList())
					{
						RemovePackage(release.Id, environmentKey);
					}
					_doSaves = true;
					return Save();
				}
				return false;
			}
		}

		/// <summary>
		/// Non-global packages are ignored. The release leaves the record, and its family goes too
		/// if that was its last release.
		/// </summary>
		public void RemoveGlobalPackage(IRelease package)
		{
			if (package.IsGlobal)
			{
				lock (_saveLock)
				{
					RemoveRelease(package);
					RemovePackageFromGroup(package);
					IsInstalledAnywhere(package);
				}
			}
		}

		/// <summary>
		/// Null is ignored; a package that some environment still lists as installed or SDK is
		/// kept.
		/// </summary>
		private void RemoveFromRecorderIfNotInstalledAnywhere(IRelease package)
		{
			if (package != null && !IsInstalledAnywhere(package))
			{
				RemoveRelease(package);
				RemovePackageFromGroup(package);
			}
		}

		/// <summary>
		/// No-op when the package has no family or the family is not recorded; an emptied family is
		/// removed.
		/// </summary>
		private void RemovePackageFromGroup(IRelease package)
		{
			if (!((package.Family == null) || !Families.ContainsKey(package.Family.Id)))
			{
				IFamily family = Families.GetById(package.Family.Id);
				if (family != null)
				{
					family.ReleaseRefs.Remove(package.Id);
					if (!family.ReleaseRefs.Any())
					{
						RemoveFamily(family);
					}
				}
			}
		}

		/// <summary>
		/// For a global package, installed means recorded at all. Otherwise the environment
		/// decides, and a null environment gives false.
		/// </summary>
		public bool IsInstalled(IRelease pkg, IEnvironmentInfo environment)
		{
			Argument.ValidateNotNullAndLog(() => pkg);
			lock (_saveLock)
			{
				if (pkg.IsGlobal)
				{
					return IsInstalledAnywhere(pkg);
				}
				if (environment != null)
				{
					return environment.IsInstalled(pkg);
				}
				return false;
			}
		}

		/// <summary>
		/// Input names are trimmed of spaces and compared case-insensitively with stored values.
		/// For example, " Foo " and "1.0 " match family "foo" version "1.0". True when any matching
		/// release counts as installed in the environment.
		/// </summary>
		public bool IsInstalled(string familyName, string releaseVersion, IEnvironmentInfo environment)
		{
			Argument.ValidateNotNullAndLog(() => familyName);
			Argument.ValidateNotNullAndLog(() => environment);
			lock (_saveLock)
			{
				IEnumerable<IRelease> releases = from r in Releases
					where r.Family != null && r.Family.Name.Equals(familyName.Trim(' '), StringComparison.InvariantCultureIgnoreCase) && r.Version.Equals(releaseVersion.Trim(' '), StringComparison.InvariantCultureIgnoreCase)
					select r;
				releases = releases.Distinct();
				bool isInstalled = false;
				if (releases.Any())
				{
					isInstalled = releases.Any((IRelease r) => IsInstalled(r, environment));
				}
				return isInstalled;
			}
		}

		public bool IsInstalled(Guid releaseId, IEnvironmentInfo environment)
		{
			Argument.ValidateNotNullAndLog(() => environment);
			lock (_saveLock)
			{
				IEnumerable<IRelease> releases = from r in Releases
					where r.Id.Equals(releaseId)
					select r;
				releases = releases.Distinct();
				bool isInstalled = false;
				if (releases.Any())
				{
					isInstalled = releases.Any((IRelease r) => IsInstalled(r, environment));
				}
				return isInstalled;
			}
		}

		/// <summary>
		/// Global releases count when recorded. Others count when any recorded environment lists
		/// the id among installed packages or among SDKs.
		/// </summary>
		public bool IsInstalledAnywhere(IRelease release)
		{
			lock (_saveLock)
			{
				if (release.IsGlobal)
				{
					return Releases.ContainsKey(release.Id);
				}
				return _environments.Any((IEnvironmentInfo e) => e.InstalledPackageIds.Any((Guid pid) => pid == release.Id)) || _environments.Any((IEnvironmentInfo e) => e.SdkIds.Any((Guid pid) => pid == release.Id));
			}
		}

		/// <summary>
		/// Same check for callers that hold only an id and the global flag.
		/// </summary>
		public bool IsInstalledAnywhere(Guid releaseId, bool isGlobal)
		{
			lock (_saveLock)
			{
				if (isGlobal)
				{
					return Releases.ContainsKey(releaseId);
				}
				return _environments.Any((IEnvironmentInfo e) => e.InstalledPackageIds.Any((Guid pid) => pid == releaseId)) || _environments.Any((IEnvironmentInfo e) => e.SdkIds.Any((Guid pid) => pid == releaseId));
			}
		}

		/// <summary>
		/// Returns an empty list for a null or non-global family. Otherwise it reads the recorded
		/// family with the same id, not the caller's, and returns its release ids still in the
		/// record.
		/// </summary>
		public IList<Guid> GetGlobalReleasesInstalled(IFamily family)
		{
			IList<Guid> gukeys = new List<Guid>();
			if (family == null || !family.IsGlobal)
			{
				return gukeys;
			}
			lock (_saveLock)
			{
				IFamily originalFamily = null;
				if (Families.TryGetById(family.Id, out originalFamily) && originalFamily.ReleaseRefs != null)
				{
					gukeys = (from rId in originalFamily.ReleaseRefs
						where Releases.ContainsKey(rId)
						select rId).ToList();
				}
				return gukeys;
			}
		}

		/// <summary>
		/// The environment is resolved to the recorded one with the same id when present, else the
		/// caller's is used. The result is recorded global releases, filtered for compatibility
		/// with that environment's SDKs, united with its installed ids, then limited to
		/// group.ReleaseRefs. For example, compatible global G plus installed P with a group
		/// listing G and Q gives [G].
		/// </summary>
		public IList<Guid> GetInstalled(IEnvironmentInfo environment, IFamily group)
		{
			lock (_saveLock)
			{
				IEnvironmentInfo trustedEnvironment = null;
				if (environment != null)
				{
					Guid envId = environment.Id;
					if (Environments.ContainsKey(envId))
					{
						trustedEnvironment = Environments[envId];
					}
					else
					{
						trustedEnvironment = environment;
					}
				}
				IEnumerable<Guid> releases = Releases.Where((IRelease p) => p.IsGlobal && IsInstalledAnywhere(p) && (trustedEnvironment == null || p.IsCompatibleWith(trustedEnvironment.Sdks))).Select((IRelease p) => p.Id).Union((trustedEnvironment == null) ? Enumerable.Empty<Guid>() : trustedEnvironment.InstalledPackageIds)
					.Intersect(group.ReleaseRefs);
				if (releases.Any())
				{
					return releases.ToList();
				}
				return new List<Guid>();
			}
		}

		/// <summary>
		/// The folder name is the release id as 32 lowercase hex digits ("N" format) under "zarf"
		/// in the application data folder. A null release or an empty id does nothing.
		/// </summary>
		internal void RemoveReleaseMetadataFromAppData(IRelease release)
		{
			if (release != null && !(release.Id == Guid.Empty))
			{
				string releaseFolderName = release.Id.ToString("N").ToLowerInvariant();
				string zarfCacheDir = Path.Combine(Path.Combine(Utils.NDIApplicationDataFolder, "zarf"), releaseFolderName);
				if (Directory.Exists(zarfCacheDir))
				{
					Utils.SafeDirectoryDelete(zarfCacheDir);
				}
			}
		}

		public void VerifyPackagesAfterLoad()
		{
			lock (_saveLock)
			{
				// A snapshot is iterated because VerifyLoadedPackage can remove releases.
				Releases.ToList().ForEach(VerifyLoadedPackage);
			}
		}

		/// <summary>
		/// Releases with a family are kept. Ones without a family go through KillPackage, and
		/// non-global ones are also taken out of _releases directly.
		/// </summary>
		private void VerifyLoadedPackage(IRelease release)
		{
			if (release == null)
			{
				return;
			}
			bool verified = false;
			if (release.IsGlobal)
			{
				if (release.Family == null)
				{
					KillPackage(release.Id);
				}
				else
				{
					verified = true;
				}
			}
			if (!verified && release.Family == null)
			{
				KillPackage(release.Id);
				_releases.Remove(release.Id);
			}
		}

		/// <summary>
		/// True when the environment uses the package as an SDK or its install directory exists.
		/// That directory is built from the installation path and the package's install directory
		/// with environment variables expanded. If building the path fails, the result is false.
		/// For a missing folder, the drive of its root decides: removable or CD-ROM gives true,
		/// another listed drive gives false, and no matching drive gives true.
		/// </summary>
		private bool VerifyPackageInEnvironment(IRelease package, IEnvironmentInfo environment)
		{
			if (environment.SdkRefs.Any((SdkRef sdkref) => sdkref.SdkId == package.Id))
			{
				return true;
			}
			string path = null;
			try
			{
				path = Path.Combine(environment.GetInstallationPath(), Environment.ExpandEnvironmentVariables(package.InstallDirectory));
			}
			catch
			{
			}
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			if (Directory.Exists(path))
			{
				return true;
			}
			string root = Path.GetPathRoot(path);
			if (!string.IsNullOrEmpty(root))
			{
				DriveInfo[] drives = DriveInfo.GetDrives();
				foreach (DriveInfo drive in drives)
				{
					if (!(drive.Name == root))
					{
						continue;
					}
					if (drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.CDRom)
					{
						return true;
					}
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// An environment from another context is cloned, so the record holds its own instance, and
		/// both copies are marked recorded. A null Root is logged and thrown as
		/// ArgumentOutOfRangeException. An unset UseDate becomes now. An existing entry with the
		/// same id is replaced. The SDKs of the caller's environment are merged through AddSdk,
		/// then the record is saved.
		/// </summary>
		public bool RecordEnvironment(IEnvironmentInfo environment)
		{
			Argument.ValidateNotNullAndLog(() => environment);
			lock (_saveLock)
			{
				IEnvironmentInfo updatedEnv = ((EnvironmentInfo)environment).Context == this ? environment : environment.Clone(null);
				if (updatedEnv.Root == null)
				{
					ArgumentOutOfRangeException invalidRootPath = new ArgumentOutOfRangeException("env");
					Logger.Instance.Log(invalidRootPath.ToString());
					throw invalidRootPath;
				}
				if (updatedEnv.UseDate == DateTime.MinValue)
				{
					updatedEnv.UseDate = DateTime.Now;
				}
				Guid key = updatedEnv.Id;
				if (_environments.ContainsKey(key))
				{
					_environments[key] = updatedEnv;
				}
				else
				{
					_environments.Add(key, updatedEnv);
				}
				((EnvironmentInfo)updatedEnv).Context = this;
				((EnvironmentInfo)updatedEnv).IsRecorded = true;
				((EnvironmentInfo)environment).IsRecorded = true;
				foreach (IRelease sdk in environment.Sdks)
				{
					AddSdk(sdk);
				}
				return Save();
			}
		}

		/// <summary>
		/// An unknown key is logged and thrown. Installed packages and then SDKs are removed with
		/// saves suspended, the path is unregistered from the blacklist, and the environment and
		/// any defaults pointing to it are dropped. RemoveDefaultEnvironment calls Save directly,
		/// which ignores _doSaves.
		/// </summary>
		public override bool RemoveEnvironment(Guid key)
		{
			lock (_saveLock)
			{
				Logger.Instance.Log(string.Format("Removing environment from recorder data: {0}", key), ErrorLevel.Info);
				if (_environments.ContainsKey(key))
				{
					_doSaves = false;
					IEnvironmentInfo environment = _environments[key];
					// Copied because RemovePackage edits these id lists.
					foreach (Guid gukey in environment.InstalledPackageIds.ToList())
					{
						if (Releases.ContainsKey(gukey))
						{
							IRelease release = Releases[gukey];
							RemovePackage(release.Id, key);
						}
					}
					string path = environment.GetInstallationPath();
					Logger.Instance.RemoveEntryFromBlacklist(path);
					foreach (Guid gukey2 in environment.SdkIds.ToList())
					{
						if (Releases.ContainsKey(gukey2))
						{
							IRelease release2 = Releases[gukey2];
							RemovePackage(release2.Id, key);
						}
					}
					_environments.Remove(key);
					// A snapshot, because removing a default edits the set.
					foreach (DefaultEnvironment env in DefaultEnvironments.ToList())
					{
						if (env.EnvironmentId.Equals(key))
						{
							RemoveDefaultEnvironment(env);
						}
					}
					_doSaves = true;
				}
				else
				{
					ArgumentOutOfRangeException notFoundEx = new ArgumentOutOfRangeException("env", string.Format(Localization.Recorder_EnvironmentNotFound, key));
					Logger.Instance.Log(notFoundEx.ToString());
					throw notFoundEx;
				}
				return Save();
			}
		}

		/// <summary>
		/// For each recorded release the manifest has with a higher ServerVersion, copies
		/// compatibilities, dependencies, masterable data and ServerVersion; other fields stay. It
		/// then syncs platform names and products and saves.
		/// </summary>
		public void UpdateRecorderPackages(IManifest manifest)
		{
			foreach (IRelease release in Releases)
			{
				IRelease refreshedRelease = null;
				if (manifest.Releases.TryGetById(release.Id, out refreshedRelease) && refreshedRelease.ServerVersion > release.ServerVersion)
				{
					((Release)release).Compatibilities = refreshedRelease.Compatibilities.ToList<ICompatibility>();
					((Release)release).RuntimeDependencies = refreshedRelease.RuntimeDependencies.ToList<IDependency>();
					((Release)release).Dependencies = refreshedRelease.Dependencies.ToList<IDependency>();
					((Release)release).ServerVersion = refreshedRelease.ServerVersion;
					((Release)release).Masterable = refreshedRelease.Masterable.ToList<IMasterable>();
					((Release)release).MasterableNote = refreshedRelease.MasterableNote;
				}
			}
			SynchronizePlatformNames(manifest.Platforms);
			SynchronizeProductNames(manifest.Products);
			Save();
		}

		/// <summary>
		/// Renames recorded platforms whose id appears in the manifest; other platforms are
		/// untouched.
		/// </summary>
		private void SynchronizePlatformNames(IEnumerable<IPlatform> platforms)
		{
			foreach (IPlatform platform in Platforms)
			{
				IPlatform infoPlatform = platforms.FirstOrDefault((IPlatform p) => p.Id == platform.Id);
				if (infoPlatform != null && platform.Name != infoPlatform.Name)
				{
					platform.Name = infoPlatform.Name;
				}
			}
		}

		/// <summary>
		/// Sets each environment's ProductName from the product with its ProductId. The product
		/// list is replaced inside this loop, so it stays as it is when there are no environments.
		/// </summary>
		private void SynchronizeProductNames(IEnumerable<IProduct> products)
		{
			foreach (IEnvironmentInfo environment in Environments)
			{
				EnvironmentInfo environment2 = (EnvironmentInfo)environment;
				IProduct product = products.FirstOrDefault((IProduct p) => p.Id == environment2.ProductId);
				if (product != null)
				{
					environment2.ProductName = product.DisplayName;
				}
				RemoveProducts();
				products.ForEach(delegate(IProduct p)
				{
					AddProduct(p);
				});
			}
		}

		/// <summary>
		/// Does not save. For a known id, only the recorded entry's UseDate is updated, yet the
		/// caller's instance still gets Context and IsRecorded set. The path alias follows the same
		/// format as in Initialize.
		/// </summary>
		public override void AddEnvironment(IEnvironmentInfo environment)
		{
			lock (_saveLock)
			{
				Guid key = environment.Id;
				if (Environments.ContainsKey(key))
				{
					Environments[key].UseDate = environment.UseDate;
				}
				else
				{
					_environments.Add(key, environment);
				}
				((EnvironmentInfo)environment).Context = this;
				((EnvironmentInfo)environment).IsRecorded = true;
				string installationPath = environment.GetInstallationPath();
				string alias = string.Format("[NDIEnvPath_Len_{0}]", installationPath.Length.ToString("000"));
				Logger.Instance.AddEntryToBlacklist(installationPath, alias);
			}
		}

		/// <summary>
		/// Both the platform and the environment must be recorded, or a RecorderException is
		/// thrown. A newer default for the same platform replaces the older one.
		/// </summary>
		public void AddDefaultEnvironment(DefaultEnvironment defaultEnvironment)
		{
			Cyletec.NDI.Utilities.Argument.ValidateNotNull(() => defaultEnvironment);
			lock (_saveLock)
			{
				if (!Platforms.ContainsKey(defaultEnvironment.PlatformId))
				{
					throw new RecorderException(string.Format(Localization.Errors_PlatformNotFound, defaultEnvironment.PlatformId));
				}
				Guid key = defaultEnvironment.EnvironmentId;
				if (!Environments.ContainsKey(key))
				{
					throw new RecorderException(string.Format(Localization.Errors_EnvironmentNotFound, defaultEnvironment.EnvironmentId, defaultEnvironment.EnvironmentId));
				}
				_defaultEnvironments[defaultEnvironment.PlatformId] = defaultEnvironment;
				Save();
			}
		}

		public void RemoveDefaultEnvironment(Guid platformId)
		{
			lock (_saveLock)
			{
				_defaultEnvironments.Remove(platformId);
				Save();
			}
		}

		/// <summary>
		/// Removal is keyed only by the entry's platform id.
		/// </summary>
		private void RemoveDefaultEnvironment(DefaultEnvironment defaultEnvironment)
		{
			RemoveDefaultEnvironment(defaultEnvironment.PlatformId);
		}
	}
}
