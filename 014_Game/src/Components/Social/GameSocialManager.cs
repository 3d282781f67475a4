/*
 * Resolves fast-access token keys for the game's social manager and forwards IFastAccess reads and
 * writes up to SocialManager by a level count. Each step up the hierarchy adds one to the level
 * during lookup. Each forwarded get or set removes one, so the counts match.
 */
using System.Runtime.CompilerServices;
using EngineOnline.Engine;
using Ixtarex.Aspects;

namespace Game.Components.Social
{
    [Overridable]
    class GameSocialManager : SocialManager, IFastAccess
    {
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// The per-type lock from Synchronized keeps the lazy map creation and lookup to one thread
        /// at a time.
        /// </summary>
        [Cloned]
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int ftk(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
            int result;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result))
                result = SocialManager.ftk(fastTokenKey, level + 1);
            else
                result |= (level << 24);

            return result;
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            int __fastToken; object __rVal = default;
            if (level != 0)
                __rVal = base.fat(token, level - 1);
            else
                __fastToken = token;
            return __rVal;
        }
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Setting at level 1 reaches base.fst at level 0.
            if (level != 0)
                base.fst(token, level - 1, value);
            else
            {
                int __fastToken = token;
            }
        }

    }

}
