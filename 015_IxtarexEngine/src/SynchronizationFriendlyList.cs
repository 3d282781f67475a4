/*
 * Wraps a List so that each Add and Remove raises CollectionChanged with the item and its index,
 * followed by a PropertyChanged for Count, and Clear raises one Reset. Items that implement
 * INotifyPropertyChanged are subscribed on Add and unsubscribed on Remove or Clear. Their
 * PropertyChanged events are re-raised with the item as sender. Duplicates are kept, each in its
 * own slot.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A list that raises CollectionChanged for each change and forwards its items'
	/// PropertyChanged, so that SynchronizationComponent can send it as a delta.
	/// </summary>
	public class SynchronizationFriendlyList<T> : ICollection<T>, INotifyCollectionOrPropertyChanged, ISerializableCollection
	{
		private readonly List<T> list = new List<T>();

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		public int Count => list.Count;

		public bool IsReadOnly => false;

		public void Add(T item)
		{
			list.Add(item);
			// Duplicates are allowed, so an item added twice is subscribed twice and its changes
			// are forwarded twice until both copies have been removed.
			if (item is INotifyPropertyChanged notifier)
				notifier.PropertyChanged += Item_PropertyChanged;
			// The reported index is the new last slot: for a list that held 3 items it is 3.
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, list.Count - 1));
			OnPropertyChanged("Count");
		}

		public bool Remove(T item)
		{
			// IndexOf finds the first equal item, so with duplicates only the earliest copy is
			// removed, and its index is the one reported.
			int index = list.IndexOf(item);
			if (index < 0)
				return false;

			list.RemoveAt(index);
			if (item is INotifyPropertyChanged notifier)
				notifier.PropertyChanged -= Item_PropertyChanged;
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
			OnPropertyChanged("Count");
			return true;
		}

		public void Clear()
		{
			// Detaches handlers while the items are still in the list; OfType skips items,
			// including null, that don't implement the interface.
			foreach (var notifier in list.OfType<INotifyPropertyChanged>())
				notifier.PropertyChanged -= Item_PropertyChanged;
			list.Clear();
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			OnPropertyChanged("Count");
		}

		public bool Contains(T item) => list.Contains(item);

		public void CopyTo(T[] array, int arrayIndex) => list.CopyTo(array, arrayIndex);

		public IEnumerator<T> GetEnumerator() => list.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();

		private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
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
			return list.Select(x => (object)x).ToList();
		}

		public void SerializeFromList(List<object> items)
		{
			// Replaces the contents without raising any event; each object is cast to T, and an
			// object of another type throws InvalidCastException.
			list.Clear();
			foreach (T item in items)
				list.Add(item);
		}
		#endregion
	}
}
