using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Used to conduct application wide resource disposal and task cancellation
    /// </summary>
    public class CleanupService : ICleanupService
    {
        List<ICleanupServiceTask> _cleanupTasks;

        public CleanupService(IEnumerable<ICleanupServiceTask> cleanupTasks)
        {
            // Copied once, so tasks registered later are not run.
            _cleanupTasks = cleanupTasks.ToList();
        }

        /// <summary>
        /// Runs Tasks registered to the Cleanup Service
        /// </summary>
        public async Task RunCleanupTasksAsync(CancellationToken cancellationToken)
        {
            var tasks = new List<Task>();
            foreach (var task in _cleanupTasks)
            {
                // All tasks are started before any is awaited, so they run concurrently.
                tasks.Add(task.RunAsync(cancellationToken));
            }
            // WhenAll waits for every task; if any fail, the awaited exception is the first one.
            await Task.WhenAll(tasks);
        }
    }
}
