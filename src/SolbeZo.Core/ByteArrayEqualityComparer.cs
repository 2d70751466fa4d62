/*
 * Compares byte arrays by content rather than by reference, so arrays holding the same bytes count
 * as equal keys when grouping or hashing.
 */
using System.Collections.Generic;

namespace SolbeZo.Core
{
    public class ByteArrayEqualityComparer : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[] a1, byte[] a2)
        {
            // Two nulls are equal; a single null never equals an array.
            if (a1 == null && a2 == null)
                return true;

            if (a1 == null || a2 == null)
                return false;

            if (a1.Length != a2.Length)
                return false;

            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                    return false;
            }

            return true;
        }

        public int GetHashCode(byte[] a)
        {
            // XORs every byte into a seed of 17, so equal contents always hash alike; for example,
            // [1, 2] gives 17^1=16, then 16^2=18.
            int result = 17;

            for (int i = 0; i < a.Length; i++)
            {
                result = result ^ a[i];
            }

            return result;
        }
    }
}
