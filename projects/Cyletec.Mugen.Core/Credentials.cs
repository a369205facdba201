/*
 * Holds one saved login: user, password, server location, authentication mode, proxy user and
 * password, a session token, and flags for last use, cache keeping and language. Most members are
 * explicit ICredentials implementations, so callers reach them through the interface. An instance
 * built with an ILMUserData persists itself by handing this object to that store's
 * AddOrUpdateCredentials, either through SaveToDisk or after UpdateToken. The interface Equals
 * decides identity from user, proxy user, location and mode, and optionally from token and
 * passwords as well. The store relies on that identity when it replaces entries.
 */
using System;
using System.Security;
using Cyletec.Mugen.AccountManager;

namespace Cyletec.Mugen
{
    public class Credentials : ICredentials
    {
        ////////////////////////////////////////////////////////////
        #region Public property and method members.

        /// <summary>
        /// Gets a null value credentials
        /// </summary>
        public static readonly ICredentials None = new Credentials();
        /// <summary>
        /// In some cases, needs to target credential by credential.lastused == true, so we can confirm the current token
        /// </summary>
        /// <returns>Current Token</returns>
        public Guid CurrentToken { get; private set; }

        /// <summary>
        /// Updates the token on the object
        /// </summary>
        /// <param name="newToken"></param>
        public void UpdateToken(Guid NewToken, bool SaveToDisk = true)
        {
            // Setting the same non-empty token again throws. Assigning Guid.Empty is allowed even
            // when the token is already empty, so the token can be cleared repeatedly.
            if (NewToken != Guid.Empty && NewToken.Equals(CurrentToken))
            {
                throw new ArgumentException(Localization.AccountManager_NewAndOldTokensAreTheSame);
            }

            CurrentToken = NewToken;

            // Saving goes through the backing ILMUserData; instances from the parameterless or
            // user-name constructors have none.
            if (SaveToDisk)
            {
                this.SaveToDisk();
            }
            
        }

        #endregion

        #region ICredentials members

        /// <summary>
        /// Identity fields are compared first. User names use current-culture rules and the
        /// location uses Uri.Equals. With CheckTokenAndPassword false, two objects that differ only
        /// in token or passwords count as equal; AddOrUpdateCredentials uses this to replace an
        /// older copy.
        /// </summary>
        bool ICredentials.Equals(ICredentials anotherCredential, bool CheckTokenAndPassword)
        {
            if (anotherCredential == null)
            {
                return false;
            }

            if (!this.proxyUser.Equals(anotherCredential.ProxyUser, StringComparison.CurrentCulture))
            {
                return false;
            }

            if (!this.m_user.Equals(anotherCredential.user, StringComparison.CurrentCulture))
            {
                return false;
            }

            if (!this.m_location.Equals(anotherCredential.location))
            {
                return false;
            }

            if (this.m_mode != anotherCredential.mode)
            {
                return false;
            }


            if (CheckTokenAndPassword)
            {
                if (this.CurrentToken != anotherCredential.CurrentToken)
                {
                    return false;
                }

                if (!IsSecurePasswordEqual(this.m_password, anotherCredential.password))
                {
                    return false;
                }

                if (!IsSecurePasswordEqual(this.proxyPassword, anotherCredential.ProxyPassword))
                {
                    return false;
                }


            }

            return true;
        }

        /// <summary>
        /// Two null passwords are equal and a null never equals a non-null one. Otherwise both are
        /// converted to plain strings and compared ordinally, which is case-sensitive.
        /// </summary>
        private bool IsSecurePasswordEqual(SecureString securePassA, SecureString securePassB)
        {
            if (securePassA == null && securePassB == null)
            {
                return true;
            }

            if (securePassA == null && securePassB != null)
            {
                return false;
            }

            if (securePassA != null && securePassB == null)
            {
                return false;
            }


            string plainPass1 = null;
            string plainPass2 = Utilities.secureStringToUnsecure(securePassA);
            plainPass1 = Utilities.secureStringToUnsecure(securePassB);

            if (!plainPass1.Equals(plainPass2, StringComparison.Ordinal))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The explicit interface properties read and write the private fields below with no extra
        /// logic.
        /// </summary>
        Uri ICredentials.location
        {
            get
            {
                return m_location;
            }

            set
            {
                m_location = value;
            }
        }

        AuthenticationMode ICredentials.mode
        {
            get
            {
                return m_mode;
            }
            set
            {
                m_mode = value;
            }
        }

        string ICredentials.user
        {
            get
            {
                return m_user;
            }
            set
            {
                m_user = value;
            }
        }

        string ICredentials.ProxyUser
        {
            get
            {
                return proxyUser;
            }
            set
            {
                proxyUser = value;
            }
        }

        SecureString ICredentials.ProxyPassword
        {
            get
            {
                return proxyPassword;
            }
            set
            {
                proxyPassword = value;
            }
        }

        SecureString ICredentials.password
        {
            get
            {
                return m_password;
            }
            set
            {
                m_password = value;
            }
        }

        bool ICredentials.lastused
        {
            get
            {
                return m_lastused;
            }
            set
            {
                m_lastused = value;
            }
        }

        bool ICredentials.keep_cache
        {
            get
            {
                return m_keep_cache;
            }
            set
            {
                m_keep_cache = value;
            }
        }

        string ICredentials.language
        {
            get
            {
                return m_language;
            }
            set
            {
                m_language = value;
            }
        }

        #endregion

        ////////////////////////////////////////////////////////////
        #region Private instance fields
        private System.Uri m_location;
        /// <summary>
        /// The store that SaveToDisk writes through; only the constructors taking an ILMUserData
        /// set it.
        /// </summary>
        private ILMUserData m_userData;
        private string proxyUser = string.Empty;
        /// <summary>
        /// Passwords start as empty SecureString objects rather than null, so IsValid accepts a
        /// fresh instance's password and comparisons see two empty values.
        /// </summary>
        private SecureString proxyPassword = new SecureString();
        private string m_user = string.Empty;
        private SecureString m_password = new SecureString();
        private bool m_lastused;
        /// <summary>
        /// Keeping the cache is the default for every new instance.
        /// </summary>
        private bool m_keep_cache = true;
        private string m_language = string.Empty;
        private Cyletec.Mugen.AuthenticationMode m_mode;

        #endregion

        ////////////////////////////////////////////////////////////
        #region Constructors and destructor

        private Credentials()
        {    }

        /// <summary>
        /// Sets only the user name; the result has no backing store for SaveToDisk.
        /// </summary>
        public Credentials(string userName)
        {
            m_user = userName;
        }

        /// <summary>
        /// Requires a store but leaves user, location and mode for the caller to set through
        /// ICredentials, as LMUserData.GetNewOrExistingCredentials does.
        /// </summary>
        public Credentials(ILMUserData user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            m_userData = user;
        }

        /// <summary>
        /// The location string is parsed with new Uri, so a null or malformed value throws here.
        /// </summary>
        public Credentials(ILMUserData userData, string userName, SecureString password, string location)
        {
            m_userData = userData;
            m_user = userName;
            m_password = password;
            m_location = new Uri(location);
        }

        #endregion

        ////////////////////////////////////////////////////////////
        #region Public instance methods

        public void SaveToDisk()
        {
            // Hands the whole object to the store, which validates it, marks it as last used and
            // rewrites the saved list.
            m_userData.AddOrUpdateCredentials(this);
        }

        /// <summary>
        /// A credential qualifies only with a non-empty user, a location and a non-null password;
        /// an empty password is accepted.
        /// </summary>
        public static bool IsValid(ICredentials creds)
        {
            if (creds == null ||
                    string.IsNullOrEmpty(creds.user) ||
                    null == creds.location ||
                    creds.password == null)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
