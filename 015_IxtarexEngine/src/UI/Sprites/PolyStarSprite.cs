/*
 * Draws a regular polygon or a star, with outer points at Radius and the star's inner points at
 * StarInnerRadius. It overrides DrawingSprite's DrawShape, UpdateSize and UpdateRegion. Shape
 * properties trigger a redraw only when the value actually changes. DrawShape walks a Line2D whose
 * angle advances by a fixed step and takes each vertex from its end point. A bitmap fill is mapped
 * onto the square from -radius to radius.
 */
using System.ComponentModel;
using Ixtarex.Engine.UI.Drawing;
using Ixtarex.Engine.UI.Drawing.Fill;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Ixtarex.Engine.UI.Sprites
{
    [UIControl("Sprites/PolyStar")]
    [Aspect]
    public class PolyStarSprite : DrawingSprite
    {
        public enum Shape
        {
            Polygon = 0,
            Star = 1
        }

        private float radius = 50;
        /// <summary>
        /// The default is half the default radius; the constructors also set it to half the given
        /// radius.
        /// </summary>
        private float starInnerRadius = 25;
        private int sides = 5;
        /// <summary>
        /// Defaults to Polygon, the enum's zero value.
        /// </summary>
        private Shape shapeStyle;
        private float startAngle;

        private Line2D line;

        /// <summary>
        /// Degrees-to-radians factor (π/180); StartAngle is given in degrees.
        /// </summary>
        private const float degToRad = 0.017453292f;

        [Category("Configuration - Shape")]
        public float Radius
        {
            get => radius;
            set
            {
                if (radius != value)
                {
                    radius = value;
                    NeedsRedraw();
                }
            }
        }

        [Category("Configuration - Shape")]
        public float StarInnerRadius
        {
            get => starInnerRadius;
            set
            {
                if (starInnerRadius != value)
                {
                    starInnerRadius = value;
                    NeedsRedraw();
                }
            }
        }

        [Category("Configuration - Shape")]
        public Shape ShapeStyle
        {
            get => shapeStyle;
            set
            {
                if (shapeStyle != value)
                {
                    shapeStyle = value;
                    NeedsRedraw();
                }
            }
        }

        [Category("Configuration - Shape")]
        public int Sides
        {
            get => sides;
            set
            {
                if (sides != value)
                {
                    sides = value;
                    NeedsRedraw();
                }
            }
        }

        [Category("Configuration - Shape")]
        public float StartAngle
        {
            get => startAngle;
            set
            {
                if (startAngle != value)
                {
                    startAngle = value;
                    NeedsRedraw();
                }
            }
        }

        public PolyStarSprite(Shape shapeStyle, float radius, Color32 lineColor, Color32 fillColor, float lineThickness = 1)
            : base(lineColor, fillColor, lineThickness)
        {
            this.shapeStyle = shapeStyle;
            this.radius = radius;
            // The inner radius always starts at half the outer one; set StarInnerRadius afterwards
            // to change it.
            starInnerRadius = radius * 0.5f;
            Draw();
        }

        public PolyStarSprite(Shape shapeStyle, float radius, Color32 lineColor, BitmapData fillBitmapData, Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1)
            : base(lineColor, fillBitmapData, fillMatrix2D, repeatFill, lineThickness)
        {
            this.shapeStyle = shapeStyle;
            this.radius = radius;
            this.starInnerRadius = radius * 0.5f;
            Draw();
        }

        /// <summary>
        /// Default: a five-sided polygon of radius 50 with a black outline and a dark grey fill.
        /// </summary>
        public PolyStarSprite()
            : this(Shape.Polygon, 50, Color32.Black, Color32.DarkGray)
        {
        }

        protected override void DrawShape()
        {
            // A star needs two vertices per side, so its step is half the polygon's. With 5 sides
            // the star steps 36° and the pentagon 72°, and both end where they started after 360°.
            // A Sides value of 0 or less runs no loop, so only the MoveTo is issued.
            float stepAngle = ((shapeStyle == Shape.Star) ? (float)(System.Math.PI / sides) : (float)(System.Math.PI * 2 / sides));
            // Resets the walker so each draw starts from the same state; the first vertex lies at
            // radius along StartAngle.
            line = default(Line2D);
            line.Magnitude = radius;
            line.Angle = startAngle * degToRad;
            Graphics.MoveTo(line.End.X, line.End.Y);
            if (shapeStyle == Shape.Star)
            {
                // Each pass draws an inner valley and then the next outer point, giving 2 × sides
                // edges.
                for (int i = 0; i < sides; i++)
                {
                    line.Magnitude = starInnerRadius;
                    line.Angle += stepAngle;
                    Graphics.LineTo(line.End.X, line.End.Y);
                    line.Magnitude = radius;
                    line.Angle += stepAngle;
                    Graphics.LineTo(line.End.X, line.End.Y);
                }

                return;
            }

            // Polygon: one edge per side, with the last one landing back on the starting vertex.
            for (int j = 0; j < sides; j++)
            {
                line.Angle += stepAngle;
                Graphics.LineTo(line.End.X, line.End.Y);
            }
        }

        protected override void UpdateSize(float width, float height)
        {
            // Fits the shape to the larger dimension: 80 by 120 gives radius 60. The star inner
            // radius is not rescaled.
            radius = System.Math.Max(width, height) * 0.5f;
        }

        protected override void UpdateRegion()
        {
            // Radius 50 gives a region at -50,-50 sized 100 by 100.
            if (Fill is BitmapBasedFill)
            {
                (Fill as BitmapBasedFill).SetRegion(new Rectangle(0f - radius, 0f - radius, radius * 2, radius * 2));
            }
        }
    }
}
