/*
 * Adds a World shortcut that returns the global MatchmakingComponent instance.
 */
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
	public static class MatchmakingExtensions
	{
		public static MatchmakingComponent GetMatchmaking(this World world)
		{
			return world.GetGlobalComponent<MatchmakingComponent>();
		}
	}
}
