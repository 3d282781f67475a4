/*
 * Draws part of a bitmap as a pie slice that starts at the image centre, sized by Ratio. Setting
 * Ratio rounds the value down to one of totalFrame frames and redraws only when that frame
 * changes. Draw turns the ratio into a sweep of whole degrees. It then builds a polygon through
 * the centre, a start point on the image border, each rectangle corner the sweep passes, and an
 * end point on the border. SetImage must run before any drawing because it supplies the bitmap,
 * the centre and the corner angles. StartingAngle and Clockwise are only read when a redraw
 * happens.
 */
#region

using System;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

#endregion

namespace Userinterface.Drawing
{
    /// <summary>
    /// Angles use the maths convention: 0 degrees points right, 90 points up, and counter-clockwise
    /// is positive. The y axis is flipped when converting to pixel coordinates, where y grows
    /// downward.
    /// </summary>
    public class RadialFill : Control
    {
        /// <summary>
        /// Holds the last accepted ratio, which can differ from a newer requested value that fell
        /// into the same frame.
        /// </summary>
        private float ratio = .0f;
        /// <summary>
        /// Number of redraw steps across the range 0 to 1. It must be positive for Ratio to draw
        /// anything, because with 0 every value maps to frame 0.
        /// </summary>
        private int totalFrame = 100;
        private int currentFrame = 0;
        private float originX;
        private float originY;
        /// <summary>
        /// Half the image diagonal, so a circle of this radius around the centre reaches every
        /// corner.
        /// </summary>
        private float radius;
        private BitmapData bitmapData;
        /// <summary>
        /// The four corner angles are measured from the centre and rounded to whole degrees. They
        /// split the border into the sectors that Draw walks.
        /// </summary>
        private int topLeftCornerDegree;
        private int bottomLeftCornerDegree;
        private int topRightCornerDegree;
        private int bottomRightCornerDegree;

        /// <summary>
        /// SetImage runs first because the scale and Draw both read bitmapData. StartingAngle is
        /// set before Ratio because Ratio may call Draw. With the default ratio 0 the frame stays
        /// 0, so no Draw runs and nothing shows until Ratio reaches frame 1.
        /// </summary>
        public RadialFill(float size, string fillImg, float startingAngle = 90, int frames = 100, float ratio = 0)
        {
            totalFrame = frames;
            currentFrame = 0;

            SetImage(fillImg);

            StartingAngle = startingAngle;
            Ratio = ratio;

            // One scale for both axes sets the shown width to size and keeps the aspect ratio,
            // e.g. a 200 px wide image with size 50 gets scale 0.25.
            ScaleX = size/bitmapData.Width;
            ScaleY = ScaleX;
        }

        public bool Clockwise { get; set; }
        public float Ratio
        {
            get => ratio;
            set
            {
                // The cast truncates, e.g. with 100 frames both 0.255 and 0.259 give frame 25, so
                // the second value is ignored and ratio keeps 0.255.
                if ((int) (value*totalFrame) == currentFrame) return;
                
                currentFrame = (int) (value*totalFrame);
                ratio = value;
                Draw();
            }
        }
        public float StartingAngle { get; set; }

        private void SetImage(string filename)
        {
            bitmapData = BitmapData.FromFile(filename);
            originX = bitmapData.Width*.5f;
            originY = bitmapData.Height*.5f;
            radius = (float) Math.Sqrt(originX*originX + originY*originY);
            // For a 100x100 image this gives 45, then 135, 225 and 315 below. For 200x100,
            // atan(0.5) is 26.57 degrees, which rounds to 27, giving 153, 207 and 333.
            topRightCornerDegree = (int) Math.Round(Math.Atan(((double) bitmapData.Height/(double) bitmapData.Width))*180/Math.PI);
            topLeftCornerDegree = 180 - topRightCornerDegree;
            bottomLeftCornerDegree = 180 + topRightCornerDegree;
            bottomRightCornerDegree = 360 - topRightCornerDegree;
        }

        private void Draw()
        {
            // In C# the remainder keeps the sign of the dividend, so -90 stays -90 here and the
            // next line turns it into 270.
            var sAngle = StartingAngle%360;
            if (sAngle < 0) sAngle += 360;
            // Clearing first keeps the previous slice from showing under the new one.
            Graphics.Clear();

            // Sweep in whole degrees, e.g. ratio 0.25 gives 90; a ratio of 0.001 rounds to 0 and
            // takes the empty branch below.
            int steps = (int) Math.Round(ratio*360);

            if (steps == 0)
            {
                Graphics.EndFill();
                return;
            }

            // A full sweep fills the whole rectangle directly instead of taking the slice path,
            // where the start and end rays would coincide.
            if (steps == 360)
            {
                Graphics.MoveTo(0,0);
                Graphics.BeginBitmapFill(bitmapData, new Matrix());
                Graphics.LineTo(bitmapData.Width, 0);
                Graphics.LineTo(bitmapData.Width, bitmapData.Height);
                Graphics.LineTo(0, bitmapData.Height);
                Graphics.LineTo(0, 0);
                Graphics.EndFill();
                
                return;
            }

            Graphics.MoveTo(originX,originY);
            // The identity matrix lines bitmap pixels up with local coordinates, so vertices given
            // in image pixels reveal the matching part of the image; on-screen size comes from
            // ScaleX and ScaleY.
            Graphics.BeginBitmapFill(bitmapData, new Matrix());

            // The start point lies on the circle through the corners, so it is on or outside the
            // border, and each coordinate is then clamped to the image. Example: 100x100 at 0
            // degrees gives (120.7, 50), which clamps to (100, 50).
            var xP = originX + radius*(float) (Math.Cos(sAngle*(Math.PI/180)));
            var yP = originY - radius*(float) (Math.Sin(sAngle*(Math.PI/180)));

            xP = xP > bitmapData.Width ? bitmapData.Width : (xP < 0 ? 0 : xP);
            yP = yP > bitmapData.Height ? bitmapData.Height : (yP < 0 ? 0 : yP);


            Graphics.LineTo(xP, yP);

            float calculatedDegree;
            if (!Clockwise)
            {
                // The end angle may pass 360. Corners already behind the start are therefore
                // tested at their angle plus 360, so they count only after the sweep wraps.
                calculatedDegree = sAngle + steps;

                #region counter-clockwise

                // Each branch tests the corners in the order a counter-clockwise walk meets them
                // from the start's sector, so the edges are added in boundary order. The tests are
                // strict, so a sweep ending exactly on a corner skips it, and the end point lands
                // there instead.
                if (sAngle < topRightCornerDegree)
                {
                    if (calculatedDegree > topRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, 0);
                    }
                    if (calculatedDegree > topLeftCornerDegree)
                    {
                        Graphics.LineTo(0, 0);
                    }
                    if (calculatedDegree > bottomLeftCornerDegree)
                    {
                        Graphics.LineTo(0, bitmapData.Height);
                    }
                    if (calculatedDegree > bottomRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, bitmapData.Height);
                    }
                }
                else if (sAngle >= topRightCornerDegree && sAngle < topLeftCornerDegree)
                {
                    // Example on a square: start 90, steps 180, end 270. The sweep passes 135 and
                    // adds (0,0), passes 225 and adds (0,H), but not 315. The end point is
                    // (50,100), so the left half is filled.
                    if (calculatedDegree > topLeftCornerDegree)
                    {
                        Graphics.LineTo(0, 0);
                    }
                    if (calculatedDegree > bottomLeftCornerDegree)
                    {
                        Graphics.LineTo(0, bitmapData.Height);
                    }
                    if (calculatedDegree > bottomRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, bitmapData.Height);
                    }
                    if (calculatedDegree > topRightCornerDegree + 360)
                    {
                        Graphics.LineTo(bitmapData.Width, 0);
                    }
                }
                else if (sAngle >= topLeftCornerDegree && sAngle < bottomLeftCornerDegree)
                {
                    if (calculatedDegree > bottomLeftCornerDegree)
                    {
                        Graphics.LineTo(0, bitmapData.Height);
                    }
                    if (calculatedDegree > bottomRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, bitmapData.Height);
                    }
                    if (calculatedDegree > topRightCornerDegree + 360)
                    {
                        Graphics.LineTo(bitmapData.Width, 0);
                    }
                    if (calculatedDegree > topLeftCornerDegree + 360)
                    {
                        Graphics.LineTo(0, 0);
                    }
                }
                else if (sAngle >= bottomLeftCornerDegree && sAngle < bottomRightCornerDegree)
                {
                    if (calculatedDegree > bottomRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, bitmapData.Height);
                    }
                    if (calculatedDegree > topRightCornerDegree + 360)
                    {
                        Graphics.LineTo(bitmapData.Width, 0);
                    }
                    if (calculatedDegree > topLeftCornerDegree + 360)
                    {
                        Graphics.LineTo(0, 0);
                    }
                    if (calculatedDegree > bottomLeftCornerDegree + 360)
                    {
                        Graphics.LineTo(0, bitmapData.Height);
                    }
                }
                else
                {
                    if (calculatedDegree > topRightCornerDegree + 360)
                    {
                        Graphics.LineTo(bitmapData.Width, 0);
                    }
                    if (calculatedDegree > topLeftCornerDegree + 360)
                    {
                        Graphics.LineTo(0, 0);
                    }
                    if (calculatedDegree > bottomLeftCornerDegree + 360)
                    {
                        Graphics.LineTo(0, bitmapData.Height);
                    }
                    if (calculatedDegree > bottomRightCornerDegree + 360)
                    {
                        Graphics.LineTo(bitmapData.Width, bitmapData.Height);
                    }
                }

                #endregion
            }
            else
            {
                // The end angle may drop below 0. Corners reached only after passing 0 degrees are
                // compared using the end angle plus 360.
                calculatedDegree = sAngle - steps;

                #region clockwise

                if (sAngle < topRightCornerDegree)
                {
                    // Example: start 10 on a square. Clockwise, the first corner met is bottom
                    // right at 315, which is -45 here, so the test is end + 360 < 315.
                    if (calculatedDegree + 360 < bottomRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, bitmapData.Height);
                    }
                    if (calculatedDegree + 360 < bottomLeftCornerDegree)
                    {
                        Graphics.LineTo(0, bitmapData.Height);
                    }
                    if (calculatedDegree + 360 < topLeftCornerDegree)
                    {
                        Graphics.LineTo(0, 0);
                    }
                    if (calculatedDegree + 360 < topRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, 0);
                    }
                }
                else if (sAngle >= topRightCornerDegree && sAngle < topLeftCornerDegree)
                {
                    // Example on a square: start 90, steps 90, end 0. This test adds (W,0), the
                    // 315 test fails, and the end point is (100,50), filling the top-right
                    // quarter.
                    if (calculatedDegree < topRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, 0);
                    }
                    if (calculatedDegree + 360 < bottomRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, bitmapData.Height);
                    }
                    if (calculatedDegree + 360 < bottomLeftCornerDegree)
                    {
                        Graphics.LineTo(0, bitmapData.Height);
                    }
                    if (calculatedDegree + 360 < topLeftCornerDegree)
                    {
                        Graphics.LineTo(0, 0);
                    }
                }
                else if (sAngle >= topLeftCornerDegree && sAngle < bottomLeftCornerDegree)
                {
                    if (calculatedDegree < topLeftCornerDegree)
                    {
                        Graphics.LineTo(0, 0);
                    }
                    if (calculatedDegree < topRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, 0);
                    }
                    if (calculatedDegree + 360 < bottomRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, bitmapData.Height);
                    }
                    if (calculatedDegree + 360 < bottomLeftCornerDegree)
                    {
                        Graphics.LineTo(0, bitmapData.Height);
                    }
                }
                else if (sAngle >= bottomLeftCornerDegree && sAngle < bottomRightCornerDegree)
                {
                    if (calculatedDegree < bottomLeftCornerDegree)
                    {
                        Graphics.LineTo(0, bitmapData.Height);
                    }
                    if (calculatedDegree < topLeftCornerDegree)
                    {
                        Graphics.LineTo(0, 0);
                    }
                    if (calculatedDegree < topRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, 0);
                    }
                    if (calculatedDegree + 360 < bottomRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, bitmapData.Height);
                    }
                }
                else
                {
                    if (calculatedDegree < bottomRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, bitmapData.Height);
                    }
                    if (calculatedDegree < bottomLeftCornerDegree)
                    {
                        Graphics.LineTo(0, bitmapData.Height);
                    }
                    if (calculatedDegree < topLeftCornerDegree)
                    {
                        Graphics.LineTo(0, 0);
                    }
                    if (calculatedDegree < topRightCornerDegree)
                    {
                        Graphics.LineTo(bitmapData.Width, 0);
                    }
                }

                #endregion
            }


            // The end ray is scaled along its direction until it meets the image border; cosine and
            // sine accept angles outside 0 to 360, so the end angle needs no wrapping.
            var endCos = Math.Cos(calculatedDegree*(Math.PI/180));
            var endSin = Math.Sin(calculatedDegree*(Math.PI/180));
            // A zero sine or cosine gives an infinite distance, which Min passes over. At 0
            // degrees on a 100x100 image this leaves 50/1, so the end point is (100,50).
            var endLength = Math.Min(originX/Math.Abs(endCos), originY/Math.Abs(endSin));
            var x1 = originX + (float) (endLength*endCos);
            var y1 = originY - (float) (endLength*endSin);
            
            // Clamping keeps the end on the bitmap if floating-point rounding pushes it a fraction
            // past an edge.
            x1 = x1 > bitmapData.Width ? bitmapData.Width : (x1 < 0 ? 0 : x1);
            y1 = y1 > bitmapData.Height ? bitmapData.Height : (y1 < 0 ? 0 : y1);


            Graphics.LineTo(x1, y1);
            // Returning to the centre closes the slice before EndFill.
            Graphics.LineTo(originX, originY);

            Graphics.EndFill();
        }
    }
}
