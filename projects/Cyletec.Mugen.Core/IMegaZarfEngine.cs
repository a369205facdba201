/*
 * Imports an environment from a megaZarfFile into a named install root; the viewer may be omitted.
 */
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public interface IMegaZarfEngine
    {
        Task ImportEnvironmentAsync(string megaZarfFile, string environmentInstallRoot, string environmentName, IInstallationViewer installationViewer = null);
    }

}
