/*
 * Paints shapes with a linear or other gradient defined by colour stops and a bounding box.
 * Assigning ColorStops converts the list into parallel colour and ratio arrays, which BeginFill
 * passes to Graphics together with the box and a matrix. That matrix is Matrix2D, multiplied by a
 * scale-mode matrix from Box to Region unless the mode is NoScale or NoScaleGlobal. Changes to the
 * type, the stops or the box raise Change through FillChanged.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine.UI.Drawing.Fill
{
    using Graphics = Ixtarex.Engine.UI.Flash.Display.Graphics;

    public struct ColorStop
    {
        /// <summary>
        /// Ratio is passed through unchanged as the stop's position value.
        /// </summary>
        public Color32 Color { get; set; }
        public float Ratio { get; set; }
    }

    public class GradientFill : BitmapBasedFill
    {
        private GradientType gradientType = GradientType.Linear;
        /// <summary>
        /// Cached copies of the stops in list order. They are rebuilt only when ColorStops is
        /// assigned.
        /// </summary>
        private Color32[] colors = null;
        private float[] ratios = null;
        private List<ColorStop> colorStops = new List<ColorStop>();
        private Rectangle box;

        public GradientType GradientType 
        {
            get { return gradientType; }
            set
            {
                if (!gradientType.Equals(value))
                {
                    gradientType = value;
                    FillChanged();
                }
            }
        }

        public List<ColorStop> ColorStops 
        { 
            get
            {
                // Editing the returned list does not refresh the cached arrays or raise Change.
                // The list must be reassigned for the edit to take effect.
                return colorStops;
            }
            set
            {
                colorStops = value;
                // Assigning null throws here, because both conversions read Count.
                colors = ToColorsArray(colorStops);
                ratios = ToRatiosArray(colorStops);
                FillChanged();
            }
        }

        public Rectangle Box 
        { 
            get
            {
                return box;
            }
            set
            {
                if (!box.Equals(value))
                {
                    box = value;
                    FillChanged();
                }
            }
        }

        /// <summary>
        /// Uses the specified GradientType, ColorStops, Box and Matrix2D.
        /// If matrix is null then this.Matrix2D will be an identity matrix.
        /// </summary>
        public GradientFill(GradientType gradientType, List<ColorStop> colorStops, Rectangle box, Matrix? matrix2D = null)
        {
            // The type and box are written to their fields directly, and ColorStops is set while
            // no Change handler can be attached yet. Construction therefore notifies no one.
            this.gradientType = gradientType;
            
            this.ColorStops = colorStops;
            this.box = box;

            // Without a matrix, Matrix2D stays at the identity set by the base class field
            // initializer.
            if (matrix2D.HasValue)
            {
                Matrix2D = matrix2D.Value;
            }

        }

        /// <summary>
        /// The default is a single black stop at ratio 0 over a 256 by 256 box.
        /// </summary>
        public GradientFill() : this(GradientType.Linear, new List<ColorStop>() { new ColorStop() { Color = Color32.Black, Ratio = 0f } }, new Rectangle(0, 0, 256, 256), Matrix.Identity)
        {
        }

        public override void BeginFill(Graphics g)
        {
            Matrix m2D = Matrix2D;
            if (ScaleMode != ScaleMode.NoScale && ScaleMode != ScaleMode.NoScaleGlobal)
            {
                // The scale-mode matrix is computed from Box, not from the drawn shape.
                m2D *= Box.GetScaleModeMatrix(Region, ScaleMode);
            }

            g.BeginGradientFill(gradientType, colors, ratios, this.box, m2D);
        }

        public override void EndFill(Graphics g)
        {
            g.EndFill();
        }

        static Color32[] ToColorsArray(List<ColorStop> colorStops)
        {
            // The array is sized from Count and filled in enumeration order, so index i always
            // matches the i-th stop of ToRatiosArray.
            Color32[] result = new Color32[colorStops.Count];
            int index = 0;
            foreach (ColorStop cs in colorStops)
            {
                result[index] = cs.Color;
                index++;
            }
            return result;
        }

        static float[] ToRatiosArray(List<ColorStop> colorStops)
        {
            float[] result = new float[colorStops.Count];
            int index = 0;
            foreach (ColorStop cs in colorStops)
            {
                result[index] = cs.Ratio;
                index++;
            }
            return result;
        }
    }
}
