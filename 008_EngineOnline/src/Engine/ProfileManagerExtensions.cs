/*
 * Adds World helpers that return the world's global ProfileManagerComponentBase; the second simply
 * forwards to the first.
 */
using Ixtarex.Engine;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace EngineOnline.Engine
{
    public static class ProfileManagerExtensions
    {
        public static ProfileManagerComponentBase GetProfileManager(this World world)
        {
            return world.GetGlobalComponent<ProfileManagerComponentBase>();
        }

        public static ProfileManagerComponentBase GetProfileManager_Atlas(this World world)
        {
            return world.GetProfileManager();
        }
    }
}
