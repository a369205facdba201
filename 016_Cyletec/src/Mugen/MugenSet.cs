/*
 * A keyed collection backed by a dictionary. Any caller can look up and enumerate items, but
 * adding, removing and replacing are internal to the assembly. The single-argument form fixes the
 * ID type to Guid.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public class MugenSet<T, TID> : Cyletec.Mugen.IMugenSet<T, TID>
    {
        private readonly IDictionary<TID, T> _items = new Dictionary<TID, T>();

        public T GetById(TID id)
        {
            // Throws KeyNotFoundException for an unknown ID; use TryGetById to avoid that.
            return _items[id];
        }

        public bool TryGetById(TID id, out T value)
        {
            return _items.TryGetValue(id, out value);
        }

        public bool ContainsKey(TID id)
        {
            return _items.ContainsKey(id);
        }

        /// <summary>
        /// Enumerates the stored values, not the IDs.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _items.Values.GetEnumerator();
        }

        internal void Add(TID id, T item)
        {
            // Throws ArgumentException if the ID is already present; the internal indexer setter
            // overwrites instead.
            _items.Add(id, item);
        }

        internal void Remove(TID id)
        {
            _items.Remove(id);
        }

        public IEnumerable<TID> Ids
        {
            get { return _items.Keys; }
        }

        public T this[TID id]
        {
            get { return _items[id]; }
            internal set { _items[id] = value; }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public class MugenSet<T> : MugenSet<T, Guid>, Cyletec.Mugen.IMugenSet<T>
    {
    }
}
