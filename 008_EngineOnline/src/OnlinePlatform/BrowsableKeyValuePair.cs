/*
 * Mutable key and value pair whose two properties are marked Browsable so property grids and
 * similar designers show them.
 */
using System.ComponentModel;

namespace EngineOnline.OnlinePlatform
{
	public struct BrowsableKeyValuePair<TKey, TValue>
	{
		public BrowsableKeyValuePair(TKey key, TValue value)
		{
			Key = key;
			Value = value;
		}

		[Browsable(true)]
		public TKey Key { get; set; }
		[Browsable(true)]
		public TValue Value { get; set; }
	}
}
