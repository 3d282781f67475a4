/*
 * Extension methods that fetch the world's global authentication component.
 */
using EngineOnline.OnlinePlatform;
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    public static class AuthenticationExtensions
    {
        public static AuthenticationComponent GetAuthentication(this World world)
        {
            return world.GetGlobalComponent<AuthenticationComponent>();
        }

        /// <summary>
        /// Forwards to GetAuthentication, so both return the same component.
        /// </summary>
        public static AuthenticationComponent GetAuthentication_Atlas(this World world)
        {
            return world.GetAuthentication();
        }
    }
}
