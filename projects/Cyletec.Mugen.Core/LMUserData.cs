/*
 * Keeps one account's list of saved credentials in memory and mirrors each change to disk through
 * AccountDataStorage. The list is loaded once in the constructor. Lookups, updates and deletions
 * run under the _syncRoot lock, and each change rewrites the whole list with
 * UpdateCredentialsOnDisk. Credentials created here hold a reference back to this store, so their
 * SaveToDisk lands in AddOrUpdateCredentials. Any exception in the constructor or a public mutator
 * is logged and rethrown as AuthenticationException, with the original as its inner exception.
 */
using Cyletec.Mugen.AccountManager;
using System;
using System.Collections.Generic;
using System.Security;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Provides a container for UserData entities
    /// </summary>
    public class LMUserData : ILMUserData
    {
        ////////////////////////////////////////////////////////////
        #region Private instance fields

        private DateTime m_date_created;
        private DateTime m_date_last_updated;
        private string m_user_provided_name = string.Empty;
        private string m_user_provided_info = string.Empty;
        private string m_user_name = string.Empty;
        private object _syncRoot = new object();
        /// <summary>
        /// Loaded from disk in the constructor. The as cast leaves it null when storage returns
        /// anything other than a List&lt;ICredentials&gt;; GetNewOrExistingCredentials and both
        /// delete methods check for that null.
        /// </summary>
        private List<ICredentials> m_CredList;

        #endregion

        ////////////////////////////////////////////////////////////
        #region Constructors and destructor
        public LMUserData(string username)
        {
            try
            {
                m_date_created = DateTime.Now;
                m_user_provided_info = string.Empty;
                m_user_provided_name = string.Empty;
                m_user_name = username;
                m_CredList = AccountDataStorage.RetrieveDataFromDisk(this) as List<ICredentials>;
              
            }
            catch (Exception ex)
            {
                //swallow system errors and return a different exception instead
                var exception = new AuthenticationException(ex.Message, ex);
                Logger.Instance.Log(exception, true);
                throw exception;
            }
        }
        #endregion

        #region ILMUserData members

        string ILMUserData.UserName
        {
            get
            {
                return m_user_name;
            }
        }

        IList<ICredentials> ILMUserData.CredentialList
        {
            get
            {
                return m_CredList;
            }
        }

        ICredentials ILMUserData.GetNewOrExistingCredentials(string user, SecureString password, AuthenticationMode mode, Uri loginLocation)
        {
            if (string.IsNullOrEmpty(user))
            {
                throw new ArgumentNullException("user");
            }

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            if (loginLocation == null)
            {
                throw new ArgumentNullException("loginLocation");
            }

            bool exists = false;
            ICredentials cred = null;

            // A match needs the same user (current-culture comparison), mode and location. The
            // matched object stays in the list and its password is replaced in place, so every
            // holder of that object sees the new password.
            lock (_syncRoot)
            {
                if (m_CredList != null && m_CredList.Count > 0)
                {
                    foreach (ICredentials credItem in m_CredList)
                    {
                        if (credItem.user.Equals(user, StringComparison.CurrentCulture) &&
                            credItem.mode == mode &&
                            credItem.location.Equals(loginLocation))
                        {
                            exists = true;
                            cred = credItem;
                            cred.password = password;
                            cred.location = loginLocation;
                            break;
                        }
                    }
                }
            }

            // A new Credentials is bound to this store, but it is not added to the list or written
            // to disk here. That happens when it is later passed to AddOrUpdateCredentials, for
            // example through SaveToDisk.
            if (!exists)
            {
                cred = new Credentials(this);
                cred.user = user;
                cred.mode = mode;
                cred.password = password;
                cred.location = loginLocation;

            }

            return cred;
        }

        #endregion

        #region ILMUserData member functions.

        public void AddOrUpdateCredentials(ICredentials credentials)
        {
            try
            {
                // Invalid input raises ArgumentException, which the catch below turns into
                // AuthenticationException.
                if (!Credentials.IsValid(credentials))
                    throw new ArgumentException(Localization.AccountManager_NullCredentialsObj);

                lock (_syncRoot)
                {
                    bool exists = false;

                    // Every entry is visited, not just the first match. Entries equal to the new
                    // credentials (ignoring token and passwords) are replaced and marked last
                    // used, and all others have lastused cleared. Example: [A last used, B]
                    // updated with B2 matching B gives [A not last used, B2 last used].
                    for (var i = 0; i < m_CredList.Count; i++)
                    {
                        if (m_CredList[i].Equals(credentials, false))
                        {
                            exists = true;
                            m_CredList[i] = credentials;
                            m_CredList[i].lastused = true;
                        }
                        else
                        {
                            m_CredList[i].lastused = false;
                        }
                    }

                    // Credentials with no match are appended as the last-used entry.
                    if (!exists)
                    {
                        credentials.lastused = true;
                        m_CredList.Add(credentials);
                    }

                    // The whole list is written back on every call, even when only the lastused
                    // flags changed.
                    AccountDataStorage.UpdateCredentialsOnDisk(m_CredList);
                    m_date_last_updated = DateTime.Now;

                }
            }
            catch (Exception ex)
            {
                //swallow system errors and return a different exception instead
                var exception = new AuthenticationException(ex.Message, ex);
                Logger.Instance.Log(exception, true);
                throw exception;
            }

        }

        public bool DeleteSavedCredentials(Uri location, string user)
        {
            try
            {
                if (null == location || string.IsNullOrEmpty(user))
                {
                    throw new ArgumentException(Localization.AccountManager_NullCredentialsObj);
                }

                lock (_syncRoot)
                {
                    if (m_CredList != null
                        && m_CredList.Count > 0)
                    {
                        for (var i = 0; i < m_CredList.Count; i++)
                        {
                            // Only the first entry with this user and location is removed. Uri's
                            // == operator compares by value, not by reference.
                            if (m_CredList[i].user.Equals(user, StringComparison.CurrentCulture) && m_CredList[i].location == location)
                            {
                                m_CredList.RemoveAt(i);
                                AccountDataStorage.UpdateCredentialsOnDisk(m_CredList);
                                m_date_last_updated = DateTime.Now;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //swallow system errors and return a different exception instead
                var exception = new AuthenticationException(ex.Message, ex);
                Logger.Instance.Log(exception, true);
                throw exception;
            }

            // Returns false when the list is null or empty, or when no entry matches.
            return false;
        }

        public bool DeleteSavedCredentials(string user)
        {
            try
            {
                if (string.IsNullOrEmpty(user))
                {
                    throw new ArgumentException(Localization.AccountManager_NullCredentialsObj);
                }

                lock (_syncRoot)
                {
                    if (m_CredList != null && m_CredList.Count > 0)
                    {
                        // Removes every entry for the user; stepping i back after RemoveAt
                        // re-checks the element that shifted into slot i. Example: removing x from
                        // [x, x, y] gives [x, y] at i 0, i returns to 0, the next removal gives
                        // [y], and y is kept.
                        for (var i = 0; i < m_CredList.Count; i++)
                        {
                            if (m_CredList[i].user.Equals(user, StringComparison.CurrentCulture))
                            {
                                m_CredList.RemoveAt(i);
                                i--;
                            }
                        }

                        // The list is rewritten and true is returned whenever the list was
                        // non-empty, even if no entry matched; false comes only from a null or
                        // empty list.
                        AccountDataStorage.UpdateCredentialsOnDisk(m_CredList);
                        m_date_last_updated = DateTime.Now;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                //swallow system errors and return a different exception instead
                var exception = new AuthenticationException(ex.Message, ex);
                Logger.Instance.Log(exception, true);
                throw exception;
            }

            return false;
        }

        #endregion

    }
}
