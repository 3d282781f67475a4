/*
 * Resolves fast-access token keys and routes IFastAccess reads and writes for a clan competition
 * component along its class chain by a level count. The static ftl looks in a lazily created
 * per-type map first. The interface methods hand any nonzero level to the base, one level lower.
 */
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;

namespace Game.Components.Social
{
    [Overridable]
    public class DirtTrackComponent : ClanCompetitionComponent, IFastAccess
    {
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized takes a per-type lock for static methods, so concurrent callers cannot each
        /// create the map.
        /// </summary>
        [Cloned]
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int ftl(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
            int result;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result))
                result = ClanCompetitionComponent.fma(fastTokenKey, level + 1);
            else
                result |= (level << 24);

            return result;
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            int __fastToken; object __rVal = default;
            // A nonzero level means the token belongs higher up, so the base gets level - 1.
            if (level != 0)
                __rVal = base.fat(token, level - 1);
            else
                __fastToken = token;
            return __rVal;
        }
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                base.fst(token, level - 1, value);
            else
            {
                int __fastToken = token;
            }
        }

    }

}
