/*
 * Wraps a native world object. It is bound to a game object by pointer, rendered through a
 * caller-supplied render handler and scaled through Scale. Every call gets the native pointer
 * through Self, which throws ObjectDisposedException once Dispose has destroyed and zeroed it, so
 * SetObject, Render and Scale need an undisposed instance.
 */
namespace Ixtarex.Engine {
    using System;
    using System.Runtime.InteropServices;
    using Ixtarex.Util;
    using Ixtarex.Templates;
    using Ixtarex;
    
    public class NativeWorldObject: IDisposable, INativeReference {
        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldObject_Destruct")]
        static extern void NativeWorldObject_Destruct(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldObject_Construct")]
        static extern System.IntPtr NativeWorldObject_Construct();

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldObject_SetObject")]
        static extern void NativeWorldObject_SetObject(System.IntPtr self, System.IntPtr gameObject);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldObject_Render")]
        static extern void NativeWorldObject_Render(System.IntPtr self, System.IntPtr renderHandler, RenderNativeData data);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldObject_SetScale")]
        static extern void NativeWorldObject_SetScale(System.IntPtr self, float value);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeWorldObject_GetScale")]
        static extern float NativeWorldObject_GetScale(System.IntPtr self);
        
        [TemplateIgnoreAttribute(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                // A zero pointer means the native object is gone; throwing here keeps every
                // wrapper from passing a null pointer to native code.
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
        /// autoDestroy false leaves the native object alive and the pointer set after Dispose, and
        /// it suppresses the finalizer warning.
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
            // Zeroing right after the destruct call stops a repeat destruct and makes later calls
            // through Self throw.
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                NativeWorldObject_Destruct(self);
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
        /// The disposed flag limits this to one run. Disposing subscribers are called before
        /// CloseHandle, while the pointer is still valid.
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

        ~NativeWorldObject() 
        {
            // Reports a missed Dispose only; nothing native is freed here.
            System.Console.WriteLine("WARNING: Object of type NativeWorldObject was not disposed");
        }
        
        public NativeWorldObject() {
            ConstructNative();
        }
        
        /// <summary>
        /// Virtual hook called from the base constructor, so an override runs before any subclass
        /// constructor body.
        /// </summary>
        protected virtual void ConstructNative() {
            this.InitSelf(NativeWorldObject_Construct());
        }

        /// <summary>
        /// Passes the pointer through unchanged; no managed reference to its owner is kept.
        /// </summary>
        public void SetObject(System.IntPtr gameObject) {
            NativeWorldObject_SetObject((this as INativeReference).Self, gameObject);
        }

        public void Render(System.IntPtr renderHandler, RenderNativeData data) {
            NativeWorldObject_Render((this as INativeReference).Self, renderHandler, data);
        }

        /// <summary>
        /// Not cached: every get and set is a native call, so the getter returns whatever value the
        /// native side currently holds.
        /// </summary>
        public float Scale {
            get {
                return NativeWorldObject_GetScale((this as INativeReference).Self);
            }
            set {
                NativeWorldObject_SetScale((this as INativeReference).Self, value);
            }
        }
    }
}
