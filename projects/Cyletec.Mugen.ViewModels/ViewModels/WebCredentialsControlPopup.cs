using System;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen.Servers
{
    /// <summary>
    /// The OAuth sign-in popup: the view shows the server's sign-in page
    /// (<see cref="AuthenticationUri"/>, the ActionURL of its 401 answer) in a browser. The view
    /// calls <see cref="SignedIn"/> when the page reports success (or the user confirms it) and
    /// <see cref="Failed"/> with the page's error; the server's next login checks the token.
    /// </summary>
    public class WebCredentialsControlPopup : StandardPopup
    {
        public WebCredentialsControlPopup(OAuthServerInfo server)
        {
            Server = server ?? throw new ArgumentNullException(nameof(server));
            Title = Localization.Titles_SignIn;
            Buttons.Add(new PopupButton(Localization.InstallerViewModel_Cancel, new RelayCommand(Cancel), false) { IsSecondary = true });
            Buttons.Add(new PopupButton(Localization.InstallerViewModel_OK, new RelayCommand(SignedIn), true));
        }

        public OAuthServerInfo Server { get; }

        public Uri AuthenticationUri => Server.AuthenticationUri;

        public bool IsAuthenticated { get; private set; }

        public bool CancelledByUser { get; private set; }

        public string ErrorMessage { get; private set; }

        public void SignedIn()
        {
            IsAuthenticated = true;
            Close(PopupResult.OK);
        }

        public void Failed(string errorMessage)
        {
            ErrorMessage = errorMessage;
            Close(PopupResult.Cancel);
        }

        public void Cancel()
        {
            CancelledByUser = true;
            Close(PopupResult.Cancel);
        }
    }
}
