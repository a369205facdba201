using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// The view model for the sign-in dialog.
    /// </summary>
    public interface IAuthenticationPopup
    {
        /// <summary>
        /// True iff a valid ISession is available (if so then Session is not null and ConnectAsync succeeded)
        /// </summary>
        bool IsConnected { get; set; }
        
        /// <summary>
        /// Lets the AuthenticationPopup's view display a different visual affordance for a connection established without popping up
        /// </summary>
        bool IsConnecting { get; set; }

        /// <summary>
        /// Held as a SecureString so the password is not stored as a plain string.
        /// </summary>
        SecureString Password { get; set; }

        bool RememberCredentials { get; set; }

        /// <summary>Selected ServerConfiguration</summary>
        ServerConfiguration SelectedServer { get; set; }

        IEnumerable<ServerConfiguration> Servers { get; }

        /// <summary>
        /// An ISession that can be used by app server invokers
        /// </summary>
        ISession Session { get; }

        bool ShowBusyIndicator { get; set; }
        /// <summary>
        /// Has no setter here, so its value comes from the implementation.
        /// </summary>
        bool ShowPassword { get; }

        string UserName { get; set; }

        void Cancel();
        void Close(PopupResult result);
        /// <summary>
        /// When suppressErrors is true, the caller expects no error popups to be shown during the
        /// connect.
        /// </summary>
        Task<PopupResult> ConnectAsync(bool suppressErrors = false);
        /// <summary>
        /// Creates a session; it is separate from connecting the popup itself.
        /// </summary>
        Task<ISession> CreateSessionAsync();
    }
}
