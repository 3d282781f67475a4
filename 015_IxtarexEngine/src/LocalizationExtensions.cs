/*
 * Gets the world's global LocalizationComponent, the one instance that formatting code looks up.
 */
using System.Collections.Concurrent;


namespace Ixtarex.Engine
{
    public static class LocalizationExtensions
    {
        public static LocalizationComponent GetLocalization(this World world)
        {
            return world.GetGlobalComponent<LocalizationComponent>();
        }
    }
}
