using System.Collections.Generic;

namespace Cyletec.Mugen.Serializers
{
    /// <summary>
    /// The package-group refs are declared IEnumerable but hold lists; the serializers add to them.
    /// </summary>
    internal static class CollectionExtensions
    {
        public static void Add<T>(this IEnumerable<T> items, T item)
        {
            ((ICollection<T>)items).Add(item);
        }
    }
}
