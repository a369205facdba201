using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.WindowsAPICodePack.Dialogs;
using Cyletec.NDI.Installer.Modules;
using Cyletec.NDI.Installer.Model;
using Cyletec.NDI.AccountManager.OfflineUI;
using Cyletec.NDI.AccountManager.Model;
using Cyletec.NDI.AccountManager.Logic;
using Cyletec.NDI.AccountManager.LogicModel;
using Cyletec.NDI.Utilities.SaveData;
using Cyletec.NDI.AccountManager.Managers;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;

namespace Cyletec.Mugen
{
    public partial class CancelledControl : UserControl
    {
        /// <summary>
        /// This constructor only loads the XAML and puts no content into CancelledContentControl.
        /// </summary>
        public CancelledControl()
        {
            InitializeComponent();
        }
    }
}
