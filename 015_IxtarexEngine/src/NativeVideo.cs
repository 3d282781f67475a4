/*
 * Wraps one native video object from the nativeengine library behind a managed pointer. The
 * constructor creates the native object and stores its pointer. Every public method reads that
 * pointer through INativeReference.Self and forwards the call to the matching exported function.
 * Self throws ObjectDisposedException once the pointer is zero, so Dispose must be the last call.
 * Dispose raises Disposing, then destroys the native object and zeroes the pointer, while the
 * finalizer only prints a warning.
 */
namespace Ixtarex.Engine {
    using System;
    using System.Runtime.InteropServices;
    using Ixtarex.Util;
    using Ixtarex.Templates;
    using Ixtarex;
    
    public class NativeVideo: IDisposable, INativeReference {
        
        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo_Destruct")]
        static extern void NativeVideo_Destruct(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo_Construct")]
        static extern System.IntPtr NativeVideo_Construct();

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo_Load")]
        static extern void NativeVideo_Load(System.IntPtr self, string path);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo_SetDisplaySize")]
        static extern void NativeVideo_SetDisplaySize(System.IntPtr self, int width, int height);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo_Seek")]
        static extern void NativeVideo_Seek(System.IntPtr self, float time);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo_Render")]
        static extern void NativeVideo_Render(System.IntPtr self, System.IntPtr renderHandler, RenderNativeData data);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo_HasNextEvent")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool NativeVideo_HasNextEvent(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo_GetNextEvent")]
        static extern void NativeVideo_GetNextEvent(System.IntPtr self, System.IntPtr data);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo_Pause")]
        static extern void NativeVideo_Pause(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo_Resume")]
        static extern void NativeVideo_Resume(System.IntPtr self);
        
        [TemplateIgnoreAttribute(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                // A zero pointer means the native object was destroyed, so each wrapper fails here
                // with ObjectDisposedException instead of handing a null pointer to native code.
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
        /// With autoDestroy false, CloseHandle neither destroys nor zeroes the pointer, so Self
        /// keeps returning it after Dispose. Finalization is also suppressed, so the warning is
        /// never printed for such an object.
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
            // Zeroing right after the destruct call means a second CloseHandle skips the native
            // call, and later calls through Self throw.
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                NativeVideo_Destruct(self);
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
        /// The disposed flag makes the body run once, so a repeated Dispose does nothing. Disposing
        /// subscribers run before CloseHandle and can still use the native pointer.
        /// </summary>
        protected virtual void Dispose2(bool disposing) 
        {
            if (!this.disposed) 
            {
                if (disposing) 
                {
                    // Copied to a local so the null check and the invocation see the same delegate
                    // list.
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

        /// <summary>
        /// Only reports that Dispose was skipped; the native object is not released here.
        /// </summary>
        ~NativeVideo() 
        {
            System.Console.WriteLine("WARNING: Object of type NativeVideo was not disposed");
        }
        
        public NativeVideo() {
            ConstructNative();
        }
        
        /// <summary>
        /// Virtual so a subclass can supply its own native pointer. It is called from the base
        /// constructor, before any subclass constructor body has run.
        /// </summary>
        protected virtual void ConstructNative() {
            this.InitSelf(NativeVideo_Construct());
        }

        public void Load(string path) {
            var tmp_self = (this as INativeReference).Self;
            // The path is marshaled into a native buffer and read back with PtrToStringAnsi. If
            // the marshaler returns a zero pointer, the original string is passed on unchanged.
            var tmp_aux0 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
            path = (tmp_aux0 == System.IntPtr.Zero) ? path : Marshal.PtrToStringAnsi(tmp_aux0);
            NativeVideo_Load(tmp_self, path);
            // Frees the buffer that MarshalManagedToNative allocated above.
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(tmp_aux0);
        }

        public void SetDisplaySize(int width, int height) {
            NativeVideo_SetDisplaySize((this as INativeReference).Self, width, height);
        }

        public void Seek(float time) {
            NativeVideo_Seek((this as INativeReference).Self, time);
        }

        public void Render(System.IntPtr renderHandler, RenderNativeData data) {
            NativeVideo_Render((this as INativeReference).Self, renderHandler, data);
        }

        /// <summary>
        /// Forwards the native yes-or-no answer, marshaled as a single byte.
        /// </summary>
        public bool HasNextEvent() {
            return NativeVideo_HasNextEvent((this as INativeReference).Self);
        }

        /// <summary>
        /// The caller's data pointer is passed straight through; this wrapper does not allocate or
        /// read that memory.
        /// </summary>
        public void GetNextEvent(System.IntPtr data) {
            NativeVideo_GetNextEvent((this as INativeReference).Self, data);
        }

        public void Pause() {
            NativeVideo_Pause((this as INativeReference).Self);
        }

        public void Resume() {
            NativeVideo_Resume((this as INativeReference).Self);
        }
    }
}
