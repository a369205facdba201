using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    /// <summary>
    /// View model for a long-running operation that shows progress.
    /// </summary>
    public interface IProgressViewModel : INotifyPropertyChanged
    {
        event Action<string> LogMessageReceived;

        /// <summary>
        /// Raised when things have completed (regardless of error), and sends an IWizardDialogNode to be displayed instead
        /// of the TabModule that was previously being displayed.
        /// </summary>
        event Action<IWizardDialogNode> ShowWizardDialog;

        string Title { get; }
        int Progress { get; }
        string Status { get; }
        string Log { get; }
        bool IsCancelled { get; }
        bool WasErrorEncountered { get; }
        Exception ErrorEncountered { get; }

        /// <summary>
        /// Runs the operation; the IsCancelled, error and Progress properties report its state.
        /// </summary>
        System.Threading.Tasks.Task ExecuteAsync();

        ICommand CancelCommand { get; }
    }
}
