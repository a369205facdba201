using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Diagnostics popup (DiagnosticsViewModel): the collected diagnostics text.
    /// </summary>
    public partial class EnvironmentDiagnosticsView : UserControl
    {
        public EnvironmentDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
