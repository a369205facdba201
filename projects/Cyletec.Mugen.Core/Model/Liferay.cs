using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Locale names of the portal (Liferay form, "en_US") for the ISO language tags the client uses
    /// ("en", "en-US"); the manifest is requested with the portal form.
    /// </summary>
    public static class Liferay
    {
        public static readonly Dictionary<string, string> ISOToLiferayLocales = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "en", "en_US" },
            { "en-US", "en_US" },
            { "ja", "ja_JP" },
            { "ja-JP", "ja_JP" },
            { "jp", "ja_JP" }
        };
    }
}
