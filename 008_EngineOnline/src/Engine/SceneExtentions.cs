/*
 * World extensions around the global SynchronizationComponent; IsServer_Atlas yields false when
 * the world has none, while GetBitstreamContext_Atlas dereferences it directly.
 */
using Ixtarex.Collections;
using EngineOnline.OnlinePlatform;
using System.Runtime.CompilerServices;
using Ixtarex.Engine;

namespace EngineOnline.Engine
{
    public static class SceneExtentions
    {
        public static bool IsServer_Atlas(this World world)
        {
            return world.GetSynchronization_Atlas()?.IsServer ?? false;
        }

        public static SynchronizationComponent GetSynchronization_Atlas(this World world)
        {
            return world.GetGlobalComponent<SynchronizationComponent>();
        }

        public static BitStream.BitStreamContext GetBitstreamContext_Atlas(this World world)
        {
            return world.GetSynchronization_Atlas().BitstreamContext;
        }
    }
}
