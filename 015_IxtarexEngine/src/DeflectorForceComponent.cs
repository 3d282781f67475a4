/*
 * Exposes the settings of a particle deflector as managed properties whose storage lives entirely
 * in the native engine library. Every getter and setter passes the component's native handle to a
 * matching exported C function. Nothing is cached on the managed side, so a read returns whatever
 * the native object currently holds. ConstructNative creates the native object and registers its
 * pointer through InitSelf, and the property accessors rely on that pointer. The scene node
 * pointer given to the constructor goes only to the base class.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using System;

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Particles/DeflectorForce")]
    public partial class DeflectorForceComponent : SceneNodeComponent, IFastAccess
    {
        #region Properties

        /// <summary>
        /// Get/ Set deflector bounce (0 - 1). How much speed there is left after a ball hits the deflector.
        /// </summary>
        public float Bounce
        {
            // Every access is a round trip to native code: reading Bounce in a loop costs one
            // P/Invoke call per read, so copy it to a local if it is read repeatedly.
            get { return DeflectorForceComponent_GetBounce(((INativeReference)this).Self); }
            // The 0 to 1 range in the summary is not checked here; the value reaches native code
            // exactly as given, so 1.5 is passed through unchanged.
            set { DeflectorForceComponent_SetBounce(((INativeReference)this).Self, value); }
        }

        /// <summary>
        /// Get/ Set deflector variation (0 - 1). Changes speed after a ball hits the deflector.
        /// </summary>
        public float Variation
        {
            // Same pattern as Bounce: the handle from INativeReference.Self selects which native
            // deflector is read or written.
            get { return DeflectorForceComponent_GetVariation(((INativeReference)this).Self); }
            set { DeflectorForceComponent_SetVariation(((INativeReference)this).Self, value); }
        }

        /// <summary>
        /// Get/ Set deflector 'chaos' (0 - 1). The direction after the bounce is deflected by random amount.
        /// </summary>
        public float Chaos
        {
            get { return DeflectorForceComponent_GetChaos(((INativeReference)this).Self); }
            set { DeflectorForceComponent_SetChaos(((INativeReference)this).Self, value); }
        }

        /// <summary>
        /// Get/ Set deflector friction (speed left after 1 second slide on the object after a bounce).
        /// </summary>
        public float Friction
        {
            // Friction is stated per second of sliding, unlike the per-hit Bounce, so a value of
            // 0.5 means half the speed is left after one second of sliding.
            get { return DeflectorForceComponent_GetFriction(((INativeReference)this).Self); }
            set { DeflectorForceComponent_SetFriction(((INativeReference)this).Self, value); }
        }

        /// <summary>
        /// Get/Set inherit velocity to apply to particles (0 - 1)
        /// </summary>
        public float InheritVelocity
        {
            get { return DeflectorForceComponent_GetInheritVelocity(((INativeReference)this).Self); }
            set { DeflectorForceComponent_SetInheritVelocity(((INativeReference)this).Self, value); }
        }

        /// <summary>
        /// Get/ Set Deflector width
        /// </summary>
        public float Width
        {
            // Width and Length are plain floats sent as they are; no managed check stops zero or
            // negative sizes.
            get { return DeflectorForceComponent_GetWidth(((INativeReference)this).Self); }
            set { DeflectorForceComponent_SetWidth(((INativeReference)this).Self, value); }
        }

        /// <summary>
        /// Get/ Set Deflector length
        /// </summary>
        public float Length
        {
            get { return DeflectorForceComponent_GetLength(((INativeReference)this).Self); }
            set { DeflectorForceComponent_SetLength(((INativeReference)this).Self, value); }
        }

        #endregion

        #region Methods

        //Constructor
        public DeflectorForceComponent(IntPtr sceneNode) : base(sceneNode) { }

        /// <summary>
        /// Creates the native deflector and hands its pointer to InitSelf.
        /// DeflectorForceComponent_Construct takes no arguments, so this call does not pass the
        /// scene node to the native object.
        /// </summary>
        protected override void ConstructNative()
        {
            InitSelf(DeflectorForceComponent_Construct(), true);
        }
        #endregion

        #region Extern Methods
        /// <summary>
        /// Each import binds to the nativeengine library by exact export name with the Cdecl
        /// convention. Renaming a method or changing a parameter type needs the same change on the
        /// native side. Otherwise the call fails on first use with EntryPointNotFoundException or
        /// passes mismatched arguments.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr DeflectorForceComponent_Construct();
        /// <summary>
        /// Getters return the native float directly. Setters return void, so managed code gets no
        /// status back from a set.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern float DeflectorForceComponent_GetBounce(IntPtr self);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DeflectorForceComponent_SetBounce(IntPtr self, float value);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern float DeflectorForceComponent_GetVariation(IntPtr self);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DeflectorForceComponent_SetVariation(IntPtr self, float value);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern float DeflectorForceComponent_GetChaos(IntPtr self);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DeflectorForceComponent_SetChaos(IntPtr self, float value);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern float DeflectorForceComponent_GetFriction(IntPtr self);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DeflectorForceComponent_SetFriction(IntPtr self, float value);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern float DeflectorForceComponent_GetInheritVelocity(IntPtr self);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DeflectorForceComponent_SetInheritVelocity(IntPtr self, float value);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern float DeflectorForceComponent_GetWidth(IntPtr self);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DeflectorForceComponent_SetWidth(IntPtr self, float value);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern float DeflectorForceComponent_GetLength(IntPtr self);
        [System.Runtime.InteropServices.DllImport("nativeengine", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void DeflectorForceComponent_SetLength(IntPtr self, float value);
        #endregion

    }
}
