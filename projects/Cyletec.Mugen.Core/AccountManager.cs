using System;
using System.IO;
using System.Configuration;
using System.Linq;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Cyletec.Mugen.AccountManager;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Holds one user data object for the current Windows user, shared by all ACManager instances
    /// through static fields.
    /// </summary>
    public class ACManager : IACManager
    {
        private static ILMUserData m_currentUser = null;
        private static object _syncRoot = new Object();

        private Uri m_defaultLocation;

        /// <summary>
        /// Replaces the cached user data, so saved credentials are loaded from disk again.
        /// </summary>
        public void Refresh() {
            lock (_syncRoot) {
                m_currentUser = new LMUserData(AccountManager.Utilities.WindowsUserNameString);
            }
        }

#if LEGACY_005_ACCOUNTS // IEula exists nowhere; no caller
        /// <summary>
        /// The acceptance time is set only when accepted is true. Otherwise it keeps the Eula field
        /// default of DateTime.Now, which is local time rather than UTC.
        /// </summary>
        public IEula CreateLatestEulaInstance(bool accepted) {
            IEula eula = new Eula();
            eula.version = GetLatestEulaVersion();
            if (accepted) {
                eula.date_accepted = DateTime.UtcNow;
            }

            return eula;
        }
#endif

        public string GetLatestEulaText() {
            // The agreement version is the agreement's file name, so that name is joined directly
            // onto the entry assembly folder.
            string fullEulaTextPath = Path.Combine(Utils.NDIEntryAssemblyLocation, GetLatestEulaVersion());

            string eulaText = String.Empty;
            // This localized text is returned when the file is missing or cannot be read. Read
            // errors are swallowed so a caller always gets displayable text.
            eulaText = Localization.InstallerModel_NoEulaDocument;
            if (File.Exists(fullEulaTextPath)) {
                try {
                    eulaText = File.ReadAllText(fullEulaTextPath);
                }
                catch { }
            }

            return eulaText;
        }

        private string GetLatestEulaVersion() {
            try {
                // Subfolders are searched too, but only the bare file name is kept. The text is
                // then looked up in the top folder only.
                List<string> eula_files = Directory.GetFiles(Utils.NDIEntryAssemblyLocation, "eula_*.txt", SearchOption.AllDirectories).ToList();
                // This sorts by file name in descending order, so the greatest name comes first.
                // For example, "eula_2.txt" comes before "eula_1.txt".
                eula_files.Sort((a, b) => { return Path.GetFileName(b).CompareTo(Path.GetFileName(a)); } );
                // An empty list makes this index throw ArgumentOutOfRangeException. That is an
                // ArgumentException, so the catch below returns an empty string.
                return Path.GetFileName(eula_files[0]);
            }
            catch(UnauthorizedAccessException) {
            }
            catch (ArgumentException) {
            }
            catch (NullReferenceException) {
            }

            // An empty version means no agreement file was found or the folder could not be read.
            return string.Empty;
        }

        /// <summary>
        /// Created lazily under the shared lock, so concurrent first calls load the data file only
        /// once. Any failure is logged and rethrown as AuthenticationException.
        /// </summary>
        ILMUserData IACManager.CurrentUser {
            get {
                try {
                    lock (_syncRoot) {
                        if (null == m_currentUser) {
                            m_currentUser = new LMUserData(AccountManager.Utilities.WindowsUserNameString);
                        }
                    }

                    return m_currentUser;
                }

                catch (System.Exception ex) {
                    AuthenticationException appEx = new AuthenticationException(ex.Message, ex);
                    Logger.Instance.Log(appEx, true);
                    throw appEx;
                }
            }
        }

        /// <summary>
        /// Read from the DefaultBaseURL app setting and cached after the first success. A missing
        /// or malformed setting makes the Uri constructor throw, and that is rethrown wrapped.
        /// </summary>
        Uri IACManager.DefaultLocation {
            get {
                try {
                    if (null == m_defaultLocation) {
                        string LoginBaseUrl_ = ConfigurationManager.AppSettings["DefaultBaseURL"];
                        m_defaultLocation = new Uri(LoginBaseUrl_);
                    }
                }
                catch (System.Exception ex) {
                    AuthenticationException appEx = new AuthenticationException(ex.Message, ex);
                    Logger.Instance.Log(appEx, true);
                    throw appEx;
                }

                return m_defaultLocation;
            }
        }
    }

#if LEGACY_005_ACCOUNTS // Credentials, Eula and LMUserData: the 011 copies are built (IEula exists nowhere)
    public class Credentials : ICredentials
    {
        /// <summary>
        /// Built with the private constructor, so it has no user data, no location and no EULA.
        /// </summary>
        public static readonly ICredentials None = new Credentials();

        private string proxyUser = string.Empty;
        private SecureString proxyPassword = new SecureString();

        private string m_user = string.Empty;
        private SecureString m_password = new SecureString();
        private Uri m_location;
        private bool m_keep_cache = true;
        private string m_language = string.Empty;
        private ILMUserData m_userData;
        private IEula m_accepted_eula;
        private bool m_lastused;
        private AuthenticationMode m_mode;

        /// <summary>
        /// Identity comparison: proxy user, user, location and mode. The token and both passwords
        /// are compared only when CheckTokenAndPassword is true. The location of this instance must
        /// be set or the call throws.
        /// </summary>
        bool ICredentials.Equals(ICredentials anotherCredential, bool CheckTokenAndPassword) {
            if (null == anotherCredential) {
                return false;
            }

            if (!proxyUser.Equals(anotherCredential.ProxyUser, StringComparison.CurrentCulture)) {
                return false;
            }
            if (!m_user.Equals(anotherCredential.user, StringComparison.CurrentCulture)) {
                return false;
            }
            if (!m_location.Equals(anotherCredential.location)) {
                return false;
            }

            if (m_mode != anotherCredential.mode) {
                return false;
            }

            if (CheckTokenAndPassword) {
                if (CurrentToken != anotherCredential.CurrentToken) {
                    return false;
                }
                if (!IsSecurePasswordEqual(m_password, anotherCredential.password)) {
                    return false;
                }
                if (!IsSecurePasswordEqual(proxyPassword, anotherCredential.ProxyPassword)) {
                    return false;
                }
            }

            return true;
        }

        private Credentials() { }

        public Credentials(ILMUserData user) {
            if (null == user) {
                throw new ArgumentNullException("user");
            }
            m_userData = user;
        }

        /// <summary>
        /// The location string must be a valid absolute URI, or the Uri constructor throws.
        /// </summary>
        public Credentials(ILMUserData userData, string userName, SecureString password, string location) {
            this.m_userData = userData;
            this.m_user = userName;
            this.m_password = password;
            this.m_location = new Uri(location);
        }

        /// <summary>
        /// Always persists through the owning user data. That call validates the credentials and
        /// rewrites the whole file.
        /// </summary>
        public void SaveToDisk() {
            this.m_userData.AddOrUpdateCredentials((ICredentials)this);
        }

        Uri ICredentials.location {
            get { return m_location; }
            set { m_location = value; }
        }

        AuthenticationMode ICredentials.mode {
            get { return m_mode; }
            set { m_mode = value; }
        }

        string ICredentials.user {
            get { return this.m_user; }
            set { this.m_user = value; }
        }

        string ICredentials.ProxyUser {
            get { return this.proxyUser; }
            set { this.proxyUser = value; }
        }

        SecureString ICredentials.ProxyPassword {
            get { return this.proxyPassword; }
            set { this.proxyPassword = value; }
        }

        SecureString ICredentials.password {
            get { return this.m_password; }
            set { this.m_password = value; }
        }

        IEula ICredentials.accepted_eula {
            get { return m_accepted_eula; }
            set { this.m_accepted_eula = value; }
        }

        bool ICredentials.lastused {
            get { return m_lastused; }
            set { m_lastused = value; }
        }

        bool ICredentials.keep_cache {
            get { return m_keep_cache; }
            set { m_keep_cache = value; }
        }

        string ICredentials.language {
            get { return m_language; }
            set { m_language = value; }
        }

        /// <summary>
        /// Two nulls count as equal and one null as unequal. Otherwise both are copied into managed
        /// strings and compared ordinally, so case matters.
        /// </summary>
        private bool IsSecurePasswordEqual(SecureString securePassA, SecureString securePassB) {
            if ((null == securePassA) && (null == securePassB)) {
                return true;
            }
            if ((null == securePassA) && (null != securePassB)) {
                return false;
            }
            if ((null != securePassA) && (null == securePassB)) {
                return false;
            }

            string plainTextPassword_1 = null;
            string plainTextPassword_2 = null;

            plainTextPassword_1 = AccountManager.Utilities.secureStringToUnsecure(securePassA);
            plainTextPassword_2 = AccountManager.Utilities.secureStringToUnsecure(securePassB);

            if (!(plainTextPassword_1.Equals(plainTextPassword_2, StringComparison.Ordinal))) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saving requires a non-empty user, a EULA with a version, a location and a password. A
        /// EULA version of "0" passes.
        /// </summary>
        public static bool IsValid(ICredentials creds) {
            if ((null == creds) ||
                (true == string.IsNullOrEmpty(creds.user)) ||
                (false == Eula.isValid(creds.accepted_eula)) ||
                (null == creds.location) ||
                (null == creds.password) ) {
                return false;
            }

            return true;
        }

        public Guid CurrentToken { get; private set; }

        /// <summary>
        /// Passing the current non-empty token again is rejected. Guid.Empty is always accepted, so
        /// a token can be cleared repeatedly. Pass false while loading from disk so the file is not
        /// rewritten.
        /// </summary>
        public void UpdateToken(Guid NewToken, bool SaveToDisk = true) {
            if ((NewToken != Guid.Empty) && (NewToken.Equals(CurrentToken))) {
                throw new ArgumentException(Localization.AccountManager_NewAndOldTokensAreTheSame);
            }

            CurrentToken = NewToken;
            if (SaveToDisk) {
                this.SaveToDisk();
            }
        }
    }

    public class Eula : IEula
    {
        private string m_version;
        private DateTime m_date_accepted = DateTime.Now;

        string IEula.version {
            get { return m_version; }
            set { this.m_version = value; }
        }

        DateTime IEula.date_accepted {
            get { return m_date_accepted; }
            set { m_date_accepted = value; }
        }

        /// <summary>
        /// Only the version is checked. Any acceptance date, including DateTime.MinValue, passes.
        /// </summary>
        public static bool isValid(IEula eula) {
            if (null == eula) return false;
            if (string.IsNullOrEmpty(eula.version)) return false;

            DateTime dt = eula.date_accepted;

            return true;
        }
    }

    public class LMUserData : ILMUserData
    {
        private string m_user_provided_name = string.Empty;
        private string m_user_provided_info = string.Empty;
        private string m_user_name = string.Empty;
        private DateTime m_date_created;
        private DateTime m_date_last_updated;
        private object _syncRoot = new Object();
        private List<ICredentials> m_CredList;

        string ILMUserData.UserName{
            get { return this.m_user_name; }
        }

        IList<ICredentials> ILMUserData.CredentialList {
            get { return this.m_CredList; }
        }

        /// <summary>
        /// A match needs the same user, mode and location. The matched stored object is updated in
        /// place, so the cached list sees the new password. A new object is not added to the list
        /// until it is saved.
        /// </summary>
        ICredentials ILMUserData.GetNewOrExistingCredentials(string user, SecureString password, AuthenticationMode mode, Uri loginLocation) {
            if (string.IsNullOrEmpty(user)) {
                throw new ArgumentNullException("user");
            }
            if (null == password) {
                throw new ArgumentNullException("password");
            }

            if (loginLocation == null) {
                throw new ArgumentNullException("loginLocation");
            }

            bool matchFound = false;
            ICredentials creds = null;

            lock(_syncRoot) {
                if ((m_CredList != null) && (m_CredList.Count > 0)) {
                    foreach (ICredentials c in m_CredList) {
                        if (c.user.Equals(user, StringComparison.CurrentCulture) 
                            && (c.mode == mode)
                            && c.location.Equals(loginLocation)) {

                            matchFound = true;
                            creds = c;
                            creds.password = password;
                            creds.location = loginLocation;
                            break;
                        }
                    }
                }
            }

            if (!matchFound) {
                creds = new Credentials(this) as Credentials;
                IEula eula = new Eula();
                // Version "0" with MinValue marks that no agreement was accepted yet, while still
                // passing Eula.isValid.
                eula.version = "0";
                eula.date_accepted = DateTime.MinValue;
                creds.accepted_eula = eula;
                creds.user = user;
                creds.mode = mode;
                creds.password = password;
                creds.location = loginLocation;
            }

            return creds;
        }

        /// <summary>
        /// Entries are matched by identity, ignoring token and passwords. Every match is replaced
        /// and marked last used, and every other entry is unmarked. This leaves exactly one
        /// last-used entry when a single match exists. The whole list is written to disk on every
        /// call.
        /// </summary>
        public void AddOrUpdateCredentials(ICredentials credentials) {
            try {
                if (false == Credentials.IsValid(credentials)) {
                    throw new ArgumentException(Localization.AccountManager_NullCredentialsObj);
                }
                lock (_syncRoot) {
                    bool matchFound = false;
                    for (int i = 0; i < m_CredList.Count; i++) {
                        if (m_CredList[i].Equals(credentials, false)) {
                            matchFound = true;
                            m_CredList[i] = credentials;
                            m_CredList[i].lastused = true;
                        }
                        else {
                            m_CredList[i].lastused = false;
                        }
                    }

                    if (false == matchFound) {
                        credentials.lastused = true;
                        m_CredList.Add(credentials);
                    }

                    AccountDataStorage.UpdateCredentialsOnDisk(m_CredList);
                    m_date_last_updated = DateTime.Now;
                }
            }
            catch (System.Exception ex) {
                AuthenticationException appEx = new AuthenticationException(ex.Message, ex);
                Logger.Instance.Log(appEx, true);
                throw appEx;
            }
        }

        /// <summary>
        /// Removes only the first entry with this user and location, then rewrites the file and
        /// returns true. Returns false when nothing matches.
        /// </summary>
        public bool DeleteSavedCredentials(Uri location, string user) {
            try {
                if ((null == location) || (string.IsNullOrEmpty(user))) {
                    throw new ArgumentException(Localization.AccountManager_NullCredentialsObj);
                }
                lock (_syncRoot) {
                    if ((null != m_CredList) && (m_CredList.Count > 0)) {
                        for (int i = 0; i < m_CredList.Count; i++) {
                            if (
                                 (m_CredList[i].user.Equals(user, StringComparison.CurrentCulture))
                                &&
                                 (m_CredList[i].location == location)
                               ) {
                                   m_CredList.RemoveAt(i);
                                   AccountDataStorage.UpdateCredentialsOnDisk(m_CredList);
                                   m_date_last_updated = DateTime.Now;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                AuthenticationException appEx = new AuthenticationException(ex.Message, ex);
                Logger.Instance.Log(appEx, true);
                throw appEx;
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever the list was non-empty, even if no entry belonged to this user.
        /// The file is rewritten in that case too.
        /// </summary>
        public bool DeleteSavedCredentials(string user) {
            try {
                if (string.IsNullOrEmpty(user)) {
                    throw new ArgumentException(Localization.AccountManager_NullCredentialsObj);
                }
                lock(_syncRoot) {
                    if ((null != m_CredList) && (m_CredList.Count > 0)) {
                        // Walking backwards keeps RemoveAt from skipping the element that shifts
                        // into the freed index.
                        for (int i = m_CredList.Count - 1; i >= 0; i--) {
                            if (m_CredList[i].user.Equals(user, StringComparison.CurrentCulture)) {
                                m_CredList.RemoveAt(i); // Remove all the entries for this user id
                            }
                        }
                        AccountDataStorage.UpdateCredentialsOnDisk(m_CredList);
                        m_date_last_updated = DateTime.Now;
                        return true;
                    }
                }
            }
            catch (System.Exception ex) {
                AuthenticationException appEx = new AuthenticationException(ex.Message, ex);
                Logger.Instance.Log(appEx, true);
                throw appEx;
            }
            return false;
        }

        public LMUserData(string username) {
            try {
                this.m_date_created = DateTime.Now;
                this.m_user_provided_info = string.Empty;
                this.m_user_provided_name = string.Empty;
                this.m_user_name = username;
                // The storage method returns a List, so this cast succeeds. A missing file gives
                // an empty list.
                m_CredList = AccountDataStorage.RetrieveDataFromDisk(this) as List<ICredentials>;
            }
            catch (System.Exception ex) {
                AuthenticationException appEx = new AuthenticationException(ex.Message, ex);
                Logger.Instance.Log(appEx, true);
                throw appEx;
            }
        }
    }
#endif
}
