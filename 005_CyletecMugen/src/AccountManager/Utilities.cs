/*
 * Wraps Windows data protection for the credential store. Values are turned into their UTF-16
 * bytes and protected for the current user, with the account name as extra entropy. On the way out
 * they become a string or a SecureString again. Each Encrypt method must be paired with its
 * matching Decrypt method, since both sides depend on UTF-16 bytes and the same entropy. Small
 * helpers convert between SecureString and string, report the current Windows identity, and skip
 * three length-prefixed blocks in a binary stream.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Runtime.InteropServices;


namespace Cyletec.Mugen.AccountManager
{
    static class Utilities
    {
        /// <summary>
        /// Because the account name is mixed into the protection, data decrypts only when the same
        /// name is reported, in addition to the DPAPI current-user scope.
        /// </summary>
        private static byte[] _get_additional_entropy() {
            string entropy = WindowsIdentity.GetCurrent().Name;
            return Encoding.UTF8.GetBytes(entropy);
        }

        /// <summary>
        /// As a side effect, the caller's SecureString is made read-only, so nothing can be
        /// appended to it after saving.
        /// </summary>
        internal static byte[] EncryptSecure(SecureString str) {
            IntPtr bstr = IntPtr.Zero;
            byte[] return_buffer = null;
            try {
                if (!str.IsReadOnly()) {
                    str.MakeReadOnly();
                }
                bstr = Marshal.SecureStringToBSTR(str);
                // A BSTR stores its length in bytes in the four bytes just before the pointer. For
                // example, "abc" gives 6 bytes of UTF-16 data, without the terminator.
                int byteCount = Marshal.ReadInt32(bstr, -4);
                byte[] data = new byte[byteCount];

                for (int i = 0; i < byteCount; i++) {
                    data[i] = Marshal.ReadByte(bstr, i);
                }
                return_buffer = ProtectedData.Protect(data, _get_additional_entropy(), DataProtectionScope.CurrentUser);

                // The plaintext copy is zeroed once the protected copy exists.
                for (int i = 0; i < data.Length; i++) {
                    data[i] = 0;
                }
                return return_buffer;
            }
            finally {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }

        internal static byte[] EncryptPlain(string str) {
            IntPtr bstr = IntPtr.Zero;
            byte[] return_buffer = null;
            try {
                bstr = Marshal.StringToBSTR(str);
                int byteCount = Marshal.ReadInt32(bstr, -4);
                byte[] data = new byte[byteCount];
                for (int i = 0; i < byteCount; i++) {
                    data[i] = Marshal.ReadByte(bstr, i);
                }

                return_buffer = ProtectedData.Protect(data, _get_additional_entropy(), DataProtectionScope.CurrentUser);

                for (int i = 0; i < data.Length; i++) {
                    data[i] = 0;
                }
                return return_buffer;
            }
            finally {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }

        internal static string DecryptPlain(byte[] crypted_str) {
            byte[] str = ProtectedData.Unprotect(crypted_str, _get_additional_entropy(), DataProtectionScope.CurrentUser);

            // The bytes are decoded as UTF-16, matching the BSTR bytes that EncryptPlain
            // protected.
            return new string(Encoding.Unicode.GetChars(str));
        }

        internal static SecureString DecryptSecure(byte[] crypted_str) {
            byte[] b = ProtectedData.Unprotect(crypted_str, _get_additional_entropy(), DataProtectionScope.CurrentUser);

            char[] realOut = Encoding.Unicode.GetChars(b);

            SecureString ss = new SecureString();
            // Both plaintext buffers are cleared after their contents are copied into the
            // SecureString, which is returned read-only.
            for (int i = 0; i < b.Length; i++) {
                b[i] = 0;
            }
            for (int i = 0; i < realOut.Length; i++) {
                ss.AppendChar(realOut[i]);
                realOut[i] = '\0';
            }

            ss.MakeReadOnly();

            return ss;
        }

        internal static WindowsIdentity WindowsIdentityBlob {
            get { return WindowsIdentity.GetCurrent(); }
        }

        internal static string WindowsUserNameString {
            get { return Environment.UserName; }
        }

        internal static string WindowsUserDomainNameString {
            get { return Environment.UserDomainName; }
        }

        /// <summary>
        /// The result is an ordinary managed string. Only the unmanaged copy is zeroed in the
        /// finally block.
        /// </summary>
        internal static string secureStringToUnsecure(SecureString secure) {
            if (null == secure) {
                ArgumentNullException exc = new ArgumentNullException("secure");
                Logger.Instance.Log(exc.ToString(), ErrorLevel.ERROR_HIGH,true);
                throw exc;
            }

            string NullString_ = null;
            IntPtr init_ptr = IntPtr.Zero;
            try {//Workaround for ms quirk http://stackoverflow.com/questions/818704/how-to-convert-securestring-to-system-string
                init_ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
                NullString_ = Marshal.PtrToStringUni(init_ptr);
            }
            finally {
                Marshal.ZeroFreeGlobalAllocUnicode(init_ptr);
            }

            return NullString_;
        }

        /// <summary>
        /// The returned SecureString stays writable.
        /// </summary>
        internal static SecureString unsecureStringToSecure(string unsecure) {
            SecureString secure = new SecureString();
            foreach (char ch in unsecure.ToCharArray()) {
                secure.AppendChar(ch);
            }
            return secure;
        }

        /// <summary>
        /// Moves the reader past three blocks and discards them. Each block is a 32-bit length
        /// followed by that many bytes.
        /// </summary>
        internal static void LoadFromStream(BinaryReader rdr) {
            int cert_constraint_list_cnt = rdr.ReadInt32();
            rdr.ReadBytes(cert_constraint_list_cnt);
            int encryptedPassword = rdr.ReadInt32();
            rdr.ReadBytes(encryptedPassword);
            int encryptedtoken = rdr.ReadInt32();
            rdr.ReadBytes(encryptedtoken);
        }
    }
}
