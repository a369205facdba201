/*
 * Declares a session that starts against a chosen server with a user name and secure password,
 * exposes server info, manifest and update flags, creates installer engines and ends.
 */
using System.Security;
using System.Threading.Tasks;

using Cyletec.NDI.Installer;
using Cyletec.NDI.Installer.Installation;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    public interface ISession
    {
        Task StartAsync(ServerConfiguration selectedServer, string userName, SecureString password);

        IInstallerEngine CreateInstallerEngine();

        void End();

        IServerInfo Server { get; }
        IManifest Manifest { get; }
        bool IsAppUpdateRequired { get; }
        bool IsAppComponentUpdateRequired { get; }
    }
}
