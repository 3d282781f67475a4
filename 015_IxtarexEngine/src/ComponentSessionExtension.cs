/*
 * Finds the online Session for a component. A client gets its own authenticated session, and a
 * server gets the session of the connection whose FedId matches the owning game object's name, or
 * null.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;

namespace Ixtarex.Engine
{
    public static class ComponentSessionExtension
    {
        public static Session Session(this Component component)
        {
            if (!component.World.IsServer())
            {
                return  component.World.GetAuthentication().Session;
            }
            else
            {
                return component.World.GetServer().Connections.ByFedId((Credential)component.GameObject.Name)?.Session;
            }
        }
    }
}
