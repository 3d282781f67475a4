/*
 * A List<T> wrapper that raises an item event after each addition, removal or replacement,
 * followed by a general Changed event. Handlers receive the supplied sender object, or the list
 * itself when none was given. Reads and lookups go straight to the inner list.
 */
using System.Collections.Generic;
using System;
using Ixtarex.Util;
using System.Linq;

namespace Ixtarex.Collections
{
	public class EventedList<T> : IList<T>
	{
		private List<T> list;
		private Object sender;

		public EventedList(object sender = null)
		{
			list = new List<T>();

			// Defaults to the list itself when no sender is supplied.
			this.sender = sender == null ? this : sender;
		}

		public EventedList(int capacity, object sender = null)
		{
			list = new List<T>(capacity);

			this.sender = sender == null ? this : sender;
		}

		/// <summary>
		/// Items copied in at construction raise no events.
		/// </summary>
		public EventedList(IEnumerable<T> collection, object sender = null)
		{
			list = new List<T>(collection);

			this.sender = sender == null ? this : sender;
		}

		// Events.
		public event ItemEventHandler<T> ItemAdded;
		public event ItemEventHandler<T> ItemRemoved;
		public event ItemEventHandler<T> ItemChanged;

		public event EventHandler Changed;

		// IList Methods.
		public int IndexOf(T item)
		{
			return list.IndexOf(item);
		}

		public void Insert(int index, T item)
		{
			list.Insert(index, item);

			OnItemAdded(item);
		}

		public void RemoveAt(int index)
		{
			// The item is read before removal so the event can report it.
			var target = list[index];

			list.RemoveAt(index);

			OnItemRemoved(target);
		}

		public T this[int index]
		{
			get
			{
				return list[index];
			}
			set
			{
				// object.Equals skips assignments of an equal value, so setting an element to what
				// it already holds raises nothing.
				if (!(object.Equals(list[index], value)))
				{
					list[index] = value;

					// The event carries the new value, not the one that was replaced.
					OnItemChanged(list[index]);
				}
			}
		}

		// ICollection Methods.
		public void Add(T item)
		{
			list.Add(item);

			OnItemAdded(item);
		}
		
		public void Clear()
		{
			// Removes items one by one from a snapshot, so n items raise n ItemRemoved and n
			// Changed events, and an empty list raises none.
			foreach(var item in list.ToArray())
			{
				Remove(item);
			}
		}

		public bool Contains(T item)
		{
			return list.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			list.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		bool ICollection<T>.IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Removes only the first equal item, and raises events only when one was found.
		/// </summary>
		public bool Remove(T item)
		{
			var remove = list.Remove(item);

			if (remove)
			{
				OnItemRemoved(item);
			}

			return remove;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}

		// Utility Methods.
		protected virtual void OnItemAdded(T item)
		{
			if(ItemAdded != null)
			{
				ItemAdded(sender, new ItemEventArgs<T>(item));
			}

			OnChanged();
		}

		protected virtual void OnItemRemoved(T item)
		{
			if(ItemRemoved != null)
			{
				ItemRemoved(sender, new ItemEventArgs<T>(item));
			}

			OnChanged();
		}

		protected virtual void OnItemChanged(T item)
		{
			if (ItemChanged != null)
			{
				ItemChanged(sender, new ItemEventArgs<T>(item));
			}

			OnChanged();
		}

		/// <summary>
		/// Called after every item event, so Changed follows each single change.
		/// </summary>
		protected virtual void OnChanged()
		{
			if (Changed != null)
			{
				Changed(sender, EventArgs.Empty);
			}
		}
	}
}
