/*
 * Holds one tool environment: an Id, name, root, product, the ids of its installed packages and
 * the SDK it is built against (one SDK per family), and resolves those ids into release objects
 * through the IMugenContext assigned to Context. Every change to the package or SDK lists goes
 * through CalculateHashCode, which also drops the cached installed-release lists so the next read
 * rebuilds them. The lists are guarded by _syncLock, and the read properties hand out copies taken
 * under the lock. Validity combines a directory check, SDK checks against the context's releases
 * and families, and a query to an installer engine from the current session. Equality follows the
 * Id plus the package and SDK contents, ignoring order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyletec.Mugen.Extensions;
using System.Xml.Serialization;
using Cyletec.NDI.UI;
using Cyletec.NDI.Infrastructure;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Defines an environment associated with a Mugen tool release.
    /// </summary>
    [JsonConverter(typeof(JsonPathConverter))]
    public class EnvironmentInfo : IEnvironmentInfo
    {
        /// <summary>
        /// Content hash rebuilt by CalculateHashCode from Root, Name, product and both id lists;
        /// Clear resets it to 0 before recomputing.
        /// </summary>
        [XmlIgnore]
        private int _hashCode;
        /// <summary>
        /// Ordered without duplicates; AddPackagesToEnvironment moves a re-added id to the end, so
        /// the order reflects the most recent additions.
        /// </summary>
        private List<Guid> _installedPackageIds = new List<Guid>();
        /// <summary>
        /// At most one SdkRef per family and per SDK id, as enforced by AddSdk.
        /// </summary>
        private List<SdkRef> _sdkIds = new List<SdkRef>();
        /// <summary>
        /// Cache for InstalledReleases, returned only while Context is a Manifest and set to null
        /// by CalculateHashCode on every list change.
        /// </summary>
        [XmlIgnore]
        private IEnumerable<IRelease> _installedReleases;
        /// <summary>
        /// Cache for InstalledReleasesWithRollback, with the same Manifest-only reuse and
        /// invalidation as _installedReleases.
        /// </summary>
        [XmlIgnore]
        private IEnumerable<IRelease> _installedReleasesWithRollback;
        /// <summary>
        /// Guards both id lists and the hash recomputation.
        /// </summary>
        [XmlIgnore]
        private object _syncLock = new object();
        private readonly IApplicationContext _applicationState;
        [XmlIgnore]
        private readonly IRecorderService _recorderService;
        [XmlIgnore]
        private readonly IRecorder _recorder;
        [XmlIgnore]
        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// Constructs a default environment
        /// </summary>
        public EnvironmentInfo(IRecorderService recorderService,
            IApplicationContext applicationState,
            IRecorder recorder,
            ISessionManager sessionManager)
        {
            // The four services are kept only so that Clone can build copies with them and so that
            // the release and validity properties can use the recorder, application state and
            // session.
            _recorderService = recorderService;
            _applicationState = applicationState;
            _recorder = recorder;
            _sessionManager = sessionManager;
        }

        /// <summary>
        /// Gets or sets the id/guid of the instance of this environment
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Gets or sets the platform ids/guids of this environment
        /// </summary>
        public List<Guid> PlatformIds { get; set; } = new List<Guid>();

        public override string ToString()
        {
            return this.GetInstallationPath() + " (" + string.Join(", ", Sdks.Select(s => s != null)) + ")";
        }

        /// <summary>
        /// Installation date time
        /// </summary>
        public DateTime UseDate { get; set; }

        /// <summary>
        /// Gets whether the environment is recorded or not.
        /// </summary>
        [XmlIgnore]
        public bool IsRecorded { get; internal set; }

        /// <summary>
        /// Gets the context where this environment info exists in
        /// </summary>
        public IMugenContext Context { get; set; }

        /// <summary>
        /// Gets SDKs for the user
        /// </summary>
        public IEnumerable<IRelease> Sdks
        {
            get
            {
                // Context is read once into a local so the checks and the lookups use the same
                // instance.
                var manifest = Context;
                if (manifest != null)
                {
                    lock (_syncLock)
                    {
                        // Resolution is all-or-nothing: if any SDK id is absent from the context's
                        // releases, the result is empty rather than partial.
                        var allExist = _sdkIds.All(id => manifest.Releases.ContainsKey(id.SdkId));
                        if (allExist)
                        {
                            // Materialised under the lock so callers get a snapshot that later
                            // list changes cannot affect.
                            return _sdkIds.Select(id => manifest.Releases[id.SdkId]).ToList();
                        }
                    }

                }
                return Enumerable.Empty<IRelease>();
            }
        }

        /// <summary>
        /// Gets sdk ids/guids
        /// </summary>
        public IEnumerable<Guid> SdkIds
        {
            get
            {
                IEnumerable<Guid> ret;
                lock (_syncLock)
                {
                    // Projects only the SDK ids and drops the family ids; the list is built inside
                    // the lock and returned after it is released.
                    ret = _sdkIds.Select(sdk => sdk.SdkId).ToList();
                }

                return ret;
            }
        }

        /// <summary>
        /// Gets the Sdk ids/guids and their respective families
        /// </summary>
        public IEnumerable<SdkRef> SdkRefs
        {
            get
            {
                lock (_syncLock)
                {
                    // Returns a copy, so callers may enumerate it while other threads add or
                    // remove SDKs.
                    return _sdkIds.ToList();
                }
            }
        }

        /// <summary>
        /// Gets the collection of Installed Package ids/guids
        /// </summary>
        public IEnumerable<Guid> InstalledPackageIds
        {
            get
            {
                lock (_syncLock)
                {
                    // Every release lookup below goes through this copy, which keeps the
                    // resolution outside the lock.
                    return _installedPackageIds.ToList();
                }
            }
        }

        /// <summary>
        /// Gets the collection of installed releases, including default rollback packages
        /// </summary>
        [JsonIgnore]
        public IEnumerable<IRelease> InstalledReleasesWithRollback
        {
            get
            {
                // Reuse happens only when Context is a Manifest; for any other context the list is
                // rebuilt on every read.
                if (Context is Manifest
                    && _installedReleasesWithRollback != null)
                {
                    return _installedReleasesWithRollback;
                }

                // Maps each package id to its release, using null when TryGetById finds none, and
                // then unions in global releases that are present in the recorder's releases and
                // whose family has a release compatible with this environment's SDKs. Union
                // removes duplicates.
                var ret = InstalledPackageIds
                        .Select(id =>
                        {
                            IRelease release = null;
                            Context.Releases.TryGetById(id, out release);
                            return release;
                        })
                        .Union(Context.Releases
                            .Where(r => r.IsGlobal ? _recorder.Releases.ContainsKey(r.Id) && r.Family.Releases.Any(rm => rm.IsCompatibleWith(this.Sdks, _applicationState.IsUnsafe)) : false))
                        .ToList();
                // Stored whatever the context type; CalculateHashCode clears it when the lists
                // change.
                _installedReleasesWithRollback = ret;
                return ret;
            }
        }

        /// <summary>
        /// Gets the collection of installed releases
        /// </summary>
        [JsonIgnore]
        public IEnumerable<IRelease> InstalledReleases
        {
            get
            {
                if (Context is Manifest
                    && _installedReleases != null)
                {
                    return _installedReleases;
                }

                // Unresolvable ids are filtered out, and within each family only the last resolved
                // release is kept. Example: ids A1, B1, A2 with A1 and A2 in one family give [A2,
                // B1], because groups follow the first appearance of each family and Last takes
                // A2.
                var ret = InstalledPackageIds
                        .Select(id =>
                        {
                            IRelease release = null;
                            Context.Releases.TryGetById(id, out release);
                            return release;
                        })
                        .Where(r => r != null)
                        .GroupBy(r => r.Family)
                        .Select(f => f.Last())
                        .Union(Context.Releases
                            .Where(r => r.IsGlobal ? _recorder.Releases.ContainsKey(r.Id) && r.Family.Releases.Any(rm => rm.IsCompatibleWith(this.Sdks, _applicationState.IsUnsafe)) : false))
                        .ToList();
                // The value is cached here but is reused only while Context is a Manifest.
                _installedReleases = ret;
                return ret;
            }
        }

        /// <summary>
        /// Gets the list of Recorded Releases
        /// </summary>
        [JsonIgnore]
        public IEnumerable<IRelease> RecordedReleases
        {
            get
            {
                // Recorded releases are not available for a Manifest context, so reading this
                // property with one throws.
                if (Context is Manifest)
                {
                    throw new NotSupportedException();
                }

                // Built lazily: the lookup runs each time the sequence is enumerated. An id with
                // no matching release comes through as null.
                return InstalledPackageIds
                        .Select(id =>
                        {
                            IRelease release = null;
                            Context.Releases.TryGetById(id, out release);
                            return release;
                        });
            }
        }

        public string Name { get; set; }

        public string Root { get; set; }

        public bool IsValid
        {
            get
            {
                // Short-circuits in order, so the installer-engine check in IsInstallValid runs
                // only when the directory exists and the SDK checks pass.
                return !IsMissing && IsSDKValid && IsInstallValid;
            }
        }

        public bool IsSDKValid
        {
            get
            {
                // An environment with no context cannot have its SDKs resolved and so counts as
                // invalid.
                if (Context == null)
                {
                    return false;
                }

                // At least one SDK reference is required.
                if (!SdkRefs.Any())
                {

                    return false;
                }

                // Each SDK id must name a release in the context, each family id must name a
                // family, and that family must be marked as an SDK family; each check takes a
                // fresh copy through SdkRefs.
                if (SdkRefs.Any(sdkref => !Context.Releases.ContainsKey(sdkref.SdkId)))
                {
                    return false;
                }

                if (SdkRefs.Any(sdkref => !Context.Families.ContainsKey(sdkref.FamilyId)))
                {
                    return false;
                }

                if (SdkRefs.Any(sdkref => !Context.Families[sdkref.FamilyId].IsSDK))
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsMissing
        {
            get
            {
                // Only a recorded environment can be missing: an unrecorded one reports false even
                // when its directory does not exist.
                return IsRecorded && !FileSystemUtils.DirectoryExists(this.GetInstallationPath());
            }
        }

        public bool IsInstallValid
        {
            get
            {
                // Creates a new installer engine from the current session on each read and points
                // it at this environment.
                var fdi = this._sessionManager.Current.CreateInstallerEngine();
                fdi.SetEnvironment(this);
                // When the engine reports that recovery is possible, the installation is treated
                // as invalid.
                if (fdi.IsRecoveryPossible())
                {
                    return false;
                }
                return true;
            }
        }

        public void Clear()
        {
            lock (_syncLock)
            {
                // Resets the recorded flag and both lists but keeps Id, Name, Root and the product
                // fields.
                IsRecorded = false;
                _installedPackageIds.Clear();
                _sdkIds.Clear();
                // The hash is zeroed and then recomputed from the remaining fields, which also
                // invalidates both release caches.
                _hashCode = 0;
                this.CalculateHashCode();
            }
        }

        public IEnvironmentInfo Clone(IEnvironmentInfo target = null)
        {
            lock (_syncLock)
            {
                // Without a target, a new instance is built with the same services and the same
                // Id, so it compares equal to this one once the lists are copied.
                if (target == null)
                {
                    target = new EnvironmentInfo(this._recorderService, _applicationState, _recorder, _sessionManager)
                    {
                        Name = Name,
                        Root = Root,
                        UseDate = UseDate,
                        IsRecorded = IsRecorded,
                        Id = Id,
                        ProductName = ProductName,
                        ProductId = ProductId,
                    };
                }
                else
                {

                    ((EnvironmentInfo)target)._installedPackageIds.Clear();
                    ((EnvironmentInfo)target)._sdkIds.Clear();
                    // A supplied target must be an EnvironmentInfo, because of the casts; its
                    // lists are emptied first so the copy replaces its contents rather than
                    // merging into them. Context and PlatformIds are not transferred in either
                    // branch.
                    target.Name = Name;
                    target.Root = Root;
                    target.UseDate = UseDate;
                    target.Id = Id;
                    target.ProductName = ProductName;
                    target.ProductId = ProductId;
                    ((EnvironmentInfo)target).IsRecorded = IsRecorded;
                }

                ((EnvironmentInfo)target)._installedPackageIds.AddRange(_installedPackageIds.ToList());
                ((EnvironmentInfo)target)._sdkIds.AddRange(_sdkIds.ToList());
                ((EnvironmentInfo)target).CalculateHashCode();
                // The target's hash is recomputed after the lists are filled, which also clears
                // any release caches it held.
                return target;
            }
        }

        /// <summary>
        /// Adds a Package by it's guid
        /// </summary>
        /// <param name="packageIds"></param>
        public void AddPackagesToEnvironment(params Guid[] packageIds)
        {
            // The cast selects the IEnumerable overload, so both overloads share one
            // implementation.
            AddPackagesToEnvironment((IEnumerable<Guid>)packageIds);
        }

        /// <summary>
        /// Adds Package ids to environment
        /// </summary>
        /// <param name="packageIds"></param>
        public void AddPackagesToEnvironment(IEnumerable<Guid> packageIds)
        {
            lock (_syncLock)
            {
                // The input is materialised first so that it is enumerated only once, inside the
                // lock.
                foreach (var id in packageIds.ToList())
                {
                    if (_installedPackageIds.Contains(id))
                    {
                        // Removing before adding keeps the list free of duplicates and moves a
                        // repeated id to the end. Example: [A, B] plus A gives [B, A].
                        _installedPackageIds.Remove(id);
                    }

                    _installedPackageIds.Add(id);
                    this.CalculateHashCode();
                }
            }
        }

        /// <summary>
        /// Removes a package by it's guid
        /// </summary>
        /// <param name="packageId"></param>
        public void RemovePackageFromEnvironment(Guid packageId)
        {
            // Guid.Empty is ignored without taking the lock.
            if (packageId.Equals(Guid.Empty))
            {
                return;
            }

            lock (_syncLock)
            {
                if (_installedPackageIds != null
                    && _installedPackageIds.Contains(packageId))
                {
                    _installedPackageIds.Remove(packageId);
                    this.CalculateHashCode();
                }
            }
        }

        /// <summary>
        /// Adds an SDK to the environment info collection
        /// </summary>
        /// <param name="familyId"></param>
        /// <param name="sdkId"></param>
        public void AddSdk(Guid familyId, Guid sdkId)
        {
            // Check if the SDK is already existing
            if (_sdkIds.Any(id => id.SdkId == sdkId))
            {
                // Re-adding an SDK id that is already present is a silent no-op, even if familyId
                // differs.
                return;
            }

            // Tools only need one SDK per family
            if (_sdkIds.Any(id => id.FamilyId == familyId))
            {
                // Replacing an SDK requires calling RemoveSdk before AddSdk for the new id in that
                // family.
                throw new Exception("You must remove the previous SDK in this family before adding a new one");
            }

            lock (_syncLock)
            {
                this._sdkIds.Add(new SdkRef(familyId, sdkId));
                this.CalculateHashCode();
            }
        }

        public void RemoveSdk(Guid sdkId)
        {
            lock (_syncLock)
            {
                // Matches on the SDK id only; an id that is not present changes nothing and leaves
                // the hash alone.
                var sdk = _sdkIds.FirstOrDefault(s => s.SdkId == sdkId);
                if (sdk != null)
                {
                    this._sdkIds.Remove(sdk);
                    this.CalculateHashCode();
                }
            }
        }

        /// <summary>
        /// Gets or sets the product name for the environment
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the product id for the environment
        /// </summary>
        public Guid ProductId { get; set; } = Guid.Empty;

        /// <summary>
        /// Gets the product from the manifest for the tool
        /// </summary>
        public IProduct Product
        {
            get
            {
                var manifest = Context;
                // Returns null when no product id is set, no context exists or the context has no
                // products; otherwise it returns the first product whose Id matches, or null.
                if (ProductId == Guid.Empty || manifest == null || !manifest.Products.Any())
                {
                    return null;
                }

                return manifest.Products.FirstOrDefault(p => p.Id == ProductId); ;
            }
        }


        public int InstanceHashCode
        {
            get
            {
                // This is the reference-based hash. GetHashCode is overridden to follow the
                // Id instead.
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Gets the hash code calculated from the Id of the environment
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Derived from Id alone, so environments that Equals treats as equal share a hash.
            return Id.GetHashCode();
        }

        private void CalculateHashCode()
        {
            // Invalidating the caches here is what keeps InstalledReleases and
            // InstalledReleasesWithRollback current, since every list mutation calls this method.
            _installedReleases = null;
            _installedReleasesWithRollback = null;
            var sb = new StringBuilder();

            // The hash depends on Root, Name, the product, and the package ids and SDK refs in
            // list order.
            sb.Append(Root).Append(Name).Append(ProductName).Append(ProductId);
            if (_installedPackageIds != null && _installedPackageIds.Any())
            {
                // Package ids and SDK refs are appended in list order, so the same contents in a
                // different order give a different hash, unlike Equals.
                _installedPackageIds.ToList().ForEach(i => sb.Append(i));
            }

            if (_sdkIds != null && _sdkIds.Any())
            {
                _sdkIds.ToList().ForEach(s => sb.Append(s));
            }

            var hash = Utils.GetHash(sb.ToString());
            // Takes the first four bytes of the digest returned by Utils.GetHash as the int hash.
            _hashCode = BitConverter.ToInt32(hash, 0);
        }

        public static bool operator ==(EnvironmentInfo a, EnvironmentInfo b)
        {
            // Reference equality is tested first, so two nulls compare equal; the object casts
            // avoid calling this operator recursively.
            if (ReferenceEquals(a, b)) return true;
            if ((object)a == null || (object)b == null) return false;

            return a.Equals(b);
        }

        public static bool operator !=(EnvironmentInfo a, EnvironmentInfo b)
        {
            // Defined as the negation of == so the two operators cannot disagree.
            return !(a == b);
        }

        /// <summary>
        /// Two environments compare equal when they share an Id and hold the same package ids and
        /// SDK refs. Order is ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            var toTest = obj as EnvironmentInfo;
            if (toTest == null)
            {
                return false;
            }

            // Ids are compared first, so environments with different Ids are never equal whatever
            // their contents.
            if (!Id.Equals(toTest.Id))
            {
                return false;
            }

            var thisIds = _installedPackageIds?.ToList();
            var thatIds = toTest._installedPackageIds?.ToList();

            if (thisIds != null && thatIds != null)
            {
                // Containment is tested in both directions, which compares the lists as sets.
                // Example: [A, B] and [B, A, A] are equal.
                if (!thisIds.All(thatIds.Contains) || !thatIds.All(thisIds.Contains))
                {
                    return false;
                }
            }

            // If either package list is null the environments are unequal, even when both are
            // null.
            if (thisIds == null || thatIds == null)
            {
                return false;
            }

            var thisSdks = _sdkIds?.ToList();
            var thatSdks = toTest._sdkIds?.ToList();

            if (thisSdks != null && thatSdks != null)
            {
                // SDK refs are compared as sets in the same way, using the Contains equality of
                // SdkRef.
                if (!thisSdks.All(thatSdks.Contains) || !thatSdks.All(thisSdks.Contains))
                {
                    return false;
                }
            }

            // As with the package ids, a null SDK list on either side makes the environments
            // unequal.
            if (thisSdks == null || thatSdks == null)
            {
                return false;
            }

            return true;
        }
    }
}
