/*
 * Extension methods that borrow a VFX instance from the VfxManager of the RootManager on a display
 * object's stage and give it back. LoadVFX hands out the instance, and UnloadVFX resets it,
 * detaches it, releases it to the same manager and clears the caller's reference.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.VFX;

namespace UserInterface.Utilities
{
    public static class DisplayObjectExtensions
    {
        /// <summary>
        /// Returns null when self is null, when the stage has no RootManager, or when that root has
        /// no VfxManager.
        /// </summary>
        public static VFX LoadVFX(this DisplayObject self, string vfxPath, VFXManager.ReleaseMode releaseMode = default(VFXManager.ReleaseMode))
        {
            if (self != null)
            {
                var root = DisplayObjectUtilities.GetRoot(self.Stage);
                var vfxManager = root?.VfxManager;
                var vfx = vfxManager?.GetInstance(vfxPath, releaseMode);
                return vfx;
            }
            return null;
        }
        
        /// <summary>
        /// Passed by ref; the caller's reference is set to null after release, so the caller cannot
        /// reuse it.
        /// </summary>
        public static void UnloadVFX(this DisplayObject self, ref VFX vfx)
        {
            if (self != null && vfx != null)
            {
                var root = DisplayObjectUtilities.GetRoot(self.Stage);
                var vfxManager = root?.VfxManager;
                // Looping, world position and animator clock are reset before release; GameObject
                // steps are skipped when it is missing or disposed.
                vfx.Loop = false;
                if (vfx.GameObject != null && !vfx.GameObject.IsDisposed())
                {
                    vfx.GameObject.WorldPosition = Vector3.Zero;
                    if (vfx.AnimatorComponent != null)
                    {
                        vfx.AnimatorComponent.TimeScale = 1.0f;
                        vfx.AnimatorComponent.Time = 0.0f;
                    }
                }
                vfx.Parent?.RemoveChild(vfx);
                // With no manager found, the instance is only detached, yet the caller's reference
                // is still nulled.
                vfxManager?.ReleaseInstance(vfx);
                vfx = null;
            }
        }

    }
}
