using System.Windows;
using System.Windows.Input;

namespace Cyletec.Mugen.ui.helpers
{
    #region _Header_
    /// <summary>
    /// Binding class that allows to bind a keyboard entry and mouse-button action to a command.
    /// </summary>
    #endregion
    public class DataBoundKeyBinding : KeyBinding
    {
        /// <summary>
        /// Shared no-op command used so that the key binding never holds a null Command.
        /// </summary>
        private static ICommand DummyCommand = new RelayCommand(() => { });

        public ICommand BoundCommand
        {
            get { return (ICommand)GetValue(BoundCommandProperty); }
            set
            {
                SetValue(BoundCommandProperty, value);
            }
        }

        private static void BoundCommandChanging(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DataBoundKeyBinding binding = sender as DataBoundKeyBinding;
            if (binding == null)
            {
                return;
            }

            // No command was set or was not of type ICommand
            if (!(e.NewValue is ICommand))
            {
                // Set dummy command
                binding.Command = DummyCommand;
                return;
            }
            else
            {
                binding.Command = e.NewValue as ICommand;
            }
        }

        /// <summary>
        /// The plain KeyBinding.Command does not take a data binding here, so this property relays
        /// a bound command into it.
        /// </summary>
        public static readonly DependencyProperty BoundCommandProperty = DependencyProperty.Register("BoundCommand",
            typeof(ICommand), typeof(DataBoundKeyBinding), new UIPropertyMetadata(null,
            new System.Windows.PropertyChangedCallback(BoundCommandChanging)));
    }
}
