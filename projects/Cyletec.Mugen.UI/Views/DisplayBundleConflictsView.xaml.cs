/*
 * After the view loads, caps the instructions text at the conflict table's total column width
 * minus twice its left margin, then lets the table's rows grow to fit their content.
 */
using System.Linq;
using System.Windows;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Interaction logic for DisplayBundleConflictsView.xaml
    /// </summary>
    public partial class DisplayBundleConflictsView
    {
        /// <summary>
        /// Initializes new instance of <see cref="DisplayBundleConflictsView"/>.
        /// </summary>
        public DisplayBundleConflictsView()
        {
            InitializeComponent();
            Loaded += OnLoad;
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            var columnWidths = (int) ConflictTable.Columns.Sum(c => c.ActualWidth);

            Instructions.MaxWidth = columnWidths - 2*Instructions.Margin.Left;
            // A NaN row height sizes each row to its content.
            ConflictTable.RowHeight = double.NaN;
        }
    }
}
