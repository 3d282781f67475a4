/*
 * Makes int arrays usable as dictionary keys by content: arrays with the same length and the same
 * values in the same order are equal.
 */
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public class RenderLayersComparer : IEqualityComparer<int[]>
    {
        public bool Equals(int[] x, int[] y)
        {
            if (x.Length != y.Length)
                return false;

            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                    return false;
            }

            return true;
        }

        public int GetHashCode(int[] obj)
        {
            // Example: [1, 2] hashes to (17*23+1)*23+2 = 9018, and [2, 1] to 9040.
            var hash = 17;
            for (int i = 0; i < obj.Length; i++)
            {
                hash = hash * 23 + obj[i];
            }
            return hash;
        }
    }
}
