using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Interface for progress handler
    /// </summary>
    public interface IProgressViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Event that will be fired when a message has been received
        /// </summary>
        event Action<string> LogMessageReceived;

        /// <summary>
        /// Event that will be fired when a wizard dialog should be shown
        /// </summary>
        event Action<IWizardDialogNode> ShowWizardDialog;

        /// <summary>
        /// Gets the title
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets progress as an integer. -1 if not know.
        /// </summary>
        int Progress { get; }

        /// <summary>
        /// Gets a message indicating current status of the operation as a whole
        /// </summary>
        string Status { get; }

        /// <summary>
        /// Gets a log message indicating status/steps within the operation
        /// </summary>
        string Log { get; }

        /// <summary>
        /// Gets a value indicating whether gets whether the operation was cancelled
        /// </summary>
        bool IsCancelled { get; }

        /// <summary>
        /// Gets a value indicating whether an error was encountered in the operation
        /// </summary>
        bool WasErrorEncountered { get; }

        /// <summary>
        /// Gets the exception encountered
        /// </summary>
        Exception ErrorEncountered { get; }

        /// <summary>
        /// Executes the async command.
        /// </summary>
        /// <returns>The async task</returns>
        Task ExecuteAsync();

        /// <summary>
        /// Gets a command to cancel an operation in progress
        /// </summary>
        ICommand CancelCommand { get; }
    }
}
