/*
 * Minimal in-memory implementations of IFamily, IRelease, IBundle and ILocaleService for the
 * Common tests. Members the tests don't probe return constants or empty sequences, while
 * dependencies, a family's releases, a bundle's families, attributes and deprecation can be
 * changed. Creating a release adds it to its family's list, so family contents follow from the
 * releases a test constructs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Common.Services;

namespace Cyletec.NDI.Common.Tests
{
    // Small in-memory models for the tests.
    internal class TestFamily : IFamily
    {
        /// <summary>
        /// Each instance gets its own Guid, the identity the publisher's output uses in Id and
        /// ReleaseRef values.
        /// </summary>
        public Guid Guid { get; } = Guid.NewGuid();
        public string Name = "family";
        /// <summary>
        /// Settable so tests can combine flags; left unset it is None.
        /// </summary>
        public FamilyAttributes Attributes { get; set; }
        /// <summary>
        /// Filled only by the TestRelease constructor, and GetReleases returns this same list.
        /// </summary>
        public List<IRelease> Releases = new List<IRelease>();
        public string GetName(string locale) => Name;
        public string GetDescription(string locale) => null;
        public string GetEULA(string locale) => null;
        public bool IsGlobal => false;
        public bool IsDeprecated => false;
        public int Order => 0;
        public int ServerVersion => 1;
        public IEnumerable<IRelease> GetReleases() => Releases;
        public IEnumerable<IOption> GetOptions() => Enumerable.Empty<IOption>();
        public string InstallDirectory => "C:/Family";
    }

    internal class TestRelease : IRelease
    {
        public TestRelease(string name, TestFamily family = null)
        {
            Name = name;
            // Without a family argument, each release gets a fresh family of its own; for
            // "outside" in the publisher tests this yields a family that is never published.
            Family = family ?? new TestFamily();
            // Registration happens here, so a release cannot exist without being listed in its
            // family.
            Family.Releases.Add(this);
        }

        public Guid Guid { get; } = Guid.NewGuid();
        public string Name;
        public TestFamily Family;
        public List<IRelease> Dependencies = new List<IRelease>();
        public List<IRelease> RuntimeDependencies = new List<IRelease>();
        /// <summary>
        /// Appending "@" and the locale lets tests see which locale a caller passed, as in
        /// "app@ja-JP".
        /// </summary>
        public string GetName(string locale) => Name + "@" + locale;
        public string GetDescription(string locale) => null;
        public string GetEULA(string locale) => null;
        public int Order => 0;
        public int ServerVersion => 1;
        public ReleaseAttributes Attributes => ReleaseAttributes.None;
        public PackagingFormat PackagingFormat => PackagingFormat.Zarf;
        public bool IsGlobal => false;
        public bool IsCancelable => true;
        public string UninstallCommandLineArgs => null;
        public string InstallCommandLineArgs => null;
        public int DeepestPathLength => 0;
        public string InstallDirectory { get; set; }
        /// <summary>
        /// Settable so publisher tests can mark releases deprecated for filtering.
        /// </summary>
        public bool IsDeprecated { get; set; }
        public bool IsCoreRelease => false;
        public string GetVersion() => "1.0.0";
        public string Qualifier => null;
        /// <summary>
        /// Both getters return the live lists, so dependencies added after construction, cycles
        /// included, are seen by any walk.
        /// </summary>
        public IEnumerable<IRelease> GetDependencies() => Dependencies;
        public IEnumerable<IRelease> GetRuntimeDependencies() => RuntimeDependencies;
        public IEnumerable<IRelease> GetAddOnTos() => Enumerable.Empty<IRelease>();
        public IEnumerable<IRelease> GetCompatibleReleases() => Enumerable.Empty<IRelease>();
        public IEnumerable<IPlatform> GetPlatforms() => Enumerable.Empty<IPlatform>();
        public IEnumerable<IExitCode> GetExitCodes() => Enumerable.Empty<IExitCode>();
        public IEnumerable<IFile> GetFiles() => Enumerable.Empty<IFile>();
        public IEnumerable<IRegion> GetRegions() => Enumerable.Empty<IRegion>();
        public IFamily GetFamily() => Family;
        public IEnumerable<string> GetLocales() => new[] { "en-US" };
        public IEnumerable<IMasterable> GetMasterable() => Enumerable.Empty<IMasterable>();
        public string GetMasterableNote(string locale) => null;
    }

    internal class TestBundle : IBundle
    {
        public Guid Guid { get; } = Guid.NewGuid();
        public List<IFamily> Families = new List<IFamily>();
        public string GetName(string locale) => "bundle";
        public string GetDescription(string locale) => null;
        public string Icon => null;
        public DateTime? ExpirationDate => null;
        /// <summary>
        /// A bundle exposes only the families it was given; it reports no releases of its own.
        /// </summary>
        public IEnumerable<IFamily> GetFamilies() => Families;
        public IEnumerable<IRelease> GetReleases() => Enumerable.Empty<IRelease>();
        public int Order => 0;
    }

    internal class TestLocaleService : ILocaleService
    {
        /// <summary>
        /// Any other value, the empty string included, counts as unknown, which drives the
        /// publisher's locale errors.
        /// </summary>
        public bool LocaleExists(string locale) => locale == "en-US" || locale == "ja-JP";
    }
}
