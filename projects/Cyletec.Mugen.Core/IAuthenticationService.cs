using System;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Keeps the connection to the signed-in server active.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Raised with the new connected state.
        /// </summary>
        event Action<bool> ConnectionChanged;

        /// <summary>
        /// Ensures that the user credentials are valid, and remains so for the duration of the command
        /// </summary>
        /// <returns>True if the connection was successfully established</returns>
        Task<bool> EnsureAsync(bool showBusyPopup = false, bool skipReconnect = false);

        /// <summary>
        /// keepSessionAlive lets the caller disconnect without ending the session.
        /// </summary>
        void Disconnect(bool keepSessionAlive = false);

        /// <summary>
        /// Sign-out the current user
        /// <param name="force">If signout should be forced.</param>
        /// </summary>
        Task SignOut(bool force = false);
  
        bool IsConnected { get; }
        bool IsConnecting { get; }

        /// <summary>
        /// Returns the concrete popup type, not IAuthenticationPopup.
        /// </summary>
        AuthenticationPopup Popup { get; }
    }
}
