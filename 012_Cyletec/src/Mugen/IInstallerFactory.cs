using Cyletec.TORRALIX.Infrastructure.Network;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Picks the installer implementation that matches a release's packaging format.
    /// </summary>
    public interface IInstallerFactory
    {
        IInstaller GetInstaller(Cyletec.TORRALIX.Common.Models.PackagingFormat packagingFormat);
    }
}
