/*
 * Code-behind for a WPF control whose grid has a filter pane in column 0 and an installation pane
 * in column 4, each resized by a splitter. During and after a drag, the column's actual width is
 * copied into the view model. When a drag ends, the column is reset to Auto. A pane dragged to 5
 * pixels or less is hidden, and its stored width is later restored to 200. Bindings on the control
 * are cleared when it unloads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Interaction logic for PackageSelectionControl.xaml
    /// </summary>
    public partial class PackageSelectionControl : UserControl
    {
        public PackageSelectionControl()
        {
            InitializeComponent();
            Unloaded += PackageSelectionControl_Unloaded;
        }

        private void PackageSelectionControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // This clears bindings set on this control itself, not those on its child elements.
            BindingOperations.ClearAllBindings(this);
        }

        /// <summary>
        /// A context menu sits outside the control's visual tree, so it gets this control's
        /// DataContext and is anchored below the clicked button before opening.
        /// </summary>
        private void OnOtherActionsButtonClick(object sender, RoutedEventArgs e)
        {
            ((Button)sender).ContextMenu.DataContext = DataContext;
            ((Button)sender).ContextMenu.PlacementTarget = (Button)sender;
            ((Button)sender).ContextMenu.Placement = PlacementMode.Bottom;
            ((Button)sender).ContextMenu.IsOpen = true;
        }

        private void RightSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The width is read from ActualWidth before the column is reset to Auto, which drops
            // the splitter's fixed pixel width.
            ViewModel.InstallationViewWidth = _mainGrid.ColumnDefinitions[4].ActualWidth;
            _mainGrid.ColumnDefinitions[4].Width = GridLength.Auto;

            // For example, a drag ending at 3 pixels stores 0 and hides the pane, while 6 pixels
            // keeps it visible.
            if (ViewModel.InstallationViewWidth <= 5)
            {
                ViewModel.InstallationViewWidth = 0;
                ViewModel.IsInstallationViewVisible = false;

                // After 750 ms, running on the UI thread through the captured synchronization
                // context, the pane's stored width is set back to 200.
                Task.Delay(750).ContinueWith(t =>
                {
                    // Or else the next time it's visible.
                    ViewModel.InstallationViewWidth = 200;
                    _mainGrid.ColumnDefinitions[4].Width = GridLength.Auto;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void LeftSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            ViewModel.FilterViewWidth = _mainGrid.ColumnDefinitions[0].ActualWidth;
            _mainGrid.ColumnDefinitions[0].Width = GridLength.Auto;

            // This uses the same collapse rule as the right pane, applied to column 0.
            if (ViewModel.FilterViewWidth <= 5)
            {
                ViewModel.FilterViewWidth = 0;
                ViewModel.IsFilterViewVisible = false;

                Task.Delay(750).ContinueWith(t =>
                {
                    // Or else the next time it's visible.
                    ViewModel.FilterViewWidth = 200;
                    _mainGrid.ColumnDefinitions[0].Width = GridLength.Auto;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void RightSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Keeps the view model's width current while the splitter is still moving.
            ViewModel.InstallationViewWidth = _mainGrid.ColumnDefinitions[4].ActualWidth;
        }

        private void LeftSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ViewModel.FilterViewWidth = _mainGrid.ColumnDefinitions[0].ActualWidth;
        }

        /// <summary>
        /// This is null when the DataContext is not an AdvancedSelectionViewModel, and every
        /// handler above dereferences it.
        /// </summary>
        AdvancedSelectionViewModel ViewModel { get { return this.DataContext as AdvancedSelectionViewModel; }}
    }
}
