/*
 * Extension methods that return the world's global ClientComponent; the second one only forwards
 * to the first.
 */
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    public static class ClientModeExtension
    {
        public static ClientComponent GetClient(this World world)
        {
            return world.GetGlobalComponent<ClientComponent>();
        }

        public static ClientComponent GetClient_Atlas(this World world)
        {
            return world.GetClient();
        }
    }

}
