/*
 * Wraps a native material owned elsewhere: the handle is passed in at construction by internal
 * code, and each property reads the name, default flag, alpha flag or base color from native code
 * on every access. The instance never owns a native object. InitSelf is called with a zero self
 * pointer and autoDestroy false, so CloseHandle never reaches the native destructor and the
 * finalizer is suppressed. String results are turned into managed strings by the marshaler's
 * native-to-managed conversion.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    public class ColladaMaterial : IDisposable, INativeReference
    {
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void						ColladaMaterial_Destruct(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr                    ColladaMaterial_GetName_private(IntPtr handle);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool                      ColladaMaterial_IsDefault_private(IntPtr handle);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool                      ColladaMaterial_GetAlpha_private(IntPtr handle);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr                    ColladaMaterial_GetBaseColor_private(IntPtr handle);

        // disposable implementation
        private bool disposed;
        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero) throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        protected event Action Disposing;

        /// <summary>
        /// Records the native pointer and whether this instance owns it; when autoDestroy is false
        /// the finalizer is suppressed, so its warning is never printed.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if(!autoDestroy)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destroys the native object only when a pointer is held and owned, then zeroes it so a
        /// repeated call does nothing.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                ColladaMaterial_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops; the Disposing event is raised only
        /// when disposing is true, and CloseHandle runs either way.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (Disposing != null)
                    {
                        Disposing();
                    }
                }

                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer only logs a warning; it does not release the native object.
        /// </summary>
        ~ColladaMaterial()
        {
            Console.WriteLine("WARNING: Object of type ColladaMaterial was not disposed");
        }

        protected static string GetName_private(IntPtr handle)
        {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ColladaMaterial_GetName_private(handle));
        }

        protected static bool IsDefault_private(IntPtr handle)
        {
            return ColladaMaterial_IsDefault_private(handle);
        }

        protected static bool GetAlpha_private(IntPtr handle)
        {
            return ColladaMaterial_GetAlpha_private(handle);
        }

        protected static string GetBaseColor_private(IntPtr handle)
        {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ColladaMaterial_GetBaseColor_private(handle));
        }

        bool autoDestroy = true;

        /// <summary>
        /// Because self stays zero here, the INativeReference.Self getter throws
        /// ObjectDisposedException for this type; the properties below read through the handle
        /// field instead.
        /// </summary>
        internal ColladaMaterial(string sourceName, IntPtr handle)
        {
            this.sourceName = sourceName;
            this.handle = handle;
            InitSelf(IntPtr.Zero, false);
        }

        /// <summary>
        /// Each read calls into native code again, so nothing is cached and the handle must stay
        /// valid for as long as this wrapper is used.
        /// </summary>
        public string Name { get { return GetName_private(handle); } }
        public bool IsDefault { get { return IsDefault_private(handle); } }
        public bool Alpha { get { return GetAlpha_private(handle); } }
        public string BaseColor { get { return GetBaseColor_private(handle); } }

        public IntPtr Handle { get { return handle; } }
        public string SourceName { get { return sourceName; } }

        [Ixtarex.Templates.TemplateIgnore(true)] private IntPtr self = IntPtr.Zero;
        IntPtr handle;
        string sourceName;
    }
}
