using System.Windows;
using System.Windows.Controls;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// User name and password popup (CredentialsPopup), shown in the main window's popup layer. A
    /// PasswordBox cannot be bound, so its secure password is handed to the popup when it changes.
    /// </summary>
    public partial class CredentialsPopupView : UserControl
    {
        public CredentialsPopupView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is CredentialsPopup popup)
            {
                popup.Password = ((PasswordBox)sender).SecurePassword;
            }
        }
    }
}
