using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Utils.Extensions
{
    /// <summary>
    /// The piece of GameExt that the graphics files call.
    /// </summary>
    public static partial class GameExt
    {
        /// <summary>
        /// The root of the template instance the object belongs to: walks up while the object was
        /// made from a template that is not a root template. Null for an object made from no
        /// template.
        /// </summary>
        public static GameObject FindObjectRoot(this GameObject self)
        {
            if (self == null || !self.IsTemplated())
                return null;

            if (!self.GetDeclaringTemplate().IsRoot && self.Parent != null)
                return self.Parent.FindObjectRoot() ?? self;

            return self;
        }

        /// <summary>
        /// The remainder that is never negative: (-1).Mod(4) is 3.
        /// </summary>
        public static int Mod(this int value, int n)
        {
            int r = value % n;
            return r < 0 ? r + n : r;
        }

        /// <summary>
        /// The entries as "{key: value, key: value}", for debug text.
        /// </summary>
        public static string ToStyledString<TKey, TValue>(this IDictionary<TKey, TValue> self)
        {
            return "{" + string.Join(", ", self.Select(kv => kv.Key + ": " + kv.Value)) + "}";
        }
    }
}
