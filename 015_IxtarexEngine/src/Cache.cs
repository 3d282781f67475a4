using System;
using System.Collections.Generic;

namespace Ixtarex.Util
{
	/// <summary>
	/// Values built once per key on first request and kept; not thread-safe, callers lock.
	/// </summary>
	public class Cache<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

		public TValue Get(TKey key, Func<TKey, TValue> factory)
		{
			TValue value;
			if (!values.TryGetValue(key, out value))
			{
				value = factory(key);
				values.Add(key, value);
			}
			return value;
		}
	}
}
