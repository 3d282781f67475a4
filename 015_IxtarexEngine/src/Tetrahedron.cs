using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Four corner points, and the barycentric maths the tetrahedral meshes use.
    /// </summary>
    public struct Tetrahedron
    {
        public Vector3 P0, P1, P2, P3;

        public Tetrahedron(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            P0 = p0;
            P1 = p1;
            P2 = p2;
            P3 = p3;
        }

        /// <summary>
        /// Three vectors that give the first three barycentric weights of a point p as
        /// Col0.Dot(p - P3), Col1.Dot(p - P3) and Col2.Dot(p - P3); the fourth is 1 minus their sum.
        /// </summary>
        public struct Matrix3
        {
            public Vector3 Col0, Col1, Col2;
        }

        /// <summary>
        /// The inverse of the matrix whose columns are P0 - P3, P1 - P3 and P2 - P3, by rows. A
        /// flat tetrahedron has no inverse: its weights come out infinite or NaN.
        /// </summary>
        public static Matrix3 ComputeBarycentricsMatrix(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Vector3 e0 = p0 - p3, e1 = p1 - p3, e2 = p2 - p3;
            Vector3 c0 = e1.Cross(e2), c1 = e2.Cross(e0), c2 = e0.Cross(e1);
            float det = e0.Dot(c0);
            return new Matrix3 { Col0 = c0 / det, Col1 = c1 / det, Col2 = c2 / det };
        }

        /// <summary>
        /// The regular tetrahedron whose inscribed sphere is the given one. Its corners lie three
        /// radii from the center.
        /// </summary>
        public static Tetrahedron FromInscribedSphere(Vector3 center, float radius)
        {
            float d = MathF.Sqrt(3) * radius;
            return new Tetrahedron(
                center + new Vector3(d, d, d),
                center + new Vector3(d, -d, -d),
                center + new Vector3(-d, d, -d),
                center + new Vector3(-d, -d, d));
        }
    }
}
