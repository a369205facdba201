/*
 * Reports whether a locale key is present in the shared manifest's locale table.
 */
namespace ManifestParserInterfaces
{
    public class LocaleService : Cyletec.NDI.Common.Services.ILocaleService
    {
        public bool LocaleExists(string locale)
        {
            return Cyletec.Mugen.Manifest.Locales.ContainsKey(locale);
        }
    }
}
