/*
 * Lets any component reach the current session through its world's authentication component; the
 * Atlas variant just forwards.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    public static class ComponentSessionExtension
    {
        public static Session Session(this Component component) { return component.World.GetAuthentication().Session; }

        public static Session Session_Atlas(this Component component) { return component.Session(); }
    }
}
