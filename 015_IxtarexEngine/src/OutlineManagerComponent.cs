namespace Ixtarex.Engine
{
	/// <summary>
	/// The world component that owns outline rendering. The technique is shared by every world and
	/// is chosen by the performance options: a stencil pass, or the cheaper view dependent outline
	/// on low end devices.
	/// </summary>
	[Component("Graphics/Outline Manager")]
	[KeepInHeadlessMode(false)]
	public class OutlineManagerComponent : Component
	{
		public enum OutlineRenderTech
		{
			Stencil,
			ViewDependent,
		}

		public static OutlineRenderTech RenderTech { get; set; } = OutlineRenderTech.Stencil;
	}
}
