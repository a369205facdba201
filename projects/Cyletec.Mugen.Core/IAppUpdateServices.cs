/*
 * Declares one asynchronous app-update operation with an optional cancellation token and a
 * download progress reporter.
 */
using Cyletec.NDI.Infrastructure.Downloads;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public interface IAppUpdateServices
    {
        Task UpdateAppAsync(CancellationToken cancellationToken = default(CancellationToken), IProgress<DownloadProgress> progress = null);
    }
}
