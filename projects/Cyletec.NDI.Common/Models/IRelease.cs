/*
 * Read-only contract for a release, plus the PackagingFormat enum it reports. Besides per-locale
 * text, it exposes install settings, attribute flags and links to related releases.
 * GetDependencies and GetRuntimeDependencies are the two links that ReleaseExtensions walks.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.Models
{
    /// <summary>
    /// Only two distinct values exist, 0 and 1, and every other name is an alias. A switch over
    /// this type can therefore have at most two case labels, and Enum.ToString may return any
    /// alias.
    /// </summary>
    public enum PackagingFormat
    {
        Original = 0,
        Zarf = 1,
        // Other names the callers use for the same two values.
        Legacy = 0,
        Zip = 0,
        Classic = 0,
        None = 0,
        Unknown = 0,
        ZarfV1 = 1,
        ZARF = 1,
        ZARF_FullConversionToInternalFormat = 1,
        SelfUpdate = 1,
        SemVer = 1,
        SemanticVersion = 1
    }

    public interface IRelease : INamedEntity, IEulaEntity
    {
        int Order { get; }

        int ServerVersion { get; }

        ReleaseAttributes Attributes { get; }

        PackagingFormat PackagingFormat { get; }

        bool IsGlobal { get; }

        bool IsCancelable { get; }

        string UninstallCommandLineArgs { get; }

        string InstallCommandLineArgs { get; }

        int DeepestPathLength { get; }

        string InstallDirectory { get; set; }

        bool IsDeprecated { get; }

        bool IsCoreRelease { get; }

        string GetVersion();

        string Qualifier { get; }

        IEnumerable<IRelease> GetDependencies();

        IEnumerable<IRelease> GetRuntimeDependencies();

        IEnumerable<IRelease> GetAddOnTos();

        IEnumerable<IRelease> GetCompatibleReleases();

        IEnumerable<IPlatform> GetPlatforms();

        IEnumerable<IExitCode> GetExitCodes();

        IEnumerable<IFile> GetFiles();

        IEnumerable<IRegion> GetRegions();

        IFamily GetFamily();

        IEnumerable<string> GetLocales();

        IEnumerable<IMasterable> GetMasterable();

        string GetMasterableNote(string locale);
    }
}
