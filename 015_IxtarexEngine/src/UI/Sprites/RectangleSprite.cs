/*
 * Draws a plain or rounded rectangle through DrawingSprite, filled with either a colour or a
 * bitmap. The constructors chain down to two primary ones, one per fill kind, which store the
 * rectangle and the corner ellipse sizes and draw at once. A corner size of -1 means no rounding.
 * DrawShape hands the stored values to DrawRectangle, which picks DrawRect or DrawRoundRect.
 * UpdateSize and UpdateRegion keep the stored rectangle and the bitmap fill region in step.
 */
using System.ComponentModel;
using Ixtarex.Engine.UI.Drawing.Fill;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Ixtarex.Engine.UI.Sprites
{
    [UIControl("Sprites/Rectangle")]
    [Aspect]
    public class RectangleSprite : DrawingSprite
    {
        /// <summary>
        /// Position and size of the drawn shape; UpdateSize changes only its width and height.
        /// </summary>
        private Rectangle rectangle;

        /// <summary>
        /// -1, the constructors' default, disables rounding.
        /// </summary>
        private float roundedCornersEllipseWidth;

        private float roundedCornersEllipseHeight;

        [Category("Configuration - Shape")]
        public float RoundedCornersEllipseWidth
        {
            get => roundedCornersEllipseWidth;
            set
            {
                // Unlike PolyStarSprite, every set redraws, even when the value is unchanged.
                roundedCornersEllipseWidth = value;
                NeedsRedraw();
            }
        }

        [Category("Configuration - Shape")]
        public float RoundedCornersEllipseHeight
        {
            get => roundedCornersEllipseHeight;
            set
            {
                roundedCornersEllipseHeight = value;
                NeedsRedraw();
            }
        }

        public RectangleSprite(Rectangle rectangle, Color32 lineColor, Color32 fillColor, float lineThickness = 1, float roundedCornersEllipseWidth = -1f, float roundedCornersEllipseHeight = -1f)
            : base(lineColor, fillColor, lineThickness)
        {
            this.rectangle = rectangle;
            this.roundedCornersEllipseWidth = roundedCornersEllipseWidth;
            this.roundedCornersEllipseHeight = roundedCornersEllipseHeight;
            Draw();
        }

        /// <summary>
        /// Places the rectangle at 0,0 with the given size.
        /// </summary>
        public RectangleSprite(float width, float height, Color32 lineColor, Color32 fillColor, float lineThickness = 1, float roundedCornersEllipseWidth = -1f, float roundedCornersEllipseHeight = -1f)
            : this(new Rectangle(0f, 0f, width, height), lineColor, fillColor, lineThickness, roundedCornersEllipseWidth, roundedCornersEllipseHeight)
        {
        }

        public RectangleSprite(Rectangle rectangle, Color32 lineColor, BitmapData fillBitmapData, Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1, float roundedCornersEllipseWidth = -1f, float roundedCornersEllipseHeight = -1f)
            : base(lineColor, fillBitmapData, fillMatrix2D, repeatFill, lineThickness)
        {
            this.rectangle = rectangle;
            this.roundedCornersEllipseWidth = roundedCornersEllipseWidth;
            this.roundedCornersEllipseHeight = roundedCornersEllipseHeight;
            Draw();
        }

        public RectangleSprite(float width, float height, Color32 lineColor, BitmapData fillBitmapData, Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1, float roundedCornersEllipseWidth = -1f, float roundedCornersEllipseHeight = -1f)
            : this(new Rectangle(0f, 0f, width, height), lineColor, fillBitmapData, fillMatrix2D, repeatFill, lineThickness, roundedCornersEllipseWidth, roundedCornersEllipseHeight)
        {
        }

        /// <summary>
        /// A filled rectangle with no outline (masks and blockers); black unless a colour is given.
        /// </summary>
        public RectangleSprite(Rectangle rectangle)
            : this(rectangle, Color32.Black)
        {
        }

        /// <summary>
        /// Uses the fill colour for the outline too, with zero thickness.
        /// </summary>
        public RectangleSprite(Rectangle rectangle, Color32 fillColor)
            : this(rectangle, fillColor, fillColor, 0f)
        {
        }

        /// <summary>
        /// Bitmap fill with an identity matrix and no repeat.
        /// </summary>
        public RectangleSprite(Rectangle rectangle, Color32 lineColor, BitmapData fillBitmapData)
            : this(rectangle, lineColor, fillBitmapData, Matrix.Identity, false)
        {
        }

        public RectangleSprite(float width, float height, Color32 lineColor, BitmapData fillBitmapData)
            : this(new Rectangle(0f, 0f, width, height), lineColor, fillBitmapData, Matrix.Identity, false)
        {
        }

        /// <summary>
        /// Default: 100 by 100, black outline, dark grey fill, square corners.
        /// </summary>
        public RectangleSprite()
            : this(100f, 100f, Color32.Black, Color32.DarkGray, 1f, -1f, -1f)
        {
        }

        private void DrawRectangle(Rectangle rectangle, float roundedCornersEllipseWidth = -1f, float roundedCornersEllipseHeight = -1f)
        {
            // Rounded drawing is chosen when either size differs from -1, and both values are
            // passed on as they are: width 10 with height -1 still calls DrawRoundRect(rect, 10,
            // -1).
            if (roundedCornersEllipseWidth != -1 || roundedCornersEllipseHeight != -1)
            {
                Graphics.DrawRoundRect(rectangle, roundedCornersEllipseWidth, roundedCornersEllipseHeight);
            }
            else
            {
                Graphics.DrawRect(rectangle);
            }
        }

        protected override void DrawShape()
        {
            DrawRectangle(rectangle, roundedCornersEllipseWidth, roundedCornersEllipseHeight);
        }

        protected override void UpdateRegion()
        {
            // A bitmap fill is mapped onto the stored rectangle itself, so it follows UpdateSize.
            if (Fill is BitmapBasedFill)
            {
                (Fill as BitmapBasedFill).SetRegion(rectangle);
            }
        }

        protected override void UpdateSize(float width, float height)
        {
            // The position is kept; only the size follows the requested dimensions.
            rectangle.Width = width;
            rectangle.Height = height;
        }
    }
}
