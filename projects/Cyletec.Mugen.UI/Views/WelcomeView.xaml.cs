using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// The start screen (MainWindowViewModel): the module tiles in the welcome carousel; a tab tile opens its module, the favourites tile launches its pins.
    /// </summary>
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
        }
    }
}
