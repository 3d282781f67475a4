/*
 * Acts as the root display container for an SWFComponent. It is its own Stage and exposes the
 * component's World. It tracks the global viewport size, relays hierarchy changes as events, and
 * keeps an ordered set of display objects that want per-frame advancing. DoAdvance walks that set
 * in the order given by DisplayObjectOrderComparer.
 */
using Ixtarex.Collections;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Geom;
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine.UI.Flash.Display
{
    public class Stage : DisplayObjectContainer
    {
        public delegate void HierarchyChangedDelegate(object sender, HierarchyChangedEventArgs e);
        public delegate void StageResizedDelegate(object sender, EventArgs e);

        public event StageResizedDelegate StageResized;

        public event HierarchyChangedDelegate HierarchyChanged;

        [System.Obsolete("Should use LocalViewport or GlobalViewport")]
        public Rectangle StageRect { get { return GlobalViewport; } }
        [System.Obsolete("Should use LocalViewportSize or GlobalViewportSize")]
        public Vector2 StageSize { get { return new Vector2(GlobalViewport.Width, GlobalViewport.Height); } }
        [System.Obsolete("Should use LocalViewport.Width or GlobalViewport.Width")]
        public int StageWidth { get { return (int)GlobalViewport.Width; } }
        [System.Obsolete("Should use LocalViewport.Height or GlobalViewport.Height")]
        public int StageHeight { get { return (int)GlobalViewport.Height; } }

        public Vector2 LocalViewportSize => new Vector2(LocalViewport.Width, LocalViewport.Height);
        public Rectangle GlobalViewport { get; private set; }
        public Vector2 GlobalViewportSize => new Vector2(GlobalViewport.Width, GlobalViewport.Height);
        public World World => Component.World;
        public SWFComponent Component { get; private set; }

        /// <summary>
        /// The set is kept in comparer order, which is the order DoAdvance visits objects in.
        /// </summary>
        OrderedSet<DisplayObject> advanceList = new OrderedSet<DisplayObject>(new DisplayObject.DisplayObjectOrderComparer());

        internal Stage(SWFComponent component)
        {
            // Points the inherited Stage reference at itself, so code that walks up to a display
            // object's stage also works on the root.
            Stage = this;
            Component = component;
        }

        public void Resize(int width, int height)
        {
            // The viewport is replaced and StageResized raised only when the size differs.
            // Repeating the same size does nothing.
            if (width != GlobalViewport.Width || height != GlobalViewport.Height)
            {
                GlobalViewport = new Rectangle(0, 0, width, height);
                StageResized?.Invoke(this, new EventArgs());
            }
        }

        internal void OnHierarchyChanged(DisplayObject displayObject, bool added)
        {
            HierarchyChanged?.Invoke(this, new HierarchyChangedEventArgs(displayObject, added));
        }

        internal void OnDisplayObjectAdvancingStatusChanged(DisplayObject displayObject, bool added)
        {
            // Objects whose ImplementsAdvance is false are ignored for both adding and removing.
            if (displayObject.ImplementsAdvance)
            {
                if (added)
                {
                    advanceList.Add(displayObject);
                }
                else
                {
                    advanceList.Remove(displayObject);
                }
            }
        }

        public void DoAdvance(ref TimeSpan dt)
        {
            foreach (DisplayObject dO in advanceList)
            {
                // The same dt is passed by reference to each object in turn, so a change made by
                // one object is seen by every later one.
                dO.Advance(ref dt);
            }
        }

    }
}
