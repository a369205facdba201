/*
 * Makes a key binding's command bindable: changes to the BoundCommand dependency property are
 * copied into KeyBinding.Command, with a do-nothing command substituted for null or non-command
 * values.
 */
using System.Windows;
using System.Windows.Input;

namespace Cyletec.Mugen.ui.helpers
{
    public class DataBoundKeyBinding : KeyBinding
    {

        /// <summary>
        /// Static, so one instance is shared by every binding; it wraps an empty action.
        /// </summary>
        private static ICommand DummyCommand = new RelayCommand(() => { });
        public ICommand BoundCommand
        {
            get { return (ICommand)GetValue(BoundCommandProperty); }
            set { SetValue(BoundCommandProperty, value); }
        }

        public static readonly DependencyProperty BoundCommandProperty =
            DependencyProperty.Register(nameof(BoundCommand), typeof(ICommand), typeof(DataBoundKeyBinding),
                new UIPropertyMetadata(null, BoundCommandChanging));

        private static void BoundCommandChanging(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var m = sender as DataBoundKeyBinding;

            if (m == null)
                return;

            // Null fails this test too, so clearing BoundCommand installs DummyCommand rather than
            // leaving Command null.
            if (!(e.NewValue is ICommand))
            {
                m.Command = DummyCommand;
                return;
            }

            m.Command = e.NewValue as ICommand;
        }
    }
}
