/*
 * Looks up a key and returns defaultValue, which is the default of TVal unless given, when the
 * dictionary is null or has no entry for the key.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System.Collections.Generic;

    public static class IReadOnlyDictionaryExtensions
    {
        public static TVal Get<TKey, TVal>(this IReadOnlyDictionary<TKey, TVal> dict, TKey key, TVal defaultValue = default(TVal))
        {
            if (dict == null)
            {
                return defaultValue;
            }

            if (dict.TryGetValue(key, out TVal val))
            {
                return val;
            }

            return defaultValue;
        }
    }
}
