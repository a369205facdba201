using System.Windows.Controls;

namespace Cyletec.Mugen.controlvms
{
    /// <summary>
    /// Bundle details popup (BundleDetailsPopup): what the bundle installs and what was added.
    /// </summary>
    public partial class BundleDetailsControl : UserControl
    {
        public BundleDetailsControl()
        {
            InitializeComponent();
        }
    }
}
