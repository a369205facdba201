/*
 * Wires a data grid so that each selection change is passed to the
 * HardwareSelectionControlViewModel held in DataContext, and so that a click on the only selected
 * row deselects it rather than leaving it selected.
 */
namespace Cyletec.Mugen
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for HardwareSelectionControl.xaml
    /// </summary>
    public partial class HardwareSelectionControl : UserControl
    {
        public HardwareSelectionControl()
        {
            this.InitializeComponent();
            this._dataGrid.SelectionChanged += this.OnSelectionChanged;
            this._dataGrid.PreviewMouseLeftButtonDown += this.OnMouseLeftButtonDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow clickedRow = DataGridRow.GetRowContainingElement(e.OriginalSource as System.Windows.FrameworkElement);

            if (clickedRow != null)
            {
                if (clickedRow.IsSelected)
                {
                    // With several rows selected, the click passes on to the grid's normal
                    // handling; marking it handled stops the grid from reselecting the row just
                    // cleared.
                    if (this._dataGrid.SelectedItems.Count == 1)
                    {
                        clickedRow.IsSelected = false;
                        e.Handled = true;
                    }
                }
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast throws if DataContext holds any other type.
            var viewModel = (HardwareSelectionControlViewModel)this.DataContext;
            viewModel.OnSelectedHardwareItemsChanged();
        }
    }
}
