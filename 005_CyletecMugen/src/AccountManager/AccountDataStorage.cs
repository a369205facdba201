/*
 * Persists a list of saved credentials as one XML file in the application data folder and loads it
 * back. Writing builds a CredentialList root with one ICredential element per entry. The user,
 * password, proxy, mode and token values are protected with the Utilities helpers and
 * base64-encoded, while location, EULA, flags and language stay readable. Reading walks the same
 * elements with a forward-only reader, fills one credentials object at a time and adds it to the
 * list when its end tag closes. A file that fails to parse or decrypt is deleted, so the next load
 * starts empty.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Cyletec.Mugen.AccountManager
{
    static class AccountDataStorage
    {
        /// <summary>
        /// The reader and the writer below share these element names. Renaming one makes that field
        /// unreadable in files written earlier.
        /// </summary>
        private static string _credentialListNode   = "CredentialList";
        private static string _credentialNode       = "ICredential";
        private static string _usernameNode         = "username";
        private static string _proxyUserNode        = "proxyUser";
        private static string _modeNode             = "mode";
        private static string _passwdNode           = "password";
        private static string _proxyPasswordNode    = "proxyPassword";
        private static string _tokenNode            = "token";
        private static string _locationNode         = "Location";
        private static string _eulaNode             = "EULA";
        private static string _versionNode          = "Version";
        private static string _DateTimeNode         = "DateTime";
        private static string _LastUsedNode         = "LastUsed";
        private static string _KeepCacheNode        = "KeepCache";
        private static string _LanguageNode         = "Language";


        internal static string FileStorageLocation {
            get {
                // Recomputed on every access, so the reader and the writer always target the same
                // path under the shared folder.
                return Path.Combine(Utils.NDIApplicationDataFolder, "UserInfo.xml");
            }
        }
        
        /// <summary>
        /// Returns an empty list when the file is missing. Elements are matched by local name only,
        /// so the order of fields inside an ICredential does not matter. Each ICredential start tag
        /// must still come before its fields, and each EULA start tag before its Version and
        /// DateTime.
        /// </summary>
        internal static IList<ICredentials> RetrieveDataFromDisk(ILMUserData userData) {
            List<ICredentials> AvailableCredentials = new List<ICredentials>();

            try {
                ICredentials creds  = null;
                IEula eula          = null;

                if (!File.Exists(FileStorageLocation))
                    return AvailableCredentials;

                using (XmlReader rdr = XmlReader.Create(FileStorageLocation)) {
                    while (rdr.Read()) {
                        if(rdr.IsStartElement()) {
                            if (rdr.LocalName.Equals(_credentialNode)) {
                                // A new object starts at each ICredential start tag. Fields read
                                // afterwards go into it until its end tag adds it to the list.
                                creds = new Credentials(userData);
                            }
                            else if (rdr.LocalName.Equals(_usernameNode)) {
                                byte[] b = Convert.FromBase64String(rdr.ReadString());
                                creds.user = Utilities.DecryptPlain(b);
                            }
                            else if (rdr.LocalName.Equals(_proxyUserNode)) {
                                byte[] b = Convert.FromBase64String(rdr.ReadString());
                                creds.ProxyUser = Utilities.DecryptPlain(b);
                            }
                            else if(rdr.LocalName.Equals(_tokenNode)) {
                                byte[] b = Convert.FromBase64String(rdr.ReadString());
                                // Passing false keeps the token update from saving back to disk
                                // while the file is still being read. The token was stored as the
                                // Guid's string form, so the Guid constructor parses it back.
                                creds.UpdateToken(new Guid(Utilities.DecryptPlain(b)), false);
                            }
                            else if (rdr.LocalName.Equals(_passwdNode)) {
                                byte[] b = Convert.FromBase64String(rdr.ReadString());
                                creds.password = Utilities.DecryptSecure(b);
                            }
                            else if (rdr.LocalName.Equals(_proxyPasswordNode)) {
                                byte[] b = Convert.FromBase64String(rdr.ReadString());
                                creds.ProxyPassword = Utilities.DecryptSecure(b);
                            }
                            else if (rdr.LocalName.Equals(_modeNode)) {
                                byte[] bstr = Convert.FromBase64String(rdr.ReadString());
                                AuthenticationMode mode;
                                // A mode name that does not parse leaves the object's mode at its
                                // default instead of failing the load.
                                if (Enum.TryParse(Utilities.DecryptPlain(bstr), out mode)) {
                                    creds.mode = mode;
                                }
                                
                            }
                            else if (rdr.LocalName.Equals(_locationNode)) {
                                // The location is stored in clear text. A string that is not an
                                // absolute URI throws here, and this method does not catch that
                                // exception.
                                Uri loc = new Uri(rdr.ReadString());
                                creds.location = loc;
                            }
                            else if (rdr.LocalName.Equals(_LastUsedNode)) {
                                // The writer stored these flags with WriteValue, which produces
                                // the XML boolean text that this conversion reads.
                                creds.lastused = XmlConvert.ToBoolean(rdr.ReadString());
                            }
                            else if (rdr.LocalName.Equals(_KeepCacheNode)) {
                                creds.keep_cache = XmlConvert.ToBoolean(rdr.ReadString());
                            }
                            else if (rdr.LocalName.Equals(_LanguageNode)) {
                                string read_lang_code = "";
                                CultureInfo lang_info;
                                // An unknown culture name falls back to the invariant culture, so
                                // the stored value always ends up as a culture's canonical name.
                                // For example, a stored "en-us" comes back as "en-US".
                                try {
                                    read_lang_code = rdr.ReadString();
                                    lang_info = new CultureInfo(read_lang_code);
                                }
                                catch {
                                    if (read_lang_code == null) {
                                        Logger.Instance.Log("Could not read language code from XML!", ErrorLevel.ERROR_LOW, true);
                                        read_lang_code = "";
                                    }
                                    Logger.Instance.Log(
                                        string.Format("'{0}' is not a valid language/culture code; defaulting to neutral!", read_lang_code), 
                                        ErrorLevel.ERROR_LOW,
                                        true
                                        );
                                    lang_info = new CultureInfo("");
                                }
                                creds.language = lang_info.Name;
                            }
                            else if (rdr.LocalName.Equals(_eulaNode)) {
                                // The EULA object is kept separately and is attached to the
                                // current credentials only when the EULA end tag is reached.
                                eula = new Eula();
                            }
                            else if (rdr.LocalName.Equals(_versionNode)) {
                                eula.version = rdr.ReadString();
                            }
                            else if (rdr.LocalName.Equals(_DateTimeNode)) {
                                // The date was written with ToBinary, which keeps the
                                // DateTimeKind. For example, DateTime.MinValue with unspecified
                                // kind is stored as 0 and read back unchanged.
                                eula.date_accepted = DateTime.FromBinary(Convert.ToInt64(rdr.ReadString()));
                            }
                         }
                        else if(XmlNodeType.EndElement == rdr.NodeType && _eulaNode.Equals(rdr.Name)) {
                            creds.accepted_eula = eula;
                        }
                        else if (XmlNodeType.EndElement == rdr.NodeType && _credentialNode.Equals(rdr.Name)) {
                            AvailableCredentials.Add(creds);
                        }
                    }
                }
            }
            catch (System.Xml.XmlException ex) {
                if (File.Exists(FileStorageLocation)) {
                    File.Delete(FileStorageLocation);
                }
                Logger.Instance.Log(Localization.AccountManager_XML_Parse_Error + Environment.NewLine + ex.Message, ErrorLevel.ERROR_HIGH, true);
            }
            catch (System.Security.Cryptography.CryptographicException ex) {
                if (File.Exists(FileStorageLocation)) {
                    File.Delete(FileStorageLocation);
                }
                Logger.Instance.Log("Failed decrypting UserInfo.xml" + Environment.NewLine + ex.Message, ErrorLevel.ERROR_HIGH, true);
            }

            return AvailableCredentials;
        }

        /// <summary>
        /// A null list is ignored. Every call rewrites the whole file from the list, so any entry
        /// missing from the list is dropped from disk.
        /// </summary>
        internal static void UpdateCredentialsOnDisk(IList<ICredentials> cred_list) {
            if (null == cred_list)
                return;

            try {
                // The folder must exist before XmlWriter.Create can open the file inside it.
                if (!File.Exists(FileStorageLocation)) {
                    System.IO.Directory.CreateDirectory(Utils.NDIApplicationDataFolder);
                }

                // XmlWriter.Create replaces an existing file, and the document is written out when
                // the writer is disposed at the end of this block.
                using (XmlWriter xw = XmlWriter.Create(FileStorageLocation)) {

                    xw.WriteStartDocument();
                    xw.WriteStartElement(_credentialListNode);

                    foreach (ICredentials c in cred_list) { 
                        xw.WriteStartElement(_credentialNode);

                        byte[] encryptedUserName    = Utilities.EncryptPlain(c.user);
                        byte[] encryptedPassword    = Utilities.EncryptSecure(c.password);
                        byte[] encryptedProxyUser   = Utilities.EncryptPlain(c.ProxyUser);
                        byte[] encryptedProxyPwd    = Utilities.EncryptSecure(c.ProxyPassword);
                        // Mode and token are stored through their string forms, which the load
                        // side reads back with Enum.TryParse and the Guid constructor.
                        byte[] encryptedMode        = Utilities.EncryptPlain(c.mode.ToString());
                        byte[] encryptedToken       = Utilities.EncryptPlain(c.CurrentToken.ToString());


                        xw.WriteStartElement(_usernameNode);
                        xw.WriteBase64(encryptedUserName, 0, encryptedUserName.Length);
                        xw.WriteEndElement();

                        xw.WriteStartElement(_passwdNode);
                        xw.WriteBase64(encryptedPassword, 0, encryptedPassword.Length);
                        xw.WriteEndElement();

                        xw.WriteStartElement(_proxyUserNode);
                        xw.WriteBase64(encryptedProxyUser, 0, encryptedProxyUser.Length);
                        xw.WriteEndElement();

                        xw.WriteStartElement(_proxyPasswordNode);
                        xw.WriteBase64(encryptedProxyPwd, 0, encryptedProxyPwd.Length);
                        xw.WriteEndElement();

                        xw.WriteStartElement(_modeNode);
                        xw.WriteBase64(encryptedMode, 0, encryptedMode.Length);
                        xw.WriteEndElement();

                        xw.WriteStartElement(_tokenNode);
                        xw.WriteBase64(encryptedToken, 0, encryptedToken.Length);
                        xw.WriteEndElement();

                        // The location is written unprotected, matching the plain Uri parse on
                        // load.
                        xw.WriteElementString(_locationNode, c.location.ToString());

                        xw.WriteStartElement(_eulaNode);
                        xw.WriteElementString(_versionNode, c.accepted_eula.version);
                        // ToBinary is used instead of a text date so that the kind round-trips
                        // through FromBinary on load.
                        xw.WriteElementString(_DateTimeNode, c.accepted_eula.date_accepted.ToBinary().ToString());
                        xw.WriteEndElement();

                        xw.WriteStartElement(_LastUsedNode);
                        xw.WriteValue(c.lastused);
                        xw.WriteEndElement();

                        xw.WriteStartElement(_KeepCacheNode);
                        xw.WriteValue(c.keep_cache);
                        xw.WriteEndElement();
                        
                        // The language is normalized to a culture name before writing, with the
                        // same invariant fallback as on load, so loading does not normally reach
                        // its fallback.
                        CultureInfo lang_info;
                        try {
                            lang_info = new CultureInfo(c.language);
                        }
                        catch {
                            Logger.Instance.Log(
                                string.Format("'{0}' is not a valid lanugage/culture code; defaulting to neutral!", c.language), 
                                ErrorLevel.ERROR_LOW,
                                true
                                );
                            lang_info = new CultureInfo("");
                        }
                        xw.WriteElementString(_LanguageNode, lang_info.Name);

                        xw.WriteEndElement();
                    }

                    xw.WriteEndElement();
                    xw.WriteEndDocument();
                }

            }
            catch (System.Exception ex) {
                AuthenticationException appEx = new AuthenticationException(ex.Message, ex);
                Logger.Instance.Log(appEx, true);
                throw appEx;
            }
        }
    }
}
