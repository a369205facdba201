/*
 * Describes one cleanup step that runs under a cancellation token and reports a bool result.
 */
using Cyletec.Mugen;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public interface ICleanupServiceTask
    {
        Task<bool> RunAsync(CancellationToken cancellationToken);

        Task<bool> GetTask { get; }
        bool LastResult { get; }
    }  
}
