/*
 * Code-behind for the menu-changer configuration WPF control. Its constructor only loads the XAML
 * layout; the bank and region choices live in the view model bound to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.NDI.Use.SDKAccess;
using Cyletec.Mugen.Properties;
using Cyletec.NDI.UI.Services;
using Cyletec.NDI.UI.Services.Interfaces;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Interaction logic for MenuChangerConfigurationControl.xaml
    /// </summary>
    public partial class MenuChangerConfigurationControl : UserControl
    {
        #region Constructors

        public MenuChangerConfigurationControl()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
