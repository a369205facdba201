/*
 * Code-behind for a WPF user control; its constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.NDI.Use.SDKAccess;

namespace Cyletec.Mugen
{
	/// <summary>
	/// Interaction logic for HardwareConfigurationControl.xaml
	/// </summary>
	public partial class HardwareConfigurationControl : UserControl
	{
		public HardwareConfigurationControl()
		{
			this.InitializeComponent();
        }
	}
}
