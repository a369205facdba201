using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Provides a series of convenience methods for manipulating actions on collections within a specified scope.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Returns the first index satisfying a condition via a predicate.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the collection</typeparam>
        /// <param name="collection">The collection to search through</param>
        /// <param name="predicate">The predicate to use to find the index</param>
        /// <param name="index">The index at which to begin searching</param>
        /// <returns></returns>
        public static int IndexOf<T>(this IList<T> collection, Func<T, bool> predicate, int index = 0)
        {
            // A start index past the end returns -1. A negative index makes the indexer throw.
            for (int i = index; i < collection.Count; i++)
                if (predicate(collection[i]))
                    return i;

            return -1;
        }

        /// <summary>
        /// Swaps the contents of two items in a collection.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the collection</typeparam>
        /// <param name="collection">The collection to modify</param>
        /// <param name="index1">The first index to modify</param>
        /// <param name="index2">The second index to modify</param>
        public static void Swap<T>(this IList<T> collection, int index1, int index2)
        {
            // Only the upper bound is checked; negative indices are left to the list's indexer.
            if (index1 >= collection.Count)
                throw new ArgumentOutOfRangeException();

            if (index2 >= collection.Count)
                throw new ArgumentOutOfRangeException();

            var first = collection[index1];
            var second = collection[index2];

            collection[index2] = first;
            collection[index1] = second;
        }

        /// <summary>
        /// Conditionally swaps an element in a collection with the first available occurence of 
        /// another item specified within a predicate.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the collection</typeparam>
        /// <param name="collection">The collection to search</param>
        /// <param name="predicate">The predicate used to find the specified item</param>
        /// <param name="index">The index to conditionally swap</param>
        /// <returns>True, if the item to swap was found; false, otherwise</returns>
        public static Boolean SwapIf<T>(this IList<T> collection, Func<T, bool> predicate, int index)
        {
            // The search starts at index itself, so if that element already matches it is swapped
            // with itself and true is returned.
            var other = collection.IndexOf(predicate, index);

            if (other != -1)
            {
                collection.Swap(index, other);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether 2 sequences (exclusive of ordering) are equal
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="first">The first collection to test</param>
        /// <param name="second">The second collection to test</param>
        /// <returns>True, if both sets contain exactly the same elements; false, otherwise</returns>
        public static bool IsTheSameAs<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            // Sorts both sequences, so T must be comparable and duplicate counts matter: {1,1,2}
            // differs from {1,2,2}.
            var firstList = first.OrderBy(i => i);
            var secondList = second.OrderBy(i => i);

            return firstList.SequenceEqual(secondList);
        }

        /// <summary>
        /// Provides a generic method by which to sum unsigned values within a collection
        /// </summary>
        /// <typeparam name="T">The encapsulating type</typeparam>
        /// <param name="items">The collection of items</param>
        /// <param name="selector">A predicate used to determine how to select unsigned values</param>
        /// <returns>The sum of all the unsigned values</returns>
        public static ulong Sum<T>(this IEnumerable<T> items, Func<T, ulong> selector)
        {
            // Unchecked ulong addition wraps around on overflow instead of throwing.
            return items.Aggregate((ulong)0, (current, item) => current + selector(item));
        }

        /// <summary>
        /// Enumerates an item.
        /// </summary>
        /// <typeparam name="T">The type of the item to enumerate</typeparam>
        /// <param name="item">The item to enumerate</param>
        /// <returns>The original item</returns>
        public static IEnumerable<T> AsEnumerable<T>(this T item)
        {
            // Wraps a single item, null included, as a one-element sequence.
            yield return item;
        }

        /// <summary>
        /// Required prior to .Net Framework 4.7.  Will be unnecessary once we upgrade to 4.7
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool Any(this IEnumerable source)
        {
            // A null source counts as empty instead of throwing.
            if (source != null)
            {
                foreach (var x in source)
                    return true;
            }

            return false;
        }
    }
}
