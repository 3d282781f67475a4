/*
 * Adds no accessible members of its own to RenderTargetComponent. Its token map is empty, so every
 * token lookup falls through to the base at the next level. Level-zero reads return null and
 * level-zero writes are ignored, while deeper levels go to the base with the level reduced by one.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Game.Components.Graphics
{
    [KeepInHeadlessMode(false)]
    public class HeadlessRenderTargetComponent : RenderTargetComponent, IFastAccess
    {
        #region Aspects Members

        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value) { if (level != 0) { base.SetFastValueAtLevel(token,level-1,value); } }

        object IFastAccess.GetFastValue(int token, int level) { if (level != 0) return base.GetFastValueAtLevel(token,level-1); return null; }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static new int GetFastAccessToken(FastTokenKey fastTokenKey, int level) { if (__FastAccessMap==null) __FastAccessMap = new Dictionary<FastTokenKey,int>(0) {
		}; int v; if (!__FastAccessMap.TryGetValue(fastTokenKey,out v)) v = RenderTargetComponent.GetFastTokenAtLevel(fastTokenKey,level+1); else v |= level<<24; return v; }

        #endregion
    }
}
