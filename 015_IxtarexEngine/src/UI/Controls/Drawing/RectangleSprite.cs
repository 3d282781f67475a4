/*
 * Draws a rectangle, square or with rounded corners, into the sprite's Graphics, filled with a
 * solid colour or a bitmap and outlined with a line style. The constructors store every shape
 * setting and draw at once. Most property setters go through NeedsRedraw: it sets needsRedraw and
 * redraws immediately when the sprite has a Stage, and otherwise Advance redraws on the next tick
 * and clears the flag. Draw clears and rebuilds the whole shape each time, then refreshes local
 * bounds. fillType decides between BeginFill and BeginBitmapFill; the bitmap setters switch it to
 * bitmap, and FillColor switches it back only when there is no bitmap path.
 */
using Ixtarex.Engine.Math;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.ComponentModel;
namespace Ixtarex.Engine.UI.Controls.Drawing
{
    [Obsolete("RectangleSprite moved here => Ixtarex.Engine.UI.Sprites")]
    public class RectangleSprite : BaseSprite
    {
        #region Attributes

        /// <summary>
        /// Chooses which Graphics fill call Draw makes.
        /// </summary>
        private enum FillType
        {
            SolidColor,
            BitmapData
        }

        private FillType fillType;
        /// <summary>
        /// Geometry passed to DrawRectangle; the Width and Height setters change its size, while
        /// its position comes only from the constructor.
        /// </summary>
        private Rectangle rectangle;
        private Color32 lineColor;
        private Color32 fillColor;
        private float lineThickness;
        /// <summary>
        /// -1 is the marker for square corners; see DrawRectangle.
        /// </summary>
        private float roundedCornersEllipseWidth;
        private float roundedCornersEllipseHeight;

        private BitmapData fillBitmapData;
        private Matrix fillMatrix2D;
        private bool repeatFill;

        /// <summary>
        /// Set by NeedsRedraw and cleared by Advance after it redraws.
        /// </summary>
        private bool needsRedraw;

        #endregion

        #region Properties

        [Category("Configuration - Stroke")]
        public Color32 LineColor
        {
            get
            {
                return lineColor;
            }
            set
            {
                lineColor = value;
                // Draws at once when on a stage; otherwise the redraw waits for Advance.
                NeedsRedraw();
            }
        }

        [Category("Configuration - Stroke")]
        public uint LineColorARGB
        {
            get
            {
                return lineColor.ToARGB();
            }
            set
            {
                // Converts the packed ARGB value with Color32.FromARGB.
                lineColor = Color32.FromARGB(value);
            }
        }

        [Category("Configuration - Fill")]
        public Color32 FillColor
        {
            get
            {
                return fillColor;
            }
            set
            {
                fillColor = value;
                // FillBitmapFile is "" when there is no bitmap or its Path is null, so a bitmap
                // fill loaded from a file stays active when only the colour changes.
                if (FillBitmapFile == "")
                {
                    fillType = FillType.SolidColor;
                }
                NeedsRedraw();
            }
        }

        [Category("Configuration - Fill")]
        public uint FillColorARGB
        {
            get
            {
                return fillColor.ToARGB();
            }
            set
            {
                // Routes through FillColor so its fill-type switch and redraw apply.
                FillColor = Color32.FromARGB(value);
            }
        }

        [Category("Configuration - Stroke")]
        public float LineThickness
        {
            get
            {
                return lineThickness;
            }
            set
            {
                lineThickness = value;
                NeedsRedraw();
            }
        }

        [Category("Configuration - Stroke")]
        public bool EnableAntiAliasing
        {
            get
            {
                return Graphics.EnableAntiAliasing;
            }
            set
            {
                // Stored on Graphics itself rather than in a field of this sprite.
                Graphics.EnableAntiAliasing = value;
            }
        }

        [Category("Configuration - Shape")]
        public float RoundedCornersEllipseWidth
        {
            get
            {
                return roundedCornersEllipseWidth;
            }
            set
            {
                roundedCornersEllipseWidth = value;
                NeedsRedraw();
            }
        }

        [Category("Configuration - Shape")]
        public float RoundedCornersEllipseHeight
        {
            get
            {
                return roundedCornersEllipseHeight;
            }
            set
            {
                roundedCornersEllipseHeight = value;
                NeedsRedraw();
            }
        }

        [Category("Configuration - Fill - Bitmap")]
        public BitmapData FillBitmapData
        {
            get
            {
                return fillBitmapData;
            }
            set
            {
                fillBitmapData = value;
                // Any assignment selects bitmap fill for the next Draw.
                fillType = FillType.BitmapData;
                NeedsRedraw();
            }
        }

        [Category("Configuration - Fill - Bitmap")]
        public string FillBitmapFile
        {
            get
            {
                // An empty string stands for either no bitmap or a bitmap without a path.
                return fillBitmapData?.Path ?? "";
            }
            set
            {
                // An empty value returns to solid fill but keeps fillBitmapData; a non-empty path
                // is loaded through FillBitmapData, which sets the fill type and triggers a
                // redraw.
                if (value == "")
                {
                    fillType = FillType.SolidColor;
                }
                else
                {
                    FillBitmapData = BitmapData.FromFile(value);
                }
            }
        }

        [Category("Configuration - Fill - Bitmap")]
        public Matrix FillMatrix2D
        {
            get
            {
                return fillMatrix2D;
            }
            set
            {
                fillMatrix2D = value;    
                NeedsRedraw();
            }
        }

        [Category("Configuration - Fill - Bitmap")]
        public bool RepeatFill
        {
            get
            {
                return repeatFill;
            }
            set
            {
                repeatFill = value;
                NeedsRedraw();
            }
        }

        public override float Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                // Redraws with the new width, which also refreshes local bounds, before the base
                // setter receives the value.
                rectangle.Width = value;
                Draw();
                base.Width = value;
            }
        }

        public override float Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                // Same order as Width: update the rectangle, redraw, then pass the value to the
                // base.
                rectangle.Height = value;
                Draw();
                base.Height = value;
            }
        }

        #endregion

        #region Methods

        public RectangleSprite(Rectangle rectangle, Color32 lineColor, Color32 fillColor, float lineThickness = 1.0f, float roundedCornersEllipseWidth = -1.0f, float roundedCornersEllipseHeight = -1.0f)
        {
            // Solid fill variant; fillBitmapData stays null until it is assigned.
            fillType = FillType.SolidColor;
            this.rectangle = rectangle;
            this.lineColor = lineColor;
            this.fillColor = fillColor;
            this.lineThickness = lineThickness;
            this.roundedCornersEllipseWidth = roundedCornersEllipseWidth;
            this.roundedCornersEllipseHeight = roundedCornersEllipseHeight;
            // Draws immediately, whether or not the sprite is on a stage yet.
            Draw();
        }

        /// <summary>
        /// Places the rectangle at the origin 0,0.
        /// </summary>
        public RectangleSprite(float width, float height, Color32 lineColor, Color32 fillColor, float lineThickness = 1.0f, float roundedCornersEllipseWidth = -1.0f, float roundedCornersEllipseHeight = -1.0f) : this(new Rectangle(0.0f, 0.0f, width, height), lineColor, fillColor, lineThickness, roundedCornersEllipseWidth, roundedCornersEllipseHeight)
        {
        }

        public RectangleSprite(Rectangle rectangle, Color32 lineColor, BitmapData fillBitmapData, Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1.0f, float roundedCornersEllipseWidth = -1.0f, float roundedCornersEllipseHeight = -1.0f)
        {
            // Bitmap fill variant; fillColor keeps its default value.
            fillType = FillType.BitmapData;
            this.rectangle = rectangle;
            this.lineColor = lineColor;
            this.fillBitmapData = fillBitmapData;
            this.fillMatrix2D = fillMatrix2D;
            this.repeatFill = repeatFill;
            this.lineThickness = lineThickness;
            this.roundedCornersEllipseWidth = roundedCornersEllipseWidth;
            this.roundedCornersEllipseHeight = roundedCornersEllipseHeight;
            Draw();
        }

        public RectangleSprite(float width, float height, Color32 lineColor, BitmapData fillBitmapData, Matrix fillMatrix2D, bool repeatFill, float lineThickness = 1.0f, float roundedCornersEllipseWidth = -1.0f, float roundedCornersEllipseHeight = -1.0f) : this(new Rectangle(0, 0, width, height), lineColor, fillBitmapData, fillMatrix2D, repeatFill, lineThickness, roundedCornersEllipseWidth, roundedCornersEllipseHeight)
        {
        }

        /// <summary>
        /// Defaults to 100 by 100 with a black outline, a dark gray fill, thickness 1 and square
        /// corners.
        /// </summary>
        public RectangleSprite() : this(100, 100, Color32.Black, Color32.DarkGray, 1.0f)
        {

        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            // Catches changes made while the sprite had no stage.
            if (needsRedraw)
            {
                Draw();
                needsRedraw = false;
            }
        }

        private void DrawRectangle(Rectangle rectangle, float roundedCornersEllipseWidth = -1.0f, float roundedCornersEllipseHeight = -1.0f)
        {
            // If either radius differs from -1, the rounded path is chosen; for example, width 8
            // and height -1 calls DrawRoundRect with 8 and -1 as given.
            if (roundedCornersEllipseWidth != -1.0f || roundedCornersEllipseHeight != -1.0f)
            {
                Graphics.DrawRoundRect(rectangle, roundedCornersEllipseWidth, roundedCornersEllipseHeight);
            }
            else
            {
                Graphics.DrawRect(rectangle);
            }
        }

        private void NeedsRedraw()
        {
            needsRedraw = true;

            // With no stage, the flag alone defers the drawing to Advance.
            if(Stage != null)
            {
                Draw();
            }
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            // Unsubscribes itself, so it runs at most once for each subscription.
            AddedToStage -= OnAddedToStage;

            if(needsRedraw)
            {
                Draw();
            }
        }

        private void Draw()
        {
            // Clearing first keeps repeated Draw calls from stacking shapes on top of each other.
            Graphics.Clear();

            switch (fillType)
            {
                case FillType.SolidColor:
                    Graphics.BeginFill(fillColor);
                    break;

                case FillType.BitmapData:
                    Graphics.BeginBitmapFill(fillBitmapData, fillMatrix2D, repeatFill);
                    break;
            }

            // The line style is set after the fill begins and before the shape is drawn, so both
            // apply to the same rectangle.
            Graphics.LineStyle(LineColor, LineThickness);

            DrawRectangle(rectangle, roundedCornersEllipseWidth, roundedCornersEllipseHeight);

            Graphics.EndFill();

            // Refreshes the bounds from the shape that was just drawn.
            UpdateLocalBounds();
        }

        #endregion
    }
}
