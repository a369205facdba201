using System;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Base of the commands: WPF re-queries <see cref="CanExecute"/> whenever its command manager
    /// suggests it (the event is only touched when a view subscribes).
    /// </summary>
    public abstract class RelayCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);
    }
}
