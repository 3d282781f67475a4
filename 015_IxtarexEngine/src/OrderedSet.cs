using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A set enumerated in the order of its comparer. Membership is by identity (the default
	/// equality), so an item whose sort key changed after it was added can still be removed. It is
	/// enumerated over a copy, so items may be added or removed while it is walked (the stage's
	/// advance list changes while its objects advance).
	/// </summary>
	public class OrderedSet<T> : IEnumerable<T>
	{
		private readonly List<T> items = new List<T>();
		private readonly System.Collections.Generic.HashSet<T> members = new System.Collections.Generic.HashSet<T>();
		private readonly IComparer<T> comparer;

		public OrderedSet() : this(Comparer<T>.Default)
		{
		}

		public OrderedSet(IComparer<T> comparer)
		{
			this.comparer = comparer ?? Comparer<T>.Default;
		}

		/// <summary>
		/// Inserts after the items that compare lower or equal; false when the item is already in.
		/// </summary>
		public bool Add(T item)
		{
			if (!members.Add(item))
				return false;

			int low = 0, high = items.Count;
			while (low < high)
			{
				int middle = (low + high) / 2;
				if (comparer.Compare(items[middle], item) <= 0)
					low = middle + 1;
				else
					high = middle;
			}
			items.Insert(low, item);
			return true;
		}

		public bool Remove(T item)
		{
			if (!members.Remove(item))
				return false;

			items.RemoveAt(items.IndexOf(item));
			return true;
		}

		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items.ToArray()).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>
	/// A set with constant-time add and remove; its enumeration order is unspecified and changes
	/// when items are removed (the last item takes the removed one's place).
	/// </summary>
	public class UnorderedSet<T> : IEnumerable<T>
	{
		private readonly List<T> items = new List<T>();
		private readonly Dictionary<T, int> indices = new Dictionary<T, int>();

		public int Count => items.Count;

		public bool Add(T item)
		{
			if (indices.ContainsKey(item))
				return false;

			indices.Add(item, items.Count);
			items.Add(item);
			return true;
		}

		public bool Remove(T item)
		{
			int index;
			if (!indices.TryGetValue(item, out index))
				return false;

			int last = items.Count - 1;
			if (index != last)
			{
				items[index] = items[last];
				indices[items[index]] = index;
			}
			items.RemoveAt(last);
			indices.Remove(item);
			return true;
		}

		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
	}
}
