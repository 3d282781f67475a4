using System;
using System.Collections.Generic;

namespace Ixtarex.Util
{
	public static class MoreRuntime
	{
		/// <summary>
		/// Compares native handles by value without boxing, for maps keyed by IntPtr.
		/// </summary>
		public static IEqualityComparer<IntPtr> IntPtrEqualityComparer { get; } = new IntPtrComparer();

		private sealed class IntPtrComparer : IEqualityComparer<IntPtr>
		{
			public bool Equals(IntPtr x, IntPtr y) => x == y;
			public int GetHashCode(IntPtr obj) => obj.GetHashCode();
		}
	}
}
