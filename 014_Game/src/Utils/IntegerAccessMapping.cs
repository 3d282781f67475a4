/*
 * Assigns each key a reusable integer index with a reference count, using a dictionary from key to
 * slot, a list of slots and a stack of freed slots. Register returns the key's existing index or
 * the next free one. Unregister lowers the count and, at zero, frees the slot, and with autoDefrag
 * it first moves the tail entry into that slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Game.Utils
{
	public class IntegerAccessMapping<TKey>
	{
		public IntegerAccessMapping(bool autoDefrag = false)
		{
			this.AutoDefrag = autoDefrag;
		}
		/// <summary>
		/// A repeated Register for the same key returns the same index and only raises the count.
		/// </summary>
		public int Register(TKey k)
		{
			if (this.M.ContainsKey(k))
			{
				int index = this.M[k];
				IntegerAccessMapping<TKey>.Registry registry = this.RegistryList[index];
				registry.RefCount++;
				return index;
			}
			// Example: with slot 1 freed, NextIndex gives 1. With no free slots and four slots in
			// use, it gives 4, the list length.
			int newIndex = this.NextIndex();
			this.M[k] = newIndex;
			IntegerAccessMapping<TKey>.Registry newRegistry = new IntegerAccessMapping<TKey>.Registry
			{
				K = k,
				RefCount = 1,
				I = newIndex
			};
			if (this.DispensorIdStack.Count > 0)
			{
				// The popped value equals newIndex, because NextIndex peeked at it.
				this.DispensorIdStack.Pop();
				this.RegistryList[newIndex] = newRegistry;
			}
			else
			{
				this.RegistryList.Add(newRegistry);
			}
			return newIndex;
		}
		public int Unregister(TKey k)
		{
			if (this.M.ContainsKey(k))
			{
				int index = this.M[k];
				IntegerAccessMapping<TKey>.Registry registry = this.RegistryList[index];
				registry.RefCount--;
				if (registry.RefCount == 0)
				{
					int freedIndex = index;
					this.M.Remove(k);
					this.RegistryList[index] = null;
					if (this.AutoDefrag)
					{
						int tailIndex = this.Count() - 1;
						if (index != tailIndex)
						{
							IntegerAccessMapping<TKey>.Registry tailRegistry = this.RegistryList[tailIndex];
							this.M[tailRegistry.K] = index;
							tailRegistry.I = index;
							this.RegistryList[index] = tailRegistry;
							this.RegistryList[tailIndex] = null;
							freedIndex = tailIndex;
						}
					}
					this.DispensorIdStack.Push(freedIndex);
				}
			}
			return -1;
		}
		public IntegerAccessMapping<TKey>.Registry[] GetAll()
		{
			return (from x in this.RegistryList
				where x != null
				select x).ToArray<IntegerAccessMapping<TKey>.Registry>();
		}
		public IntegerAccessMapping<TKey>.Registry Get(TKey k)
		{
			if (this.M.ContainsKey(k))
			{
				int index = this.M[k];
				return this.RegistryList[index];
			}
			return null;
		}
		public int NextIndex()
		{
			return (this.DispensorIdStack.Count > 0) ? this.DispensorIdStack.Peek() : this.RegistryList.Count;
		}
		public int Count()
		{
			// Live keys are the slot count minus the free slots.
			return this.RegistryList.Count - this.DispensorIdStack.Count;
		}
		public int Count(TKey k)
		{
			if (this.M.ContainsKey(k))
			{
				int index = this.M[k];
				IntegerAccessMapping<TKey>.Registry registry = this.RegistryList[index];
				return registry.RefCount;
			}
			return 0;
		}
		public bool IsRegistered(TKey k)
		{
			return this.M.ContainsKey(k);
		}
		public void Clear()
		{
		}
		private Dictionary<TKey, int> M = new Dictionary<TKey, int>();
		private List<IntegerAccessMapping<TKey>.Registry> RegistryList = new List<IntegerAccessMapping<TKey>.Registry>();
		private Stack<int> DispensorIdStack = new Stack<int>();
		private bool AutoDefrag = false;
		public class Registry
		{
			public int RefCount;
			public TKey K;
			public int I;
		}
		public interface IKey
		{
			int ID
			{
				get;
				set;
			}
		}
	}
}
