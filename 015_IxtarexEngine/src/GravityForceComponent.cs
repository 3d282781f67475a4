/*
 * Wraps a native particle gravity force and exposes strength, decay and gravity type as properties
 * that read and write the native object directly. ConstructNative creates that object and
 * registers it with InitSelf. Every accessor then passes the component's native handle to a Cdecl
 * export in the nativeengine library.
 */
using Ixtarex.Aspects;
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Particles/GravityForce")]
    public partial class GravityForceComponent : SceneNodeComponent, IFastAccess
    {
        #region Properties

        /// <summary>
        /// Get/ Set gravity's strength
        /// </summary>
        public float Strength
        {
            // No managed copy is kept, so each read is a fresh P/Invoke call that returns the
            // current native value.
            get { return GravityForceComponent_GetStrength(((INativeReference)this).Self); }
            set { GravityForceComponent_SetStrength(((INativeReference)this).Self, value); }
        }

        /// <summary>
        /// Get/ Set gravity's decay (decrease per second, used only for point type gravities).
        /// </summary>
        public float Decay
        {
            get { return GravityForceComponent_GetDecay(((INativeReference)this).Self); }
            set { GravityForceComponent_SetDecay(((INativeReference)this).Self, value); }
        }

        /// <summary>
        /// Get/ Set gravity's type
        /// </summary>
        public glitch.collada.ps.E_GRAVITY_TYPE Type
        {
            // The enum crosses to native code as its underlying integer type, so its member values
            // must match the native definition. A cast value outside the defined members is passed
            // through unchecked.
            get { return GravityForceComponent_GetType(((INativeReference)this).Self); }
            set { GravityForceComponent_SetType(((INativeReference)this).Self, value); }
        }
        #endregion


        #region Methods

        //Constructor
        public GravityForceComponent(IntPtr sceneNode) : base(sceneNode) { }

        protected override void ConstructNative()
        {
            // The native constructor takes no arguments; the scene node pointer reaches only the
            // base class through the constructor.
            InitSelf(GravityForceComponent_Construct(), true);
        }
        #endregion

        #region Extern Calls
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GravityForceComponent_Construct();
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float GravityForceComponent_GetStrength(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GravityForceComponent_SetStrength(IntPtr self, float value);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float GravityForceComponent_GetDecay(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GravityForceComponent_SetDecay(IntPtr self, float value);
        /// <summary>
        /// Changing the underlying type of E_GRAVITY_TYPE would change the size passed here and
        /// break both calls against the native exports.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern glitch.collada.ps.E_GRAVITY_TYPE GravityForceComponent_GetType(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GravityForceComponent_SetType(IntPtr self, glitch.collada.ps.E_GRAVITY_TYPE value);

        #endregion
    }
}
