/*
 * Wraps a Process so its exit can be awaited. The constructor turns on exit events and completes a
 * shared TaskCompletionSource when Exited fires, and RunAsync starts the process and returns that
 * task, which a cancellation token can cancel instead.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.NDI.Utilities
{
    public class AsyncProcess : IDisposable
    {
        public AsyncProcess(ProcessStartInfo psi)
        {
            this.p = new Process();
            this.p.StartInfo = psi;
            this.tcs = new TaskCompletionSource<object>();
            this.p.EnableRaisingEvents = true;
            this.p.Exited += (sender, args) => this.tcs.TrySetResult(null);
        }

        public void Dispose()
        {
            this.p.Dispose();
        }

        public Process Process => this.p;

        public Task RunAsync(CancellationToken cancellationToken = default)
        {
            this.p.Start();

            // CancellationToken.None equals default, so it gets no registration; the TrySet calls
            // let whichever of exit or cancellation comes first settle the task.
            if (cancellationToken != default)
            {
                cancellationToken.Register(() => this.tcs.TrySetCanceled());
            }

            return tcs.Task;
        }

        private Process p;
        private TaskCompletionSource<object> tcs;
    }
}
