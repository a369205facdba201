/*
 * Declares a cancellable cleanup run and a cleanup task that returns a boolean result, exposing
 * that task and its last result.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public interface ICleanupService
    {
        Task RunCleanupTasksAsync(CancellationToken cancellationToken);
    }

    public interface ICleanupServiceTask
    {
        Task<bool> RunAsync(CancellationToken cancellationToken);

        Task<bool> GetTask { get; }
        bool LastResult { get; }
    }
}
