using System.Windows.Controls;

namespace Cyletec.Mugen
{
    /// <summary>
    /// View for MenuChangerDRCPairingControlViewModel (021 MenuChangerDRCPairingControl.xaml, which has no code-behind
    /// of its own): the pairing symbols to enter on the DRC.
    /// </summary>
    public partial class MenuChangerDRCPairingControl : UserControl
    {
        public MenuChangerDRCPairingControl()
        {
            InitializeComponent();
        }
    }
}
