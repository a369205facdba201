/*
 * Turns a directory of .zarf packages into an XML manifest string. Generate reads each file on its
 * own thread-pool task, which hashes it, measures the longest entry name in its nested deploy
 * archives and loads only its metadata. A single-threaded pass then groups the results into
 * families, attaches shared region and platform objects, and records each release in instance
 * dictionaries. Later passes resolve compatibility, dependency and add-on specifiers against those
 * dictionaries, number releases by version, and hand everything to SimpleXmlManifestPublisher. Any
 * unreadable file, or a run that yields no SDK option, ends in a MugenException.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ionic.Zip;
using ManifestParserInterfaces;
using Cyletec.NDI.Common.Manifests;
using Cyletec.NDI.Utilities.Extensions;
using Cyletec.Zarf;
using Cyletec.Zarf.v1;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Common.Services;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.SemVer;

namespace Cyletec.Mugen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Cyletec.NDI.Common;

    /// <summary>
    /// Generates a Manifest based on a collection of Zarfs found at a given directory path.
    /// .
    /// The <see cref="LocalManifestGenerator"/> class reads a given directory, parses .zarf files
    /// and generates Families appropriate to each Zarf. The collection of files and their relationship
    /// with each other within and across Families is then provided in a <see cref="string"/> serialized
    /// as XML.
    /// </summary>
    
    public class LocalManifestGenerator
    {
        // ReSharper disable once InconsistentNaming
        private string zarfLocation;
        private string locale;
        /// <summary>
        /// Keyed by the Guid from GetFamilyGuid, so all releases naming the same family share one
        /// ZarfFamily; FindMatchingReleases resolves specifiers through this map.
        /// </summary>
        private Dictionary<Guid, ZarfFamily> families;
        /// <summary>
        /// Keyed by the release Guid, which comes from the file's SHA-1, so files with identical
        /// bytes map to the same key here.
        /// </summary>
        private Dictionary<Guid, ZarfRelease> releases;
        /// <summary>
        /// Keyed by the region name as written in the metadata; each Region is created once and
        /// shared by every release, so later Contains checks compare against the same objects.
        /// </summary>
        private Dictionary<string, Region> regions;
        /// <summary>
        /// Generate only ever inserts the single key "Platform", so this holds at most one entry.
        /// </summary>
        private Dictionary<string, Platform> platforms;
        private DirectoryInfo zarfDirectory;
        /// <summary>
        /// One category shared by every option Generate creates for families without
        /// compatibilities; its fixed Guid is what ZarfRelease.IsCoreRelease looks for.
        /// </summary>
        private ZarfCategory SDKCategory;
        /// <summary>
        /// Handed to the publisher at the end of Generate; not used elsewhere in this class.
        /// </summary>
        private LocaleService localeService;

        /// <summary>
        /// Initializes a new instance of the LocalManifestGenerator class using a given string as the path for the
        /// Zarf files.
        /// </summary>
        /// <param name="zarfLocation">
        /// A string containing the directory for the collection of Zarf files.
        /// A <see cref="DirectoryNotFoundException"/> will be thrown when no directory can be found.
        /// </param>
        /// <param name="locale">
        /// A string containing the preferred locale to use for an application being launched.
        /// </param>
        
        public LocalManifestGenerator(string zarfLocation, string locale)
        {
            this.zarfLocation = zarfLocation;
            this.locale = locale;
            this.families = new Dictionary<Guid, ZarfFamily>();
            this.releases = new Dictionary<Guid, ZarfRelease>();
            this.regions = new Dictionary<string, Region>();
            this.platforms = new Dictionary<string, Platform>();
            // Creating a DirectoryInfo does not check that the path exists; the
            // DirectoryNotFoundException comes later, from GetFiles inside Generate.
            this.zarfDirectory = new DirectoryInfo(zarfLocation);
            // The Guid comes from the shared SDK constant so that releases in families holding
            // this category's options report IsCoreRelease as true.
            this.SDKCategory = new ZarfCategory
            {
                Guid = Cyletec.NDI.Common.Constants.Categories.SDK,
                Name = "SDK",
                Description = "SDK",
            };
            this.localeService = new LocaleService();
        }

        /// <summary>
        /// Generates the Manifest in string format (serialized as XML) based on the Zarf files found in the
        /// specified location. Additionally, hyperlinked families, platforms, and regions will be extracted from the
        /// Zarf files and modeled in the generated Manifest. Do note that any Zarf files that cannot be parsed
        /// will cause an error to be thrown and no Manifest will be generated.
        /// </summary>
        /// <returns>A Manifest in string format (serialized as XML).</returns>
        
        public string Generate()
        {
            // Gives families Order 1, 2, 3… in the sequence the bag yields sources, and
            // ConcurrentBag does not guarantee any particular enumeration order.
            var order = 0;
            // A thread-safe bag is needed because every file task adds its result concurrently.
            var zarfs = new ConcurrentBag<ZarfSource>();
            var parallelTasks = new List<Task>();

            // Let's loop through each file in the specified directory.

            foreach (FileInfo zarfFile in zarfDirectory.GetFiles("*.zarf"))
            {
                // Each file is handled independently, and its task only writes to the shared bag,
                // so no other state is touched in parallel.
                parallelTasks.Add(Task.Run(
                    () =>
                    {
                        try
                        {
                            // The hash is reused three ways: as the release Guid seed, as the
                            // ZarfFile SHA1 and as the stored Sha1.
                            var computedSHA1 = zarfFile.ComputeSHA1();
                            var deepestPath = ComputeDeepestPath(zarfFile.FullName);
                            // MetadataOnly avoids reading payloads. First() takes the first Zarf
                            // in the series, and an empty series throws, which the general catch
                            // below wraps.
                            var zarf = Series1Zarf.Load(zarfFile.FullName, null, LoadFlags.MetadataOnly)
                                .Zarfs.First();
                            zarfs.Add(
                                new ZarfSource
                                {
                                    Zarf = zarf,
                                    DeepestPath = deepestPath,
                                    Sha1 = computedSHA1,
                                    ZarfFile = zarfFile
                                });
                        }
                        catch (Cyletec.Zarf.v1.ZarfExceptionEx ex)
                        {
                            // The error tree may hold several messages; they are joined one per
                            // line after the file path so the failing file is named.
                            throw new MugenException(
                                zarfFile.FullName + " : " + string.Join(Environment.NewLine, ex.ErrorTree.ErrorMessages),
                                ex);
                        }
                        catch (Exception ex)
                        {
                            throw new MugenException(zarfFile.FullName + " : " + ex.Message, ex);
                        }
                    }));
            }
            
            try
            {
                // WaitAll lets every task run to completion before it throws, so all files are
                // attempted even when an early one fails.
                Task.WaitAll(parallelTasks.ToArray());
            }
            catch (AggregateException ex)
            {
                // Only the first inner exception is rethrown, so when several files fail, just one
                // MugenException reaches the caller.
                throw ex.InnerExceptions.First();
            }

            foreach (var zarfSource in zarfs)
            {
                var zarf3 = zarfSource.Zarf;
                var zarfFile = zarfSource.ZarfFile;
                // Computing the same Guid that GetFamilyGuid produces for dependency specifiers is
                // what lets those specifiers find this family later.
                var familyGuid = GetFamilyGuid(zarf3.NdiMetadataJson.About.Family);
                ZarfFamily family;

                // The first release seen for a family sets its Attributes (Hidden when that
                // release is an add-on), IsGlobal, Order and SDK option; later releases of that
                // family change none of these.
                if (!families.ContainsKey(familyGuid))
                {
                    // First-time setup of the Family key is done here.
                    var newFamily =
                        new ZarfFamily
                        {
                            Attributes = zarf3.NdiMetadataJson.About.Release.AddOnTo != null
                                ? FamilyAttributes.Hidden
                                : FamilyAttributes.None,
                            FamilyKey = zarf3.NdiMetadataJson.About.Family.Key,
                            Guid = familyGuid,
                            IsGlobal = IsAbsolutePath(zarf3.NdiInstructionsJson.InstallDirectory),
                            Order = ++order,
                        };
                    
                    // If the package doesn't specify 'compatibilities', then
                    // treat as an SDK.
                    if (zarf3.NdiMetadataJson.About.Release.Compatibilities == null
                        || !zarf3.NdiMetadataJson.About.Release.Compatibilities.Any())
                    {
                        // GetName and GetDescription ignore the locale, so null is fine; both
                        // return FamilyKey or, if that is null, the Guid string. The option Guid
                        // is random, so it differs between runs.
                        var option = new ZarfOption
                        {
                            Name = newFamily.GetName(null),
                            Description = newFamily.GetDescription(null),
                            Category = SDKCategory,
                            Guid = Guid.NewGuid(),
                        };
                        
                        // The option is registered in both the shared category and the family; the
                        // family's Options list is what the no-SDK check after ordering inspects.
                        SDKCategory.Options.Add(option);
                        newFamily.Options.Add(option);
                    }

                    families[familyGuid] = newFamily;
                }

                // Either the family just created or the one an earlier release created.
                family = families[familyGuid];

                // Create the release item to use and save it to the Family entry detected.
                var release = new ZarfRelease(zarf3);
                // The Guid derives from file content, so an unchanged file gets the same release
                // Guid on every run.
                release.Guid = Utils.GenerateGuidFromSha1(zarfSource.Sha1);

                // Add the release to our releases dictionary for easy access later
                releases[release.Guid] = release;

                // The back-reference is needed because ZarfRelease.Attributes, IsGlobal and
                // IsCoreRelease all read through Family.
                release.Family = family;
                family.Releases.Add(release);

                // Each release lists exactly one file, the .zarf itself; its Url is the local full
                // path.
                release.Files.Add(new ZarfFile(zarfFile, zarfSource.Sha1));
                release.DeepestPathLength = zarfSource.DeepestPath;

                // A release with no regions stays with an empty Regions list, which
                // FindMatchingReleasesForVersion treats as matching any requested region.
                if (zarf3.NdiMetadataJson.About.Release.ConsoleRegion != null && zarf3.NdiMetadataJson.About.Release.ConsoleRegion.Count > 0)
                {
                    // OfType<string> drops any null or non-string entries in the region list.
                    foreach (var region in
                        zarf3.NdiMetadataJson.About.Release.ConsoleRegion.OfType<string>()
                    )
                    {
                        if (!this.regions.ContainsKey(region))
                        {
                            // Known names get a fixed Guid from GetRegionId; any other name gets a
                            // hash-based Guid.
                            this.regions[region] = new Region
                            {
                                Name = region,
                                Description = region,
                                Id = GetRegionId(region)
                            };
                        }

                        Region regionObject = this.regions[region];
                        release.Regions.Add(regionObject);
                    }
                }
                
                // Every release gets the same Platform object named "Platform". GetPlatformId has
                // no case for that name, so its Id is the hash of "Platform".
                const string NameAndId = "Platform";
                if (!this.platforms.ContainsKey(NameAndId))
                {
                    this.platforms[NameAndId] = new Platform
                    {
                        Name = NameAndId,
                        Id = GetPlatformId(NameAndId)
                    };
                }

                release.Platforms.Add(this.platforms[NameAndId]);
            }

            // Each map goes from a depender release's Guid to the releases it matched; they are
            // filled in one pass and copied onto the releases in the next.
            var familyDictionary = new OneToManyDictionary<Guid, Cyletec.NDI.Common.Models.IRelease>();
            var dependenciesDictionary = new OneToManyDictionary<Guid, Cyletec.NDI.Common.Models.IRelease>();
            var runtimeDependenciesDictionary = new OneToManyDictionary<Guid, Cyletec.NDI.Common.Models.IRelease>();
            var addOnToDictionary = new OneToManyDictionary<Guid, Cyletec.NDI.Common.Models.IRelease>();

            foreach (var release in this.releases.Values)
            {
                var zarfNdi = release.zarf.NdiMetadataJson;
                // Compatibilities may be null here without a guard, because FindMatchingReleases
                // yields nothing for a null collection.
                foreach (var foundRelease in this.FindMatchingReleases(release, zarfNdi.About.Release.Compatibilities))
                {
                    familyDictionary.Add(release.Guid, foundRelease);
                }
                
                if (zarfNdi.About.Release.InstallerDependencies != null)
                {
                    foreach (var foundRelease in this.FindMatchingReleases(release, zarfNdi.About.Release.InstallerDependencies))
                    {
                        dependenciesDictionary.Add(release.Guid, foundRelease);
                    }
                }

                if (zarfNdi.About.Release.RuntimeDependencies != null)
                {
                    foreach (var foundRelease in this.FindMatchingReleases(release, zarfNdi.About.Release.RuntimeDependencies))
                    {
                        runtimeDependenciesDictionary.Add(release.Guid, foundRelease);
                    }
                }
                
                if (zarfNdi.About.Release.AddOnTo != null)
                {
                    // AddOnTo is a single specifier, so it is wrapped in a one-element array to
                    // reuse the collection-based matcher.
                    foreach (var foundRelease in this.FindMatchingReleases(release, new[] { zarfNdi.About.Release.AddOnTo }))
                    {
                        addOnToDictionary.Add(release.Guid, foundRelease);
                    }
                }
            }

            foreach (var release in this.releases.Values)
            {
                // Releases with no matches keep the empty lists from ZarfRelease's field
                // initializers, so the publisher never sees null relation lists.
                if (familyDictionary.ContainsKey(release.Guid))
                {
                    release.CompatibleReleases = familyDictionary[release.Guid];
                }

                if (dependenciesDictionary.ContainsKey(release.Guid))
                {
                    release.Dependencies = dependenciesDictionary[release.Guid];
                }

                if (runtimeDependenciesDictionary.ContainsKey(release.Guid))
                {
                    release.RuntimeDependencies = runtimeDependenciesDictionary[release.Guid];
                }

                if (addOnToDictionary.ContainsKey(release.Guid))
                {
                    release.AddOnTos = addOnToDictionary[release.Guid];
                }
            }

            // Order the releases of each family by version
            foreach (var family in this.families.Values)
            {
                int releaseOrder = 0;
                // Highest version gets Order 1; numeric version parts are compared as numbers.
                foreach (var release in family.Releases.OrderByDescending(r => r.GetVersion(), Comparer<string>.Create(CompareVersionStrings)))
                {
                    // Example: versions "1.9", "1.10.0" and "1.9.2" become Order 1 for 1.10.0 (10
                    // > 9), 2 for 1.9.2, and 3 for 1.9, since 1.9.2 wins on its extra part.
                    release.Order = ++releaseOrder;
                }
            }

            // A family only has options when its first release had no compatibilities, so an empty
            // directory or a set of only dependent packages ends here with an error.
            if (!this.families.Values.Any(f => f.GetOptions().Any()))
            {
                throw new MugenException(Localization.Errors_NoSDKsFound);
            }

            // The same release objects are passed twice: once as releases and once filtered to
            // those that are also IBundle. The locale from the constructor picks the publisher's
            // text.
            return new SimpleXmlManifestPublisher(this.localeService)
                .Publish(
                    this.releases.Values.OfType<Cyletec.NDI.Common.Models.IRelease>().ToList(),
                    this.releases.Values.OfType<Cyletec.NDI.Common.Models.IBundle>().ToList(),
                    this.locale);
        }

        /// <summary>
        /// A null string is treated as empty, which splits to a single empty part. Each pair of
        /// parts is compared numerically only when both parse as int, otherwise ordinally. For
        /// example, "1.a" against "1.b" compares "a" and "b" ordinally.
        /// </summary>
        private static int CompareVersionStrings(string a, string b)
        {
            var left = (a ?? string.Empty).Split('.');
            var right = (b ?? string.Empty).Split('.');
            for (var i = 0; i < Math.Min(left.Length, right.Length); i++)
            {
                int l, r;
                var result = int.TryParse(left[i], out l) && int.TryParse(right[i], out r)
                    ? l.CompareTo(r)
                    : string.CompareOrdinal(left[i], right[i]);
                if (result != 0)
                {
                    return result;
                }
            }

            // When all shared parts are equal, the string with more parts ranks higher: "1.2.0" is
            // above "1.2", and two empty strings compare equal.
            return left.Length.CompareTo(right.Length);
        }

        private static Guid GetRegionId(string regionName)
        {
            // Matching is exact and case-sensitive; "japan" falls to the default and gets a
            // hash-based Guid rather than the Japan constant.
            switch (regionName)
            {
                case "Japan":
                    return Constants.Regions.Japan;
                case "North America":
                    return Constants.Regions.NorthAmerica;
                case "Europe":
                    return Constants.Regions.Europe;
                case "China":
                    return Constants.Regions.China;
                case "Taiwan":
                    return Constants.Regions.Taiwan;
                case "Korea":
                    return Constants.Regions.Korea;
                default:
                    // Hashing the name makes an unknown region's Id stable across runs and equal
                    // for equal names.
                    return Utils.GenerateGuidFromSha1(SHA1Util.SHA1HashString(regionName));
            }
        }

        private static Guid GetPlatformId(string platformName)
        {
            // Several spellings collapse onto one platform constant. Any unlisted name, including
            // the "Platform" name Generate uses, gets a Guid hashed from the name.
            switch (platformName)
            {
                case "Cyletec Wii U System":
                case "Wii U System":
                case "Wii U":
                    return Constants.Platforms.WiiU;
                case "Cyletec 3DS Family":
                case "Cyletec 3DS":
                case "3DS Family":
                case "3DS":
                    return Constants.Platforms.Cyletec3DS;
                case "Cyletec Wii System":
                case "Wii System":
                case "Wii":
                    return Constants.Platforms.Wii;
                case "Cyletec DS Family":
                case "Cyletec DS":
                case "DS Family":
                case "DS":
                    return Constants.Platforms.CyletecDS;
                case "NX":
                case "Switch":
                    return Constants.Platforms.NX;
                default:
                    return Utils.GenerateGuidFromSha1(SHA1Util.SHA1HashString(platformName));
            }
        }

        private static Guid GetFamilyGuid(FamilyInfo fi)
        {
            // FamilyId is used only when no Key is given; when both are present, the Key wins. A
            // null Key with no FamilyId reaches Key.ToLower() below and throws
            // NullReferenceException.
            if (fi.FamilyId.HasValue && string.IsNullOrEmpty(fi.Key))
            {
                return fi.FamilyId.Value;
            }

            // Otherwise, generate a deterministic Guid from SHA1('family:family.key')
            return Utils.GenerateGuidFromSha1(SHA1Util.SHA1HashString($"family:{fi.Key.ToLower()}"));
        }

        /// <summary>
        /// Yields lazily as the caller enumerates. Specifiers naming a family not loaded from this
        /// directory are skipped silently. Each version entry is matched separately, so a release
        /// satisfying two entries is yielded twice.
        /// </summary>
        private IEnumerable<ZarfRelease> FindMatchingReleases<T>(ZarfRelease release, ICollection<T> familyVersions) where T: FamilyVersionsSpecifier {
            if (familyVersions != null)
            {
                foreach (var familyVersion in familyVersions)
                {
                    var dependencyFamilyGuid = GetFamilyGuid(familyVersion.Family);
                    if (this.families.ContainsKey(dependencyFamilyGuid))
                    {
                        ZarfFamily dependencyFamily = this.families[dependencyFamilyGuid];
                        foreach (var version in familyVersion.Versions)
                        {
                            foreach (var foundRelease in FindMatchingReleasesForVersion(dependencyFamily, version))
                            {
                                yield return foundRelease;
                            }
                        }
                    }
                }
            }
        }

        private IEnumerable<ZarfRelease> FindMatchingReleasesForVersion(ZarfFamily dependencyFamily, TargetVersionSpecifier version)
        {
            // Names are matched case-insensitively with the current culture; an unknown region or
            // platform name leaves the match null, and that filter is then skipped.
            Region matchingRegion =
                this.regions.Values.FirstOrDefault(
                    r => r.Name.Equals(version.ConsoleRegion, StringComparison.CurrentCultureIgnoreCase));
            Platform matchingPlatform =
                this.platforms.Values.FirstOrDefault(
                    p => p.Name.Equals(version.ConsolePlatform, StringComparison.CurrentCultureIgnoreCase));

            foreach (ZarfRelease depender in dependencyFamily.Releases)
            {
                Cyletec.NDI.Utilities.SemVer.Version release;
                try
                {
                    // A release whose version string does not parse is excluded from every match
                    // rather than failing the run.
                    release = Cyletec.NDI.Utilities.SemVer.Version.Parse(depender.GetVersion());
                }
                catch (UnexpectedCharacterException)
                {
                    // Can't parse it so it obviously doesn't satisfy any version requirements
                    continue;
                }

                // The options are rebuilt on each iteration but come out the same every time; they
                // are passed to Satisfies together with the required version.
                VersionCompareOptions options = VersionCompareOptionsBuilder.ExcludePreReleaseMetadataBuilder.Build();
                if (release.Satisfies(version.Version, options))
                {
                    // Each of the three filters rejects a release only when both the requirement
                    // and the release carry data, so a release with no locales, regions or
                    // platforms passes that filter.
                    if (version.ContentsLocale != null && depender.Locales.Any() &&
                        !depender.Locales.Contains(version.ContentsLocale))
                    {
                        continue;
                    }

                    // Contains compares against the Region taken from this.regions, the same
                    // objects Generate attached to each release.
                    if (matchingRegion != null && depender.GetRegions().Any() &&
                        !depender.GetRegions().Contains(matchingRegion))
                    {
                        continue;
                    }

                    if (matchingPlatform != null && depender.GetPlatforms().Any() &&
                        !depender.GetPlatforms().Contains(matchingPlatform))
                    {
                        continue;
                    }

                    yield return depender;
                }
            }
        }

        private static bool IsAbsolutePath(string path)
        {
            // Example: "%ProgramFiles%\x", "C:\Tools" and "{ndi-installdir}\sub" are global, while
            // "tools\bin" is not. A null path throws NullReferenceException.
            return path.StartsWith("%") || Regex.IsMatch(path, "^\\w:\\\\") || path.StartsWith("{ndi-installdir}");
        }

        // <summary>
        // This method extracts the Zarf's "deploy/bin" data and looks
        // inside all (usually 1, among above) of its ZIP to find the 
        // deepest path entry, returns the path string length and 
        // moves onto the next ZIP entry.
        // </summary>
        // <param name="zarfFilePath">the FileInfo object</param>
        private static int ComputeDeepestPath(string zarfFilePath)
        {
            // Stays 0 when the package has no deploy/bin files or none of them opens as a ZIP.
            var maxPathLength = 0;

            using (ZipFile z = ZipFile.Read(zarfFilePath))
            {
                var zarfZipEntries = z.Entries.ToList();

                foreach (ZipEntry e in zarfZipEntries)
                {
                    // Only files directly inside the deploy/bin folder of the outer ZIP are
                    // treated as inner archives; directory entries there are skipped.
                    if (e.FileName.StartsWith(Cyletec.Zarf.v1.Constants.DirectoryNames.DeployBin + "/") && !e.IsDirectory)
                    {
                        // GetTempFileName creates an empty file, and FileMode.Create below
                        // overwrites it.
                        var tempZip = Path.GetTempFileName();
                        try
                        {
                            // The stream is closed before the inner ZipFile.Read so the temp file
                            // is complete and not held open.
                            using (var outputFile =
                                new FileStream(tempZip, FileMode.Create, FileAccess.Write))
                            {
                                e.Extract(outputFile);
                            }

                            try
                            {
                                using (ZipFile ez = ZipFile.Read(tempZip))
                                {
                                    // Lengths are of entry names as stored in the ZIP, directory
                                    // entries included. An inner archive with no entries makes Max
                                    // throw InvalidOperationException, which is not caught here,
                                    // so Generate reports that file as failed.
                                    var maxLength = ez.Entries.Max(ze => ze.FileName.Length);
                                    if (maxLength > maxPathLength)
                                    {
                                        maxPathLength = maxLength;
                                    }
                                }
                            }
                            catch (ZipException)
                            {
                                // Ignored
                            }
                        }
                        finally
                        {
                            // A failed delete is swallowed, leaving the temp file behind rather
                            // than failing the package.
                            try
                            {
                                File.Delete(tempZip);
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                }

                return maxPathLength;
            }
        }
    }
}
