using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// ROM-submission windows of a release (MasterablePopup).
    /// </summary>
    public partial class MasterableView : UserControl
    {
        public MasterableView()
        {
            InitializeComponent();
        }
    }
}
