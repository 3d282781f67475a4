/*
 * Gets the world's global ShadowMapComponent through GetGlobalComponent.
 */
using Ixtarex.Engine;

namespace Ixtarex.Engine
{
	public static class ShadowMapExtensions
	{
		public static ShadowMapComponent GetShadowMap(this World world)
		{
			return world.GetGlobalComponent<ShadowMapComponent>();
		}
	}
}
