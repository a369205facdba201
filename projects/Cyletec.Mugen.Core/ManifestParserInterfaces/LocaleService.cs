/*
 * Reports whether a locale is a key in Manifest.Locales; the match follows that dictionary's key
 * comparison.
 */
namespace ManifestParserInterfaces
{
    using Newtonsoft.Json.Linq;
    using Cyletec.Mugen;
    using Cyletec.NDI.Common;
    using Cyletec.NDI.Common.Services;
    using Cyletec.NDI.Infrastructure;

    /// <summary>
    /// Locale Service
    /// </summary>
    public class LocaleService : ILocaleService
    {
        public bool LocaleExists(string locale)
        {
            return Manifest.Locales.ContainsKey(locale);
        }
    }
}
