/*
 * Finds which display object a 3D ray hits by walking the display tree from a given container,
 * choosing logic by each node's type and descending into children. Containers are rejected early
 * using a per-object hit bound, which is cached in a dictionary. The cache is emptied when the
 * stage changes. Single entries are removed when objects join or leave the stage or raise
 * CacheInvalidated, so the stage must be set through SetStage for invalidation to work. Within a
 * container, clip-depth masks, the container's own mask and touch-handling flags decide which hit
 * is returned.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Display
{
    internal class DefaultRaycaster : IRaycaster
    {
        private Stage stage;
        /// <summary>
        /// Hit bound per object in that object's local space; a computed Rectangle.Invalid is
        /// cached like any other entry.
        /// </summary>
        private Dictionary<DisplayObject, Rectangle> hitBoundsCache = new Dictionary<DisplayObject, Rectangle>();

        #region Interface implementation

        /// <summary>
        /// Moves both event subscriptions from the previous stage to the new one and drops every
        /// cached bound, since bounds from another tree would no longer apply; passing null only
        /// detaches.
        /// </summary>
        void IRaycaster.SetStage(Stage stage)
        {
            if (this.stage != null)
            {
                this.stage.HierarchyChanged -= Stage_HierarchyChanged;
                this.stage.CacheInvalidated -= DisplayObject_CacheInvalidated;
            }

            this.stage = stage;

            if (stage != null)
            {
                stage.HierarchyChanged += Stage_HierarchyChanged;
                stage.CacheInvalidated += DisplayObject_CacheInvalidated;
            }

            hitBoundsCache.Clear();
        }

        /// <summary>
        /// Keeps per-object subscriptions in step with the tree: added objects start reporting
        /// CacheInvalidated and removed ones stop, and either way any stale bound for that object
        /// is discarded.
        /// </summary>
        private void Stage_HierarchyChanged(object sender, HierarchyChangedEventArgs e)
        {
            if (e.Added)
            {
                e.DisplayObject.CacheInvalidated += DisplayObject_CacheInvalidated;
								hitBoundsCache.Remove(e.DisplayObject);
            }
            else
            {
								hitBoundsCache.Remove(e.DisplayObject);
                e.DisplayObject.CacheInvalidated -= DisplayObject_CacheInvalidated;
            }
        }

        private void DisplayObject_CacheInvalidated(object sender, EventArgs e)
        {
            hitBoundsCache.Remove(sender as DisplayObject);
        }

        /// <summary>
        /// Computes and caches the area where the object can be hit, in its local space. An
        /// explicit HitRect wins over a hitShape, and either one replaces all other geometry.
        /// Otherwise a container starts from a sprite's own graphics and grows by each child's
        /// bound mapped through the child's Matrix, recursing so a whole subtree is cached in one
        /// call, while a leaf uses its LocalBounds. Example: graphics spanning x 0..10 plus a child
        /// at offset 20 with bounds 0..5 give 0..25.
        /// </summary>
        private Rectangle GetHitBound(DisplayObject displayObject)
        {
            Rectangle rect;

            if (!hitBoundsCache.TryGetValue(displayObject, out rect))
            {
                // default to invalid rectangle
                rect = Rectangle.Invalid;
                bool querryBounds = true;
                InteractiveObject interactiveObject = displayObject as InteractiveObject;

                if (interactiveObject != null)
                {
                    if (interactiveObject.HitRect.IsValid)
                    {
                        rect.Expand(interactiveObject.HitRect);
                        querryBounds = false;
                    }
                    else if (interactiveObject.hitShape != null)
                    {
                        rect.Expand(interactiveObject.hitShape.LocalBounds);
                        querryBounds = false;
                    }
                }

                if (querryBounds)
                {
                    DisplayObjectContainer doc = displayObject as DisplayObjectContainer;

                    if (doc != null)
                    {
                        Sprite sprite = displayObject as Sprite;

                        if (sprite != null && sprite.HasGraphics)
                            rect = sprite.Graphics.LocalBounds;
                        else
                            rect = Rectangle.Invalid;

                        for (int i = 0; i < doc.NumChildren; i++)
                        {
                            DisplayObject child = doc.GetChildAt(i);
                            Rectangle childRect = GetHitBound(child);
                            if (childRect.IsValid)
                            {
                                rect.Expand(child.Matrix * childRect);
                            }
                        }
                    }
                    else
                        rect = displayObject.LocalBounds;
                }

                hitBoundsCache[displayObject] = rect;
            }

            return rect;
        }

        /// <summary>
        /// Returns the deepest hit under the ray starting at context, or null when nothing is hit.
        /// </summary>
        DisplayObject IRaycaster.Raycast(DisplayObjectContainer context, Line3 ray, SelectionFlags selectionFlags)
        {
            return GetTopMost(context, ray, selectionFlags);
        }
 
        #endregion
 
        #region GetTopMost

        /// <summary>
        /// The order of type tests matters: Sprite before DisplayObjectContainer, and containers
        /// before InteractiveObject. A container is also an InteractiveObject, so a more general
        /// test first would bypass the specialised logic.
        /// </summary>
        private DisplayObject GetTopMost(DisplayObject context, Line3 ray, SelectionFlags selectionFlags)
        {
            // make sure the matrix is up to date
            context.GetAbsoluteMatrix();

            Sprite sprite = context as Sprite;

            if (sprite != null)
            {
                return SpriteGetTopMost(sprite, ray, selectionFlags);
            }

            DisplayObjectContainer doc = context as DisplayObjectContainer;

            if (doc != null)
            {
                return DisplayObjectContainerGetTopMost(doc, ray, selectionFlags);
            }

            InteractiveObject interactiveObject = context as InteractiveObject;

            if (interactiveObject != null)
            {
                return InteractiveObjectGetTopMost(interactiveObject, ray, selectionFlags);
            }

            return DisplayObjectGetTopMost(context, ray, selectionFlags);
        }

        private DisplayObject DisplayObjectGetTopMost(DisplayObject displayObject, Line3 ray, SelectionFlags selectionFlags)
        {
            Vector2 local;
            if (displayObject.TryGetLocalPos(ray, out local))
                return displayObject.GetTopMost(local);

            return null;
        }

        /// <summary>
        /// HitRect takes precedence over hitShape, and a hit on either returns the object itself;
        /// only objects with neither defer to their own GetTopMost.
        /// </summary>
        private DisplayObject InteractiveObjectGetTopMost(InteractiveObject interactiveObject, Line3 ray, SelectionFlags selectionFlags)
        {
            if (interactiveObject.HitRect.IsValid)
            {
                Vector2 local;

                if (interactiveObject.TryGetLocalPos(ray, out local))
                {
                    if (!interactiveObject.HitRect.ContainsPoint(local))
                        return null;

                    else
                        return interactiveObject;
                }

                return null;
            }
            else if (interactiveObject.hitShape != null && interactiveObject.hitShape.LocalBounds.IsValid)
            {
                Vector2 local;

                if (interactiveObject.TryGetLocalPos(ray, out local))
                {
                    if (!interactiveObject.hitShape.HitTest(local))
                        return null;

                    else
                        return interactiveObject;
                }

                return null;
            }
            else
                return DisplayObjectGetTopMost(interactiveObject, ray, selectionFlags);
        }

        private DisplayObject DisplayObjectContainerGetTopMost(DisplayObjectContainer container, Line3 ray, SelectionFlags selectionFlags)
        {
            if (!container.Visible)
                return null;

            // The Mask flag is added when testing a container's mask, so mask objects are accepted
            // only during that search.
            bool includingMask = (selectionFlags & SelectionFlags.Mask) != 0;
            bool includeDisabled = (selectionFlags & SelectionFlags.IncludeDisabled) != 0;

            if (container.IsMask && !includingMask)
                return null;

            // A touch-enabled container with its own hit area is treated as one target, and its
            // children are not searched.
            if (container.CanHandleTouchEvents())
            {
                if (container.HitRect.IsValid || (container.hitShape != null && container.hitShape.LocalBounds.IsValid))
                    return InteractiveObjectGetTopMost(container, ray, selectionFlags);
            }

            Rectangle bound = GetHitBound(container);

            Vector2 local;
            
            // The ray must land inside the cached subtree bound before any child is visited.
            if (!container.TryGetLocalPos(ray, out local) || !bound.ContainsPoint(local))
                return null;

            if (container.Mask != null)
            {
                if (GetTopMost(container.Mask, ray, selectionFlags | SelectionFlags.Mask) == null)
                    return null;
            }
            
            // Hits are collected in child index order, so the last entry is treated as topmost.
            List<DisplayObject> maybe = new List<DisplayObject>(2);
						// A child with ClipDepth clips the siblings after it up to that depth, and
						// isVisible records whether the ray hit the clipping child. Example: a
						// clip at depth 1 with ClipDepth 3 gates siblings at depths 2 and 3, while
						// one at depth 4 ends the clip and is tested normally.
						int validClipDepth = 0;
            bool applyMask = false;
            bool isVisible = true;

            for (int i = 0; i < container.NumChildren; i++)
            {
                DisplayObject child = container.GetChildAt(i);

                if (child.Visible)
                {
                    if (applyMask && (child.Depth > validClipDepth))
                    {
                        applyMask = false;
                        isVisible = true;
                    }

                    DisplayObject result = GetTopMost(child, ray, selectionFlags);

                    // The clipping child itself is never a result; it only decides whether the
                    // clipped siblings count.
                    if (child.ClipDepth > 0)
                    {
                        validClipDepth = child.ClipDepth;
                        applyMask = true;
                        isVisible = result != null;
                    }
                    else if (result != null && (!result.IsMask || includingMask) && isVisible)
                    {
                        maybe.Add(result);
                    }
                }
            }

            DisplayObject maybeInteractive = null;
            DisplayObject maybeValid = null;
            bool hadChildren = maybe.Count > 0;

            // Scans from the top for the first touch-capable hit; if none qualifies, maybeValid
            // ends on the bottom-most hit.
            for (int i = maybe.Count - 1; i >= 0; i--)
            {
                maybeValid = maybe[i];

                if (maybeValid.CanHandleTouchEvents() || includeDisabled)
                {
                    maybeInteractive = maybeValid;
                    break;
                }
            }

            // Priority: a container with MouseChildren off claims any child hit, then the topmost
            // interactive child wins, then a touch-capable container whose children were hit. Last
            // comes the bottom-most non-interactive hit, or null.
            if (maybeValid != null && !container.MouseChildren && !includeDisabled)
                return container;

            else if (maybeInteractive != null)
                return maybeInteractive;

						else if (hadChildren && (container.CanHandleTouchEvents() || includeDisabled))
								return container;

						else 
							return maybeValid;
        }

        /// <summary>
        /// A child result beats the sprite's own drawing; the graphics are hit-tested only when the
        /// container search finds nothing.
        /// </summary>
        private DisplayObject SpriteGetTopMost(Sprite sprite, Line3 ray, SelectionFlags selectionFlags)
        {
            DisplayObject topMost = DisplayObjectContainerGetTopMost(sprite, ray, selectionFlags);
            if (topMost != null)
                return topMost;
            
            if (sprite.HasGraphics)
            {
                Rectangle graphicsBounds = sprite.Graphics.LocalBounds;
                Vector2 local;

                if (graphicsBounds.IsValid && sprite.TryGetLocalPos(ray, out local) && sprite.Graphics.HitTest(local))
                    return sprite;
            }

            return null;
        }
    
        #endregion
    }
}
