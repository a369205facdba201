/*
 * String helpers that parse an optional int, match suffixes, remove characters not allowed in file
 * names and trim trailing directory separators.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    public static partial class StringExtensions
    {
        public static int? AsNullableInt(this string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                return null;
            }

            // TryParse also returns false on overflow, so "99999999999" gives null instead of
            // throwing.
            if (int.TryParse(val, out int i))
            {
                return i;
            }

            return null;
        }

        public static bool EndsWithAny(this string val, System.Collections.Generic.IEnumerable<string> potentialMatches)
        {
            if (string.IsNullOrEmpty(val) || potentialMatches == null)
            {
                return false;
            }

            // An empty string among the matches matches any non-empty val.
            return potentialMatches.Any(i => val.EndsWith(i));
        }

        public static bool EndsWithAny(this string val, System.Collections.Generic.IEnumerable<string> potentialMatches, System.StringComparison comparisonType)
        {
            if (string.IsNullOrEmpty(val) || potentialMatches == null)
            {
                return false;
            }

            return potentialMatches.Any(i => val.EndsWith(i, comparisonType));
        }

        /// <summary>
        /// Built once: a character class of every character the platform forbids in file names,
        /// which ToSafeFileName deletes.
        /// </summary>
        private static readonly Regex invalidFileNameCharsRegex = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]");

        public static string ToSafeFileName(this string str) => invalidFileNameCharsRegex.Replace(str, "");

        public static string TrimTrailingDirectorySeparator(this string val)
        {
            // Strings of three characters or fewer are left alone, so a root such as C:\ keeps its
            // separator; C:\dir\\ becomes C:\dir, since every trailing separator is trimmed.
            if (val.Length > 3)
            {
                val = val.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }

            return val;
        }
    }
}
