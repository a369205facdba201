/*
 * Reads typed values from a NameValueCollection by key.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System;
    using System.Collections.Specialized;

    public static class NameValueCollectionExtensions
    {
        [Obsolete("Use As<T> instead.")]
        public static T GetValue<T>(this NameValueCollection collection, string key, T defaultValue = default(T)) => collection.As(key, defaultValue);

        public static T As<T>(this NameValueCollection collection, string key, T defaultValue = default(T))
        {
            // A missing, null or empty value yields defaultValue; otherwise Convert.ChangeType
            // converts using the current culture and throws on text it cannot parse.
            if (string.IsNullOrEmpty(collection[key]))
            {
                return defaultValue;
            }

            return (T)Convert.ChangeType(collection[key], typeof(T));
        }

        public static T? AsNullable<T>(this NameValueCollection collection, string key, Func<string, T> parser) where T : struct
        {
            try
            {
                // A missing key passes null to the parser, and any exception the parser throws
                // becomes null.
                return parser(collection[key]);
            }
            catch
            {
                return null;
            }
        }
    }
}
