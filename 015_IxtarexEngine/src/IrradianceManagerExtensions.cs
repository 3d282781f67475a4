/*
 * Gives a World a one-call shortcut to its global IrradianceManagerComponent.
 */
using Ixtarex.Engine.Irradiance;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Ixtarex.Engine
{
    public static class IrradianceManagerExtensions
    {
        // Global access
        public static IrradianceManagerComponent GetIrradianceManager(this World world)
        {
            return world.GetGlobalComponent<IrradianceManagerComponent>();
        }
    }
}
