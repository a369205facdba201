/*
 * Maps each key to a list of values. Add creates a key's list on first use and appends to it,
 * AddRange copies every value of another map and keeps duplicates, and the hiding indexer answers
 * missing keys with an empty list.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Utilities
{
    public class OneToManyDictionary<TKey, TValue> : Dictionary<TKey, List<TValue>>
    {
        public void AddRange(OneToManyDictionary<TKey,TValue> other)
        {
            foreach(var k in other.Keys)
            {
                foreach(var v in other[k])
                {
                    this.Add(k, v);
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            if(!this.ContainsKey(key))
            {
                this[key] = new List<TValue>();
            }

            this[key].Add(value);
        }

        public new List<TValue> this[TKey key]
        {
            get
            {
                if (!base.ContainsKey(key))
                {
                    // This empty list is not stored, so adding to it leaves the map unchanged.
                    return new List<TValue>();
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
