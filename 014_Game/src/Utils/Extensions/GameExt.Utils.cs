using Ixtarex.Engine;

namespace Game.Utils.Extensions
{
    /// <summary>
    /// The piece of GameExt that the Utils, Progression and race HUD files call: bit rotations, an end-index
    /// substring, whether a component still hangs in its world and a get-or-add of a component.
    /// </summary>
    public static partial class GameExt
    {
        public static int Rol(this int value, int bits) => (int)(((uint)value << bits) | ((uint)value >> (32 - bits)));
        public static int Ror(this int value, int bits) => (int)(((uint)value >> bits) | ((uint)value << (32 - bits)));
        public static long Rol(this long value, int bits) => (long)(((ulong)value << bits) | ((ulong)value >> (64 - bits)));
        public static long Ror(this long value, int bits) => (long)(((ulong)value >> bits) | ((ulong)value << (64 - bits)));

        /// <summary>
        /// The characters from start up to, not including, end: "abcdef".Substr(1, 4) is "bcd".
        /// </summary>
        public static string Substr(this string self, int start, int end) => self.Substring(start, end - start);

        /// <summary>
        /// True while the component's object is alive and its parents reach the world's root.
        /// </summary>
        public static bool IsRooted(this Component self)
        {
            var gameObject = self?.GameObject;
            if (gameObject == null || gameObject.IsDisposed())
                return false;

            var root = gameObject.World?.Root;
            for (var node = gameObject; node != null; node = node.Parent)
            {
                if (node == root)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The object's first component of type T; one is added when it has none.
        /// </summary>
        public static T GetOrAddComponent<T>(this GameObject self) where T : Component
        {
            return self.GetComponent<T>() ?? self.AddComponent<T>();
        }
    }
}
