/*
 * Defines a post-process component that adds no parameters of its own and only names the
 * PassThrough effect file for the base class to load. It declares no fast-access members, so its
 * token map is empty. All token lookups and value access are routed to base classes by level.
 */
using Ixtarex.Aspects;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace Ixtarex.Engine
{
    [Component("Graphics/Post Process/Pass Through", false)]
    public class PassThroughPostProcess
        : PostProcessComponent, IFastAccess
    {
        public PassThroughPostProcess()
            : base("PostProcess/PassThrough.bdae", false)
        {
        }

        #region IFastAccess implementation
        static Dictionary<FastTokenKey, int> __FastAccessMap;
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetPassThroughPostProcessFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>()
                {
                };
            }
            int i;
            // The map is always empty, so every key falls through to Component with level + 1, and
            // the level-packing branch never runs here.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out i))
                i = Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                i |= (level << 24);
            return i;
        }
        
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Level counts how many classes up the hierarchy the token belongs to, and each hop
            // subtracts one.
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            switch (token)
            {
                // No token belongs to this class at level 0, so any direct access throws
                // FastAccessException; only calls with a nonzero level succeed, through the base.
                default:
                    throw new FastAccessException(token);
            }
        }
        
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            switch (token)
            {
                default:
                    throw new FastAccessException(token);
            }
        }
        #endregion
    }
}
