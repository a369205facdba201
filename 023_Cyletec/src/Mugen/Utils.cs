using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Input;
using System.Xml.Linq;

namespace Cyletec.Mugen
{
    // Disable warnings about missing XML comments for public members; many are self-explanatory
#pragma warning disable 1591
    /// <summary>
    /// Utilities for setting and checking command line or client properties and helper methods for log file management in Beaver
    /// </summary>
    public static class Utils
    {
        public const string PublicKey = "<RSAKeyValue><Modulus>zHsgV4bgB2Zr240Dp2AqJujuollsXCVVeNSIcfL/k8VX+OjtfDISRVR8aA3l5iimt1CE9OakDtZ0yzj1Znv6m7vgrVX17VufgAFm5YSbjH9dnnJlqSeYx12/A7LuBDr/TtPjakdPPpGVvoLwrZ034vLiRXfIMauUJtm7pzvbcAU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Regular expression for verifying the format of Microsoft Windows network paths conforming to the generic naming convention: \\server\share...
        /// </summary>
        /// <remarks>The escaped slash symbol “\\” is by design to prevent the regular expression engine from assuming the “\” character being used to escape backslash ASCII code 0x5C itself.</remarks>
        public const string NETWORK_PATH_REGEX = @"^\\{2}[\w-]+(\\{1}(([\w-][\w-\s]*[\w-]+[$$]?)|([\w-][$$]?$)))+";

        /// <summary>
        /// The error returned by Windows when a write file operation fails due to disk space constraints.
        /// </summary>
        public const int OUT_OF_DISK_HRESULT = unchecked((int)0x80070070);

        /// <summary>
        /// The default file extension for installer packages downloaded from the configured Cyletec Digital Install server.
        /// </summary>
        public const string ZARF_FILE_EXTENSION = ".zarf";

        /// <summary>
        /// The folder in %appdata% that stores installer packages downloaded from the configured Cyletec Digital Install server.
        /// </summary>
        public const string ZARF_PERM_STORAGE_FOLDER = "zarf";

        /// <summary>
        /// The default version number for the Cyletec Digital Install in use.
        /// </summary>
        public const string DEFAULT_NDI_APPVERSION = "1.7.0.1";

        /// <summary>
        /// Token name that represents a %directory-variable% on the local client.
        /// </summary>
        public const string PathReplacementStringFormatter = "[NDIEnvPath_Len_{0}]";

        /// <summary>
        /// Token name that represents a %directory-variable% on the local client.
        /// </summary>
        public const string PathReplacementToken = "NDIEnvPath_Len";

        /// <summary>
        /// Wait time for swapping out resources or conducting a short file operation.
        /// </summary>
        public const int THREAD_WAIT_TIME = 500;

        /// <summary>
        /// How long to wait before giving up when attempting to write to recorder.xml.
        /// </summary>
        public const int RecorderHandleWaitTimeout = 15000; // milliseconds

        public static ClientSettings ClientSettings { get; set; }

        /// <summary>
        /// Determine the permanent download storage location, creating it if it does not already exist.
        /// </summary>
        /// <returns>The path to the permanent installer package storage location e.g. "C:\Users\Jane\AppData\Local\Cyletec\NDI\zarf\".</returns>
        public static string GetZarfPermanentStorage()
        {
            // Throws instead of returning a missing path, so callers never receive a storage
            // folder that could not be created.
            string path = Path.Combine(NDIApplicationDataFolder, ZARF_PERM_STORAGE_FOLDER);
            bool path_exists = true;
            if (!Directory.Exists(path)) { path_exists = SafeDirectoryCreate(path); }
            if (!path_exists) { throw new DirectoryNotFoundException(path); }
            return path;
        }

        /// <summary>
        /// Determine whether or not all NDI client permissions are enabled in the configured Client Permission bitmask.
        /// </summary>
        /// <returns>True if all ClientPermissionFlags items are enabled or if Client Permissions bitmask is set such that they are all enabled.  Otherwise, false.</returns>
        public static bool IsAllPermissionsGranted()
        {
            // A null settings object or an all-zero bitmask counts as no permissions granted.
            if (ClientSettings == null || ClientSettings.CP == 0)
            { return false; }
            return IsPermissionGranted(ClientSettings.CP, ClientPermissionFlags.All);
        }

        /// <summary>
        /// Determine whether or not the indicated permission is enabled in the configured Client Permission bitmask.
        /// </summary>
        /// <param name="permissionToCheck">The permission to check in the ClientPermissionFlags enumeration.</param>
        /// <returns>True if the indicated permission is enabled.  Otherwise, false.</returns>
        public static bool IsPermissionGranted(ClientPermissionFlags permissionToCheck)
        {
            // This is the only flag which is not associated with a cloud service token
            if (permissionToCheck == ClientPermissionFlags.LocalManifest)
            { return true; }

            // LocalManifest has already returned true above, so it is granted even when settings
            // are absent.
            if (ClientSettings == null || ClientSettings.CP == 0)
            { return false; }
            return IsPermissionGranted(ClientSettings.CP, permissionToCheck);
        }

        /// <summary>
        /// Determine whether or not the indicated permission is enabled.
        /// </summary>
        /// <param name="clientPermissions">The ClientPermissionFlags bitmask to compare with.</param>
        /// <param name="permissionToCheck">The permission to check in the ClientPermissionFlags enumeration.</param>
        /// <returns>True if the indicated permission is enabled.  Otherwise, false.</returns>
        public static bool IsPermissionGranted(ClientPermissionFlags clientPermissions, ClientPermissionFlags permissionToCheck)
        {
            // Every bit in permissionToCheck must be set, not just one of them. With
            // clientPermissions 0b0110, a check for 0b0010 is true but a check for 0b0011 is
            // false.
            return ((clientPermissions & permissionToCheck) == permissionToCheck);
        }

        /// <summary>
        /// Generate a properly formatted GUID from the first 16 bytes of a SHA1
        /// </summary>
        /// <param name="sha1Hash">40-byte SHA1 hash string (usually a product ID)</param>
        /// <returns>a 36-byte properly formatted GUID string</returns>
        /// <remarks>Inspired by Stack Overflow https://stackoverflow.com/a/7182311 </remarks>
        public static Guid GenerateGuidFromSha1(string sha1Hash)
        {
            if (string.IsNullOrEmpty(sha1Hash))
            {
                throw new ArgumentNullException("sha1Hash");
            }
            // Uses the UTF-8 bytes of the characters of the string, not the decoded hash value.
            // For a 40-character hex string, the GUID is built from the first 16 characters.
            byte[] sha1Bytes = Encoding.UTF8.GetBytes(sha1Hash);
            byte[] guidBytes = new byte[16];
            // Throws if the input encodes to fewer than 16 bytes, because Array.Copy needs 16
            // source bytes.
            Array.Copy(sha1Bytes, 0, guidBytes, 0, 16);
            // Forces the version nibble to 5 and the RFC 4122 variant bits, so the result looks
            // like a name-based GUID. The same input always gives the same GUID.
            guidBytes[6] = (byte)((guidBytes[6] & 0x0F) | 0x50);
            guidBytes[8] = (byte)((guidBytes[8] & 0x3F) | 0x80);
            return new Guid(guidBytes);
        }

        /// <summary>
        /// Determine if a keystroke produces characters that are valid in an environment name.
        /// </summary>
        /// <param name="key">The keystroke to validate.</param>
        /// <returns>True if every character produced by the keystroke is valid in an environment name.
        /// False if the keystroke cannot be converted or a character is not valid.</returns>
        public static bool IsValidEnvironmentNameChar(Key key)
        {
            KeyConverter converter = new KeyConverter();
            // ConvertToString can return null for keys that have no text form, and such keys are
            // treated as invalid.
            char[] validate = converter.ConvertToString(key)?.ToCharArray();
            if (validate == null)
            { return false; }
            // Letters and digits are allowed, except those in the OtherLetter category. '_', '-'
            // and '.' are also allowed. For example "Dev-1.a" passes, but a space or '/' fails.
            return validate.All(c => ((
                (char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter || !char.IsLetterOrDigit(c))
                && (c != '_' && c != '-' && c != '.'))
                ? false
                : true)
            );
        }

        /// <summary>
        /// Determine if an entire string that might be the name of an environment is valid or not
        /// </summary>
        /// <param name="name">The string to validate.</param>
        /// <returns>True if the string is an environment name, false if it is not.</returns>
        public static bool IsValidEnvironmentName(string name)
        {
            // Null, empty or whitespace-only names are rejected before the per-character check.
            // The character rule matches IsValidEnvironmentNameChar.
            if (string.IsNullOrWhiteSpace(name))
            { return false; }
            return name.All(c => ((
                (char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter || !char.IsLetterOrDigit(c))
                && (c != '_' && c != '-' && c != '.'))
                    ? false
                    : true)
            );
        }

        /// <summary>
        /// Generic token replacement in strings.
        /// </summary>
        /// <param name="data">The data to search for tokens to replace.</param>
        /// <param name="token">The token to find.</param>
        /// <param name="replacement">The token to search for and replace found instances of the token to find.</param>
        /// <returns>The data with the tokens replaced.</returns>
        public static string TokenReplacement(string data, string token, string replacement)
        {
            // Replaces repeatedly until no occurrence is left, so a token that a replacement pass
            // creates is replaced as well. A replacement that itself contains the token is
            // applied once.
            if (replacement != null && replacement.Contains(token))
            {
                return data.Replace(token, replacement);
            }
            while (data.Contains(token))
            {
                data = data.Replace(token, replacement);
            }

            return data;
        }

        private static string GetEntryTokenString()
        {
            byte[] publicKeyToken;

            // The token is read once and cached in entryToken. The lock keeps concurrent first
            // callers from reading the assembly twice.
            lock (tokenCheckLock)
                if (entryToken == null)
                {
                    try
                    {
                        // There is no entry assembly when running under some hosts, such as test
                        // runners, so the executing assembly is used instead.
                        Assembly asm = Assembly.GetEntryAssembly();
                        if (asm == null)
                        {
                            asm = Assembly.GetExecutingAssembly();
                        }

                        var copyright = Attribute.GetCustomAttribute(asm, typeof(AssemblyCompanyAttribute), false) as AssemblyCompanyAttribute;
                        // Only assemblies whose company attribute is exactly COMPANY_NAME,
                        // compared case-sensitively, get a token. Anything else is logged and
                        // rejected.
                        if (!copyright.Company.Equals(COMPANY_NAME, StringComparison.Ordinal))
                        {
                            Logger.Instance.Log("Unauthorized application.  Entry Assembly name: " + asm.GetName(), ErrorLevel.Error);
                            throw new MugenException("Unauthorized application.");
                        }
                        publicKeyToken = asm.GetName().GetPublicKeyToken();
                        entryToken = publicKeyToken;
                    }
                    catch (MugenException ex)
                    {
                        // Both failure paths surface as ApplicationException. The unauthorized
                        // case keeps its own message.
                        throw new ApplicationException(ex.Message, ex);
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException("Unable to read application assembly information.", ex);
                    }
                }

            // Converts the raw token bytes to a string only so it can be compared with
            // GetTokenStringFromAssembly, which uses the same conversion.
            return BitConverter.ToString(entryToken);
        }

        private static string GetTokenStringFromAssembly(Assembly asm)
        {
            if (asm == null)
            {
                // A null assembly or an unsigned one both produce an empty string.
                return string.Empty;
            }

            byte[] publicKeyToken = null;
            publicKeyToken = asm.GetName().GetPublicKeyToken();

            if (publicKeyToken != null)
            {
                return BitConverter.ToString(publicKeyToken);
            }

            return string.Empty;
        }

        #region Public Methods and Properties

        public static string UserName { get; set; }

        /// <summary>
        /// Get the version of the Client in use.
        /// </summary>
        public static string AppVersion
        {
            get
            {
                try
                {
                    Assembly asm = Assembly.GetEntryAssembly();
                    if (asm == null)
                    {
                        asm = Assembly.GetExecutingAssembly();
                    }

                    // FileVersion comes from the file's version resource, not the assembly
                    // version.
                    return FileVersionInfo.GetVersionInfo(asm.Location).FileVersion;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(ex);
                    // Any failure to read the version falls back to DEFAULT_NDI_APPVERSION instead
                    // of throwing.
                    return DEFAULT_NDI_APPVERSION;
                }
            }
        }

        public static ulong GetFolderSize(string directory)
        {
            // A null, empty or missing directory reports size 0 rather than throwing.
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return 0;
            }

            DirectoryInfo info = new DirectoryInfo(directory);

            return GetFolderSize(info);
        }

        public static ulong GetFolderSize(DirectoryInfo directory)
        {
            ulong size = 0;
            if (directory != null)
            {
                foreach (FileInfo file in directory.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    try
                    {
                        // A file can disappear between enumeration and reading its Length. Such
                        // files are skipped so the total still completes.
                        size += (ulong)file.Length;
                    }
                    catch (FileNotFoundException)
                    {
                    }
                    catch (DirectoryNotFoundException)
                    {
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// Verify that an assembly carries the same public key token as the running Client.
        /// </summary>
        /// <returns>True if the client is a valid NDI Client, false if it is not.</returns>
        public static bool IsValidNDIAssembly(Assembly asm)
        {
            if (asm == null)
            {
                return false;
            }

            string tokenString = GetTokenStringFromAssembly(asm);

            // This can throw ApplicationException if the entry assembly fails the company check.
            string entryString = GetEntryTokenString();

            // The two token strings must match exactly.
            if (tokenString.Equals(entryString, StringComparison.Ordinal))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Delimiter constant used for distinguishing two languages sent in a single string by the admin REST API (e.g. 3PT descriptions)
        /// </summary>
        public static string DualLanguage3PTDelimiter { get; set; }

        /// <summary>
        /// Take a string with two languages and return one based upon preferred culture.
        /// </summary>
        /// <param name="dualLanguageTextFrom3PT">A string with two languages usually returned by a response from the administrator REST API (e.g. 3PT descriptions)</param>
        /// <returns>The localized language string for the preferred culture's language.</returns>
        /// <remarks>Because only English and Japanese are supported, we only check for one of them.</remarks>
        public static string GetSingleLanguageStringFromDualDualLanguage(string dualLanguageTextFrom3PT)
        {
            string localizedTextFrom3PT = string.Empty;
            // Without a configured delimiter the text is returned unchanged.
            if (!string.IsNullOrEmpty(dualLanguageTextFrom3PT) && IsDualLanguage3PTDelimiterConfigured)
            {
                // RemoveEmptyEntries means a leading delimiter does not produce an empty first
                // language. For "Hello|こんにちは" with delimiter "|", the parts are ["Hello",
                // "こんにちは"].
                string[] descriptionLocalizations = dualLanguageTextFrom3PT.Split(new string[] { DualLanguage3PTDelimiter }, StringSplitOptions.RemoveEmptyEntries);
                // The second segment is used only for a "ja" or "jp" UI language when at least two
                // segments exist. Every other language gets the first segment.
                if (descriptionLocalizations.Length > 0 && descriptionLocalizations.Length > 1 && (IetfCurrentLanguageTag.Equals("jp", StringComparison.InvariantCultureIgnoreCase) || IetfCurrentLanguageTag.Equals("ja", StringComparison.InvariantCultureIgnoreCase)))
                {
                    localizedTextFrom3PT = descriptionLocalizations[1];
                }
                else if (descriptionLocalizations.Length > 0)
                {
                    localizedTextFrom3PT = descriptionLocalizations[0];
                }
            }

            // If the chosen segment is blank, the whole original string is returned instead.
            if (string.IsNullOrWhiteSpace(localizedTextFrom3PT))
            {
                return dualLanguageTextFrom3PT;
            }
            return localizedTextFrom3PT;
        }

        /// <summary>
        /// Determine if the 3PT dual language delimiter has been configured.
        /// </summary>
        public static bool IsDualLanguage3PTDelimiterConfigured { get { return !string.IsNullOrWhiteSpace(DualLanguage3PTDelimiter); } }

        private static string ietfCurrentTag = string.Empty;
        /// <summary>
        /// Retrieve the current IETF language tag.
        /// </summary>
        public static string IetfCurrentLanguageTag
        {
            get
            {
                // An empty value means "not set", so the current UI culture tag is read lazily on
                // first use, through the setter, which keeps the two-letter part.
                if (ietfCurrentTag == string.Empty)
                {
                    IetfCurrentLanguageTag = Thread.CurrentThread.CurrentUICulture.IetfLanguageTag;
                }
                return ietfCurrentTag;
            }
            set
            {
                // Values shorter than two characters after trimming clear the tag, so the next get
                // reads the UI culture again.
                if (string.IsNullOrWhiteSpace(value) || value.Trim().Length < 2)
                {
                    ietfCurrentTag = string.Empty;
                    return;
                }
                // Keeps only the two-letter language part. "ja-JP" becomes "ja".
                ietfCurrentTag = value.Trim().Substring(0, 2);
            }
        }

        public static StringBuilder GetRemoveHTMLTagsStringBuilder(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
            {
                return new StringBuilder();
            }

            const string lstItmPnt = "- ";
            const char newLine = '\n';
            const string lstEnd = "/ul";
            const string lst = "li";
            const string scr = "script";
            const string sty = "style";
            const string stp = "p";
            const string comment = "#comment";

            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);
            // Script, style and comment nodes are removed first so their text never reaches the
            // output.
            htmlDoc.DocumentNode.Descendants()
                              .Where(n => n.Name == scr || n.Name == sty || n.Name == comment)
                              .ToList()
                              .ForEach(n => n.Remove());
            StringBuilder sb = new StringBuilder();
            try
            {
                foreach (HtmlNode node in htmlDoc.DocumentNode.DescendantsAndSelf())
                {
                    // The length is captured before this node adds anything. The newline checks
                    // below therefore look at the text produced by earlier nodes.
                    int stringLength = sb.Length;

                    if (node.Name.Equals(lst))
                    {
                        // Indent list items by their nesting level within unordered lists
                        int totalNestingLevels = node.XPath.Select((c, i) => node.XPath.Substring(i)).Count(sub => sub.StartsWith(lstEnd));
                        string nestingIdent = new string(' ', totalNestingLevels * identDefaultSize);

                        // Start each list item on a new line
                        if (stringLength > 0 && sb[stringLength - 1] != newLine)
                        { sb.AppendLine(); }

                        sb.Append(nestingIdent).Append(lstItmPnt);
                    }

                    // Get rid of naked tags but keep descendents after discarding naked ones
                    if (!node.HasChildNodes)
                    {
                        // Don't add any text that is null or empty

                        string innerText = node.InnerText;
                        if (!string.IsNullOrEmpty(innerText))
                        {
                            // Decode any HTML entities
                            sb.Append(HttpUtility.HtmlDecode(innerText));
                        }
                    }

                    // Append a new line that we havent already appended
                    if (node.Name.Equals(stp, StringComparison.InvariantCulture) && stringLength > 0 && sb[stringLength - 1] != newLine)
                    { sb.AppendLine(); }

                }
            }
            catch (Exception ex)
            {
                // Any failure returns a fixed placeholder rather than partial text.
                Logger.Instance.Log(string.Format("Error removing HTML tags from text:\n input:{0}\n current string:{1}\n exception:{2}", html, sb.ToString(), ex.ToString()), ErrorLevel.Info);
                // Cleanup string builder resources
                sb.Clear();
                sb.Append("Description not available.");
            }

            return sb;
        }

        /// <summary>
        /// Take a string with HTML tags and return something that we should find inside the DOM
        /// </summary>
        /// <param name="html">The HTML string from which tags are to be removed.</param>
        /// <returns>string.Empty on empty input, appropriate output otherwise.</returns>
        public static string RemoveHTMLTags(string html)
        {
            return GetRemoveHTMLTagsStringBuilder(html).ToString();
        }

        /// <summary>
        /// Generate a memory stream from a string for interchange between methods that accept only Stream or string (not both).
        /// </summary>
        /// <param name="str">The string to turn into a memory stream.</param>
        /// <returns>The string encoded into a memory stream.</returns>
        /// <remarks>Don't forget IDisposable garbage collection arrangement when using this method's return values.</remarks>
        public static Stream GenerateStreamFromString(string str)
        {
            // The writer is not disposed, because disposing it would close the returned stream.
            // The position is reset to 0 so readers start at the beginning.
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(str);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Get the path to the Cyletec\NDI location in the user's local application data folder.
        /// </summary>
        public static string NDIApplicationDataFolder
        {
            get
            {
                // All three folders are under LocalApplicationData\<COMPANY_NAME>\NDI, so they
                // move together if COMPANY_NAME changes.
                return Path.Combine(
                    NDI.Utilities.SpecialFolders.Instance.LocalApplicationData,
                    COMPANY_NAME,
                    "NDI"
                );
            }
        }

        public static string NDIApplicationTempFolder
        {
            get
            {
                return Path.Combine(
                    NDI.Utilities.SpecialFolders.Instance.LocalApplicationData,
                    COMPANY_NAME,
                    "NDI",
                    "Temp"
                );
            }
        }

        public static string NDIApplicationUpdateFolder
        {
            get
            {
                return Path.Combine(
                    NDI.Utilities.SpecialFolders.Instance.LocalApplicationData,
                    COMPANY_NAME,
                    "NDI",
                    "Updates"
                );
            }
        }

        /// <summary>
        /// Get the absolute path to the running NDI Client's path on the user's system.
        /// </summary>
        public static string NDIEntryAssemblyLocation
        {
            get
            {
                // Unlike AppVersion, there is no fallback here when there is no entry assembly.
                return System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
        }

        /// <summary>
        /// Unlike other methods in Utils, this one will fail silently and log any recorder.xml failures to a different, named context.
        /// </summary>
        public static void SaveRecorderDataAndManifestInLog(Guid context)
        {
            // All errors are swallowed, so logging the state files never breaks the caller.
            try
            {
                string recorder = Path.Combine(NDIApplicationDataFolder, RECORDER_FILE);
                string manifest = Path.Combine(NDIApplicationDataFolder, MANIFEST_FILE);
                // Reads under the shared recorder wait handle, and can throw if the handle is not
                // obtained within RecorderHandleWaitTimeout.
                string recorderData = ReadRecorderData();
                string manifestData = string.Empty;
                if (File.Exists(recorder) && !string.IsNullOrEmpty(recorderData))
                {
                    lock (lastRecorderHash)
                    {
                        string hash = Utils.GetHashString(recorderData);
                        // Content is logged only when its MD5 differs from the last logged copy,
                        // so unchanged files do not flood the trace log.
                        if (!lastRecorderHash.Equals(hash))
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine("---------------------------------------------------------");
                            sb.AppendLine(" Saving Recorder.xml data:");
                            sb.AppendLine(recorderData);
                            sb.AppendLine("---------------------------------------------------------");
                            Logger.Instance.Log(sb.ToString(), context, null, ErrorLevel.Trace);
                            lastRecorderHash = hash;
                        }
                    }
                }
                if (File.Exists(manifest) && Utils.TryReadTextFile(manifest, out manifestData))
                {

                    lock (lastManifestHash)
                    {
                        string hash = Utils.GetHashString(manifestData);
                        if (!lastManifestHash.Equals(hash))
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine("---------------------------------------------------------");
                            sb.AppendLine(" Saving manifest.xml data:");
                            sb.AppendLine(manifestData);
                            sb.AppendLine("---------------------------------------------------------");
                            Logger.Instance.Log(sb.ToString(), context, null, ErrorLevel.Trace);
                            lastManifestHash = hash;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private static string lastRecorderHash = string.Empty;
        private static string lastManifestHash = string.Empty;

        /// <summary>
        /// Attempt to remove surrounding double-quotes from a string
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string StripQuotes(string input)
        {
            if (input == null)
            {
                return null;
            }
            // Returns the text inside a leading quoted section and drops everything after the
            // closing quote. "\"a b\" c" gives "a b". Input that does not start with a quote is
            // returned unchanged.
            return Regex.Replace(input, "^\"([^\"]*)\".*$", @"$1");
        }

        /// <summary>
        /// Match a path with embedded spaces
        /// </summary>
        /// <param name="input">The input path or other string containing at least one space</param>
        public static List<string> SplitStringBySpaces(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new List<string>();
            }

            //
            // A Description of the RegEx that is used to process the split chores
            //
            // (?<=                  # begin positive look-behind
            //   ^                   # start of line
            //   [^"]                # non-quote characters
            //   *                   # zero or more of these
            //   (?:                 # begin noncapturing group
            //      "                # a quote
            //      [^"]             # non-quote characters
            //      *                # zero or more of these
            //      "                # a quote
            //      [^"]             # non-quote characters
            //      *                # zero or more of these
            //   )                   # end noncapturing group
            //   *                   # zero or more repetitions of that noncapturing group
            // )                     # end positive look-behind
            //                       # match a space
            // (?=                   # begin positive look-ahead
            //   (?:                 # begin noncapturing group
            //     [^"]              # non-quote characters
            //     *                 # zero or more of these
            //     "                 # a quote
            //     [^"]              # non-quote characters
            //     *                 # zero or more of these
            //     "                 # a quote
            //     [^"]              # non-quote characters
            //     *                 # zero or more of these
            //   )                   # end anonymous group
            //   *                   # zero or more repetitions
            //   [^"]                # non-quote characters
            //   *                   # zero or more of these
            //   $                   # end of line
            // )                     # end positive look-ahead
            string[] parts = Regex.Split(input, @"(?<=^[^""]*(?:""[^""]*""[^""]*)*) (?=(?:[^""]*""[^""]*"")*[^""]*$)");
            if (parts == null || parts.Length == 0)
            {
                return new List<string>();
            }
            // Blank parts are dropped, so runs of spaces do not produce empty entries.
            return parts.ToList().Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
        }

        /// <summary>
        /// Split a command to be sent to the windows processor engine by the very first space.
        /// </summary>
        /// <param name="inputCommand">The command to process.</param>
        /// <param name="executable">The executable part of the command.</param>
        /// <param name="arguments">The arguments of the command.</param>
        /// <remarks>Although this could be done with a split regular expression, splitting the arguments from the command is not robust enough.</remarks>
        public static void SplitExecutableFromArgumentsInCommand(string inputCommand, out string executable, out string arguments)
        {
            executable = string.Empty;
            arguments = string.Empty;
            if (!string.IsNullOrEmpty(inputCommand))
            {
                List<string> parts = SplitStringBySpaces(inputCommand);
                if (parts != null && parts.Count > 0)
                {
                    executable = parts[0];
                    // Arguments keep the leading separator and the original spacing. "app.exe /s"
                    // gives executable "app.exe" and arguments " /s".
                    arguments = inputCommand.Remove(0, executable.Length);
                }
            }
        }

        /// <summary>
        /// Adds file attribute and access error checks/retries to aid in moving potentially locked files around
        /// </summary>
        /// <param name="source">The full path to the source file</param>
        /// <param name="destination">The full path to the destination file name</param>
        /// <param name="retries">The number of retries to attempt, between 1 second pauses</param>
        public static bool SafeFileMove(string source, string destination, int retries = 3)
        {
            // retries is the total number of attempts. The default of 3 means up to three tries
            // with a 1-second pause after each failure.
            bool hasMoved = false;
            while (retries > 0 && !hasMoved)
            {
                try
                {
                    // Clears any existing destination first, because File.Move fails if the target
                    // exists.
                    SafeFileDelete(destination, retries: 1);
                    File.Move(source, destination);
                    hasMoved = true;
                }
                catch (IOException ex) when (ex.HResult == OUT_OF_DISK_HRESULT)
                {
                    // Out of disk space stops immediately, since waiting will not free space.
                    break;
                }
                catch (IOException)
                {
                }
                catch (ArgumentException)
                {
                }
                catch (SecurityException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                if (!hasMoved)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
                retries--;
            }
            return hasMoved;
        }

        /// <summary>
        /// Adds file attribute and access error checks to aid in copying potentially locked files
        /// </summary>
        /// <param name="sourceFullFilePath">The full path to the source file</param>
        ///  <param name="destinationFullFilePath">The full path to the destination file name</param>
        /// <param name="overwrite">If the file already exists, overwrite = true overwrites the file</param>
        public static bool SafeFileCopy(string sourceFullFilePath, string destinationFullFilePath, bool overwrite = false)
        {
            bool copied = false;
            // A missing source or empty paths return false without throwing.
            if (string.IsNullOrEmpty(sourceFullFilePath) || string.IsNullOrEmpty(destinationFullFilePath) || !File.Exists(sourceFullFilePath))
            {
                return copied;
            }
            // An existing destination is left untouched unless overwrite is true.
            if (File.Exists(destinationFullFilePath) && !overwrite)
            {
                return copied;
            }
            try
            {
                // Creates the destination folder first, because File.Copy does not create folders.
                SafeDirectoryCreate(Path.GetDirectoryName(destinationFullFilePath));
                File.Copy(sourceFullFilePath, destinationFullFilePath, overwrite);
                copied = true;
            }
            catch (IOException ex)
            {
                Logger.Instance.Log(ex);
            }
            return copied;
        }

        /// <summary>
        /// Copies a text file while allowing other processes to share access to the source and destination files
        /// </summary>
        /// <param name="sourceFullFilePath">The full path to the source file</param>
        ///  <param name="destinationFullFilePath">The full path to the destination file name</param>
        ///  <param name="encoding">The encoding that the text file is formatted in</param>
        /// <param name="overwrite">If the file already exists, overwrite = true overwrites the file</param>
        public static bool SafeTextFileCopyInSharedMode(string sourceFullFilePath, string destinationFullFilePath, Encoding encoding, bool overwrite = false)
        {
            bool copied = false;
            if (string.IsNullOrEmpty(sourceFullFilePath) || string.IsNullOrEmpty(destinationFullFilePath) || !File.Exists(sourceFullFilePath))
            {
                return copied;
            }
            if (File.Exists(destinationFullFilePath) && !overwrite)
            {
                return copied;
            }
            try
            {
                SafeDirectoryCreate(Path.GetDirectoryName(destinationFullFilePath));
                string sourceText = string.Empty;
                // Reads with ReadWrite sharing, so copying works while another process has the
                // source open for writing.
                if (TryReadTextFileInSharedMode(sourceFullFilePath, encoding, out sourceText))
                {
                    copied = TryWriteTextFileInSharedMode(destinationFullFilePath, sourceText, encoding);
                }
            }
            catch (IOException ex)
            {
                Logger.Instance.Log(ex);
            }
            return copied;
        }

        public static bool TryWriteTextFileInSharedMode(string filename, string content, Encoding encoding)
        {
            bool success = false;
            try
            {
                // FileMode.Create truncates an existing file. FileShare.Read lets readers open the
                // file during the write.
                using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter sw = new StreamWriter(fs, encoding))
                    {
                        sw.Write(content);
                    }
                }
                success = true;
            }
            catch (IOException ex)
            {
                Logger.Instance.Log(ex);
            }
            return success;
        }

        public static bool TryReadTextFileInSharedMode(string filename, Encoding encoding, out string content)
        {
            bool success = false;
            content = string.Empty;
            // A missing file returns false with empty content, without logging.
            if (File.Exists(filename))
            {
                try
                {
                    // FileShare.ReadWrite allows reading while a writer holds the file open.
                    using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader sr = new StreamReader(fs, encoding))
                        {
                            content = sr.ReadToEnd();
                        }
                    }
                    success = true;
                }
                catch (IOException ex)
                {
                    Logger.Instance.Log(ex);
                }
            }
            return success;
        }

        /// <summary>
        /// Named, so every process using this name shares the same handle. It starts signaled with
        /// AutoReset, so each WaitOne admits one holder, and Set releases the next.
        /// </summary>
        public static EventWaitHandle RecorderDataFileWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset, "NDI_RECORDER_FILE_ACCESS_HANDLE");

        public static string ReadRecorderData()
        {
            string recorderPath = NDIApplicationDataFolder;
            string recorderFile = Path.Combine(recorderPath, RECORDER_FILE);

            string contents = string.Empty;
            if (!Directory.Exists(recorderPath))
            {
                Directory.CreateDirectory(recorderPath);
            }

            // Locking shared resources requires checking locks that we don't own
            bool lockWasRetrieved = false;
            try
            {
                 // Waits up to RecorderHandleWaitTimeout (15 s) before giving up with an
                 // exception.
                 lockWasRetrieved = RecorderDataFileWaitHandle.WaitOne(RecorderHandleWaitTimeout);
                if (!lockWasRetrieved)
                {
                    throw new MugenException("Recorder component unavailable.");
                }
                // A missing recorder file yields an empty string, not an error.
                TryReadTextFileInSharedMode(recorderFile, Encoding.UTF8, out contents);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex);
                throw;
            }
            finally
            {
                // Only signals if this call took the handle. Signalling without owning it would
                // let two holders in at once.
                if (lockWasRetrieved) { RecorderDataFileWaitHandle.Set(); }
            }

            return contents;
        }

        public static bool WriteRecorderData(string recorderData)
        {
            string recorderPath = NDIApplicationDataFolder;
            if (!Directory.Exists(recorderPath))
            {
                Directory.CreateDirectory(recorderPath);
            }
            string recorderFile = Path.Combine(recorderPath, RECORDER_FILE);

            bool success = false;

            // Locking shared resources requires checking locks that we don't own
            bool lockWasRetrieved = false;
            try
            {
                lockWasRetrieved = RecorderDataFileWaitHandle.WaitOne(RecorderHandleWaitTimeout);
                // Same acquire and release rule as ReadRecorderData; the file is written only
                // while the handle is held.
                if (!lockWasRetrieved)
                {
                    throw new MugenException("Recorder component unavailable.");
                }
                success = TryWriteTextFileInSharedMode(recorderFile, recorderData, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex);
                throw;
            }
            finally
            {
                if (lockWasRetrieved) { RecorderDataFileWaitHandle.Set(); }
            }

            return success;
        }

        public static bool WriteRecorderData(XDocument recorderData)
        {
            string recorderPath = NDIApplicationDataFolder;
            if (!Directory.Exists(recorderPath))
            {
                Directory.CreateDirectory(recorderPath);
            }
            string recorderFile = Path.Combine(recorderPath, RECORDER_FILE);


            bool success = false;

            // Locking shared resources requires checking locks that we don't own
            bool lockWasRetrieved = false;
            try
            {
                // Same handle protocol as the string overload. This overload writes the XDocument
                // directly and returns true only if Save completed.
                lockWasRetrieved = RecorderDataFileWaitHandle.WaitOne(RecorderHandleWaitTimeout);
                if (!lockWasRetrieved)
                {
                    throw new MugenException("Recorder component unavailable.");
                }

                using (FileStream fs = new FileStream(recorderFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        recorderData.Save(sw);
                    }
                }

                success = true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex);
                throw;
            }
            finally
            {
                if (lockWasRetrieved) { RecorderDataFileWaitHandle.Set(); }
            }

            return success;
        }

        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overwriteIfExists = false)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            // Subdirectories are listed before any copying, so directories created during the copy
            // are not revisited.
            DirectoryInfo[] dirs = dir.GetDirectories();
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(Cyletec.NDI.Utilities.Resources.Messages.Installer_SourceDirNotFound + sourceDirName);
            }
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string destFileName = Path.Combine(destDirName, file.Name);
                try
                {
                    // Existing files are kept unless overwriteIfExists is true. In that case the
                    // IOException is caught below and the file is skipped.
                    file.CopyTo(destFileName, overwriteIfExists);
                }
                catch (IOException driveOutOfSpace)
                when (driveOutOfSpace.HResult == OUT_OF_DISK_HRESULT) // Error returned by Windows when out of disk space
                {
                    // Running out of space aborts the whole copy, while other per-file failures
                    // are skipped.
                    throw;
                }
                catch (IOException)
                {
                    // Disk files being replaced may be checked by another process
                    continue;
                }
            }
            if (copySubDirs)
            {
                foreach (DirectoryInfo t in dirs)
                {
                    string temppath = Path.Combine(destDirName, t.Name);
                    // Recurses with the same flags, so nested directories follow the same
                    // overwrite rule.
                    DirectoryCopy(t.FullName, temppath, copySubDirs, overwriteIfExists);
                }
            }
        }

        public static string SizeConverter(ulong value)
        {
            string[] units = { Cyletec.NDI.Utilities.Resources.Messages.InstallerModel_UnitsBytes,
                              Cyletec.NDI.Utilities.Resources.Messages.InstallerModel_UnitsKilo,
                              Cyletec.NDI.Utilities.Resources.Messages.InstallerModel_UnitsMega,
                              Cyletec.NDI.Utilities.Resources.Messages.InstallerModel_UnitsGiga,
                              Cyletec.NDI.Utilities.Resources.Messages.InstallerModel_UnitsTera,
                              Cyletec.NDI.Utilities.Resources.Messages.InstallerModel_UnitsPeta,
                              Cyletec.NDI.Utilities.Resources.Messages.InstallerModel_UnitsExa,
                              Cyletec.NDI.Utilities.Resources.Messages.InstallerModel_UnitsZetta,
                              Cyletec.NDI.Utilities.Resources.Messages.InstallerModel_UnitsYotta};
            int unit = 0;
            decimal size = (decimal)value;
            // Moves up a unit when the value would round to at least 1 in the next unit. 1536
            // gives "1.5 KB". 600 gives "0.6 KB", because 600/1024 rounds to 1.
            while (Math.Round(size / 1024) >= 1)
            {
                size = (size / 1024);
                unit++;
            }
            return String.Format("{0:n1} {1}", size, units[unit]);
        }

        /// <summary>
        /// Read a file, retrying up to N times
        /// </summary>
        /// <param name="fileName">The file to attempt to read</param>
        /// <param name="content">the read content</param>
        /// <param name="retries">The number of retries to attempt</param>
        public static bool TryReadTextFileInSharedMode(string fileName, out string content, int retries = 3)
        {
            // retries is the total number of attempts, with a 1-second pause after each failure.
            bool success = false;
            content = string.Empty;
            while (retries > 0 && !success)
            {
                try
                {
                    byte[] source = null;
                    using (FileStream SourceStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        source = new byte[SourceStream.Length];
                        SourceStream.Read(source, 0, (int)SourceStream.Length);
                        SourceStream.Close();
                    }
                    // An empty file is treated as a failed read and is retried, so it never
                    // returns true with empty content.
                    if (source != null && source.Length > 0)
                    {
                        // Always decodes as UTF-8, whatever the file's encoding.
                        content = System.Text.Encoding.UTF8.GetString(source);
                        success = true;
                    }
                }
                catch (IOException)
                {
                    // Disk files being replaced may be checked by another process
                }
                catch (ArgumentException)
                {
                }
                catch (SecurityException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                if (!success)
                { Thread.Sleep(TimeSpan.FromSeconds(1)); }
                retries--;
            }
            return success;
        }

        /// <summary>
        /// Read a file, retrying up to N times.
        /// </summary>
        /// <param name="fileName">The file to attempt to read.</param>
        /// <param name="content">The read content resulting in the file.</param>
        /// <param name="retries">The number of retries to attempt.</param>
        /// <returns>True if the function was able to read the file, false if it could not.</returns>
        /// <remarks>Please see Utils.TryReadTextFileInSharedMode if you intend to write to the file later and concurrency is desired.</remarks>
        public static bool TryReadTextFile(string fileName, out string content, int retries = 3)
        {
            bool success = false;
            content = string.Empty;
            // Retries cover files that are briefly locked. The default of 3 allows about three
            // seconds in total.
            while (retries > 0 && !success)
            {
                try
                {
                    // Unlike the shared-mode read, an empty file counts as success here.
                    content = File.ReadAllText(fileName, System.Text.Encoding.UTF8);
                    success = true;
                }
                catch (IOException)
                {
                    // Disk files being replaced may be checked by another process
                }
                catch (ArgumentException)
                {
                }
                catch (SecurityException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                if (!success)
                { Thread.Sleep(TimeSpan.FromSeconds(1)); }
                retries--;
            }
            return success;
        }

        /// <summary>
        /// Save a file, retrying up to N times.
        /// </summary>
        /// <param name="fileName">The file to attempt to save.</param>
        /// <param name="content">The content associated with the file to save.</param>
        /// <param name="retries">The number of retries to attempt.</param>
        /// <returns>True if the function was able to save the file, false if it could not.</returns>
        public static bool TrySaveTextFile(string fileName, string content, int retries = 1)
        {
            // The default of 1 means a single attempt.
            bool success = false;
            while (retries > 0 && !success)
            {
                try
                {
                    File.WriteAllText(fileName, content, System.Text.Encoding.UTF8);
                    success = true;
                }
                catch (IOException ex) when (ex.HResult == OUT_OF_DISK_HRESULT)
                {
                    // Out of disk space returns false at once without waiting.
                    break;
                }
                catch (IOException)
                {
                }
                catch (ArgumentException)
                {
                }
                catch (SecurityException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
                if (!success)
                {
                    Thread.Sleep(THREAD_WAIT_TIME);
                }
                retries--;
            }
            return success;
        }

        public static byte[] GetHash(string inputString)
        {
            if (inputString == null)
            {
                throw new ArgumentNullException("inputString");
            }

            HashAlgorithm algorithm = MD5.Create();
            // MD5 is used only as a change fingerprint of UTF-8 text.
            return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        public static string GetHashString(string inputString)
        {
            if (inputString == null)
            {
                throw new ArgumentNullException("inputString");
            }

            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(inputString))
            {
                // Gives 32 uppercase hex characters, for example
                // "D41D8CD98F00B204E9800998ECF8427E".
                sb.Append(b.ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Safely delete a file, retrying up to N times after removing all file attributes.
        /// </summary>
        /// <param name="fileName">The file to attempt to delete.</param>
        /// <param name="retries">The number of retries to attempt.</param>
        /// <returns>True if the file was deleted, false if it was not.</returns>
        public static bool SafeFileDelete(string fileName, int retries = 1)
        {
            // A null, empty or missing path returns false, so "already gone" is not reported as
            // deleted.
            if (string.IsNullOrEmpty(fileName))
            { return false; }
            if (!File.Exists(fileName))
            { return false; }
            bool deleted = false;

            // The loop runs while retries >= 0, so retries = 1 allows up to two delete attempts,
            // 500 ms apart.
            while (retries >= 0)
            {
                try
                {
                    // Clears read-only and other attributes first, because File.Delete fails on
                    // read-only files.
                    File.SetAttributes(fileName, FileAttributes.Normal);
                }
                catch (Exception) { /* not handled */ }
                try
                {
                    File.Delete(fileName);
                    deleted = true;
                }
                catch (Exception)
                {
                    if (retries < 0) { break; }
                    --retries;
                    Thread.Sleep(THREAD_WAIT_TIME);
                    continue;
                }
                break;
            }
            return deleted;
        }

        /// <summary>
        /// Safely create a directory or recursively create a directory hierarchy using Directory.CreateDirectory
        /// </summary>
        /// <param name="path">The path to a directory to create, a network directory, or a rooted directory path including the drive letter.</param>
        public static bool SafeDirectoryCreate(string path)
        {
            bool created = false;
            if (!Directory.Exists(path))
            {
                try
                {
                    // Only rooted or UNC paths are created. A relative path returns false, so
                    // nothing is created relative to the working directory.
                    if (Path.IsPathRooted(path) || path.StartsWith("\\\\"))
                    {
                        Directory.CreateDirectory(path);
                        // Success is confirmed by checking that the folder now exists, not by
                        // CreateDirectory returning.
                        if (Directory.Exists(path))
                        {
                            created = true;
                        }
                    }
                }
                catch (Exception)
                {
                    //Gracefully fall through without logging since we may be forcibly trying this.
                }
            }
            else { created = true; }
            return created;
        }

        /// <summary>
        /// Safely delete a directory or recursively delete a directory and files within the directory, clearing out read-only attributes, then deleting the parent recursively.
        /// </summary>
        /// <param name="path">The path to a directory to delete, a network directory, or a rooted directory path including the drive letter.</param>
        public static bool SafeDirectoryDelete(string path)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                DirectoryInfo di = null;
                try
                {
                    di = new DirectoryInfo(path) { Attributes = FileAttributes.Normal };
                }
                catch (Exception)
                {
                    //Gracefully fall through without logging since we may be forcibly trying this.
                }

                if (di == null)
                {
                    return false;
                }
                // Clears attributes on every nested entry first, because read-only entries block
                // recursive deletion.
                foreach (FileSystemInfo fi in di.GetFileSystemInfos("*", SearchOption.AllDirectories))
                {
                    try
                    {
                        fi.Attributes = FileAttributes.Normal;
                    }
                    catch (Exception)
                    {
                        //Gracefully fall through without logging since we may be forcibly trying this.
                    }
                }
                var recursive = true;
                // Tries a recursive delete first, then a non-recursive one. A directory that is
                // already gone counts as deleted.
                for (uint i = 0; i < 2; ++i)
                {
                    try
                    {
                        try
                        {
                            di.Delete(recursive);
                        }
                        catch (DirectoryNotFoundException)
                        {
                        }
                        return true;
                    }
                    catch (Exception)
                    {
                        //Gracefully fall through without logging since we may be forcibly trying this.
                    }
                    recursive = false;
                }
            }
            // The final existence check decides the result when both delete attempts failed.
            if (Directory.Exists(path))
            { return false; }
            return true;
        }

        /// <summary>
        /// Checks to see if a directory contains NDI files or is empty, and if so deletes it.
        /// </summary>
        /// <param name="path">The path of the directory to process.</param>
        /// <returns>True if the directory is deleted, false if it is not, or the process to delete it could not determine if it completed successfully.</returns>
        /// <remarks>For now, we don't need to interrogate the reason why deletion checks failed, since this is "extra credit" in the App Installer process.</remarks>
        public static bool SafeDirectoryDeleteIfEmpty(string path, bool ignoreNDIFiles)
        {
            bool directoryCheckResult = false;
            bool isDeleted = false;
            // The directory is deleted only when the emptiness check itself succeeded and found it
            // empty.
            if (TryIsDirectoryEmpty(path, ignoreNDIFiles, out directoryCheckResult))
            {
                if (directoryCheckResult == true)
                { isDeleted = SafeDirectoryDelete(path); }
            }
            return isDeleted;
        }

        /// <summary>
        /// Check to see if a directory is empty.
        /// </summary>
        /// <param name="path">The path of the directory to evaluate.</param>
        /// <param name="ignoreNDIFiles">If true, files that end in .NDI will not count against the directory empty check.</param>
        /// <returns>True if the directory was checked for emptiness, false if it was not.</returns>
        /// <remarks>For now, we don't need to interrogate the reason why deletion checks failed, since this is "extra credit" in the App Installer process.</remarks>
        public static bool TryIsDirectoryEmpty(string path, bool ignoreNDIFiles, out bool directoryCheckResult)
        {
            directoryCheckResult = false;
            try
            {
                if (!Directory.Exists(path))
                { return false; }
                if (!ignoreNDIFiles)
                { directoryCheckResult = !Directory.EnumerateFileSystemEntries(path, @"*.*", SearchOption.AllDirectories).Where(f => File.Exists(f)).Any(); }
                else
                { directoryCheckResult = !Directory.EnumerateFileSystemEntries(path, @"*.*", SearchOption.AllDirectories).Where(f => (File.Exists(f) && !f.ToLowerInvariant().EndsWith(NDI_EXTENSION))).Any(); }
                return true;
            }
            catch (ArgumentException)
            {
                //Gracefully fall through without logging since we may be forcibly trying this.
            }
            catch (IOException)
            {
                //Gracefully fall through without logging since we may be forcibly trying this.
            }
            catch (System.Security.SecurityException)
            {
                //Gracefully fall through without logging since we may be forcibly trying this.
            }
            catch (UnauthorizedAccessException)
            {
                //Gracefully fall through without logging since we may be forcibly trying this.
            }
            // The return value says whether the check ran; the emptiness answer is in
            // directoryCheckResult.
            return false;
        }

        /// <summary>
        /// Determine if a remote directory is read-only by attempting to write a file to it.  
        /// This is a necessary workaround because Microsoft's filesystem security is notoriously slow when checking whether files are readonly if the Domain Controller is remote (i.e. a VPN connection).
        /// </summary>
        /// <param name="path">The path of the directory to check</param>
        /// <returns>True if the directory is read-only, false if the directory is writeable or does not exist.</returns>
        public static bool IsDirectoryReadOnly(string path)
        {
            try
            {
                // automatically normalizes the network path
                path = Path.GetFullPath(path);
                // A missing directory reports false (not read-only).
                if (!Directory.Exists(path)) { return false; }
                // Try creating a temp file in the folder
                using (FileStream fs = File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                }
                // Writeable
                return false;
            }
            catch (ArgumentException)
            {
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            // Any caught failure, including a bad path, reports the directory as read-only.
            return true;
        }

        public static bool IsStringMissing(string value)
        {
            // Whitespace-only strings count as missing.
            return (string.IsNullOrEmpty(value) || value.Trim() == string.Empty);
        }

        /// <summary>
        /// Converts a string into a SecureString type.
        /// </summary>
        /// <param name="unsecure">The string to be converted to a SecureString.</param>
        /// <returns>The string as a SecureString.</returns>
        public static SecureString UnsecureStringToSecure(string unsecure)
        {
            SecureString ss = new SecureString();
            if (!string.IsNullOrEmpty(unsecure))
            {
                foreach (char c in unsecure.ToCharArray())
                {
                    ss.AppendChar(c);
                }
            }
            return ss;
        }

        /// <summary>
        /// Test a URI to see if it is valid for the purposes of an http:// request or not.
        /// </summary>
        /// <param name="url">A URL string in the form of http://www.example.com to test for validity.</param>
        /// <returns>True if the URL is valid, false of it is not.</returns>
        public static bool IsUrlValid(string url)
        {
            bool isValid = false;
            try
            {
                // Only checks that the string parses as an absolute URI. Any scheme, not just
                // http, passes.
                if (!string.IsNullOrEmpty(url))
                {
                    Uri validUrl = new Uri(url);
                    isValid = true;
                }
            }
            catch (ArgumentNullException)
            {
                // No URL provided in call - not used for outcome.
            }
            catch (UriFormatException)
            {
                // URL provided is not a URL format - not used for outcome.
            }

            return isValid;
        }

        /// <summary>
        /// Converts a secure string.
        /// </summary>
        /// <param name="secure">The SecureString to be converted back to a string.</param>
        /// <returns></returns>
        public static string SecureStringToUnsecure(SecureString secure)
        {
            string unsecure = null;
            if (secure == null)
            {
                ArgumentNullException ex = new ArgumentNullException("secure");
                Logger.Instance.Log(ex.ToString(), ErrorLevel.Error);
                throw ex;
            }
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // The native copy is zeroed and freed in finally, even if the conversion throws.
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
        /// Check whether a filename is valid or not.
        /// </summary>
        /// <param name="filename">The filename to check.  A full file path will fail this check.</param>
        /// <returns>True if the filename is considered valid, falsle if it is not.</returns>
        /// <remarks>This is a quick-check, not a define-invalid.</remarks>
        public static bool IsFilenameValid(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename)) { return false; }
            // Path separators and the drive colon are rejected, so full paths fail this check.
            if (filename.IndexOfAny("<>:\"/\\|?*".ToCharArray()) != -1) { return false; }
            return true;
        }

        /// <summary>
        /// Check whether a directory could be used to store environment information.
        /// </summary>
        /// <param name="directory">The directory to check.</param>
        /// <param name="testCreateIfNotExist">If true, the directory will be created if it doesn't exist.</param>
        /// <returns>True if the directory can be used to store environment information, false if it does not.</returns>
        public static bool IsDirectoryValid(string directory, bool testCreateIfNotExist = false)
        {
            return IsEnvironmentPathValid(directory, string.Empty, testCreateIfNotExist);
        }

        /// <summary>
        /// Validate w/optionally create clean path to root and/or environment
        /// </summary>
        /// <param name="root">The root directory folder to use.  This includes %directory-variables% like %appdata%</param>
        /// <param name="envName">The environment name to determine validity using.</param>
        /// <param name="testCreateIfNotExist">If true, the environment directory will be created and then removed again.</param>
        /// <returns>True if the environment can be used, false if it cannot.</returns>
        public static bool IsEnvironmentPathValid(string root, string envName, bool testCreateIfNotExist = false)
        {
            Stack<string> createdParents = new Stack<string>();
            try
            {
                // Determine if root path is rooted
                if (!Path.IsPathRooted(root)) { return false; }
                root = root.Replace('/', '\\');
                bool isUnc = root.StartsWith(@"\\");
                root = root.Replace(@"\\", @"\");
                if (isUnc) { root = @"\" + root; }
                root = Path.GetFullPath(root);
                // With an empty envName the combined path is just the root, which is how
                // IsDirectoryValid reuses this method.
                string path = Path.Combine(root, envName);

                // Check for invalid path chars
                if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) { return false; }

                // A path that already exists is valid, and nothing is created.
                if (Directory.Exists(path)) { return true; }

                if (testCreateIfNotExist)
                {
                    var pathToRoot = root.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (!string.IsNullOrEmpty(envName))
                    {
                        pathToRoot.Add(envName);
                    }
                    string progressive = string.Empty;
                    foreach (var parent in pathToRoot)
                    {
                        if (string.IsNullOrEmpty(progressive))
                        {
                            progressive = (isUnc ? @"\\" : string.Empty) + parent;
                        }
                        else
                        {
                            progressive = progressive + @"\" + parent;
                        }

                        // Records only the levels that do not exist yet. The finally block removes
                        // them again, deepest first, because a stack pops in reverse order of
                        // pushing.
                        if (!Directory.Exists(progressive))
                        {
                            createdParents.Push(progressive);
                        }
                    }
                    // If creation succeeds the method returns true, but the created folders are
                    // still removed in finally.
                    Directory.CreateDirectory(path);
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
            finally
            {
                // Clean up our temp path additions in the case where testing only was performed and the volume exists
                while (createdParents.Count > 0)
                {
                    string directoryToDelete = createdParents.Pop();
                    try
                    {
                        if (Directory.Exists(directoryToDelete))
                        { Directory.Delete(directoryToDelete, true); }
                    }
                    catch (Exception)
                    {
                        // Silently ignore errors
                        ;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Double quote a path provided it contains whitespace and no quotes.
        /// </summary>
        /// <param name="path">The path to process.</param>
        /// <returns>The quoted path or path that was initially provided if it didn't need quotes.</returns>
        public static string QuotifyPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            path = path.Trim();
            // Input that already starts with a quote is returned as is.
            if (path.StartsWith(@"""")) { return path; }

            List<string> components = SplitStringBySpaces(path);
            if (components.Count == 1)
            {
                return path;
            }

            StringBuilder sb = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            bool noMoreQuote = false;

            for (int i = 0; i < components.Count; i++)
            {
                // An argument starting with "/" or "-", or a single leading backslash, ends the
                // path part. Everything after it is kept unquoted.
                if (components[i].StartsWith("/") || components[i].StartsWith("-"))
                {
                    noMoreQuote = true;
                }
                else if (components[i].StartsWith(@"\") && !components[i].StartsWith(@"\\"))
                {
                    noMoreQuote = true;
                }


                if (!noMoreQuote)
                {
                    if (sb.Length == 0)
                    {
                        sb.Append(components[i]);
                    }
                    else
                    {
                        sb.Append(" ").Append(components[i]);
                    }

                    // A file name with an extension ends the quoted part
                    int extensionIndex = components[i].IndexOf(".");
                    // A component with a dot and no backslash after it is taken as the file name,
                    // so the path part ends there.
                    if (extensionIndex > 0 && components[i].IndexOf(@"\", extensionIndex) == -1)
                    { noMoreQuote = true; }
                }
                else
                {
                    if (sb2.Length == 0)
                    {
                        sb2.Append(components[i]);
                    }
                    else
                    {
                        sb2.Append(" ").Append(components[i]);
                    }
                }
            }

            // Quotes only when the path part contains a space. "C:\Program Files\App\app.exe /s"
            // becomes "\"C:\Program Files\App\app.exe\" /s".
            if (sb.ToString().Contains(" "))
            {
                sb.Insert(0, '\"');
                sb.Insert(sb.Length, '\"');
                if (sb2.Length > 0)
                {
                    sb.Insert(sb.Length, ' ');
                }
                return sb.ToString() + sb2.ToString();
            }

            return path;
        }

        /// <summary>
        /// Convert wildcard expressions to absolute path names in a given path.
        /// </summary>
        /// <param name="path">The path to use as the base for wildcard processing.</param>
        /// <param name="file">A string that encodes one or more wildcard expressions or a string with no wildcards.</param>
        /// <param name="expandMacros">True to expand macros, false if macros will be expanded out at a later time.</param>
        /// <returns>A collection of expressions with zero or more wildcards expanded.</returns>
        public static string ExpandPaths(string path, string file, bool expandMacros = false)
        {
            try
            {
                // A string with no dot is treated as not a file pattern and is returned unchanged.
                if ((file.IndexOf('.') < 0)) { return file; }
                bool hasWildcard = false;
                if (file.Contains(@"*.") || file.Contains(@".*")) { hasWildcard = true; }

                string retValue = string.Empty;
                // Wildcards are left unexpanded unless expandMacros is set. In that case the
                // quoted combined path is returned instead.
                if (!hasWildcard || expandMacros)
                {
                    // Surrounding quotes are stripped before searching, and the search includes
                    // all subdirectories.
                    string[] files = Directory.GetFiles(path, file.Trim(new char[] { '"' }), SearchOption.AllDirectories);

                    if (files.Length > 0)
                    {
                        StringBuilder builder = new StringBuilder();
                        foreach (string str in files)
                        {
                            if (builder.Length > 0) { builder.Append(" "); }
                            // Each match is quoted if needed, and the matches are joined with
                            // single spaces.
                            builder.Append(QuotifyPath(str));
                        }
                        retValue = builder.ToString();
                    }
                    else
                    { retValue = file; }
                }
                else
                {
                    retValue = @"""" + Path.Combine(path, file) + @"""";
                }
                return retValue;
            }
            catch (ArgumentException)
            { /* Ignore silently */
            }
            catch (UnauthorizedAccessException)
            {
                /* Ignore silently */
            }
            catch (DirectoryNotFoundException)
            {
                /* Ignore silently */
            }
            catch (PathTooLongException)
            {
                /* Ignore silently */
            }
            catch (IOException)
            {
                /* Ignore silently */
            }
            catch (NotSupportedException)
            {
                /* Ignore silently */
            }
            // Any file system error returns the input unchanged.
            return file;
        }

        /// <summary>
        /// Determine whether or not a path is a valid HDD volume or HDD file or not.
        /// </summary>
        /// <param name="path">The path to test.</param>
        /// <returns>True if the path is exists and is valid and files and directories are supported, false if it is not.</returns>
        public static bool SafeHDDEntityExistCheck(string path)
        {
            if (string.IsNullOrEmpty(path)) { return false; }
            if (Directory.Exists(path)) { return true; }
            if (File.Exists(path)) { return true; }
            return false;
        }

        #endregion
        #region Public Fields

        public static string UnzipToken = "{mugen_unzip}";
        public static string MergeToken = "{mugen_merge}";
        public static string InstallDirToken = "{mugen_installdir}";
        public static string CacheDirToken = "{mugen_cachedir}";
        public static string ReleaseVersionToken = "{mugen_pkgversion}";
        public static string ReleaseInstallDirToken = "{mugen_pkginstalldir}";
        public static string RegistryUninstallToken = "{mugen_reguninstall";
        public static string DeleteFolderToken = "{mugen_deletefolder";
        public static string CurrentEnvToken = "{Mugen_EnvDir}";
        public static string NDIInstallDirToken = "{ndi-installdir}";
        public static string NDITempDirToken = "{ndi-tempdir}";
        public static string NDIUpdateDirToken = "{ndi-updatedir}";
        public static int WaitProcExit = 1000;
        #endregion
        private static byte[] entryToken = null;

        private static object tokenCheckLock = new object();

        private const string COMPANY_NAME = "Cyletec";

        public const string NDI_SETUP = "NDISetup.exe";
        public const string MANIFEST_FILE = "manifest.xml";
        public const string RECORDER_FILE = "recorder.xml";

        /// <summary>
        /// The path folder used by the local NDI Client for storing configuration files.
        /// </summary>
        public const string NDI_TRACKING_PATH = @".ndi\";

        /// <summary>
        /// The file extension for environment save files used in the local NDI Client.
        /// </summary>
        public const string NDI_EXTENSION = ".ndi";

        /// <summary>
        /// The prefix for files created and managed by the installer.
        /// </summary>
        public const string NDI_PREFIX = "_ndi_";
        private const int identDefaultSize = 3;
    }
}
