using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Utils
{
    public static class ConvexHull2D_cl
    {
        /// <summary>
        /// Andrew's CCW monotone chain
        /// </summary>
        /// <param name="L"></param>
        /// <param name="sorted"></param>
        /// <returns></returns>
        public static List<Vector2> CreateUsingMonotoneChain(ref List<Vector2> L, bool sorted)
        {
            // Three or fewer points are returned as the same list, unsorted and uncopied.
            int n = L.Count;
            int k = 0;

            if (n <= 3) return L;

            //--------------------------------
            // Initialize index vectors.
            //--------------------------------            
            List<Vector2> hull, points;
            {

                Vector2 nullVector = default(Vector2);

                hull = Enumerable.Repeat(nullVector, 2 * n).ToList();
#pragma warning disable SA1129 // Do not use default value type constructor
// With sorted true the caller's list itself is used; otherwise a copy is sorted so the input stays
// in order.
points = sorted ? L // Use reference to original container
: L.ToList();   // Copy the container
#pragma warning restore SA1129 // Do not use default value type constructor
if (!sorted)
                {
                    points.Sort((lhs, rhs) =>
                    {
                        // Points are ordered by X, then by Y.
                        if (lhs.X == rhs.X) return lhs.Y.CompareTo(rhs.Y);
                        return lhs.X.CompareTo(rhs.X);
                    });
                }
            }

            //--------------------------------
            // Build lower hull            
            //--------------------------------

            for (int i = 0; i < n; ++i)
            {
                while (k >= 2 && (hull[k - 1] - hull[k - 2]).Cross(points[i] - hull[k - 2]) <= 0) k--;
                hull[k++] = points[i];
            }


            //--------------------------------
            // Build upper hull
            //--------------------------------

            for (int i = n - 1, t = k + 1; i > 0; i--)
            {
                while (k >= t && (hull[k - 1] - hull[k - 2]).Cross(points[i - 1] - hull[k - 2]) <= 0) k--;
                hull[k++] = points[i - 1];
            }

            // The final point repeats the first and is cut off; hull has 2n slots, enough for both
            // chains.
            hull = hull.Take(k - 1).ToList(); // Could be unsafe, the default Vector2() represents
            // {0, 0} and that is always a valid point. In a realistic
            // scenario, that may not be the case.

            return hull;
        }
    }
}
