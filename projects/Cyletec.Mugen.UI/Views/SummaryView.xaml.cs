using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Summary step (SummaryViewModel): what will be installed, and its size.
    /// </summary>
    public partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
        }
    }
}
