/*
 * Holds three plain settings classes for devkit, environment and login choices, plus static
 * command-line helpers. MatchPattern compares a string with a pattern in one of three modes, tried
 * in order: a /regex/flags form, a glob containing * or ?, then plain case-insensitive equality.
 * The redirection checks ask kernel32 for a standard handle and its file type, and treat anything
 * other than a character device as redirected.
 */
using System;

namespace Cyletec.DevInterface.CommandlineParser
{
    public sealed class gsDevkitSelector
    {
        #region Properties

        public string Platform
        {
            get;
            set;
        }
        public string Identifier
        {
            get;
            set;
        }
        #endregion
    }
    public sealed class gsEnvironmentSelector
    {
        public string RootDir
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
    }
    public sealed class gsLoginSelector
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public gsLoginSelector()
        {
            // Defaults give a new selector a server id, the en data locale and three retries.
            ServerID = "Cyletec Developer Portal";
            DataLocale = Locale.en;
            Retries = 3;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Login Server ID
        /// </summary>
        public string ServerID
        {
            get;
            set;
        }
        /// <summary>
        /// StringEnumConverter makes Json.NET write DataLocale as its member name, not its number.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Locale DataLocale
        {
            get;
            set;
        }
        public string UserName
        {
            get;
            set;
        }
        public string NonInteractivePassword
        {
            get;
            set;
        }
        public bool SavePassword
        {
            get;
            set;
        }
        public int Retries
        {
            get;
            set;
        }

        #endregion
    }
    /// <summary>
    /// Utilities for command line apps
    /// </summary>
    public static class NDICmdUtils
    {
        /// <summary>
        /// Implicit values 0 to 3 line up with the Win32 file type codes that GetFileType returns.
        /// </summary>
        private enum FileType : uint
        {
            Unknown,
            Disk,
            Char,
            Pipe
        }
        /// <summary>
        /// These are the Win32 standard handle selectors for input, output and error.
        /// </summary>
        private enum StdHandle
        {
            Stdin = -10,
            Stdout = -11,
            Stderr = -12
        }
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern FileType GetFileType(IntPtr hdl);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern IntPtr GetStdHandle(StdHandle std);


        /// <summary>
        /// Does the string 'check' meet the criteria in 'match'
        /// </summary>
        public static bool MatchPattern(string check, string match)
        {
            // An empty string on either side gives a match only when both are empty.
            if (check.Length == 0 || match.Length == 0)
            {
                return check.Equals(match);
            }
            // REGEX check
            if (match[0] == '/' && match.IndexOf('/', 1) > -1)
            {
                // just extract the /enclosed/ pattern
                var end = match.LastIndexOf('/');
                // For "/ab+c/i" the last slash is at 5, so the pattern is "ab+c" and the options
                // are "i".
                string tofind = match.Substring(1, end - 1);
                string options = match.Substring(end + 1);

                System.Text.RegularExpressions.RegexOptions rgxoptions = System.Text.RegularExpressions.RegexOptions.None;
                // Only the letters i, m and s are honoured; any other trailing letters are
                // ignored.
                if (options.IndexOf('i') > -1)
                {
                    rgxoptions |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
                }
                if (options.IndexOf('m') > -1)
                {
                    rgxoptions |= System.Text.RegularExpressions.RegexOptions.Multiline;
                }
                if (options.IndexOf('s') > -1)
                {
                    rgxoptions |= System.Text.RegularExpressions.RegexOptions.Singleline;
                }
                try
                {
                    return System.Text.RegularExpressions.Regex.Match(check, tofind, rgxoptions).Success;
                }
                catch (ArgumentException)
                {
                    // Bad regex syntax throws ArgumentException, which is reported as no match.
                    return false;
                }
            }
            // GLOB
            if (match.IndexOf('*') > -1 || match.IndexOf('?') > -1)
            {
                // hack for regex escaping to get the point accross
                string[] special = {
                    "\\", "+", "(", ")", "[", "]", ".", "^", "$"
                };
                // Backslash is escaped first, so the backslashes added for later characters are
                // not escaped again.
                foreach (string str in special)
                {
                    match = match.Replace(str, System.Text.RegularExpressions.Regex.Escape(str));
                }
                // For "*.txt" the dot becomes "\." and the star ".*", giving "^.*\.txt$", a
                // whole-string match.
                match = match.Replace("*", ".*").Replace("?", ".");
                string fixing = "^" + match + "$";

                try
                {
                    return System.Text.RegularExpressions.Regex.Match(check, fixing, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            // Without regex or wildcards, only equality under the current culture, ignoring case,
            // counts.
            return check.Equals(match, StringComparison.CurrentCultureIgnoreCase);
        }

        internal static bool IsOutputRedirected()
        {
            var hdl = GetStdHandle(StdHandle.Stdout);
            var type = GetFileType(hdl);

            // A console is a character device; a disk file, a pipe or an unknown type counts as
            // redirected.
            return type != FileType.Char;
        }
        internal static bool IsInputRedirected()
        {
            var hdl = GetStdHandle(StdHandle.Stdin);
            var type = GetFileType(hdl);

            return type != FileType.Char;
        }
        internal static bool IsErrorRedirected()
        {
            var hdl = GetStdHandle(StdHandle.Stderr);
            var type = GetFileType(hdl);

            return type != FileType.Char;
        }
    }
}
