using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Cyletec.NDI.Utilities
{
    /// <summary>
    /// Hands out arrays by exact length and takes back only arrays it gave out; freeing an unknown
    /// array does nothing.
    /// </summary>
    public class ArrayPool<T>
    {
        Dictionary<int, ConcurrentQueue<T[]>> free;
        object freeLock;
        HashSet<T[]> used;

        public ArrayPool()
        {
            this.free = new Dictionary<int, ConcurrentQueue<T[]>>();
            this.freeLock = new object();
            this.used = new HashSet<T[]>();
        }

        public T[] GetArray(int size)
        {
            lock (this.freeLock)
            {
                //// check if we have a free array
                if (this.free.ContainsKey(size) && this.free[size].TryDequeue(out var array))
                {
                    // if there is, mark it as used and return it
                    this.used.Add(array);
                    return array;
                }
                else
                {
                    // if we dont, create a new one and mark it as used
                    array = new T[size];
                    this.used.Add(array);
                    return array;
                }
            }
        }

        public void FreeArray(T[] array)
        {
            lock (this.freeLock)
            {
                if (!this.used.Contains(array))
                {
                    // someone tried to free an arbitrary array,
                    // which we dont do, since we'd need to make
                    // a procedure to figure out if we can free it
                    return;
                }

                // mark this array as not being used anymore
                this.used.Remove(array);

                // add the array to the free pool
                if (!this.free.ContainsKey(array.Length))
                {
                    // Double check, so two threads freeing the same new size create only one queue.
                    lock (this.freeLock)
                    {
                        if (!this.free.ContainsKey(array.Length))
                        {
                            this.free[array.Length] = new ConcurrentQueue<T[]>();
                        }
                    }
                }

                this.free[array.Length].Enqueue(array);
            }
        }
    }
}
