/*
 * Draws a bitmap as a nine-cell grid into a Graphics object, so the corner cells keep their pixel
 * size while the edge and middle cells stretch to fill a target size. The BitmapData setter caches
 * the bitmap's width and height. Borders gives the fixed margins, and GetCenterRectangle turns
 * them into the stretchable middle region of the texture. Resize, or the Width and Height setters,
 * only store the target size. Nothing is drawn until Update is called, which clears the graphics
 * and emits nine bitmap-filled rectangles.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using System.Linq;

namespace Ixtarex.Engine.UI.Drawing
{
    using Graphics = Ixtarex.Engine.UI.Flash.Display.Graphics;

    internal class BitmapDataSlicer
    {
        /// <summary>
        /// Reused by every GetCenterRectangle call, which overwrites all four of its values before
        /// returning it.
        /// </summary>
        Rectangle centerRect;
        private BitmapData bitmapData;

        public BitmapData BitmapData
        {
            get
            {
                return (bitmapData);
            }

            set
            {
                bitmapData = value;

                // A null bitmap leaves the previously cached width and height in place.
                if (bitmapData != null)
                {
                    bitmapWidth = bitmapData.Width;
                    bitmapHeight = bitmapData.Height;
                }
            }
        }

        private float bitmapWidth;
        private float bitmapHeight;
        private float resizedWidth;
        private float resizedHeight;
        public Rectangle Borders;

        public float Width
        {
            get
            {
                return (resizedWidth);
            }

            set
            {
                resizedWidth = value;
            }
        }

        public float Height
        {
            get
            {
                return (resizedHeight);
            }

            set
            {
                resizedHeight = value;
            }
        }

        public BitmapDataSlicer()
        {
        }

        public Rectangle GetCenterRectangle()
        {
            centerRect.X = Borders.Left;
            centerRect.Y = Borders.Top;
            // The middle width is the bitmap width minus Borders.Left + Borders.Right, so with a
            // 30-wide bitmap and the two summing to 20 it is 10.
            centerRect.Width = bitmapWidth - (Borders.Left + Borders.Right);
            centerRect.Height = bitmapHeight - (Borders.Top + Borders.Bottom);

            return (centerRect);
        }

        public void Resize(float width, float height)
        {
            resizedWidth = width;
            resizedHeight = height;
        }

        public void Update(Graphics graphics)
        {
            graphics.Clear();
            if (BitmapData == null)
            {
                return;
            }

            Rectangle centerRectangle = GetCenterRectangle();

            // A target size of zero or less falls back to the bitmap size and is also written back
            // into resizedWidth and resizedHeight, so the next call sees the stored value.
            float _resizedWidth = resizedWidth <= 0 ? resizedWidth = bitmapWidth : resizedWidth;
            float _resizedHeight = resizedHeight <= 0 ? resizedHeight = bitmapHeight : resizedHeight;

            float rightOffset = _resizedWidth - bitmapWidth;
            float bottomOffset = _resizedHeight - bitmapHeight;

            float xTopLeft = 0;
            // Both branches reduce to the smaller of the left margin and half the target width, so
            // on a narrow target the left and right columns each get half instead of overlapping.
            float xTopMid = _resizedWidth * 0.5f < centerRectangle.Left ? centerRectangle.Left - (centerRectangle.Left - _resizedWidth * 0.5f) : centerRectangle.Left;
            float yTopLeft = 0;
            float yDownLeft = _resizedHeight * 0.5f < centerRectangle.Top ? centerRectangle.Top - (centerRectangle.Top - _resizedHeight * 0.5f) : centerRectangle.Top;

            // This is the width taken by the fixed columns, capped at the target width. deltaWidth
            // is whatever remains for the stretched middle column, and never goes below zero.
            float maxTextureWidth = bitmapWidth - centerRectangle.Width;
            maxTextureWidth = maxTextureWidth > _resizedWidth ? _resizedWidth : maxTextureWidth;
            float maxTextureHeight = bitmapHeight - centerRectangle.Height;
            maxTextureHeight = maxTextureHeight > _resizedHeight ? _resizedHeight : maxTextureHeight;

            float deltaWidth = System.Math.Max(0, _resizedWidth - maxTextureWidth);
            float deltaHeight = System.Math.Max(0, _resizedHeight - maxTextureHeight);

            // The ratio is how far the texture's middle column must be scaled to span deltaWidth.
            // A zero ratio is replaced with 1.
            float deltaWidthRatio = deltaWidth / centerRectangle.Width == 0f ? 1f : deltaWidth / centerRectangle.Width;
            float deltaHeightRatio = deltaHeight / centerRectangle.Height == 0f ? 1f : deltaHeight / centerRectangle.Height;

            // Offsets the scaled texture by xTopMid * (1 - ratio), so that with the scale applied
            // before the translation the texture column at xTopMid lands at xTopMid. Example: a
            // 30-wide bitmap with a left margin of 10, margins summing to 20 and a target of 100
            // gives deltaWidth 80, ratio 8 and xMidLeft -70.
            float xMidLeft = xTopMid * deltaWidthRatio * -1 + xTopMid;
            float yMidLeft = yDownLeft * deltaHeightRatio * -1 + yDownLeft;

            // Continuing the example, the right column starts at 90 and is 10 wide. rightOffset is
            // 100 - 30 = 70, which shifts the texture so its right edge meets the target's right
            // edge.
            float xMidRight = xTopMid + deltaWidth;
            float xRight = _resizedWidth - xMidRight;
            float yMidDown = yDownLeft + deltaHeight;
            float yDown = _resizedHeight - yMidDown;

            // Cells are drawn row by row, left to right. Each one sets its own fill matrix first,
            // because the texture mapping differs per cell, and a single EndFill closes them all.
            graphics.BeginBitmapFill(BitmapData, new Matrix());
            graphics.DrawRect(new Rectangle(xTopLeft, yTopLeft, xTopMid, yDownLeft));

            graphics.BeginBitmapFill(BitmapData, Matrix.ScaleMatrix(new Vector3(deltaWidthRatio, 1, 1)) * Matrix.TranslationMatrix(new Vector3(xMidLeft, 0, 0)));
            graphics.DrawRect(xTopMid, yTopLeft, deltaWidth, yDownLeft);

            graphics.BeginBitmapFill(BitmapData, Matrix.TranslationMatrix(new Vector3(rightOffset, 0, 0)));
            graphics.DrawRect(xMidRight, yTopLeft, xRight, yDownLeft);

            graphics.BeginBitmapFill(BitmapData, Matrix.ScaleMatrix(new Vector3(1, deltaHeightRatio, 1)) * Matrix.TranslationMatrix(new Vector3(0, yMidLeft, 0)));
            graphics.DrawRect(xTopLeft, yDownLeft, xTopMid, deltaHeight);

            graphics.BeginBitmapFill(BitmapData, Matrix.ScaleMatrix(new Vector3(deltaWidthRatio, deltaHeightRatio, 1)) * Matrix.TranslationMatrix(new Vector3(xMidLeft, yMidLeft, 0)));
            graphics.DrawRect(xTopMid, yDownLeft, deltaWidth, deltaHeight);

            graphics.BeginBitmapFill(BitmapData, Matrix.ScaleMatrix(new Vector3(1, deltaHeightRatio, 1)) * Matrix.TranslationMatrix(new Vector3(rightOffset, yMidLeft, 0)));
            graphics.DrawRect(xMidRight, yDownLeft, xRight, deltaHeight);

            graphics.BeginBitmapFill(BitmapData, Matrix.TranslationMatrix(new Vector3(0, bottomOffset, 0)));
            graphics.DrawRect(xTopLeft, yMidDown, xTopMid, yDown);

            graphics.BeginBitmapFill(BitmapData, Matrix.ScaleMatrix(new Vector3(deltaWidthRatio, 1, 1)) * Matrix.TranslationMatrix(new Vector3(xMidLeft, bottomOffset, 0)));
            graphics.DrawRect(xTopMid, yMidDown, deltaWidth, yDown);

            graphics.BeginBitmapFill(BitmapData, Matrix.TranslationMatrix(new Vector3(rightOffset, bottomOffset, 0)));
            graphics.DrawRect(xMidRight, yMidDown, xRight, yDown);

            graphics.EndFill();
        }
    }
}
