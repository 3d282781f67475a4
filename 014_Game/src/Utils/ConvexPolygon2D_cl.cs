/*
 * Tests whether two convex polygons overlap using the separating axis test. Each edge normal of
 * either polygon is a candidate axis, and both vertex lists are projected onto it. The first axis
 * whose two projected ranges do not meet proves the polygons apart.
 */
using Ixtarex.Engine;
using System.Collections.Generic;

namespace Game.Utils
{
    public static class ConvexPolygon2D_cl
    {
        static void GatherPolygonProjectionExtents(ref List<Vector2> vertArray, Vector2 v, out float outMin, out float outMax)
        {

            // Seeds both min and max with the first vertex, so the list needs at least one vertex.
            outMin = outMax = v.Dot(vertArray[0]);

            for (int i = 1, n = vertArray.Count; i < n; i++)
            {
                float fDotVal = v.Dot(vertArray[i]);

                if (fDotVal < outMin)
                {
                    outMin = fDotVal;
                    continue;
                }

                if (fDotVal > outMax)
                {
                    outMax = fDotVal;
                    continue;
                }
            }
        }

        static bool FindSeparatingAxis(ref List<Vector2> vertArrayA, ref List<Vector2> vertArrayB)
        {

            int n0 = vertArrayA.Count;
            int i0 = n0 - 1;

            for (int i1 = 0; i1 < n0; i1++)
            {
                Vector2 v2Edge = vertArrayA[i1] - vertArrayA[i0];
                // Perpendicular to the edge but not unit length; both polygons are projected onto
                // the same vector, so the scale does not change whether the ranges meet.
                Vector2 v2OrthoNormalToEdge = new Vector2(v2Edge.Y, -v2Edge.X);

                float fMin0;
                float fMax0;

                GatherPolygonProjectionExtents(ref vertArrayA, v2OrthoNormalToEdge, out fMin0, out fMax0);

                float fMin1;
                float fMax1;

                GatherPolygonProjectionExtents(ref vertArrayB, v2OrthoNormalToEdge, out fMin1, out fMax1);

                // The comparisons are strict, so ranges that only touch (for example, max 2 and
                // min 2) count as overlapping.
                if (fMax0 < fMin1)
                {
                    return true;
                }

                if (fMax1 < fMin0)
                {
                    return true;
                }

                i0 = i1;
            }

            return false;
        }

        public static bool Overlap(ref List<Vector2> vertArrayA, ref List<Vector2> vertArrayB)
        {
            if (FindSeparatingAxis(ref vertArrayA, ref vertArrayB)) return false;
            if (FindSeparatingAxis(ref vertArrayB, ref vertArrayA)) return false;
            return true;
        }
    }
}
