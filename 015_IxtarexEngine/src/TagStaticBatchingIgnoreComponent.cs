/*
 * Static batching tag component whose constructor sets Ignore to true. Its fast-access members
 * define no accessors of their own. Reads and writes at a nonzero level pass down one level. Token
 * lookup falls back to the base class with the level raised by one.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;

#pragma warning disable 1591

namespace Ixtarex.Engine
{
    [EditorOnly]
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Batching/Tag Static Batching Ignore", false)]
    public class TagStaticBatchingIgnoreComponent : TagStaticBatchingComponent, IFastAccess
    {
        #region IFastAccess implementation
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        #endregion
        public TagStaticBatchingIgnoreComponent()
        {
            Ignore = true;
        }

        #region IFastAccess implementation
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // If object doesn't have this accessor, recursively try the next one.
            if (level > 0)
            {
                // Each step down subtracts one, so level zero addresses this class.
                this.SetFastValueAtLevel(token, level - 1, value);
                return;
            }
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            // If object doesn't have this accessor, recursively try the next one.
            if (level > 0)
            {
                return this.GetFastValueAtLevel(token, level - 1);
            }

            // At level zero this class has no fields, so the default null is returned.
            return default;
        }

        #endregion
        protected static new int __FastAccessFindToken(FastTokenKey fastTokenKey, int level)
        {
            // Locking on the type serializes lazy creation and lookup of the shared static map.
            lock (typeof(TagStaticBatchingIgnoreComponent))
            {
                if (__FastAccessMap == null)
                {
                    __FastAccessMap = new Dictionary<FastTokenKey, int>(0);
                }

                if (!__FastAccessMap.TryGetValue(fastTokenKey, out int result))
                {
                    result = TagStaticBatchingComponent.GetTagStaticBatchingFastToken(fastTokenKey, level + 1);
                }
                else
                {
                    // A found token carries the level from bit 24 upward; level 2 adds 0x2000000.
                    result |= level << 24;
                }

                return result;
            }
        }
    }
}
