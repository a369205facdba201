using System;
using System.Net;
using System.Security;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Allows for the determination of valid credentials, as well as the client authentication type they represent.
    /// </summary>
    
    public interface ICredentials
    {
        /// <summary>
        /// When CheckTokenAndPassword is false, the token and password are left out of the
        /// comparison.
        /// </summary>
        bool Equals(ICredentials anotherCredential, bool CheckTokenAndPassword);

        Uri location { get; set; }
        /// <summary>The authentication mode used by this credential.</summary>
        AuthenticationMode mode { get; set; }
        /// <summary>
        /// Lower-case members are part of this contract, and implementations and stored data may
        /// depend on those exact names.
        /// </summary>
        string user { get; set; }
        string ProxyUser { get; set; }
        SecureString ProxyPassword { get; set; }
        SecureString password { get; set; }
        bool lastused { get; set; }
        bool keep_cache { get; set; }
        string language { get; set; }
        /// <summary>
        /// The current token can only be changed through UpdateToken.
        /// </summary>
        Guid CurrentToken { get; }

        /// <summary>
        /// Saves to disk by default; pass false to batch several changes before a SaveToDisk call.
        /// </summary>
        void UpdateToken(Guid NewToken, bool SaveToDisk = true);
        void SaveToDisk();
    }
}
