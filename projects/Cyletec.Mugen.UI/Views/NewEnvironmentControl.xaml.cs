using System.Windows.Controls;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Platform, tool set and product of a new environment (NewEnvironmentControlViewModel).
    /// </summary>
    public partial class NewEnvironmentControl : UserControl
    {
        public NewEnvironmentControl()
        {
            InitializeComponent();
        }
    }
}
