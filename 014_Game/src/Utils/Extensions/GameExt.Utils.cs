using Ixtarex.Engine;

namespace Game.Utils.Extensions
{
    /// <summary>
    /// The piece of GameExt that the Utils and Progression files call: bit rotations, an end-index
    /// substring and whether a component still hangs in its world.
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
    }
}
