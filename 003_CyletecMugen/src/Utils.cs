using HtmlAgilityPack;
using Microsoft.Win32;
using Cyletec.Mugen;
using Cyletec.NDI.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.XPath;
using Resources = Cyletec.NDI.App.Utilities.Resources;

namespace Cyletec.Mugen
{
    /// <summary>
    /// All members are static, so the settings, delimiter and caches below are shared by every
    /// caller in the process; the cached entry-assembly token is never cleared once set, and only
    /// the IetfCurrentLanguageTag setter can reset the language cache.
    /// </summary>
    public static class Utils
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Client settings structure.
        /// </summary>
        /// <returns>Client settings structure.</returns>
        public static Cyletec.NDI.Utilities.ClientSettings ClientSettings { get; set; }

        #endregion Properties

        #region Mugen Handling

        /// <summary>
        /// Compared with IOException.HResult in SafeFileMove, TrySaveTextFile and DirectoryCopy; a
        /// match ends retrying there, or is rethrown, instead of being treated as a passing
        /// failure.
        /// </summary>
        public const int OUT_OF_DISK_HRESULT = -2147024784;
        public const string ZARF_FILE_EXTENSION = ".zarf";
        /// <summary>
        /// Folder name that GetZarfPermanentStorage appends to NDIApplicationDataFolder.
        /// </summary>
        public const string ZARF_PERM_STORAGE_FOLDER = "zarf";
        /// <summary>
        /// Returned by AppVersion when reading the file version of the entry assembly throws.
        /// </summary>
        public const string DEFAULT_NDI_APPVERSION = "1.7.0.1";

        #region Replacement string formatters

        /// <summary>
        /// Composite format whose {0} receives a length:
        /// string.Format(PathReplacementStringFormatter, 12) gives "[NDIEnvPath_Len_12]", and
        /// PathReplacementToken below is the bracketed text without the underscore and number.
        /// </summary>
        public const string PathReplacementStringFormatter = "[NDIEnvPath_Len_{0}]";

        public const string NDI_SETUP = "NDISetup.exe";
        public const string MANIFEST_FILE = "manifest.xml";
        public const string RECORDER_FILE = "recorder.xml";

        /// <summary>
        /// When changing this constant, update the author name in all AssemblyInfo.cs files!
        /// </summary>
        private const string COMPANY_NAME = "Cyletec";
        /// <summary>
        /// Number of spaces per nested &lt;ul&gt; level when GetRemoveHTMLTagsStringBuilder indents
        /// list items.
        /// </summary>
        private const int identDefaultSize = 3;
        public const string NDI_TRACKING_PATH = @".ndi\";
        /// <summary>
        /// When ignoreNDIFiles is true, TryGetFilesInFolder leaves out names ending in this
        /// extension, compared in any letter case.
        /// </summary>
        public const string NDI_EXTENSION = ".ndi";
        public const string NDI_PREFIX = "_ndi_";
        public const string PathReplacementToken = "NDIEnvPath_Len";

        #endregion Replacement string formatters

        /// <summary>
        /// Pause in milliseconds after failed attempts in TrySaveTextFile and SafeFileDelete.
        /// </summary>
        public const int THREAD_WAIT_TIME = 500;

        /// <summary>
        /// Backing field for IetfCurrentLanguageTag; the empty string means no tag has been cached
        /// yet.
        /// </summary>
        private static string ietfCurrentTag = string.Empty;

        /// <summary>
        /// Returns the storage folder path and creates it on demand. Every call re-checks
        /// existence, so a folder deleted between calls is recreated. SafeDirectoryCreate swallows
        /// its own errors, so a failed creation surfaces only as the DirectoryNotFoundException
        /// below, which carries the path as its message.
        /// </summary>
        public static string GetZarfPermanentStorage()
        {
            var permStorage = Path.Combine(NDIApplicationDataFolder, Utils.ZARF_PERM_STORAGE_FOLDER);
            var folderCreateSuccess = true;
            if (!Directory.Exists(permStorage))
            {
                folderCreateSuccess = Utils.SafeDirectoryCreate(permStorage);
            }

            if (!folderCreateSuccess)
            {
                throw new DirectoryNotFoundException(permStorage);
            }

            return permStorage;
        }

        /// <summary>
        /// True only when ClientSettings holds every bit of ClientPermissionFlags.All; missing
        /// settings or an empty flag set return false before the bit test.
        /// </summary>
        public static bool IsAllPermissionsGranted()
        {
            if (ClientSettings == null || ClientSettings.CP == ClientPermissionFlags.None)
            {
                return false;
            }

            return IsPermissionGranted(ClientSettings.CP, ClientPermissionFlags.All);
        }

        public static bool IsPermissionGranted(ClientPermissionFlags permissionToCheck)
        {
            // ALL_NDI_USERS is granted unconditionally, even when ClientSettings is null, which is
            // why it is tested before the settings guard.
            if (permissionToCheck == ClientPermissionFlags.ALL_NDI_USERS)
            {
                return true;
            }

            if (ClientSettings == null || ClientSettings.CP == ClientPermissionFlags.None)
            {
                return false;
            }

            return IsPermissionGranted(ClientSettings.CP, permissionToCheck);
        }

        /// <summary>
        /// Subset test: every bit of permissionToCheck must also be set in clientPermissions. With
        /// A|B granted, checking A gives true, while checking A|C gives false because C is missing.
        /// Checking None (zero) is true for any client flags.
        /// </summary>
        public static bool IsPermissionGranted(ClientPermissionFlags clientPermissions, ClientPermissionFlags permissionToCheck)
        {
            return ((clientPermissions & permissionToCheck) == permissionToCheck);
        }

        /// <summary>
        /// Builds the Guid from the text of the hash, not from decoded bytes: the string's UTF-8
        /// bytes are taken and only the first 16 are kept, so for a hex digest the result depends
        /// only on its first 16 characters. Input shorter than 16 bytes makes Array.Copy throw
        /// ArgumentException. The same string always yields the same Guid.
        /// </summary>
        public static Guid GenerateGuidFromSha1(string sha1Hash)
        {
            if (string.IsNullOrEmpty(sha1Hash))
            {
                throw new ArgumentNullException("sha1Hash");
            }

            byte[] guid = Encoding.UTF8.GetBytes(sha1Hash);
            byte[] tempGuid = new byte[16];
            Array.Copy(guid, 0, tempGuid, 0, 16);

            // Overwrites the upper four bits of byte 6 with 5 and the upper two bits of byte 8
            // with binary 10; the other 122 bits come straight from the input bytes.
            tempGuid[6] = (byte)((tempGuid[6] & 0x0f) | 0x50);
            tempGuid[8] = (byte)((tempGuid[8] & 0x3f) | 0x80);

            return new Guid(tempGuid);
        }

        /// <summary>
        /// Checks a single key press: KeyConverter turns the key into its name string, and every
        /// character of that string must pass the same rule as IsValidEnvironmentName. A null name
        /// is rejected.
        /// </summary>
        public static bool IsValidEnvironmentNameChar(Key key)
        {
            var typer = new KeyConverter();
            var enteredText = typer.ConvertToString(key)?.ToCharArray(); //NOTE: Macro keys are not supported ATM

            if (enteredText == null)
            {
                return false;
            }

            return enteredText.All(c =>
                        //Category OtherLetter => Arabic,Hebrew,Asian.
                        (Char.IsLetterOrDigit(c) && Char.GetUnicodeCategory(c) != UnicodeCategory.OtherLetter)
                        || c == '_' || c == '-' || c == '.'
                        );
        }

        /// <summary>
        /// Accepts letters and digits outside the OtherLetter category, plus '_', '-' and '.'.
        /// "env_1.2" passes; "my env" fails on the space; accented Latin letters pass because they
        /// are upper- or lowercase letters, not OtherLetter. Null, empty or whitespace-only names
        /// fail before the character check.
        /// </summary>
        public static bool IsValidEnvironmentName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            return name.All(c =>
                        //Category OtherLetter => Arabic,Hebrew,Asian.
                        (Char.IsLetterOrDigit(c) && Char.GetUnicodeCategory(c) != UnicodeCategory.OtherLetter)
                        || c == '_' || c == '-' || c == '.'
                        );
        }

        /// <summary>
        /// Replaces the token repeatedly until none is left, so occurrences created by an earlier
        /// replacement are also replaced. A replacement that itself contains the token is applied
        /// once. A null data or an empty token throws.
        /// </summary>
        public static string TokenReplacement(string data, string token, string replacement)
        {
            // If the replacement contains the token, every pass would put the token back and the
            // loop below would never end, so a single pass is done instead.
            if (replacement != null && replacement.Contains(token))
                return data.Replace(token, replacement);
            // Example: data "aab", token "ab", replacement "b": the first pass gives "ab", which
            // again contains the token, and the second gives "b". A null replacement removes each
            // occurrence.
            while (data.Contains(token))
                data = data.Replace(token, replacement);
            return data;
        }

        /// <summary>
        /// Public key token of the entry or executing assembly, filled once by GetEntryTokenString
        /// after the company check passes.
        /// </summary>
        private static byte[] entryToken = null;
        /// <summary>
        /// Guards entryToken so that concurrent first calls read and check the assembly only once.
        /// </summary>
        private static object tokenCheckLock = new object();

        /// <summary>
        /// Returns the cached token as hyphen-separated hex pairs (BitConverter format, two bytes
        /// become "XX-XX"). The first successful call also requires the assembly's AssemblyCompany
        /// attribute to equal COMPANY_NAME exactly; otherwise it logs and throws. A failure leaves
        /// entryToken null, so every later call repeats the check and throws again. Both failure
        /// paths are wrapped in ApplicationException, and a missing company attribute reaches the
        /// generic branch through the resulting null dereference.
        /// </summary>
        private static string GetEntryTokenString()
        {
            lock (tokenCheckLock)
            {
                if (entryToken == null)
                {
                    try
                    {
                        // When using NDILogic, GetEntryAssembly() returns null, so GetExecutingAssembly() is used instead
                        var currentAssembly = Assembly.GetEntryAssembly();
                        if (currentAssembly == null)
                        {
                            currentAssembly = Assembly.GetExecutingAssembly();
                        }

                        var assemblyInfo = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(currentAssembly, typeof(AssemblyCompanyAttribute), false);
                        if (!assemblyInfo.Company.Equals(COMPANY_NAME, StringComparison.Ordinal))
                        {
                            Logger.Instance.Log("Unauthorized application.  Entry Assembly name: " + currentAssembly.GetName(), ErrorLevel.Error, true);
                            throw new MugenException("Unauthorized application.");
                        }

                        // Set only after the company check has passed, so a cached token implies
                        // the check succeeded.
                        entryToken = currentAssembly.GetName().GetPublicKeyToken();
                    }
                    catch (MugenException mugenEx)
                    {
                        throw new ApplicationException(mugenEx.Message, mugenEx);
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException("Unable to read application assembly information.", ex);
                    }
                }

                return BitConverter.ToString(entryToken);
            }
        }

        /// <summary>
        /// Formats the token exactly as GetEntryTokenString does so the two strings can be compared
        /// ordinally; a null assembly or a null token gives the empty string.
        /// </summary>
        private static string GetTokenStringFromAssembly(Assembly asm)
        {
            if (asm == null)
            {
                return string.Empty;
            }

            byte[] token = null;

            token = asm.GetName().GetPublicKeyToken();

            if (token != null)
            {
                return BitConverter.ToString(token);
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the Win32 file version of the entry assembly's file, falling back to the executing
        /// assembly when there is no entry assembly. Any exception is logged and
        /// DEFAULT_NDI_APPVERSION is returned, so callers get the default rather than an exception.
        /// </summary>
        public static string AppVersion
        {
            get
            {
                try
                {
                    var entryAssembly = Assembly.GetEntryAssembly();
                    // When using NDILogic, GetEntryAssembly() returns null, so GetExecutingAssembly() is used instead
                    if (entryAssembly == null)
                    {
                        entryAssembly = Assembly.GetExecutingAssembly();
                    }

                    var assemblyFileVersion = FileVersionInfo.GetVersionInfo(entryAssembly.Location).FileVersion;
                    return assemblyFileVersion;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(ex, true);
                    return Utils.DEFAULT_NDI_APPVERSION;
                }
            }
        }

        /// <summary>
        /// Determines the size of a folder, represented in bytes
        /// </summary>
        /// <param name="directory">Directory path</param>
        /// <param name="token">Token that can be used to cancel the size computation.</param>
        /// <returns>
        /// A task that when awaited on returns the folder size in bytes
        /// </returns>
        public static Task<ulong> GetFolderSizeAsync(string directory, CancellationToken token)
        {
            // Null, empty or malformed paths (those the DirectoryInfo constructor rejects)
            // complete at once with 0 without starting a task.
            if (string.IsNullOrEmpty(directory))
            {
                return Task.FromResult(0UL);
            }

            DirectoryInfo dir = null;

            try
            {
                dir = new DirectoryInfo(directory);
            }
            catch
            {
                return Task.FromResult(0UL);
            }

            // The token is also passed to Task.Run, so if it is already cancelled before the task
            // starts, the task ends cancelled and awaiting it throws instead of returning 0.
            // Cancellation noticed inside the loop returns 0, not the partial sum.
            return Task.Run(() =>
            {
                ulong size = 0;

                if (directory != null)
                {
                    if (token.IsCancellationRequested)
                    {
                        return size;
                    }

                    IEnumerable<FileInfo> files = null;

                    try
                    {
                        // Walks every subdirectory lazily; if obtaining the enumeration throws,
                        // the size is reported as 0.
                        files = dir.EnumerateFiles("*", SearchOption.AllDirectories);
                    }
                    catch
                    {
                        return 0UL;
                    }

                    var enumerator = files.GetEnumerator();
                    var hasNext = true;

                    while (hasNext)
                    {
                        if (token.IsCancellationRequested)
                        {
                            return 0UL;
                        }

                        try
                        {
                            // An UnauthorizedAccessException from MoveNext is caught below and the
                            // loop calls MoveNext again, so an entry that cannot be read is passed
                            // over instead of ending the walk. Files that vanish between
                            // enumeration and reading Length are skipped by the inner catches.
                            hasNext = enumerator.MoveNext();
                            if (hasNext)
                            {
                                try
                                {
                                    size += (ulong)enumerator.Current.Length;
                                }
                                catch (FileNotFoundException) { }
                                catch (DirectoryNotFoundException) { }
                            }
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // skip entries that cannot be accessed
                            hasNext = true;
                        }
                    }
                }

                return size;
            }, token);
        }

        /// <summary>
        /// Determines the size of a folder, represented in bytes
        /// </summary>
        /// <param name="directory">Directory path</param>
        /// <returns>
        /// The size of the folder
        /// </returns>
        public static ulong GetFolderSize(string directory)
        {
            // A null, empty or missing path gives 0; otherwise the sum comes from the
            // DirectoryInfo overload, which runs the same enumeration loop as GetFolderSizeAsync
            // without cancellation.
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return 0UL;
            }

            DirectoryInfo dir = null;

            try
            {
                dir = new DirectoryInfo(directory);
            }
            catch
            {
                return 0UL;
            }

            return GetFolderSize(dir);
        }

        /// <summary>
        /// Determines the size of a folder, represented in bytes
        /// </summary>
        /// <param name="directory">Directory</param>
        /// <returns>
        /// The size of the folder
        /// </returns>
        public static ulong GetFolderSize(DirectoryInfo directory)
        {
            // Total length of all files under the folder in bytes; a null folder or an enumeration
            // that cannot start gives 0, and unreadable or vanished entries are skipped as in
            // GetFolderSizeAsync.
            var bytes = 0UL;

            if (directory != null)
            {
                IEnumerable<FileInfo> files = null;

                try
                {
                    files = directory.EnumerateFiles("*", SearchOption.AllDirectories);
                }
                catch
                {
                    return 0UL;
                }

                var enumerator = files.GetEnumerator();
                var hasNext = true;

                while (hasNext)
                {
                    try
                    {
                        hasNext = enumerator.MoveNext();
                        if (hasNext)
                        {
                            try
                            {
                                bytes += (ulong)enumerator.Current.Length;
                            }
                            catch (FileNotFoundException) { }
                            catch (DirectoryNotFoundException) { }
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // skip entries that cannot be accessed
                        hasNext = true;
                    }
                }
            }

            return bytes;
        }

        /// <summary>
        /// An assembly counts as valid when its public key token string equals the entry
        /// assembly's, compared ordinally. GetEntryTokenString can throw ApplicationException on a
        /// failed company check or read, and that exception propagates from here instead of
        /// becoming false.
        /// </summary>
        public static bool IsValidNDIAssembly(Assembly asm)
        {
            if (asm == null)
            {
                return false;
            }

            var resourceTokenString = GetTokenStringFromAssembly(asm);
            var entryTokenString = GetEntryTokenString();

            if ((resourceTokenString.Equals(entryTokenString, StringComparison.Ordinal)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Separator between the two language variants of a text; when null or whitespace,
        /// dual-language splitting is switched off.
        /// </summary>
        public static string DualLanguage3PTDelimiter { get; set; }

        /// <summary>
        /// Picks one language out of text holding two variants joined by DualLanguage3PTDelimiter.
        /// With delimiter "||" and text "Hello||Konnichiwa", a UI tag of "ja" or "jp" gives
        /// "Konnichiwa" and any other tag gives "Hello". Empty parts are dropped before choosing,
        /// so "||Hello" yields "Hello" for every language. With no delimiter configured, or when
        /// the chosen part is whitespace, the input is returned as is, null included.
        /// </summary>
        public static string GetSingleLanguageStringFromDualDualLanguage(string dualLanguageTextFrom3PT)
        {
            var singleLanguage = string.Empty;

            if (!string.IsNullOrEmpty(dualLanguageTextFrom3PT) && Utils.IsDualLanguage3PTDelimiterConfigured)
            {
                var result = dualLanguageTextFrom3PT.Split(new[] { DualLanguage3PTDelimiter }, StringSplitOptions.RemoveEmptyEntries);

                if (result.Length > 0)
                {
                    if (result.Length > 1
                        && (IetfCurrentLanguageTag.Equals("jp", StringComparison.InvariantCultureIgnoreCase)
                            || IetfCurrentLanguageTag.Equals("ja", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        singleLanguage = result[1]; // assume Japanese is always second
                    }
                    else
                    {
                        singleLanguage = result[0]; // assume English is always first
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(singleLanguage))
            {
                return dualLanguageTextFrom3PT; // no delimiter found == single language
            }

            return singleLanguage;
        }

        public static bool IsDualLanguage3PTDelimiterConfigured
        {
            get
            {
                return !string.IsNullOrWhiteSpace(DualLanguage3PTDelimiter);
            }
        }

        public static string IetfCurrentLanguageTag
        {
            get
            {
                // The culture's tag is read only while the cached value is empty, so the first
                // value read or set sticks. The getter and the setter both keep only the first two
                // characters of the tag.
                if (ietfCurrentTag == string.Empty) // just cache the first time (current culture shouldn't change after application launch)
                {
                    // Goes through the setter, so the culture tag is trimmed and cut to two
                    // characters: "en-US" is cached as "en", "ja-JP" as "ja". A tag shorter than
                    // two characters leaves the cache empty, and the culture is then read again on
                    // every get.
                    IetfCurrentLanguageTag = System.Threading.Thread.CurrentThread.CurrentUICulture.IetfLanguageTag;
                }
                return ietfCurrentTag;
            }

            // Setting null, whitespace or a one-character value clears the cache, so the next get
            // re-reads the current UI culture.
            set
            {
                if (string.IsNullOrWhiteSpace(value) || value.Trim().Length < 2)
                {
                    ietfCurrentTag = string.Empty;
                }
                else
                {
                    ietfCurrentTag = value.Trim().Substring(0, 2);
                }
            }
        }

        /// <summary>
        /// Use NuGet HtmlAgilityPack to properly remove html tags from string while preserving indenting and new lines for better formatting.
        /// Back up: WebUtility.HtmlDecode(html); or HttpUtility.HtmlDecode(html);
        /// </summary>
        /// <param name="html">An html string</param>
        /// <returns>StringBuilder of the resulting plain-text string</returns>
        public static StringBuilder GetRemoveHTMLTagsStringBuilder(string html)
        {
            // Whitespace-only input gives an empty builder without parsing.
            if (string.IsNullOrWhiteSpace(html)) return new StringBuilder();

            var listIndent = "- ";
            var newLineChar = '\n';

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            // Script, style and comment nodes are removed from the tree first, so their text never
            // reaches the output. ToList takes a snapshot, so removing nodes does not change the
            // sequence being walked.
            doc.DocumentNode.Descendants()
            .Where(n => n.Name == "script" || n.Name == "style" || n.Name == "#comment")
            .ToList()
            .ForEach(n => n.Remove());

            StringBuilder builder = new StringBuilder();

            try
            {
                //process top-level nodes
                foreach (HtmlNode node in doc.DocumentNode.DescendantsAndSelf())
                {
                    var newLineIndex = builder.Length; // save this index to see if last char is <n> for <p> empty-line spacing

                    //formatting of indentation and new lists for <li>
                    if (node.Name.Equals("li"))
                    {
                        //find nested unordered lists and build indentation
                        var indentLevel = node.XPath.Select((ch, i) => node.XPath.Substring(i))
                            .Count(sub => sub.StartsWith("/ul"));
                        // The XPath is expanded into all of its suffixes and those starting with
                        // "/ul" are counted, which equals the number of "/ul" segments in the
                        // path. An item at ".../ul[1]/li[1]/ul[1]/li[2]" counts 2, giving 2 ×
                        // identDefaultSize = 6 spaces before the "- " bullet.
                        string indentStr = new string(' ', indentLevel * identDefaultSize);

                        //avoid indenting inline lists
                        if (newLineIndex > 0 && builder[newLineIndex - 1] != newLineChar)
                        {
                            // Starts the item on its own line unless the output is empty or
                            // already ends with '\n'. AppendLine writes Environment.NewLine, whose
                            // last character is '\n', so the check also recognises line breaks
                            // this method added earlier.
                            builder.AppendLine();
                        }

                        //indent this list item
                        builder.Append(indentStr).Append(listIndent);
                    }

                    //process text within the node
                    if (!node.HasChildNodes)
                    {
                        // Only leaf nodes add text, so no text is written twice through a parent's
                        // InnerText. Entities are decoded, e.g. "&amp;" becomes "&".
                        string nodeText = node.InnerText;
                        if (!string.IsNullOrEmpty(nodeText))
                        {
                            builder.Append(HttpUtility.HtmlDecode(nodeText)); //not using node.WriteContentTo() to avoid exceptions
                        }
                    }

                    //Add a new line for paragraphs that don't already end in a new line
                    if (node.Name.Equals("p", StringComparison.InvariantCulture) && newLineIndex > 0 && builder[newLineIndex - 1] != newLineChar)
                    {
                        // The <p> node is visited before its children, and newLineIndex was taken
                        // before anything was appended for it, so this break lands in front of the
                        // paragraph's text, not after it.
                        builder.AppendLine();
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the input and partial output are logged at Info level, and the
                // result is replaced by a fixed placeholder, so callers never get half-converted
                // text.
                Logger.Instance.Log(string.Format("Error removing HTML tags from text:\n input:{0}\n current string:{1}\n exception:{2}",html,builder.ToString(),ex.ToString()),ErrorLevel.Info,true);
                builder.Clear();
                builder.Append("Description not available.");
            }

            return builder;
        }

        /// <summary>
        /// Simple method that uses the HtmlAgilityPack library to remove HTML tags from text. Plain-text is required for proper rendering to RichTextBox.
        /// </summary>
        /// <param name="html">String potentially containing HTML tags</param>
        /// <returns>Plain-text string</returns>
        public static string RemoveHTMLTags(string html)
        {
            // Plain-string form of GetRemoveHTMLTagsStringBuilder; empty or whitespace input gives
            // the empty string.
            return Utils.GetRemoveHTMLTagsStringBuilder(html).ToString();
        }

        /// <summary>
        /// Writes through a StreamWriter with its default UTF-8 encoding, without a byte order
        /// mark, then rewinds to position 0 so the caller reads from the start. Disposing the
        /// writer would also close the stream, so it is left open; the caller owns and must dispose
        /// the returned MemoryStream. A null string gives an empty stream.
        /// </summary>
        public static Stream GenerateStreamFromString(string str)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(str);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Base folder &lt;local application data&gt;\COMPANY_NAME\NDI; the Temp and Updates
        /// folders below are subfolders of it. None of these getters create anything on disk.
        /// </summary>
        public static string NDIApplicationDataFolder
        {
            get
            {
                var appData = SpecialFolders.Instance.LocalApplicationData;
                return Path.Combine(appData, COMPANY_NAME, "NDI");
            }
        }

        public static string NDIApplicationTempFolder
        {
            get
            {
                var appData = SpecialFolders.Instance.LocalApplicationData;
                return Path.Combine(appData, COMPANY_NAME, "NDI", "Temp");
            }
        }

        public static string NDIApplicationUpdateFolder
        {
            get
            {
                var appData = SpecialFolders.Instance.LocalApplicationData;
                return Path.Combine(appData, COMPANY_NAME, "NDI", "Updates");
            }
        }

        /// <summary>
        /// Unlike AppVersion and GetEntryTokenString, this getter does not fall back to the
        /// executing assembly, so it throws where Assembly.GetEntryAssembly returns null.
        /// </summary>
        public static string NDIEntryAssemblyLocation
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders; unlike
        /// SafeDirectoryCreate, any failure propagates to the caller.
        /// </summary>
        public static void EnsureAppDataDirectory()
        {
            var path = NDIApplicationDataFolder;

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// When the string starts with a double-quoted part, returns only the text inside that
        /// first pair of quotes and drops everything after it: "C:\a b\x.exe" -v (with the quotes)
        /// becomes C:\a b\x.exe. A string not starting with a quote comes back unchanged.
        /// </summary>
        public static string StripQuotes(string input)
        {
            if (input == null)
            {
                return null;
            }

            return Regex.Replace(input, "^\"([^\"]*)\".*$", "$1");
        }

        /// <summary>
        /// Splits on single spaces outside double quotes: the lookbehind requires an even number of
        /// quotes before the space and the lookahead an even number after it. So a "b c" d gives a,
        /// "b c" and d, with the quotes kept. With an odd number of quotes no space can satisfy
        /// both sides, and the whole input comes back as one item. Empty pieces from repeated
        /// spaces are filtered out.
        /// </summary>
        public static List<string> SplitStringBySpaces(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new List<string>();
            }

            //NOTE:  This Regex code snagged from http://stackoverflow.com/questions/554013/regular-expression-to-split-on-spaces-unless-in-quotes
            var words = Regex.Split(input, "(?<=^[^\"]*(?:\"[^\"]*\"[^\"]*)*) (?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");

            if (words == null || words.Length == 0)
            {
                return new List<string>();
            }

            return words.ToList<string>().Where(s => !string.IsNullOrWhiteSpace(s)).ToList<string>();
        }

        /// <summary>
        /// The executable is the first space-separated item, quotes kept, and the arguments are the
        /// rest of the original text after that many characters, with the leading space included:
        /// for "C:\p q\a.exe" -x 1 (path in quotes) the outputs are the quoted path and " -x 1".
        /// Empty input gives two empty strings.
        /// </summary>
        public static void SplitExecutableFromArgumentsInCommand(string inputCommand, out string executable, out string arguments)
        {
            executable = string.Empty;
            arguments = string.Empty;

            if (!string.IsNullOrEmpty(inputCommand))
            {
                var splitArgs = SplitStringBySpaces(inputCommand);
                if (splitArgs != null && splitArgs.Count > 0)
                {
                    executable = splitArgs[0];
                    arguments = inputCommand.Remove(0, executable.Length);
                }
            }
        }

        /// <summary>
        /// Each attempt first deletes the destination through SafeFileDelete, then moves. A failed
        /// attempt sleeps one second, also after the last one, so the default three retries can
        /// take about three seconds. An IOException carrying OUT_OF_DISK_HRESULT stops at once; the
        /// other listed exceptions are retried, and unlisted ones propagate. A destination deleted
        /// on an attempt whose move then fails stays deleted. Zero or negative retries make no
        /// attempt and return false.
        /// </summary>
        public static bool SafeFileMove(string source, string destination, int retries = 3)
        {
            var move = false;

            while (retries > 0 && !move)
            {
                try
                {
                    Utils.SafeFileDelete(destination, 1);

                    File.Move(source, destination);
                    move = true;
                    break;
                }
                catch (IOException ioex)
                {
                    // Disk space issue, can't continue.
                    if (ioex.HResult == OUT_OF_DISK_HRESULT)
                    {
                        break;
                    }
                }
                catch (ArgumentException) { }
                catch (SecurityException) { }
                catch (UnauthorizedAccessException) { }

                if (!move)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }

                retries--;
            }

            return move;
        }

        /// <summary>
        /// Returns false without copying when either path is empty, the source is missing, or the
        /// destination exists and overwrite is false. The destination folder is created first, but
        /// only for rooted paths, as SafeDirectoryCreate requires. Only IOException is caught and
        /// logged; UnauthorizedAccessException and others propagate.
        /// </summary>
        public static bool SafeFileCopy(string sourceFullFilePath, string destinationFullFilePath, bool overwrite = false)
        {
            var fileWasCopied = false;

            if (string.IsNullOrEmpty(sourceFullFilePath) || string.IsNullOrEmpty(destinationFullFilePath) || !File.Exists(sourceFullFilePath))
            {
                return fileWasCopied;
            }

            if (File.Exists(destinationFullFilePath) && !overwrite)
            {
                return fileWasCopied;
            }

            try
            {
                Utils.SafeDirectoryCreate(Path.GetDirectoryName(destinationFullFilePath));
                File.Copy(sourceFullFilePath, destinationFullFilePath, overwrite);

                fileWasCopied = true;
            }
            catch (IOException ioex)
            {
                Logger.Instance.Log(ioex, true);
            }

            return fileWasCopied;
        }

        /// <summary>
        /// An alternative to the standard System.IO.File.Copy for handling of text files that allows overwrite. Manually read the source file into memory
        /// and then write the file out to the destination.  This allows write operations (such as taint) that are performed in
        /// non-exclusive mode by other processes to occur.  Method does NOT lock the destination file on write.
        /// Useful for handling of configuration files that could be already in use by an NDI application.
        /// </summary>
        public static bool SafeTextFileCopyInSharedMode(string sourceFullFilePath, string destinationFullFilePath, Encoding encoding, bool overwrite = false)
        {
            var fileWasCopied = false;

            if (string.IsNullOrEmpty(sourceFullFilePath) || string.IsNullOrEmpty(destinationFullFilePath) || !File.Exists(sourceFullFilePath))
            {
                return fileWasCopied;
            }

            if (File.Exists(destinationFullFilePath) && !overwrite) //not trying to use File.Copy's overwrite
            {
                return fileWasCopied;
            }

            try
            {
                Utils.SafeDirectoryCreate(Path.GetDirectoryName(destinationFullFilePath));

                var fileContent = string.Empty;
                // True only when both the shared read and the shared write succeed. The text is
                // decoded and re-encoded with the same encoding, so the bytes written can differ
                // from the source, for example in the byte order mark.
                if (Utils.TryReadTextFileInSharedMode(sourceFullFilePath, encoding, out fileContent))
                {
                    fileWasCopied = Utils.TryWriteTextFileInSharedMode(destinationFullFilePath, fileContent, encoding);
                }
            }
            catch (IOException ioex)
            {
                Logger.Instance.Log(ioex, true);
            }

            return fileWasCopied;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file or creates a new one, and FileShare.Read lets
        /// other processes read while it is written. Only IOException is caught and logged, giving
        /// false.
        /// </summary>
        public static bool TryWriteTextFileInSharedMode(string filename, string content, Encoding encoding)
        {
            var success = false;
            try
            {
                using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter output = new StreamWriter(stream, encoding))
                    {
                        output.Write(content);
                    }
                }
                success = true;
            }
            catch (IOException ioex)
            {
                Logger.Instance.Log(ioex, true);
            }

            return success;
        }

        /// <summary>
        /// FileShare.ReadWrite lets the file be opened while another process holds it for writing.
        /// A missing file returns false with empty content and nothing logged. The reader uses a
        /// byte order mark found in the file in preference to the encoding passed in.
        /// </summary>
        public static bool TryReadTextFileInSharedMode(string filename, Encoding encoding, out string content)
        {
            var success = false;
            content = string.Empty;
            if (File.Exists(filename))
            {
                try
                {
                    using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader input = new StreamReader(stream, encoding))
                        {
                            content = input.ReadToEnd();
                        }
                    }
                    success = true;
                }
                catch (IOException ioex)
                {
                    Logger.Instance.Log(ioex, true);
                }
            }

            return success;
        }

        /// <summary>
        /// Copies the directory tree from source to destination
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overwriteIfExists = false)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(Cyletec.NDI.App.Utilities.Resources.Messages.Installer_SourceDirNotFound + sourceDirName);
            }

            // Missing destination folders, parents included, are created.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();

            // Per file, an IOException other than OUT_OF_DISK_HRESULT is swallowed, so a file
            // already present at the target while overwriteIfExists is false is skipped silently
            // and the copy goes on; running out of disk is rethrown and ends the whole copy.
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);

                try
                {
                    file.CopyTo(tempPath, overwriteIfExists);
                }
                catch(IOException ioex)
                {
                    if (ioex.HResult == OUT_OF_DISK_HRESULT)
                    {
                        throw;
                    }
                }
            }

            // Each subfolder is copied by a recursive call with the same flags, so copySubDirs
            // applies at every depth.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs, overwriteIfExists);
                }
            }
        }

        public static string SizeConverter(ulong value, bool autoScale = false)
        {
            decimal sizeValue = value;
            var EN_UNITS = new[] { Resources.Messages.InstallerModel_UnitsBytes, Resources.Messages.InstallerModel_UnitsKilo, Resources.Messages.InstallerModel_UnitsMega, Resources.Messages.InstallerModel_UnitsGiga, Resources.Messages.InstallerModel_UnitsTera, Resources.Messages.InstallerModel_UnitsPeta, Resources.Messages.InstallerModel_UnitsExa, Resources.Messages.InstallerModel_UnitsZetta, Resources.Messages.InstallerModel_UnitsYotta };

            if (autoScale)
            {
                // dynamically adjust the units of measure
                var index = 0;
                // Keeps dividing by 1024 while the next quotient rounds to at least 1. Math.Round
                // on decimal rounds halves to even, so 512 bytes stays "512.0" in the byte unit,
                // 513 becomes "0.5" in the kilo unit, and 1536 gives "1.5" kilo. A ulong reaches
                // at most the exa unit, so the index stays inside the array.
                while (Math.Round(sizeValue / 1024) >= 1)
                {
                    sizeValue /= 1024;
                    index++;
                }
                // The n1 format follows the current culture, with group separators and one decimal
                // place.
                return string.Format("{0:n1} {1}", sizeValue, EN_UNITS[index]);
            }
            else
            {
                // Without scaling the value is always shown in megabytes with two decimals and a
                // floor of 0.01, so 0 bytes shows "0.01" and 1,048,576 bytes shows "1.00" before
                // the unit.
                sizeValue = Math.Max((sizeValue / 1024 / 1024), 0.01m);
                return string.Format("{0} {1}", sizeValue.ToString("F2"), Resources.Messages.InstallerModel_UnitsMega);
            }
        }

        /// <summary>
        /// Parses "&lt;number&gt; &lt;unit&gt;", where splitting on spaces must give exactly two
        /// parts and the unit must equal one of the resource unit strings exactly, case included.
        /// ulong.Parse allows the culture's decimal point only with zero fractional digits, so
        /// "3.0" parses but "1.5" throws OverflowException; a scaled SizeConverter output such as
        /// "1.5" kilo therefore cannot be read back. The number is multiplied by 1024 once per unit
        /// step: "3" with the mega unit gives 3 × 1024 × 1024 = 3,145,728.
        /// </summary>
        public static ulong SizeDecoder(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
            {
                throw new ArgumentException("stringValue");
            }

            var stringParts = stringValue.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (stringParts == null || stringParts.Length != 2)
            {
                throw new ArgumentException("stringValue");
            }

            var EN_UNITS = new[] { Resources.Messages.InstallerModel_UnitsBytes, Resources.Messages.InstallerModel_UnitsKilo, Resources.Messages.InstallerModel_UnitsMega, Resources.Messages.InstallerModel_UnitsGiga, Resources.Messages.InstallerModel_UnitsTera, Resources.Messages.InstallerModel_UnitsPeta, Resources.Messages.InstallerModel_UnitsExa, Resources.Messages.InstallerModel_UnitsZetta, Resources.Messages.InstallerModel_UnitsYotta };

            var size = ulong.Parse(stringParts[0], NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CurrentCulture);

            if (!EN_UNITS.Contains(stringParts[1]))
            {
                throw new ArgumentException("stringValue");
            }

            var index = Array.IndexOf(EN_UNITS, stringParts[1]);

            while (index > 0)
            {
                size = size * 1024;
                --index;
            }

            return size;
        }

        /// <summary>
        /// Reads the raw bytes under FileShare.Read, so it fails while another process has the file
        /// open for writing, and decodes them as UTF-8 without stripping a byte order mark, which
        /// then appears as a leading U+FEFF character. An empty file counts as a failed read and is
        /// retried, ending with false and empty content. A failed attempt sleeps one second,
        /// including after the last.
        /// </summary>
        public static bool TryReadTextFileInSharedMode(string fileName, out string content, int retries = 3)
        {
            var fileWasRead = false;
            content = string.Empty;

            while ((retries > 0) && !fileWasRead)
            {
                try
                {
                    byte[] fileBytes = null;

                    using (var stream = System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        fileBytes = new byte[stream.Length];
                        stream.Read(fileBytes, 0, (int)stream.Length);
                        stream.Close();
                    }

                    if (fileBytes != null && fileBytes.Length > 0)
                    {
                        content = Encoding.UTF8.GetString(fileBytes);
                        fileWasRead = true;
                    }
                }
                catch (IOException) { }
                catch (ArgumentException) { }
                catch (SecurityException) { }
                catch (UnauthorizedAccessException) { }

                if (!fileWasRead)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }

                retries--;
            }

            return fileWasRead;
        }

        /// <summary>
        /// Unlike the byte-based overload, ReadAllText drops a byte order mark and an empty file
        /// counts as a successful read. Up to retries attempts are made, one second apart.
        /// </summary>
        public static bool TryReadTextFile(string fileName, out string content, int retries = 3)
        {
            bool fileWasRead = false;
            content = string.Empty;

            while ((retries > 0) && !fileWasRead)
            {
                try
                {
                    content = System.IO.File.ReadAllText(fileName, System.Text.Encoding.UTF8);
                    fileWasRead = true;
                }
                catch (IOException) { }
                catch (ArgumentException) { }
                catch (SecurityException) { }
                catch (UnauthorizedAccessException) { }

                if (!fileWasRead)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }

                retries--;
            }

            return fileWasRead;
        }

        /// <summary>
        /// Makes a single attempt by default. Encoding.UTF8 makes WriteAllText write a byte order
        /// mark. Running out of disk ends the loop; the other listed exceptions wait
        /// THREAD_WAIT_TIME and retry while attempts remain.
        /// </summary>
        public static bool TrySaveTextFile(string fileName, string content, int retries = 1)
        {
            bool fileWasWritten = false;

            while ((retries > 0) && !fileWasWritten)
            {
                try
                {
                    System.IO.File.WriteAllText(fileName, content, Encoding.UTF8);
                    fileWasWritten = true;
                }
                catch (IOException ioex)
                {
                    if (ioex.HResult == OUT_OF_DISK_HRESULT)
                    {
                        break;
                    }
                }
                catch (ArgumentException) { }
                catch (SecurityException) { }
                catch (UnauthorizedAccessException) { }

                if (!fileWasWritten)
                {
                    Thread.Sleep(THREAD_WAIT_TIME);
                }

                retries--;
            }

            return fileWasWritten;
        }

        /// <summary>
        /// MD5 digest of the UTF-8 bytes of the string, always 16 bytes long.
        /// </summary>
        public static byte[] GetHash(string inputString)
        {
            if (inputString == null)
            {
                throw new ArgumentNullException("inputString");
            }

            HashAlgorithm algorithm = MD5.Create();

            return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        /// <summary>
        /// Uppercase hex of GetHash, two characters per byte, so always 32 characters.
        /// </summary>
        public static string GetHashString(string inputString)
        {
            if (inputString == null)
            {
                throw new ArgumentNullException("inputString");
            }

            StringBuilder sb = new StringBuilder();

            foreach (byte b in GetHash(inputString))
            {
                sb.Append(b.ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Empty names and missing files return false, so false does not always mean a delete
        /// failed. The loop runs while retries is at least zero, so retries = 1 means up to two
        /// attempts, and each failure waits THREAD_WAIT_TIME, including the final one. Attributes
        /// are reset to Normal first so a read-only file can be deleted. All exceptions are
        /// swallowed.
        /// </summary>
        public static bool SafeFileDelete(string fileName, int retries = 1)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            if (!File.Exists(fileName))
            {
                return false;
            }

            bool deleted = false;

            while (retries >= 0)
            {
                try
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                }
                catch (Exception)
                {
                    // Not much we can do if this fails, just keep moving
                }

                try
                {
                    File.Delete(fileName);
                    deleted = true;
                    break;
                }
                catch (Exception)
                {
                    // Not much we can do at this level, let the caller handle it
                }

                if (retries >= 0)
                {
                    retries--;
                    Thread.Sleep(THREAD_WAIT_TIME);
                }
            }

            return deleted;
        }

        /// <summary>
        /// Returns true if the folder exists afterwards. Only rooted paths or paths starting with
        /// two backslashes are created; a relative path is never created and gives false. Any
        /// exception, including the one a null path raises, is swallowed and gives false.
        /// </summary>
        public static bool SafeDirectoryCreate(string path)
        {
            bool pathExists = false;

            if (!Directory.Exists(path))
            {
                try
                {
                    if (Path.IsPathRooted(path) || path.StartsWith(@"\\"))
                    {
                        Directory.CreateDirectory(path);

                        if (Directory.Exists(path))
                        {
                            pathExists = true;
                        }
                    }
                }
                catch (Exception)
                {
                    // Not much we can do if this fails, just keep moving
                }
            }
            else
            {
                pathExists = true;
            }

            return pathExists;
        }

        /// <summary>
        /// Read-only and other attributes are cleared on the folder and every entry beneath it so
        /// they can be deleted; errors on single entries are ignored, but an exception while
        /// listing them propagates. Deletion is tried twice, first recursively, and a folder
        /// already gone counts as deleted. The final result is simply whether the path is absent,
        /// so a null, empty or already missing path returns true.
        /// </summary>
        public static bool SafeDirectoryDelete(string path)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                DirectoryInfo dir = null;

                try
                {
                    dir = new DirectoryInfo(path)
                    {
                        Attributes = FileAttributes.Normal
                    };
                }
                catch (Exception)
                {
                    // Not much we can do if this fails, just keep moving
                }

                if (dir == null)
                {
                    return false;
                }

                foreach (var item in dir.GetFileSystemInfos("*", SearchOption.AllDirectories))
                {
                    try
                    {
                        item.Attributes = FileAttributes.Normal;
                    }
                    catch (Exception)
                    {
                        // Not much we can do if this fails, just keep moving
                    }
                }

                bool recursive = true;
                for (uint timeout = 2; timeout > 0; timeout--) // Try the delete two times
                {
                    try
                    {
                        try
                        {
                            dir.Delete(recursive);
                        }
                        catch(DirectoryNotFoundException) { /* folder not found already == success */ }
                        
                        return true;
                    }
                    catch (Exception)
                    {
                        // Not much we can do at this level, let the caller handle it
                    }
                    recursive = false; // if first delete failed, enumerate in second attempt
                }
            }

            return !Directory.Exists(path);
        }

        /// <summary>
        /// Deletes only when the emptiness check itself succeeded and found no files. Subfolders do
        /// not count as content, and with ignoreNDIFiles a folder holding only .ndi files counts as
        /// empty and is removed together with them.
        /// </summary>
        public static bool SafeDirectoryDeleteIfEmpty(string path, bool ignoreNDIFiles)
        {
            var isEmpty = false;
            var folderDeleted = false;

            if (Utils.TryIsDirectoryEmpty(path, ignoreNDIFiles, out isEmpty))
            {
                if (isEmpty)
                {
                    folderDeleted = Utils.SafeDirectoryDelete(path);
                }
            }

            return folderDeleted;
        }

        /// <summary>
        /// The return value says whether the check could be made; the out value says whether the
        /// folder has no files. The sequence from TryGetFilesInFolder is lazy and is walked by
        /// Any() here, so errors raised during the walk are caught by this method's handlers. A
        /// missing folder returns false.
        /// </summary>
        public static bool TryIsDirectoryEmpty(string path, bool ignoreNDIFiles, out bool directoryCheckResult)
        {
            directoryCheckResult = false;

            try
            {
                if (!Directory.Exists(path))
                {
                    return false;
                }

                IEnumerable<string> files;

                if (Utils.TryGetFilesInFolder(path, ignoreNDIFiles, out files))
                {
                    directoryCheckResult = !files.Any();
                    return true;
                }
            }
            catch (ArgumentException) { }
            catch (IOException) { }
            catch (SecurityException) { }
            catch (UnauthorizedAccessException) { }

            return false;
        }

        /// <summary>
        /// Returns a lazy sequence: the folder is walked only when the caller enumerates it, so
        /// exceptions raised during that walk reach the caller, not these catch blocks. File.Exists
        /// filters out folder entries, leaving files only; with ignoreNDIFiles, names ending in
        /// NDI_EXTENSION in any letter case are excluded too.
        /// </summary>
        public static bool TryGetFilesInFolder(string path, bool ignoreNDIFiles, out IEnumerable<string> files)
        {
            files = new List<string>();

            try
            {
                if (!Directory.Exists(path))
                {
                    return false;
                }

                if (!ignoreNDIFiles)
                {
                    files = Directory.EnumerateFileSystemEntries(path, "*.*", SearchOption.AllDirectories).Where(f => File.Exists(f));
                }
                else
                {
                    files = Directory.EnumerateFileSystemEntries(path, "*.*", SearchOption.AllDirectories).Where(f => (File.Exists(f) && !f.ToLowerInvariant().EndsWith(Utils.NDI_EXTENSION)));
                }

                return true;
            }
            catch (ArgumentException) { }
            catch (IOException) { }
            catch (SecurityException) { }
            catch (UnauthorizedAccessException) { }

            return false;
        }

        /// <summary>
        /// Missing files are skipped and every exception is swallowed, so a failed timestamp update
        /// is silent.
        /// </summary>
        public static void SetLastWriteFileProperty(string file, DateTime dateTime)
        {
            try
            {
                if (!File.Exists(file))
                    return;

                File.SetLastWriteTime(file, dateTime);
            }
            catch { }
        }

        public static void SetLastWriteFileProperty(IEnumerable<string> files, DateTime dateTime)
        {
            if (files == null || !files.Any())
                return;

            foreach (var thisFile in files)
            {
                SetLastWriteFileProperty(thisFile, dateTime);
            }
        }

        /// <summary>
        /// Always passes ignoreNDIFiles = true, so .ndi files keep their timestamps; a missing
        /// folder makes this do nothing.
        /// </summary>
        public static void SetAllLastWriteFileProperties(string path, DateTime dateTime)
        {
            IEnumerable<string> files;

            if (Utils.TryGetFilesInFolder(path, true, out files))
            {
                Utils.SetLastWriteFileProperty(files, dateTime);
            }
        }

        /// <summary>
        /// Probes by creating a randomly named file that is deleted when closed. A missing
        /// directory reports false, not read-only. Argument, I/O and access errors report true,
        /// which includes a null path.
        /// </summary>
        public static bool IsDirectoryReadOnly(string path)
        {
            try
            {
                path = Path.GetFullPath(path);
                if (!Directory.Exists(path))
                {
                    return false;
                }

                // try to write to the directory
                using (var fileStream = File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) { }
                return false;
            }
            catch (ArgumentException) { }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }

            return true;
        }

        /// <summary>
        /// True for null, empty or whitespace-only strings.
        /// </summary>
        public static bool IsStringMissing(string value)
        {
            return (string.IsNullOrEmpty(value) || value.Trim() == string.Empty);
        }

        /// <summary>
        /// Copies the characters into a new SecureString that is not made read-only; null or empty
        /// input gives an empty one. The caller owns the result and should dispose it.
        /// </summary>
        public static SecureString UnsecureStringToSecure(string unsecure)
        {
            SecureString secure = new SecureString();

            if (!string.IsNullOrEmpty(unsecure))
            {
                var chars = unsecure.ToCharArray();

                foreach (var thisChar in chars)
                {
                    secure.AppendChar(thisChar);
                }
            }

            return secure;
        }

        /// <summary>
        /// Valid means the Uri constructor accepts the text as an absolute URI, so a relative
        /// reference such as "docs/page" fails while a rooted Windows path such as C:\temp is
        /// accepted as a file URI.
        /// </summary>
        public static bool IsUrlValid(string url)
        {
            var urlIsValid = false;

            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    Uri uri = new Uri(url);
                    urlIsValid = true;
                }
            }
            catch (ArgumentNullException) { }
            catch (UriFormatException) { }

            return urlIsValid;
        }

        public static string SecureStringToUnsecure(SecureString secure)
        {
            // Based on http://msdn2.microsoft.com/en-us/library/system.runtime.interopservices.marshal.securestringtobstr.aspx
            // Need to ensure this stays safe during the transition from unmanaged to managed...

            String asPlainText = null;
            IntPtr temp;

            // A null argument is logged before being thrown, so the failure also reaches the log.
            if (secure == null)
            {
                var ex = new ArgumentNullException("secure");
                Logger.Instance.Log(ex.ToString(), ErrorLevel.Error, true);
                throw ex;
            }

            temp = IntPtr.Zero;

            try
            {
                // The secret is copied into an unmanaged Unicode buffer and from there into an
                // ordinary managed string; the finally block zeroes and frees the buffer even if
                // the string copy fails.
                temp = Marshal.SecureStringToGlobalAllocUnicode(secure);
                asPlainText = Marshal.PtrToStringUni(temp);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(temp);
            }

            return asPlainText;
        }

        /// <summary>
        /// Rejects empty or whitespace names and any of the nine characters listed below; nothing
        /// else about the name is checked.
        /// </summary>
        public static bool IsFilenameValid(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                return false;
            }

            if (filename.IndexOfAny("<>:\"/\\|?*".ToCharArray()) != -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same check as IsEnvironmentPathValid with an empty environment name, so the directory
        /// itself is tested.
        /// </summary>
        public static bool IsDirectoryValid(string directory, bool testCreateIfNotExist = false)
        {
            return IsEnvironmentPathValid(directory, string.Empty, testCreateIfNotExist);
        }

        /// <summary>
        /// Returns true when the rooted root combined with envName has no invalid path characters
        /// and either exists or, when testCreateIfNotExist is true, can actually be created.
        /// Without that flag a well-formed path that does not exist is accepted without touching
        /// the disk. Relative roots are rejected.
        /// </summary>
        public static bool IsEnvironmentPathValid(string root, string envName, bool testCreateIfNotExist = false)
        {
            var deleteStack = new Stack<string>();

            try
            {
                if (!Path.IsPathRooted(root))
                {
                    return false;
                }

                // Forward slashes become backslashes and doubled backslashes are collapsed before
                // GetFullPath normalises the result.
                root = root.Replace('/', '\\');
                root = root.Replace(@"\\", @"\");
                root = Path.GetFullPath(root);

                var fullyQualifiedPath = Path.Combine(root, envName);

                if (fullyQualifiedPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                {
                    return false;
                }

                // If we actually find the directory, then we can assume it _could_ be created...
                if (Directory.Exists(fullyQualifiedPath))
                {
                    return true;
                }

                if (testCreateIfNotExist)
                {
                    // If we are checking for create, push the directories onto the stack
                    var directories = root.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (!string.IsNullOrEmpty(envName))
                    {
                        directories.Add(envName);
                    }

                    string curPath = string.Empty;
                    foreach (var thisDir in directories)
                    {
                        if (string.IsNullOrEmpty(curPath))
                        {
                            curPath = thisDir;
                        }
                        else
                        {
                            curPath += @"\" + thisDir;
                        }

                        if (!Directory.Exists(curPath))
                        {
                            deleteStack.Push(curPath);
                        }
                    }

                    Directory.CreateDirectory(fullyQualifiedPath);
                }

                return true;
            }
            catch (ArgumentException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
            catch (IOException) { return false; }
            catch (NotSupportedException) { return false; }
            finally
            {
                // Runs on every exit path, including a failure part-way through creation, and pops
                // the deepest folders first; each is deleted recursively only if it exists.
                while (deleteStack.Count > 0)
                {
                    var path = deleteStack.Pop();

                    try
                    {
                        if (Directory.Exists(path))
                        {
                            Directory.Delete(path, true);
                        }
                    }
                    catch (Exception)
                    {
                        // ... something happened between creation and deletion, that will be bad.
                    }
                }
            }
        }

        /// <summary>
        /// Placeholder strings; these are static fields, not constants, so any code can reassign
        /// them at run time.
        /// </summary>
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

        public static int WaitProcExit = 1000; //1s

        /// <summary>
        /// Wraps the path part of a command in double quotes when it contains spaces, leaving any
        /// trailing arguments outside the quotes. Input that already starts with a quote, or has no
        /// space outside quotes, is returned trimmed and unchanged.
        /// </summary>
        public static string QuotifyPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            path = path.Trim();

            if (path.StartsWith("\""))
                return path;

            var splitPath = SplitStringBySpaces(path);
            if (splitPath.Count == 1)
                return path;

            var builder = new StringBuilder();

            var argBuilder = new StringBuilder();
            bool breakout = false;

            //	execution mugen.exe --zipargs "-o -h -p\"test pass1\" full/path/file.zip directory_extracted\\"

            for (int i = 0; i < splitPath.Count; i++)
            {
                // If we find a flag, then we are building switches
                if (splitPath[i].StartsWith("/") || splitPath[i].StartsWith("-") || (splitPath[i].StartsWith(@"\") && !splitPath[i].StartsWith(@"\\")))
                {
                    // A token starting with '/', '-' or a single backslash ends the path part;
                    // because this is checked before appending, the flag itself goes to the
                    // arguments. A token starting with two backslashes is not treated as a flag.
                    breakout = true;
                }

                if (!breakout)
                {
                    if (builder.Length == 0)
                        builder.Append(splitPath[i]);
                    else
                        builder.Append(" " + splitPath[i]);

                    // If we find a .file_extension that is not followed by path separator (\*)...
                    var idx = splitPath[i].IndexOf(".");
                    // Example: C:\Program Files\app.exe -x splits into C:\Program, Files\app.exe
                    // and -x. The second token has a dot with no backslash after it, so it is
                    // taken as the file name and ends the path part; -x becomes an argument,
                    // giving the path in quotes followed by -x. A dot followed by a backslash, as
                    // in C:\My.Dir\x, does not end the path.
                    if (idx > 0 && splitPath[i].IndexOf(@"\", idx) == -1)
                    {
                        // ... we consider we are already in file and should split the rest as arguments
                        breakout = true;
                    }
                }
                else
                {
                    if (argBuilder.Length == 0)
                        argBuilder.Append(splitPath[i]);
                    else
                        argBuilder.Append(" " + splitPath[i]);
                }
            }

            // Only a path part containing a space is quoted; otherwise the trimmed input comes
            // back as given.
            if (builder.ToString().Contains(" "))
            {
                builder.Insert(0, '"');
                builder.Insert(builder.Length, '"');

                if (argBuilder.Length > 0)
                    builder.Insert(builder.Length, ' ');

                return builder.ToString() + argBuilder.ToString();
            }
            else
                return path;
        }

        /// <summary>
        /// Find all the files matching the patern and quotifies them. If the path is not rooted or the file can not be found, the string is returned as is.
        /// </summary>
        /// <param name="path">Install folder path</param>
        /// <param name="file">file that may contain wildcards, can also be a qualified path</param>
        /// <param name="expandMacros">Handle file expansion</param>
        /// <returns></returns>
        public static string ExpandPaths(string path, string file, bool expandMacros = false)
        {
            string[] files;
            string strPath = string.Empty;

            try
            {
                // A name without any dot is returned unchanged without touching the disk.
                if (file.IndexOf('.') < 0)
                    return file;

                // when checking for pattern, need to strip outer double quotes
                bool simpleFolder = false;
                // A name containing "*." or ".*" is treated as a folder-style path and, unless
                // expandMacros is set, is joined to path and quoted without searching: path
                // C:\inst with *.dll gives C:\inst\*.dll in quotes.
                if (file.Contains("*.") || file.Contains(".*"))
                    simpleFolder = true;

                if (!simpleFolder || expandMacros == true)
                {
                    // Searches path and all its subfolders with the name's outer quotes removed;
                    // each match goes through QuotifyPath, so only matches with spaces get quoted,
                    // and the matches are joined with single spaces.
                    files = Directory.GetFiles(path, file.Trim('"'), SearchOption.AllDirectories);

                    if (files.Length > 0)
                    {
                        var builder = new StringBuilder();
                        foreach (var thatFile in files)
                        {
                            if (builder.Length > 0)
                                builder.Append(" ");

                            builder.Append(Utils.QuotifyPath(thatFile));
                        }

                        strPath = builder.ToString();
                    }
                    else
                    {
                        // May be destination file that doesn't exist yet
                        strPath = file;
                    }
                }
                else
                {
                    // actually a path/folder, so expand
                    strPath = "\"" + Path.Combine(path, file) + "\"";
                }

                return strPath;
            }
            catch (ArgumentException) { }
            catch (UnauthorizedAccessException) { }
            catch (DirectoryNotFoundException) { }
            catch (PathTooLongException) { }
            catch (IOException) { }
            catch (NotSupportedException) { }

            // Any of the listed argument or file system errors returns the name unchanged.
            return file;
        }

        /// <summary>
        /// True when the path names an existing folder or file; null or empty gives false.
        /// </summary>
        public static bool SafeHDDEntityExistCheck(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (Directory.Exists(path))
            {
                return true;
            }

            if (File.Exists(path))
            {
                return true;
            }

            return false;
        }

        #endregion Mugen Handling
    }
}
