/*
 * Copies a marshalable value into newly allocated unmanaged memory and exposes its address as
 * Handle for native interop. GetValue copies the current unmanaged contents back into a new
 * managed value. Dispose releases the memory, and the finalizer throws, so an instance that is
 * never disposed surfaces as an error.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Util
{
    public class IntPointer<T> : IDisposable
    {
        public IntPointer(T obj, bool isReference = false)
        {
            try
            {
                int size = Marshal.SizeOf(typeof(T));
                Handle = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(obj, Handle, false);
            }
            catch
            {
                if (Handle != IntPtr.Zero)
                    Marshal.FreeHGlobal(Handle);
                Handle = IntPtr.Zero;
                GC.SuppressFinalize(this);
                throw;
            }
        }

        public T GetValue()
        {
            return (T)Marshal.PtrToStructure(Handle, typeof(T));
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            // Releases memory referenced by marshaled fields, such as strings, before the block
            // itself is freed.
            Marshal.DestroyStructure(Handle, typeof(T));
            Marshal.FreeHGlobal(Handle);
            Handle = IntPtr.Zero;
        }

        ~IntPointer()
        {
            throw new InvalidOperationException("A 'IntPointer' was not disposed. Make sure you use 'IntPointer' only in 'using' blocks or that it is disposed in a 'finally' block as it MUST stay short lived.");
        }

        public IntPtr Handle { get; private set; }
    }
}
