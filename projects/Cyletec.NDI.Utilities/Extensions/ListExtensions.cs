/*
 * List helpers that return an empty list for null, remove items in place by predicate from any
 * IList, and add a range of items through the IList interface.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System;
    using System.Collections.Generic;

    public static class ListExtensions
    {
        public static List<T> EmptyIfNull<T>(this List<T> source)
        {
            return source == null ? new List<T>{} : source;
        }

        public static int RemoveAll<T>(this IList<T> source)
        {
            // The predicate matches every item, so the list is emptied and its former Count is
            // returned.
            return source.RemoveAll(t => true);
        }

        public static int RemoveAll<T>(this IList<T> source, Predicate<T> match)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (match == null)
            {
                throw new ArgumentNullException(nameof(match));
            }

            var removedCount = 0;
            var i = 0;
            // The index advances only when nothing was removed, because RemoveAt shifts later
            // items down; removing 2 from [1,2,2,3] removes both 2s at index 1 and returns 2.
            while (i < source.Count)
            {
                if (match(source[i]))
                {
                    source.RemoveAt(i);
                    removedCount++;
                }
                else
                {
                    i++;
                }
            }

            return removedCount;
        }

        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            Argument.ValidateNotNull(() => list);
            Argument.ValidateNotNull(() => items);

            foreach (var item in items)
            {
                list.Add(item);
            }
        }
    }
}
