using System;
using System.Text;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Extension-method forms of the static helpers in Utils and FileSystemUtils, as the callers write them.
    /// </summary>
    public static class UtilsExtensions
    {
        public static bool SafeFileDelete(this string fileName, int retries = 1)
        {
            return FileSystemUtils.SafeFileDelete(fileName, retries);
        }

        public static string TokenReplacement(this string data, string token, string replacement)
        {
            return Utils.TokenReplacement(data, token, replacement);
        }

        public static string StripQuotes(this string input)
        {
            return Utils.StripQuotes(input);
        }

        public static Guid GenerateGuidFromSha1(this string sha1Hash)
        {
            return Utils.GenerateGuidFromSha1(sha1Hash);
        }

        public static string RemoveHTMLTags(this string html)
        {
            return Utils.RemoveHTMLTags(html);
        }

        /// <summary>
        /// The older Utils split a text on the configured two-language delimiter; this generation
        /// configures none, and without one the text is returned unchanged.
        /// </summary>
        public static string GetSingleLanguageStringFromDualDualLanguage(this string dualLanguageText)
        {
            return dualLanguageText;
        }

        /// <summary>
        /// Short form of a duration for progress texts: "1h 02m 03s", "2m 03s" or "3s".
        /// </summary>
        public static string ToDisplayString(this TimeSpan span)
        {
            var text = new StringBuilder();
            if (span.TotalHours >= 1)
            {
                text.Append($"{(int)span.TotalHours}h {span.Minutes:00}m ");
            }
            else if (span.Minutes > 0)
            {
                text.Append($"{span.Minutes}m ");
            }
            return text.Append(span.TotalMinutes >= 1 ? $"{span.Seconds:00}s" : $"{span.Seconds}s").ToString();
        }
    }
}
