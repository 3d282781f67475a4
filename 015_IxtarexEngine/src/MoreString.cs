using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	public static class MoreString
	{
		/// <summary>
		/// Every position where value starts, in order; matches may overlap, so "aaa" holds "aa"
		/// at 0 and 1.
		/// </summary>
		public static List<int> AllIndexesOf(this string text, string value)
		{
			var indexes = new List<int>();
			for (int index = text.IndexOf(value, StringComparison.Ordinal); index != -1; index = text.IndexOf(value, index + 1, StringComparison.Ordinal))
			{
				indexes.Add(index);
			}
			return indexes;
		}
	}
}
