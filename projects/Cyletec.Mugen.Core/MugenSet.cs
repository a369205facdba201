/*
 * Dictionary wrapper whose public surface is read-only: lookup by id, enumeration of values, Ids
 * and Count. Add, Remove and the indexer setter are internal, so only this assembly can change
 * contents. GetById and the indexer getter throw KeyNotFoundException for an unknown id, while
 * TryGetById returns false. Add throws on a duplicate id, while the indexer setter overwrites it.
 */
namespace Cyletec.Mugen
{
    using System;
    using System.Collections.Generic;

    public class MugenSet<T, TID> : IMugenSet<T, TID>
    {
        private readonly IDictionary<TID, T> _items = new Dictionary<TID, T>();

        public T GetById(TID id)
        {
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

        public IEnumerator<T> GetEnumerator()
        {
            return _items.Values.GetEnumerator();
        }

        internal void Add(TID id, T item)
        {
            _items.Add(id, item);
        }

        internal void Remove(TID id)
        {
            _items.Remove(id);
        }

        #region Properties

        public IEnumerable<TID> Ids
        {
            get
            {
                return _items.Keys;
            }
        }

        #endregion

        #region Indexer

        public T this[TID id]
        {
            get
            {
                return _items[id];
            }
            internal set
            {
                _items[id] = value;
            }
        }

        #endregion

        #region Implementation of IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Implementation of IMugenSet<T>

        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        #endregion
    }

    /// <summary>
    /// Fixes the key type to Guid, the form used by the context sets.
    /// </summary>
    public class MugenSet<T> : MugenSet<T, Guid>, IMugenSet<T> { }
}
