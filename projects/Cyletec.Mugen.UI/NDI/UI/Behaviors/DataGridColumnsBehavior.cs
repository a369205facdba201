using Cyletec.Mugen;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Cyletec.NDI.UI.Behaviors
{
    /// <summary>
    /// Attached property that rebuilds a DataGrid's columns from a list of ColumnDescriptor
    /// entries.
    /// </summary>
    public class DataGridColumnsBehavior
    {
        /// <summary>
        /// Set XAML property <Columns> and it will correctly generate columns with binding into the collection containing this datagrid.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.RegisterAttached("Columns", typeof(IList<ColumnDescriptor>), typeof(DataGridColumnsBehavior),
            new FrameworkPropertyMetadata(null, OnColumnsChanged));

        public static void SetColumns(DataGrid grid, IList<ColumnDescriptor> value)
        {
            grid.SetValue(ColumnsProperty, value);
        }

        public static IList<ColumnDescriptor> GetColumnsBinding(DataGrid grid)
        {
            return (IList<ColumnDescriptor>)grid.GetValue(ColumnsProperty);
        }

        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = d as DataGrid;
            // Existing columns are always cleared first, so assigning null or an empty list leaves
            // the grid with no columns.
            grid.Columns.Clear();

            var columns = e.NewValue as IList<ColumnDescriptor>;
            if (columns == null) return;
            
            // With 4 descriptors each column gets 0.25*, so the columns share the width equally.
            foreach (var item in columns)
            {
                // DimensionWidth in units of 'Star' is equal to the percentage of total width
                // if you take the sum of DimensionWidth over all columns
                // we leverage this behavior by dividing each columns width by the total count to naturally 
                // fill the gird
                var width = new DataGridLength(1.0/columns.Count, DataGridLengthUnitType.Star);

                // Paths are prefixed with "Item.", so BindingPath "Name" binds and sorts on
                // row.Item.Name rather than on the row object.
                var column = new DataGridTextColumn()
                {
                    Header = item.DisplayText,
                    Binding = new Binding("Item." + item.BindingPath),
                    SortMemberPath = "Item." + item.BindingPath,
                    Width = width
                };
                grid.Columns.Add(column);
            }
        }
    }
}
