/*
 * Builds and reshapes 2D convex polygons made of Point values. CreateConvexHull computes a hull by
 * the monotone chain method. The other three public methods take such a hull, in the vertex order
 * CreateConvexHull returns, and derive a new polygon: pushed outward by a margin within bounds,
 * with gently bending vertex runs replaced by single corners, or cut down to a requested vertex
 * count. Line-intersection helpers supply the new corner points. Each public method returns null
 * for a null list and a copy for a list too small to change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Utils
{
    /// <summary>
    /// Mutable value type; ToString gives "(x,y)" with floats in the current culture's format.
    /// </summary>
    public struct Point
    {
        public float X;
        public float Y;

        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return string.Concat("(", X, ",", Y, ")");
        }
    }

    public struct Edge
    {
        public Point P0;
        public Point P1;

        public Edge(Point p0, Point p1)
        {
            P0 = p0;
            P1 = p1;
        }

        public float GetDistance()
        {
            return (float)Math.Sqrt((P0.X - P1.X) * (P0.X - P1.X) + (P0.Y - P1.Y) * (P0.Y - P1.Y));
        }
    }

    public class ConvexHull2DAlgorithm
    {
        /// <summary>
        /// Z component of (A-O)x(B-O). It is positive when O→A→B turns counterclockwise with Y up
        /// and zero when the points are collinear; for example O(0,0), A(1,0), B(1,1) gives 1.
        /// </summary>
        public static float Cross(Point O, Point A, Point B)
        {
            return (A.X - O.X) * (B.Y - O.Y) - (A.Y - O.Y) * (B.X - O.X);
        }

        /// <summary>
        /// Sorts the caller's list in place by X, then Y, so the input order changes. H gets 2n
        /// slots because the two passes together push at most 2n - 1 points before the final trim.
        /// </summary>
        public static List<Point> CreateConvexHull(List<Point> points)
        {
            if (points == null)
                return null;

            int n = points.Count();

            List<Point> H = n == 0 ? new List<Point>() : new List<Point>(new Point[2 * n]);
            
            if (n < 2)
            {
                /** Convex Hull is only one point or empty */
                for (int i = 0; i < n; ++i)
                {
                    H[i] = new Point(points[i].X, points[i].Y);
                }
                return H.Take(n).ToList();
            }

            int k = 0;

            // Sort points lexicographically
            points.Sort((a, b) => 
                a.X == b.X ? 
                a.Y.CompareTo(b.Y) : 
                a.X.CompareTo(b.X));

            // Build lower hull
            for (int i = 0; i < n; ++i)
            {
                // Popping on <= 0 discards right turns and collinear points, so only strict left
                // turns remain and the hull runs counterclockwise from the smallest point.
                while (k >= 2 && Cross(H[k - 2], H[k - 1], points[i]) <= 0)
                    k--;
                H[k++] = points[i];
            }

            // Build upper hull
            for (int i = n - 2, t = k + 1; i >= 0; --i)
            {
                // t is the lower hull's size plus one, so the upper pass never pops vertices
                // belonging to the lower hull.
                while (k >= t && Cross(H[k - 2], H[k - 1], points[i]) <= 0)
                    k--;
                H[k++] = points[i];
            }

            // The last point pushed repeats the first, so it is dropped. Square
            // (0,0),(1,0),(1,1),(0,1) reaches k = 5 and returns those four counterclockwise from
            // (0,0).
            return H.Take(k - 1).ToList();
        }

        /// <summary>
        /// Moves each vertex outward by expand, but never past the bound rectangle, so a vertex
        /// near the limit may move less: X 2 with expand 5 and bound_min_x 0 gives 0.
        /// </summary>
        public static List<Point> CreateExpandedConvexHull(List<Point> H, float expand, float bound_min_x, float bound_min_y, float bound_max_x, float bound_max_y)
        {
            if (H == null)
                return null;

            int k = H.Count();

            List<Point> J = k == 0 ? new List<Point>(new Point[k]) : new List<Point>(new Point[k]);
            
            if (k < 2)
            {
                /** Convex Hull is only one point or empty */
                for (int i = 0; i < k; ++i)
                {
                    J[i] = new Point(H[i].X, H[i].Y);
                }
                return J;
            }

            // The hull's own bounding box decides which vertices lie on an extreme side.
            float? min_x = null;
            float? min_y = null;
            float? max_x = null;
            float? max_y = null;

            for (int i = 0; i < k; ++i)
            {
                min_x = min_x == null || H[i].X < min_x ? H[i].X : min_x;
                min_y = min_y == null || H[i].Y < min_y ? H[i].Y : min_y;
                max_x = max_x == null || H[i].X > max_x ? H[i].X : max_x;
                max_y = max_y == null || H[i].Y > max_y ? H[i].Y : max_y;
            }

            // Vertices on a box side move straight outward, checked in the order min X, max X, min
            // Y, max Y. Any other vertex moves diagonally, toward the region named by the last
            // side vertex met: 0 lower-left, 1 lower-right, 2 upper-right, 3 upper-left (Y up).
            // This follows walking CreateConvexHull's counterclockwise order starting at the
            // smallest X.
            int lastOutterHull = 0;
            for (int i = 0; i < k; ++i)
            {
                float pMinX = Math.Max(bound_min_x, H[i].X - expand);
                float pMaxX = Math.Min(bound_max_x, H[i].X + expand);
                float pMinY = Math.Max(bound_min_y, H[i].Y - expand);
                float pMaxY = Math.Min(bound_max_y, H[i].Y + expand);
                
                if (H[i].X == min_x)
                {
                    //Hull on minimum X
                    lastOutterHull = 0;
                    J[i] = new Point(pMinX, H[i].Y);
                }
                else if (H[i].X == max_x)
                {
                    //Hull on maximum X
                    lastOutterHull = 2;
                    J[i] = new Point(pMaxX, H[i].Y);
                }
                else if (H[i].Y == min_y)
                {
                    //Hull on minimum Y
                    lastOutterHull = 1;
                    J[i] = new Point(H[i].X, pMinY);
                }
                else if (H[i].Y == max_y)
                {
                    //Hull on maximum Y
                    lastOutterHull = 3;
                    J[i] = new Point(H[i].X, pMaxY);
                }
                else if (lastOutterHull == 0)
                {
                    //Hull on minimum X
                    J[i] = new Point(pMinX, pMinY);
                }
                else if (lastOutterHull == 1)
                {
                    //Hull on minimum Y
                    J[i] = new Point(pMaxX, pMinY);
                }
                else if (lastOutterHull == 2)
                {
                    //Hull on maximum X
                    J[i] = new Point(pMaxX, pMaxY);
                }
                else if (lastOutterHull == 3)
                {
                    //Hull on maximum Y
                    J[i] = new Point(pMinX, pMaxY);
                }
            }

            return J;
        }

        /// <summary>
        /// Intersects the infinite lines through the two point pairs, not the segments, so the
        /// point may lie outside both.
        /// </summary>
        static Point? Intersection(Point E0P0, Point E0P1, Point E1P0, Point E1P1)
        {
            // line 1: A1x + B1y = C1
            float A1 = E0P1.Y - E0P0.Y;
            float B1 = E0P0.X - E0P1.X;
            float C1 = A1 * E0P0.X + B1 * E0P0.Y;

            // line 2: A2x + B2y = C2
            float A2 = E1P1.Y - E1P0.Y;
            float B2 = E1P0.X - E1P1.X;
            float C2 = A2 * E1P0.X + B2 * E1P0.Y;

            // solution (if any, matrix determinant) of the system-of-equation using Cramer's rule
            // a1x + b1y = c1
            // a2x + b2y = c2

            float determinant = A1 * B2 - A2 * B1;

            if (determinant == 0)
                return null; // Lines are parallels or coincident
            
            float x = (B2 * C1 - B1 * C2) / determinant;
            float y = (A1 * C2 - A2 * C1) / determinant;
            return new Point(x, y);
        }

        /// <summary>
        /// For each start vertex, extends a run of following edges that stay roughly aligned with
        /// edge i and stay short relative to w and h. Each recorded run adds a corner where the
        /// lines on either side of it meet, and a final hull pass removes the vertices that corner
        /// covers.
        /// </summary>
        public static List<Point> CreateSimplifiedConvexHull(List<Point> H, int w, int h)
        {
            if (H == null)
                return null;

            int k = H.Count();

            List<Point> K = k == 0 ? new List<Point>(new Point[k]) : new List<Point>(new Point[k]);

            if (k < 3)
            {
                /** Convex Hull is only one point or an segment */
                for (int i = 0; i < k; ++i)
                {
                    K[i] = new Point(H[i].X, H[i].Y);
                }
                return K;
            }
            
            for (int i = 0; i < k; ++i)
            {
                K[i] = new Point(H[i].X, H[i].Y);
            }
            
            //Try to collapse accute angles
            List<Tuple<int, int, float, float, float>> cutpoints = new List<Tuple<int, int, float, float, float>>(new Tuple<int, int, float, float, float>[k]);
            int total_cut = 0;
            float hw = w / 2f;
            float hh = h / 2f;
            float hhw = w / 4f;
            float hhh = h / 4f;
            float mhw = w / 8f;
            float mhh = h / 8f;

            // Hulls under 15 vertices need tighter alignment (cosine 0.95) and shorter runs (a
            // quarter of w and h). Larger hulls accept 0.9 and half of w and h.
            float maxAngle = k < 15 ? 0.95f : 0.9f;
            float limitX = k < 15 ? hhw : hw;
            float limitY = k < 15 ? hhh : hh;

            const float MAX_DEVIATION_RATIO = 1.25f; //Because the lines are not straight, the interesection doesn't need to be on the exact same line
            // An edge whose cosine to edge i is above 0.75 may still join while the run stays
            // under an eighth of both w and h.
            const float STRAIGHT_ANGLE = 0.75f;

            for (int i = 0; i < k; ++i)
            {
                int currentCutIndex = 0;
                float cutLength = 0f;
                float cutDistance = 0f;

                // The first step tests edge i against itself (cosine 1, ratio 1), so it passes
                // whenever that edge is short enough. Each accepted step adds the next edge's
                // length to the run.
                while (true)
                {
                    float length = cutLength;
                    int nextCutIndex = currentCutIndex + 1;

                    float base_segment_o_x = H[i].X;
                    float base_segment_o_y = H[i].Y;
                    float base_segment_d_x = H[(i + 1) % k].X;
                    float base_segment_d_y = H[(i + 1) % k].Y;

                    int interest_segment_i_0 = (i + currentCutIndex) % k;
                    int interest_segment_i_1 = (i + nextCutIndex) % k;

                    float interest_segment_o_x = H[interest_segment_i_0].X;
                    float interest_segment_o_y = H[interest_segment_i_0].Y;
                    float interest_segment_d_x = H[interest_segment_i_1].X;
                    float interest_segment_d_y = H[interest_segment_i_1].Y;

                    float a_direction_x = base_segment_d_x - base_segment_o_x;
                    float a_direction_y = base_segment_d_y - base_segment_o_y;
                    float a_length_normal = (float)Math.Sqrt(a_direction_x * a_direction_x + a_direction_y * a_direction_y);

                    float b_direction_x = interest_segment_d_x - interest_segment_o_x;
                    float b_direction_y = interest_segment_d_y - interest_segment_o_y;
                    float b_length_normal = (float)Math.Sqrt(b_direction_x * b_direction_x + b_direction_y * b_direction_y);

                    float ab_direction_x = interest_segment_d_x - base_segment_o_x;
                    float ab_direction_y = interest_segment_d_y - base_segment_o_y;
                    float ab_length_normal = (float)Math.Sqrt(ab_direction_x * ab_direction_x + ab_direction_y * ab_direction_y);
                    
                    float dotProdNormalized = (a_direction_x / a_length_normal * b_direction_x / b_length_normal + a_direction_y / a_length_normal * b_direction_y / b_length_normal);
                    
                    length += b_length_normal;

                    // The ratio of walked length to straight distance from H[i] keeps the run
                    // close to a line. For example, edges of 3 and 4 at right angles give 7 / 5 =
                    // 1.4, which is rejected.
                    if (length / ab_length_normal < MAX_DEVIATION_RATIO &&
                        ((dotProdNormalized > STRAIGHT_ANGLE && length < mhw && length < mhh) ||
                        (dotProdNormalized > maxAngle && length < limitX && length < limitY)))
                    {
                        cutDistance = ab_length_normal;
                        cutLength = length;
                        currentCutIndex = nextCutIndex;
                    }
                    else
                    {
                        //Don't continue, nothing better can be done here
                        if (currentCutIndex > 2)
                        {
                            cutpoints[total_cut++] = new Tuple<int, int, float, float, float>(i, currentCutIndex, cutLength, cutDistance, cutLength / currentCutIndex);
                            i += currentCutIndex - 1;
                        }
                        break;
                    }
                }
            }

            cutpoints = cutpoints.Take(total_cut).ToList();
            total_cut = 0;
            int numcutpoints = cutpoints.Count;

            // The line of the run's first edge (l, l+1) and the line of the edge right after it
            // (ln, ln+1) meet at a new corner appended to K. Parallel lines add nothing.
            while (total_cut < numcutpoints)
            {
                int l = cutpoints[total_cut].Item1 % k;
                int lc = (l + 1) % k;

                int ln = (l + cutpoints[total_cut].Item2) % k;
                int lnc = (ln + 1) % k;

                Point? inter = Intersection(H[l], H[lc], H[ln], H[lnc]);

                if (inter != null)
                {
                    K.Add(inter.Value);
                }

                total_cut++;
            }

            // Re-hulling K drops the run vertices that now fall inside the added corners and
            // returns the result in CreateConvexHull's order.
            return CreateConvexHull(K);

        }

        /// <summary>
        /// Intersects the line through E0 with the line through E1. t0 is the position along E0, 0
        /// at E0P0 and 1 at E0P1, and only a point beyond E0P1 counts. Parallel lines return false
        /// with the point at the origin.
        /// </summary>
        static bool EdgeEdgeIntersection2D(Point E0P0, Point E0P1, Point E1P0, Point E1P1, out Point point)
        {
            point.X = 0;
            point.Y = 0;

            float u0l0 = E0P1.X - E0P0.X;
            float u0l1 = E0P1.Y - E0P0.Y;
            float v0l0 = E1P1.X - E1P0.X;
            float v0l1 = E1P1.Y - E1P0.Y;

            float denom = u0l0 * v0l1 - u0l1 * v0l0;
            if (denom == 0)
            {
                return false;
            }

            float p0l0 = E1P0.X - E0P0.X;
            float p0l1 = E1P0.Y - E0P0.Y;
            float t0 = (p0l0 * v0l1 - p0l1 * v0l0) / denom;

            if (t0 > 1.0f)
            {
                point.X = E0P0.X + u0l0 * t0;
                point.Y = E0P0.Y + u0l1 * t0;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Half the absolute cross product; for example (0,0),(2,0),(0,3) gives 3.
        /// </summary>
        static float ComputeTriangleArea(Point A, Point B, Point C)
        {
            float u0 = B.X - A.X;
            float u1 = B.Y - A.Y;
            float v0 = C.X - A.X;
            float v1 = C.Y - A.Y;

            return Math.Abs(u0 * v1 - u1 * v0) * 0.5f;
        }

        /// <summary>
        /// Cuts the polygon down to num vertices. Each pass extends edges a→b and d→c for every
        /// four consecutive vertices. Where those lines meet beyond b, vertices b and c can be
        /// merged into that point, adding triangle b, c, point. The smallest such triangle is
        /// chosen, removing one vertex per pass. If no pair meets, the loop stops and more than num
        /// vertices may remain.
        /// </summary>
        public static List<Point> CreateCustomConvexHull(List<Point> H, int num)
        {
            if (H == null)
                return null;
            
            int k = H.Count();

            List<Point> K = new List<Point>(new Point[Math.Max(num, k)]);

            for (int i = 0; i < k; ++i)
            {
                K[i] = new Point(H[i].X, H[i].Y);
            }

            // The slots beyond k, present when num exceeds k, are trimmed off.
            if (k <= num)
            {
                return K.Take(k).ToList();
            }

            while (K.Count() > num)
            {
                int i = -1;
                int j = -1;
                Point p = new Point();
                float area = float.MaxValue;

                for (int n = 0, kc = K.Count(); n < kc; ++n)
                {
                    int a = n;
                    int b = (n + 1) % kc;
                    int c = (n + 2) % kc;
                    int d = (n + 3) % kc;
                    
                    Point K_a = K[a];
                    Point K_b = K[b];
                    Point K_c = K[c];
                    Point K_d = K[d];

                    Point point;
                    bool ff = EdgeEdgeIntersection2D(K_a, K_b, K_d, K_c, out point);

                    if (ff)
                    {
                        float a0 = ComputeTriangleArea(K_b, K_c, point);

                        if (area > a0)
                        {
                            i = b;
                            j = c;
                            p = point;
                            area = a0;
                        }
                    }
                }

                // The chosen point replaces b and vertex c is removed, leaving the neighbouring
                // vertices in their cyclic order.
                if (i >= 0 && i < H.Count())
                {
                    K[i] = p;
                    K.RemoveAt(j);
                }
                else
                {
                    break;
                }
            }

            return K;
        }
    }
}
