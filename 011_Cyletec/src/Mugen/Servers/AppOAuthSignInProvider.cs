/*
 * Signs a user in to one OAuth server by showing a web credentials popup built for that server and
 * turning any failure into an AuthenticationException. The server is set once in the constructor.
 * PromptForPasswordAsync returns normally only when the popup reports that the user authenticated,
 * with no error and no cancellation.
 */
using System;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen.Servers
{
    public interface IOAuthSignInProvider
    {
        Task PromptForPasswordAsync();

        OAuthServerInfo OAuthServer { get; }
    }

    public class AppOAuthSignInProvider : IOAuthSignInProvider
    {
        private readonly IPopupManager _popupManager;
        private readonly IViewModelFactory _viewModelFactory;

        public AppOAuthSignInProvider(OAuthServerInfo oAuthServer, IPopupManager popupManager, IViewModelFactory viewModelFactory)
        {
            OAuthServer = oAuthServer;
            _popupManager = popupManager;
            _viewModelFactory = viewModelFactory;
        }

        #region Implementation of IOAuthSignInProvider

        public async Task PromptForPasswordAsync()
        {
            var webPopup = _viewModelFactory.GetPopup<WebCredentialsControlPopup>(Tuple.Create<string, object>("server", OAuthServer));
            await _popupManager.Show(webPopup);
            // An error message from the popup is checked first, so it is reported in place of the
            // generic bad-credentials text.
            if(!string.IsNullOrEmpty(webPopup.ErrorMessage))
            {
                throw new AuthenticationException(webPopup.ErrorMessage);
            }

            if (webPopup.CancelledByUser || !webPopup.IsAuthenticated)
            {
                throw new AuthenticationException(Localization.Errors_BadCredentials);
            }
        }

        public OAuthServerInfo OAuthServer { get; private set; }

        #endregion
    }
}
