/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content and adds no
 * further behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.WindowsAPICodePack.Dialogs;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;

namespace Cyletec.Mugen
{
    public partial class CancelledControl : UserControl
    {
        public CancelledControl()
        {
            InitializeComponent();
        }
    }
}
