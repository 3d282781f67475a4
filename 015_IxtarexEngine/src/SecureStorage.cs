/*
 * Exposes a native key-value store through static calls, so SaveValue, DeleteValue and GetValue
 * need no instance. Each call converts the key (and value) with UTF8StringMarshaler and reads the
 * buffer back with PtrToStringAnsi. It passes that string to the import and frees the marshaled
 * buffer after the call. StorageError codes come back unchanged. The instance lifetime code
 * follows the same pattern as other native wrappers, but the public constructor never sets a
 * pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Debug = System.Diagnostics.Debug;

namespace Ixtarex.Engine {
    public class SecureStorage : IDisposable, INativeReference {
        [Ixtarex.Templates.TemplateIgnore(true)]
        private System.IntPtr self;
        [Ixtarex.Templates.TemplateIgnore(true)]
        System.IntPtr INativeReference.Self { 
            get { 
                if (self == System.IntPtr.Zero) {
                    throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self; 
            } 
        }
        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern void SecureStorage_Destruct(System.IntPtr self);

        protected event System.Action Disposing;

        /// <summary>
        /// Never called in this class, so self stays zero for every instance built here.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true) {
            self = _self;
            this.autoDestroy = autoDestroy;

            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            // Nothing is destructed for instances from the public constructor, because self is
            // zero.
            if (self != IntPtr.Zero && autoDestroy)
            {
                SecureStorage_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        private bool disposed = false;

        void IDisposable.Dispose() {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose() {
            (this as IDisposable).Dispose();
        }

        /// <summary>
        /// Repeat calls do nothing once disposed is set; Disposing handlers fire only on the
        /// explicit path.
        /// </summary>
        protected virtual void Dispose2(bool disposing) {
            if (!this.disposed) {
                if (disposing) {
                    var h = this.Disposing;
                    if (h != null)
                        h();
                }

                CloseHandle();

                this.disposed = true;
            }
        }

        /// <summary>
        /// Only prints a warning and releases nothing.
        /// </summary>
        ~SecureStorage()
        {
            Console.WriteLine("WARNING: Object of type SecureStorage was not disposed");
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern Ixtarex.Engine.StorageError SecureStorage_SaveValue(string key, string value);

        public static Ixtarex.Engine.StorageError SaveValue(string key, string value) {
            // A marshaler is fetched anew for each use; the same argument is used for cleanup
            // below.
            var key_marshal = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty");
            var key_native = key_marshal.MarshalManagedToNative(key);
            // A zero result from the marshaler leaves the original key in place; otherwise the key
            // is replaced by the string read back from the native buffer.
            key = key_native == IntPtr.Zero ? key : Marshal.PtrToStringAnsi(key_native);
            var value_marshal = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty");
            var value_native = value_marshal.MarshalManagedToNative(value);
            value = value_native == IntPtr.Zero ? value : Marshal.PtrToStringAnsi(value_native);
            Ixtarex.Engine.StorageError returnValueNative = SecureStorage_SaveValue(key, value);
            var returnValue = returnValueNative;
            // The native buffers are freed only after the import returns.
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(key_native);
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(value_native);
            return returnValue;
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern System.IntPtr SecureStorage_GetValue_private(string key);

        /// <summary>
        /// Converts the native result with the marshaler and frees only the key buffer. Unlike
        /// GetValue, it does not call DestroyNativeString on the returned pointer.
        /// </summary>
        protected static string GetValue_private(string key) {
            var key_marshal = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty");
            var key_native = key_marshal.MarshalManagedToNative(key);
            key = key_native == IntPtr.Zero ? key : Marshal.PtrToStringAnsi(key_native);
            System.IntPtr returnValueNative = SecureStorage_GetValue_private(key);
            var returnValue = (string)Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(returnValueNative);
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(key_native);
            return returnValue;
        }

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl)]
        private static extern Ixtarex.Engine.StorageError SecureStorage_DeleteValue(string key);

        public static Ixtarex.Engine.StorageError DeleteValue(string key) {
            var key_marshal = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty");
            var key_native = key_marshal.MarshalManagedToNative(key);
            key = key_native == IntPtr.Zero ? key : Marshal.PtrToStringAnsi(key_native);
            Ixtarex.Engine.StorageError returnValueNative = SecureStorage_DeleteValue(key);
            var returnValue = returnValueNative;
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(key_native);
            return returnValue;
        }

        /// <summary>
        /// Passes key to the import through the same UTF-8 round trip used above. The native
        /// result is copied into a managed string first and then destroyed, so the copy must come
        /// before DestroyNativeString.
        /// </summary>
        public static string GetValue(string key) {
            var key_marshal = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty");
            var key_native = key_marshal.MarshalManagedToNative(key);
            key = key_native == IntPtr.Zero ? key : Marshal.PtrToStringAnsi(key_native);
            var nativeValue = SecureStorage_GetValue_private(key);
            // The key buffer can go right after the call, since the result does not depend on it.
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(key_native);

            var result = MoreMarshal.NativeStringToString(nativeValue);
            MoreMarshal.DestroyNativeString(nativeValue);

            return result;
        }

        /// <summary>
        /// Stays true, yet CloseHandle has nothing to destroy while self is zero.
        /// </summary>
        private bool autoDestroy = true;

        /// <summary>
        /// Creates no native object, so member access through Self throws ObjectDisposedException.
        /// </summary>
        public SecureStorage() {
        }
    }
}
