using System;
using System.ComponentModel;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Drawing.Fill;

namespace Ixtarex.Engine.UI.Sprites
{
	/// <summary>
	/// Arc display object
	/// </summary>
	[UIControl("Sprites/Arc")]
	public class ArcSprite : DrawingSprite
	{
        private float radius = 50;
        private float innerRadius = 25;
        private float startAngle;
        private float endAngle;
        private int sides = 50;
        private float minIncrement = 0.05f;
        private Line2D line;
        private const float degToRad = 0.017453292f;

        /// <summary>
        /// The radius of the arc
        /// </summary>
        [Category("Configuration - Shape")]
        public float Radius
        {
            get { return radius; }
            set
            {
                if (radius != value)
                {
                    radius = value;
                    NeedsRedraw();
                }
            }
        }

        /// <summary>
        /// The inner radius of the arc (used to draw an inner circle that will be cut out in the middle of the arc). If set to zero, the arc will have a slice shape.
        /// </summary>
        [Category("Configuration - Shape")]
        public float InnerRadius
        {
            get { return innerRadius; }
            set
            {
                if (innerRadius != value)
                {
                    innerRadius = value;
                    NeedsRedraw();
                }
            }
        }

        /// <summary>
        /// The starting angle of the arc, in degrees
        /// </summary>
        [Category("Configuration - Shape")]
        public float StartAngle
        {
            get { return startAngle; }
            set
            {
                if (startAngle != value)
                {
                    startAngle = value;
                    NeedsRedraw();
                }
            }
        }

        /// <summary>
        /// The ending angle of the arc, in degrees
        /// </summary>
        [Category("Configuration - Shape")]
        public float EndAngle
        {
            get { return endAngle; }
            set
            {
                if (endAngle != value)
                {
                    endAngle = value;
                    NeedsRedraw();
                }
            }
        }

        /// <summary>
        /// Create a new Arc sprite
        /// </summary>
        /// <param name="radius">Radius of the arc</param>
        /// <param name="lineColor">Color of the border</param>
        /// <param name="fillColor">Color of the fill</param>
        /// <param name="lineThickness">Optional line thickness. Defaults to 1f.</param>
        public ArcSprite( float radius, Color32 lineColor, Color32 fillColor, float lineThickness = 1f ) : base( lineColor, fillColor, lineThickness )
        {
            this.radius = radius;
            // The default inner radius is half the outer one, so a new arc is a ring and not a
            // slice.
            this.innerRadius = radius * 0.5f;
            Draw();
        }

        /// <summary>
        /// Create a new Arc sprite with a Pattern as a fill instead of a Color
        /// </summary>
        /// <param name="radius">Radius of the arc</param>
        /// <param name="lineColor">Color of the border</param>
        /// <param name="fillBitmapData">The BitmapData to repeat as a fill pattern.</param>
        /// <param name="fillMatrix2D">A Matrix that can be used to scale / rotate / move the pattern in the fill</param>
        /// <param name="repeatFill">If true, the pattern will be repeated in the fill. If false, only a single instance of the pattern will be displayed.</param>
        /// <param name="lineThickness">Optional line thickness. Defaults to 1f.</param>
        public ArcSprite( float radius, Color32 lineColor, BitmapData fillBitmapData, Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1f ) : base( lineColor, fillBitmapData, fillMatrix2D, repeatFill, lineThickness )
        {
            this.radius = radius;
            this.innerRadius = radius * 0.5f;
            Draw();
        }

        /// <summary>
        /// Create a default Arc sprite with radius 50, a black border and a dark gray fill. Only used as default constructor so sprite can be added to the stage in the Editor.
        /// </summary>
        public ArcSprite() : this( 50, Color32.Black, Color32.DarkGray, 1f )
        {

        }        

        protected override void DrawShape()
        {
            // Equal angles (including both at 0 by default) mean a full ring: the outer and inner
            // circles are drawn with no radial sides.
            if( startAngle == endAngle )
            {
                // Full circle arc
                Graphics.DrawCircle( 0, 0, radius );
                Graphics.DrawCircle( 0, 0, innerRadius );
                return;
            }

            float startAngleRad    = GetAngleInRange( startAngle ) * degToRad;
            // The end angle is moved by the same whole turns as the start, so the sweep stays end
            // minus start; the loop below adds full turns until it lies after the start, so an end
            // of -90 with a start of 0 becomes 270 degrees.
            float endAngleRad      = ( endAngle + ( GetAngleInRange( startAngle ) - startAngle ) ) * degToRad;
            // Using <= means an end equal to the start after normalising (such as start 0, end
            // 360) is pushed a whole turn on, so the arc is never empty.
            while( endAngleRad <= startAngleRad )
            {
                endAngleRad += 2 * (float)Math.PI;
            }
            float arcLength        = endAngleRad - startAngleRad;
            // Splits the arc into at most sides steps; the floor of minIncrement (radians) stops
            // tiny arcs from producing many near-zero segments. Example: a 90 degree arc is about
            // 1.571 rad, giving steps of about 0.031, which are raised to 0.05.
            float increment        = Math.Max( arcLength / sides, minIncrement );

            line = new Line2D();

            line.Magnitude         = radius;
            // This uses the raw start angle, not the normalised one; both give the same direction,
            // since they differ by whole turns.
            line.Angle             = startAngle * degToRad;
            Graphics.MoveTo( line.End.X, line.End.Y );

            // The loop runs on a separate counter that is stepped in line with line.Angle, so
            // rounding in the angle never decides when the loop stops.
            for( float loop = startAngleRad ; loop < endAngleRad ; loop += increment )
            {
                Graphics.LineTo( line.End.X, line.End.Y );
                line.Angle += increment;
            }

            // Snaps to the exact end angle, because the last step usually stops short of it.
            line.Angle             = endAngleRad;

            Graphics.LineTo( line.End.X, line.End.Y );

            // Switches to the inner edge while keeping the end angle, so the next LineTo draws the
            // radial side at the end of the arc.
            line.Magnitude         = innerRadius;

            // With no inner radius the outline goes to the centre and back, which gives a slice
            // shape.
            if( innerRadius > 0 )
            {
                for( float loop = endAngleRad ; loop > startAngleRad ; loop -= increment )
                {
                    Graphics.LineTo( line.End.X, line.End.Y );
                    line.Angle -= increment;
                }
            }
            else
            {
                Graphics.LineTo( line.End.X, line.End.Y );
            }

            // Snaps back to the exact start angle on the inner edge before the closing radial side
            // is drawn.
            line.Angle             = startAngleRad;
            Graphics.LineTo( line.End.X, line.End.Y );

            line.Magnitude         = radius;
            line.Angle             = startAngleRad;
            Graphics.LineTo( line.End.X, line.End.Y );
        }

        protected override void UpdateSize( float width, float height )
        {
            // A resize keeps the arc round by taking half of the larger side; the inner radius is
            // left unchanged.
            radius = Math.Max( width, height ) * 0.5f;
        }

        /// <summary>
        /// Maps an angle into the range 0 to 360; exactly 360 is kept as it is. Example: -30
        /// becomes 330 and 400 becomes 40.
        /// </summary>
        private float GetAngleInRange( float value, float range = 360 )
        {
            if( value >= 0 && value <= range ) return value;
            while( value < 0 ) value += range;
            return value % range;
        }

        protected override void UpdateRegion()
        {
            // Only bitmap fills need the region; it is the bounding square of the outer radius,
            // centred on the origin.
            if( Fill is BitmapBasedFill )
            {
                ( Fill as BitmapBasedFill ).SetRegion( new Rectangle( -radius, -radius, radius * 2, radius * 2 ) );
            }
        }
	}
}
