/*
 * Returns the collection itself, or a new empty list when it is null.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System.Collections.Generic;

    public static class IReadOnlyCollectionExtensions
    {
        public static IReadOnlyCollection<T> EmptyIfNull<T>(this IReadOnlyCollection<T> source)
        {
            return source == null ? new List<T>{} : source;
        }
    }
}
