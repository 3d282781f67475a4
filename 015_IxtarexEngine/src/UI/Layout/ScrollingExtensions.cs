/*
 * Keeps a scrolling rectangle's offset in line with its viewport area. KeepInScrollingArea settles
 * each axis: content that fits is snapped by an anchor or held still. Larger content may pass an
 * edge only through EvaluateBoundsStretchOffset, which damps the move inside a stretch zone set by
 * a Borders value. GoingOutOfBounds reports how far a move would pass an edge, without correcting
 * it.
 */
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Layout
{
    public static class ScrollingExtensions
    {
        /// <summary>
        /// Returns the correct offset required to keep the rect inside the specified area.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="hAnchorIfTooSmall">The fallback alignment in case the rect is smaller than the specified area.</param>
        /// <param name="vAnchorIfTooSmall">The fallback alignment in case the rect is smaller than the specified area.</param>
        /// <returns>A contrained offset.</returns>
        public static Vector2 KeepInScrollingArea(this Rectangle movingRect, Rectangle area, Vector2 offset, Borders boundsStretch = new Borders(),
            HorizontalAnchor hAnchorIfTooSmall = HorizontalAnchor.None, VerticalAnchor vAnchorIfTooSmall = VerticalAnchor.None)
        {
            // An axis whose content fits can't scroll. The incoming offset is dropped and, with an
            // anchor, replaced by the move that lines up the matching edge or centre. None leaves
            // 0, and Stretch and BoundsStretch centre like Center.
            if (movingRect.Width <= area.Width)
            {
                offset.X = 0;
                switch (hAnchorIfTooSmall)
                {
                    case HorizontalAnchor.Left:
                        offset.X = area.Left - movingRect.Left;
                        break;
                    case HorizontalAnchor.Center:
                    case HorizontalAnchor.Stretch:
                    case HorizontalAnchor.BoundsStretch:
                        offset.X = area.Center.X - movingRect.Center.X;
                        break;
                    case HorizontalAnchor.Right:
                        offset.X = area.Right - movingRect.Right;
                        break;
                }
            }

            if (movingRect.Height <= area.Height)
            {
                offset.Y = 0;
                switch (vAnchorIfTooSmall)
                {
                    case VerticalAnchor.Top:
                        offset.Y = area.Top - movingRect.Top;
                        break;
                    case VerticalAnchor.Bottom:
                        offset.Y = area.Bottom - movingRect.Bottom;
                        break;
                    case VerticalAnchor.Center:
                    case VerticalAnchor.Stretch:
                    case VerticalAnchor.BoundsStretch:
                        offset.Y = area.Center.Y - movingRect.Center.Y;
                        break;
                }
            }

            // Zero on both axes needs no edge check. This also covers an oversized axis whose
            // requested move was already 0.
            if (offset.X == 0 && offset.Y == 0) return offset;

            if (movingRect.Width > area.Width)
            {
                if (offset.X < 0)
                {
                    // Moving left, the right edge would land inside the area and leave a gap, so
                    // the offset is rebuilt against the zone from area.Right to area.Right +
                    // boundsStretch.Right. The other three checks mirror this for their own edge.
                    if (movingRect.Right + offset.X < area.Right)
                        offset.X = EvaluateBoundsStretchOffset(area.Right, area.Right + boundsStretch.Right, movingRect.Right, offset.X);
                }
                else if (offset.X > 0)
                {
                    if (movingRect.Left + offset.X > area.Left)
                        offset.X = EvaluateBoundsStretchOffset(area.Left, area.Left + boundsStretch.Left, movingRect.Left, offset.X);
                }
            }

            if (movingRect.Height > area.Height)
            {
                if (offset.Y < 0)
                {
                    if (movingRect.Bottom + offset.Y < area.Bottom)
                        offset.Y = EvaluateBoundsStretchOffset(area.Bottom, area.Bottom + boundsStretch.Bottom, movingRect.Bottom, offset.Y);
                }
                else if (offset.Y > 0)
                {
                    if (movingRect.Top + offset.Y > area.Top)
                        offset.Y = EvaluateBoundsStretchOffset(area.Top, area.Top + boundsStretch.Top, movingRect.Top, offset.Y);
                }
            }

            return offset;
        }

        /// <summary>
        /// Returns the excess distance that remains to satisfy the bounds constraints.
        /// </summary>
        /// <param name="area">An area.</param>
        /// <param name="offset">The offset.</param>
        public static Vector2 GoingOutOfBounds(this Rectangle movingRect, Rectangle area, Vector2 offset)
        {
            // Only the edge trailing the move is tested. For example, Right 300, area.Right 280
            // and offset.X -50 give X = 250 - 280 = -30. A move that keeps the area covered, or a
            // zero offset, leaves that axis at 0.
            var excessDist = new Vector2();

            if (offset.X < 0)
            {
                if (movingRect.Right + offset.X < area.Right)
                    excessDist.X = movingRect.Right + offset.X - area.Right;
            }
            else if (offset.X > 0)
            {
                if (movingRect.Left + offset.X > area.Left)
                    excessDist.X = movingRect.Left + offset.X - area.Left;
            }

            if (offset.Y < 0)
            {
                if (movingRect.Bottom + offset.Y < area.Bottom)
                    excessDist.Y = movingRect.Bottom + offset.Y - area.Bottom;
            }
            else if (offset.Y > 0)
            {
                if (movingRect.Top + offset.Y > area.Top)
                    excessDist.Y = movingRect.Top + offset.Y - area.Top;
            }

            return excessDist;
        }

        /// <summary>
        /// Measures the move in units of the zone between begin, the area edge, and end, that edge
        /// pushed out by the stretch border.
        /// </summary>
        private static float EvaluateBoundsStretchOffset(float begin, float end, float current, float offset)
        {
            float nextPos = (current + offset);
            float extraDist = end - begin;
            // Signed fraction of the zone the edge would reach, held to -1..1, so passing the
            // whole zone counts as one zone.
            float posInExtra = Clamp((nextPos - begin) / extraDist, -1f, 1f);

            // With no stretch border the edge stops exactly on begin.
            if (extraDist == 0) return begin - current;

            if (posInExtra != 0)
            {
                float currentProgression = Clamp((current - begin) / extraDist, -1f, 1f);
                // Example: begin 100, end 150, current 100 and offset -25 give posInExtra -0.5 and
                // currentProgression 0. The ease then gets 1 - 0.25 = 0.75, and the result is 50 *
                // -0.5 times that eased value. A deeper average position in the zone feeds the
                // ease a smaller input.
                float easedTime = (float)Quartic.EaseIn(1f - Math.Abs((posInExtra + currentProgression) / 2f), 0.0, 1.0, 1.0);
                float distToCover = posInExtra - currentProgression;
                offset = extraDist * distToCover * easedTime;
            }

            return offset;
        }
        
        private static float Clamp(this float value, float min, float max)
        {
            return Math.Max(Math.Min(value, max), min);
        }
    }
}
