using Ixtarex.Engine;
using System.Linq;

namespace Game.Utils
{
    public class Frustum3D_cl
    {
        /// <summary>
        /// Determines if the 2D x-y projection of the volume
        /// overlaps the view frustum.
        /// </summary>
        /// <param name="m"></param>
        /// <param name="ab3"></param>
        /// <returns></returns>
        #pragma warning disable RCS1231 // Make parameter ref read-only.
        #pragma warning disable SA1129 // Do not use default value type constructor
        public static bool OverlapsXZ(Matrix4 m, AxisBox3 ab3)
        {
            // Each of the eight box corners becomes homogeneous clip coordinates under m.
            var TransformedPoints = ab3.Points.Select(p => m * new Vector4(p, 1.0f)).ToList();

            /*
             * Transformed all corners.  Check if there are any homoegenous coords
             * outside of the volume.
             */

            float[] fSigns = { -1.0f, 1.0f };
            // The box is rejected only when all eight corners lie on the outer side of the same
            // plane, x or y against +w or -w; it compares raw coordinates with w without dividing
            // by w.
            for (var i = 0; i < 2; i++)
            {
                for (var j = 0; j < 2; j++)
                {
                    if (TransformedPoints[0][j] * fSigns[i] < TransformedPoints[0][3]) continue;
                    if (TransformedPoints[1][j] * fSigns[i] < TransformedPoints[1][3]) continue;
                    if (TransformedPoints[2][j] * fSigns[i] < TransformedPoints[2][3]) continue;
                    if (TransformedPoints[3][j] * fSigns[i] < TransformedPoints[3][3]) continue;
                    if (TransformedPoints[4][j] * fSigns[i] < TransformedPoints[4][3]) continue;
                    if (TransformedPoints[5][j] * fSigns[i] < TransformedPoints[5][3]) continue;
                    if (TransformedPoints[6][j] * fSigns[i] < TransformedPoints[6][3]) continue;
                    if (TransformedPoints[7][j] * fSigns[i] < TransformedPoints[7][3]) continue;

                    return false;
                }
            }

#pragma warning restore RCS1231 // Make parameter ref read-only.
#pragma warning restore SA1129 // Do not use default value type constructor
            // Passed !
            return true;
        }
    }
}
