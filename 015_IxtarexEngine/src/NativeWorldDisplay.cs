/*
 * Wraps a native world display. A root game object is set by pointer. Advance forwards an unsigned
 * dt, and Render forwards a render handler with RenderNativeData. The camera and clear settings
 * are properties with no managed backing field, so every get or set is a native call made through
 * Self. Each of those calls throws ObjectDisposedException after disposal. The constructor creates
 * the native object, Dispose destroys it once, and the finalizer only warns.
 */
namespace Ixtarex.Engine {
    using System;
    using System.Runtime.InteropServices;
    using Ixtarex.Util;
    using Ixtarex.Templates;
    using Ixtarex;
    
    public class NativeWorldDisplay: IDisposable, INativeReference {
        /// <summary>
        /// Bit values that combine with the | operator: Color | Depth is 3, and all three flags
        /// together are 7, while None sets no bit. The enum has no Flags attribute, so ToString
        /// shows a combined value such as 3 as a number.
        /// </summary>
        public enum ClearOptions : int {
            None = 0,
            Color = 1,
            Depth = 2,
            Stencil = 4
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_Destruct")]
        static extern void NativeWorldDisplay_Destruct(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_Construct")]
        static extern System.IntPtr NativeWorldDisplay_Construct();

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_SetRoot")]
        static extern void NativeWorldDisplay_SetRoot(System.IntPtr self, System.IntPtr gameObject);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_Advance")]
        static extern void NativeWorldDisplay_Advance(System.IntPtr self, uint dt);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_Render")]
        static extern void NativeWorldDisplay_Render(System.IntPtr self, System.IntPtr renderHandler, RenderNativeData data);

        /// <summary>
        /// The bool is marshaled as a single byte here and in the getter's return.
        /// </summary>
        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_SetOrtho")]
        static extern void NativeWorldDisplay_SetOrtho(System.IntPtr self, [MarshalAs(UnmanagedType.I1)] bool value);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_GetOrtho")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool NativeWorldDisplay_GetOrtho(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_SetNearPlane")]
        static extern void NativeWorldDisplay_SetNearPlane(System.IntPtr self, float value);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_GetNearPlane")]
        static extern float NativeWorldDisplay_GetNearPlane(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_SetFarPlane")]
        static extern void NativeWorldDisplay_SetFarPlane(System.IntPtr self, float value);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_GetFarPlane")]
        static extern float NativeWorldDisplay_GetFarPlane(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_SetCameraPosY")]
        static extern void NativeWorldDisplay_SetCameraPosY(System.IntPtr self, float value);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_GetCameraPosY")]
        static extern float NativeWorldDisplay_GetCameraPosY(System.IntPtr self);

        /// <summary>
        /// The enum crosses as its underlying int, so any combination of flags reaches native code
        /// unchanged.
        /// </summary>
        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_SetClearOption")]
        static extern void NativeWorldDisplay_SetClearOption(System.IntPtr self, NativeWorldDisplay.ClearOptions value);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldDisplay_GetClearOption")]
        static extern NativeWorldDisplay.ClearOptions NativeWorldDisplay_GetClearOption(System.IntPtr self);
        
        [TemplateIgnoreAttribute(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                // A zero pointer means the native object was destroyed, so every property and
                // method throws instead of calling native code with a null pointer.
                if (self == System.IntPtr.Zero)
                {
                    throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }

                return self;
            }
        }

        [TemplateIgnoreAttribute(true)]
        System.IntPtr self;
        protected event System.Action Disposing;
        private bool disposed = false;
        private bool autoDestroy = true;

        /// <summary>
        /// With autoDestroy false, the pointer is not destroyed or zeroed on Dispose, and the
        /// finalizer warning is suppressed.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            this.self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                System.GC.SuppressFinalize(this);
            }
        }

        private void CloseHandle() 
        {
            // Zeroing after destruct stops a second close from calling the destructor again and
            // makes Self throw from then on.
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                NativeWorldDisplay_Destruct(self);
                self = System.IntPtr.Zero;
            }
        }

        void System.IDisposable.Dispose() 
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose() 
        {
            (this as System.IDisposable).Dispose();
        }
        
        /// <summary>
        /// Runs once because of the disposed flag. Disposing subscribers run before the native
        /// object is destroyed, so they can still read through Self.
        /// </summary>
        protected virtual void Dispose2(bool disposing) 
        {
            if (!this.disposed) 
            {
                if (disposing) 
                {
                    System.Action disposingHandler = this.Disposing;
                    if (disposingHandler != null) 
                    {
                        disposingHandler();
                    }
                }

                CloseHandle();

                this.disposed = true;
            }
        }

        ~NativeWorldDisplay() 
        {
            // Only prints a warning; the native object is not released here.
            System.Console.WriteLine("WARNING: Object of type NativeWorldDisplay was not disposed");
        }
        
        public NativeWorldDisplay() {
            ConstructNative();
        }
        
        /// <summary>
        /// Virtual so a subclass can supply its own pointer. It runs from the base constructor
        /// before any subclass constructor body.
        /// </summary>
        protected virtual void ConstructNative() {
            this.InitSelf(NativeWorldDisplay_Construct());
        }

        /// <summary>
        /// Only the pointer is passed on; this wrapper keeps no managed reference to whatever the
        /// pointer belongs to.
        /// </summary>
        public void SetRoot(System.IntPtr gameObject) {
            NativeWorldDisplay_SetRoot((this as INativeReference).Self, gameObject);
        }

        /// <summary>
        /// dt is forwarded as given, with no conversion or check on the managed side.
        /// </summary>
        public void Advance(uint dt) {
            NativeWorldDisplay_Advance((this as INativeReference).Self, dt);
        }

        public void Render(System.IntPtr renderHandler, RenderNativeData data) {
            NativeWorldDisplay_Render((this as INativeReference).Self, renderHandler, data);
        }

        /// <summary>
        /// Every read goes to native code, so nothing is cached and the value is whatever the
        /// native side holds now.
        /// </summary>
        public bool Ortho {
            get {
                return NativeWorldDisplay_GetOrtho((this as INativeReference).Self);
            }
            set {
                NativeWorldDisplay_SetOrtho((this as INativeReference).Self, value);
            }
        }

        /// <summary>
        /// No range check is made here; the pair of near and far plane values is passed on as set.
        /// </summary>
        public float NearPlane {
            get {
                return NativeWorldDisplay_GetNearPlane((this as INativeReference).Self);
            }
            set {
                NativeWorldDisplay_SetNearPlane((this as INativeReference).Self, value);
            }
        }

        public float FarPlane {
            get {
                return NativeWorldDisplay_GetFarPlane((this as INativeReference).Self);
            }
            set {
                NativeWorldDisplay_SetFarPlane((this as INativeReference).Self, value);
            }
        }

        /// <summary>
        /// Read and written through the native object on each access, with no managed copy.
        /// </summary>
        public float CameraPosY {
            get {
                return NativeWorldDisplay_GetCameraPosY((this as INativeReference).Self);
            }
            set {
                NativeWorldDisplay_SetCameraPosY((this as INativeReference).Self, value);
            }
        }

        /// <summary>
        /// Reading returns the int the native side holds as ClearOptions, so a combination such as
        /// 3 comes back as Color | Depth.
        /// </summary>
        public NativeWorldDisplay.ClearOptions ClearOption {
            get {
                return NativeWorldDisplay_GetClearOption((this as INativeReference).Self);
            }
            set {
                NativeWorldDisplay_SetClearOption((this as INativeReference).Self, value);
            }
        }
    }
}
