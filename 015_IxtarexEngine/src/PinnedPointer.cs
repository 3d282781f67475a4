using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Pins an array (or other blittable object) for the lifetime of a using block so that its
	/// address can be handed to native code; the cast to IntPtr gives the first element's address.
	/// </summary>
	public sealed class PinnedPointer : IDisposable
	{
		private GCHandle handle;

		public PinnedPointer(object target)
		{
			handle = GCHandle.Alloc(target, GCHandleType.Pinned);
		}

		public static implicit operator IntPtr(PinnedPointer pointer) => pointer.handle.IsAllocated ? pointer.handle.AddrOfPinnedObject() : IntPtr.Zero;

		public void Dispose()
		{
			if (handle.IsAllocated)
				handle.Free();
		}
	}
}
