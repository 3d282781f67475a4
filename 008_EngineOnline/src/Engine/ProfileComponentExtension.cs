/*
 * Returns the main profile's alias from the world's profile manager, or an empty string when the
 * manager, profile or alias is missing.
 */
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    public static class ProfileComponentExtension
    {
        public static string GetAlias(this World world)
        {
            var alias = "";
            var profile = world.GetProfileManager()?.GetUserComponent<MainProfileComponent>();
            alias = profile?.Alias ?? "";
            return alias;
        }
    }
}
