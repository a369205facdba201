/*
 * Adds items to a set one at a time, and the set ignores duplicates; ReplaceWith clears first, so
 * the set ends up holding exactly the distinct items.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System.Collections.Generic;

    public static class ISetExtensions
    {
        public static void AddRange<T>(this ISet<T> set, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                set.Add(item);
            }
        }

        public static void ReplaceWith<T>(this ISet<T> set, IEnumerable<T> items)
        {
            set.Clear();
            set.AddRange(items);
        }
    }
}
