/*
 * Exposes native engine settings and queries through static methods that call native exports
 * directly and never touch a handle. The enable flag, long-type blocking flag and message are
 * passed in, Check triggers the native check, and IsLongTypeScreen reads a flag back. The instance
 * members follow the same handle, Dispose and finalizer pattern as other native wrappers.
 */
using System;

namespace Ixtarex.Engine
{
    public class UnfoldBlocker : IDisposable, INativeReference
    {
        [global::System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "UnfoldBlocker_Destruct", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void UnfoldBlocker_Destruct(global::System.IntPtr self);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "UnfoldBlocker_SetEnable", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void UnfoldBlocker_SetEnable([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.I1)] bool Value);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "UnfoldBlocker_SetBlockLongtype", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void UnfoldBlocker_SetBlockLongtype([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.I1)] bool Value);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "UnfoldBlocker_SetMessage", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void UnfoldBlocker_SetMessage(string Value);

        [global::System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "UnfoldBlocker_Check", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void UnfoldBlocker_Check();

        [global::System.Runtime.InteropServices.DllImport("nativeengine", EntryPoint = "UnfoldBlocker_IsLongTypeScreen", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.I1)]
        private static extern bool UnfoldBlocker_IsLongTypeScreen();

        [Ixtarex.Templates.TemplateIgnore(true)]
        global::System.IntPtr INativeReference.Self {get { if (self == System.IntPtr.Zero) { throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed."); } return self; } }
        [Ixtarex.Templates.TemplateIgnore(true)]
        private global::System.IntPtr self;
        protected event Action Disposing;
        /// <summary>
        /// When autoDestroy is false the native object is owned elsewhere, so it is never
        /// destructed here and no finalizer warning is printed.
        /// </summary>
        protected void InitSelf(global::System.IntPtr _self, bool autoDestroy = true)
        {
            this.self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                global::System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Destructs only an owned handle, then zeroes it so repeated calls do nothing.
        /// </summary>
        void CloseHandle() { if (self != global::System.IntPtr.Zero && autoDestroy) { UnfoldBlocker_Destruct(self); self = global::System.IntPtr.Zero; } }

        void global::System.IDisposable.Dispose() { Dispose2(true); global::System.GC.SuppressFinalize(this); }
        public void Dispose() { ((global::System.IDisposable) this).Dispose(); }
        bool disposed = false;
        protected virtual void Dispose2(bool disposing) {
            // Disposing is raised only for an explicit Dispose and before the handle is closed;
            // the disposed flag makes later calls no-ops.
            if (!disposed) { if (disposing) if (Disposing != null) Disposing(); CloseHandle(); disposed = true; }
        }
        ~UnfoldBlocker() { System.Console.WriteLine("WARNING: Object of type UnfoldBlocker was not disposed"); }

        bool autoDestroy = true;


        public static void SetEnable([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.I1)] bool Value)
        {
            UnfoldBlocker_SetEnable(Value);
        }

        public static void SetBlockLongtype([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.I1)] bool Value)
        {
            UnfoldBlocker_SetBlockLongtype(Value);
        }

        public static void SetMessage(string Value)
        {
            // The message is encoded by UTF8StringMarshaler into a native buffer, and the string
            // passed on is rebuilt from that buffer with PtrToStringAnsi. A zero pointer from the
            // marshaler leaves the value unchanged, and the buffer is freed after the call.
            IntPtr ptr = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(Value);
            Value = ptr == System.IntPtr.Zero ? Value : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(ptr);
            UnfoldBlocker_SetMessage(Value);
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(ptr);
            
        }

        public static void Check()
        {
            UnfoldBlocker_Check();
        }

        public static bool IsLongTypeScreen()
        {
            return UnfoldBlocker_IsLongTypeScreen();
        }

    }
}
