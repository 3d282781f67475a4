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
    /// Registration object is reference on key, this way the key will be invalidated on unregister
    /// 
    /// 
    /// KEY - TKey should be a class instance, it will be held by Object Registry, it will remain registered while the object is alive 
    /// With the registry reference we can use the O(1) to retrieve the data
    /// with an existing key use: Register to retrieve the data, this will increase the ref count and return the data, on Unregister, the ref count will decrease and registry will be dispose.
    /// 
    /// VALUE - any managed data it can hold references of tradefficking resources, Init is called when the key is first registered
    /// 
    /// SAMPLE USAGE -
    /// -a good example of this is when you want to create an data stream linker(data link) that it will be connected to an customized instance source in the game
    /// the customized instance source will store a key with them.
    /// in process of constructing this customized instance, it calls the class registry and obtain the data link
    /// with the data link, it can dispose it self and unregisteried the data link self from the class registry
    /// in destroy, the caller will the destroy them self, and invalidate the source(the data links will destroy)
    /// </summary>
    public class SelfAccessMapping<TKey, TValue>
        where TKey : SelfAccessMapping<TKey, TValue>.IKey
        where TValue : SelfAccessMapping<TKey, TValue>.IValue, new()
    {
        public interface IRegisterFunc
        {
            bool IsRegistered(TKey k);
            void Register(TKey k);
            void Unregister(TKey r);
            SelfAccessMapping<TKey, TValue> SelfAccessMap { get; set; }
        }


        public interface IKey
        {
            Registry REG { get; set; }
        }
        public interface IValue
        {
            void Init(TKey t);
            void Deinit(TKey t);
        }

        /// <summary>
        /// One slot per distinct key instance; the key is the dictionary key itself, so two keys
        /// are the same entry only if Dictionary equality says so.
        /// </summary>
        public class Registry
        {
            public int RefCount;
            public TKey K;
            public TValue V;
            public int I;
        }


        //allow retrieval of data using key as input
        Dictionary<TKey, int> M = new Dictionary<TKey, int>(); //mapping from Key to Registery Id
        /// <summary>
        /// Slot index matches Registry.I; freed slots hold null until reused.
        /// </summary>
        List<Registry> RegistryList = new List<Registry>(); //Registry Id to Registry
        Stack<int> DispensorIdStack = new Stack<int>(); //number of registry dispensed to the map, if the registry count is > 0, 

        bool AutoDefrag = false;
        HashSet<int> RemoveSet = new HashSet<int>();

        ConcurrentQueue<Action> SmallTaskList = new ConcurrentQueue<Action>();


        public SelfAccessMapping(bool autoDefrag = false)
        {
            AutoDefrag = autoDefrag;


        }



        /// <summary>
        /// attempt to register o, if the key obtain is valid, otherwise
        /// the registry fail
        /// </summary>
        public Registry Register(TKey k)
        {
            // A repeated Register returns the same Registry and only increases RefCount; Init is
            // not called again.
            if (M.ContainsKey(k))
            {
                var i = M[k]; // RegistryList index
                var r = RegistryList[i];
                r.RefCount++;
                return r;
            }

            {
                // Records the index the branch below will fill: the top free slot if any, else the
                // end of the list.
                M[k] = NextIndex();
                var v = new TValue();
                // Init runs before the Registry exists, so k.REG is not yet set during Init.
                v.Init(k);
                if (DispensorIdStack.Count > 0)
                {
                    var idx = DispensorIdStack.Pop();
                    var r = new Registry() { K = k, RefCount = 1, V = v, I = idx };
                    RegistryList[idx] = r;
                    // The key holds its own Registry, giving O(1) access without a dictionary
                    // lookup.
                    k.REG = r;
                    return r;
                }
                else
                {
                    var r = new Registry() { K = k, RefCount = 1, V = v, I = RegistryList.Count };
                    RegistryList.Add(r);
                    k.REG = r;
                    return r;
                }

            }
        }

        public Registry Unregister(TKey k)
        {
            if (M.ContainsKey(k))
            {
                var i = M[k];
                var r = RegistryList[i];

                r.RefCount--;
                // Deinit is called when the last registration is released, before the slot is dropped.
                if (r.RefCount == 0)
                {
                    // REG is cleared only once no registration holds the count above zero.
                    k.REG = null;
                    r.V.Deinit(k);
                    var ii = i;
                    M.Remove(k);
                    RegistryList[i] = null;

                    if (AutoDefrag)
                    {
                        // Moves the last live entry into the freed slot and frees the tail,
                        // keeping live entries at the front.
                        var last = Count() - 1;
                        if (i != last)
                        {
                            var l = RegistryList[last];
                            M[l.K] = i;
                            l.I = i;
                            RegistryList[i] = l;
                            RegistryList[last] = null;
                            ii = last;
                        }
                    }

                    DispensorIdStack.Push(ii);
                }
            }
            return null;
        }

        public Registry[] GetAll()
        {
            return (from x in RegistryList where x != null select x).ToArray();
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

        }
        public void Post(Action a)
        {
            SmallTaskList.Enqueue(a);
        }

    }
}
