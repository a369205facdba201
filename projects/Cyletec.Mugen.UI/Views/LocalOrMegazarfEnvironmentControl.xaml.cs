using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Destination step (LocalOrMegaZarfEnvironmentViewModel): a local environment or a .megazarf file.
    /// </summary>
    public partial class LocalOrMegazarfEnvironmentControl : UserControl
    {
        public LocalOrMegazarfEnvironmentControl()
        {
            InitializeComponent();
        }
    }
}
