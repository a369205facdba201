using System.Windows;

namespace Cyletec.Mugen
{
    /// <summary>
    /// The main window's Back and Next buttons: they ask the state machine of the window's
    /// ApplicationViewModel to move, which refuses when the step may not be left.
    /// </summary>
    public partial class InstallerDesktopWindow
    {
        private async void OnBackClick(object sender, RoutedEventArgs e)
        {
            await ((ApplicationViewModel)this.DataContext).StateMachine.TryGoPreviousAsync();
        }

        private async void OnNextClick(object sender, RoutedEventArgs e)
        {
            await ((ApplicationViewModel)this.DataContext).StateMachine.TryGoNextAsync();
        }
    }
}
