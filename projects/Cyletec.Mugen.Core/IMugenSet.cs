/*
 * Declares an enumerable collection with lookup by an id of type TID, exposing its ids and count.
 */
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public interface IMugenSet<T, TID> : IEnumerable<T>
    {
        T GetById(TID id);
        bool TryGetById(TID id, out T entity);

        bool ContainsKey(TID id);
        T this[TID index] { get; }

        IEnumerable<TID> Ids { get; }

        int Count { get; }
    }
}
