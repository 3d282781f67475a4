/*
 * Defines a post-process component that adjusts colour saturation using the Saturation effect file
 * named to the base class. Saturation starts at 1.0, and the pass reports itself enabled only when
 * the value differs from that. Each material update writes the current value into the shader's
 * saturation parameter. A static token map exposes PostProcessEnabled and Saturation through the
 * fast-access interface, passing other names and levels on to Component.
 */
using Ixtarex.Aspects;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace Ixtarex.Engine
{
    [Component("Graphics/Post Process/Saturation", false)]
    public class SaturationPostProcess
        : PostProcessComponent, IFastAccess
    {
        public SaturationPostProcess()
            : base("PostProcess/Saturation.bdae", false)
        {
            // 1.0 is the value that makes PostProcessEnabled false, so a new component has no
            // effect until Saturation is changed.
            Saturation = 1.0f;
        }

        public override bool PostProcessEnabled
        {
            get
            {
                // This is an exact float comparison: 1.0f disables the pass, while 0.0f, 1.2f or
                // even 1.0000001f enable it.
                return base.PostProcessEnabled && Saturation != 1.0f;
            }
        }

        protected override void UpdateMaterialParameters(Material material)
        {
            // The value is passed as set, with no clamping to any range.
            material.GetParameter("saturation").SetValue(Saturation);
        }

        /// <summary>
        /// Level for saturation between 0.0f & 1.0f where 0.0f is grayscale and 1.0f is standard saturation.
        /// 1.2 or higher seems to give great saturation.
        /// </summary>
        public float Saturation
        {
            get;
            set;
        }


        #region IFastAccess implementation
        static Dictionary<FastTokenKey, int> __FastAccessMap;
        /// <summary>
        /// Synchronized locks on the type, so concurrent first calls cannot build the map twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetSaturationPostProcessFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>()
                {
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SaturationPostProcess", "PostProcessEnabled"), 1 },
                    { new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.SaturationPostProcess", "Saturation"), 2 },
                };
            }
            int i;
            // On a match, level << 24 is ORed in, so Saturation at level 2 gives 2 | (2 << 24) =
            // 33554434. On a miss, Component is asked at level + 1.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out i))
                i = Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                i |= (level << 24);
            return i;
        }
        
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level is passed up to the base with one level fewer, and this class's
            // switch is skipped.
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            switch (token)
            {
                case 1:
                    // Token 1 names a read-only property, so writes are accepted and dropped.
                    break;
                case 2:
                    // Unboxing needs a boxed float; a boxed double or int throws
                    // InvalidCastException.
                    this.Saturation = (float)value;
                    break;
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
                case 1:
                    // Returns the computed value, so it reflects both the base flag and the
                    // current Saturation.
                    return this.PostProcessEnabled;
                case 2:
                    return this.Saturation;
                default:
                    throw new FastAccessException(token);
            }
        }
        #endregion
    }
}
