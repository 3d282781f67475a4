/*
 * Adds a World extension that returns the global AuthenticationComponent, which the other
 * extensions here use to reach the client session.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public static class AuthenticationExtensions
    {
        public static AuthenticationComponent GetAuthentication(this World world)
        {
            return world.GetGlobalComponent<AuthenticationComponent>();
        }
    }
}
