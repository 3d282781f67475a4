using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Layout
{
    /// <summary>
    /// Contains methods to easily position and scale a DisplayObject in relation to another DisplayObject.
    /// </summary>
    public static class LayoutExtensions
    {
        /// <summary>
        /// Aligns the target acording to its Horizontal and Vertical anchors.
        /// </summary>
        /// <param name="target">The target.</param>
        public static void UpdateLayout(this ILayoutable target)
        {
            DisplayObject targetAsDisplayObject = target as DisplayObject;

            // Objects that are not DisplayObjects, or are not on a stage, are skipped, since their
            // reference bounds may need the stage.
            if (targetAsDisplayObject?.Stage == null) return;

            if (target.VAnchor != VerticalAnchor.None || target.HAnchor != HorizontalAnchor.None)
            {
                Rectangle referenceBounds = GetReferenceBounds(target, targetAsDisplayObject?.Parent);
                // Layout is suspended while this object is moved or resized, so those changes do
                // not start another layout pass on it.
                target.SuspendLayout();
                targetAsDisplayObject.PositionRelativeTo(referenceBounds, target.VAnchor, 0, true, target.HAnchor, 0, true);
                target.ResumeLayout();
            }
        }

        /// <summary>
        /// Gets the union from all the displayObject's bounds.
        /// </summary>
        /// <param name="displayObjects">The display objects.</param>
        /// <param name="targetCoordinateSpace">The target coordinate space. If this value is left to null,
        /// it will be set to the first element's parent.</param>
        public static Rectangle GetAlignmentBounds(this IEnumerable<DisplayObject> displayObjects, DisplayObject targetCoordinateSpace = null)
        {
            // An empty collection returns a default Rectangle rather than the inverted start
            // rectangle built below.
            if (displayObjects.Count() <= 0) return new Rectangle();

            DisplayObject firstObject = displayObjects.ElementAt(0);
            DisplayObject coordinateSpace = targetCoordinateSpace ?? firstObject.Parent ?? firstObject;
            // The union starts inverted (left and top at the maximum, right and bottom at the
            // minimum), so the first object's bounds always replace it.
            Rectangle bounds = new Rectangle(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            Rectangle alignmentBounds;

            foreach (DisplayObject dispObj in displayObjects)
            {
                alignmentBounds = GetAlignmentBounds(dispObj, coordinateSpace);
                bounds.Left = Math.Min(bounds.Left, alignmentBounds.Left);
                bounds.Top = Math.Min(bounds.Top, alignmentBounds.Top);
                bounds.Right = Math.Max(bounds.Right, alignmentBounds.Right);
                bounds.Bottom = Math.Max(bounds.Bottom, alignmentBounds.Bottom);
            }

            return bounds;
        }

        /// <summary>
        /// Gets the alignment area of the displayobject.
        /// </summary>
        /// <param name="displayObject">The display object.</param>
        /// <param name="targetCoordinateSpace">The target coordinate space in which to express the alignment area.</param>
        /// <returns>The alignment/reference area of this DisplayObject.
        /// If the displayobject is not ILayoutable, the method's equivalent to displayObject.Bounds.
        /// </returns>
        public static Rectangle GetAlignmentBounds(this DisplayObject displayObject, DisplayObject targetCoordinateSpace = null)
        {
            targetCoordinateSpace = targetCoordinateSpace == null ? displayObject : targetCoordinateSpace;
            // A valid AnchorBounds on an ILayoutable takes priority over the object's drawn
            // LocalBounds.
            Rectangle bounds = (displayObject is ILayoutable && ((displayObject as ILayoutable).AnchorBounds).IsValid ? (displayObject as ILayoutable).AnchorBounds : displayObject.LocalBounds);

            // In the object's own space no conversion is needed; any other space is reached by
            // going through global coordinates.
            if (targetCoordinateSpace == displayObject) return bounds;

            bounds = displayObject.LocalToGlobal(bounds);
            bounds = targetCoordinateSpace.GlobalToLocal(bounds);
            return bounds;
        }

        /// <summary>
        /// Gets the reference area used for anchoring this DisplayObject expressed in the DisplayObject's local space.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="targetCoordinateSpace">The target coordinate space in which to express the reference area.</param>
        public static Rectangle GetReferenceBounds(this DisplayObject target, AnchorReference anchorReference, DisplayObject targetCoordinateSpace = null)
        {
            // Reference bounds are expressed in the target's own space unless a coordinate space
            // is given.
            targetCoordinateSpace = targetCoordinateSpace ?? target;
            Rectangle parentBounds;

            switch (anchorReference)
            {
                case AnchorReference.Parent:
                    // The Parent case needs a parent; a target with no parent has nothing to
                    // resolve here.
                    parentBounds = target.Parent.GetAlignmentBounds(targetCoordinateSpace);
                    break;
                case AnchorReference.Viewport:
                    // When the coordinate space is off stage it has no LocalViewport, so the
                    // target's stage viewport is converted instead, which needs the target itself
                    // on a stage.
                    if (targetCoordinateSpace.Stage != null)
                    {
                        parentBounds = targetCoordinateSpace.LocalViewport;
                    }
                    else
                    {
                        parentBounds = targetCoordinateSpace.GlobalToLocal(new Rectangle(0, 0, target.Stage.GlobalViewport.Width, target.Stage.GlobalViewport.Height));
                    }
                    break;
                case AnchorReference.SafeArea:
                    // The safe area is the viewport shrunk by the platform insets; for example, a
                    // width of 1000 with insets of 40 on the left and 30 on the right gives X +=
                    // 40 and a width of 930.
                    PlatformInfo.SafeAreaInsets safeArea = PlatformInfo.GetSafeAreaInsets();
                    if (targetCoordinateSpace.Stage != null)
                    {
                        parentBounds = targetCoordinateSpace.LocalViewport;
                        parentBounds.X += safeArea.Left;
                        parentBounds.Y += safeArea.Top;
                        parentBounds.Width -= (safeArea.Left + safeArea.Right);
                        parentBounds.Height -= (safeArea.Top + safeArea.Bottom);
                    }
                    else
                    {
                        parentBounds = targetCoordinateSpace.GlobalToLocal(new Rectangle(safeArea.Left, safeArea.Top,
                        target.Stage.GlobalViewport.Width - (safeArea.Left + safeArea.Right), target.Stage.GlobalViewport.Height - (safeArea.Top + safeArea.Bottom)));
                    }
                    break;
                default:
                    // Any other reference uses the stage's reference resolution, taken from the
                    // stage's own space out to global and then into the coordinate space.
                    parentBounds = target.Stage.LocalToGlobal(new Rectangle(0, 0, target.Stage.Component.ReferenceResolution.X,
                                                                                  target.Stage.Component.ReferenceResolution.Y));
                    parentBounds = targetCoordinateSpace.GlobalToLocal(parentBounds);
                    break;
            }

            return parentBounds;
        }

        public static Rectangle GetReferenceBounds(this ILayoutable target, DisplayObject coordSpace = null)
        {
            // A target that is not a DisplayObject has no place in the tree, so it gets
            // Rectangle.Invalid, which PositionRelativeTo ignores.
            return !(target is DisplayObject) ? Rectangle.Invalid :
                                               (target as DisplayObject).GetReferenceBounds(target.AnchorReference, coordSpace);
        }

        /// <summary>
        /// Positions the displayObject relative to the reference area given.
        /// </summary>
        /// <param name="displayObject">The displayObject.</param>
        /// <param name="referenceBounds">The reference bounds.</param>
        /// <param name="vSpacing">A vertical spacing added to top or subtracted from bottom depending on the vertical alignment, If verticallyIn is true, it will substract from the top and add'from the bottom.</param>
        /// <param name="hSpacing">An horizontal spacing added to top or subtracted from bottom depending on the vertical alignment, If horizontallyIn is true, it will substract from the left and add from the right.</param>
        /// <param name="vertical">The vertical alignment.</param>
        /// <param name="verticallyIn">true if the object must be aligned inside the reference area (in the vertical axis), false to be aligned outside.</param>
        /// <param name="horizontal">The horizontal alignment.</param>
        /// <param name="horizontallyIn">true if the object must be aligned inside the reference area (in the horizontal axis), false to be aligned outside.</param>
        /// <returns>The final position of the object.</returns>
        public static Vector3 PositionRelativeTo(this DisplayObject displayObject, Rectangle referenceBounds, VerticalAnchor vertical = VerticalAnchor.None, float vSpacing = 0f, bool verticallyIn = false,
            HorizontalAnchor horizontal = HorizontalAnchor.None, float hSpacing = 0f, bool horizontallyIn = false)
        {
            // Object bounds are measured in the parent's space, the same space that X and Y are
            // set in; an object with no parent uses its own space.
            DisplayObject parent = displayObject.Parent ?? displayObject;
            Rectangle objectBounds = GetAlignmentBounds(displayObject, parent);
            var padding = (displayObject as ILayoutable)?.Padding ?? new Borders();

            //if the object has no bounds, ignore it (empty texts f.ex)
            if (!objectBounds.IsValid)
                return displayObject.Translation;

            if (!referenceBounds.IsValid)
                return displayObject.Translation;

            // Padding is applied to the object's bounds before anchoring, so it changes where
            // those bounds sit against the reference area.
            objectBounds += padding;

            switch (vertical)
            {
                case VerticalAnchor.Top:
                    if (verticallyIn)
                        displayObject.Y = referenceBounds.Y + vSpacing - (objectBounds.Y - displayObject.Y);
                    else
                        displayObject.Y -= objectBounds.Bottom - referenceBounds.Top + vSpacing;
                    break;

                case VerticalAnchor.Bottom:
                    if (verticallyIn)
                        displayObject.Y = referenceBounds.Bottom - vSpacing - (objectBounds.Bottom - displayObject.Y);
                    else
                        displayObject.Y += referenceBounds.Bottom - objectBounds.Top + vSpacing;

                    break;

                case VerticalAnchor.Center:
                    displayObject.Y = referenceBounds.Top + referenceBounds.Height * 0.5f - (objectBounds.Y + objectBounds.Height * 0.5f - displayObject.Y) + vSpacing;
                    break;

                case VerticalAnchor.Stretch:
                    // Scaling by the height ratio resizes the visual bounds to the reference
                    // height minus spacing on both sides; for example, a reference of 300 with
                    // spacing 10 and an object 140 high gives a factor of 2. A zero-height object
                    // makes this a division by zero.
                    displayObject.Height *= (referenceBounds.Height - vSpacing * 2) / objectBounds.Height;
                    // Bounds are measured again after scaling, since the pivot offset changes with
                    // the size, and the new values are needed for the Y placement below.
                    objectBounds = GetAlignmentBounds(displayObject, parent);
                    objectBounds += padding;
                    displayObject.Y = referenceBounds.Y - (objectBounds.Y - displayObject.Y) + vSpacing;
                    break;

                case VerticalAnchor.BoundsStretch:
                    // BoundsStretch resizes nothing; it only rewrites the AnchorBounds of an
                    // ILayoutable, in the object's own space. Other objects are left as they are.
                    if (displayObject is ILayoutable)
                    {
                        objectBounds = GetAlignmentBounds(displayObject);

                        var convReferenceBounds = referenceBounds;
                        if (displayObject.Parent != null)
                        {
                            // The reference bounds are given in the parent's space, so they are
                            // converted through global coordinates into the object's own space,
                            // where AnchorBounds is stored.
                            convReferenceBounds = displayObject.Parent.LocalToGlobal(referenceBounds);
                            convReferenceBounds = displayObject.GlobalToLocal(convReferenceBounds);
                        }

                        objectBounds.Y = convReferenceBounds.Y + vSpacing + padding.Top;
                        objectBounds.Height = convReferenceBounds.Height - (vSpacing * 2) - padding.Top - padding.Bottom;
                        (displayObject as ILayoutable).AnchorBounds = objectBounds;
                    }
                    break;
            }

            // The horizontal pass reads objectBounds after the vertical pass, so a vertical
            // Stretch remeasure carries over into this step.
            switch (horizontal)
            {
                case HorizontalAnchor.Left:
                    if (horizontallyIn)
                        displayObject.X = referenceBounds.X + hSpacing - (objectBounds.X - displayObject.X);
                    else
                        displayObject.X -= objectBounds.Right - referenceBounds.Left + hSpacing;
                    break;

                case HorizontalAnchor.Right:
                    if (horizontallyIn)
                        displayObject.X = referenceBounds.Right - hSpacing - (objectBounds.Right - displayObject.X);
                    else
                        displayObject.X += referenceBounds.Right - objectBounds.Left + hSpacing;
                    break;

                case HorizontalAnchor.Center:
                    displayObject.X = referenceBounds.Left + referenceBounds.Width * 0.5f - (objectBounds.X + objectBounds.Width * 0.5f - displayObject.X) + hSpacing;
                    break;

                case HorizontalAnchor.Stretch:
                    // Same as the vertical stretch: hSpacing comes off both sides, and a zero
                    // width makes this a division by zero.
                    displayObject.Width *= (referenceBounds.Width - hSpacing * 2) / objectBounds.Width;
                    objectBounds = GetAlignmentBounds(displayObject, parent);
                    objectBounds += padding;
                    displayObject.X = referenceBounds.X - (objectBounds.X - displayObject.X) + hSpacing;
                    break;

                case HorizontalAnchor.BoundsStretch:
                    if (displayObject is ILayoutable)
                    {
                        objectBounds = GetAlignmentBounds(displayObject);

                        var convReferenceBounds = referenceBounds;
                        if (displayObject.Parent != null)
                        {
                            convReferenceBounds = displayObject.Parent.LocalToGlobal(referenceBounds);
                            convReferenceBounds = displayObject.GlobalToLocal(convReferenceBounds);
                        }

                        objectBounds.X = convReferenceBounds.X + hSpacing + padding.Left;
                        objectBounds.Width = convReferenceBounds.Width - (hSpacing * 2) - padding.Left - padding.Right;
                        (displayObject as ILayoutable).AnchorBounds = objectBounds;
                    }
                    break;
            }

            return displayObject.Translation;
        }

        /// <summary>
        /// Positions the displayObject relative to the reference displayObject.
        /// </summary>
        /// <param name="displayObject">The displayObject.</param>
        /// <param name="referenceObject">The reference displayObject object.</param>
        /// <param name="vertical">The vertical alignment.</param>
        /// <param name="verticallyIn">true if the object must be aligned inside the displayObject object (in the vertical axis), false to be aligned outside.</param>
        /// <param name="horizontal">The horizontal alignment.</param>
        /// <param name="horizontallyIn">true if the object must be aligned inside the displayObject object (in the horizontal axis), false to be aligned outside.</param>
        /// <param name="hSpacing">An horizontal spacing added to top or subtracted from bottom depending on the vertical alignment, If horizontallyIn is true, it will substract from the left and add from the right.</param>
        /// <param name="vSpacing">A vertical spacing added to top or subtracted from bottom depending on the vertical alignment, If verticallyIn is true, it will substract from the top and add'from the bottom.</param>
        /// <returns>The final position of the object.</returns>
        public static Vector3 PositionRelativeTo(this DisplayObject displayObject, DisplayObject referenceObject, VerticalAnchor vertical = VerticalAnchor.None, float vSpacing = 0f, bool verticallyIn = false,
            HorizontalAnchor horizontal = HorizontalAnchor.None, float hSpacing = 0f, bool horizontallyIn = false)
        {
            DisplayObject parent = displayObject.Parent ?? displayObject;
            // The reference object is measured in this object's parent space, so both rectangles
            // share one coordinate space.
            Rectangle referenceBounds = GetAlignmentBounds(referenceObject, parent);

            return displayObject.PositionRelativeTo(referenceBounds, vertical, vSpacing, verticallyIn, horizontal, hSpacing, horizontallyIn);
        }

        /// <summary>
        /// Determines the union of the referenceObject's alignment bounds in the displayObject coordinates space and uses them to position the displayObject.
        /// </summary>
        public static Vector3 PositionRelativeTo(this DisplayObject displayObject,
            IEnumerable<DisplayObject> referenceObjects,
            VerticalAnchor vertical = VerticalAnchor.None, float vSpacing = 0f, bool verticallyIn = false,
            HorizontalAnchor horizontal = HorizontalAnchor.None, float hSpacing = 0f, bool horizontallyIn = false)
        {
            DisplayObject parent = displayObject.Parent == null ? displayObject : displayObject.Parent;
            // With no reference objects the object does not move.
            if (referenceObjects.Count() <= 0) return displayObject.Translation;

            Rectangle referenceBounds = GetAlignmentBounds(referenceObjects, parent);

            return displayObject.PositionRelativeTo(referenceBounds, vertical, vSpacing, verticallyIn, horizontal, hSpacing, horizontallyIn);
        }

        /// <summary>
        /// Positions all the display objects relative to the reference area given. The vertical and/or horizontal
        /// distribution is based on each displayObject's alignment bounds and each object pivot is used as the alignment point.
        /// </summary>
        /// <param name="displayObjects">A list of DisplayObjects to be positioned.</param>
        /// <param name="referenceBounds">The reference bounds.</param>
        /// <param name="vSpacing">A vertical spacing added to top or subtracted from bottom depending on the vertical alignment, If verticallyIn is true, it will substract from the top and add'from the bottom.</param>
        /// <param name="hSpacing">An horizontal spacing added to top or subtracted from bottom depending on the vertical alignment, If horizontallyIn is true, it will substract from the left and add from the right.</param>
        /// <param name="vertical">The vertical alignment.</param>
        /// <param name="verticallyIn">true if the object must be aligned inside the reference area (in the vertical axis), false to be aligned outside.</param>
        /// <param name="horizontal">The horizontal alignment.</param>
        /// <param name="horizontallyIn">true if the object must be aligned inside the reference area (in the horizontal axis), false to be aligned outside.</param>
        /// <returns>The final position of the first element of the <paramref name="displayObjects"/> collection.</returns>
        public static Vector3 PositionRelativeTo(this IEnumerable<DisplayObject> displayObjects, Rectangle referenceBounds, VerticalAnchor vertical = VerticalAnchor.None, float vSpacing = 0f, bool verticallyIn = false,
            HorizontalAnchor horizontal = HorizontalAnchor.None, float hSpacing = 0f, bool horizontallyIn = false)
        {
            foreach (var displayObject in displayObjects)
                displayObject.PositionRelativeTo(referenceBounds, vertical, vSpacing, verticallyIn, horizontal, hSpacing, horizontallyIn);

            // The return value comes from the first element, so an empty collection throws here
            // after nothing has been moved.
            return displayObjects.ElementAt(0).Translation;
        }

        /// <summary>
        /// Positions all the display objects relative to each other in the specified referenceBounds based on its alignment bounds.
        /// </summary>
        /// <param name="objects">List of objects to be distributed.</param>
        /// <param name="referenceBounds">The reference bounds.</param>
        /// <param name="vSpacing">Preferably vertical spacing between the objects.</param>
        /// <param name="autoVSpacing">if set to <c>true</c> [automatic v spacing].</param>
        /// <param name="autoHSpacing">if set to <c>true</c> [automatic h spacing].</param>
        /// <param name="vertical">The vertical.</param>
        /// <param name="hSpacing">Preferably horizontal spacing between the objects.</param>
        /// <param name="horizontal">The horizontal.</param>
        public static void Distribute(this IEnumerable<DisplayObject> objects, Rectangle referenceBounds,
                                                VerticalAnchor vertical = VerticalAnchor.None, float vSpacing = 0, bool autoVSpacing = false,
                                                HorizontalAnchor horizontal = HorizontalAnchor.None, float hSpacing = 0, bool autoHSpacing = false)
        {
            // A None anchor turns off that axis completely: its position, its spacing and its
            // stretch are all left alone.
            bool hasVerticalDistribution = vertical != VerticalAnchor.None;
            bool hasHorizontalDistribution = horizontal != HorizontalAnchor.None;
            bool isVerticallyDistributed = autoVSpacing && hasVerticalDistribution;
            bool isHorizontallyDistributed = autoHSpacing && hasHorizontalDistribution;

            float xOffset = 0;
            float yOffset = 0;
            float totalWidth = 0;
            float totalHeight = 0;
            float containerGap = 0f;
            float containerCellHeight = 0f;
            float posX = referenceBounds.X;
            float posY = referenceBounds.Y;

            int numberOfObjects = objects.Count();
            if (numberOfObjects == 0)
                return;

            // Only left or top packing with a fixed spacing can skip measuring; every other mode
            // needs the summed sizes first.
            if (isHorizontallyDistributed ||
                isVerticallyDistributed ||
                (horizontal == HorizontalAnchor.Right) ||
                (horizontal == HorizontalAnchor.Center) ||
                (horizontal == HorizontalAnchor.Stretch) ||
                (vertical == VerticalAnchor.Bottom) ||
                (vertical == VerticalAnchor.Center) ||
                (vertical == VerticalAnchor.Stretch))
            {
                Rectangle objectBounds;
                //calculate distance
                foreach (DisplayObject obj in objects)
                {
                    // Each object is measured in its own parent's space, so objects with different
                    // parents get mixed coordinate spaces.
                    objectBounds = GetAlignmentBounds(obj, obj.Parent == null ? obj : obj.Parent);

                    if (hasHorizontalDistribution)
                        xOffset += objectBounds.Width;
                    if (hasVerticalDistribution)
                        yOffset += objectBounds.Height;
                }

                if (hasHorizontalDistribution)
                {
                    // With automatic spacing the gaps take up all the free width: three objects
                    // 100 wide in a 500 area give (500-300)/2 = 100. A single object keeps the
                    // given spacing, and Stretch keeps it too, since there the objects change size
                    // instead.
                    if ((isHorizontallyDistributed) && (numberOfObjects) > 1 && (horizontal != HorizontalAnchor.Stretch))
                        hSpacing = (referenceBounds.Width - (xOffset)) / (numberOfObjects - 1);
                    totalWidth = xOffset + (hSpacing * (numberOfObjects - 1));
                    // containerGap is the width each object gets when stretched: (width - total
                    // spacing) / count. For example, (500 - 2×10) / 3 = 160.
                    containerGap = ((referenceBounds.Width - (hSpacing * (numberOfObjects - 1))) / (numberOfObjects));
                }

                if (hasVerticalDistribution)
                {
                    if ((isVerticallyDistributed) && (numberOfObjects) > 1 && (vertical != VerticalAnchor.Stretch))
                        vSpacing = (referenceBounds.Height - (yOffset)) / (numberOfObjects - 1);
                    totalHeight = yOffset + (vSpacing * (numberOfObjects - 1));
                    // containerCellHeight is the height each object gets when stretched, worked
                    // out the same way.
                    containerCellHeight = ((referenceBounds.Height - (vSpacing * (numberOfObjects - 1))) / (numberOfObjects));
                }
            }

            // Left, Top and Stretch start packing at the reference origin, because posX and posY
            // were initialised to it.
            if (hasHorizontalDistribution)
            {
                if (horizontal == HorizontalAnchor.Right)
                {
                    posX = referenceBounds.Right - totalWidth;
                }
                else if (horizontal == HorizontalAnchor.Center)
                {
                    posX = referenceBounds.X + referenceBounds.Width * 0.5f - totalWidth * 0.5f;
                }
            }

            if (hasVerticalDistribution)
            {
                if (vertical == VerticalAnchor.Bottom)
                {
                    posY = referenceBounds.Bottom - totalHeight;
                }
                else if (vertical == VerticalAnchor.Center)
                {
                    posY = referenceBounds.Y + referenceBounds.Height * 0.5f - totalHeight * 0.5f;
                }
            }

            Rectangle parentBounds;
            foreach (DisplayObject obj in objects)
            {
                parentBounds = GetAlignmentBounds(obj, obj.Parent == null ? obj : obj.Parent);

                if (horizontal == HorizontalAnchor.Stretch)
                {
                    // Stretching rescales each object to its equal share, then measures it again
                    // so that the position step below uses the new width.
                    obj.Width *= containerGap / parentBounds.Width;
                    parentBounds = GetAlignmentBounds(obj, obj.Parent == null ? obj : obj.Parent);
                }

                if (vertical == VerticalAnchor.Stretch)
                {
                    obj.Height *= containerCellHeight / parentBounds.Height;
                    parentBounds = GetAlignmentBounds(obj, obj.Parent == null ? obj : obj.Parent);
                }

                if (hasHorizontalDistribution)
                {
                    // Objects are placed by their visual left edge rather than their pivot, and
                    // each step advances by the measured width plus the spacing.
                    obj.X = posX - (parentBounds.X - obj.X);
                    posX += parentBounds.Width + hSpacing;
                }

                if (hasVerticalDistribution)
                {
                    obj.Y = posY - (parentBounds.Y - obj.Y);
                    posY += parentBounds.Height + vSpacing;
                }
            }
        }

        /// <summary>
        /// Scales the displayObject to the specified referenceBounds based on its full scale aligmnent bounds and its alignment bounds at its current scale.
        /// </summary>
        /// <param name="displayObject">The displayObject to be scaled and alligned.</param>
        /// <param name="referenceBounds">The reference bounds.</param>
        /// <param name="scaleMode">The scale mode.</param>
        public static void ScaleTo(this DisplayObject displayObject, Rectangle referenceBounds, ScaleMode scaleMode)
        {
            // Stretch leaves both the size and the position of the object unchanged.
            if (scaleMode == ScaleMode.Stretch) return;

            DisplayObject parent = displayObject.Parent == null ? displayObject : displayObject.Parent;
            Rectangle objectBounds = GetAlignmentBounds(displayObject, parent);
            float scale = 1f;

            switch (scaleMode)
            {
                case ScaleMode.ExactFit:
                    displayObject.Width *= referenceBounds.Width / objectBounds.Width;
                    displayObject.Height *= referenceBounds.Height / objectBounds.Height;
                    break;

                case ScaleMode.NoBorder:
                    // NoBorder covers the whole reference area: a wider object is scaled to the
                    // height, so its sides overflow. ShowAll below does the opposite, so the
                    // object fits entirely inside.
                    if ((displayObject.Width / displayObject.Height) > (referenceBounds.Width / referenceBounds.Height))
                        scale = referenceBounds.Height / displayObject.Height;
                    else
                        scale = referenceBounds.Width / displayObject.Width;

                    displayObject.Width *= scale;
                    displayObject.Height *= scale;
                    break;

                case ScaleMode.ShowAll:
                    if ((displayObject.Width / displayObject.Height) < (referenceBounds.Width / referenceBounds.Height))
                        scale = referenceBounds.Height / displayObject.Height;
                    else
                        scale = referenceBounds.Width / displayObject.Width;

                    displayObject.Width *= scale;
                    displayObject.Height *= scale;
                    break;

                case ScaleMode.FitWidth:
                    // FitWidth and FitHeight keep the aspect ratio by applying one factor to both
                    // axes.
                    scale = referenceBounds.Width / displayObject.Width;

                    displayObject.Width *= scale;
                    displayObject.Height *= scale;
                    break;

                case ScaleMode.FitHeight:
                    scale = referenceBounds.Height / displayObject.Height;

                    displayObject.Width *= scale;
                    displayObject.Height *= scale;
                    break;

                case ScaleMode.NoScaleGlobal:
                    // NoScaleGlobal cancels the scale inherited from ancestors, so the object
                    // shows at scale 1 on screen.
                    Matrix absMatrix = displayObject.GetAbsoluteMatrix();
                    displayObject.ScaleX = displayObject.ScaleX / absMatrix.GetScale().X;
                    displayObject.ScaleY = displayObject.ScaleY / absMatrix.GetScale().Y;
                    break;
            }

            // Every mode that reaches here ends by centring the visual bounds, measured again,
            // inside the reference area.
            objectBounds = GetAlignmentBounds(displayObject, parent);
            displayObject.X = referenceBounds.X + referenceBounds.Width * 0.5f - (objectBounds.X + objectBounds.Width * 0.5f - displayObject.X);
            displayObject.Y = referenceBounds.Y + referenceBounds.Height * 0.5f - (objectBounds.Y + objectBounds.Height * 0.5f - displayObject.Y);
        }

        /// <summary>
        /// Scales the displayObject to the specified referenceBounds based on its full scale aligmnent bounds and its alignment bounds at its current scale.
        /// </summary>
        /// <param name="displayObject">The displayObject to be scaled and alligned.</param>
        /// <param name="referenceObject">The target displayObject that will serve as the reference to scale the displayObject.</param>
        /// <param name="scaleMode">The scale mode.</param>
        public static void ScaleTo(this DisplayObject displayObject, DisplayObject referenceObject, ScaleMode scaleMode)
        {
            ScaleTo(displayObject, GetAlignmentBounds(referenceObject, displayObject.Parent ?? displayObject), scaleMode);
        }

        /// <summary>
        /// Converts single-axis padding values into Borders depending on the anchor. Axes with a
        /// zero value or a None anchor keep the target's own padding.
        /// </summary>
        internal static Borders ConvertPadding(this ILayoutable target, float hPadding = 0f, float vPadding = 0f)
        {
            Borders padding = target.Padding;

            if (vPadding != 0f && target.VAnchor != VerticalAnchor.None)
            {
                if (target.VAnchor == VerticalAnchor.Center ||
                    target.VAnchor == VerticalAnchor.Stretch)
                {
                    // Center doubles the top padding and sets the bottom to zero. Stretch uses the
                    // value as given for the top and also sets the bottom to zero. Top and Bottom
                    // get the value on both sides.
                    padding.Top = vPadding;
                    if (target.VAnchor == VerticalAnchor.Center)
                        padding.Top *= 2;

                    padding.Bottom = 0;
                }
                else
                {
                    padding.Top = padding.Bottom = vPadding;
                }
            }

            if (hPadding != 0f && target.HAnchor != HorizontalAnchor.None)
            {
                if (target.HAnchor == HorizontalAnchor.Center ||
                    target.HAnchor == HorizontalAnchor.Stretch)
                {
                    padding.Left = hPadding;
                    if (target.HAnchor == HorizontalAnchor.Center)
                        padding.Left *= 2;

                    padding.Right = 0;
                }
                else
                {
                    padding.Left = padding.Right = hPadding;
                }
            }

            return padding;
        }

        /// <summary>
        /// Builds the matrix that maps the source rectangle into the target using the rules of
        /// ScaleTo, centred in the target. Stretch returns identity, and NoScaleGlobal keeps scale
        /// 1 but is still centred.
        /// </summary>
        internal static Matrix GetScaleModeMatrix(this Rectangle source, Rectangle target, ScaleMode scaleMode)
        {
            if (scaleMode == ScaleMode.Stretch)
                return Matrix.Identity;

            float scaleX = 1f;
            float scaleY = 1f;
            float deltaX = target.Width / source.Width;
            float deltaY = target.Height / source.Height;

            switch (scaleMode)
            {
                case ScaleMode.ExactFit:
                    scaleX = (deltaX);
                    scaleY = (deltaY);
                    break;

                case ScaleMode.NoBorder:
                    if ((source.Width / source.Height) > (target.Width / target.Height))
                    {
                        scaleX = scaleY = (deltaY);
                    }
                    else
                    {
                        scaleX = scaleY = (deltaX);
                    }
                    break;

                case ScaleMode.ShowAll:
                    if ((source.Width / source.Height) < (target.Width / target.Height))
                    {
                        scaleX = scaleY = (deltaY);
                    }
                    else
                    {
                        scaleX = scaleY = (deltaX);
                    }
                    break;

                case ScaleMode.FitWidth:
                    scaleX = scaleY = (deltaX);
                    break;

                case ScaleMode.FitHeight:
                    scaleX = scaleY = (deltaY);
                    break;

                case ScaleMode.NoScaleGlobal:
                    break;
            }

            // The source is centred after scaling: for example, a target X of 0, width 200, source
            // X of 0, width 100 and scale 1 give 100 - 50 = 50.
            float posX = (target.X + target.Width * 0.5f) - (source.Width * scaleX * 0.5f) - (source.X * scaleX);
            float posY = (target.Y + target.Height * 0.5f) - (source.Height * scaleY * 0.5f) - (source.Y * scaleY);

            Vector3 scale = new Vector3(scaleX, scaleY, 1f);
            Vector3 pos = new Vector3(posX, posY, 0);

            return Matrix.ScaleTranslationMatrix(scale, pos);
        }
    }
}
