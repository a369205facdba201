using System.Windows.Controls;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Update of one environment (UpdateEnvironmentPopup): the available updates and the state messages.
    /// </summary>
    public partial class UpdateEnvironmentView : UserControl
    {
        public UpdateEnvironmentView()
        {
            InitializeComponent();
        }
    }
}
