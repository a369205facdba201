using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// First step of a new environment (InstallOptionsViewModel): install from the internet, from a file, or import an index.
    /// </summary>
    public partial class InstallOptionsControl : UserControl
    {
        public InstallOptionsControl()
        {
            InitializeComponent();
        }
    }
}
