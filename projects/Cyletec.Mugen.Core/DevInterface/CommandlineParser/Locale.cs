/*
 * Lists two locales, English and Japanese, as enum values.
 */
namespace Cyletec.DevInterface.CommandlineParser
{
    public enum Locale { en, ja }
}
