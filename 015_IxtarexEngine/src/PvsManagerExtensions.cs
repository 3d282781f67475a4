/*
 * Extension that fetches the world's global PvsManager component.
 */
namespace Ixtarex.Engine
{
	public static class PvsManagerExtensions
	{
		public static PvsManager GetVisibilityManager(this World world)
		{
			return world.GetGlobalComponent<PvsManager>();
		}
	}
}
