/*
 * Maps each key to a set of values. Add creates the set on first use, and duplicates under one key
 * collapse by the set's equality, in AddRange as well.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Utilities
{
    public class OneToManyDictionaryHashSet<TKey, TValue> : Dictionary<TKey, HashSet<TValue>>
    {
        public void AddRange(OneToManyDictionaryHashSet<TKey, TValue> other)
        {
            foreach (var k in other.Keys)
            {
                foreach (var v in other[k])
                {
                    this.Add(k, v);
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            if (!this.ContainsKey(key))
            {
                this[key] = new HashSet<TValue>();
            }

            this[key].Add(value);
        }

        public new HashSet<TValue> this[TKey key]
        {
            get
            {
                if (!base.ContainsKey(key))
                {
                    // A missing key yields a new empty set that is not stored; reading through a
                    // Dictionary-typed reference bypasses this indexer and throws
                    // KeyNotFoundException.
                    return new HashSet<TValue>();
                }

                return base[key];
            }

            set
            {
                base[key] = value;
            }
        }


    }
}
