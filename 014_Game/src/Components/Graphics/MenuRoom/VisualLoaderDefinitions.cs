/*
 * Collects the string keys naming the menu room's visual loaders; each field's value equals its
 * field name.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;


namespace Game.Components.Graphics.MenuRoom
{
    public static class VisualLoaderDefinitions
    {
        public static string LoaderOne = "LoaderOne";
        public static string BackgroundLoader = "BackgroundLoader";

        /// <summary>
        /// Car loaders: one static variant and four animated ones, numbered from the second onward.
        /// </summary>
        public static string StaticCarLoader = "StaticCarLoader";
        public static string AnimatedCarLoader = "AnimatedCarLoader";
        public static string AnimatedCarLoader2 = "AnimatedCarLoader2";
        public static string AnimatedCarLoader3 = "AnimatedCarLoader3";
        public static string AnimatedCarLoader4 = "AnimatedCarLoader4";
        public static string BossUILoader = "BossUILoader";

        public static string BossVFXUILoader = "BossVFXUILoader";
    }
}
