/*
 * Per-object blob shadow settings (radius, focus, opacity, focus scale) that the shadow manager
 * reads on each update.
 */
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	[Component("Graphics/Lighting/Blob Shadow", false)]
	[FastAccess]
	public class BlobShadowComponent : Component
	{
		[Radius]
		public float Radius { get; set; } = 1f;

		public float Focus { get; set; } = 0.75f;

		public float Opacity { get; set; } = 1f;

		public float FocusScale { get; set; } = 1f;
	}
}
