/*
 * Graph node holding a value and an optional sorted set of child nodes. A node is a leaf exactly
 * when that set is null, not when it is merely empty.
 */
using System.Collections.Generic;

namespace Game.Utils
{
    public class DirectedAcyclicGraph<T>
    {
        ///////// Public ///////////
        public bool IsLeaf { get { return m_cChildrenSet == null; } }
        public int NumChildren { get { return m_cChildrenSet==null?0:m_cChildrenSet.Count; } }
        public SortedSet<DirectedAcyclicGraph<T>> ChildrenSet { get { return m_cChildrenSet;} }
        //////// Protected //////////
        protected T m_cNode;
        protected SortedSet<DirectedAcyclicGraph<T>> m_cChildrenSet;
    }
}
