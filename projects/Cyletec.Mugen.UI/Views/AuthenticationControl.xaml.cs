using System.Windows;
using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Sign-in popup (AuthenticationPopup): server, user name, password. A PasswordBox cannot be
    /// bound, so its secure password is handed to the popup when it changes.
    /// </summary>
    public partial class AuthenticationControl : UserControl
    {
        public AuthenticationControl()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is AuthenticationPopup popup)
            {
                popup.Password = ((PasswordBox)sender).SecurePassword;
            }
        }
    }
}
