/*
 * Serves as the base for single-pass post effects. A subclass names a material file, optionally
 * asks for depth, and sets material parameters through UpdateMaterialParameters, which runs before
 * every blit. The material is reloaded whenever it raises DataChanged and is released on the
 * render context at disposal.
 */
#pragma warning disable 1591
namespace Ixtarex.Engine
{
    using Ixtarex.Aspects;
    [KeepInHeadlessModeAttribute(false)]
    public class PostProcessComponent : Component, IPostProcess, System.IDisposable
    {
        [FastAccess] public string RenderLayer { get; set; } = "";

        protected PostProcessComponent(string materialFileName, bool useDepth = false)
        {
            this.materialFileName = materialFileName;
            this.useDepth = useDepth;
            UpdateMaterial();
        }

        private void material_DataChanged() => UpdateMaterial();

        /// <summary>
        /// Drops the old material and its handler first, so each reload keeps exactly one
        /// DataChanged subscription.
        /// </summary>
        protected virtual void UpdateMaterial()
        {
            DisposeMaterial();
            material = Material.FromFile(materialFileName, "");
            material.DataChanged += material_DataChanged;
        }

        public virtual void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {
            UpdateMaterialParameters(material);

            if (!useDepth)
            {
                target.BlitTexture(source.ColorTexture, material, BlitTextureOptions.None);
            }
            else
            {
                // With useDepth set, the source depth texture is passed to the blit alongside its
                // colour texture.
                target.BlitTexture(source.ColorTexture, source.DepthTexture, material, BlitTextureOptions.None);
            }
        }

        public virtual bool PostProcessEnabled => material != null;

        public virtual int PostProcessPassCount => 1;

        /// <summary>
        /// Hook for subclasses; it is empty here, so the material is used as loaded.
        /// </summary>
        protected virtual void UpdateMaterialParameters(Material material)
        {
        }

        public virtual void Dispose()
           => GameApplication.Instance.RenderContext.Run(() => DisposeMaterial(), SynchronizationContextRunOption.Send);

        protected virtual void DisposeMaterial()
        {
            if (material != null)
            {
                material.DataChanged -= material_DataChanged;
                material.Dispose();
                material = null;
            }
        }

        private bool useDepth;

        protected Material material;

        private string materialFileName;
    }
}
#pragma warning restore 1591
