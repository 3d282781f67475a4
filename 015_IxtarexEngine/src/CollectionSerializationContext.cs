/*
 * Tracks edits to observable collections and writes them to a BitStream as deltas keyed by uint
 * ids that stay stable for each item. The non-generic context handles a value that may be null: it
 * writes a null flag bit first, then delegates to the context that the collection itself creates.
 * The generic context subscribes to the collection's change events and gives each item a key,
 * recording keys in added, removed or changed lists. SynchronizeTo writes removed keys, then a
 * count of key/value pairs for added and changed items, and clears the delta. SynchronizeFrom
 * reads the same layout and applies it to the collection, ignoring that collection's own events
 * while it does so, so the applied edits are not recorded again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	internal class CollectionSerializationContext : ISerializableCollectionContext
	{
		object value;
		BitStream bitstream;
		/// <summary>
		/// Context supplied by the collection. It is null while the value is null or is not an
		/// ISerializableCollection, and then DidValueChange and IsFullWriteRequired both report
		/// true.
		/// </summary>
		ISerializableCollectionContext serializableCollectionContext;

		public CollectionSerializationContext(BitStream bitstream)
		{
			this.bitstream = bitstream;
		}

		public bool DidValueChange(object value)
		{
			return serializableCollectionContext?.DidValueChange(value) ?? true;
		}

		public bool IsFullWriteRequired(object value)
		{
			return serializableCollectionContext?.IsFullWriteRequired(value) ?? true;
		}

		public void Initialize(object value, Type type)
		{
			this.value = value;
			serializableCollectionContext = (value as ISerializableCollection)?.MakeCollectionSerializationContext();
			serializableCollectionContext?.Initialize(value, type);
		}

		public object SynchronizeFrom(BitStream bitstream)
		{
			// The flag is true when the value is null, which matches what both SynchronizeTo
			// overloads write.
			bool valueNull = bitstream.ReadBool();
			if (valueNull)
				return null;

			// Null is also returned when there is no inner context to read the body.
			return serializableCollectionContext?.SynchronizeFrom(bitstream);
		}

		public void SynchronizeTo(object value, BitStream bitstream)
		{
			bool isValue = value == null;
			bitstream.WriteBool(isValue);

			// Dropping the inner context here means the next non-null value gets a freshly made
			// context.
			if (isValue)
			{
				serializableCollectionContext = null;
				return;
			}

			if (serializableCollectionContext == null)
				serializableCollectionContext = (value as ISerializableCollection)?.MakeCollectionSerializationContext();

			serializableCollectionContext.SynchronizeTo(bitstream);
		}

		/// <summary>
		/// Writes the value captured by Initialize instead of one passed in.
		/// </summary>
		public void SynchronizeTo(BitStream bitstream)
		{
			bool isValue = value == null;
			bitstream.WriteBool(isValue);
			if (isValue)
				return;

			serializableCollectionContext?.SynchronizeTo(bitstream);
		}
	}


	internal class CollectionSerializationContext<T> : ISerializableCollectionContext
	{
		/// <summary>
		/// Maps each key to its item. Keys come from nextKey and are not handed out again within
		/// one context; added, removed and changed hold the keys of the pending delta.
		/// </summary>
		Dictionary<uint, T> allItems = new Dictionary<uint, T>();
		List<uint> added = new List<uint>();
		List<uint> removed = new List<uint>();
		List<uint> changed = new List<uint>();

		public bool DidValueChange(object value)
		{
			return changed.Count > 0 || added.Count > 0 || removed.Count > 0;
		}

		public bool IsFullWriteRequired(object value)
		{
			// Reference comparison: true whenever the passed object is not the collection
			// currently tracked.
			return value != collection;
		}

		public void Initialize(object value, Type type)
		{
			if (!(value is INotifyCollectionOrPropertyChanged))
				throw new ArgumentException($"value of type {value?.GetType()} should implement InotifyCollectionOrPropertyChanged");

			collection = value as INotifyCollectionOrPropertyChanged;
			// The setter above marks every existing item as added, and clearing here discards
			// that, so only later edits form the delta.
			ClearDelta();
		}

		public CollectionSerializationContext(INotifyCollectionOrPropertyChanged value)
		{
			// No ClearDelta here, so the first SynchronizeTo after construction sends every item
			// already in the collection.
			collection = value;
		}

		void ClearDelta()
		{
			added.Clear();
			removed.Clear();
			changed.Clear();
		}

		uint nextKey;
		uint GetNextKey()
		{
			return nextKey++;
		}

		INotifyCollectionOrPropertyChanged _collection;
		INotifyCollectionOrPropertyChanged collection
		{
			get
			{
				return _collection;
			}
			set
			{
				// Swapping collections records every old item as removed and every new item as
				// added, so a single SynchronizeTo carries the whole swap.
				if (_collection != value)
				{
					if (_collection != null)
					{
						_collection.CollectionChanged -= CollectionChanged;
						_collection.PropertyChanged -= PropertyChanged;
						RemoveItems(allItems.Values.ToList());
					}

					_collection = value;

					if (_collection != null)
					{
						_collection.CollectionChanged += CollectionChanged;
						_collection.PropertyChanged += PropertyChanged;
						AddItems((_collection as System.Collections.Generic.ICollection<T>).ToList());
					}
				}
			}
		}

		void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The collection's own property notifications are ignored. Element changes arrive with
			// the element as sender, and First throws if no tracked item equals it.
			if (sender == _collection)
				return;

			var kv = allItems.First(i => EqualityComparer<T>.Default.Equals(i.Value, (T)sender));
			changed.Add(kv.Key);
		}

		bool isSynchronizingFromStream = false;
		void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Edits applied from a received delta are not recorded, so they are not sent back out.
			if (isSynchronizingFromStream)
				return;

			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					AddItems(e.NewItems);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					RemoveItems(e.OldItems);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					RemoveItems(e.OldItems);
					AddItems(e.NewItems);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					RemoveItems(allItems.Values.ToList());
					break;
			}
		}

		void AddItem(T item)
		{
			var index = GetNextKey();
			allItems.Add(index, item);
			added.Add(index);
		}

		void AddItems(System.Collections.IList items)
		{
			foreach (T item in items)
				AddItem(item);
		}

		void RemoveKey(uint key)
		{
			// A key still in added was never sent, so it is simply dropped from added; otherwise
			// the receiver must be told, so the key goes to removed. Any pending change for the
			// key is discarded either way.
			if (!added.Remove(key))
				removed.Add(key);

			changed.RemoveAll(k => k == key);

			allItems.Remove(key);
		}

		void RemoveItem(T item)
		{
			RemoveKey(allItems.First(x => EqualityComparer<T>.Default.Equals(item, x.Value)).Key);
		}

		void RemoveItems(System.Collections.IList items)
		{
			// Decided by count alone: with 3 tracked items and a 3-item list, keys 0, 1 and 2 all
			// go to removed, including keys still waiting in added.
			if (items.Count == allItems.Count)
			{
				foreach (var key in allItems.Keys)
					removed.Add(key);

				allItems.Clear();
				added.Clear();
				changed.Clear();
				return;
			}

			// ToList materializes the keys first because RemoveKey changes allItems; every tracked
			// item equal to a listed one is removed.
			foreach (uint key in allItems.Where(item => items.Contains(item.Value)).Select(item => item.Key).ToList())
				RemoveKey(key);
		}

		public object SynchronizeFrom(BitStream bitstream)
		{
			isSynchronizingFromStream = true;

			try
			{
				// A null list is treated as no deletions.
				IEnumerable<uint> deletedKeys = bitstream.Read<List<uint>>();
				if (deletedKeys == null)
					deletedKeys = Enumerable.Empty<uint>();

				foreach (uint key in deletedKeys)
				{
					if (allItems.ContainsKey(key))
					{
						(_collection as System.Collections.Generic.ICollection<T>).Remove(allItems[key]);
						allItems.Remove(key);
					}
				}

				var count = bitstream.ReadInt();
				foreach (var index in Enumerable.Range(0, count))
				{
					var key = bitstream.ReadUInt();
					var value = bitstream.Read<T>();
					// A known key means the item changed: the old instance leaves the collection,
					// the new one is added, and the key is pointed at it.
					if (allItems.ContainsKey(key))
						(_collection as System.Collections.Generic.ICollection<T>).Remove(allItems[key]);

					(_collection as System.Collections.Generic.ICollection<T>).Add(value);
					allItems[key] = value;
				}

				ClearDelta();
				return _collection;
			}
			finally
			{
				isSynchronizingFromStream = false;
			}
		}

		public void SynchronizeTo(object value, BitStream bitstream)
		{
			collection = value as INotifyCollectionOrPropertyChanged;
			SynchronizeTo(bitstream);
			ClearDelta();
		}

		public void SynchronizeTo(BitStream bitstream)
		{
			bitstream.Write(removed);
			// Added and changed items share one count because the reader handles both alike,
			// replacing the item for a known key and adding one for an unknown key.
			bitstream.WriteInt(added.Count + changed.Count);

			foreach (uint key in added)
			{
				bitstream.WriteUInt(key);
				bitstream.Write(allItems[key], typeof(T));
			}

			foreach (uint key in changed)
			{
				bitstream.WriteUInt(key);
				bitstream.Write(allItems[key], typeof(T));
			}

			ClearDelta();
		}
	}
}
