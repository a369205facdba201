using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Bundle step (BundleSelectionViewModel): the bundles to install, the total size, and the way to the advanced selection.
    /// </summary>
    public partial class BundleSelectionView : UserControl
    {
        public BundleSelectionView()
        {
            InitializeComponent();
        }
    }
}
