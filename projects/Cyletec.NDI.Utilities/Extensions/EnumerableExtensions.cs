/*
 * Null-tolerant helpers over sequences: conversions to StringCollection, HashSet and Dictionary,
 * empty results for null, and equality checks that treat a null sequence as equal to an empty one.
 * The methods are independent of each other, except that ToHashSet and ToHashSetOrNull share one
 * private overload and differ only in what a null source yields.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action eagerly over every item, then returns the same reference, so a lazy
        /// source is enumerated again by whoever reads the result.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            foreach (var item in collection)
            {
                action(item);
            }

            return collection;
        }

        /// <summary>
        /// Non-generic emptiness test that stops at the first element; a null source counts as
        /// empty and gives false.
        /// </summary>
        public static bool Any(this IEnumerable source)
        {
            if (source != null)
            {
                foreach (var item in source)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With nullIfEmpty set, both a null and an empty source return null; otherwise both return
        /// an empty collection.
        /// </summary>
        public static StringCollection ToStringCollection(this IEnumerable<string> obj, bool nullIfEmpty = false)
        {
            if (obj == null)
            {
                return nullIfEmpty ? null : new StringCollection();
            }

            var ssf = new StringCollection();
            ssf.AddRange(obj.ToArray());

            if (nullIfEmpty && ssf.Count == 0)
            {
                return null;
            }

            return ssf;
        }

        /// <summary>
        /// A null source stays null here, while ToHashSet below returns an empty set; a non-null
        /// source is copied with its duplicates dropped.
        /// </summary>
        public static HashSet<T> ToHashSetOrNull<T>(this IEnumerable<T> source)
        {
            return source.ToHashSet(null);
        }

        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
        {
            return source.ToHashSet(new HashSet<T>{});
        }

        private static HashSet<T> ToHashSet<T>(this IEnumerable<T> source, HashSet<T> valueIfNull)
        {
            return source != null ? new HashSet<T>(source) : valueIfNull;
        }

        public static HashSet<string> ToHashSet(this StringCollection obj)
        {
            return obj == null ? new HashSet<string>() : obj.Cast<string>().ToHashSet();
        }

        /// <summary>
        /// Returns null for a null source, unlike the HashSet helpers; Dictionary.Add throws on a
        /// duplicate or null key, so [(a,1),(a,2)] fails instead of keeping the last value.
        /// </summary>
        public static Dictionary<string, string> ToDictionary(this IEnumerable<KeyValuePair<string, string>> obj)
        {
            if (obj == null)
            {
                return null;
            }

            var dict = new Dictionary<string, string>();
            foreach (var kvp in obj)
            {
                dict.Add(kvp.Key, kvp.Value);
            }

            return dict;
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
        {
            return source == null ? Enumerable.Empty<T>() : source;
        }

        public static IEnumerable<string> EmptyIfNull(this StringCollection source)
        {
            return source == null ? Enumerable.Empty<string>() : source.Cast<string>();
        }

        /// <summary>
        /// Appends one item lazily through Concat, which throws if obj is null.
        /// </summary>
        public static IEnumerable<T> ConcatSingle<T>(this IEnumerable<T> obj, T item)
        {
            return obj.Concat(new[] { item });
        }

        /// <summary>
        /// Order-sensitive; a null side equals the other only when that side is empty, so null
        /// against [] is true and null against [1] is false.
        /// </summary>
        public static bool SequenceEqualNullable<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, IEqualityComparer<TSource> comparer = null)
        {
            if (first == null && second == null)
            {
                return true;
            }

            if (first == null)
            {
                return !second.Any();
            }

            if (second == null)
            {
                return !first.Any();
            }

            if (comparer != null)
            {
                return first.SequenceEqual(second, comparer);
            }

            return first.SequenceEqual(second);
        }

        /// <summary>
        /// Sorts both sides by orderByKey and then compares in order, so [2,1] equals [1,2], but
        /// duplicates still count and [1,1,2] differs from [1,2]. OrderBy is stable, so distinct
        /// items that share a key keep their input order and can make otherwise matching sets
        /// compare unequal.
        /// </summary>
        public static bool SetEqualNullable<TSource, TKey>(this IEnumerable<TSource> first, IEnumerable<TSource> second, Func<TSource, TKey> orderByKey,
            IEqualityComparer<TSource> comparer = null)
        {
            if (first == null && second == null)
            {
                return true;
            }

            if (first == null)
            {
                return !second.Any();
            }

            if (second == null)
            {
                return !first.Any();
            }

            if (comparer != null)
            {
                return first.OrderBy(orderByKey).SequenceEqual(second.OrderBy(orderByKey), comparer);
            }

            return first.OrderBy(orderByKey).SequenceEqual(second.OrderBy(orderByKey));
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }
    }
}
