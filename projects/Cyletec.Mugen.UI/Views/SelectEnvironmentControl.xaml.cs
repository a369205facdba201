/*
 * Code-behind for the environment dashboard. After load, it makes the environment grid re-measure
 * its columns. It lets the location combo boxes accept dropped data. Each row's button opens a
 * context menu bound to that row's data. A double-click passes the single selected environment to
 * the view model's ManageDetails.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Interaction logic for SelectEnvironmentControl.xaml
    /// </summary>
    public partial class EnvironmentDashboardView : UserControl
    {
        public EnvironmentDashboardView()
        {
            this.InitializeComponent();
            this.Loaded += this.SelectEnvironmentControl_Loaded;
        }

        private void SelectEnvironmentControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The column work runs 100 ms after Loaded and is posted back to the UI thread through
            // FromCurrentSynchronizationContext, so the grid's columns can be touched without
            // cross-thread errors.
            Task.Delay(100).ContinueWith(_ =>
            {
                foreach (var column in this.EnvironmentsGrid.Columns)
                {
                    DataGridLength width = column.Width;
                    // Setting the width to zero and then back to the saved value makes the grid
                    // recompute the column sizes, because assigning an equal value alone would not
                    // count as a change.
                    column.Width = new DataGridLength(0.0);
                    column.Width = width;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void comboBoxCacheLocation_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops get an effect here; any other data keeps the default effects.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.All;
            }
        }

        private void comboBoxInstallLocation_PreviewDragEnterOver(object sender, DragEventArgs e)
        {
            // Marking the preview event handled keeps the combo box's own drag handling from
            // overriding the effect, so any dragged data is shown as accepted.
            e.Effects = DragDropEffects.All;
            e.Handled = true;
        }

        private void comboBoxCacheLocation_PreviewDragEnterOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.All;
            e.Handled = true;
        }

        private void comboAvailableEnvironments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void OnPopupButtonClick(object sender, RoutedEventArgs e)
        {
            // The button sits inside a row template, and its row supplies the menu's data context;
            // a click that has no containing row does nothing.
            DataGridRow row = DataGridRow.GetRowContainingElement(sender as System.Windows.FrameworkElement);
            if (row == null)
            {
                return;
            }

            ((Button)sender).ContextMenu.DataContext = row.DataContext;
            ((Button)sender).ContextMenu.PlacementTarget = (Button)sender;
            ((Button)sender).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            ((Button)sender).ContextMenu.IsOpen = true;
        }

        private void OnDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                DataGrid gridSender = sender as DataGrid;
                if (gridSender != null)
                {
                    // The double-click acts only when exactly one item is selected.
                    if (gridSender.SelectedItems != null && gridSender.SelectedItems.Count == 1)
                    {
                        // Falls back to the selected item when the row container is not generated;
                        // throws if the item is not an EnvironmentInfoViewModel.
                        DataGridRow selectedRow = gridSender.ItemContainerGenerator.ContainerFromItem(gridSender.SelectedItem) as DataGridRow;
                        EnvironmentInfoViewModel evm = (selectedRow != null ? selectedRow.DataContext : gridSender.SelectedItem) as EnvironmentInfoViewModel;
                        ((SelectEnvironmentControlViewModel)this.DataContext).ManageDetails(evm.Environment);
                    }
                }
            }
        }
    }
}
