/*
 * Shares one value among many objects that resolve to the same key, counting references both per
 * object and per key. FK turns an object into its key on that object's first Register. FV fills
 * the value when a key first appears, and FD releases it when the key's count drops to zero.
 * Values live in Registry slots in RegistryList, found by key through M and by object through the
 * key cached in O2K. Freed slot indexes are kept on a stack and reused before the list grows, and
 * with autoDefrag the last live slot is moved down into a freed one.
 */
using System;

using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
namespace Game.Utils
{
    /// <summary>
    /// map between object TObj and key TKey, TObj instance creation and assignment is done by the user,
    /// if K exist and is valid, key will be reference count,
    /// if K is invalid and ref count has reach 0, object key ref is remove and registry is flag for removal
    /// 
    /// </summary>
    public class IndirectAccessMapping<TObj, TKey, TValue>
    {
        public delegate void ActionIO<T1, T2>(T1 a, out T2 b);
        public delegate void ActionIR<T1, T2>(T1 a, ref T2 b);
        public interface IRegister
        {
            ObjKeyValue REG { get; }
        }
        public interface IRegisterFunc
        {
            bool IsRegistered(TObj o);
            void Register(TObj o, ref ObjKeyValue reg);
            void Unregister(TObj o, ref ObjKeyValue reg);
            IndirectAccessMapping<TObj, TKey, TValue> MAP { get; }
        }
        public class ObjKeyValue
        {
            public TObj O;

            Registry R;
            public ObjKeyValue(TObj o, Registry r)
            {

                O = o;
                R = r;
            }
            public TKey K { get { return R.K; } }
            public TValue V { get { return R.V; } }
            public int I { get { return R.I; } }
        }
        public class Registry
        {
            public TKey K;
            public TValue V;
            public int I;//incremental
            public int RefCount;//incremental
        }



        public class PairKeyRefCount
        {
            public TKey K;
            public int RefCount;
        }

        //allow retrieval of data using object as input

        Dictionary<TObj, PairKeyRefCount> O2K = new Dictionary<TObj, PairKeyRefCount>();
        //allow retrieval of data using key as input
        Dictionary<TKey, int> M = new Dictionary<TKey, int>(); //mapping from Key to Registery Id
        List<Registry> RegistryList = new List<Registry>(); //Registry Id to Registry
        /// <summary>
        /// Indexes of null slots in RegistryList, reused last-freed first.
        /// </summary>
        Stack<int> DispensorIdStack = new Stack<int>(); //number of registry dispensed to the map, if the registry count is > 0, 
        Func<TObj, TKey> FK = null;
        /// <summary>
        /// Fills the value of a newly seen key, starting from default(TValue).
        /// </summary>
        ActionIR<TObj, TValue> FV = null;
        /// <summary>
        /// Releases a key's value when its registry count reaches zero; it receives the object
        /// whose Unregister dropped it.
        /// </summary>
        ActionIR<TObj, TValue> FD = null;


        bool AutoDefrag = false;
        HashSet<int> RemoveSet = new HashSet<int>();



        ConcurrentQueue<Action> SmallTaskList = new ConcurrentQueue<Action>();
        public IndirectAccessMapping(Func<TObj, TKey> fk, ActionIR<TObj, TValue> fv, ActionIR<TObj, TValue> fd, bool autoDefrag = false)
        {
            FK = fk;
            FV = fv;
            FD = fd;
            AutoDefrag = autoDefrag;

        }



        /// <summary>
        /// attempt to register o, if the key obtain is valid, otherwise
        /// the registry fail
        /// </summary>
        public ObjKeyValue Register(TObj o)
        {
            // FK runs only on an object's first registration and later calls reuse the cached key,
            // so a changed key is not seen until the object's count returns to zero.
            if (!O2K.ContainsKey(o))
            {
                var k = FK(o);
                // A null key aborts registration with nothing recorded.
                if (k == null) { return null; }
                O2K[o] = new PairKeyRefCount() { K = k };
            }
            O2K[o].RefCount++;
            var key = O2K[o].K;

            if (M.ContainsKey(key))
            {
                var i = M[key]; // RegistryList index
                var r = RegistryList[i];
                r.RefCount++;
                return new ObjKeyValue(o, r);
            }

            {
                // NextIndex peeks rather than pops, so the stored index equals the slot filled
                // just below. Example: a list of 5 with index 3 on the stack maps the key to 3,
                // and the pop then fills slot 3.
                M[key] = NextIndex();
                var v = default(TValue);
                FV(o, ref v);
                if (DispensorIdStack.Count > 0)
                {
                    var idx = DispensorIdStack.Pop();
                    var r = new Registry() { K = key, RefCount = 1, V = v, I = idx };
                    RegistryList[idx] = r;
                    return new ObjKeyValue(o, r);
                }
                else
                {
                    var r = new Registry() { K = key, RefCount = 1, V = v, I = RegistryList.Count };
                    RegistryList.Add(r);
                    return new ObjKeyValue(o, r);
                }

            }
        }

        public ObjKeyValue Unregister(TObj o)
        {
            if (O2K.ContainsKey(o))
            {
                O2K[o].RefCount--;
                if (O2K[o].K == null) { return null; }
                var key = O2K[o].K;
                // The cached key is dropped with the object's last registration; the key's own
                // registry count is decremented either way.
                if (O2K[o].RefCount == 0)
                {
                    O2K.Remove(o);
                }

                if (M.ContainsKey(key))
                {
                    var i = M[key];
                    var r = RegistryList[i];

                    r.RefCount--;
                    if (r.RefCount == 0)
                    {
                        var ii = i;

                        M.Remove(key);
                        FD(o, ref r.V);
                        RegistryList[i] = null;
                        if (AutoDefrag)
                        {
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
                else
                {
                    return null;
                }
            }
            return null;
        }

        public Registry[] GetAll()
        {
            return (from x in RegistryList where x != null select x).ToArray();
        }
        public Registry Get(TObj o)
        {
            if (O2K.ContainsKey(o))
            {
                return GetFromKey(O2K[o].K);
            }
            return null;
        }
        public Registry GetFromKey(TKey k)
        {
            if (M.ContainsKey(k))
            {
                var i = M[k]; // RegistryList index
                var r = RegistryList[i];
                return r;
            }
            return null;
        }

        /// <summary>
        /// Index the next new registry will take, without consuming it.
        /// </summary>
        public int NextIndex()
        {
            return DispensorIdStack.Count > 0 ? DispensorIdStack.Peek() : RegistryList.Count;
        }

        /// <summary>
        /// Live registries: list length minus free slots.
        /// </summary>
        public int Count()
        {
            return RegistryList.Count - DispensorIdStack.Count;
        }

        /// <summary>
        /// Combined count over all objects sharing the key; 0 for an unknown key.
        /// </summary>
        public int CountFromKey(TKey k)
        {
            if (M.ContainsKey(k))
            {
                var i = M[k];
                var r = RegistryList[i];
                return r.RefCount;

            }
            return 0;
        }

        public bool IsRegistered(TObj o)
        {
            return O2K.ContainsKey(o);
        }

        public bool IsRegisteredFromKey(TKey k)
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
