/*
 * Hash and equality helpers. FNVHash and FNVHashList fold ints or item hash codes into a 32-bit
 * FNV-1 style hash, and two extension methods compare and hash objects that may be null.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.NDI.Utilities
{
    public static class Hashing
    {
        public static int FNVHash(params int[] keys)
        {
            uint hash = FNVOffsetBasis;
            foreach (var key in keys)
            {
                // Multiply, then XOR, once per key, wrapping past 2^32. Each int is mixed as a
                // whole, not byte by byte, and an empty key list returns the offset basis cast to
                // int.
                hash = (hash * FNVPrime) ^ (uint)key;
            }

            return (int)hash;

        }

        public static bool EqualsNullable(this object obj, object other)
        {
            if ((obj == null) && (other == null))
            {
                return true;
            }
            else if ((obj == null) || (other == null))
            {
                return false;
            }
            else
            {
                return obj.Equals(other);
            }
        }

        public static int GetHashCodeNullable(this object obj)
        {
            if (obj == null)
            {
                return 0;
            }
            else
            {
                return obj.GetHashCode();
            }
        }

        public static int FNVHashList<T>(IEnumerable<T> list)
        {
            if (list == null)
            {
                // A null list hashes to 0, as GetHashCodeNullable does for null; the items
                // themselves must be non-null.
                return 0;
            }

            uint hash = FNVOffsetBasis;
            foreach (var item in list)
            {
                hash = (hash * FNVPrime) ^ (uint)item.GetHashCode();
            }

            return (int)hash;

        }

        private static readonly uint FNVPrime = 0x01000193;
        private static readonly uint FNVOffsetBasis = 0x811C9DC5;
    }
}
