/*
 * Declares a disposable service that fetches the manifest remotely, can start watching it for
 * changes, and exposes it with app update flags, alongside a three-state connectivity enum.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public enum InstallerConnectivity
    {
        Disconnected,
        Connected,
        Unknown
    }

    public interface IManifestService : IDisposable
    {
        Task GetManifestRemotelyAsync(CancellationToken cancellationToken = default);

        void StartCheckingForManifestChanges();

        IManifest Manifest { get; }

        bool IsAppUpdateRequired { get; }

        bool IsAppComponentUpdateRequired { get; }

    }
}
