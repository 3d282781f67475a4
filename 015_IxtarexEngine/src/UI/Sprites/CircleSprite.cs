using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Drawing.Fill;
using System;
using System.ComponentModel;
using Color = Ixtarex.Engine.Color32;

namespace Ixtarex.Engine.UI.Sprites
{
    /// <summary>
    /// Circle drawing node. Draws a circle centered on its own origin.
    /// </summary>
    [UIControl("Sprites/Circle")]
	public class CircleSprite : DrawingSprite
	{
        private float radius;

        /// <summary>
        /// The radius of the circle. Change this to make the circle smaller or larger.
        /// </summary>
        [Category("Configuration - Shape")]
        public float Radius
        {
            get { return radius; }
            set
            {
                // Unlike ArcSprite this has no equality check, so setting the same value still
                // causes a redraw.
                this.radius = value;
                NeedsRedraw();
            }
        }        

        /// <summary>
        /// Create a new circle drawing node
        /// </summary>
        /// <param name="radius">Radius of the circle to draw</param>
        /// <param name="lineColor">Color of the border</param>
        /// <param name="fillColor">Color of the fill</param>
        /// <param name="lineThickness">Optional line thickness. Defaults to 1f.</param>
        public CircleSprite( float radius, Color32 lineColor, Color32 fillColor, float lineThickness = 1f ) : base( lineColor, fillColor, lineThickness )
        {
            this.radius = radius;
            Draw();
        }
        /// <summary>
        /// Create a new circle drawing node
        /// </summary>
        /// <param name="radius">Radius of the circle to draw</param>
        /// <param name="lineColor">Color of the border</param>
        /// <param name="fillBitmapData">The BitmapData to repeat as a fill pattern.</param>
        /// <param name="fillMatrix2D">A Matrix that can be used to scale / rotate / move the pattern in the fill</param>
        /// <param name="repeatFill">If true, the pattern will be repeated in the fill. If false, only a single instance of the pattern will be displayed.</param>
        /// <param name="lineThickness">Optional line thickness. Defaults to 1f.</param>
        public CircleSprite( float radius, Color32 lineColor, BitmapData fillBitmapData, Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1f ) : base( lineColor, fillBitmapData, fillMatrix2D, repeatFill, lineThickness )
        {
            this.radius = radius;
            Draw();
        }
        /// <summary>
        /// Create a default circle drawing node, with radius 50, a black border and a dark gray fill. Used as default constructor so that the circle can be added to the editor.
        /// </summary>
        public CircleSprite() : this( 50, Color32.Black, Color32.DarkGray, 1f )
        {

        }
        /// <summary>
        /// The shape is centred on the sprite origin, so the bounds run from -radius to +radius on
        /// both axes.
        /// </summary>
        protected override void DrawShape()
        {
            Graphics.DrawCircle( 0, 0, radius );
        }

        protected override void UpdateSize( float width, float height )
        {
            // A resize keeps the circle round by taking half of the larger dimension; a 100 by 60
            // size gives a radius of 50.
            radius = Math.Max( width, height ) * 0.5f;
        }

        protected override void UpdateRegion()
        {
            // Only bitmap fills need a region; it is the bounding square of the circle, so the
            // pattern lines up with the shape.
            if( Fill is BitmapBasedFill )
            {
                ( Fill as BitmapBasedFill ).SetRegion( new Rectangle( -radius, -radius, radius * 2, radius * 2 ) );
            }
        }
	}
}
