using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A thread-safe map whose values are built once on first request: unlike
	/// ConcurrentDictionary.GetOrAdd, the factory never runs twice for one key. The factory may
	/// itself ask the cache for other keys.
	/// </summary>
	public class ConcurrentCache<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> values;
		private readonly Func<TKey, TValue> defaultFactory;

		/// <param name="defaultFactory">Builds the values when GetOrAdd is given no factory; may be null.</param>
		public ConcurrentCache(Func<TKey, TValue> defaultFactory, IEqualityComparer<TKey> comparer = null)
		{
			this.defaultFactory = defaultFactory;
			values = new Dictionary<TKey, TValue>(comparer ?? EqualityComparer<TKey>.Default);
		}

		public TValue GetOrAdd(TKey key, Func<TKey, TValue> factory)
		{
			lock (values)
			{
				TValue value;
				if (!values.TryGetValue(key, out value))
				{
					value = (factory ?? defaultFactory)(key);
					values[key] = value;
				}
				return value;
			}
		}

		/// <summary>
		/// A snapshot of the values, safe to enumerate while the cache changes.
		/// </summary>
		public IEnumerable<TValue> Values
		{
			get
			{
				lock (values)
					return values.Values.ToList();
			}
		}

		/// <summary>
		/// Removes every entry whose value the predicate accepts.
		/// </summary>
		public void Clean(Func<TValue, bool> predicate)
		{
			lock (values)
			{
				foreach (var entry in values.Where(x => predicate(x.Value)).ToList())
					values.Remove(entry.Key);
			}
		}
	}
}
