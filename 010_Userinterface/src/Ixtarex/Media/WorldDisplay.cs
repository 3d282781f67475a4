using System;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Flash.Media
{
    /// <summary>
    /// A container that shows 3D content in the user interface: the effects (VFX) placed in it
    /// render their game objects through its native world display; other children render as usual.
    /// </summary>
    public class WorldDisplay : DisplayObjectContainer
    {
        private NativeWorldDisplay nativeWorldDisplay = new NativeWorldDisplay();

        public WorldDisplay()
        {
            FlashEngine.Instance.RegisterNativeObject(nativeWorldDisplay, this);
            NeedsAdvance = true;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (nativeWorldDisplay != null)
            {
                FlashEngine.Instance.DisposeNativeObject(nativeWorldDisplay);
                nativeWorldDisplay = null;
            }
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            nativeWorldDisplay?.Advance((uint)dt.TotalMilliseconds);
        }

        /// <summary>
        /// Renders the game object tree under root through this display, with the given world
        /// matrix and colour transform.
        /// </summary>
        internal void Render(GameObject root, IntPtr renderHandler, DisplayParams displayParams)
        {
            if (nativeWorldDisplay == null || root == null || root.IsDisposed())
                return;
            nativeWorldDisplay.SetRoot((root as INativeReference).Self);
            RenderNativeData data = new RenderNativeData();
            data.matrix = displayParams.matrix;
            data.colorTransform = displayParams.colorTransform;
            nativeWorldDisplay.Render(renderHandler, data);
        }
    }
}
