/*
 * Runs a web sign-in popup on its own STA thread and turns the outcome into a task.
 * PromptForPasswordAsync starts the thread and returns the task at once. The thread builds the
 * popup and a window bound to it, shows the popup through the popup manager, and blocks in
 * ShowDialog. OnAuthPopupClosed then records the result and closes the window. The task succeeds
 * only when a result was recorded and the popup reports authentication with no error message and
 * no cancel; otherwise it fails with ApplicationException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.UI.Windows;

namespace Cyletec.Mugen.Servers
{
    public class CmdOAuthSignInProvider : IOAuthSignInProvider
    {
        OmasAuthWindow _omasWindow;
        PopupResult? _popupResult;
        readonly IPopupManager _popupManager;

        public CmdOAuthSignInProvider(OAuthServerInfo oAuthServer, IPopupManager popupManager)
        {
            OAuthServer = oAuthServer;
            _popupManager = popupManager;
        }

        public Task PromptForPasswordAsync()
        {
            var tcs = new TaskCompletionSource<bool>();

            // WPF windows need a single-threaded apartment, so SetApartmentState(STA) below must
            // run before Start; the caller's thread is not blocked.
            var thread = new Thread(() =>
            {
                var webPopup = new WebCredentialsControlPopup(OAuthServer);

                _omasWindow = new OmasAuthWindow()
                {
                    DataContext = webPopup
                };

                _popupManager.Show(webPopup);

                // The close handler is attached before ShowDialog, so the popup closing is what
                // ends the modal loop on this thread.
                webPopup.WaitUntilClosed().ContinueWith((Task<PopupResult> t) => OnAuthPopupClosed(webPopup, t.Result),
                                                        TaskContinuationOptions.ExecuteSynchronously);

                _omasWindow.ShowDialog();

                if (!_popupResult.HasValue || !string.IsNullOrEmpty(webPopup.ErrorMessage) ||
                    webPopup.CancelledByUser || !webPopup.IsAuthenticated)
                {
                    tcs.SetException(new ApplicationException(Mugen.Localization.Cmdline_UnsuccessfulWebUIAuthentication));
                    return;
                }

                tcs.SetResult(true);
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

        void OnAuthPopupClosed(object sender, PopupResult e)
        {
            _popupResult = e;
            _omasWindow.Close();
        }

        public OAuthServerInfo OAuthServer { get; private set; }
    }
}
