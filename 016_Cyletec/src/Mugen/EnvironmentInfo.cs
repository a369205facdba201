/*
 * Describes an installation environment: its name, root and product, the package ids installed in
 * it, and at most one SDK per family. These are resolved against a context's releases, families
 * and products. Changes to the package and SDK lists go through methods that lock and then
 * recompute a content hash, which also drops the cached installed-release lists that a Manifest
 * context reuses. Equality needs the same Id and checks that this side's package and SDK ids all
 * appear on the other side. Static validators check a proposed root, then a name, and return a
 * NamingValidationResult whose empty message means success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI;
using Cyletec.NDI.Utilities.Extensions;
using System.Text;
using System.IO;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public struct NamingValidationResult
    {
        /// <summary>
        /// Lets validators return a bare message: null or empty becomes ErrorType None, anything
        /// else becomes Name. Callers that need Root set ErrorType after the conversion.
        /// </summary>
        public static implicit operator NamingValidationResult(string value)
        {
            return new NamingValidationResult()
            {
                ErrorType = string.IsNullOrEmpty(value) ? InstallationNamingErrorType.None : InstallationNamingErrorType.Name,
                LocalizedErrorMessage = value
            };
        }

        public InstallationNamingErrorType ErrorType { get; set; }

        public string LocalizedErrorMessage { get; set; }
    }

    public class EnvironmentInfo : IEnvironmentInfo
    {
        /// <summary>
        /// Each new instance gets a fresh random id, which Clone copies. Equals checks it first,
        /// but it is left out of the content hash.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Keeps insertion order with each id at most once, because re-adding moves an id to the
        /// end. InstalledReleases relies on this order to pick the last release per family.
        /// </summary>
        private readonly List<Guid> _installedPackageIds = new List<Guid>();
        /// <summary>
        /// Holds at most one SdkRef per family, as AddSdk enforces.
        /// </summary>
        private readonly List<SdkRef> _sdkIds = new List<SdkRef>();

        /// <summary>
        /// Stays 0 until the first call to CalculateHashCode. After that it is returned by
        /// GetHashCode as is.
        /// </summary>
        private int _hashCode;
        /// <summary>
        /// Guards the two id lists and the hash recomputation done by the mutating methods.
        /// </summary>
        private object _syncLock = new object();
        private IRecorderService _recorderSvc;

        private IRecorderService RecorderService => _recorderSvc ?? (_recorderSvc = NDI.Common.ServiceLocator.Get<IRecorderService>());

        /// <summary>
        /// Prints the installation path, then one True or False per resolved SDK in parentheses.
        /// When any SDK id is missing from the context, Sdks is empty and so are the parentheses.
        /// </summary>
        public override string ToString()
        {
            return EnvironmentInfoExtensions.GetInstallationPath(this) + " (" + string.Join(", ", this.Sdks.Select(s => s != null)) + ")";
        }

        public string Name { get; set; }

        public string Root { get; set; }

        public DateTime UseDate { get; set; }

        public string ProductName { get; set; }

        public Guid ProductId { get; set; }

        /// <summary>
        /// Set only inside the assembly. Clone copies it, Clear resets it, and while it is true
        /// IsValid requires the installation directory to exist.
        /// </summary>
        public bool IsRecorded { get; internal set; }

        /// <summary>
        /// Supplies the releases, families and products for every lookup in this class. Clone does
        /// not copy it.
        /// </summary>
        public IMugenContext Context { get; set; }

        private IEnumerable<IRelease> _installedReleases;
        private IEnumerable<IRelease> _installedReleasesWithRollback;

        /// <summary>
        /// All or nothing: it yields a release for each SDK id only if every id is a key in the
        /// context's releases. A null context or any unknown id gives an empty sequence. The
        /// returned projection is evaluated when it is enumerated.
        /// </summary>
        public IEnumerable<IRelease> Sdks
        {
            get
            {
                if (this.Context != null)
                {
                    lock (_syncLock)
                    {
                        if (_sdkIds.All(id => this.Context.Releases.ContainsKey(id.SdkId)))
                        {
                            return _sdkIds.Select(id => this.Context.Releases[id.SdkId]);
                        }
                    }
                }

                return Enumerable.Empty<IRelease>();
            }
        }

        /// <summary>
        /// Keeps only the SDK release ids and drops the family ids. The projection is evaluated
        /// when it is enumerated.
        /// </summary>
        public IEnumerable<Guid> SdkIds
        {
            get
            {
                IEnumerable<Guid> ids;
                lock (_syncLock)
                {
                    ids = _sdkIds.Select(sdk => sdk.SdkId);
                }
                return ids;
            }
        }

        /// <summary>
        /// Returns a list copied under the lock, so later AddSdk or RemoveSdk calls do not change
        /// what the caller holds.
        /// </summary>
        public IEnumerable<SdkRef> SdkRefs
        {
            get
            {
                lock (_syncLock)
                {
                    return _sdkIds.ToList();
                }
            }
        }

        /// <summary>
        /// Returns a list copied under the lock, so later package changes do not alter the caller's
        /// copy. The release properties below enumerate it.
        /// </summary>
        public IEnumerable<Guid> InstalledPackageIds
        {
            get
            {
                lock (_syncLock)
                {
                    return _installedPackageIds.ToList();
                }
            }
        }

        /// <summary>
        /// Keeps the lookup of every installed id in order, including releases from the same family
        /// and a null for an id missing from the context. It then adds global releases that the
        /// recorder already holds and whose family has a release compatible with the current Sdks.
        /// Union drops duplicates, so at most one null remains.
        /// </summary>
        public IEnumerable<IRelease> InstalledReleasesWithRollback
        {
            get
            {
                if (this.Context is Manifest && _installedReleasesWithRollback != null)
                {
                    //When context is a Manifest (not a bundle),
                    //installed releases are cached for performance
                    return _installedReleasesWithRollback;
                }

                // Unlike InstalledReleases there is no null filter or per-family grouping here, so
                // earlier releases of a family stay in the result.
                IEnumerable<IRelease> results = this.InstalledPackageIds.Select(id =>
                    {
                        IRelease r = null;
                        Context.Releases.TryGetById(id, out r);
                        return r;
                    }).Union(from r in this.Context.Releases
                        where r.IsGlobal &&
                            // Make sure when we select releases, that we have already recorded
                            // said release at this moment, so that if the user selects to roll-back
                            // to a previous state, we are able to un-install the new releases.
                            NDI.Common.ServiceLocator.Get<IRecorder>().Releases.ContainsKey(r.Id) &&
                            r.Family.Releases.Any(rm => rm.IsCompatibleWith(this.Sdks))
                        select r).ToList();

                // The cache is cleared whenever packages or SDKs change, so a Manifest context
                // keeps the result only until then.
                _installedReleasesWithRollback = results;

                return results;
            }
        }

        /// <summary>
        /// Looks up each installed id in order, drops ids the context lacks, and keeps the last
        /// release per family. For ids [A1, B1, A2], where A1 and A2 share a family, the groups
        /// follow first appearance, giving A2 then B1. Qualifying global releases are added after
        /// that.
        /// </summary>
        public IEnumerable<IRelease> InstalledReleases
        {
            get
            {
                if (this.Context is Manifest && _installedReleases != null)
                {
                    //When context is a Manifest (not a bundle),
                    //installed releases are cached for performance
                    return _installedReleases;
                }

                IEnumerable<IRelease> results = this.InstalledPackageIds.Select(id =>
                                                 {
                                                     IRelease r = null;
                                                     Context.Releases.TryGetById(id, out r);
                                                     return r;
                                                 }).Where(r => r != null).GroupBy(r => r.Family)
                                                           .Select(f => f.Last())
                                                           .Union(from r in this.Context.Releases
                                                                  where r.IsGlobal
                                                                  // Make sure when we select releases, that we have already recorded
                                                                  // said release at this moment, so that if the user selects to roll-back
                                                                  // to a previous state, we are able to un-install the new releases.
                                                                  && NDI.Common.ServiceLocator.Get<IRecorder>().Releases.ContainsKey(r.Id)
                                                                  && r.Family.Releases.Any(rm => rm.IsCompatibleWith(this.Sdks))
                                                                  select r).ToList();

                // Stored for any context but read back only when Context is a Manifest.
                // CalculateHashCode resets it to null.
                _installedReleases = results;

                return results;
            }
        }

        /// <summary>
        /// The checks run in order, so the Families indexer in the third check is reached only
        /// after the second has found every SDK family id. A recorded environment must also have
        /// its installation directory on disk; an unrecorded one skips that check.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (this.Context == null)
                {
                    return false;
                }

                if (this.SdkRefs.Any(sdkref => !this.Context.Releases.ContainsKey(sdkref.SdkId)))
                {
                    // A defined SDK id [is] not found in the context
                    return false;
                }

                if (this.SdkRefs.Any(sdkref => !this.Context.Families.ContainsKey(sdkref.FamilyId)))
                {
                    // A defined SDK family id [is] not found in the context
                    return false;
                }

                if (this.SdkRefs.Any(sdkref => !this.Context.Families[sdkref.FamilyId].IsSDK))
                {
                    // Family not defined as SDK
                    return false;
                }

                if (this.IsRecorded && !Directory.Exists(this.GetInstallationPath()))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Resets the recorded flag and both lists but keeps Id, Name, Root and the product fields.
        /// The hash is then recomputed from those remaining fields instead of being left at 0.
        /// </summary>
        public void Clear()
        {
            lock (_syncLock)
            {
                this.IsRecorded = false;
                this._installedPackageIds.Clear();
                this._sdkIds.Clear();
                this._hashCode = 0;
                this.CalculateHashCode();
            }
        }

        /// <summary>
        /// With no target, builds a new instance that copies the scalar fields, Id included, so the
        /// clone equals the source. A supplied target must be an EnvironmentInfo, or the casts
        /// throw, and its lists are replaced. Both paths copy the package and SDK lists and
        /// recompute the target's hash, which also clears its release caches. Context is not
        /// copied.
        /// </summary>
        public IEnvironmentInfo Clone(IEnvironmentInfo target = null)
        {
            lock (_syncLock)
            {
                if (target == null)
                {
                    target = new EnvironmentInfo()
                    {
                        Name = this.Name,
                        Root = this.Root,
                        UseDate = this.UseDate,
                        IsRecorded = this.IsRecorded,
                        Id = this.Id,
                        ProductName = this.ProductName,
                        ProductId = this.ProductId
                    };
                }
                else
                {
                    ((EnvironmentInfo)target)._installedPackageIds.Clear();
                    ((EnvironmentInfo)target)._sdkIds.Clear();

                    target.Name = this.Name;
                    target.Root = this.Root;
                    target.UseDate = this.UseDate;
                    target.Id = this.Id;
                    target.ProductName = this.ProductName;
                    target.ProductId = this.ProductId;
                    ((EnvironmentInfo)target).IsRecorded = this.IsRecorded;
                }

                ((EnvironmentInfo)target)._installedPackageIds.AddRange(this._installedPackageIds.ToList());
                ((EnvironmentInfo)target)._sdkIds.AddRange(this._sdkIds.ToList());
                ((EnvironmentInfo)target).CalculateHashCode();

                return target;
            }
        }

        /// <summary>
        /// The cast selects the IEnumerable overload; without it, this params overload would call
        /// itself.
        /// </summary>
        public void AddPackagesToEnvironment(params Guid[] packageIds)
        {
            this.AddPackagesToEnvironment(((IEnumerable<Guid>)packageIds));
        }

        /// <summary>
        /// Re-adding an existing id moves it to the end, so [A, B] plus A gives [B, A]. The input
        /// is copied to a list once before the loop, and the hash is recomputed after each id.
        /// </summary>
        public void AddPackagesToEnvironment(IEnumerable<Guid> packageIds)
        {
            lock (_syncLock)
            {
                foreach (var id in packageIds.ToList())
                {
                    if (_installedPackageIds.Contains(id))
                    {
                        _installedPackageIds.Remove(id);
                    }

                    _installedPackageIds.Add(id);
                    CalculateHashCode();
                }
            }
        }

        /// <summary>
        /// Guid.Empty is ignored. Removing an id that is not present changes nothing and leaves the
        /// hash as it was.
        /// </summary>
        public void RemovePackageFromEnvironment(Guid packageId)
        {
            if (packageId.Equals(Guid.Empty))
            {
                return;
            }
            lock (_syncLock)
            {
                if (_installedPackageIds != null && _installedPackageIds.Contains(packageId))
                {
                    _installedPackageIds.Remove(packageId);
                    CalculateHashCode();
                }
            }
        }

        /// <summary>
        /// Adding the same SDK id again does nothing, even if the family differs. A different SDK
        /// in a family that already has one throws, so callers must call RemoveSdk first.
        /// </summary>
        public void AddSdk(Guid familyId, Guid sdkId)
        {
            if (_sdkIds.Any(id => id.SdkId == sdkId))
            {
                // We are re-adding the same SDK id.
                return;
            }

            if (_sdkIds.Any(id => id.FamilyId == familyId))
            {
                throw new Exception("You must remove the previous SDK in this family before adding a new one");
            }

            lock (_syncLock)
            {
                _sdkIds.Add(new SdkRef(familyId, sdkId));
                this.CalculateHashCode();
            }
        }

        /// <summary>
        /// Removes the first ref with this SDK id; AddSdk keeps SDK ids unique, so it is the only
        /// one. An unknown id changes nothing.
        /// </summary>
        public void RemoveSdk(Guid sdkId)
        {
            lock (_syncLock)
            {
                SdkRef sdk = _sdkIds.FirstOrDefault(sdk1 => sdk1.SdkId == sdkId);
                if (sdk != null)
                {
                    _sdkIds.Remove(sdk);
                    CalculateHashCode();
                }
            }
        }

        /// <summary>
        /// Null when no product id is set, there is no context, the context lists no products, or
        /// no product has a matching id.
        /// </summary>
        public IProduct Product
        {
            get
            {
                if (ProductId == Guid.Empty || Context == null || !Context.Products.Any())
                {
                    return null;
                }

                return Context.Products.FirstOrDefault(p => p.Id == ProductId);
            }
        }

        /// <summary>
        /// The identity hash from object.GetHashCode, which is needed because GetHashCode is
        /// overridden to return the content hash.
        /// </summary>
        public int InstanceHashCode { get { return base.GetHashCode(); } }

        /// <summary>
        /// Returns the stored value without recomputing it. A change to Name, Root or the product
        /// fields shows up only after the next package or SDK change, Clear or Clone.
        /// </summary>
        public override int GetHashCode()
        {
            return _hashCode;
        }

        /// <summary>
        /// Clears both release caches first. It then hashes one string built from Root, Name,
        /// ProductName, ProductId, every package id in list order and each SdkRef's string form.
        /// Utils.GetHash does the hashing, and the first four bytes become the int. Order counts,
        /// so [A, B] and [B, A] build different strings.
        /// </summary>
        private void CalculateHashCode()
        {
            _installedReleases = null;
            _installedReleasesWithRollback = null;
            StringBuilder sb = new StringBuilder();
            sb.Append(Root).Append(Name).Append(ProductName).Append(ProductId);

            if (_installedPackageIds != null && _installedPackageIds.Any())
            {
                _installedPackageIds.ToList().ForEach(i => sb.Append(i));
            }
            if (_sdkIds != null && _sdkIds.Any())
            {
                _sdkIds.ToList().ForEach(s => sb.Append(s));
            }

            byte[] hashBytes = Utils.GetHash(sb.ToString());
            _hashCode = BitConverter.ToInt32(hashBytes, 0);
        }

        /// <summary>
        /// The object casts keep the null checks from calling this operator again. Everything else
        /// is left to Equals.
        /// </summary>
        public static bool operator ==(EnvironmentInfo a, EnvironmentInfo b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(EnvironmentInfo a, EnvironmentInfo b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Requires the same Id, then tests containment only from this instance toward rhs. With
        /// equal Ids, packages [A] here and [A, B] in rhs give true. SdkRefs are matched with
        /// List.Contains, so SdkRef's own equality decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            EnvironmentInfo rhs = obj as EnvironmentInfo;

            if (rhs == null)
            {
                // One is null, one is not, or both aren't EnvironmentInfos
                return false;
            }

            if (!this.Id.Equals(rhs.Id))
            {
                return false;
            }

            var installedPackageIds = this._installedPackageIds?.ToList();
            var otherInstalledPackages = rhs._installedPackageIds?.ToList();

            if (installedPackageIds != null && otherInstalledPackages != null)
            {
                if (!installedPackageIds.All(otherInstalledPackages.Contains))
                {
                    // Installed packages don't match
                    return false;
                }
            }
            else if (installedPackageIds == null || otherInstalledPackages == null)
            {
                // At least one is null
                return false;
            }

            var sdkIds = this._sdkIds?.ToList();
            var otherSdkIds = rhs._sdkIds?.ToList();

            if (sdkIds != null && otherSdkIds != null)
            {
                if (!sdkIds.All(otherSdkIds.Contains))
                {
                    // Installed SDKs don't match
                    return false;
                }
            }
            else if (sdkIds == null || otherSdkIds == null)
            {
                // At least one is null
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when the full naming validation, location checks included, gives no message. Export
        /// mode is off here.
        /// </summary>
        public static bool IsNewEnvironmentNameValid(string root, string name)
        {
            if (string.IsNullOrEmpty(ValidateNewEnvironmentNaming(root, name).LocalizedErrorMessage))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the synchronous validator on a thread pool thread through Task.Run and returns the
        /// same result it would.
        /// </summary>
        public static Task<NamingValidationResult> ValidateNewEnvironmentNamingAsync(string root, string name, bool exportMode = false)
        {
            return System.Threading.Tasks.Task.Run(() => ValidateNewEnvironmentNaming(root, name, exportMode));
        }

        public static Task<NamingValidationResult> ValidateNewEnvironmentLocationAsync(string root, bool exportMode = false)
        {
            return System.Threading.Tasks.Task.Run(() => ValidateNewEnvironmentLocation(root, exportMode));
        }

        /// <summary>
        /// Checks run in order and the first failure wins: missing root, spaces outside export
        /// mode, network drive, no root directory, unrooted path, a drive colon without a following
        /// backslash, and a colon after index 1. The drive and path checks report Root; the colon
        /// checks and an ArgumentException from DriveInfo report Name. exportMode changes only the
        /// message wording, except for the spaces check.
        /// </summary>
        public static NamingValidationResult ValidateNewEnvironmentLocation(string root, bool exportMode = false)
        {
            // Starts from the empty-string conversion, so ErrorType is None until a failing check
            // sets both fields.
            NamingValidationResult result = String.Empty;
            if (Utils.IsStringMissing(root))
            {
                if (exportMode)
                {
                    result.LocalizedErrorMessage = Localization.InstallerViewModel_NewDirectoryNotProvided;
                }
                else
                {
                    result.LocalizedErrorMessage = Localization.InstallerViewModel_NewInstallRootNotProvided;
                }
                result.ErrorType = InstallationNamingErrorType.Root;
                return result;
            }

            // Spaces are allowed only in export mode.
            if (root.Contains(" ") && !exportMode)
            {
                result.LocalizedErrorMessage = Localization.InstallerViewModel_NewInstallRootContainSpaces;
                result.ErrorType = InstallationNamingErrorType.Root;
                return result;
            }

            try
            {
                // Validate that root is of type c:\
                DriveInfo drive = new DriveInfo(root);
                DriveType driveType = drive.DriveType;

                if (driveType == DriveType.Network)
                {
                    result.LocalizedErrorMessage = Localization.InstallerViewModel_InstallRootCannotBeNetworkDrive;
                    result.ErrorType = InstallationNamingErrorType.Root;
                    return result;
                }

                if (driveType == DriveType.NoRootDirectory)
                {
                    if (exportMode)
                    {
                        result.LocalizedErrorMessage = Localization.InstallerModel_InvalidDirectoryOrFileName;
                    }
                    else
                    {
                        result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                    }

                    result.ErrorType = InstallationNamingErrorType.Root;
                    return result;
                }

                if (!System.IO.Path.IsPathRooted(root))
                {
                    if (exportMode)
                    {
                        result.LocalizedErrorMessage = Localization.InstallerModel_InvalidDirectoryOrFileName;
                    }
                    else
                    {
                        result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                    }

                    result.ErrorType = InstallationNamingErrorType.Root;
                    return result;
                }

                //validate ':' characters, and make sure only one exists
                if (root.Length >= 2 && root[1] == ':')
                {
                    if (root.Length < 3 || root[2] != '\\')
                    {
                        //validate this only if root is starting with a ':' as second char and there is not a '\' following it
                        if (exportMode)
                        {
                            result.LocalizedErrorMessage = Localization.InstallerModel_InvalidDirectoryOrFileName;
                        }
                        else
                        {
                            result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                        }

                        result.ErrorType = InstallationNamingErrorType.Name;
                        return result;
                    }
                }

                // Rejects any colon past the drive position; for example, the last colon of
                // "C:\a:b" is at index 4.
                if (root.LastIndexOf(':') > 1)
                {
                    if (exportMode)
                    {
                        result.LocalizedErrorMessage = Localization.InstallerModel_InvalidDirectoryOrFileName;
                    }
                    else
                    {
                        result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                    }

                    result.ErrorType = InstallationNamingErrorType.Name;
                    return result;
                }

            }
            catch (ArgumentException)
            {
                if (exportMode)
                {
                    result.LocalizedErrorMessage = Localization.InstallerModel_InvalidDirectoryOrFileName;
                }
                else
                {
                    result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                }

                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            return String.Empty;
        }

        /// <summary>
        /// Runs the location checks first and returns their result unchanged on failure. The name
        /// must then be present, pass Utils.IsValidEnvironmentName, combine with root, form a valid
        /// environment path, give 4 to 255 characters in total, and be a valid file name. Outside
        /// export mode it must also not be an existing directory or lie inside a recorded
        /// environment. Last, the combined path must survive a directory-name round trip.
        /// </summary>
        public static NamingValidationResult ValidateNewEnvironmentNaming(string root, string name, bool exportMode = false)
        {
            NamingValidationResult result = ValidateNewEnvironmentLocation(root, exportMode);
            if (!string.IsNullOrEmpty(result.LocalizedErrorMessage))
            {
                return result;
            }

            if (Utils.IsStringMissing(name))
            {
                if (exportMode)
                {
                    result.LocalizedErrorMessage = Localization.InstallerModel_InvalidName;
                }
                else
                {
                    result.LocalizedErrorMessage = Localization.InstallerModel_InvalidEnvironmentName;
                }

                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            if (!Utils.IsValidEnvironmentName(name))
            {
                result.LocalizedErrorMessage = Localization.InstallerViewModel_NewEnvironmentNameContainSpaces;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            string targetDir = null;
            try
            {
                targetDir = System.IO.Path.Combine(root, name);
            }
            catch (ArgumentException)
            {
                result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            // Export mode is passed as off here, whatever the caller's mode.
            if (!Utils.IsEnvironmentPathValid(root, name, exportMode: false))
            {
                result.LocalizedErrorMessage = Localization.InstallerViewModel_NewInstallNamingNotValid;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            // Make sure this will be a valid Windows path
            const int MinDirLength = 4;
            const int MaxDirLength = 255;

            // Measured on Path.Combine's result before slashes are normalized. Root "C:\" with
            // name "ab" gives "C:\ab", 5 characters, which is within range.
            if (targetDir.Length < MinDirLength || targetDir.Length > MaxDirLength)
            {
                result.LocalizedErrorMessage = Localization.InstallerModel_PathTooLongOrTooShort;
                result.ErrorType = InstallationNamingErrorType.Root;
                return result;
            }
            // Turns forward slashes into backslashes so the existence, subpath and directory-name
            // checks below all see one separator style.
            targetDir = targetDir.Replace("/", "\\");

            if (!Utils.IsFilenameValid(name))
            {
                if (exportMode)
                {
                    result.LocalizedErrorMessage = Localization.InstallerModel_InvalidName;
                }
                else
                {
                    result.LocalizedErrorMessage = Localization.InstallerModel_InvalidEnvironmentName;
                }

                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            try
            {
                if (!exportMode && System.IO.Directory.Exists(targetDir))
                {
                    result.LocalizedErrorMessage = Localization.InstallerViewModel_NewInstallEnvAlreadyExist;
                    result.ErrorType = InstallationNamingErrorType.Name;
                    return result;
                }

                if (!exportMode)
                {
                    // Rejected when IsSubPathOf places the target under the installation path of
                    // any environment the recorder lists.
                    if (NDI.Common.ServiceLocator.Get<IRecorder>().Environments.ToList() is IList<IEnvironmentInfo> environments &&
                                                environments != null &&
                                                environments.Any(e => targetDir.IsSubPathOf(e.GetInstallationPath())))
                    {
                        result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootSubDirOfExistingEnv;
                        result.ErrorType = InstallationNamingErrorType.Root;
                        return result;
                    }
                }

                // The added trailing backslash makes GetDirectoryName return the whole path:
                // "C:\envs\x\" gives "C:\envs\x". A null or differing result fails the check.
                string subdir = System.IO.Path.GetDirectoryName(targetDir.EndsWith("\\", StringComparison.CurrentCulture) ? targetDir : targetDir + "\\");
                if (string.IsNullOrEmpty(subdir) || !subdir.Equals(targetDir, StringComparison.CurrentCulture))
                {
                    // the full directory must match the target dir given
                    result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                    result.ErrorType = InstallationNamingErrorType.Name;
                    return result;
                }

            }
            catch (ArgumentNullException) // invalid chars
            {
                // This catch must stay ahead of the ArgumentException catch, because
                // ArgumentNullException derives from it and the compiler rejects the reverse
                // order.
                result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }
            catch (System.Security.SecurityException) // invalid access
            {
                result.LocalizedErrorMessage = Localization.InstallerViewModel_NewInstallNamingNotValid;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }
            catch (ArgumentException)
            {
                result.LocalizedErrorMessage = Localization.InstallerViewModel_NewInstallNamingNotValid;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }
            catch (PathTooLongException)
            {
                // Maps to the same Root result as the length check above.
                result.LocalizedErrorMessage = Localization.InstallerModel_PathTooLongOrTooShort;
                result.ErrorType = InstallationNamingErrorType.Root;
                return result;
            }

            // Sets the success result explicitly; it matches converting an empty string.
            result.LocalizedErrorMessage = String.Empty;
            result.ErrorType = InstallationNamingErrorType.None;
            return result;
        }
    }
}
