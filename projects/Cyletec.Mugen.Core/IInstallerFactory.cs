
/*
 * Declares ways to obtain an IInstaller: by packaging format, from an optional release, or for
 * environment export and import.
 */
namespace Cyletec.Mugen
{
    public interface IInstallerFactory
    {
        IInstaller GetInstaller(Cyletec.NDI.Common.Models.PackagingFormat packagingFormat);
        IInstaller CreateCompatibleInstance(IRelease releaseToInstall = null);
        IInstaller CreateEnvironmentExportImportInstance();
    }
}
