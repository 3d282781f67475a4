using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A post process that is not a component: its owner (the post process chain) makes and disposes
	/// it. The material is loaded in the constructor and the source is blitted through it.
	/// </summary>
	public class BasePostProcess : IPostProcess, IDisposable
	{
		protected BasePostProcess(string materialFileName, bool useDepth = false)
		{
			this.useDepth = useDepth;
			material = Material.FromFile(materialFileName, "");
		}

		public virtual void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
		{
			if (!useDepth)
			{
				target.BlitTexture(source.ColorTexture, material, BlitTextureOptions.None);
			}
			else
			{
				target.BlitTexture(source.ColorTexture, source.DepthTexture, material, BlitTextureOptions.None);
			}
		}

		public virtual bool PostProcessEnabled => material != null;

		public virtual int PostProcessPassCount => 1;

		/// <summary>
		/// Empty: the process runs at the PostProcess layer.
		/// </summary>
		public string RenderLayer => "";

		/// <summary>
		/// The material is freed on the render thread, where the GPU resources live.
		/// </summary>
		public virtual void Dispose()
			=> GameApplication.Instance.RenderContext.Run(() =>
			{
				material?.Dispose();
				material = null;
			}, SynchronizationContextRunOption.Send);

		private bool useDepth;

		protected Material material;
	}
}
