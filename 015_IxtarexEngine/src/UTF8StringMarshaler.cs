/*
 * Converts between managed strings and NUL-terminated UTF-8 buffers in COM task memory through one
 * shared ICustomMarshaler. Callers free buffers from MarshalManagedToNative with
 * CleanUpNativeData, and null maps to a zero pointer in both directions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace  Ixtarex.Engine
{
	[ComVisible(true)]
	public partial class UTF8StringMarshaler : ICustomMarshaler
	{
		static ICustomMarshaler marshalerInstance = new UTF8StringMarshaler();
		public static ICustomMarshaler GetInstance(string optionalCookie = null)
		{
			return marshalerInstance;
		}

		public void CleanUpManagedData(object ManagedObj)
		{
		}

		public void CleanUpNativeData(IntPtr pNativeData)
		{
			Marshal.FreeCoTaskMem(pNativeData);
		}

		public int GetNativeDataSize()
		{
			return -1;
		}

		public IntPtr MarshalManagedToNative(object ManagedObj)
		{
			string str = ManagedObj as string;
			if (str == null)
				return IntPtr.Zero;
			return EncodeToUtf8(str);
		}

		public object MarshalNativeToManaged(IntPtr pNativeData)
		{
			if (pNativeData == IntPtr.Zero)
				return null;
			return Marshal.PtrToStringUTF8(pNativeData);
		}

		IntPtr EncodeToUtf8(string toEncode)
		{
			byte[] utf8bytes = Encoding.UTF8.GetBytes(toEncode);
			// One extra byte holds the terminator. For example, "é" encodes to 2 bytes, so 3 are
			// allocated and byte 2 is set to zero.
			IntPtr ret = Marshal.AllocCoTaskMem(utf8bytes.Length + 1);
			Marshal.Copy(utf8bytes, 0, ret, utf8bytes.Length);
            Marshal.WriteByte(ret+ utf8bytes.Length, 0);
			return ret;
		}
	}
}
