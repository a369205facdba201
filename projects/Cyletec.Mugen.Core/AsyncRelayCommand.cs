/*
 * Wraps an asynchronous delegate and an optional predicate as a command. Execute starts the task
 * without waiting for it, and ExecuteAsync hands the same task back to callers that need to await
 * it. The generic form turns the untyped command parameter into T before calling either delegate.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public class AsyncRelayCommand : RelayCommandBase, IAsyncCommand
    {
        private readonly Func<Task> _executeAsync;

        private readonly Func<bool> _canExecute;

        public AsyncRelayCommand(Func<Task> executeAsync) : this(executeAsync, null)
        { }

        public AsyncRelayCommand(Func<Task> executeAsync, Func<bool> canExecute)
        {
            _executeAsync = executeAsync;

            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public override bool CanExecute(object parameter)
        {
            // With no predicate the command can always run.
            return _canExecute == null || _canExecute();
        }

        public override void Execute(object parameter)
        {
            // The returned task is dropped here, so the caller learns nothing of its completion or
            // of any exception; await ExecuteAsync instead when that matters.
            ExecuteAsync();
        }

        public Task ExecuteAsync()
        {
            return _executeAsync();
        }
    }

    public class AsyncRelayCommand<T> : RelayCommandBase, IAsyncCommand<T>
    {
        private readonly Func<T, Task> _executeAsync;

        private readonly Func<T, bool> _canExecute;

        public AsyncRelayCommand(Func<T, Task> executeAsync) : this(executeAsync, null)
        { }

        public AsyncRelayCommand(Func<T, Task> executeAsync, Func<T, bool> canExecute)
        {
            _executeAsync = executeAsync;

            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public override bool CanExecute(object parameter)
        {
            // Converted the same way as in Execute below.
            return _canExecute == null || _canExecute(parameter is T
                ? (T)parameter
                : parameter is IConvertible ? (T)Convert.ChangeType(parameter, typeof(T)) : default(T));
        }

        public override void Execute(object parameter)
        {
            // The conversion order is an exact T first, then Convert.ChangeType for IConvertible
            // values (for T int, the string "5" becomes 5; a string that does not parse makes
            // ChangeType throw), and default(T) for everything else, including null.
            if (parameter is T)
            {
                ExecuteAsync((T)parameter);
            }
            else if (parameter is IConvertible)
            {
                ExecuteAsync((T)Convert.ChangeType(parameter, typeof(T)));
            }
            else
            {
                ExecuteAsync(default);
            }
        }

        public Task ExecuteAsync(T parameter)
        {
            return _executeAsync(parameter);
        }
    }
}
