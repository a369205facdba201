/*
 * Extension helpers for lists and sequences: predicate search, in-place swapping,
 * order-insensitive comparison, unsigned summing, wrapping one item as a sequence, and a
 * non-generic emptiness check. SwapIf combines IndexOf and Swap to move the first match at or
 * after a position into that position.
 */
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Scans from index to the end and returns the first matching position, or -1 if none
        /// matches. For example, [3, 5, 8] with an is-even predicate gives 2.
        /// </summary>
        public static int IndexOf<T>(this IList<T> collection, Func<T, bool> predicate, int index = 0)
        {
            for (int i = index; i < collection.Count; i++)
            {
                if (predicate(collection[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        public static void Swap<T>(this IList<T> collection, int index1, int index2)
        {
            if (index1 >= collection.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (index2 >= collection.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Both items are read before either is written so that neither value is lost. Swapping
            // a position with itself leaves the list unchanged.
            T item1 = collection[index1];
            T item2 = collection[index2];

            collection[index2] = item1;
            collection[index1] = item2;
        }

        /// <summary>
        /// The search includes the slot at index itself. For example, [1, 4, 6] with is-even and
        /// index 0 finds position 1, becomes [4, 1, 6] and returns true.
        /// </summary>
        public static bool SwapIf<T>(this IList<T> collection, Func<T, bool> predicate, int index)
        {
            int target = collection.IndexOf(predicate, index);

            if (target != -1)
            {
                collection.Swap(index, target);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sorting both sides with the default comparer makes order irrelevant but keeps duplicate
        /// counts: [1, 2, 2] matches [2, 1, 2], while [1, 2] does not match [1, 2, 2].
        /// </summary>
        public static bool IsTheSameAs<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            var orderedFirst = first.OrderBy(i => i);
            var orderedSecond = second.OrderBy(i => i);

            return orderedFirst.SequenceEqual(orderedSecond);
        }

        public static UInt64 Sum<T>(this IEnumerable<T> items, Func<T, UInt64> selector)
        {
            // An empty sequence yields 0.
            return items.Aggregate(0UL, (current, item) => current + selector(item));
        }

        /// <summary>
        /// Deferred iterator that yields the item once, even when it is null.
        /// </summary>
        public static IEnumerable<T> AsEnumerable<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// Stops at the first element without walking the rest, and a null source counts as empty.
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
    }
}
