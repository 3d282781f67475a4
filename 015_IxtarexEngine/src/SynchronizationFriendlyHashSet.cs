/*
 * Wraps a HashSet so that each successful Add or Remove raises a CollectionChanged event that
 * carries the item, then a PropertyChanged for Count, while Clear raises a single Reset. Items
 * that implement INotifyPropertyChanged are subscribed when they enter and unsubscribed when they
 * leave. Their own PropertyChanged events are re-raised on this set with the item as sender.
 * SerializeToList and SerializeFromList move the contents to and from a plain object list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A hash set that raises CollectionChanged for each change and forwards its items'
	/// PropertyChanged, so that SynchronizationComponent can send it as a delta.
	/// </summary>
	public class SynchronizationFriendlyHashSet<T> : ICollection<T>, INotifyCollectionOrPropertyChanged, ISerializableCollection
	{
		private readonly System.Collections.Generic.HashSet<T> set = new System.Collections.Generic.HashSet<T>();

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		public int Count => set.Count;

		public bool IsReadOnly => false;

		public bool Add(T item)
		{
			// A duplicate, judged by the set's default equality comparer, returns false here
			// before any subscription or event, so an item is never subscribed twice.
			if (!set.Add(item))
				return false;

			Subscribe(item);
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
			OnPropertyChanged("Count");
			return true;
		}

		void ICollection<T>.Add(T item) => Add(item);

		public bool Remove(T item)
		{
			if (!set.Remove(item))
				return false;

			Unsubscribe(item);
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
			OnPropertyChanged("Count");
			return true;
		}

		/// <summary>
		/// Removes each matching item with its own Remove notification; returns how many went.
		/// </summary>
		public int RemoveWhere(Predicate<T> match)
		{
			int removed = 0;
			// The matches are copied with ToList before anything is removed, because Remove
			// changes the set that is being enumerated.
			foreach (var item in set.Where(x => match(x)).ToList())
			{
				if (Remove(item))
					removed++;
			}
			return removed;
		}

		public void Clear()
		{
			// Handlers are detached before the set is emptied, because afterwards the items can no
			// longer be reached from here; the single Reset event carries no item list.
			foreach (var item in set)
				Unsubscribe(item);
			set.Clear();
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			OnPropertyChanged("Count");
		}

		public void ForEach(Action<T> action)
		{
			// Iterates a snapshot, so the action may add to or remove from this set without
			// breaking the loop.
			foreach (var item in set.ToList())
				action(item);
		}

		public bool Contains(T item) => set.Contains(item);

		public void CopyTo(T[] array, int arrayIndex) => set.CopyTo(array, arrayIndex);

		public IEnumerator<T> GetEnumerator() => set.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => set.GetEnumerator();

		private void Subscribe(T item)
		{
			if (item is INotifyPropertyChanged notifier)
				notifier.PropertyChanged += Item_PropertyChanged;
		}

		private void Unsubscribe(T item)
		{
			if (item is INotifyPropertyChanged notifier)
				notifier.PropertyChanged -= Item_PropertyChanged;
		}

		private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The item, not this set, is passed as sender, so a listener can tell an item's change
			// apart from this set's own Count change.
			PropertyChanged?.Invoke(sender, e);
		}

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region ISerializableCollection implementation
		public ISerializableCollectionContext MakeCollectionSerializationContext()
		{
			return new CollectionSerializationContext<T>(this);
		}

		public List<object> SerializeToList()
		{
			return set.Select(x => (object)x).ToList();
		}

		public void SerializeFromList(List<object> list)
		{
			// Fills the inner set directly, so no CollectionChanged or Count event is raised; each
			// object is cast to T, and an object of another type throws InvalidCastException.
			set.Clear();
			foreach (T item in list)
				set.Add(item);
		}
		#endregion
	}
}
