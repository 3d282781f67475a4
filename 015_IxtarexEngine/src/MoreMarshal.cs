using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Wraps a native object pointer; the native object is destroyed only on explicit Dispose,
    /// never by the finalizer.
    /// </summary>
    public class MoreMarshal : IDisposable,INativeReference
    {

   
        [Ixtarex.Templates.TemplateIgnore(true)]
		[SuppressMessage("Discarded value", "IDE0052:Discarded value", Justification = "Used by native code.")]
		private IntPtr self;
		
#region native methods bindings
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void MoreMarshal_Destruct(IntPtr self);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr MoreMarshal_CreateNativeString(string data);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern void MoreMarshal_DestroyNativeString(IntPtr nativeString);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr MoreMarshal_NativeStringToString(IntPtr nativeString);
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		static extern int MoreMarshal_GetNativeStringByteCount(IntPtr nativeString);
#endregion native methods bindings

        /// <summary>
        /// Converts native char pointer and size to C# string.
        /// Uses UTF-8 encoding.
        /// </summary>
        /// <param name="ptr"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string ToUtf8(IntPtr ptr, uint size)
        {
            // A size above int.MaxValue turns negative in this cast and makes the array allocation
            // throw.
            return ToUtf8(ptr, (int) size);
        }

        /// <summary>
        /// Converts native char pointer and size to C# string.
        /// Uses UTF-8 encoding.
        /// </summary>
        /// <param name="ptr"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string ToUtf8(IntPtr ptr, int size)
        {
            // Exactly size bytes are copied, so a terminator is not needed and any zero byte
            // inside the range stays in the string.
            var data = new byte[size];
            Marshal.Copy(ptr, data, 0, size);
            return System.Text.Encoding.UTF8.GetString(data);
        }

        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // A zero pointer means disposed or never initialised; throwing here keeps a zero
                // handle from reaching native calls.
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Called when the object is disposed.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Initializes the wrapper with existing native object.
        /// </summary>
        /// <param name="_self"></param>
        /// <param name="autoDestroy"></param>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            // With autoDestroy false, CloseHandle never destroys the native object and only the
            // caller's own code frees it.
            this.autoDestroy = autoDestroy;
            // If we pass false to autoDestroy, it means that the user will manually destroy the native object.
            if (!autoDestroy)
            {
                // Destructor is not necessary in this case
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Closes the handle, releases native object.
        /// </summary>
        private void CloseHandle()
        {

            // The pointer is cleared after destruction so a second call cannot destroy it twice.
            if (self != IntPtr.Zero && autoDestroy)
            {
                MoreMarshal_Destruct(self);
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

        protected virtual void Dispose2(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (!disposed)
            {
                // Disposing handlers run only on explicit Dispose, not from a finalizer path.
                if (disposing)
                {
                    if (Disposing != null)
                        Disposing.Invoke();
                }
                CloseHandle();

                disposed = true;
            }
        }

        ~MoreMarshal()
        {
            // The finalizer only warns; it does not release the native object.
            Console.WriteLine("WARNING: Object of type MoreMarshal was not disposed");
        }
        private bool autoDestroy = true;

		private			bool disposed;

        public static IntPtr CreateNativeString(string data)
        {
            // A null data string gives IntPtr.Zero here and is passed on unchanged.
            IntPtr tempPointer = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(data);
            // The UTF-8 bytes are read back as an ANSI string, and the temporary buffer is freed
            // only after the native call has used the result.
            data = tempPointer == IntPtr.Zero ? data : Marshal.PtrToStringAnsi(tempPointer); //convert back to use the new string as the real data
            IntPtr result = MoreMarshal_CreateNativeString(data);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(tempPointer);
            return result;
        }

        /// <summary>
        /// Copies the object's fields into a new unmanaged block of its marshalled size. Nothing
        /// tracks the block: the caller frees it with Marshal.FreeHGlobal.
        /// </summary>
        public static IntPtr ObjToPtrUntracked(object obj)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(obj));
            Marshal.StructureToPtr(obj, ptr, false);
            return ptr;
        }

        public static void DestroyNativeString(IntPtr nativeString)
        {
            MoreMarshal_DestroyNativeString(nativeString);
        }

        public static string NativeStringToString(IntPtr nativeString)
        {
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(MoreMarshal_NativeStringToString(nativeString));
        }

        public static int GetNativeStringByteCount(IntPtr nativeString)
        {
            return MoreMarshal_GetNativeStringByteCount(nativeString);
        }
    }

    public static class MarshalExtensions
    {
        /// <summary>
        /// MoreMarshal.ToUtf8 in the form data.ToUtf8(size).
        /// </summary>
        public static string ToUtf8(this IntPtr ptr, uint size) => MoreMarshal.ToUtf8(ptr, size);
    }
}
