/*
 * Keeps one shared, reference-counted entry per key, where the key is taken from an object, and
 * stores the entries in list slots so that each key also has a small integer index. Register asks
 * the key function for the key. It either raises the count of the existing entry, or builds a new
 * value with the create callback and puts it in a free slot or at the end of the list. Unregister
 * lowers the count and, when it reaches zero, runs the destroy callback and frees the slot. The
 * key-to-slot dictionary, the slot list and the stack of free slots must always change together.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
namespace Game.Utils
{
	public class DirectAccessMapping<TObj, TKey, TValue>
	{
		/// <summary>
		/// fk maps an object to its key, and fc fills a new entry's value and fd releases it, both
		/// by reference. With autoDefrag, Unregister moves the entry at index Count() - 1 into the
		/// slot it frees.
		/// </summary>
		public DirectAccessMapping(Func<TObj, TKey> fk, DirectAccessMapping<TObj, TKey, TValue>.ActionIR<TObj, TValue> fc, DirectAccessMapping<TObj, TKey, TValue>.ActionIR<TObj, TValue> fd, bool autoDefrag = false)
		{
			this.FK = fk;
			this.FC = fc;
			this.FD = fd;
			this.AutoDefrag = autoDefrag;
		}
		/// <summary>
		/// Each call returns a new handle, even for a key that is already present, and all handles
		/// for one key wrap the same Registry.
		/// </summary>
		public DirectAccessMapping<TObj, TKey, TValue>.AccessRegistry Register(TObj o)
		{
			TKey key = this.FK(o);
			if (this.M.ContainsKey(key))
			{
				int index = this.M[key];
				DirectAccessMapping<TObj, TKey, TValue>.Registry registry = this.RegistryList[index];
				registry.RefCount++;
				return new DirectAccessMapping<TObj, TKey, TValue>.AccessRegistry(o, registry);
			}
			// The index is reserved in the dictionary before the value is created. NextIndex peeks
			// at the same free slot that the Pop below takes, so the dictionary and the slot
			// agree.
			this.M[key] = this.NextIndex();
			TValue value = default(TValue);
			// fc starts from default(TValue) and fills in the value by reference.
			this.FC(o, ref value);
			if (this.DispensorIdStack.Count > 0)
			{
				int freeIndex = this.DispensorIdStack.Pop();
				DirectAccessMapping<TObj, TKey, TValue>.Registry reusedRegistry = new DirectAccessMapping<TObj, TKey, TValue>.Registry
				{
					K = key,
					RefCount = 1,
					V = value,
					I = freeIndex
				};
				this.RegistryList[freeIndex] = reusedRegistry;
				return new DirectAccessMapping<TObj, TKey, TValue>.AccessRegistry(o, reusedRegistry);
			}
			DirectAccessMapping<TObj, TKey, TValue>.Registry appendedRegistry = new DirectAccessMapping<TObj, TKey, TValue>.Registry
			{
				K = key,
				RefCount = 1,
				V = value,
				I = this.RegistryList.Count
			};
			this.RegistryList.Add(appendedRegistry);
			return new DirectAccessMapping<TObj, TKey, TValue>.AccessRegistry(o, appendedRegistry);
		}
		public DirectAccessMapping<TObj, TKey, TValue>.AccessRegistry Unregister(TObj o)
		{
			TKey key = this.FK(o);
			if (this.M.ContainsKey(key))
			{
				int index = this.M[key];
				DirectAccessMapping<TObj, TKey, TValue>.Registry registry = this.RegistryList[index];
				registry.RefCount--;
				// At zero the key is removed, fd releases the value while the slot still holds it,
				// and the slot is nulled. fd gets the object passed here, which may not be the one
				// that created the entry, since any object with the same key counts.
				if (registry.RefCount == 0)
				{
					int freedIndex = index;
					this.M.Remove(key);
					this.FD(o, ref registry.V);
					this.RegistryList[index] = null;
					if (this.AutoDefrag)
					{
						// Example: live entries sit in slots 0, 1 and 2 and no slot is free.
						// Unregistering slot 0 gives tailIndex 3 - 0 - 1 = 2, so the entry in slot
						// 2 moves to 0, slot 2 is nulled and 2 is pushed as free.
						int tailIndex = this.Count() - 1;
						if (index != tailIndex)
						{
							DirectAccessMapping<TObj, TKey, TValue>.Registry tailRegistry = this.RegistryList[tailIndex];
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
			return null;
		}
		/// <summary>
		/// Copies the live entries, in slot order, into a new array.
		/// </summary>
		public DirectAccessMapping<TObj, TKey, TValue>.Registry[] GetAll()
		{
			return (from x in this.RegistryList
				where x != null
				select x).ToArray<DirectAccessMapping<TObj, TKey, TValue>.Registry>();
		}
		/// <summary>
		/// Returns the shared entry itself rather than a copy, or null for a key that is not
		/// registered.
		/// </summary>
		public DirectAccessMapping<TObj, TKey, TValue>.Registry Get(TObj o)
		{
			TKey key = this.FK(o);
			if (this.M.ContainsKey(key))
			{
				int index = this.M[key];
				return this.RegistryList[index];
			}
			return null;
		}
		public int NextIndex()
		{
			return (this.DispensorIdStack.Count > 0) ? this.DispensorIdStack.Peek() : this.RegistryList.Count;
		}
		/// <summary>
		/// Live entries are the slot count minus the free slots; for example, 5 slots with 2 free
		/// gives 3.
		/// </summary>
		public int Count()
		{
			return this.RegistryList.Count - this.DispensorIdStack.Count;
		}
		/// <summary>
		/// Gives the number of registrations not yet undone for the object's key, or 0 if the key
		/// is not registered.
		/// </summary>
		public int Count(TObj o)
		{
			TKey key = this.FK(o);
			if (this.M.ContainsKey(key))
			{
				int index = this.M[key];
				DirectAccessMapping<TObj, TKey, TValue>.Registry registry = this.RegistryList[index];
				return registry.RefCount;
			}
			return 0;
		}
		public bool IsRegistered(TObj o)
		{
			TKey key = this.FK(o);
			return this.M.ContainsKey(key);
		}
		public void Clear()
		{
		}
		public void Post(Action a)
		{
			this.SmallTaskList.Enqueue(a);
		}
		private Dictionary<TKey, int> M = new Dictionary<TKey, int>();
		private List<DirectAccessMapping<TObj, TKey, TValue>.Registry> RegistryList = new List<DirectAccessMapping<TObj, TKey, TValue>.Registry>();
		private Stack<int> DispensorIdStack = new Stack<int>();
		private Func<TObj, TKey> FK = null;
		private DirectAccessMapping<TObj, TKey, TValue>.ActionIR<TObj, TValue> FC = null;
		private DirectAccessMapping<TObj, TKey, TValue>.ActionIR<TObj, TValue> FD = null;
		private bool AutoDefrag = false;
		private HashSet<int> RemoveSet = new HashSet<int>();
		private ConcurrentQueue<Action> SmallTaskList = new ConcurrentQueue<Action>();
		public delegate void ActionIO<T1, T2>(T1 a, out T2 b);
		public delegate void ActionIR<T1, T2>(T1 a, ref T2 b);
		/// <summary>
		/// A handle for one registration: it keeps the registering object and reads the key, value
		/// and index through the shared entry, so it sees later moves.
		/// </summary>
		public class AccessRegistry
		{
			private DirectAccessMapping<TObj, TKey, TValue>.Registry R;
			public TObj O
			{
				get;
			}
			public AccessRegistry(TObj o, DirectAccessMapping<TObj, TKey, TValue>.Registry r)
			{
				this.O = o;
				this.R = r;
			}
			public TKey K
			{
				get
				{
					return this.R.K;
				}
			}
			public TValue V
			{
				get
				{
					return this.R.V;
				}
			}
			public int I
			{
				get
				{
					return this.R.I;
				}
			}
		}
		public class PairKeyRefCount
		{
			public TKey K;
			public int RefCount;
		}
		public class Registry
		{
			public TKey K;
			public TValue V;
			public int I;
			public int RefCount;
		}
		public interface IRegister
		{
			DirectAccessMapping<TObj, TKey, TValue>.AccessRegistry REG
			{
				get;
			}
		}
		public interface IRegisterFunc
		{
			bool IsRegistered(TObj o);
			void Register(TObj o, ref DirectAccessMapping<TObj, TKey, TValue>.AccessRegistry reg);
			void Unregister(TObj o, ref DirectAccessMapping<TObj, TKey, TValue>.AccessRegistry reg);
			DirectAccessMapping<TObj, TKey, TValue> MAP
			{
				get;
			}
		}
	}
}
