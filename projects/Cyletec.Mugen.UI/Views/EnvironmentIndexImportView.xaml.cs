using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Index import step (EnvironmentIndexImportViewModel): where to search for environments.
    /// </summary>
    public partial class EnvironmentIndexImportView : UserControl
    {
        public EnvironmentIndexImportView()
        {
            InitializeComponent();
        }
    }
}
