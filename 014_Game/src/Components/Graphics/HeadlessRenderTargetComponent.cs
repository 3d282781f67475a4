using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.Util;

namespace Game.Components.Graphics
{
    /// <summary>
    /// A render target with no state of its own. KeepInHeadlessMode is set to false on this
    /// component.
    /// </summary>
    [KeepInHeadlessMode(false)]
    public class HeadlessRenderTargetComponent : RenderTargetComponent, IFastAccess
    {
        #region Aspects Members

        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Tokens at level 0 are ignored, since this class declares no fields of its own.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value) { if (level != 0) { base.__n93c51a8a61f0a7dde6eca4fe(token,level-1,value); } }

        /// <summary>
        /// Level 0 reads return null because there are no fields of its own. Other levels are
        /// passed to the base class.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level) { if (level != 0) return base.__n7e112281d370f3d69a0cd4d1(token,level-1); return null; }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static new int GetFastAccessToken(FastTokenKey fastTokenKey, int level) { if (__FastAccessMap==null) __FastAccessMap = new Dictionary<FastTokenKey,int>(0) {
		}; int v; if (!__FastAccessMap.TryGetValue(fastTokenKey,out v)) v = RenderTargetComponent.__ne3d4c169e652bd281002979e(fastTokenKey,level+1); else v |= level<<24; return v; }

        #endregion
    }
}
