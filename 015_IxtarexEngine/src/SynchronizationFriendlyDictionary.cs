/*
 * A dictionary wrapper that raises change notifications for every mutation so that a serialization
 * context can track it. Add, Remove, Replace (reached through the indexer) and Clear change the
 * private dictionary, then raise CollectionChanged with KeyValuePair items, followed by
 * PropertyChanged for Count, Keys and Values. The class listens to its own CollectionChanged to
 * subscribe to keys and values that implement INotifyPropertyChanged. It re-raises their property
 * changes through PropertyChanged with the owning pair as sender, which the generic context
 * records as a changed entry. Read-only members forward straight to the inner dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using Ixtarex.Util;


namespace Ixtarex.Engine
{
	public class SynchronizationFriendlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDictionary, IReadOnlyDictionary<TKey, TValue>, INotifyCollectionOrPropertyChanged, ISerializableCollection
	{
		private Dictionary<TKey, TValue> dictionary;

		#region Event Handlers
		public event NotifyCollectionChangedEventHandler CollectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Handlers run synchronously, so an attached context records the edit before the
			// mutating method returns.
			if (CollectionChanged != null)
				CollectionChanged(this, e);
		}
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		protected virtual void OnContainedElementChanged(object element, PropertyChangedEventArgs e)
		{
			// The sender is the pair, not the dictionary, which is how the context tells element
			// changes apart from the dictionary's own Count, Keys and Values notifications.
			PropertyChanged?.Invoke(element, e);
		}
		#endregion

		#region Constructors
		void CheckType()
		{
			// Every constructor attaches this handler first, so it runs before any handler added
			// later. Pairs copied in from a source dictionary raise no events, so they are never
			// subscribed.
			CollectionChanged += SynchronizationFriendlyDictionary_CollectionChanged;
			Type type = typeof(TKey);
			if (type != typeof(string) && !MoreReflection.IsPrimitive(type))
				type.ImplementsInterface(typeof(INotifyPropertyChanged));

			type = typeof(TValue);
			if (type != typeof(string) && !MoreReflection.IsPrimitive(type))
				type.ImplementsInterface(typeof(INotifyPropertyChanged));
		}

		public SynchronizationFriendlyDictionary()
		{
			CheckType();
			this.dictionary = new Dictionary<TKey, TValue>();
		}

		public SynchronizationFriendlyDictionary(int capacity)
		{
			CheckType();
			this.dictionary = new Dictionary<TKey, TValue>(capacity);
		}

		public SynchronizationFriendlyDictionary(IEqualityComparer<TKey> comparer)
		{
			CheckType();
			this.dictionary = new Dictionary<TKey, TValue>(comparer);
		}

		public SynchronizationFriendlyDictionary(IDictionary<TKey, TValue> dictionary)
		{
			CheckType();
			this.dictionary = new Dictionary<TKey, TValue>(dictionary);
		}

		public SynchronizationFriendlyDictionary(int capacity, IEqualityComparer<TKey> comparer)
		{
			CheckType();
			this.dictionary = new Dictionary<TKey, TValue>(capacity, comparer);
		}

		public SynchronizationFriendlyDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
		{
			CheckType();
			this.dictionary = new Dictionary<TKey, TValue>(dictionary, comparer);
		}
		#endregion

		#region Collection Event Subscriptions and Handlers
		private void SynchronizationFriendlyDictionary_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Reset is not handled here; Clear unsubscribes every pair itself before raising
			// Reset.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					Subscribe(e.NewItems);
					break;

				case NotifyCollectionChangedAction.Remove:
					Unsubscribe(e.OldItems);
					break;

				case NotifyCollectionChangedAction.Replace:
					Unsubscribe(e.OldItems);
					Subscribe(e.NewItems);
					break;
			}
		}

		private void Subscribe(IList items)
		{
			// Each item is cast to KeyValuePair<TKey, TValue>, so an item of any other type throws
			// InvalidCastException.
			foreach(KeyValuePair<TKey, TValue> item in items)
			{
				if(item.Key is INotifyPropertyChanged)
					((INotifyPropertyChanged)item.Key).PropertyChanged += Key_PropertyChanged;

				if (item.Value is INotifyPropertyChanged)
					((INotifyPropertyChanged)item.Value).PropertyChanged += Value_PropertyChanged;
			}
		}

		private void Key_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The pair is found with the dictionary's own key comparer; First throws if the key is
			// no longer present.
			var pair = dictionary.First(x => this.Comparer.Equals(x.Key, (TKey)sender));

			this.OnContainedElementChanged(pair, e);
		}

		private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The value's own Equals is used, so when several pairs hold equal values the first
			// one found is reported.
			var pair = dictionary.First(x => x.Value.Equals((TValue)sender));

			this.OnContainedElementChanged(pair, e);
		}

		private void Unsubscribe(IList items)
		{
			foreach (KeyValuePair<TKey, TValue> item in items)
			{
				if (item.Key is INotifyPropertyChanged)
					((INotifyPropertyChanged)item.Key).PropertyChanged -= Key_PropertyChanged;

				if (item.Value is INotifyPropertyChanged)
					((INotifyPropertyChanged)item.Value).PropertyChanged -= Value_PropertyChanged;
			}
		}
		#endregion

		#region Methods
		public void Add(TKey key, TValue value)
		{
			dictionary.Add(key, value);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
			OnPropertyChanged("Count");
			OnPropertyChanged("Keys");
			OnPropertyChanged("Values");
		}

		private void Replace(TKey key, TValue value)
		{
			TValue oldValue = dictionary[key];
			// Nothing is raised when the value is equal under the default comparer, for example
			// setting 5 over 5. Count and Keys do not change, so only Values is notified.
			if (!EqualityComparer<TValue>.Default.Equals(oldValue, value))
			{
				dictionary[key] = value;
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue)));
				OnPropertyChanged("Values");
			}
		}

		public bool Remove(TKey key)
		{
			TValue value;
			// The value is read before removal so the Remove event can carry the whole pair; a
			// missing key removes nothing and raises nothing.
			dictionary.TryGetValue(key, out value);
			bool removed = dictionary.Remove(key);
			if (removed)
			{
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value)));
				OnPropertyChanged("Count");
				OnPropertyChanged("Keys");
				OnPropertyChanged("Values");
			}
			return removed;
		}

		public void Clear()
		{
			// This must run before the Reset event, because Reset carries no items and the handler
			// ignores it.
			this.Unsubscribe(this.dictionary.ToList());
			dictionary.Clear();
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			OnPropertyChanged("Count");
			OnPropertyChanged("Keys");
			OnPropertyChanged("Values");
		}
		#endregion

		#region Properties
		public TValue this[TKey key]
		{
			get { return dictionary[key]; }
			set
			{
				// An existing key goes through Replace and a new key through Add, so each path
				// raises its own events.
				if (dictionary.ContainsKey(key)) Replace(key, value);
				else Add(key, value);
			}
		}

		public object this[object key]
		{
			get { return ((IDictionary)dictionary)[key]; }
			set
			{
				// A key or value of the wrong type throws InvalidCastException; new keys go
				// through the object overload of Add.
				if (dictionary.ContainsKey((TKey)key)) this.Replace((TKey)key, (TValue)value);
				else Add(key, (TValue)value);
			}
		}

		public IEqualityComparer<TKey> Comparer { get { return dictionary.Comparer; } }

		public int Count { get { return dictionary.Count; } }

		/// <summary>
		/// These are live views of the inner dictionary and reflect later edits.
		/// </summary>
		public Dictionary<TKey, TValue>.KeyCollection Keys { get { return dictionary.Keys; } }
		public Dictionary<TKey, TValue>.ValueCollection Values { get { return dictionary.Values; } }

		ICollection<TKey> IDictionary<TKey, TValue>.Keys { get { return dictionary.Keys; } }
		ICollection<TValue> IDictionary<TKey, TValue>.Values { get { return dictionary.Values; } }

		public bool IsReadOnly { get { return false; } }

		ICollection IDictionary.Keys { get { return dictionary.Keys; } }
		ICollection IDictionary.Values { get { return dictionary.Values; } }

		public bool IsFixedSize { get { return ((IDictionary)dictionary).IsFixedSize; } }

		public object SyncRoot { get { return ((ICollection)dictionary).SyncRoot; } }
		public bool IsSynchronized { get { return ((ICollection)dictionary).IsSynchronized; } }

		IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys { get { return ((IReadOnlyDictionary<TKey, TValue>)dictionary).Keys; } }
		IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values { get { return ((IReadOnlyDictionary<TKey, TValue>)dictionary).Values; } }
		#endregion

		#region Inherited Methods
		public bool ContainsKey(TKey key) { return dictionary.ContainsKey(key); }
		public bool ContainsValue(TValue value) { return dictionary.ContainsValue(value); }
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return dictionary.GetEnumerator(); }
		public bool TryGetValue(TKey key, out TValue value) { return dictionary.TryGetValue(key, out value); }

		public void Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }
		public bool Contains(KeyValuePair<TKey, TValue> item) { return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Contains(item); }
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).CopyTo(array, arrayIndex); }
		public bool Remove(KeyValuePair<TKey, TValue> item) { return Remove(item.Key); }

		public bool Contains(object key) { return ((IDictionary)dictionary).Contains(key); }
		public void Add(object key, object value) { Add((TKey)key, (TValue)value); }
		IDictionaryEnumerator IDictionary.GetEnumerator() { return ((IDictionary)dictionary).GetEnumerator(); }
		public void Remove(object key) { Remove((TKey)key); }

		public void CopyTo(Array array, int index) { ((ICollection)dictionary).CopyTo(array, index); }

		IEnumerator IEnumerable.GetEnumerator() { return ((IDictionary)dictionary).GetEnumerator(); }
		#endregion

		#region ISerializableCollection implementation
		public ISerializableCollectionContext MakeCollectionSerializationContext()
		{
			// The context's constructor starts tracking this dictionary at once, subscribing to
			// its events and marking every current pair as added.
			return new CollectionSerializationContext<KeyValuePair<TKey, TValue>>(this);
		}

		public List<object> SerializeToList()
		{
			// Each pair is boxed as object in enumeration order.
			return dictionary.Select(x => (object)x).ToList();
		}

		public void SerializeFromList(List<object> list)
		{
			// Writes straight into the inner dictionary, so no events fire, trackers see nothing
			// and element subscriptions are left as they were.
			dictionary.Clear();
			foreach (KeyValuePair<TKey, TValue> pair in list)
				dictionary.Add(pair.Key, pair.Value);
		}
		#endregion
	}
}
