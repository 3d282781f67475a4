/*
 * Gives network ids: a game object's id comes from the world's synchronization component, or -1
 * without one; a component's id is its instance index on its object.
 */
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    public static class GameObjectExtentions
    {
        public static int GetNetworkId(this GameObject go)
        {
            return go.World.GetSynchronization_Atlas()?.GetGameObjectNetworkId(go) ?? -1;
        }

        public static int GetNetworkId(this Component component)
        {
            return component.GameObject.GetComponentInstanceIndex(component);
        }
    }
}
