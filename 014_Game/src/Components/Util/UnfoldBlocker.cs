/*
 * On Android only, reads the Foldable and BlockLongType profile flags, passes them to the engine's
 * UnfoldBlocker and runs its check; on other platforms Init returns first.
 */
using Ixtarex.Engine;

namespace Game.Components.Util
{
    internal class UnfoldBlocker
    {
        public static void Init()
        {
            if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.Android)
            { return; }

            m_isFoldable = atlas.GameOptions.GetProfileValueBool("Foldable", false);
            m_isBlockLongType = atlas.GameOptions.GetProfileValueBool("BlockLongType", false);
            Ixtarex.Engine.UnfoldBlocker.SetEnable(m_isFoldable);

            Ixtarex.Engine.UnfoldBlocker.SetBlockLongtype(m_isBlockLongType);

            Check();
        }


        /// <summary>
        /// Forwards to the engine check without the platform test that Init applies.
        /// </summary>
        public static void Check()
        {
            Ixtarex.Engine.UnfoldBlocker.Check();
        }

        private static bool m_isFoldable = false;
        private static bool m_isBlockLongType = false;
    }
}
