/*
 * A popup that asks for a user name and a password, with entry labels built from localized text in
 * the constructor. The password is kept as a SecureString, and every property raises change
 * notification through SetProperty.
 */
using System.Security;

namespace Cyletec.NDI.UI.Dialogs {
    public class CredentialsPopup : OKCancelPopup {
        private string _userName;
        private SecureString _password;
        private string _userNameLabel;
        private string _passwordLabel;

        public CredentialsPopup() {
            // The colon is added here, so assigning a label later replaces the whole text, colon
            // included.
            UserNameLabel = Mugen.Localization.Labels_UserName + ":";
            PasswordLabel = Mugen.Localization.Labels_Password + ":";
        }

        public string UserNameLabel {
            get {
                return _userNameLabel;
            }
            set {
                this.SetProperty(ref _userNameLabel, value);
            }
        }

        public string PasswordLabel {
            get {
                return _passwordLabel;
            }
            set {
                this.SetProperty(ref _passwordLabel, value);
            }
        }

        public string UserName {
            get {
                return _userName;
            }
            set {
                this.SetProperty(ref _userName, value);
            }
        }

        /// <summary>
        /// Stored as assigned; nothing in this class clears or disposes the SecureString.
        /// </summary>
        public SecureString Password {
            get {
                return _password;
            }
            set {
                this.SetProperty(ref _password, value);
            }
        }
    }
}
