using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Version step (SDKVersionViewModel): one version chosen per family.
    /// </summary>
    public partial class SDKVersionView : UserControl
    {
        public SDKVersionView()
        {
            InitializeComponent();
        }
    }
}
