/*
 * Extension method that looks up the world's global OnlinePlatformComponent.
 */
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    public static class OnlinePlatformExtensions
    {
        public static OnlinePlatformComponent GetOnlinePlatform(this World world)
        {
            return world.GetGlobalComponent<OnlinePlatformComponent>();
        }
    }
}
