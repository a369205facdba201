namespace ManifestParserInterfaces
{
    using Newtonsoft.Json.Linq;
    using Cyletec.Mugen;
    using Cyletec.TORRALIX.Common;
    using Cyletec.TORRALIX.Common.Services;
    using Cyletec.TORRALIX.Infrastructure;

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
