using System.Collections.Generic;

namespace Ixtarex.Engine.UI.VFX
{
    /// <summary>
    /// Loads the effects the user interface shows and keeps released ones for reuse: an instance
    /// released in a keeping mode goes back to the pool of its file, one released in a destroying
    /// mode is disposed with its game object.
    /// </summary>
    public class VFXManager
    {
        public enum ReleaseMode
        {
            // Kept for reuse on release.
            Unused,
            Standard,
            Manual,
            ClipToIdle,
            DontRelease,
            LoadShared,
            Native,
            // Disposed on release.
            DestroyInstance,
            Unload,
            UNLOAD,
            AUTODESTROY,
            NOCACHE,
            Immediate,
            RemoveOnDone,
            LEVEL_DESTROY,
            SCENE_CHANGE,
            SAME_DESTROY_TIME,
            OnOutOfScene,
            LIFETIME_VISIBLE
        }

        private readonly World world;
        private readonly Dictionary<string, Stack<VFX>> pool = new Dictionary<string, Stack<VFX>>();

        public VFXManager(World world)
        {
            this.world = world;
        }

        /// <summary>
        /// A pooled instance of the effect file, or a newly loaded one; null when there is no such
        /// file or it gives no game object.
        /// </summary>
        public VFX GetInstance(string path, ReleaseMode releaseMode = default(ReleaseMode))
        {
            if (string.IsNullOrEmpty(path) || world == null || !Ixtarex.Templates.TemplateReader.FileExists(path))
                return null;
            Stack<VFX> free;
            while (pool.TryGetValue(path, out free) && free.Count > 0)
            {
                VFX pooled = free.Pop();
                if (pooled.GameObject != null && !pooled.GameObject.IsDisposed())
                {
                    pooled.ReleaseMode = releaseMode;
                    pooled.GameObject.Enabled = true;
                    return pooled;
                }
            }
            GameObject gameObject = GameObject.CreateFromFile(world, path, null, null, null, null, CreateOptions.CreateDefaultTransform);
            if (gameObject == null)
                return null;
            gameObject.CanSave = false;
            return new VFX(path, gameObject, releaseMode);
        }

        public void ReleaseInstance(VFX vfx)
        {
            if (vfx == null)
                return;
            if (vfx.ReleaseMode >= ReleaseMode.DestroyInstance || vfx.GameObject == null || vfx.GameObject.IsDisposed())
            {
                vfx.Dispose();
                return;
            }
            vfx.GameObject.Enabled = false;
            Stack<VFX> free;
            if (!pool.TryGetValue(vfx.Path, out free))
                pool[vfx.Path] = free = new Stack<VFX>();
            if (!free.Contains(vfx))
                free.Push(vfx);
        }
    }
}
