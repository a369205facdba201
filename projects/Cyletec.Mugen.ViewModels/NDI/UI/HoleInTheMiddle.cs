using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.NDI.UI
{
    /// <summary>
    /// Defines handling of any exceptions within the program.
    /// </summary>
    public static class HoleInTheMiddle
    {
        /// <summary>
        /// Shows a wait cursor while the function runs and reports any exception
        /// through the given <see cref="IPopupManager"/>.
        /// </summary>
        /// <param name="func">Function to Execute</param>
        /// <param name="popupManager">Associative <see cref="IPopupManager"/></param>
        public static async void HandleError(Func<Task> func, IPopupManager popupManager)
        {
            // After 5 seconds the wait cursor is cleared by a continuation on the calling
            // synchronization context. Finishing sooner cancels that continuation, so the cursor
            // is reset exactly once.
            var source = new CancellationTokenSource();
            var token = source.Token;
            var task = default(Task);
            Action cancelTask = () =>
            {
                if (task != null && !task.IsCompleted)
                {
                    source.Cancel();
                }
            };

            try
            {
                // The null check sits inside the try, so a null func is reported through the popup
                // rather than thrown.
                if (func == null)
                    throw new ArgumentNullException("func");

                var seconds = 5;
                // The wait cursor is set after the null check, so a null func never leaves the
                // cursor changed.
                Mouse.OverrideCursor = Cursors.Wait;

                task = Task.Delay(TimeSpan.FromSeconds(seconds), token)
                    .ContinueWith(_ => { Mouse.OverrideCursor = null; return default(Cursor); },
                        token, TaskContinuationOptions.NotOnCanceled,
                        TaskScheduler.FromCurrentSynchronizationContext());

                // This is async void, so callers cannot await it; every exception, including one
                // from func, ends up in the popup. popupManager is not checked for null.
                await func.Invoke();
                Mouse.OverrideCursor = null;
                cancelTask();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                cancelTask();
                await popupManager.ShowError(ex);
            }
        }
    }
}
