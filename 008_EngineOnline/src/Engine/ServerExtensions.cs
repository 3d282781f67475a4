using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    /// <summary>
    /// Lookup is by component type on the world's global components, so the file name and class
    /// name play no part in it.
    /// </summary>
    public static class ServerExtensions
    {
        /// <summary>
        /// Retrieve the Server component
        /// </summary>
        public static ServerComponent GetServer_Atlas(this World world)
        {
            // Retrieve the global Server component of the world
            return world.GetGlobalComponent<ServerComponent>();
        }
    }
}
