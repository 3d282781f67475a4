/*
 * Hands each registered K object a slot in a list of cells, each pairing the object with a fresh T
 * info. The slot index is stored on the object as FastAccessId, where -1 means unregistered. Freed
 * indices are pushed on a stack and reused before the list grows.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Game.Utils;

namespace Game.Components.Graphics._2D
{
	public class SpriteLayout_cl<S,K,T>
        where S : Structure_cl
        where K : class, SpriteLayout_cl<S, K, T>.IFastAccessId
        where T : class,SpriteLayoutInfo_cl,new()
	{
        #region Structs

        #endregion
        #region Member Declarations
        public interface IFastAccessId
        {
            int FastAccessId { get; set; }
        }

        public class RegistrationCell
        {
            /// <summary>
            /// The third tuple item is always true and is not read by any shown code.
            /// </summary>
            private Tuple<K, T, bool> info;

            public RegistrationCell(K k, T t)
            {
                info = new Tuple<K, T, bool>(k, t, true);
            }

            public void Set(K k, T t)
            {
                info = new Tuple<K, T, bool>(k, t, true);
            }

            public K Item1
            {
                get { return info.Item1; }
            }

            public T Item2
            {
                get { return info.Item2; }
            }
        }
                
        
        List<RegistrationCell> RegistrationCellList = new List<RegistrationCell>();
        Stack<int> RegistrationCellIdDispenser = new Stack<int>();
        #endregion

        /// <summary>
        /// Objects that are already registered are ignored. For example, A gets 0 and B gets 1.
        /// After A is unregistered, C reuses 0.
        /// </summary>
        public void Register (K k)
        {
            if (k.FastAccessId == -1)
            {
                if (RegistrationCellIdDispenser.Count > 0)
                {
                    int id = RegistrationCellIdDispenser.Pop();

                    // A reused slot gets a new T, so no info from the previous occupant carries
                    // over.
                    RegistrationCellList[id] = new RegistrationCell(k, new T());
                    k.FastAccessId = id;
                }
                else
                {
                    k.FastAccessId = RegistrationCellList.Count;
                    RegistrationCellList.Add(new RegistrationCell(k, new T()));
                }
            }
        }

        public void Unregister(K k)
        {
            if (k.FastAccessId > -1)
            {
                // The cell becomes null and the list never shrinks, so GetT returns null for freed
                // slots.
                RegistrationCellList[k.FastAccessId] = null;
                RegistrationCellIdDispenser.Push(k.FastAccessId);
                k.FastAccessId = -1;
            }
        }

        /// <summary>
        /// Resets the id of every live object so they can be registered again. After the clear, ids
        /// restart at 0.
        /// </summary>
        public void UnregisterAll()
        {
            foreach (RegistrationCell c in RegistrationCellList)
            {
                if (c != null)
                {
                    if (c.Item1.FastAccessId == -1)
                    {
                        continue;
                    }
                    c.Item1.FastAccessId = -1;
                }
                else
                {
                    continue;
                }
            }
            RegistrationCellList.Clear();
            RegistrationCellIdDispenser.Clear();
        }

        public T GetT(K k)
        {
            // k must be registered, because an id of -1 is out of range for the list indexer.
            return RegistrationCellList[k.FastAccessId]?.Item2 ?? null;
        }
    }

    public class Container_cl : Structure_cl
    {
    }
    /// <summary>
    /// The properties are explicit interface implementations, reachable only through a
    /// SpriteLayoutInfo_cl reference.
    /// </summary>
    public class ContainerInfo_cl : SpriteLayoutInfo_cl
    {
        #region Other Info
        bool SpriteLayoutInfo_cl.NeedAdd { get; set; }
        bool SpriteLayoutInfo_cl.NeedRemove { get; set; }
        bool SpriteLayoutInfo_cl.NeedModify { get; set; }
        int SpriteLayoutInfo_cl.RenderLayerId { get; set; }
        int SpriteLayoutInfo_cl.TextureId { get; set; }
        int SpriteLayoutInfo_cl.RegistrationId { get; set; }
        int SpriteLayoutInfo_cl.VertexId { get; set; }
        int SpriteLayoutInfo_cl.IndexId { get; set; }
        #endregion

    }
    public abstract class Structure_cl
    {
        protected Structure_cl()
        {
        }
    }
    
}
