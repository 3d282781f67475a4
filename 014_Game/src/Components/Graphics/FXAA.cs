/*
 * Wraps an FXAA shader material as a post-process component, and adds it to or removes it from the
 * world's components on demand. Callers name a "space" in TrySetEnableFrom, which keeps a list of
 * the spaces wanting FXAA under a lock and sets Enable whenever that list becomes empty or
 * non-empty. The material is loaded when the component is built and released by Dispose. Each pass
 * sets the texel size and blits source into target through the material.
 */
using Ixtarex.Engine;
using System.Collections.Generic;

namespace Game.Components.Graphics
{
    [Component("Graphics/Post Process/FXAA", false)]
    [KeepInHeadlessMode(false)]
    public class FXAA : Component, IPostProcess
    {
        private static bool _enable = false;
        private static List<string> _activeSpaces = new List<string>();
        private static readonly object _setEnableLocker = new object();

        public static void TrySetEnableFrom(string space, bool enable)
        {
            lock (_setEnableLocker)
            {
                // FindLast gives back the stored string or null, so a space is never listed twice.
                // For example, enabling "A" then "B" and disabling "A" leaves a count of 1, so
                // FXAA stays on.
                var value = _activeSpaces.FindLast(x => x == space);
                if (value == null && enable) _activeSpaces.Add(space);
                else if (value != null && !enable) _activeSpaces.Remove(value);

                Enable = _activeSpaces.Count > 0;
            }
        }

        public static bool Enable
        {
            get => _enable;
            private set
            {
                if (_enable != value)
                {
                    if (value) GameDll.World?.WorldComponents?.AddComponent<FXAA>();
                    else GameDll.World?.WorldComponents?.RemoveComponents<FXAA>();

                    // The flag is read back from the world, so when no world exists it stays false
                    // and a later call can try again.
                    _enable = GameDll.World?.WorldComponents?.GetComponent<FXAA>() != null;
                }
            }
        }
        
        public string RenderLayer { get => ""; }

        public FXAA()
        {
            FXAAMaterial = Material.FromFile("Shaders/FXAA.bdae", "FXAA");
        }

        private Material FXAAMaterial;

        public virtual void Dispose()
        {
            DisposeMaterial();
        }


        public virtual bool PostProcessEnabled { get { return FXAAMaterial != null; } }
        /// <summary>
        /// PostProcess ignores the pass number, so both passes run the same blit.
        /// </summary>
        public virtual int PostProcessPassCount { get { return 2; } }

        public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {
            var param = FXAAMaterial.GetParameter("texelSize");
            // For example, a 1920 width at a RenderTargetSizeScale of 0.5 gives a texel width of
            // 1/960.
            param.SetValue(new Vector2(1.0f / (renderInfo.Width * PostProcessManager.RenderTargetSizeScale), 1.0f / (renderInfo.Height * PostProcessManager.RenderTargetSizeScale)));
            target.BlitTexture(source.ColorTexture, FXAAMaterial, BlitTextureOptions.None);
        }

        public void DisposeMaterial()
        {
            if (FXAAMaterial != null)
            {
                FXAAMaterial.Dispose();
                FXAAMaterial = null;
            }
        }
    }
}
