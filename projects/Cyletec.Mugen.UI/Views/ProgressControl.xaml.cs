using System.Windows.Controls;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Progress of one job (ProgressControlViewModel and its subclasses): header, description, bar and up to three buttons.
    /// </summary>
    public partial class ProgressControl : UserControl
    {
        public ProgressControl()
        {
            InitializeComponent();
        }
    }
}
