/*
 * WPF user control code-behind whose constructor only loads the control's XAML-defined content.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace Cyletec.Mugen
{
    public partial class MultipleProgressCompleteView : UserControl
    {
        public MultipleProgressCompleteView()
        {
            // Builds the XAML-declared elements; named elements are not set until this runs.
            InitializeComponent();
        }
    }
}
