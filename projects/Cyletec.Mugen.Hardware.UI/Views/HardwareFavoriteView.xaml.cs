using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Favourite-console popup (HardwareFavoritePopup), shown in the main window's popup layer: the pin's name, the
    /// Switch units found so far, and a bar while the scan runs.
    /// </summary>
    public partial class HardwareFavoriteView : UserControl
    {
        public HardwareFavoriteView()
        {
            InitializeComponent();
        }
    }
}
