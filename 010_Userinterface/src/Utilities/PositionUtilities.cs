/*
 * Static helpers that size and place display objects against the stage viewport, mirror an object
 * in place, lay out a text field beside an icon, do small 2D point math, and keep scroll-pane
 * content inside its viewport. The stage methods convert the stage's global viewport into the
 * target parent's local space before writing X, Y, Width and Height, so they need a target that
 * already has a parent. The other methods work only on the objects and numbers passed in and share
 * no state.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utilities
{
    public class PositionUtilities
    {
        /// <summary>
        /// Stretches target across the viewport width and centres it vertically, leaving its height
        /// as it is; it does nothing if target has no parent or stage is null.
        /// </summary>
        public static void SetFullScreenWidthOnly(DisplayObject target, Stage stage)
        {
            if (target.Parent == null || stage == null)
                return;

            var stageRect = stage.GlobalViewport;
            stageRect = target.Parent.GlobalToLocal(stageRect);

            target.X = stageRect.X;
            // Centring is measured from the parent's origin, not from stageRect.Y: an 800-high
            // target on a 600-high viewport gets Y = -100, so it overhangs by 100 above and below.
            target.Y = -(target.Height - stageRect.Height) / 2;
            target.Width = stageRect.Width;
        }

        /// <summary>
        /// Each padding moves its edge inward: with a local viewport of 0,0,1024,768, paddingTop 10
        /// and paddingBottom 20 give Y = 10 and Height = 738. Negative padding pushes the edge past
        /// the viewport.
        /// </summary>
        public static void SetFullScreen(DisplayObject target, Stage stage, float paddingTop = 0, float paddingBottom = 0, float paddingLeft = 0, float paddingRight = 0)
        {
            if (target.Parent == null || stage == null)
                return;

            var stageRect = stage.GlobalViewport;
            stageRect = target.Parent.GlobalToLocal(stageRect);

            target.X = stageRect.X + paddingLeft;
            target.Y = stageRect.Y + paddingTop;
            target.Width = stageRect.Width - paddingLeft - paddingRight;
            target.Height = stageRect.Height - paddingTop - paddingBottom;
        }

        public static void SetFullScreen(DisplayObject target, Stage stage, bool setFullScreenPadding)
        {
            // When the target needs to go a bit further than the full screen dimensions.
            var padding = setFullScreenPadding ? -2 : 0; 
            // With -2 on every side, a 1024-wide viewport gives X = -2 and Width = 1028.
            SetFullScreen(target, stage, padding, padding, padding, padding);
        }

        /// <summary>
        /// Negates the scale on one axis and shifts the position by the object's size so the
        /// mirrored image covers the same span. For example, X 100 and Width 50 become a negative
        /// ScaleX and X 150, and a second call restores X to 100. Any other axis value changes
        /// nothing.
        /// </summary>
        public static void FlipInPosition(DisplayObject target, UserInterface.Utilities.ScaleAxis axis = UserInterface.Utilities.ScaleAxis.ScaleX)
        {
            switch (axis)
            {
                case UserInterface.Utilities.ScaleAxis.ScaleX:
                    target.ScaleX *= -1;
                    target.X += target.ScaleX < 0 ? target.Width : -target.Width;
                    break;

                case UserInterface.Utilities.ScaleAxis.ScaleY:
                    target.ScaleY *= -1;
                    target.Y += target.ScaleY < 0 ? target.Height : -target.Height;
                    break;
            }
        }

        // positions icon and textfield to be horisontally centered next to the given bounds
        public static void AlignTextWithIcon(Ixtarex.Engine.UI.Flash.Text.Textfield tf, DisplayObject icon, float padding = 0, bool isIconCentered = false, float origin = 0)
        {
            // The offset is the full icon width, or half of it when isIconCentered is true.
            var iconHalfSize = icon.Width;
            if (isIconCentered)
                iconHalfSize = icon.Width * 0.5f;

            // Only LEFT, RIGHT and CENTER move anything; any other alignment leaves both objects
            // where they are.
            switch (tf.Align)
            {
                case Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.LEFT:
                    icon.X = origin;
                    tf.X = origin + iconHalfSize + padding;
                    break;

                case Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.RIGHT:
                    icon.X = origin + tf.Width - iconHalfSize;
                    tf.X = origin - iconHalfSize - padding;
                    break;

                case Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER:
                    // Places the icon just left of where the centred text starts, (tf.Width -
                    // tf.TextWidth) / 2, and shifts the field right by half the offset plus
                    // padding. For example, tf.Width 200, TextWidth 100, icon width 20 and padding
                    // 4 give icon.X 36 and tf.X 14, so the icon spans 36 to 56 and the text begins
                    // at 64.
                    icon.X = origin + (tf.Width - tf.TextWidth) * 0.5f - padding - iconHalfSize * 0.5f;
                    tf.X = origin + padding + iconHalfSize * 0.5f;
                    break;
            }
        }

        // positions icon and textfield to be horisontally centered next to the given bounds
        public static void AlignTextWithIcon(Ixtarex.Engine.UI.Flash.Text.Textfield tf, DisplayObject icon, Ixtarex.Engine.UI.Flash.Geom.Rectangle bounds, float padding = 0, bool isIconCentered = false, float origin = 0)
        {
            // Same layout as the overload above, but the offset comes from bounds.Width, so the
            // icon's own Width is ignored.
            var iconHalfSize = bounds.Width;
            if (isIconCentered)
                iconHalfSize = bounds.Width * 0.5f;

            switch (tf.Align)
            {
                case Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.LEFT:
                    icon.X = origin;
                    tf.X = origin + iconHalfSize + padding;
                    break;

                case Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.RIGHT:
                    icon.X = origin + tf.Width - iconHalfSize;
                    tf.X = origin - iconHalfSize - padding;
                    break;

                case Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER:
                    icon.X = origin + (tf.Width - tf.TextWidth) * 0.5f - padding - iconHalfSize * 0.5f;
                    tf.X = origin + padding + iconHalfSize * 0.5f;
                    break;
            }
        }

        public static float GetDistance(float x1, float y1, float x2, float y2)
        {
            var width = Math.Abs(x1 - x2);
            var height = Math.Abs(y1 - y2);
            // Euclidean distance; (0,0) to (3,4) gives 5.
            return (float)Math.Sqrt(width * width + height * height);
        }

        public static float GetRotationAngle(float x1, float y1, float x2, float y2)
        {
            var x = x2 - x1;
            var y = y2 - y1;
            // Atan2 returns -180 to 180 degrees; adding 360 when y is negative maps the result to
            // 0 up to 360. For example, (0,0) to (0,-1) gives -90 from Atan2, which is returned as
            // 270.
            return (float)((Math.Atan2(y, x) * 180 / Math.PI) + (y < 0 ? 360 : 0));
        }

        public static Vector2 Rotate(float cx, float cy, float tx, float ty, float deg)
        {
            var radians = Ixtarex.Engine.UI.Flash.Geom.Matrix.Deg2Rad(deg);
            // Standard 2D rotation of (tx,ty) about (cx,cy); rotating (1,0) about the origin by 90
            // degrees gives about (0,1), within float rounding.
            var nx = (float)((tx - cx) * Math.Cos(radians) - (ty - cy) * Math.Sin(radians) + cx);
            var ny = (float)((tx - cx) * Math.Sin(radians) + (ty - cy) * Math.Cos(radians) + cy);
            return new Vector2(nx, ny);
        }

        public static Vector2 GetScrollPanePositionInBounds(Vector2 position, Ixtarex.Engine.UI.Controls.ScrollPane scrollPane)
        {
            // Both rectangles are taken in the pane's own space, and the content rectangle is then
            // moved to the proposed position so its edges can be compared with the viewport.
            var boundsRect = scrollPane.Bounds.GetBounds(scrollPane);
            var contentRect = scrollPane.Content.GetBounds(scrollPane);
            contentRect.X = position.X;
            contentRect.Y = position.Y;

            // An axis is clamped only when scrolling is enabled on it and the content is larger
            // than the viewport. For example, with bounds top 0, height 300 and content height
            // 500, Y 40 becomes 0 and Y -250 becomes -200.
            if (scrollPane.ScrollVertically && contentRect.Height > boundsRect.Height)
            {
                if (contentRect.Top > boundsRect.Top)
                {
                    position.Y -= contentRect.Top - boundsRect.Top;
                }
                if (contentRect.Bottom < boundsRect.Bottom)
                {
                    position.Y += boundsRect.Bottom - contentRect.Bottom;
                }
            }

            if (scrollPane.ScrollHorizontally && contentRect.Width > boundsRect.Width)
            {
                if (contentRect.Left > boundsRect.Left)
                {
                    position.X -= contentRect.Left - boundsRect.Left;
                }
                if (contentRect.Right < boundsRect.Right)
                {
                    position.X += boundsRect.Right - contentRect.Right;
                }
            }

            return position;
        }
    }
}
