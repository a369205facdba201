/*
 * Synchronous commands that run an Action, or an Action<T> for the generic form, guarded by an
 * optional predicate. RefreshCanExecuteChanged on either class passes the request to
 * WpfHost.InvalidateRequerySuggested, so that bound controls ask CanExecute again.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Cyletec.Mugen
{
    public class RelayCommand : RelayCommandBase
    {
        private readonly Action _execute;

        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // The action is required, and passing null throws when the command is constructed
            // rather than when it is first executed.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));

            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public override bool CanExecute(object parameter)
        {
            // A missing predicate means the command is always enabled.
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// The parameter is ignored, because the non-generic action takes no argument.
        /// </summary>
        public override void Execute(object parameter = null)
        {
            _execute();
        }

        /// <summary>
        /// CanExecuteの再判定を促します。
        /// </summary>
        public static void RefreshCanExecuteChanged()
        {
            // 必ずCanExecuteChangedイベントのRaiseがUIスレッド上で行われるようにする
            WpfHost.InvalidateRequerySuggested();
        }
    }

    public class RelayCommand<T> : RelayCommandBase
    {
        private readonly Action<T> _execute;

        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));

            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public override bool CanExecute(object parameter)
        {
            // A null parameter becomes default(T). Any other value is cast directly with no
            // conversion, so it must already be a T, unlike in Execute below.
            return _canExecute == null || _canExecute(parameter == null ? default(T) : (T)parameter);
        }

        public override void Execute(object parameter = null)
        {
            // This tries an exact T, then Convert.ChangeType for IConvertible values, then
            // default(T). A null parameter takes the last branch.
            if (parameter is T)
            {
                _execute((T)parameter);
            }
            else if (parameter is IConvertible)
            {
                _execute((T)Convert.ChangeType(parameter, typeof(T)));
            }
            else
            {
                _execute(default);
            }
        }

        /// <summary>
        /// CanExecuteの再判定を促します。
        /// </summary>
        public static void RefreshCanExecuteChanged()
        {
            // 必ずCanExecuteChangedイベントのRaiseがUIスレッド上で行われるようにする
            WpfHost.InvalidateRequerySuggested();
        }
    }
}
