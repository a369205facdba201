/*
 * Maps a Locale enum value to a CultureInfo. The en and ja members get explicit culture names, and
 * every other member is built from its enum member name.
 */
using Cyletec.DevInterface.CommandlineParser;
using System.Globalization;

namespace Cyletec.DevInterface.CommandLineApp
{
    public static class LocaleConverter
    {
        public static CultureInfo LanguageLocaleToCultureInfo(Locale input)
        {
            return new System.Globalization.CultureInfo(input.ToString());
        }
        public static CultureInfo IetfLocaleToCultureInfo(Locale input)
        {
            switch (input)
            {
                case Locale.en:
                    return new CultureInfo("en");
                case Locale.ja:
                    return new CultureInfo("ja");
                default:
                    // Any other member's culture name is its enum name, so a name that the
                    // platform doesn't recognise makes the CultureInfo constructor throw
                    // CultureNotFoundException.
                    return LanguageLocaleToCultureInfo(input);
            }
        }

        public static System.Globalization.CultureInfo ToCultureInfo(this Locale locale)
        {

            return LocaleConverter.IetfLocaleToCultureInfo(locale);
        }

    }
}
