/*
 * Shows a web credentials popup for an OAuth server and turns its outcome into exceptions.
 */
using System.Threading.Tasks;

using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen.Servers
{
    /// <summary>
    /// This class is for prompting the user for userName and password.
    /// </summary>
    public class AppOAuthSignInProvider : IOAuthSignInProvider
    {
        private readonly IPopupManager _popupManager;

        public AppOAuthSignInProvider(OAuthServerInfo oAuthServer, IPopupManager popupManager)
        {
            OAuthServer = oAuthServer;
            _popupManager = popupManager;
        }

        /// <summary>
        /// Returns normally only if the popup reports no error message, was not cancelled and is
        /// authenticated. A popup error message is thrown as is. Cancellation or failed
        /// authentication throws the bad-credentials message. After a normal return,
        /// OAuthServerInfo saves its token and retries login.
        /// </summary>
        public async Task PromptForPasswordAsync()
        {
            var webPopup = new WebCredentialsControlPopup(OAuthServer);
            await _popupManager.Show(webPopup);
            if (!string.IsNullOrEmpty(webPopup.ErrorMessage))
            {
                throw new AuthenticationException(webPopup.ErrorMessage);
            }
            if (webPopup.CancelledByUser || !webPopup.IsAuthenticated)
            {
                throw new AuthenticationException(Localization.Errors_BadCredentials);
            }
        }

        public OAuthServerInfo OAuthServer { get; private set; }
    }
}
