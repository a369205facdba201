/*
 * Runs cleanup tasks asynchronously under a cancellation token.
 */
using Cyletec.Mugen;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public interface ICleanupService
    {
        Task RunCleanupTasksAsync(CancellationToken cancellationToken);
    }  
}
