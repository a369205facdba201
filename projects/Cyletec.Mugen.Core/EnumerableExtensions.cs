using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    public static class EnumerableExtensions
    {
        /// <summary>Executes an <see cref="Action{T}"/> delegate for each of the items in the given IEnumerable</summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            Argument.ValidateNotNull(() => collection);
            Argument.ValidateNotNull(() => action);

            foreach (var item in collection)
            {
                action(item);
            }
            return collection;
        }

        /// <summary>Returns the index of the first occurrence in a sequence that satisfies the given condition.</summary>
        /// <typeparam name="T">The type of the sequence to search.</typeparam>
        /// <param name="collection">A <see cref="System.Collections.Generic.IList{T}"/> instance to search.</param>
        /// <param name="predicate">The condition by which items are considered equal.</param>
        /// <param name="index">The index at which to start the search.</param>
        /// <returns>A zero-based index of an occurrance that satisfies the given condition.</returns>
        public static int IndexOf<T>(this IList<T> collection, Func<T, bool> predicate, int index = 0)
        {
            // A start index at or past Count returns -1 without calling the predicate.
            for (var itemIndex = index; itemIndex < collection.Count; itemIndex++)
            {
                if (predicate(collection[itemIndex]))
                {
                    return itemIndex;
                }
            }
            return -1;
        }

        /// <summary>Swaps the items in the provided <see cref="System.Collections.Generic.IList{T}"/>.</summary>
        /// <typeparam name="T">The type of items in the <see cref="System.Collections.Generic.IList{T}"/>.</typeparam>
        /// <param name="collection">The <see cref="System.Collections.Generic.IList{T}"/> in which to swap the items.</param>
        /// <param name="index1">The index of the first item to swap.</param>
        /// <param name="index2">The index of the second item to swap.</param>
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

            var item1 = collection[index1];
            var item2 = collection[index2];
            collection[index2] = item1;
            collection[index1] = item2;
        }

        /// <summary>Swaps the items in the provided <see cref="System.Collections.Generic.IList{T}"/> if the item that satisfies the predicate is found in the collection.</summary>
        /// <typeparam name="T">The type of items in the <see cref="System.Collections.Generic.IList{T}"/>.</typeparam>
        /// <param name="collection">The <see cref="System.Collections.Generic.IList{T}"/> where the swap may occur.</param>
        /// <param name="predicate">The condition by which items are considered equal.</param>
        /// <param name="index">The index of the item in the collection that will be passed to the swap method if an item satisfying the predicate is found.</param>
        /// <returns>True if the swap was performed, otherwise false.</returns>
        public static bool SwapIf<T>(this IList<T> collection, Func<T, bool> predicate, int index)
        {
            // The search includes position index itself. If that item matches, it is swapped with
            // itself and true is returned.
            var swapIndex = collection.IndexOf(predicate, index);
            if (swapIndex != -1)
            {
                collection.Swap(index, swapIndex);
                return true;
            }

            return false;
        }

        /// <summary>Determines if the two given <see cref="IEnumerable{T}"/> are considered equal.</summary>
        /// <typeparam name="T">The item type of the enumerations being compared.</typeparam>
        /// <param name="first">The first <see cref="IEnumerable{T}"/> to be compared.</param>
        /// <param name="second">The second <see cref="IEnumerable{T}"/> to be compared.</param>
        public static bool IsTheSameAs<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            var firstSorted = first.OrderBy(i => i);
            var secondSorted = second.OrderBy(i => i);
            return firstSorted.SequenceEqual(secondSorted);
        }

        public static ulong Sum<T>(this IEnumerable<T> items, Func<T, ulong> selector)
        {
            // An empty sequence sums to 0. In an unchecked context, overflow wraps past
            // ulong.MaxValue.
            return items.Aggregate(0UL, (current, item) => current + selector(item));
        }

        /// <summary>
        /// Always yields exactly one element, even when item is null.
        /// </summary>
        public static IEnumerable<T> AsEnumerable<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// Checks whether the <paramref name="source"/> <see cref="IEnumerable"/> contains at least one element.
        /// </summary>
        /// <param name="source">A <see cref="IEnumerable"/> to test.</param>
        /// <returns><c>true</c> if the <paramref name="source"/> is not <c>null</c> and contains at least one element, otherwise <c>false</c>.</returns>
        public static bool Any(this IEnumerable source)
        {
            if (source != null)
            {
                IEnumerator enumerator = source.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
