/*
 * Encrypts and decrypts credential strings with Windows DPAPI (ProtectedData) at current-user
 * scope, using the current Windows account name as extra entropy. It also saves and loads a list
 * of credentials as an XML file in the application data folder. UpdateCredentialsOnDisk encrypts
 * the username, password, proxy user, proxy password, mode and token of each credential and writes
 * them as base64 elements. RetrieveDataFromDisk reads them back, decrypting each one into the
 * credential it is building. Both the scope and the entropy come from the signed-in account, so
 * only that same Windows account can read the file back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;
using System.Security;
using System.Net;
using System.IO;
using System.Xml;

namespace Cyletec.Mugen.AccountManager
{
    static class Utilities
    {
        private static byte[] _get_additional_entropy()
        {
            // we know that there's going to be redundancy in the entropy, but we can't use that to our advantage
            // without knowing the internals of the ProtectData
            var _entropy = WindowsIdentity.GetCurrent().Name;
            return UnicodeEncoding.UTF8.GetBytes(_entropy);

        }
        /// <summary>
        /// Return encrypted string from a SecureString.
        /// </summary>
        ///<param name="str"> The SecureString to encrypt.</param>
        internal static Byte[] EncryptSecure(System.Security.SecureString str)
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // This has a side effect on the caller's SecureString: once made read-only, any
                // later AppendChar on it throws. A null str throws NullReferenceException here.
                if (!str.IsReadOnly())
                    str.MakeReadOnly();

                // The four bytes just before a BSTR pointer hold its length in bytes, not
                // characters, and the terminator is not counted. So "ab" gives stringLength 4 and
                // a buffer of 61 00 62 00 (UTF-16LE), which the Decrypt methods decode with
                // Encoding.Unicode.
                ptr = Marshal.SecureStringToBSTR(str);
                var stringLength = Marshal.ReadInt32(ptr, -4);
                var buffer = new byte[stringLength];
                for (int i = 0; i < stringLength; ++i)
                    buffer[i] = Marshal.ReadByte(ptr, i);
                // The plaintext copy is zeroed only after Protect returns, so it exists for as
                // long as the encryption takes. The finally block zeroes and frees the unmanaged
                // BSTR even if Protect throws.
                var data = ProtectedData.Protect(buffer, _get_additional_entropy(), DataProtectionScope.CurrentUser);
                for (int i = 0; i < buffer.Length; ++i)
                    buffer[i] = 0; // destroy temporary buffer
                return data;
            }
            finally
            {
                Marshal.ZeroFreeBSTR(ptr);
            }
        }

        /// <summary>
        /// Return encrypted string from a plain string.
        /// </summary>
        ///<param name="str"> The plain string to encrypt.</param>
        internal static Byte[] EncryptPlain(String str)
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // Follows the same BSTR byte-copy steps as EncryptSecure, so both methods produce
                // the same UTF-16LE layout and either Decrypt method can read their output.
                ptr = Marshal.StringToBSTR(str);
                var stringLength = Marshal.ReadInt32(ptr, -4);
                var buffer = new byte[stringLength];
                for (int i = 0; i < stringLength; ++i)
                    buffer[i] = Marshal.ReadByte(ptr, i);
                var data = ProtectedData.Protect(buffer, _get_additional_entropy(), DataProtectionScope.CurrentUser);
                for (int i = 0; i < buffer.Length; ++i)
                    buffer[i] = 0; // destroy temporary buffer
                return data;
            }
            finally
            {
                Marshal.ZeroFreeBSTR(ptr);
            }
        }

        /// <summary>
        /// Returns a decrypted plain string from an encrpyted string.
        /// </summary>
        ///<param name="crypted_str"> Encrpyted string to decrypt.</param>
        internal static String DecryptPlain(Byte[] crypted_str)
        {
            // Unprotect needs the same entropy and scope that Protect used. On another account or
            // on corrupted bytes it throws CryptographicException, which RetrieveDataFromDisk
            // catches.
            var data_array = ProtectedData.Unprotect(crypted_str, _get_additional_entropy(), System.Security.Cryptography.DataProtectionScope.CurrentUser);
            var char_array = System.Text.Encoding.Unicode.GetChars(data_array);
            return new String(char_array);
        }

        /// <summary>
        /// Returns a decrypted SecureString from an encrpyted string.
        /// </summary>
        ///<param name="crypted_str"> Encrpyted string to decrypt.</param>
        internal static SecureString DecryptSecure(Byte[] crypted_str)
        {

            // The decrypted bytes and decoded chars are both wiped after copying; the bytes are
            // wiped only once GetChars has already decoded them. The returned string is read-only,
            // so callers cannot append to it.
            var data_array = ProtectedData.Unprotect(crypted_str, _get_additional_entropy(), System.Security.Cryptography.DataProtectionScope.CurrentUser);
            var char_array = System.Text.Encoding.Unicode.GetChars(data_array);

            var safe_str = new SecureString();

            for (int i = 0; i < data_array.Length; ++i)
                data_array[i] = 0; // destroy decrypted data

            for (int i = 0; i < char_array.Length; ++i)
            {
                safe_str.AppendChar(char_array[i]);
                char_array[i] = '\0'; // destroy decrypted data
            }
            safe_str.MakeReadOnly();
            return safe_str;
        }

        /// <summary>
        /// Gets the windows identity used for encrytion.
        /// </summary>
        internal static WindowsIdentity WindowsIdentityBlob
        {
            get
            {
                return WindowsIdentity.GetCurrent();
            }
        }

        /// <summary>
        /// The windows user name used for encryption.
        /// </summary>
        internal static String WindowsUserNameString
        {
            get
            {
                return Environment.UserName;
            }
        }

        /// <summary>
        /// The windows domain name used for encrpytion.
        /// </summary>
        internal static String WindowsUserDomainNameString
        {
            get
            {
                return Environment.UserDomainName;
            }
        }

        /// <summary>
        /// A null argument is logged before ArgumentNullException is thrown.
        /// </summary>
        internal static String secureStringToUnsecure(SecureString secure)
        {
            string unsecure = null;
            if (secure == null)
            {
                var ex = new ArgumentNullException("secure");
                Logger.Instance.Log(ex.ToString(), ErrorLevel.Error, true);
                throw ex;
            }

            IntPtr ptr = IntPtr.Zero;

            try
            {
                // The unmanaged Unicode copy is zeroed and freed in finally. The returned managed
                // string keeps the plain text until it is collected.
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
                unsecure = Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
            return unsecure;
        }

        /// <summary>
        /// A null argument throws NullReferenceException at ToCharArray. Unlike DecryptSecure, the
        /// result is left writable.
        /// </summary>
        internal static SecureString unsecureStringToSecure(string unsecure)
        {
            SecureString secure = new SecureString();

            foreach (var c in unsecure.ToCharArray())
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        /// <summary>
        /// Loads the data from the following stream.
        /// </summary>
        /// <param name="rdr">Reader for the load process.</param>
        internal static void LoadFromStream(System.IO.BinaryReader rdr)
        {

            // Moves the reader past three blocks, each a 32-bit length followed by that many
            // bytes. ReadBytes returns fewer bytes if the stream ends early.
            var bytesU = rdr.ReadInt32();
            var bytesU_array = rdr.ReadBytes(bytesU);

            var bytesP = rdr.ReadInt32();
            var bytesP_array = rdr.ReadBytes(bytesP);

            var keepcache = rdr.ReadInt32();
            var bKeepCache = rdr.ReadBytes(keepcache);
        }
    }

    static class AccountDataStorage
    {
        /// <summary>
        /// These element names are shared by the writer and the reader, so renaming one makes files
        /// written earlier unreadable for that field.
        /// </summary>
        private static string _credentialListNode = "CredentialList";
        private static string _credentialNode = "ICredential";
        private static string _usernameNode = "username";
        private static string _proxyUserNode = "proxyUser";
        private static string _modeNode = "mode";
        private static string _passwdNode = "password";
        private static string _proxyPasswordNode = "proxyPassword";
        private static string _tokenNode = "token";
        private static string _locationNode = "Location";
        private static string _eulaNode = "EULA";
        private static string _versionNode = "Version";
        private static string _DateTimeNode = "DateTime";
        private static string _LastUsedNode = "LastUsed";
        private static string _KeepCacheNode = "KeepCache";
        private static string _LanguageNode = "Language";

        /// <summary>
        /// The filestorage location used to manage credentials.
        /// </summary>
        internal static string FileStorageLocation => Path.Combine(Utils.NDIApplicationDataFolder, "UserInfo.xml");

        /// <summary>
        /// Retrieves the information off the disk and sets up the internal list.
        /// </summary>
        /// <param name="userData">ILMUserData container from IUnityContainer.</param>
        internal static IList<ICredentials> RetrieveDataFromDisk(ILMUserData userData)
        {
            var credList = new List<ICredentials>();

            try
            {
                ICredentials cred = null;
                // With no file, the result is an empty list and nothing is logged.
                if (!File.Exists(FileStorageLocation)) return credList;

                // The reader sits inside the try, so it has already been disposed and the file
                // closed before either catch deletes it.
                using (var reader = System.Xml.XmlReader.Create(FileStorageLocation))
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement())
                        {
                            if (reader.LocalName.Equals(_credentialNode))
                            {
                                // cred stays null until an ICredential start element, so every
                                // field element must sit inside one. A new object is made for each
                                // credential, so list entries never share state.
                                cred = new Credentials(userData);
                            }
                            else if (reader.LocalName.Equals(_usernameNode))
                            {
                                // ReadString returns the element text. Malformed base64 makes
                                // FromBase64String throw FormatException, which neither catch
                                // below handles.
                                var username_array_64 = System.Convert.FromBase64String(reader.ReadString());
                                cred.user = Utilities.DecryptPlain(username_array_64);
                            }
                            else if (reader.LocalName.Equals(_proxyUserNode))
                            {
                                var proxyUser_array_64 = System.Convert.FromBase64String(reader.ReadString());
                                cred.ProxyUser = Utilities.DecryptPlain(proxyUser_array_64);
                            }
                            else if (reader.LocalName.Equals(_tokenNode))
                            {
                                var tokenNode_array_64 = System.Convert.FromBase64String(reader.ReadString());
                                // The decrypted text is passed to new Guid, so the stored token
                                // string must be in a GUID format; anything else throws
                                // FormatException.
                                cred.UpdateToken(new Guid(Utilities.DecryptPlain(tokenNode_array_64)), false);
                            }
                            else if (reader.LocalName.Equals(_passwdNode))
                            {
                                var passwd_array_64 = System.Convert.FromBase64String(reader.ReadString());
                                cred.password = Utilities.DecryptSecure(passwd_array_64);
                            }
                            else if (reader.LocalName.Equals(_proxyPasswordNode))
                            {
                                var proxyPasswd_array_64 = System.Convert.FromBase64String(reader.ReadString());
                                cred.ProxyPassword = Utilities.DecryptSecure(proxyPasswd_array_64);
                            }
                            else if (reader.LocalName.Equals(_modeNode))
                            {
                                var mode_array_64 = System.Convert.FromBase64String(reader.ReadString());

                                AuthenticationMode result_mode;
                                // TryParse leaves mode unchanged for unknown text instead of
                                // throwing. It also accepts numeric text such as "1".
                                if (Enum.TryParse(Utilities.DecryptPlain(mode_array_64), out result_mode))
                                    cred.mode = result_mode;
                            }
                            else if (reader.LocalName.Equals(_locationNode))
                            {
                                // Location is stored as plain text, not encrypted. An invalid URI
                                // throws UriFormatException.
                                cred.location = new Uri(reader.ReadString());
                            }
                            else if (reader.LocalName.Equals(_LastUsedNode))
                            {
                                // XmlConvert.ToBoolean accepts "true", "false", "1" and "0", which
                                // covers the "true"/"false" text that WriteValue(bool) produces.
                                cred.lastused = System.Xml.XmlConvert.ToBoolean(reader.ReadString());
                            }
                            else if (reader.LocalName.Equals(_KeepCacheNode))
                            {
                                cred.keep_cache = System.Xml.XmlConvert.ToBoolean(reader.ReadString());
                            }
                            else if (reader.LocalName.Equals(_LanguageNode))
                            {
                                string langstring = "";
                                System.Globalization.CultureInfo langcode;
                                // Any exception in this block, including CultureNotFoundException
                                // for an unknown name, is logged. The invariant culture is then
                                // used, whose Name is "", so cred.language becomes an empty
                                // string.
                                try
                                {
                                    langstring = reader.ReadString();
                                    langcode = new System.Globalization.CultureInfo(langstring);
                                }
                                catch
                                {
                                    if (langstring == null)
                                    {
                                        Logger.Instance.Log("Could not read language code from XML!", ErrorLevel.Warning, true);
                                        langstring = "";
                                    }
                                    Logger.Instance.Log($"'{langstring}' is not a valid language/culture code; defaulting to neutral!", ErrorLevel.Warning, true);
                                    // Fall back to the neutral culture
                                    langcode = new System.Globalization.CultureInfo("");
                                }
                                cred.language = langcode.Name;
                            }
                            else if (reader.LocalName.Equals(_eulaNode) || reader.LocalName.Equals(_versionNode))
                            {
                                // EULA, Version and DateTime add nothing to the credential;
                                // continue just moves on to the next node.
                                continue;
                            }
                            else if (reader.LocalName.Equals(_DateTimeNode))
                            {
                                continue;
                            }
                        }
                        else if (XmlNodeType.EndElement == reader.NodeType && _eulaNode.Equals(reader.Name))
                        {
                            continue;
                        }
                        else if (XmlNodeType.EndElement == reader.NodeType && _credentialNode.Equals(reader.Name))
                        {
                            credList.Add(cred);
                        }
                    }//end of while
                }//end of using
            }
            catch (System.Xml.XmlException e)
            {
                // On a parse or decryption error, the file is deleted so the next run starts
                // empty. The list still returns the credentials that were completed before the
                // error.
                if (File.Exists(FileStorageLocation))
                    File.Delete(FileStorageLocation);

                Logger.Instance.Log(Localization.AccountManager_XML_Parse_Error + Environment.NewLine + e.Message, ErrorLevel.Error, true);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                if (File.Exists(FileStorageLocation))
                    File.Delete(FileStorageLocation);

                Logger.Instance.Log("Failed decrypting UserInfo.xml" + Environment.NewLine + e.Message, ErrorLevel.Error, true);
            }//end of try/catch

            return credList;
        } // end of RetrieveDataFromDisk()

        /// <summary>
        /// Update the credentails when changes are made that need to be persisted.
        /// </summary>
        /// <param name="cred_list">List for updated credentials.</param>
        internal static void UpdateCredentialsOnDisk(IList<ICredentials> cred_list)
        {
            // A null list writes nothing and leaves any existing file as it is. An empty list
            // writes an empty CredentialList, which reads back as an empty list.
            if (cred_list == null) return;

            try
            {
                if (!File.Exists(FileStorageLocation))
                {
                    // The folder is created before XmlWriter.Create, which opens the file and
                    // overwrites any old content.
                    System.IO.Directory.CreateDirectory(Utils.NDIApplicationDataFolder);
                }

                // begin writing
                using (var writer = System.Xml.XmlWriter.Create(FileStorageLocation, new System.Xml.XmlWriterSettings() { Indent = true, NewLineOnAttributes = true }))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement(_credentialListNode);
                    foreach (var cred in cred_list)
                    {
                        writer.WriteStartElement(_credentialNode);

                        // All values are encrypted before this credential's elements are written.
                        // A null password, for example, throws in EncryptSecure, and that ends up
                        // as an AuthenticationException below.
                        var array_username = Utilities.EncryptPlain(cred.user);
                        var array_passwd = Utilities.EncryptSecure(cred.password);
                        var array_proxyUsername = Utilities.EncryptPlain(cred.ProxyUser);
                        var array_proxyPasswd = Utilities.EncryptSecure(cred.ProxyPassword);
                        var array_authmode = Utilities.EncryptPlain(cred.mode.ToString());
                        // The reader feeds this text to new Guid, so the token's string form must
                        // parse as a GUID.
                        var array_token = Utilities.EncryptPlain(cred.CurrentToken.ToString());

                        writer.WriteStartElement(_usernameNode);
                        // The reader matches elements by name, so the order in which these are
                        // written does not matter.
                        writer.WriteBase64(array_username, 0, array_username.Length);
                        writer.WriteEndElement();

                        writer.WriteStartElement(_passwdNode);
                        writer.WriteBase64(array_passwd, 0, array_passwd.Length);
                        writer.WriteEndElement();

                        writer.WriteStartElement(_proxyUserNode);
                        writer.WriteBase64(array_proxyUsername, 0, array_proxyUsername.Length);
                        writer.WriteEndElement();

                        writer.WriteStartElement(_proxyPasswordNode);
                        writer.WriteBase64(array_proxyPasswd, 0, array_proxyPasswd.Length);
                        writer.WriteEndElement();

                        writer.WriteStartElement(_modeNode);
                        writer.WriteBase64(array_authmode, 0, array_authmode.Length);
                        writer.WriteEndElement();

                        writer.WriteStartElement(_tokenNode);
                        writer.WriteBase64(array_token, 0, array_token.Length);
                        writer.WriteEndElement();

                        // Location is written as plain text; a null location throws here.
                        writer.WriteElementString(_locationNode, cred.location.ToString());

                        // Written as an empty element, which the reader skips.
                        writer.WriteStartElement(_eulaNode);
                        writer.WriteEndElement();
                        
                        writer.WriteStartElement(_LastUsedNode);
                        writer.WriteValue(cred.lastused);
                        writer.WriteEndElement();

                        writer.WriteStartElement(_KeepCacheNode);
                        writer.WriteValue(cred.keep_cache);
                        writer.WriteEndElement();

                        System.Globalization.CultureInfo newLang;
                        try
                        {
                            // A null or unknown language name throws. The catch then writes the
                            // invariant culture name "", which the reader turns back into the
                            // invariant culture.
                            newLang = new System.Globalization.CultureInfo(cred.language);
                        }
                        catch
                        {
                            Logger.Instance.Log($"'{cred.language}' is not a valid lanugage/culture code; defaulting to neutral!", ErrorLevel.Warning, true);
                            // Fall back to the neutral culture
                            newLang = new System.Globalization.CultureInfo("");
                        }
                        writer.WriteElementString(_LanguageNode, newLang.Name);

                        // end the current element
                        writer.WriteEndElement();
                    }//end foreach

                    // end the credential list
                    writer.WriteEndElement();
                    // Disposing the writer at the end of the using block flushes the document to
                    // disk.
                    writer.WriteEndDocument();

                }//end using
            }
            catch (Exception e)
            {
                // Any failure is logged and rethrown wrapped in AuthenticationException. If it
                // happens after XmlWriter.Create, the file keeps only what was written so far.
                var ex = new AuthenticationException(e.Message, e);
                Logger.Instance.Log(ex, true);
                throw ex;
            }//end try/catch

        }//end UpdateCredentialsOnDisk()
    }
}
