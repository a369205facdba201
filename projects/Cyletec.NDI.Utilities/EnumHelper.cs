/*
 * Parses enum names or numeric values from strings. Parse throws ArgumentException naming the text
 * and the enum type on failure, and ParseNullable maps a null string to null but otherwise defers
 * to Parse.
 */
using System;

namespace Cyletec.NDI.Utilities
{
    public static class EnumHelper
    {
        public static T? ParseNullable<T>(string value)
            where T : struct
        {
            if (value == null)
            {
                return null;
            }

            return Parse<T>(value);
        }

        public static T Parse<T>(string value)
            where T : struct
        {
            if (Enum.TryParse(value, out T result))
            {
                return result;
            }

            throw new ArgumentException(string.Format("Could not parse \"{0}\" as \"{1}\"", value, typeof(T).Name), nameof(value));
        }
    }
}
