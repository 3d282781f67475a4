/*
 * Helpers that find the meta-game object and report the local credential and the one for the
 * current scene.
 */
using EngineOnline.OnlinePlatform;

using Ixtarex.Engine;

namespace Game.Components.PlayerProfile
{
    public static class WorldExtensions
    {
        public static GameObject GetMetaGame(this World world)
        {
            return world.WorldComponents?.GetChildByName("Meta", false);
        }

        public static Credential LocalCredential (this World world)
        {
            return EngineOnline.Engine.AuthenticationExtensions.GetAuthentication(world).FedId;
        }

        public static Credential SceneCredential(this World world)
        {
            // Uses the client's CurrentPlayerFedId when the client is a GameClientComponent and
            // that id is non-null, otherwise the local authenticated FedId.
            return (EngineOnline.Engine.ClientModeExtension.GetClient(world) as Game.Online.GameClientComponent)?.CurrentPlayerFedId ?? world.LocalCredential();
        }
    }
}
