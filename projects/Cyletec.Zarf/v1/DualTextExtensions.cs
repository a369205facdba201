/*
 * Picks one string out of a language-keyed DualText for display. It prefers the current UI
 * culture, then English, then whichever entry the dictionary enumerates first.
 */
using System.Linq;
using System.Threading;

namespace Cyletec.Zarf.v1
{
    public static class DualTextExtensions
    {
        public static string GetTextForCurrentUILanguageOrFirst(this DualText dText)
        {
            if ((dText == null) || (dText.Count == 0))
                return string.Empty;

            string result = null;
            string localeInUse = "en";

            // For example, tag "ja" with keys en and ja returns the ja text; tag "fr-FR" falls
            // back to "en", and without "en" to the first entry.
            if (dText.ContainsKey(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag))
                localeInUse = Thread.CurrentThread.CurrentUICulture.IetfLanguageTag;

            if (dText.ContainsKey(localeInUse))
            {
                result = dText[localeInUse];
            }
            else
            {
                result = dText.First().Value;
            }

            return result;
        }
    }
}
