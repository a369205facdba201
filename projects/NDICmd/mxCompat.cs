/*
 * Command line friendly data objects that copy fields out of Mugen release, family, option,
 * environment and import-configuration objects. Most of them keep the source object in an internal
 * Upconverted property so it can be handed back to Mugen calls. mxRelease's recorder-aware
 * constructor also works out which recorded environments hold the release. It also reduces the
 * release's dependencies and add-on targets to CompatibleReleases records. Those records compare
 * by case-insensitive family name and an order-insensitive version list, so Distinct merges
 * repeats.
 */
using Newtonsoft.Json;
using Cyletec.NDI.Common.Models;
using static Cyletec.Mugen.EnvironmentInfoExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Adds no members, so equality comes from CompatibleReleases. Because Equals casts with "as
    /// CompatibleReleases", a Dependency and an AddOn with the same family and versions compare
    /// equal.
    /// </summary>
    public sealed class Dependency : CompatibleReleases
    {
    }

    public sealed class AddOn : CompatibleReleases
    {
    }

    /// <summary>
    /// A family name with a list of version strings, given value equality so that LINQ Distinct in
    /// mxRelease can merge records describing the same family and versions.
    /// </summary>
    public class CompatibleReleases
    {
        public string Family { get; set; }
        public List<string> Versions { get; set; }

        /// <summary>
        /// Families match ignoring case under the invariant culture, while version strings match
        /// case-sensitively through List.Contains.
        /// </summary>
        public override bool Equals(object obj)
        {
            CompatibleReleases dependencyObj = obj as CompatibleReleases;
            if (null == dependencyObj)
            {
                return false;
            }

            if (!dependencyObj.Family.Equals(this.Family, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            // When both lists exist, they must have the same count and every version of the other
            // object must appear here, in any order. For example, ["1.0","2.0"] equals
            // ["2.0","1.0"].
            if (dependencyObj.Versions != null && this.Versions != null)
            {
                if (dependencyObj.Versions.Count != this.Versions.Count)
                    return false;
                return dependencyObj.Versions.All(this.Versions.Contains);
            }

            // A null version list equals only another null list; null against an empty list is
            // unequal.
            if (dependencyObj.Versions == null && this.Versions == null)
                return true;

            return false;
        }

        /// <summary>
        /// Starts from the lowercased family hash, or 3 when Family is null. It then XORs in each
        /// lowercased version hash, so version order doesn't change the result, which matches the
        /// order-insensitive Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hc = (this.Family == null) ? 3 : this.Family.ToLowerInvariant().GetHashCode();
            if (this.Versions != null)
            {
                this.Versions.Select(vs => vs.ToLowerInvariant().GetHashCode()).ToList().ForEach(h => { hc ^= h; });
            }
            return hc;
        }

        /// <summary>
        /// The reference checks come first, so two nulls are equal and a null on either side is
        /// unequal without calling a.Equals on a null reference.
        /// </summary>
        public static bool operator ==(CompatibleReleases a, CompatibleReleases b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(CompatibleReleases a, CompatibleReleases b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// In-memory, command line friendly wrapper around a Mugen.IRelease object.
    /// </summary>
    public sealed class mxRelease
    {
        /// <summary>
        /// Used only by the second constructor, to scan recorded environments and releases.
        /// </summary>
        private readonly Mugen.IRecorder _recorder;

        /// <summary>
        /// Leaves every property unset except an empty InstalledEnvironments; Dependencies, AddOnTo
        /// and Upconverted stay null. The query sources in this program use this form as a blank
        /// filter object.
        /// </summary>
        public mxRelease(Mugen.IRecorder recorder)
        {
            _recorder = recorder;
            this.InstalledEnvironments = new List<string>();
        }

        internal mxRelease(Mugen.IRecorder recorder, Mugen.IRelease src)
        {
            this._recorder = recorder;
            this.Name = src.Name;
            this.Version = src.Version;
            this.IsGlobal = src.IsGlobal;
            // IsCoreRelease is taken from the source's IsSDK flag.
            this.IsCoreRelease = src.IsSDK;
            this.FamilyName = src.Family.Name;
            IEnumerable<IRelease> addOnTos = src.GetAddOnTos();

            this.InstalledEnvironments = new List<string>();
            // This check doesn't depend on env, so a release whose Id the recorder doesn't hold
            // gets no installed environments at all.
            foreach (var env in _recorder.Environments)
            {
                if (_recorder.Releases.ContainsKey(src.Id))
                {
                    if (!src.IsGlobal)
                    {
                        // For a non-global release, an environment counts as installed when its
                        // package id list contains the release id.
                        if (env.InstalledPackageIds.Contains(src.Id))
                        {
                            InstalledEnvironments.Add(env.GetInstallationPath());
                        }
                    }
                    /*
                     * In the instance of a Global Addon, the GetDependencies fails to fetch any dependencies, and would lead us
                     * to believe the majority of Global Addons are not installed regardless of actual installation.
                     * In the instance of Global Addons, we're instead checking the env.SdkIds
                     */
                    else if(src.Compatibilities.SelectMany(c => c.PackageRefs).Intersect(env.SdkIds).Any())
                    {
                        // A global release counts as installed when any package referenced by any
                        // of its compatibilities is among the environment's SDK ids.
                        InstalledEnvironments.Add(env.GetInstallationPath());
                    }
                }
            }


            this.Upconverted = src;
            // When the release has no dependencies, Dependencies is left null rather than set to
            // an empty list.
            if (src.Dependencies.Any())
            {
                // Each dependency becomes its package group's name plus the versions of that
                // group's releases whose ids appear in the dependency's PackageRefs. Distinct then
                // merges dependencies with the same family and version set.
                List<Dependency> dependencyList = src.Dependencies.Select(d =>
                {
                    var packageGroup = d.PackageGroup;
                    String family = packageGroup.Name;
                    List<String> versions = new List<String>();
                    // A package group with no releases yields an empty, non-null version list.
                    if (packageGroup.Releases.Any())
                    {
                        versions = packageGroup.Releases.Where(r => d.PackageRefs.Contains(r.Id)).Select(r => r.Version).ToList();
                    }
                    return new Dependency { Family = family, Versions = versions };
                }).Distinct().ToList();

                Dependencies = new List<Dependency>();
                dependencyList.ForEach(d => { Dependencies.Add(d); });
            }

            // When there are no add-on targets, AddOnTo is left null.
            if (addOnTos.Any())
            {
                // Each target is cast to the concrete Mugen.Release, so another IRelease
                // implementation throws InvalidCastException. Versions collect every target in the
                // same family, so targets A 1.0 and A 2.0 both produce {A,[1.0,2.0]}, and Distinct
                // keeps one.
                List<AddOn> addonList = addOnTos.Select(r =>
                {
                    Mugen.Release sR = (Mugen.Release)r;
                    string family = sR.Family.Name;
                    List<String> versions = new List<String>();
                    // The version list comes from addOnTos, not from the family's releases; the
                    // family's release list only decides between that list and an empty one.
                    if (sR.Family.Releases.Any())
                    {
                        versions = addOnTos.Where(r2 =>
                        {
                            if (((Mugen.Release)r2).Family.Name.Equals(family, StringComparison.InvariantCultureIgnoreCase)) return true;
                            return false;
                        }).Select(final => ((Mugen.Release)final).Version).ToList();
                    }
                    return new AddOn { Family = family, Versions = versions };
                }).Distinct().ToList();

                AddOnTo = new List<AddOn>();
                addonList.ForEach(a => { AddOnTo.Add(a); });
            }

        }

        public string Name
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public string FamilyName
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable so that a filter object can leave it unset; the query sources treat null as
        /// "don't filter on this".
        /// </summary>
        public bool? IsGlobal
        {
            get;
            set;
        }

        public bool? IsCoreRelease
        {
            get;
            set;
        }

        /// <summary>
        /// Null when the source release has no dependencies, or when built with the recorder-only
        /// constructor.
        /// </summary>
        public List<Dependency> Dependencies
        {
            get;
            set;
        }

        public List<AddOn> AddOnTo
        {
            get;
            set;
        }

        /// <summary>
        /// Holds installation paths from GetInstallationPath, one per recorded environment where
        /// the release counts as installed.
        /// </summary>
        public List<string> InstalledEnvironments
        {
            get;
            set;
        }


        /// <summary>
        /// Null for objects built with the recorder-only constructor.
        /// </summary>
        internal Mugen.IRelease Upconverted
        {
            get;
            set;
        }
    }

    /// <summary>
    /// In-memory, command line friendly wrapper around a Mugen.IFamily object.
    /// Upconvert DOES provide an IFamily object, and it is legally coerceable to emit into Mugen InstallerEngine calls.
    /// </summary>
    public sealed class mxFamily
    {
        public mxFamily()
        {
        }

        internal mxFamily(Mugen.IFamily src)
        {
            this.FamilyName = src.Name;
            this.IsGlobal = src.IsGlobal;
            this.Description = src.Description;
            this.Upconverted = src;
        }

        public string FamilyName
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public bool? IsGlobal
        {
            get;
            set;
        }

        internal Mugen.IFamily Upconverted
        {
            get;
            set;
        }
    }

    /// <summary>
    /// In-memory, command line friendly wrapper around a Mugen.IFamily object and a collection of its Releases.
    /// </summary>
    public sealed class mxFamilyWithReleases
    {
        /// <summary>
        /// Each release is wrapped through the recorder-aware mxRelease constructor, so every
        /// release repeats the scan over all recorded environments.
        /// </summary>
        internal mxFamilyWithReleases(Mugen.IRecorder recorder, Mugen.IFamily src)
        {
            this.FamilyName = src.Name;
            this.IsGlobal = src.IsGlobal;
            this.Releases = src.Releases.Select(r => new mxRelease(recorder, r)).ToList();
            this.Upconverted = src;
        }

        public string FamilyName
        {
            get;
            set;
        }

        public bool? IsGlobal
        {
            get;
            set;
        }

        public IList<mxRelease> Releases
        {
            get;
            set;
        }

        internal Mugen.IFamily Upconverted
        {
            get;
            set;
        }
    }

    /// <summary>
    /// In-memory, command line friendly wrapper around a Mugen.IOption object.
    /// Upconvert provides an IOption object, and it is legally coerceable to emit into Mugen InstallerEngine calls.
    /// </summary>
    public sealed class mxOption
    {
        public mxOption()
        {
        }

        internal mxOption(Mugen.IOption src)
        {
            this.Name = src.Name;
            this.Description = src.Description;
            this.Upconverted = src;
        }

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        internal Mugen.IOption Upconverted
        {
            get;
            set;
        }
    }

    /// <summary>
    /// In-memory, command line friendly wrapper around a Mugen.IEnvironmentInfo object.
    /// Upconvert provides an IEnvironmentInfo object, and it is legally coerceable to emit into Mugen InstallerEngine calls.
    /// </summary>
    public sealed class mxEnvironment
    {
        /// <summary>
        /// Initialised inline, so every constructor ends with a non-null list even though only the
        /// Mugen-based constructor fills it.
        /// </summary>
        public List<string> Platforms { get; set; } = new List<String>();

        public mxEnvironment()
        {
            this.SDKs = new List<string>();
            this.InstalledFamilies = new List<FamilyInfo>();
        }

        internal mxEnvironment(Mugen.IEnvironmentInfo info)
        {
            this.Name = info.Name;
            this.Root = info.Root;
            this.SDKs = new List<string>();
            foreach (var sdk in info.Sdks)
            {
                this.SDKs.Add(sdk.Name);
            }
            // Distinct compares the platform objects themselves, so a repeated platform name is
            // dropped only when its objects compare equal.
            foreach (var platform in info.Sdks.SelectMany(sdk => sdk.Platforms).Distinct())
            {
                this.Platforms.Add(platform.Name);
            }
            this.InstalledFamilies = new List<FamilyInfo>();
            foreach (var i in info.InstalledReleases)
            {
                // Releases without a family are skipped instead of adding an entry with a null
                // name.
                if(i != null && i.Family != null)
                {
                    this.InstalledFamilies.Add(new FamilyInfo(i.Family.Name, i.Version));
                }
                
            }

            this.Upconverted = info;
        }

        /// <summary>
        /// Builds an environment known only by name; Root is null, so FullPath can't be used on it.
        /// </summary>
        internal mxEnvironment(string name)
        {
            this.Name = name;
            this.Root = null;
            this.SDKs = new List<string>();
            this.InstalledFamilies = new List<FamilyInfo>();
        }

        public string Name
        {
            get; set;
        }

        public string Root
        {
            get; set;
        }

        public List<string> SDKs
        {
            get; set;
        }

        public class FamilyInfo
        {
            public FamilyInfo(string name, string version)
            {
                this.FamilyName = name;
                this.InstalledVersion = version;
            }

            public FamilyInfo()
            {
            }

            public string FamilyName { get; set; }

            public string InstalledVersion { get; set; }
        }

        public List<FamilyInfo> InstalledFamilies
        {
            get; set;
        }

        internal string FullPath
        {
            // Path.Combine throws ArgumentNullException when Root or Name is null.
            get { return System.IO.Path.Combine(this.Root, this.Name); }
        }

        internal Mugen.IEnvironmentInfo Upconverted
        {
            get;
            set;
        }
    }

    public sealed class mxServerIdentifier {
        public string Name { get; set; }
        /// <summary>
        /// Json.NET writes Kind as the enum member's name instead of its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Mugen.AuthenticationMode? Kind { get; set; }
        /// <summary>
        /// Internal, so Json.NET's default contract, which covers public members, leaves the URL
        /// out of serialized output.
        /// </summary>
        internal Uri URL { get; set; }
    }

    /// <summary>
    /// In-memory, command line friendly holder of a name.
    /// </summary>
    public sealed class mxNamedThing
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// In-memory, command line friendly wrapper around a Mugen.FileEnvironmentImportConfiguration object.
    /// </summary>
    public sealed class mxMzMeta
    {
        public string Filename { get; set; }
        public string Description { get; set; }
        public string EnvironmentLocation { get; set; }
        public string EnvironmentName { get; set; }
        public bool AllowNameOverride { get; set; }
        public bool AllowLocationOverride { get; set; }

        public IList<string> ReleaseFilenames { get; set; }

        public mxMzMeta() { }

        internal mxMzMeta(Mugen.FileEnvironmentImportConfiguration src) {
            this.Filename = src.Filename;
            this.Description = src.Description;
            this.EnvironmentLocation = src.EnvironmentLocation;
            this.EnvironmentName = src.EnvironmentName;
            this.AllowLocationOverride = src.AllowLocationOverride;
            this.AllowNameOverride = src.AllowNameOverride;
            this.ReleaseFilenames = src.ReleaseFilenames;
        }
    }
}
