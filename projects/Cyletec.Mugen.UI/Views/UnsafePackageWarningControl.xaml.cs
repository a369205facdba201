using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Compatibility options popup (UnsafePackageWarningPopup): allow unsafe package selection.
    /// </summary>
    public partial class UnsafePackageWarningControl : UserControl
    {
        public UnsafePackageWarningControl()
        {
            InitializeComponent();
        }
    }
}
