/*
 * Gives each key one shared, reference-counted Registry whose value is built once by the factory
 * F, and keeps these in a list of slots with a stack of freed slot indices for reuse. Register
 * returns the existing Registry and raises its count, or builds a new one in a free slot or at the
 * end of the list. Unregister lowers the count and, at zero, removes the key and frees the slot.
 * No release callback runs, so a freed value is simply dropped from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Game.Utils
{
	public class FastAccessMapping<TKey, TValue>
	{
		public FastAccessMapping(Func<TKey, TValue> f, bool autoDefrag = false)
		{
			this.F = f;
			this.AutoDefrag = autoDefrag;
		}
		/// <summary>
		/// Callers of every Register call get the same Registry object back for a key, so a change
		/// to V through one reference is seen through all of them.
		/// </summary>
		public FastAccessMapping<TKey, TValue>.Registry Register(TKey k)
		{
			if (this.M.ContainsKey(k))
			{
				int index = this.M[k];
				FastAccessMapping<TKey, TValue>.Registry registry = this.RegistryList[index];
				registry.RefCount++;
				return registry;
			}
			// The slot is reserved before F runs. NextIndex peeks at the same slot that the Pop
			// below takes.
			this.M[k] = this.NextIndex();
			FastAccessMapping<TKey, TValue>.Registry newRegistry = new FastAccessMapping<TKey, TValue>.Registry
			{
				K = k,
				RefCount = 1,
				V = this.F(k)
			};
			if (this.DispensorIdStack.Count > 0)
			{
				int freeIndex = this.DispensorIdStack.Pop();
				this.RegistryList[freeIndex] = newRegistry;
			}
			else
			{
				this.RegistryList.Add(newRegistry);
			}
			return newRegistry;
		}
		public FastAccessMapping<TKey, TValue>.Registry Unregister(TKey k)
		{
			if (this.M.ContainsKey(k))
			{
				int index = this.M[k];
				FastAccessMapping<TKey, TValue>.Registry registry = this.RegistryList[index];
				registry.RefCount--;
				// With autoDefrag, the entry at index Count() - 1 moves into the freed slot and
				// that tail index is pushed instead. Only the dictionary is repointed, because
				// Registry holds no index.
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
							FastAccessMapping<TKey, TValue>.Registry tailRegistry = this.RegistryList[tailIndex];
							this.M[tailRegistry.K] = index;
							this.RegistryList[index] = tailRegistry;
							this.RegistryList[tailIndex] = null;
							freedIndex = tailIndex;
						}
					}
					this.DispensorIdStack.Push(freedIndex);
				}
			}
			return null;
		}
		public FastAccessMapping<TKey, TValue>.Registry[] GetAll()
		{
			return (from x in this.RegistryList
				where x != null
				select x).ToArray<FastAccessMapping<TKey, TValue>.Registry>();
		}
		/// <summary>
		/// Returns the shared Registry, or null if the key is not registered.
		/// </summary>
		public FastAccessMapping<TKey, TValue>.Registry Get(TKey k)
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
		/// <summary>
		/// Live entries are the slot count minus the free slots.
		/// </summary>
		public int Count()
		{
			return this.RegistryList.Count - this.DispensorIdStack.Count;
		}
		public int Count(TKey k)
		{
			if (this.M.ContainsKey(k))
			{
				int index = this.M[k];
				FastAccessMapping<TKey, TValue>.Registry registry = this.RegistryList[index];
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
		private List<FastAccessMapping<TKey, TValue>.Registry> RegistryList = new List<FastAccessMapping<TKey, TValue>.Registry>();
		private Stack<int> DispensorIdStack = new Stack<int>();
		private Func<TKey, TValue> F = null;
		private bool AutoDefrag = false;
		/// <summary>
		/// RefCount is the number of Register calls for K not yet matched by Unregister.
		/// </summary>
		public class Registry
		{
			public int RefCount;
			public TKey K;
			public TValue V;
		}
		public interface IFastAccessRegistryField
		{
			FastAccessMapping<TKey, TValue>.Registry REG
			{
				get;
				set;
			}
		}
		public interface IFastAccessRegistryFunc
		{
			bool IsRegistered(TKey k);
			void Register(TKey k);
			void Unregister(TKey r);
			FastAccessMapping<TKey, TValue> FastAccessMap
			{
				get;
				set;
			}
		}
	}
}
