/*
 * Keeps a persistent record of releases, families, option categories, platforms, products,
 * environments and per-platform default environments, and reads and writes it through an
 * IRecorderSerializer. A new instance holds nothing until Initialize reads the file, adds missing
 * well-known platforms, drops releases without a family and registers each environment's install
 * path with the logger. Public operations that change state take _saveLock and usually end with
 * Save. During batch removals, _doSaves is cleared so that nested RecordPackage and RemovePackage
 * calls skip their own writes, and the batch saves once at the end. Per-environment index files
 * named NDIContentIndex.xml are written and read by building a second Recorder over that path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using static Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using Cyletec.Mugen.Extensions;


namespace Cyletec.Mugen
{
    public class Recorder : MugenContextBase, IRecorder
    {
        public const int Version = 11;

        /// <summary>
        /// Used by the two-argument constructor when no file is given.
        /// </summary>
        public static readonly string DefaultRecorderFile = Utils.NDIRecorderFilePath;

        /// <summary>
        /// Fills this instance in Initialize and writes it in Save; Load also asks it for a backup
        /// when a load step fails.
        /// </summary>
        private readonly IRecorderSerializer _recorderSerializer;
        /// <summary>
        /// Its IsUnsafe flag is passed to the compatibility check in GetInstalled, and it is handed
        /// on to every index Recorder that is created here.
        /// </summary>
        private readonly IApplicationContext _applicationState;
        /// <summary>
        /// Passed on to index recorders and to the RecorderSerializer instances built in
        /// SaveEnvironmentIndex.
        /// </summary>
        private readonly ISerializerFactory _serializerFactory;

        public Recorder(IApplicationContext applicationState, ISerializerFactory serializerFactory)
            : this(DefaultRecorderFile, applicationState, serializerFactory)
        {
        }

        /// <summary>
        /// Gets a serializer for the file from the factory. An exception from GetRecorderSerializer
        /// reaches the caller, and SaveEnvironmentIndex relies on this to fall back to a serializer
        /// it builds itself.
        /// </summary>
        public Recorder(string recorderFile, IApplicationContext applicationState, ISerializerFactory serializerFactory)
            : this(serializerFactory.GetRecorderSerializer(recorderFile), applicationState, serializerFactory)
        {
        }

        /// <summary>
        /// When false, RecordPackage(pkg, environmentId) and the recorder branch of RemovePackage
        /// return false instead of writing. KillPackage, RemovePackageGroup and RemoveEnvironment
        /// clear it around their loops and set it back to true before they save once.
        /// </summary>
        bool _doSaves = true;
        /// <summary>
        /// Keyed by platform id, so AddDefaultEnvironment keeps one entry per platform and replaces
        /// any earlier one.
        /// </summary>
        private readonly MugenSet<DefaultEnvironment> _defaultEnvironments = new MugenSet<DefaultEnvironment>(); //Last used environments for specific platforms
        /// <summary>
        /// Guards the collections and serializer writes. A C# lock can be re-entered by the thread
        /// that holds it, so nested calls such as KillPackageGroup to KillPackage to RemovePackage
        /// do not block themselves.
        /// </summary>
        private readonly object _saveLock = new object();

        public Recorder(IRecorderSerializer serializer, IApplicationContext applicationState, ISerializerFactory serializerFactory)
        {
            _recorderSerializer = serializer;
            _applicationState = applicationState;
            _serializerFactory = serializerFactory;
        }

        /// <summary>
        /// Order matters: Read must fill Releases and Platforms before Load checks platform
        /// references, and Verify needs the families that were loaded.
        /// </summary>
        public override void Initialize()
        {
            _recorderSerializer.Read(this);
            Load();
            VerifyPackagesAfterLoad();
            //And put blacklist entries on the environment install paths to pick up logged messages from the local FS
            Environments.ForEach(e =>
            {
                var installPath = e.GetInstallationPath();
                // Three-digit zero-padded length, for example an install path of 6 characters
                // gives "[NDIEnvPath_Len_006]". Lengths above 999 give more digits.
                var entryKey = $"[NDIEnvPath_Len_{installPath.Length.ToString("000")}]";
                Logger.Instance.AddEntryToBlacklist(installPath, entryKey);
            });
        }

        /// <summary>
        /// Adds the well-known platforms that stored releases refer to but the file lacks (ported
        /// from the older recorder). A failure is logged and the file backed up.
        /// </summary>
        private void Load()
        {
            // A missing file is ignored without a backup. Any other failure is logged and a backup
            // is attempted, and the load continues.
            try
            {
                lock (_saveLock)
                {
                    // Pairs of platform id and display name, used to build a Platform when one is
                    // missing.
                    var known = new[]
                    {
                        Tuple.Create(NDI.Common.Constants.Platforms.WiiU, NDI.Common.Constants.PlatformNames.WiiU),
                        Tuple.Create(NDI.Common.Constants.Platforms.NX, NDI.Common.Constants.PlatformNames.NX),
                        Tuple.Create(NDI.Common.Constants.Platforms.Cyletec3DS, NDI.Common.Constants.PlatformNames.Cyletec3DS),
                        Tuple.Create(NDI.Common.Constants.Platforms.Wii, NDI.Common.Constants.PlatformNames.Wii),
                        Tuple.Create(NDI.Common.Constants.Platforms.CyletecDS, NDI.Common.Constants.PlatformNames.CyletecDS)
                    };
                    foreach (var platform in known)
                    {
                        // A platform is added only if no platform with that id is stored yet and
                        // at least one stored release lists it in PlatformRefs. A known platform
                        // that no release references stays absent.
                        if (!Platforms.ContainsKey(platform.Item1) && Releases.Any(r => r.PlatformRefs.Contains(platform.Item1)))
                        {
                            AddPlatform(new Platform { Id = platform.Item1, Name = platform.Item2 });
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception ex)
            {
                ex.Log();
                // The backup path is discarded, and the exception is not rethrown, so Initialize
                // goes on to verification.
                _recorderSerializer.TryMakeBackup(out _);
            }
        }

        /// <summary>
        /// Returns the serializer's Write result. The lock keeps the write from interleaving with
        /// changes made under the same lock.
        /// </summary>
        public bool Save()
        {
            lock (_saveLock)
            {
                return _recorderSerializer.Write(this);
            }
        }

        /// <summary>
        /// Writes an index file for each environment in turn and stops at the first failure, so
        /// later environments are not written. An empty set returns true.
        /// </summary>
        public bool SaveEnvironments()
        {
            foreach(var env in Environments)
            {
                if (!SaveEnvironmentIndex(env)) return false;
            }
            return true;
        }

        /// <summary>
        /// Merges an SDK release from an environment into this recorder. Unlike RecordPackage, an
        /// already stored release is left unchanged and its Pieces are not refreshed.
        /// </summary>
        private void AddSdk(IRelease pkg)
        {
            IRelease pCopy;
            if (!Releases.ContainsKey(pkg.Id))
            {
                pCopy = pkg.Clone();
                AddRelease(pCopy);
            }
            // Looks the release up again so pCopy is always the stored instance, whether it was
            // just added or already present.
            pCopy = Releases.GetById(pkg.Id);

            if (!Families.ContainsKey(pkg.Family.Id))
            {
                var fam = pkg.Family.Clone();
                // The cloned family starts with no release references, so it ends up listing only
                // releases actually recorded here.
                fam.ReleaseRefs.Clear();
                AddFamily(fam);
            }
            // Guards against adding the same release id to the family twice.
            if (!Families.GetById(pkg.Family.Id).ReleaseRefs.Contains(pCopy.Id))
            {
                Families.GetById(pkg.Family.Id).ReleaseRefs.Add(pCopy.Id);
            }
            pkg.Family.Options.ForEach(AddOption);
            pkg.Platforms.Select(p => p.Clone()).ToList().ForEach(AddPlatform);
        }

        /// <summary>
        /// Category and option lookups are by id. A new category is cloned into _categories, and an
        /// option is cloned only when its category has no option with the same id.
        /// </summary>
        private void AddOption(IOption option)
        {
            //only adding option if it doesn't exist yet. Parsing multiple SDKs from one ('ALL') environment creates the same option for each file
            Category c;
            if (!Categories.ContainsKey(option.Category.Id))
            {
                var category = option.Category.Clone();
                _categories.Add(category.Id, category);
            }
            c = Categories[option.Category.Id] as Category;
            if (!c.Options.Select(o => o.Id).Any(id => id == option.Id))
            {
                var nOpt = option.Clone() as Option;
                // Points the cloned option at the stored category, not the source category it was
                // cloned with.
                nOpt.Category = c;
                c.Options.Add(nOpt);
            }
        }

        /// <summary>
        /// Collects the FamilyId of every SDK reference across all environments and removes
        /// duplicates. For example, environment A with families F1 and F2 and environment B with F2
        /// give F1 and F2. With no environments the result is an empty list.
        /// </summary>
        public IList<Guid> GetAllInstalledSDKFamilies()
        {
            var familyIds = new List<Guid>();

            lock (_saveLock)
            {
                if (!Environments.Any())
                {
                    return familyIds;
                }

                foreach (var env in Environments)
                {
                    familyIds.AddRange(env.SdkRefs.Select(rf => rf.FamilyId));
                }

                familyIds = familyIds.Distinct().ToList();
            }

            return familyIds;
        }

        /// <summary>
        /// Records into this recorder's own Releases set, with no environment involved.
        /// </summary>
        public void RecordPackage(IRelease pkg)
        {
            RecordPackage(pkg, Releases);
        }

        /// <summary>
        /// Global packages are recorded without touching any environment. A non-global package
        /// needs a stored environment id, otherwise false is returned and nothing is recorded. The
        /// result is false whenever _doSaves is cleared, even though the package was recorded.
        /// </summary>
        public bool RecordPackage(IRelease pkg, Guid environmentId)
        {
            if (pkg == null)
            {
                throw new ArgumentNullException(nameof(pkg));
            }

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
                    // Works on the stored copies, so the environment references the recorder's
                    // release and not the caller's object.
                    var e = (EnvironmentInfo)Environments[environmentId];
                    var p = Releases[pkg.Id];
                    e.AddPackagesToEnvironment(p.Id);


                    // Replaces an older release of the same family in the environment's SDK
                    // references.
                    SyncSdks(e, p);
                }
                return _doSaves && Save(); //Only save if requested. Save is critical here, since external clients can consume this (iNDIgo)
            }
        }

        /// <summary>
        /// The releases set is used only to decide whether pkg is already known. New copies always
        /// go into this recorder through AddRelease. For a known release, only Pieces is refreshed,
        /// as a new list holding the same items as pkg.Pieces.
        /// </summary>
        public void RecordPackage(IRelease pkg, IMugenSet<IRelease> releases)
        {
            IRelease pCopy;
            if (!releases.ContainsKey(pkg.Id))
            {
                pCopy = pkg.Clone();
                AddRelease(pCopy);
            }
            else
            {
                pCopy = releases.GetById(pkg.Id);
                pCopy.Pieces = new List<IFile>(pkg.Pieces);
            }

            // Same family handling as AddSdk: clone the family with its references cleared, then
            // add the release id once.
            if (!Families.ContainsKey(pkg.Family.Id))
            {
                var fam = pkg.Family.Clone();
                fam.ReleaseRefs.Clear();
                AddFamily(fam);
            }
            if (!Families.GetById(pkg.Family.Id).ReleaseRefs.Contains(pCopy.Id))
            {
                Families.GetById(pkg.Family.Id).ReleaseRefs.Add(pCopy.Id);
            }
            pkg.Family.Options.ForEach(AddOption);
            pkg.Platforms.Select(p => p.Clone()).ToList().ForEach(AddPlatform);

            //also force storing options and platforms of the recorded copy
            pCopy.Family.Options.ForEach(AddOption);
            pCopy.Platforms.Select(p => p.Clone()).ToList().ForEach(AddPlatform);
        }

        /// <summary>
        /// When the environment already has an SDK reference for the release's family, that
        /// reference is swapped for the new release. The old release is then dropped from the
        /// recorder if no environment still lists it. An environment with no SDK of that family
        /// gets none added.
        /// </summary>
        private void SyncSdks(EnvironmentInfo environment, IRelease release)
        {
            if (environment == null)
            {
                return;
            }
            var envId = environment.Id;
            // For example, environment E1 references R1 of family F, and R2 of F is being
            // recorded. E1 then references R2, and R1 is removed if no other environment lists it.
            Action<EnvironmentInfo, IRelease> syncSdks = (env, rel) =>
            {
                var oldSdk = env.SdkRefs.FirstOrDefault(sdk => sdk.FamilyId == rel.Family.Id);
                if (oldSdk != null)
                {
                    env.RemoveSdk(oldSdk.SdkId);
                    env.AddSdk(release.Family.Id, rel.Id);
                    // Runs after the old reference is removed, so only other environments keep the
                    // old release. FirstOrDefault yields null when it is not stored, which the
                    // callee ignores.
                    RemoveFromRecorderIfNotInstalledAnywhere(Releases.FirstOrDefault(r => r.Id == oldSdk.SdkId));
                }
            };

            syncSdks(environment, release);

            // A release that is both an SDK and global also replaces same-family SDKs in every
            // other environment.
            if (release.IsSDK && release.IsGlobal)
            {
                foreach (var env in Environments.Where(e => !e.Id.Equals(envId)))
                {
                    syncSdks((EnvironmentInfo)env, release);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the release is one of the environment's SDKs. Otherwise the
        /// reference is removed, and installed packages are scanned from the end of the list. The
        /// first one of the same family becomes the new SDK reference. If none matches, the
        /// environment is left without an SDK of that family.
        /// </summary>
        private void RevertSdks(EnvironmentInfo environment, IRelease release)
        {
            if (!environment.SdkIds.Contains(release.Id))
            {
                return;
            }
            environment.RemoveSdk(release.Id);

            var installedPackageIds = environment.InstalledPackageIds.ToList();
            for (int i = installedPackageIds.Count() - 1; i >= 0; i--)
            {
                var candidate = environment.Context.Releases[installedPackageIds[i]];
                if ((candidate.Family != null) && (release.Family != null))
                {
                    if (candidate.Family.Id == release.Family.Id)
                    {
                        environment.AddSdk(candidate.Family.Id, candidate.Id);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Removes a release from the recorder and from every environment. An unknown id counts as
        /// success. The result is always true, and the Save result is not reported.
        /// </summary>
        public bool KillPackage(Guid releaseId)
        {
            lock (_saveLock)
            {
                IRelease pkg = null;

                if (!Releases.TryGetById(releaseId, out pkg))
                {
                    return true;
                }
                _doSaves = false;
                if (pkg.IsGlobal)
                {
                    RemoveGlobalPackage(pkg);
                }
                else
                {
                    // Non-global releases leave the recorder through RemovePackage, once no
                    // environment lists them.
                    foreach (var authEnvironment in _environments)
                    {
                        RemovePackage(pkg.Id, authEnvironment.Id);
                    }
                }
                _doSaves = true;
                Save();
            }
            return true;
        }

        /// <summary>
        /// Kills every stored release of the family. Each KillPackage call saves on its own, and an
        /// unknown family returns true.
        /// </summary>
        public bool KillPackageGroup(Guid familyId)
        {
            lock (_saveLock)
            {
                IFamily group = null;

                if (!Families.TryGetById(familyId, out group))
                {
                    return true;
                }
                // ToList takes a snapshot, because KillPackage removes ids from this family's
                // ReleaseRefs and can remove the family itself.
                foreach (var releaseId in group.ReleaseRefs.ToList())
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
        /// Returns false when either the release or the environment is not stored here.
        /// </summary>
        public bool RemovePackage(Guid releaseId, Guid environmentId)
        {
            IRelease pkg = null;
            Releases.TryGetById(releaseId, out pkg);

            IEnvironmentInfo environment = null;
            Environments.TryGetById(environmentId, out environment);

            if (pkg == null || environment == null)
            {
                return false;
            }
            lock (_saveLock)
            {
                // The environment belongs to another context: the package is removed from that
                // environment first. The call then repeats with the recorder's own release and
                // environment of the same id.
                if (((EnvironmentInfo)environment).Context != this)
                {
                    //remove from manifest being used
                    ((EnvironmentInfo)environment).RemovePackageFromEnvironment(pkg.Id);
                    RevertSdks((EnvironmentInfo)environment, pkg);
                    //do it for recorder as well
                    var id = environment.Id;
                    if (((Release)pkg).Context != this && Releases.ContainsKey(pkg.Id))
                    {
                        pkg = Releases[pkg.Id];
                    }
                    if (!Environments.ContainsKey(id))
                    {
                        Logger.Instance.Log(
                            $"Trying to remove package {pkg.Name} from the environment {environment.Name} which is not found in internal dictionary",
                            ErrorLevel.Info, true);
                        return false;
                    }
                    var correctEnv = Environments[id];
                    // Stops with false when the stored environment belongs to a manifest, so no
                    // recursion happens for it.
                    if (((EnvironmentInfo)correctEnv).Context is IManifest)
                    {
                        return false;
                    }
                    else
                    {
                        return RemovePackage(pkg.Id, correctEnv.Id);
                    }
                }
                else //remove from recorder
                {
                    // A release already gone from the recorder counts as removed.
                    if (!Releases.Contains(pkg))
                    {
                        return true;
                    }

                    ((EnvironmentInfo)environment).RemovePackageFromEnvironment(pkg.Id);
                    RevertSdks((EnvironmentInfo)environment, pkg);
                    // The release leaves the recorder only when no environment still lists it as
                    // installed or as an SDK.
                    RemoveFromRecorderIfNotInstalledAnywhere(pkg);
                    return _doSaves && Save();
                }
            }
        }

        /// <summary>
        /// Removes every stored release of the family from one environment and saves once. Returns
        /// false for an unknown family or when there is nothing to remove.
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
                    // Intersect skips references to releases that are no longer stored, and ToList
                    // takes a snapshot because removals change both sets.
                    foreach (var release in family.ReleaseRefs.Intersect(Releases.Ids).Select(pid => Releases[pid]).ToList())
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
        /// Ignores non-global packages. A global one is removed from the recorder and from its
        /// family.
        /// </summary>
        public void RemoveGlobalPackage(IRelease package)
        {
            if (!package.IsGlobal)
            {
                return;
            }

            lock (_saveLock)
            {
                RemoveRelease(package);
                RemovePackageFromGroup(package);

                IsInstalledAnywhere(package);
            }
        }

        /// <summary>
        /// Tolerates null, which SyncSdks can pass when the old SDK release is not stored.
        /// </summary>
        private void RemoveFromRecorderIfNotInstalledAnywhere(IRelease package)
        {
            if (package == null) return;
            if (!IsInstalledAnywhere(package))
            {
                RemoveRelease(package);
                RemovePackageFromGroup(package);
            }
        }

        /// <summary>
        /// Removes the release id from its family. A family left with no references is removed, so
        /// a family with only this release disappears with it.
        /// </summary>
        private void RemovePackageFromGroup(IRelease package)
        {
            if (package.Family == null || !Families.ContainsKey(package.Family.Id))
            {
                return;
            }
            var fam = Families.GetById(package.Family.Id);
            if (fam != null)
            {
                fam.ReleaseRefs.Remove(package.Id);
                if (!fam.ReleaseRefs.Any())
                {
                    RemoveFamily(fam);
                }
            }
        }

        /// <summary>
        /// A global release counts as installed when it is stored in the recorder. A non-global
        /// release asks the environment, and a null environment gives false.
        /// </summary>
        public bool IsInstalled(IRelease pkg, IEnvironmentInfo environment)
        {
            if (pkg == null)
            {
                throw new ArgumentNullException(nameof(pkg));
            }
            lock (_saveLock)
            {
                if (pkg.IsGlobal)
                {
                    return IsInstalledAnywhere(pkg);
                }
                else if (environment != null)
                {
                    return environment.IsInstalled(pkg);
                }
                return false;
            }
        }

        /// <summary>
        /// Matches releases by family name and version, with spaces trimmed and case ignored. For
        /// example, " Foo " with "1.0" matches family "foo" version "1.0". The result is true if
        /// any match is installed.
        /// </summary>
        public bool IsInstalled(string familyName, string releaseVersion, IEnvironmentInfo environment)
        {
            if (string.IsNullOrEmpty(familyName))
            {
                throw new ArgumentNullException(nameof(familyName));
            }
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }
            lock (_saveLock)
            {
                var pkgs = Releases
                    .Where(
                        r => r.Family != null 
                        && r.Family.Name.Equals(familyName.Trim(' '), StringComparison.InvariantCultureIgnoreCase)
                        && r.Version.Equals(releaseVersion.Trim(' '), StringComparison.InvariantCultureIgnoreCase)
                     ).Distinct();
                bool isInstalled = false;
                if (pkgs.Any())
                    isInstalled = pkgs.Any(r => IsInstalled(r, environment));
                return isInstalled;
            }
        }

        /// <summary>
        /// Looks up only this recorder's Releases, so an id not stored here gives false even if the
        /// environment lists it.
        /// </summary>
        public bool IsInstalled(Guid releaseId, IEnvironmentInfo environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }
            lock (_saveLock)
            {
                var pkgs = Releases
                    .Where(
                        r => r.Id.Equals(releaseId)
                     ).Distinct();
                bool isInstalled = false;
                if (pkgs.Any())
                    isInstalled = pkgs.Any(r => IsInstalled(r, environment));
                return isInstalled;
            }
        }


        /// <summary>
        /// A non-global release counts when any environment lists it as an installed package or as
        /// an SDK.
        /// </summary>
        public bool IsInstalledAnywhere(IRelease release)
        {
            lock (_saveLock)
            {
                if (release.IsGlobal)
                {
                    return Releases.ContainsKey(release.Id);
                }
                return _environments.Any(e => e.InstalledPackageIds.Any(pid => pid == release.Id)) ||
                    _environments.Any(e => e.SdkIds.Any(pid => pid == release.Id));
            }
        }

        /// <summary>
        /// Same rule as the overload above, for callers that only have the id and the global flag.
        /// </summary>
        public bool IsInstalledAnywhere(Guid releaseId, bool isGlobal)
        {
            lock (_saveLock)
            {
                if (isGlobal)
                {
                    return Releases.ContainsKey(releaseId);
                }

                return _environments.Any(e => e.InstalledPackageIds.Any(pid => pid == releaseId)) ||
                    _environments.Any(e => e.SdkIds.Any(pid => pid == releaseId));
            }
        }

        /// <summary>
        /// Returns the ids from the recorder's copy of the family that are still stored. The result
        /// is empty for a null, non-global or unknown family.
        /// </summary>
        public IList<Guid> GetGlobalReleasesInstalled(IFamily family)
        {
            IList<Guid> releases = new List<Guid>();
            if (family == null || !family.IsGlobal)
            {
                return releases;
            }

            lock (_saveLock)
            {
                IFamily authFamily = null;
                if (Families.TryGetById(family.Id, out authFamily))
                {
                    if (authFamily.ReleaseRefs != null)
                        releases = authFamily.ReleaseRefs.Where(rId => Releases.ContainsKey(rId)).ToList();
                }
                return releases;
            }
        }

        public IList<Guid> GetInstalled(IEnvironmentInfo environment, IFamily group)
        {
            lock (_saveLock)
            {
                // Uses the recorder's stored environment with the same id when there is one, and
                // falls back to the caller's object.
                IEnvironmentInfo trustedEnvironment = null;
                if (environment != null)
                {
                    var id = environment.Id;
                    if (Environments.ContainsKey(id))
                    {
                        trustedEnvironment = Environments[id];
                    }
                    else
                    {
                        trustedEnvironment = environment;
                    }
                }

                // Takes global releases that are stored and, when an environment is given,
                // compatible with its SDKs. It adds the environment's installed ids and keeps only
                // ids in the group. For example, compatible global G1, installed A and group {A,
                // G1, B} give G1 and A.
                var installed = (Releases.Where(p => p.IsGlobal && IsInstalledAnywhere(p) && (trustedEnvironment == null || p.IsCompatibleWith(trustedEnvironment.Sdks, _applicationState.IsUnsafe))).Select(p => p.Id).Union(trustedEnvironment == null ? Enumerable.Empty<Guid>() : trustedEnvironment.InstalledPackageIds)).Intersect(group.ReleaseRefs);
                if (installed.Any())
                {
                    return installed.ToList();
                }
                return new List<Guid>(); //If no releases are found in this group, default to an empty list
            }
        }

        /// <summary>
        /// Deletes the folder named after the release id in "N" format (32 hex digits without
        /// hyphens) under the "zarf" folder in application data. A null release or an empty id does
        /// nothing.
        /// </summary>
        internal void RemoveReleaseMetadataFromAppData(IRelease release)
        {
            if (release == null || release.Id == Guid.Empty) return;
            string packagingFormat = release.Id.ToString("N").ToLowerInvariant();
            var zarfDataPath = Path.Combine(Utils.NDIApplicationDataFolder, "zarf");
            var releaseZarfDataPath = Path.Combine(zarfDataPath, packagingFormat);
            if (FileSystemUtils.DirectoryExists(releaseZarfDataPath))
            {
                FileSystemUtils.SafeDirectoryDelete(releaseZarfDataPath);
            }
        }

        #region Load Helpers

        /// <summary>
        /// ToList takes a snapshot, because verification can remove releases while the set is being
        /// walked.
        /// </summary>
        public void VerifyPackagesAfterLoad()
        {
            lock (_saveLock)
            {
                Releases.ToList().ForEach(VerifyLoadedPackage);
            }
        }

        /// <summary>
        /// Any release whose Family is null is passed to KillPackage and also removed from
        /// _releases directly. Releases with a family are kept.
        /// </summary>
        private void VerifyLoadedPackage(IRelease release)
        {
            if (release == null)
            {
                return;
            }
            bool existing = false;
            if (release.IsGlobal)
            {
                if (release.Family == null)
                {
                    KillPackage(release.Id);
                }
                else
                {
                    existing = true;
                }
            }
            if (!existing && release.Family == null)
            {
                KillPackage(release.Id);
                _releases.Remove(release.Id);
            }
        }

        /// <summary>
        /// True when the package is an SDK of the environment or its install directory, with
        /// environment variables expanded, exists. Any exception while building the path gives
        /// false.
        /// </summary>
        private bool VerifyPackageInEnvironment(IRelease package, IEnvironmentInfo environment)
        {
            if (environment.SdkRefs.Any(sdkref => sdkref.SdkId == package.Id))
            {
                return true;
            }
            string path = null;
            try
            {
                path = Path.Combine(environment.GetInstallationPath(), Environment.ExpandEnvironmentVariables(package.InstallDirectory));
            }
            catch { /*Safe to ignore, so we can continue*/ }
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (FileSystemUtils.DirectoryExists(path))
            {
                return true;
            }
            // For a missing directory, the path root is looked up among the drives. For example,
            // "E:\Env\pkg" has the root "E:\". A removable or CD-ROM drive gives true, other drive
            // types give false, and a root matching no drive gives true. A relative path has no
            // root and gives false.
            var driveLetter = Path.GetPathRoot(path);
            if (!string.IsNullOrEmpty(driveLetter))
            {
                var drives = DriveInfo.GetDrives();
                foreach (var drive in drives)
                {
                    if (drive.Name == driveLetter)
                    {
                        if (drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.CDRom)
                        {
                            //safe to ignore
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        #endregion

        #region Environment Info Helpers

        /// <summary>
        /// Stores an environment, replacing any with the same id, then merges its SDKs and saves.
        /// An environment from another context is cloned, while one already in this context is
        /// stored as given.
        /// </summary>
        public bool RecordEnvironment(IEnvironmentInfo environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            lock (_saveLock)
            {
                IEnvironmentInfo env = null;
                if (((EnvironmentInfo)environment).Context == this)
                {
                    env = environment; //records manipulation of objects in the recorder context if possible
                }
                else
                {
                    env = environment.Clone(null);
                }
                // An environment without a Root is logged and rejected before anything is stored.
                if (env.Root == null)
                {
                    var ex = new ArgumentOutOfRangeException("env");
                    Logger.Instance.Log(ex.ToString(), ErrorLevel.Info, true);
                    throw ex;
                }
                if (env.UseDate == DateTime.MinValue) //Set the time of use in the environment object. Only then we save it to the recorder object
                {
                    env.UseDate = DateTime.Now;
                }
                var id = env.Id;
                if (_environments.ContainsKey(id))
                {
                    _environments[id] = env;
                }
                else
                {
                    _environments.Add(id, env);
                }
                ((EnvironmentInfo)env).Context = this;
                ((EnvironmentInfo)env).IsRecorded = true;
                ((EnvironmentInfo)environment).IsRecorded = true;

                // Reads the SDKs from the caller's object, not from the stored clone.
                foreach (var release in environment.Sdks)
                {
                    AddSdk(release);
                }
                return Save();
            }
        }

        /// <summary>
        /// Removes each installed package and each SDK of the environment with saves suppressed. It
        /// then drops its logger blacklist entry, the environment itself and any default
        /// environment pointing at it, and saves once. An unknown key is logged and thrown.
        /// </summary>
        public override bool RemoveEnvironment(Guid key)
        {
            lock (_saveLock)
            {
                if (_environments.ContainsKey(key))
                {
                    _doSaves = false;
                    var targ = _environments[key];
                    foreach (var pid in targ.InstalledPackageIds.ToList())
                    {
                        if (Releases.ContainsKey(pid))
                        {
                            var pkg = Releases[pid];
                            RemovePackage(pkg.Id, key);
                        }
                    }
                    // The path is read while the environment is still stored, before it is removed
                    // below.
                    var path = targ.GetInstallationPath();
                    Logger.Instance.RemoveEntryFromBlacklist(path);
                    foreach (var sdkid in targ.SdkIds.ToList())
                    {
                        if (Releases.ContainsKey(sdkid))
                        {
                            var sdk = Releases[sdkid];
                            RemovePackage(sdk.Id, key);
                        }
                    }
                    _environments.Remove(key);
                    // ToList takes a snapshot, because each removal changes the set. Each
                    // RemoveDefaultEnvironment call also saves, whatever _doSaves is.
                    DefaultEnvironments.ToList().ForEach(env =>
                    {
                        if (env.EnvironmentId.Equals(key))
                        {
                            RemoveDefaultEnvironment(env);
                        }
                    });
                    _doSaves = true;
                }
                else
                {
                    var ex = new ArgumentOutOfRangeException("env", String.Format(Localization.Recorder_EnvironmentNotFound, key));
                    Logger.Instance.Log(ex.ToString(), ErrorLevel.Info, true);
                    throw ex;
                }
                return Save();
            }
        }

        /// <summary>
        /// Refreshes stored releases from a manifest when the manifest's ServerVersion is the same
        /// or newer. For example, stored 3 with manifest 3 is refreshed, while manifest 2 leaves it
        /// alone. Platform and product names follow, then a save. No lock is taken here.
        /// </summary>
        public void UpdateRecorderPackages(IManifest manifest)
        {
            foreach (Release p in Releases)
            {
                IRelease rec;
                if (manifest.Releases.TryGetById(p.Id, out rec) && rec.ServerVersion >= p.ServerVersion)
                {
                    p.ServerVersion = rec.ServerVersion;
                    p.Masterable = rec.Masterable.ToList();
                    p.MasterableNote = rec.MasterableNote;
                }
            }

            SynchronizePlatformNames(manifest.Platforms);
            SynchronizeProductNames(manifest.Products);

            Save();
        }

        /// <summary>
        /// Only renames platforms already stored. Platforms found only in the manifest are not
        /// added, and stored ones missing from it keep their names.
        /// </summary>
        private void SynchronizePlatformNames(IEnumerable<IPlatform> platforms)
        {
            foreach (var platform in Platforms)
            {
                // Update platform names if the platform name doesn't match the manifest.
                var newPlatform = platforms.FirstOrDefault(p => p.Id == platform.Id);
                if (newPlatform != null && platform.Name != newPlatform.Name)
                {
                    platform.Name = newPlatform.Name;
                }
            }
        }

        /// <summary>
        /// Sets each environment's product name from the manifest's DisplayName. The product set is
        /// cleared and refilled from the manifest inside the loop, so it is replaced only when at
        /// least one environment exists.
        /// </summary>
        private void SynchronizeProductNames(IEnumerable<IProduct> products)
        {
            foreach (var environmentInfo in Environments)
            {
                var environment = (EnvironmentInfo)environmentInfo;

                // Update product names if the environment's product name doesn't match the manifest.
                var product = products.FirstOrDefault(p => p.Id == environment.ProductId);
                if (product != null)
                {
                    environment.ProductName = product.DisplayName;
                }

                RemoveProducts();
                products.ForEach(p => AddProduct(p));
            }
        }

        #endregion

        #region Environment Index

        /// <summary>
        /// For an id already stored, only UseDate is copied onto the stored environment and the
        /// passed object is not kept, though it is still marked recorded and given this context.
        /// </summary>
        public override void AddEnvironment(IEnvironmentInfo environment)
        {
            lock (_saveLock)
            {
                var id = environment.Id;
                if (Environments.ContainsKey(id))
                {
                    Environments[id].UseDate = environment.UseDate;
                }
                else
                {
                    _environments.Add(id, environment);
                }
                ((EnvironmentInfo)environment).Context = this;
                ((EnvironmentInfo)environment).IsRecorded = true;

                //add a blacklist entry for any NDI media that gets added to the recorder for later identification. This will only work with the primary USER
                //This has no impact on other users since their recorder context is different than this
                var installPath = environment.GetInstallationPath();
                // Same three-digit length key as in Initialize.
                var entryKey = $"[NDIEnvPath_Len_{installPath.Length.ToString("000")}]";
                Logger.Instance.AddEntryToBlacklist(installPath, entryKey);
            }
        }

        /// <summary>
        /// Records into this recorder every release an index environment lists that is not stored
        /// here yet. The releases are not attached to an environment. An index with no installed
        /// ids, or one missing a listed release's data, throws a RecorderException. Releases
        /// recorded before the throw stay recorded.
        /// </summary>
        public void AddEnvironmentIndex(IEnvironmentInfo environmentInfo)
        {
            if (environmentInfo == null)
            {
                throw new ArgumentNullException(nameof(environmentInfo));
            }

            var indexEnvToMergeIds = environmentInfo.InstalledPackageIds;
            if (!indexEnvToMergeIds.Any())
            {
                throw new RecorderException(string.Format(Localization.Errors_EnvironmentIndexCorrupt, environmentInfo.GetInstallationPath()));
            }

            var indexEnvReleaseInfo = environmentInfo.RecordedReleases;

            foreach (var indexReleaseId in indexEnvToMergeIds)
            {
                if (!IsInstalled(indexReleaseId, environmentInfo))
                {
                    var indexRelease = indexEnvReleaseInfo.FirstOrDefault(r => r.Id == indexReleaseId);
                    if (indexRelease == null)
                    {
                        throw new RecorderException(string.Format(Localization.Errors_EnvironmentIndexCorrupt, environmentInfo.GetInstallationPath()));
                    }
                    RecordPackage(indexRelease);
                }
            }
        }

        /// <summary>
        /// Writes the environment's index file so that it holds just this environment and its
        /// packages and SDKs. The result is whether that write succeeded.
        /// </summary>
        public bool SaveEnvironmentIndex(IEnvironmentInfo environment)
        {
            Recorder indexRecorder;
            var indexLoaded = true;
            var indexPath = Path.Combine(environment.GetInstallationPath(), "NDIContentIndex.xml");
            try
            {
                // A broken or unreadable index file falls back to a fresh recorder on the same
                // file, which is not loaded.
                indexRecorder = new Recorder(indexPath, _applicationState, _serializerFactory); //try loading the recorder if present
            }
            catch
            {
                indexRecorder = new Recorder(new RecorderSerializer(indexPath, _serializerFactory), _applicationState, _serializerFactory); //if loading fails, create a new one from scratch
                indexLoaded = false;
            }
            // Only a recorder built from the existing file is initialized. The fallback starts
            // empty.
            if (indexLoaded)
            {
                indexRecorder.Initialize();
            }
            var envs = new List<IEnvironmentInfo>(indexRecorder.Environments);
            // Copies the list first, because RemoveEnvironment changes it. Each removal also
            // writes the index file through the index recorder.
            envs.ForEach(e => indexRecorder.RemoveEnvironment(e.Id));

            // Saves a clone of the recorder's stored environment, so the index recorder gets its
            // own object.
            var envToSave = Environments.FirstOrDefault(e => e.Id == environment.Id).Clone(null);

            indexRecorder.AddEnvironment(envToSave);

            // Covers installed packages and SDKs. An exception for one package is swallowed, so
            // the rest are still written.
            foreach (var packageId in envToSave.InstalledPackageIds.Union(environment.SdkIds))
            {
                try
                {
                    var package = Releases.GetById(packageId);
                    indexRecorder.RecordPackage(package);
                }
                catch
                {
                }
            }
            lock (_saveLock)
            {
                // A fresh serializer on the same path writes the final index state.
                var ser = new RecorderSerializer(indexPath, _serializerFactory);
                if (!ser.Write(indexRecorder))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns null for a null or empty path, and for any exception while building or
        /// initializing the index recorder.
        /// </summary>
        public IRecorder LoadEnvironmentIndex(string explicitPath)
        {
            if (explicitPath == null || explicitPath == string.Empty)
            {
                return null;
            }
            try
            {
                var indexRecorder = new Recorder(Path.Combine(explicitPath, "NDIContentIndex.xml"), _applicationState, _serializerFactory); //try loading the recorder if present
                indexRecorder.Initialize();
                return indexRecorder;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns number of entries that are different (missing to available or vice versa)
        /// </summary>
        /// <param name="environment"></param>
        /// <param name="explicitPath"></param>
        /// <returns></returns>
        public int ValidateEnvironmentIndex(IEnvironmentInfo environment, string explicitPath = null)
        {
            // Counts ids that appear in only one of the recorder's environment and the index. For
            // example, recorder {A,B,C} and index {B,C,D} give 1 + 1 = 2. An environment not
            // stored here gives 0.
            var authEnv = Environments != null ? Environments.FirstOrDefault(e => e.Id == environment.Id) : null;
            if (authEnv == null)
            {
                return 0;
            }
            var auhtPackageIds = authEnv.InstalledPackageIds;
            if (explicitPath == null)
            {
                explicitPath = environment.GetInstallationPath();
            }

            var indexEnvRec = LoadEnvironmentIndex(explicitPath);
            if (indexEnvRec != null && indexEnvRec.Environments.Any())
            {
                // Only the first environment in the index is compared.
                var indFtpPackageIds = indexEnvRec.Environments.FirstOrDefault().InstalledPackageIds;
                if (authEnv != null)
                {
                    var missingFromInd = indFtpPackageIds.Except(auhtPackageIds);

                    var invalidEntries = auhtPackageIds.Except(indFtpPackageIds).Count() + missingFromInd.Count();
                    return invalidEntries;
                }
            }
            // When the index cannot be loaded or has no environment, every recorded id counts as a
            // difference.
            return (auhtPackageIds.Count());
        }

        /// <summary>
        /// True when the index at the path loads and holds at least one environment.
        /// </summary>
        public bool ValidateEnvironmentIndex(string explicitPath)
        {
            var indexEnvRec = LoadEnvironmentIndex(explicitPath);
            return indexEnvRec != null && indexEnvRec.Environments.Any();
        }

        /// <summary>
        /// Both the platform and the environment must already be stored, otherwise a
        /// RecorderException is thrown and nothing changes. An existing default for the platform is
        /// replaced, then the record is saved.
        /// </summary>
        public void AddDefaultEnvironment(DefaultEnvironment defaultEnvironment)
        {
            Argument.ValidateNotNull(() => defaultEnvironment);
            lock (_saveLock)
            {
                if (!Platforms.ContainsKey(defaultEnvironment.PlatformId))
                {
                    throw new RecorderException(string.Format(Localization.Errors_PlatformNotFound, defaultEnvironment.PlatformId));
                }
                var envKey = defaultEnvironment.EnvironmentId;
                if (!Environments.ContainsKey(envKey))
                {
                    throw new RecorderException(string.Format(Localization.Errors_EnvironmentNotFound, defaultEnvironment.EnvironmentId, defaultEnvironment.EnvironmentId));
                }
                _defaultEnvironments[defaultEnvironment.PlatformId] = defaultEnvironment;
                Save();
            }
        }

        /// <summary>
        /// Saves even when _doSaves is cleared, so a batch that calls this also writes midway.
        /// </summary>
        public void RemoveDefaultEnvironment(Guid platformId)
        {
            lock (_saveLock)
            {
                _defaultEnvironments.Remove(platformId);
                Save();
            }
        }

        private void RemoveDefaultEnvironment(DefaultEnvironment defaultEnvironment)
        {
            RemoveDefaultEnvironment(defaultEnvironment.PlatformId);
        }

        #endregion

        /// <summary>
        /// Returns the field itself, not a copy, so callers that remove entries while enumerating
        /// need a snapshot, as RemoveEnvironment takes.
        /// </summary>
        public IMugenSet<DefaultEnvironment> DefaultEnvironments => _defaultEnvironments;
    }
}
