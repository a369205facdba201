/*
 * Starts every registered cleanup task with the same cancellation token and then waits for all of
 * them. Each task is started without being awaited, so they run at the same time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public class CleanupService : ICleanupService
    {
        private List<ICleanupServiceTask> _cleanupTasks = null;

        public CleanupService(IEnumerable<ICleanupServiceTask> cleanupTasks)
        {
            // The sequence is copied once here, so it is enumerated only at construction.
            _cleanupTasks = cleanupTasks.ToList();
        }

        //-------------------------------------------------------------------

        public async Task RunCleanupTasksAsync(CancellationToken cancellationToken)
        {
            List<Task> tasks = new List<Task>();
            foreach (ICleanupServiceTask task in _cleanupTasks)
            {
                var comp = task.RunAsync(cancellationToken);
                tasks.Add(comp);
            }

            await Task.WhenAll(tasks);
        }
    }
}
