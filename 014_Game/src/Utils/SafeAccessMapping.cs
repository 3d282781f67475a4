using System;



using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
namespace Game.Utils
{
    /// <summary>
    /// map between Key TKey, Value TValue
    /// each unregister will prepare the value to be removed
    /// the Register will return the value if ref count > 0, else it will create a new value using key and put it on a state of initial which need to be initialized with some value
    /// Key - TKey should be a class instance, it will be held by Object Registry, it will remain registered while the object is alive 
    /// With the registry reference we can use the O(1) to retrieve the data
    /// with an existing key use: Register to retrieve the data, this will increase the ref count and return the data, on Unregister, the ref count will decrease and registry will be dispose.
    ///
    /// Value - any managed data it can hold references of tradefficking resources, DeInit, will be called everytime when Key ref count will reach 0, this will allow for manageable resursive tasks
    ///
    /// Good usage - 
    ///     if you want to create an instance on a class for a small number of use, and you want the instance to disposed when is no use anymore.
    ///     the instance can use this class Map so any key accessing the data will retrieve the same data.
    ///     this could be a good case scenario is for an acceleration data structure we want to create once and use for a local scope, like at iterating all active instances
    ///     and they want to know the nearest bodies around them
    /// Bad usage -
    ///     when you want each call to unregister the data will be release,because there will be a frequent call to the Deinit, this is more apply to data values that
    ///     manage subordinate resources, extra checking process are not recommended as it will slow down the overall process
    ///     to handle bad cases there is a thread dispatcher that can be created off main thread removal task, in game dispatch it could be seem that is better to have
    ///     a on process by frame limit for small removal task.
    ///     
    ///  Memory management - on a trivial situation:
    ///     If you use the value to access other memory refference, while the key has value 1 (one). The refference chain will be remain intact.
    ///     but if you use the value to register keys onto the same map instance, and that key instance is a part of the value chain, you can 
    ///     create a key cycle where unregister will always reset the key back to 1, because the refference chain is in effect.
    /// </summary>
    public class SafeAccessMapping<TKey, TValue>
        where TKey : SafeAccessMapping<TKey, TValue>.IKey
        where TValue : SafeAccessMapping<TKey, TValue>.IValue, new()
    {
        /// <summary>
        /// Optional contract for types that expose their own map and wrap its registration calls.
        /// </summary>
        public interface IRegisterFunc
        {
            bool IsRegistered(TKey k);
            void Register(TKey k);
            void Unregister(TKey r);
            SafeAccessMapping<TKey, TValue> MAP { get; }
        }


        public interface IKey
        {
            AccessRegistry REG { get; set; }
        }
        public interface IValue
        {
            void Init(TKey t);
            void Deinit(TKey t);
        }

        public class AccessRegistry
        {
            Registry R;
            public AccessRegistry(Registry r)
            {
                R = r;
            }
            public TKey K => R.K;
            public TValue V => R.V;
            public int I => R.I;
        }
        /// <summary>
        /// S moves Registered, then Unregistered when the count hits zero, then Removed once Deinit
        /// has run.
        /// </summary>
        public class Registry
        {
            public int RefCount;
            public TKey K;
            public TValue V;
            public int I;
            public Registry.State_e S;

            public enum State_e
            {
                Uninitialized,
                Registered,
                Unregistered,
                Removed
            }
        }


        //allow retrieval of data using key as input
        Dictionary<TKey, int> M = new Dictionary<TKey, int>(); //mapping from Key to Registery Id
        List<Registry> RegistryList = new List<Registry>(); //Registry Id to Registry
        Stack<int> DispensorIdStack = new Stack<int>(); //number of registry dispensed to the map, if the registry count is > 0, 

        /// <summary>
        /// When false, entries whose count reaches zero wait in RemoveSet until RemoveAll runs.
        /// </summary>
        bool ImmediateRelease = false;
        bool AutoDefrag = false;
        /// <summary>
        /// Holds slot indices of entries waiting for removal; they stay in RegistryList until
        /// RemoveAll removes them.
        /// </summary>
        HashSet<int> RemoveSet = new HashSet<int>();

        ConcurrentQueue<Action> SmallTaskList = new ConcurrentQueue<Action>();


        public SafeAccessMapping(bool immediateRelease = false, bool autoDefrag = false)
        {
            ImmediateRelease = immediateRelease;
            AutoDefrag = autoDefrag;


        }

        Registry[] GetRemoveRegistryList()
        {
            // Resolves every pending index to its Registry in one pass before any Remove runs.
            return (from x in RemoveSet select RegistryList[x]).ToArray();
        }

        /// <summary>
        /// Runs tasks until the queue is empty, including tasks posted by tasks it runs.
        /// </summary>
        public void ExecuteSmallTasks()
        {
            while (!SmallTaskList.IsEmpty)
            {
                if (SmallTaskList.TryDequeue(out var a))
                {
                    a();
                }
            }
        }
        public void RemoveAll()
        {
            var r = GetRemoveRegistryList();
            foreach (var rr in r)
            {
                // Stops as soon as a task is queued; RemoveSet then keeps only the entries not
                // yet removed, so those are tried on a later call.
                if (!SmallTaskList.IsEmpty)//if we receive a queued task while dequeuing
                {
                    return; //skit
                }
                RemoveSet.Remove(rr.I);
                Remove(rr);
            }
            RemoveSet.Clear();
        }

        public void Remove(Registry reg)
        {
            // Only an entry still in the Unregistered state is removed, so a second call on the
            // same Registry does nothing.
            if (reg.S == Registry.State_e.Unregistered)//only remove if it will be remove from Register
            {
                reg.S = Registry.State_e.Removed;
                var i = reg.I;
                var ii = i;
                // Deinit runs while K.REG is still set, so the value can still reach the key
                // during cleanup.
                reg.V.Deinit(reg.K);
                RegistryList[i] = null;
                if (!M.TryGetValue(reg.K, out var j) || j == i)
                {
                    reg.K.REG = null;
                }
                if (AutoDefrag)
                {
                    // Moves the last live entry into the freed slot and updates its map index (or
                    // pending index) and I, so the tail slot is the one pushed as free.
                    var last = Count() - 1;
                    if (i != last)
                    {
                        var l = RegistryList[last];
                        if (l.S == Registry.State_e.Registered)
                        {
                            M[l.K] = i;
                        }
                        else if (RemoveSet.Remove(last))
                        {
                            RemoveSet.Add(i);
                        }
                        l.I = i;
                        RegistryList[i] = l;
                        RegistryList[last] = null;
                        ii = last;
                    }
                }

                DispensorIdStack.Push(ii);
            }
        }
        /// <summary>
        /// attempt to register o, if the key obtain is valid, otherwise
        /// the registry fail
        /// </summary>
        public AccessRegistry Register(TKey k)
        {
            // A repeated Register only increases RefCount and returns the view already stored on
            // the key.
            if (M.ContainsKey(k))
            {
                var i = M[k]; // RegistryList index
                var r = RegistryList[i];
                r.RefCount++;
                return r.K.REG;
            }

            {
                // Records the index the branch below will fill: the top free slot if any, else the
                // end of the list.
                M[k] = NextIndex();
                var v = new TValue();
                // Init runs before k.REG is assigned, so the value cannot reach the key's view
                // during Init.
                v.Init(k);
                if (DispensorIdStack.Count > 0)
                {
                    var idx = DispensorIdStack.Pop();
                    var r = new Registry() { K = k, RefCount = 1, V = v, I = idx, S = Registry.State_e.Registered };
                    RegistryList[idx] = r;
                    var ar = new AccessRegistry(r);
                    k.REG = ar;
                    return k.REG;
                }
                else
                {
                    var r = new Registry() { K = k, RefCount = 1, V = v, I = RegistryList.Count, S = Registry.State_e.Registered };
                    RegistryList.Add(r);
                    var ar = new AccessRegistry(r);
                    k.REG = ar;
                    return k.REG;
                }

            }
        }

        public AccessRegistry Unregister(TKey k)
        {
            if (M.ContainsKey(k))
            {
                // REG is cleared only once the count reaches zero.
                var i = M[k];
                var r = RegistryList[i];

                r.RefCount--;
                if (r.RefCount == 0)
                {
                    k.REG = null;
                    r.S = Registry.State_e.Unregistered;
                    if (ImmediateRelease)
                    {
                        Remove(r);
                    }
                    else//indirect removal by using this map access removal loop
                    {
                        RemoveSet.Add(i);
                    }
                    // The key leaves the map right away even with delayed release, so a new
                    // Register of the same key creates a fresh entry and calls Init again.
                    M.Remove(k);

                }
            }
            return null;
        }

        public Registry[] GetAll()
        {
            // Pending-removal entries still occupy their slots, so the state filter is needed
            // alongside the null check.
            return (from x in RegistryList where x != null && x.S == Registry.State_e.Registered select x).ToArray();
        }
        public TKey[] GetAllKeys()
        {
            return (from x in RegistryList where x != null && x.S == Registry.State_e.Registered select x.K).ToArray();
        }

        public TValue[] GetAllValues()
        {
            return (from x in RegistryList where x != null && x.S == Registry.State_e.Registered select x.V).ToArray();
        }
        public Registry Get(TKey k)
        {
            if (M.ContainsKey(k))
            {
                var i = M[k]; // RegistryList index
                var r = RegistryList[i];
                return r;
            }
            return null;
        }
        public int NextIndex()
        {
            return DispensorIdStack.Count > 0 ? DispensorIdStack.Peek() : RegistryList.Count;
        }

        public int Count()
        {
            return RegistryList.Count - DispensorIdStack.Count;
        }

        public int Count(TKey k)
        {
            if (M.ContainsKey(k))
            {
                var i = M[k];
                var r = RegistryList[i];
                return r.RefCount;

            }
            return 0;
        }

        public bool IsRegistered(TKey k)
        {
            return M.ContainsKey(k);
        }

        public void Clear()
        {
            // Swaps in a new queue, dropping pending tasks without running them; registrations are
            // left as they are.
            SmallTaskList = new ConcurrentQueue<Action>();
        }
        public void Post(Action a)
        {
            SmallTaskList.Enqueue(a);
        }

    }
}
