#region Old Using

using System;
using Cyletec.NDI.Utilities;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Cyletec.NDI.Utilities.Resources;
using HtmlAgilityPack;
using System.Web;
using System.Runtime.InteropServices;
using Cyletec.NDI.Utilities.Extensions;
using System.Security;

#endregion Old Using

namespace Cyletec.Mugen
{
    public static partial class Utils
    {
        #region Old Code

        #region private consts

        private const int identDefaultSize = 3;

        private const string COMPANY_NAME = "Cyletec";

        #endregion private consts 

        #region public constants

        /// <summary>
        /// ZARF package extension.
        /// </summary>
        public const string ZARF_FILE_EXTENSION = ".zarf";

        /// <summary>
        /// ZARF permanent storage folder within NDI AppData Root Directory
        /// </summary>
        public const string ZARF_PERM_STORAGE_FOLDER = "zarf";

        public const string PathReplacementStringFormatter = "[NDIEnvPath_Len_{0}]";
        public const string PathReplacementToken = "NDIEnvPath_Len";
        public const string LongPathPrefix = @"\\?\";
        public const int THREAD_WAIT_TIME = 500;
        public const string NDI_SETUP = "NDISetup.exe";
        public const string NDI_EXTENSION = ".ndi";
        public const string NDI_BACKUP_EXTENSION = ".bak";
        public const string NDI_PREFIX = "_ndi_";

        /// <summary>
        /// Default NDI Application Version
        /// </summary>
        public readonly static Version DEFAULT_NDI_APPVERSION = new Version("1.7.0.1");

        /// <summary>
        /// These are the strings and tokens used for command scripts. 
        /// </summary>
        /// 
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

        public static int MAX_PATH { get; } = 260;

        #endregion public constants

        #region tags

        static string ietfCurrentTag = string.Empty;

        #endregion tags

        #region private fields
        #region token checking

        static byte[] entryToken = null;
        static object tokenCheckLock = new object();
        #endregion token checking

        private static byte[] _entryToken = null;
        #endregion private fields

        //NOTE: !!!!!NOT SURE WHERE THIS BELONGS SO I PUT IT HERE!!!!
        public static int WaitProcExit = 1000;

        /// <summary>
        /// Returns the guid generated from hashing the input string.
        /// </summary>
        /// <remarks>
        /// Takes the first 16 bytes from the hash and makes it the Guid,
        /// makes sure it's a version 5 type Guid as is indicated by RFC4122.
        /// </remarks>
        /// <param name="sha1Hash">sha1 hash that will be used to generate deterministic Guid</param>
        /// <returns>Guid</returns>
        public static Guid GenerateGuidFromSha1(string sha1Hash)
        {
            // Throws ArgumentNullException for both null and empty input.
            if (string.IsNullOrEmpty(sha1Hash)) throw new ArgumentNullException("sha1Hash");
            

            // The GUID comes from the UTF-8 bytes of the text, not from parsed hex digits. With a
            // 40-character hex digest, the first 16 characters become the 16 raw bytes. Input
            // shorter than 16 bytes makes Array.Copy throw ArgumentException.
            byte[] hashData = Encoding.UTF8.GetBytes(sha1Hash);
            byte[] rawGuid = new byte[16];
            Array.Copy(hashData, 0, rawGuid, 0, 16);

            //set the four most crucial bits
            rawGuid[6] = (byte)((rawGuid[6] & 0x0f) | 0x50);
            // Byte 6 keeps its low nibble and gets version 5 in its high nibble. Byte 8 keeps its
            // low six bits and gets the 10xx variant bits. The same input therefore always gives
            // the same GUID.
            rawGuid[8] = (byte)((rawGuid[8] & 0x3f) | 0x80);

            return new Guid(rawGuid);
        }

        /// <summary>
        /// A rule for what a user should be checked against
        /// </summary>
        /// 

        public static bool IsValidEnvironmentNameChar(Key key)
        {
            KeyConverter converter = new KeyConverter();
            var charArray = converter.ConvertToString(key)?.ToCharArray();

            // Keys the converter cannot name are rejected.
            if (charArray == null)
            {
                return false;
            }

            // This must stay in step with IsValidEnvironmentName. A key is accepted only if every
            // character of its converted name is a letter or digit that is not OtherLetter, or is
            // '_', '-' or '.'. A key name with several characters must pass for all of them.
            bool ret = charArray.All(c =>
            {
                if (Char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.OtherLetter
                    || !Char.IsLetterOrDigit(c))
                {
                    if (c != '_' && c != '-' && c != '.')
                        return false;
                }
                return true;
            });

            return ret;
        }

        /// <summary>
        /// Same character rule as IsValidEnvironmentNameChar. Letters and digits pass, except
        /// OtherLetter characters such as CJK ideographs, and so do '_', '-' and '.'. Null, empty
        /// and whitespace-only names are rejected, and so is any name containing a space.
        /// </summary>
        public static bool IsValidEnvironmentName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            bool ret = name.All(c =>
            {
                if (Char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.OtherLetter
                    || !Char.IsLetterOrDigit(c))
                {
                    if (c != '_' && c != '-' && c != '.')
                        return false;
                }
                return true;
            });

            return ret;
        }

        /// <summary>
        /// Replacement repeats until the token no longer appears. This also replaces any occurrence
        /// that a previous pass produced by joining text around the replacement.
        /// </summary>
        public static string TokenReplacement(string data, string token, string replacement)
        {
            // A replacement that itself contains the token is applied once.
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

        /// <summary>
        /// Returns the string representation of the bytes that make up the public key token on the application entry point.
        /// </summary>
        /// <returns></returns>
        private static string GetEntryTokenString()
        {
            // The token is read once and cached for the life of the process. The lock keeps
            // concurrent first callers from running the company check twice.
            lock (tokenCheckLock)
            {
                if (entryToken == null)
                {
                    try
                    {
                        // GetEntryAssembly is null when hosted from unmanaged code. In that case
                        // this library's own assembly is checked instead.
                        Assembly asm = Assembly.GetEntryAssembly();
                        if (asm == null)
                        {
                            asm = Assembly.GetExecutingAssembly();
                        }

                        var attr = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(asm,
                                                                       typeof(AssemblyCompanyAttribute), false);
                        // Ordinal comparison, so the company attribute must match exactly,
                        // including case.
                        if (!attr.Company.Equals(COMPANY_NAME, StringComparison.Ordinal))
                        {
                            Logger.Instance.Log("Unauthorized application.  Entry Assembly name: " + asm.GetName().ToString(), ErrorLevel.Error, true);
                            throw new MugenException("Unauthorized application.");
                        }
                        entryToken = asm.GetName().GetPublicKeyToken();
                    }
                    catch (MugenException mugEx)
                    {
                        // Every failure, including the company mismatch, reaches callers as
                        // ApplicationException. The cache stays null, so the next call tries
                        // again.
                        throw new ApplicationException(mugEx.Message, mugEx);
                    }
                    catch (Exception strEx)
                    {
                        throw new ApplicationException("Unable to read application assembly information.", strEx);
                    }
                }

                // The token bytes are decoded as UTF-8 only to get a comparable string. The result
                // is not meant to be readable.
                return Encoding.UTF8.GetString(entryToken);
            }
        }

        /// <summary>
        /// Returns the string representation of the bytes that make up the assembly's public key token.
        /// </summary>
        /// <param name="asm"></param>
        /// <returns></returns>
        private static string GetTokenStringFromAssembly(Assembly asm)
        {
            byte[] assemblyBytes = null;
            if (asm == null)
                return string.Empty;

            // An unsigned assembly yields an empty token array, and this method returns an empty
            // string for it.
            assemblyBytes = asm.GetName().GetPublicKeyToken();
            if (assemblyBytes != null)
            {
                return Encoding.UTF8.GetString(assemblyBytes);
            }

            return string.Empty;
        }

        /// <summary>
        /// Determines if a path starts with the long path prefix.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns>True if the path starts with the long path prefix, false otherwise.</returns>
        public static bool IsLongPath(string path)
        {
            // Ordinal-sensitive check for the literal \\?\ prefix. A path that is null throws.
            return path.StartsWith(LongPathPrefix);
        }

        /// <summary>
        /// Determines if path is in legacy format.
        /// </summary>
        /// <param name="path">Path to determine.</param>
        /// <returns>True if path is legacy, false otherwise.</returns>
        public static bool IsLegacyPath(string path)
        {
            // Matches drive-letter paths such as "C:\x", where the colon is at index 1. UNC and
            // relative paths are not legacy paths.
            return path.Count() > 2 && path.IndexOf(':') == 1;
        }

        /// <summary>
        /// Returns a path that is safe for both long path, and legacy path
        /// </summary>
        /// <param name="pathString"></param>
        /// <returns></returns>
        public static string SanitizeLongPath(string pathString)
        {
            // The \\?\ prefix turns off Win32 path normalization, so doubled separators have to be
            // collapsed here. The range starts after the prefix, so the prefix's own leading "\\"
            // survives. For example, \\?\C:\a\\b becomes \\?\C:\a\b.
            if (IsLongPath(pathString)) // C:\ == MAX_PATH; s should also be < MAX_PATH for long path
                pathString = new StringBuilder(pathString).Replace(@"\\", @"\", LongPathPrefix.Length, pathString.Length - LongPathPrefix.Length).ToString().ToString();

            // Forward slashes and "\.\" segments are rewritten only for prefixed or drive-letter
            // paths. Anything else, such as a bare switch or a relative name, is returned
            // unchanged.
            if (IsLongPath(pathString) || IsLegacyPath(pathString))
            {
                pathString = pathString.Replace("/", @"\");
                pathString = pathString.Replace(@"\.\", @"\");
            }

            return pathString;
        }

        /// <summary>
        /// Returns a pathString that is safe for both echo and archive tools for both long path and legacy path
        /// </summary>
        /// <param name="pathString"></param>
        /// <returns></returns>
        public static string SanitizeLongPaths(string pathString)
        {
            // Each space-separated token is sanitized on its own. Quoted tokens stay whole because
            // of how SplitStringBySpaces splits. Tokens are rejoined with single spaces, so runs
            // of spaces collapse.
            var sb = new StringBuilder();

            string[] strings = SplitStringBySpaces(pathString).ToArray();

            for (int i = 0; i < strings.Count(); i++)
            {
                string s = SanitizeLongPath(strings[i]);
                sb.Append(s + (i < strings.Count() - 1 ? " " : string.Empty));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Strip the long prefix off the paths from the given string if they are shorter than MAX_PATH.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string StripLongPaths(string str, bool alwaysStrip = false)
        {
            var sb = new StringBuilder();

            // Same splitting as SanitizeLongPaths, so the output is rejoined with single spaces.
            string[] strings = SplitStringBySpaces(str).ToArray();

            for (int i = 0; i < strings.Count(); i++)
            {
                string s = strings[i];

                // The length is measured with the prefix still attached. A 258-character path plus
                // the 4-character prefix is 262, which is not below MAX_PATH, so that path keeps
                // its prefix.
                if (s.Length < MAX_PATH | alwaysStrip)
                    s = s?.Replace(LongPathPrefix, "");

                sb.Append(s + (i < strings.Count() - 1 ? " " : string.Empty));
            }

            return sb.ToString();
        }

        public static Version AppVersion
        {
            get
            {
                try
                {
                    // Reads the file version of the entry assembly, not its assembly version.
                    Assembly asm = Assembly.GetEntryAssembly();
                    if (asm == null)
                    {
                        asm = Assembly.GetExecutingAssembly();
                    }

                    var version = FileVersionInfo.GetVersionInfo(asm.Location).FileVersion;
                    return new Version(version);
                }
                catch (Exception ex)
                {
                    // Any failure, such as an empty Location or a non-numeric FileVersion, falls
                    // back to DEFAULT_NDI_APPVERSION instead of throwing.
                    Logger.Instance.Log(ex, true);
                    return Utils.DEFAULT_NDI_APPVERSION; //Default legacy engine version
                }
            }
        }

        /// <summary>
        /// Tests to see if the passed assembly is part of the NDI by checking to see if the assembly token
        /// matches the token for the assembly on which the application was launched.
        /// </summary>
        /// <param name="asm">The assembly for which to test.</param>
        /// <returns>True if the passed assembly belongs to NDI, false otherwise.</returns>
        public static bool IsValidNDIAssembly(Assembly asm)
        {
            if (asm == null) return false;

            // Compares the public key token of the given assembly with the cached token of the
            // entry assembly. Retrieving the entry token can throw ApplicationException if the
            // company check fails.
            var tok1 = GetTokenFromAssembly(asm);
            var tok2 = GetTokenFromEntryAssembly();

            return tok1.CompareTo(tok2);
        }

        static byte[] GetTokenFromEntryAssembly()
        {
            // This is a second cache, separate from entryToken, that holds raw bytes. It shares
            // tokenCheckLock and applies the same company check.
            lock (tokenCheckLock)
            {
                if (_entryToken == null)
                {
                    try
                    {
                        Assembly asm = Assembly.GetEntryAssembly();
                        if (asm == null)
                        {
                            asm = Assembly.GetExecutingAssembly();
                        }

                        var attr = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(asm,
                                                                       typeof(AssemblyCompanyAttribute), false);
                        if (!attr.Company.Equals(COMPANY_NAME, StringComparison.Ordinal))
                        {
                            Logger.Instance.Log("Unauthorized application.  Entry Assembly name: " + asm.GetName().ToString(), ErrorLevel.Error, true);
                            throw new MugenException("Unauthorized application.");
                        }
                        _entryToken = asm.GetName().GetPublicKeyToken();
                    }
                    catch (MugenException mugEx)
                    {
                        throw new ApplicationException(mugEx.Message, mugEx);
                    }
                    catch (Exception strEx)
                    {
                        throw new ApplicationException("Unable to read application assembly information.", strEx);
                    }
                }

                return _entryToken;
            }
        }

        /// <summary>
        /// Returns the bytes that make up the assembly's public key token.
        /// </summary>
        /// <param name="asm"></param>
        /// <returns></returns>
        static byte[] GetTokenFromAssembly(Assembly asm)
        {
            if (asm == null)
                return null;

            return asm.GetName().GetPublicKeyToken();
        }

        /// <summary>
        /// Get a string builder of this html converted to text.
        /// </summary>
        /// <param name="html">The HTML string</param>
        /// <returns>Cleaned Text</returns>
        public static StringBuilder GetRemoveHTMLTagsStringBuilder(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
                return new StringBuilder();

            // List items are written as "- " bullets. Each level of enclosing <ul> adds
            // identDefaultSize spaces.
            const string bulletPoint = @"- ";
            const char newLine = '\n';

            //Script removal from: http://www.4guysfromrolla.com/articles/040404-1.aspx
            // Create an instance of the HTMLDoc class
            var htmlDoc = new HtmlDocument();

            // script, style and comment nodes are removed first so their contents never reach the
            // text. ToList is needed because removing nodes while enumerating Descendants would
            // change the sequence being walked.
            htmlDoc.LoadHtml(html);

            // Loop on <script> and  <style> tags and remove them from Document
            htmlDoc.DocumentNode.Descendants()
                .Where(n => n.Name == "script" || n.Name == "style" || n.Name == "#comment")
                .ToList()
                .ForEach(n => n.Remove());

            // Get all the InnerTexts
            var retVal = new StringBuilder();

            try
            {
                // The walk is in document order. Text comes only from leaf nodes, so text nested
                // in elements is appended once and not repeated by each ancestor's InnerText.
                foreach (HtmlNode node in htmlDoc.DocumentNode.DescendantsAndSelf())
                {
                    int currentStringLength = retVal.Length;
                    if (node.Name.Equals("li"))
                    {
                        // Counts how many times "/ul" occurs in the node's XPath. For
                        // /html/body/ul/li/ul/li the count is 2, giving 6 spaces of indent.
                        var countUlOnXPath = node.XPath.Select((c, i) => node.XPath.Substring(i)).Count(sub => sub.StartsWith("/ul"));

                        //add tabs
                        var nesting = new string(' ', countUlOnXPath * identDefaultSize);

                        // A bullet always starts on a fresh line, but no blank line is added when
                        // the text already ends in a newline.
                        if (currentStringLength > 0 && retVal[currentStringLength - 1] != newLine)
                        {
                            retVal.AppendLine();
                        }
                        retVal.Append(nesting).Append(bulletPoint);
                    }

                    if (!node.HasChildNodes)
                    {
                        string text = node.InnerText;

                        if (!string.IsNullOrEmpty(text))
                        {
                            // InnerText is still HTML-encoded, so entities such as &amp; are
                            // decoded here.
                            retVal.Append(HttpUtility.HtmlDecode(text));
                        }
                    }
                    // The check uses the length captured before this node's own output. A <p>
                    // therefore adds a line break only if text came before it.
                    if (node.Name.Equals("p", StringComparison.InvariantCulture) &&
                        currentStringLength > 0 && retVal[currentStringLength - 1] != newLine)
                    {
                        retVal.AppendLine();
                    }
                }
            }
            catch (Exception ex)
            {
                // On any parsing failure the caller gets a fixed placeholder instead of partial
                // text. The input and the partial output are logged.
                Logger.Instance.Log(string.Format("Error removing HTML tags from text:\n input:{0}\n current string:{1}\n exception:{2}", html, retVal.ToString(), ex.ToString()), ErrorLevel.Info, isInstaller: true);

                retVal.Clear();
                retVal.Append("Description not available.");
            }
            // Return the text:
            return retVal;
        }

        /// <summary>
        /// Removes html tags from the provided string.
        /// </summary>
        /// <param name="html">The text to operate on.</param>
        ///<returns>The provided <paramref name="html">html</paramref>, without tags.</returns>
        public static string RemoveHTMLTags(string html)
        {
            return GetRemoveHTMLTagsStringBuilder(html).ToString();
        }

        /// <summary>
        /// Generates a stream from the givens string.
        /// </summary>
        /// <param name="str">The string from which to generate a stream.</param>
        /// <returns>A stream generated from the provided string.</returns>
        public static Stream GenerateStreamFromString(string str)
        {
            // The writer is deliberately not disposed, because disposing it would close the
            // stream. The caller owns the returned stream and must dispose it. It is positioned at
            // 0 and encoded in UTF-8.
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(str);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        #region folders/paths
        /// <summary>
        /// Gets configured permanent storage folder.
        /// 
        /// If folder does not exist, it will be created when calling this function.
        /// </summary>
        /// <returns>Path to permanent storage folder.</returns>
        /// <remarks>
        /// Perm Storage is %localappdata%\Cyletec\NDI\zarf
        /// </remarks>
        public static string GetZarfPermanentStorage()
        {
            var folderPath = Path.Combine(Utils.NDIApplicationDataFolder, ZARF_PERM_STORAGE_FOLDER);

            bool successFlag = true;

            //check if folder exists
            if (!FileSystemUtils.DirectoryExists(folderPath))
            {
                // Creation is attempted only when the folder is missing. If creation fails,
                // DirectoryNotFoundException is thrown instead of returning an unusable path.
                successFlag = FileSystemUtils.SafeDirectoryCreate(folderPath);
            }

            if (!successFlag)
            {
                throw new DirectoryNotFoundException(folderPath);
            }

            return folderPath;
        }

        /// <summary>
        /// Returns the user's %local AppData% folder path.
        /// </summary>
        public static string NDIApplicationDataFolder
        {
            get
            {
                // Every NDI folder below is rooted at LocalApplicationData\<company>\NDI.
                return Path.Combine(SpecialFolders.Instance.LocalApplicationData, COMPANY_NAME, "NDI");
            }
        }

        /// <summary>
        /// Returns the temp folder path within the user's %local AppData% folder.
        /// </summary>
        public static string NDIApplicationTempFolder
        {
            get
            {
                return Path.Combine(SpecialFolders.Instance.LocalApplicationData, COMPANY_NAME, "NDI", "Temp");
            }
        }

        public static string NDIApplicationTempFolderLongPath
        {
            get
            {
                // Plain string concatenation. The folder path must already be absolute for the
                // \\?\ prefix to be valid.
                return (Path.DirectorySeparatorChar == '\\' ? LongPathPrefix : string.Empty) + NDIApplicationTempFolder;
            }
        }

        /// <summary>
        /// Returns the user's App Data folder path that supports updates
        /// </summary>
        public static string NDIApplicationUpdateFolder
        {
            get
            {
                return Path.Combine(SpecialFolders.Instance.LocalApplicationData, COMPANY_NAME, "NDI", "Updates");
            }
        }

        /// <summary>
        /// Returns the tracking folder path.
        /// </summary>
        public static string NDIInstallationTrackingFolder
        {
            get
            {
                return Path.Combine(SpecialFolders.Instance.LocalApplicationData, COMPANY_NAME, "NDI", "Tracking");
            }
        }
        public static string NDIInstallationTrackingFolderLongPath
        {
            get
            {
                return (Path.DirectorySeparatorChar == '\\' ? LongPathPrefix : string.Empty) + NDIInstallationTrackingFolder;
            }
        }
        public static string NDIInstallationTrackingEnvironmentFolder(Guid guid)
        {
            // One subfolder per environment GUID, using the default "D" format with hyphens, under
            // the prefixed tracking folder.
            return Path.Combine(NDIInstallationTrackingFolderLongPath, guid.ToString());
        }

        /// <summary>
        /// Returns the location where the application entry point resides.
        /// </summary>
        public static string NDIEntryAssemblyLocation
        {
            get
            {
                return Cyletec.NDI.Utilities.SpecialFolders.Instance.ApplicationRoot;
            }
        }

        /// <summary>
        /// Returns the NDIGlobalConfiguration.config file path.
        /// </summary>
        public static string NDIGlobalConfigurationFilePath
        {
            get
            {
                return Path.Combine(SpecialFolders.Instance.ApplicationRoot, "NDIGlobalConfiguration.config");
            }
        }

        public const string MANIFEST_FILE = "manifest.xml";
        public const string RECORDER_FILE = "recorder.xml";
        public const string INDEX_FILE = "NDIContentIndex.xml";

        public const string INSTALLATIONSEQUENCE_FILE = "installationsequence.xml";

        /// <summary>
        /// Returns the path to the manifest file
        /// </summary>
        public static string NDIManifestFilePath { get { return Path.Combine(NDIApplicationDataFolder, MANIFEST_FILE); } }

        /// <summary>
        /// Returns the path to the recorder file
        /// </summary>
        public static string NDIRecorderFilePath { get { return Path.Combine(NDIApplicationDataFolder, RECORDER_FILE); } }

        /// <summary>
        /// Allows the call to explicitly request the App Data directory
        /// </summary>
        public static void EnsureAppDataDirectory()
        {
            //it doesn't have to exist
            var appDataFolder = NDIApplicationDataFolder;

            //create if it doesn't already exist
            if (!FileSystemUtils.DirectoryExists(appDataFolder))
            {
                // The result of creation is ignored here. Unlike GetZarfPermanentStorage, this
                // method never throws for a folder it could not create.
                FileSystemUtils.SafeDirectoryCreate(appDataFolder);
            }
        }
        #endregion

        #region strings
        public const string RegexRemoveQuotation = "^\"?((?<=\").+?(?=\"(?!.))|.+)->\"?((?<=\").+?(?=\")|.+)\"?";

        public static string StripQuotes(string input)
        {
            if (input == null) return null;

            // If the input starts with a quoted segment, only the text inside the first pair of
            // quotes is returned and everything after it is dropped. For example, "C:\a b\x.exe"
            // -y becomes C:\a b\x.exe. Input that does not start with a quote is returned
            // unchanged.
            return Regex.Replace(input, "^\"([^\"]*)\".*$", "$1");
        }

        public static List<string> SplitStringBySpaces(string input)
        {
            if (string.IsNullOrEmpty(input))
                return new List<string>();

            //borrowed from: http://stackoverflow.com/questions/554013/regular-expression-to-split-on-spaces-unless-in-quotes

            var splitStrings = Regex.Split(input, "(?<=^[^\"]*(?:\"[^\"]*\"[^\"]*)*) (?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");

            if (splitStrings == null || splitStrings.Length == 0)
            {
                return new List<string>();
            }

            var splitList = splitStrings.ToList();

            // Consecutive spaces produce empty pieces, and those are dropped here.
            return splitList.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
        }

        public static void SplitExecutableFromArgumentsInCommand(string inputCommand, out string executable, out string arguments)
        {
            executable = string.Empty;
            arguments = string.Empty;

            if (!string.IsNullOrEmpty(inputCommand))
            {
                var splitStrings = SplitStringBySpaces(inputCommand);

                if (splitStrings != null && splitStrings.Count > 0)
                {
                    executable = splitStrings[0]; //first is the executable
                    // The arguments keep their leading space. For example, "\"C:\a b\x.exe\" -y"
                    // gives executable "C:\a b\x.exe" with its quotes and arguments " -y". This
                    // relies on the first token starting at index 0, so leading spaces in the
                    // input would shift the cut.
                    arguments = inputCommand.Remove(0, executable.Length); // remove the command and the rest are the arguments.
                }
            }

        }

        public static string SizeConverter(ulong value, bool autoScale = false)
        {
            decimal size = value;
            string[] sizes = { Messages.InstallerModel_UnitsBytes, Messages.InstallerModel_UnitsKilo, Messages.InstallerModel_UnitsMega, Messages.InstallerModel_UnitsGiga, Messages.InstallerModel_UnitsTera, Messages.InstallerModel_UnitsPeta, Messages.InstallerModel_UnitsExa, Messages.InstallerModel_UnitsZetta, Messages.InstallerModel_UnitsYotta };

            if (autoScale)
            {
                // Scale the size at which we should use MB, GB, TB, etc then do a standard conversion.
                int scaleFactor = 0;
                // Rounding means anything from 512 of a unit upward moves to the next unit. For
                // example, 600 bytes shows as "0.6 KB"-style output and 1536 bytes as "1.5" in
                // kilo units.
                while (Math.Round(size / 1024, 0) >= 1)
                {
                    size /= 1024;
                    scaleFactor++;
                }

                // The scale index must stay below sizes.Length. A ulong can reach at most the exa
                // unit, so this always holds.
                return string.Format("{0:n1} {1}", size, sizes[scaleFactor]);
            }
            else
            {
                // The fixed scale always reports megabytes with two decimals and never less than
                // 0.01. That means 0 bytes shows as 0.01 and 1,048,576 bytes as 1.00.
                size = Math.Max((size / (1024 * 1024)), (decimal)0.01);
                return string.Format("{0} {1}", size.ToString("F2"), Messages.InstallerModel_UnitsMega);
            }
        }

        public static ulong SizeDecoder(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
            {
                throw new ArgumentException("stringValue");
            }

            // The expected format is exactly "<number> <unit>", separated by spaces. Any other
            // count of parts throws.
            string[] stringParts = stringValue.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (stringParts == null || stringParts.Length != 2)
            {
                throw new ArgumentException("stringValue");
            }

            string[] sizes = { Messages.InstallerModel_UnitsBytes, Messages.InstallerModel_UnitsKilo, Messages.InstallerModel_UnitsMega, Messages.InstallerModel_UnitsGiga, Messages.InstallerModel_UnitsTera, Messages.InstallerModel_UnitsPeta, Messages.InstallerModel_UnitsExa, Messages.InstallerModel_UnitsZetta, Messages.InstallerModel_UnitsYotta };


            // The number must be whole. AllowDecimalPoint accepts "3.00", but a nonzero fraction
            // such as "1.5" throws OverflowException. Parsing uses the current culture, matching
            // SizeConverter's output.
            ulong size = ulong.Parse(stringParts[0], System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CurrentCulture);


            // The unit must match one of the localized unit strings exactly.
            if (!sizes.Contains(stringParts[1]))
            {
                throw new ArgumentException("stringValue");
            }

            int scaleFactor = Array.IndexOf(sizes, stringParts[1]);

            // Multiplies by 1024 once per unit step, so "3" in mega units gives 3,145,728.
            while (scaleFactor > 0)
            {
                size *= 1024;
                --scaleFactor;
            }

            return size;
        }
        public static byte[] GetHash(string inputString)
        {
            if (inputString == null)
                throw new ArgumentNullException("inputString");

            // MD5 is used here as a content fingerprint. The result is 16 bytes.
            HashAlgorithm algorithm = MD5.Create(); //(or MD5 SHA256 etc.)

            return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        public static string GetHashString(string inputString)
        {
            if (inputString == null)
                throw new ArgumentNullException("inputString");

            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetHash(inputString))
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }

        /// <summary>
        /// Determines if the given string is null, empty or whitespace
        /// <see cref="String.IsNullOrEmpty"/>
        /// </summary>
        /// <param name="value">The string to check</param>
        /// <remarks>
        /// This method is intended to replace string.IsNullOrEmpty, because it 
        /// removes the redundancy of also allowing strings that are a collection of whitespace characters, 
        /// to also be considered as a "missing" string value.
        /// </remarks>
        /// <returns>True if the given string is null, empty or whitespace, false otherwise</returns>
        public static bool IsStringMissing(string value)
        {
            //Apparently "string" is weird in that it's a class (reference type) but passes compare by value due
            //to defining the == operator to do so.  As such, we can actually compare against null to get our desired
            //results.
            //http://msdn.microsoft.com/en-us/library/362314fe.aspx#Y743

            //"value == null" is equivalent to string.IsNullOrEmpty(), but it has the added benefit of
            //comparing value to string.Empty 
            //this method "IsStringMissing" checks for empty string and white space too.
            return string.IsNullOrEmpty(value) || value.Trim() == string.Empty;
        }

        #endregion

        #region Conversion Functions
        /// <summary>
        /// Converts a string to a .net SecureString.
        /// </summary>
        /// <param name="unsecure">The string to be converted.</param>
        /// <returns>The resulting SecureString.</returns>
        public static SecureString UnsecureStringToSecure(string unsecure)
        {
            var retVal = new SecureString();

            // A null or empty input gives an empty SecureString instead of throwing. The caller
            // owns and should dispose the result.
            if (!string.IsNullOrEmpty(unsecure))
            {
                foreach (var c in unsecure.ToCharArray())
                {
                    retVal.AppendChar(c);
                }
            }

            return retVal;
        }

        public static bool IsUrlValid(string url)
        {
            var isValid = false;

            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    // Only absolute URIs pass, because the single-argument Uri constructor rejects
                    // relative strings.
                    new Uri(url);

                    isValid = true;
                }
            }
            catch (ArgumentNullException)
            {
            }
            catch (UriFormatException)
            {
            }

            return isValid;
        }

        /// <summary>
        /// Converts a secure string to a plain text string.
        /// </summary>
        /// <param name="secure">The SecureString to be unsecured.</param>
        /// <returns>The unsecured string.</returns>
        public static string SecureStringToUnsecure(SecureString secure)
        {
            string unsecure = null;

            if (secure == null)
            {
                var ex = new ArgumentNullException("secure");
                Logger.Instance.Log(ex.ToString(), ErrorLevel.Error, true);
                throw ex;
            }

            var intPtr = IntPtr.Zero;

            try
            {
                // The plain text is copied to unmanaged memory, read into a managed string, and
                // then zeroed and freed in finally. Only the returned managed string outlives the
                // call.
                intPtr = Marshal.SecureStringToGlobalAllocUnicode(secure);
                unsecure = Marshal.PtrToStringUni(intPtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(intPtr);
            }

            return unsecure;
        }

        /// <summary>
        /// Tests to determine if the specified root path is a valid path combined with the directory supplied.
        /// </summary>
        /// <param name="root">The root to begin with.</param>
        /// <param name="envName">The directory to add to root.</param>
        /// <param name="testCreateIfNotExist">Determines if a test directory should be created if directory does not exist.</param>
        /// <returns></returns>
        public static bool IsEnvironmentPathValid(string root, string envName, bool testCreateIfNotExist = false)
        {
            Stack<string> deletePath = new Stack<string>();
            try
            {
                // Relative roots are rejected before any disk access.
                if (!Path.IsPathRooted(root))
                    return false;

                root = root.Replace('/', '\\');
                bool isUnc = root.StartsWith(@"\\");
                root = root.Replace(@"\\", @"\");
                if (isUnc)
                    root = @"\" + root;
                // Slashes are normalized and doubled separators collapsed before GetFullPath. A
                // UNC root keeps its leading "\\" in this step.
                root = Path.GetFullPath(root);
                var test = Path.Combine(root, envName);
                if (test.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                    return false;

                // An existing directory, or an unprobed path when creation is not requested,
                // counts as valid once the syntax checks pass.
                if (FileSystemUtils.DirectoryExists(test))
                {
                    return true;
                }

                if (!testCreateIfNotExist)
                {
                    return true;
                }
                else
                {
                    // Before creating anything, every prefix of the target that does not exist yet
                    // is recorded. The finally block can then remove exactly the directories this
                    // probe created.
                    var pathSegments = root.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (!string.IsNullOrEmpty(envName))
                        pathSegments.Add(envName);

                    var sumPath = string.Empty;
                    foreach (var seg in pathSegments)
                    {
                        if (string.IsNullOrEmpty(sumPath))
                            sumPath = (isUnc ? @"\\" : string.Empty) + seg;
                        else
                            sumPath = sumPath + (@"\" + seg);
                        if (!FileSystemUtils.DirectoryExists(sumPath))
                            deletePath.Push(sumPath);
                    }

                    // Creating the directory proves the location is writable. The probe never
                    // leaves this directory behind, because the finally block deletes it.
                    Directory.CreateDirectory(test);

                    return true;
                }
            }
            catch (ArgumentException ex)
            {
                //this exception says some character was illegal, and we can quietly catch this
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                return false;
            }
            catch (IOException ex)
            {
                return false;
            }
            catch (NotSupportedException ex)
            {
                return false;
            }
            finally
            {
                // The stack pops the deepest path first. Only directories that were missing before
                // the probe are deleted, so existing ones are never touched. Delete failures are
                // ignored, so cleanup cannot override the return value.
                while (deletePath.Count > 0)
                {
                    string dp = deletePath.Pop();

                    try
                    {
						if (FileSystemUtils.DirectoryExists(dp))
                            Directory.Delete(dp, true);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

        }

        /// <summary>
        /// Encase some 'path', especially if it's a result of a macro expansion, in quotes.  This is due to an idiosyncracy of the MSBuild project 
        /// system, which has issues with spaces in file names.
        /// </summary>
        /// <param name="path">The string to potentially be enclosed.</param>
        /// <returns>A path enclosed in quotes.</returns>
        public static string QuotifyPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            path = path.Trim();

            // Text that already starts with a quote is returned unchanged, and so is a single
            // token.
            if (path.StartsWith("\""))
            {
                return path;
            }


            var args = SplitStringBySpaces(path);
                
            if(args.Count == 1)
            {
                return path;
            }

            var exeArgs = new StringBuilder();
            var otherArgs = new StringBuilder();
            bool hitNonFileStuff = false;

            for (var i = 0; i<args.Count; i++)
            {
                // A token starting with '/', '-' or a single backslash marks the start of switches
                // and arguments. A leading "\\" is treated as a UNC path and kept as part of the
                // executable.
                if (args[i].StartsWith("/") || args[i].StartsWith("-")  || (args[i].StartsWith("\\") && !args[i].StartsWith(@"\\")) )
                {
                    hitNonFileStuff = true;
                }

                if (!hitNonFileStuff)
                {
                    if (exeArgs.Length == 0)
                    {
                        exeArgs.Append(args[i]);
                    }
                    else
                    {
                        exeArgs.Append(" ").Append(args[i]);
                    }

                    // A dot with no later backslash is taken as a file extension. That token ends
                    // the executable part and everything after it is an argument. For example,
                    // C:\Program Files\app.exe /s becomes "C:\Program Files\app.exe" /s.
                    var posFileExt = args[i].IndexOf(".");
                    if( posFileExt > 0 && args[i].IndexOf(@"\", posFileExt) == -1)
                    {
                        hitNonFileStuff = true;
                    }
                }
                else
                {
                    if (otherArgs.Length == 0)
                    {
                        otherArgs.Append(args[i]);
                    }
                    else
                    {
                        otherArgs.Append(" ").Append(args[i]);
                    }
                }
            }

            // Quotes are added only when the executable part actually contains a space. Otherwise
            // the original text is returned.
            if (exeArgs.ToString().Contains(" "))
            {
                //insert quotation at first and last index
                exeArgs.Insert(0, '\"');
                exeArgs.Insert(exeArgs.Length, '\"');

                if (otherArgs.Length > 0)
                    exeArgs.Insert(exeArgs.Length, ' ');

                return exeArgs.ToString() + otherArgs.ToString();
            }
             
            return path;
        }

        public static string ExpandPaths(string path, string file, bool expandMacros = false)
        {
            string[] directoryHasFile;
            string expandFile = string.Empty;
            try
            {
                // A name without a dot is returned unchanged, without any disk search.
                if (file.IndexOf('.') < 0)
                {
                    return file;
                }

                //see if there's some wildcard in there that we need to expand.
                var hasPattern = false;
                if (file.Contains("*.") || file.Contains(".*"))
                {
                    hasPattern = true;
                }

                // The bitwise | evaluates both sides. expandMacros forces a disk search even when
                // the name contains a wildcard.
                if (!hasPattern | expandMacros)
                {
                    var trimFile = file.Trim('\"');
                    if (Path.IsPathRooted(trimFile))
                    {
                        return file;
                    }

                    // Searches the whole tree under path. Every match is quoted if it needs
                    // quoting and joined with spaces, so one name can expand to several paths.
                    directoryHasFile = Directory.GetFiles(path, trimFile, SearchOption.AllDirectories);
                    if (directoryHasFile.Length > 0)
                    {
                        var sb = new StringBuilder();
                        foreach (var f in directoryHasFile)
                        {
                            if (sb.Length > 0)
                                sb.Append(" ");

                            sb.Append(QuotifyPath(f));

                        }

                        expandFile = sb.ToString();
                    }
                    else
                    {
                        //couldn't find it
                        expandFile = file;
                    }
                }
                else
                {
                    //ok the file has a wildcard - but we can't check for it
                    //because the file will come from external source
                    expandFile = "\"" + Path.Combine(path, file) + "\"";
                }

                return expandFile;
            }
            catch (ArgumentException) { } // an argument was out of bounds
            catch (UnauthorizedAccessException) { } // access to directory was insufficient
            catch (DirectoryNotFoundException) { } // couldn't find the path
            catch (PathTooLongException) { } // the path given was way too long
            catch (IOException) { } // generic io exception
            catch (NotSupportedException) { } // we aren't running on IO format that is supported

            //no expansion, just return original file string that was passed in
            return file;
        }
        #endregion Conversion Functions

        #region helpers
        /// <summary>
        /// Returns true if the path exists as either a directory or a file. Null and empty paths
        /// return false.
        /// </summary>
        public static bool SafeHDDEntityExistCheck(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            if (FileSystemUtils.DirectoryExists(path))
                return true;

            if (File.Exists(path))
                return true;

            return false;
        }

        public static DateTime? AddDaysIfPossible(this DateTime? dt, double days)
        {
            if (!dt.HasValue)
                return dt;

            // The date is returned unchanged when adding the days would leave the DateTime range,
            // so this method never throws ArgumentOutOfRangeException. Zero days returns the date
            // as is.
            if (days > 0)
            {
                if (dt >= DateTime.MaxValue.AddDays(-days))
                    return dt;
            }
            else if (days < 0)
            {
                if (dt <= DateTime.MinValue.AddDays(-days))
                    return dt;
            }

            dt = dt.HasValue ? dt.Value.AddDays(days) : (DateTime?)null;

            return dt;
        }
        #endregion helpers

        #endregion Old Code
    }
}
