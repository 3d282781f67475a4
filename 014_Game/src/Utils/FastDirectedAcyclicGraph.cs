/*
 * Orders registered items into a sequence built from pairwise comparisons of their axis-aligned
 * boxes. Each key K carries a slot index into a list of cells that pair it with its box info T.
 * Register, Unregister and UpdateNode edit that list and the edge maps, and set dirty flags.
 * ComputedSortedList compares every dirty box against all others, adds a directed edge for each
 * strict ordering, and rebuilds the cached predecessor arrays. When anything changed, it reruns a
 * depth-first topological sort that assigns Rank, and per-node visit and request marks use
 * generation counters so clearing all of them costs one static increment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Utils
{
    /// <summary>
    /// Box data for one graph node, plus two generation-tagged flags. A flag is set when the
    /// instance tag equals the shared static tag, so bumping the static tag clears it on every
    /// instance at once. Both tags start at -1, so until the first static bump every fresh instance
    /// reads as visited and registered. Sort and ComputedSortedList bump the static tag before
    /// setting any marks.
    /// </summary>
    public class GraphNodeInfo_cl : AabbTile, TraversalInfo, System.IComparable<GraphNodeInfo_cl>
    {
        /// <summary>
        /// CompareTo uses the bounds to test separation and uses the centers only to break ties
        /// between overlapping boxes.
        /// </summary>
        public float MinX { get; set; }
        public float MinY { get; set; }
        public float MaxX { get; set; }
        public float MaxY { get; set; }
        public float CenterX { get; set; }
        public float CenterY { get; set; }

        public bool IsVisited()
        {
            return m_iVisitTag == s_iVisitTag;
        }
        public void MarkVisited()
        {
            m_iVisitTag = s_iVisitTag;
        }
        public void ResetVisited()
        {
            m_iVisitTag = -1;
        }
        public static void ResetAllVisited()
        {
            // Every previously marked instance now holds a tag that differs from the new static
            // value, so all read as unvisited.
            s_iVisitTag++;
        }

        public bool IsRegistered()
        {
            return m_iRegisterTag == s_iRegisterTag;
        }
        public void Register()
        {
            m_iRegisterTag = s_iRegisterTag;
        }
        public void Unregister()
        {
            m_iRegisterTag = -1;
        }
        public static void UnregisterAll()
        {
            s_iRegisterTag++;
        }


        private long m_iVisitTag = -1;
        private long m_iRegisterTag = -1;
        private static long s_iVisitTag=-1;
        private static long s_iRegisterTag=-1;

        /// <summary>
        /// Each axis contributes +1 when this box lies wholly at or beyond the other's max, -1 when
        /// it lies wholly at or below the other's min, and 0 otherwise; the two values are summed.
        /// Example: this MinX 5 against other MaxX 4 gives +1, and this MaxY 2 against other MinY 3
        /// gives -1. The sum is 0 with nonzero parts, so 0 is returned and no edge is drawn.
        /// Because of &gt;=, touching edges count as separated.
        /// </summary>
        public int CompareTo(GraphNodeInfo_cl other)
        {
            //Two boxes overlap if they overlap on both the x-axis and the y-axis.
            //Two boxes overlap on the x-axis if Ax1 <= Bx2 and Ax2 >= Bx1.
            //Two boxes overlap on the y-axis if Ay1 <= By2 and Ay2 >= By1.
            int iCompareIfAInfrontOfB = 0;
            int iCompareIfAOnRightOfB = 0;
            if (MinX >= other.MaxX)
            {
                iCompareIfAInfrontOfB = 1;
            }
            else if (other.MinX >= MaxX)
            {
                iCompareIfAInfrontOfB = -1;
            }

            if (MinY >= other.MaxY)
            {
                iCompareIfAOnRightOfB = 1;
            }
            else if (other.MinY >= MaxY)
            {
                iCompareIfAOnRightOfB = -1;
            }

            int iResult = iCompareIfAInfrontOfB + iCompareIfAOnRightOfB;
            // Reached only when the boxes overlap on both axes. Diagonal separations that cancel
            // to 0 skip this branch and return 0. Example: centers (3,3) and (2,2.5) give
            // 1+0.5=1.5, so the result is 1.
            if (iResult == 0 && iCompareIfAInfrontOfB ==0 && iCompareIfAOnRightOfB==0)
            {
                //both compare 0 => A could be in front of B while A is not on the right of B OR
                //A could be on the right of B while A is not in front of B.
                //In this case use the center to compare.
                float fResult = CenterX - other.CenterX + CenterY - other.CenterY;
                return Math.Sign(fResult);
            }
            return iResult;
        }

        /// <summary>
        /// Set by Register and UpdateNode. ComputedSortedList compares a dirty box against all
        /// others, then clears the flag.
        /// </summary>
        public bool Dirty { get; set; }
        /// <summary>
        /// Written by VisitNode as the node's index in the sorted array.
        /// </summary>
        public int Rank { get; set; }
    }

    /***
     * K: FastAccessId to T
     * T: GraphInfo
     */

    public class RegistrationCell<K, T>
    {
        private Tuple<K, T, bool> info;

        public RegistrationCell(K k, T t)
        {
            info = new Tuple<K, T, bool>(k, t, true);
        }

        /// <summary>
        /// Set swaps the tuple inside the same cell object, so the cache arrays holding this cell
        /// see the new key and info without being rebuilt.
        /// </summary>
        public void Set(K k, T t)
        {
            info = new Tuple<K, T, bool>(k, t, true);
        }

        public K Item1 => info.Item1;
        public T Item2 => info.Item2;
    }
    
    public class FastDirectedAcyclicGraph_cl<K, T> where K : class, FastDirectedAcyclicGraph_cl<K, T>.FastAccessId where T : GraphNodeInfo_cl
    {
        /// <summary>
        /// Counts slots, including null ones left by Unregister, so it is not the number of live
        /// nodes; it returns to 0 after UnregisterAll.
        /// </summary>
        public int CurrentRegistrationCount => m_cNodeSet.Count;

        #region Accessor
        public interface FastAccessId
        {
            /// <summary>
            /// The key's slot in m_cNodeSet, with -1 meaning not registered. Register ignores keys
            /// whose id is not -1.
            /// </summary>
            int GraphAccessId { get; set; }
            bool DebugGraph { get; set; }
        }
        #endregion

        #region Register Graph

        public FastDirectedAcyclicGraph_cl()
        {
            InitRegistrationData();
        }

        /// <summary>
        /// Does nothing for a key that already has an id. Freed ids are reused, last freed first;
        /// otherwise the id is the current slot count. Either way the id equals the cell's index in
        /// m_cNodeSet, and the key starts with no edges.
        /// </summary>
        public void Register(K k, T t)
        {
            if (k.GraphAccessId == -1)
            {
                /** Use dispose id if possible */
                if (m_cDisposedIdList.Count() > 0)
                {
                    k.GraphAccessId = m_cDisposedIdList.Pop();
                    m_cNodeSet[k.GraphAccessId] = new RegistrationCell<K, T>(k, t);
                }
                else
                {
                    k.GraphAccessId = CurrentRegistrationCount;
                    m_cNodeSet.Add(new RegistrationCell<K, T>(k, t));
                }
                // The caches hold only live cells and their keys, in slot order. They are rebuilt
                // by a pass over all slots on every Register and Unregister.
                m_cNodeSetCache = m_cNodeSet.Where(x => x != null).ToArray();
                m_cKeyCache = Array.ConvertAll(m_cNodeSetCache, x => x.Item1);
                m_cConnectTo[k] = new HashSet<K>();
                m_cConnectFrom[k] = new HashSet<K>();
                m_cConnectFromCached[k] = new K[] { };
                t.Dirty = true;
                m_bDirty = true;
            }
        }

        /// <summary>
        /// Detaches the key from every neighbour's edge sets, frees its slot for reuse and sets its
        /// id back to -1. Its own edge entries are replaced with empty sets rather than removed, so
        /// later lookups by this key still find an entry.
        /// </summary>
        public void Unregister(K k)
        {
            if (k.GraphAccessId > -1)
            {
                m_bDirty = true;
                // Nulling the slot instead of removing it keeps every other key's id equal to its
                // index.
                m_cNodeSet[k.GraphAccessId] = null;
                foreach (var m in m_cConnectTo[k])
                {
                    m_cConnectFrom[m].Remove(k);
                }
                foreach (var m in m_cConnectFrom[k])
                {
                    m_cConnectTo[m].Remove(k);
                }
                m_cConnectTo.Remove(k);
                m_cConnectFrom.Remove(k);
                m_cConnectTo[k] = new HashSet<K>();
                m_cConnectFrom[k] = new HashSet<K>();
                m_cConnectFromCached[k] = new K[] { };
                m_cNodeSetCache = m_cNodeSet.Where(x => x != null).ToArray();
                m_cKeyCache = Array.ConvertAll(m_cNodeSetCache, x => x.Item1);
                m_cDisposedIdList.Push(k.GraphAccessId);
                k.GraphAccessId = -1;
            }
        }

        /// <summary>
        /// Creates empty storage. m_cSortedArray becomes null, so ComputedSortedList returns an
        /// empty list until the next dirty sort.
        /// </summary>
        private void InitRegistrationData()
        {
            m_cNodeSet = new List<RegistrationCell<K, T>>();
            m_cConnectTo = new Dictionary<K, HashSet<K>>();
            m_cConnectFrom = new Dictionary<K, HashSet<K>>();
            m_cConnectFromCached = new Dictionary<K, K[]>();
            m_cSortedArray = null;
            m_cNodeSetCache = m_cNodeSet.ToArray();
            m_cKeyCache = Array.ConvertAll(m_cNodeSetCache, x => x.Item1);
        }

        /// <summary>
        /// Resets every live key's id to -1 before the storage is discarded, so those keys can be
        /// registered again. The freed-id stack is cleared because slot numbering restarts at 0.
        /// </summary>
        public void UnregisterAll()
        {
            foreach (var m in m_cNodeSet)
            {
                if (m != null && m.Item1.GraphAccessId != -1)
                {
                    m.Item1.GraphAccessId = -1;
                }
            }
            m_cDisposedIdList.Clear();
            InitRegistrationData();
        }

        /// <summary>
        /// Stores the edge from a to b in both directions. Both keys must be registered, because
        /// the dictionary indexers throw on a missing key; the HashSets make a repeated edge
        /// harmless.
        /// </summary>
        public void Connect(K a, K b)
        {
            m_cConnectTo[a].Add(b);
            m_cConnectFrom[b].Add(a);
        }

        private List<RegistrationCell<K, T>> m_cNodeSet;

        private Dictionary<K, HashSet<K>> m_cConnectTo;
        private Dictionary<K, HashSet<K>> m_cConnectFrom;
        /// <summary>
        /// Array snapshots of m_cConnectFrom that VisitNode iterates. They are refreshed for all
        /// keys, but only during a dirty ComputedSortedList.
        /// </summary>
        private Dictionary<K, K[]> m_cConnectFromCached;

        /// <summary>
        /// Ids freed by Unregister, handed out again by Register in stack order.
        /// </summary>
        private Stack<int> m_cDisposedIdList = new Stack<int>();
        private RegistrationCell<K, T>[] m_cNodeSetCache;
        private K[] m_cKeyCache;

        public K[] KeyCache => m_cKeyCache;
        #endregion

        private K[] m_cSortedArray;
        protected bool m_bDirty = false;

        /// <summary>
        /// Next free index in m_cSortedArray during Sort. After Sort it equals the number of ranked
        /// nodes.
        /// </summary>
        private int currentRank = -1;

        /// <summary>
        /// For a registered key, drops all its edges and swaps in the new box info. It marks the
        /// node dirty so the next ComputedSortedList recomputes its edges against every other node;
        /// keys that are not registered are ignored.
        /// </summary>
        public void UpdateNode(K k, T t)
        {
            if (k.GraphAccessId > -1 && m_cNodeSet[k.GraphAccessId] != null)
            {
                foreach (var m in m_cConnectTo[k])
                {
                    m_cConnectFrom[m].Remove(k);
                }
                foreach (var m in m_cConnectFrom[k])
                {
                    m_cConnectTo[m].Remove(k);
                }
                m_cConnectTo[k].Clear();
                m_cConnectFrom[k].Clear();
                m_cNodeSet[k.GraphAccessId].Set(k, t);
                t.Dirty = true;
                m_bDirty = true;
            }
        }

        // k = [] or list to computedSortedList
        // Return a list
        public List<K> ComputedSortedList(List<K> k)
        {
            // The generation bump clears every earlier request, then each listed key's info is
            // marked as requested. Every listed key must be registered, since its id indexes
            // m_cNodeSet.
            GraphNodeInfo_cl.UnregisterAll();
            foreach (var m in k)
            {
                var t = m_cNodeSet[m.GraphAccessId].Item2;
                t.Register();
            }
            if (m_bDirty)
            {
                // Each dirty node is compared with every other live node, and an edge goes from
                // the smaller to the larger by CompareTo; 0 adds no edge. Pairs of clean nodes
                // keep their existing edges, while UpdateNode clears a node's edges whenever its
                // box changes. The cost is one full pass per dirty node.
                foreach (var k1 in m_cNodeSetCache)
                {
                    var e1 = k1.Item2;
                    if (e1.Dirty)
                    {
                        foreach (var k2 in m_cNodeSetCache)
                        {
                            if (k1 != k2)
                            {
                                var e2 = k2.Item2;
                                if (k1.Item1.DebugGraph && k2.Item1.DebugGraph)
                                {
                                    e2 = k2.Item2;
                                }
                                int iResult = e1.CompareTo(e2);
                                if (iResult < 0)
                                {
                                    Connect(k1.Item1, k2.Item1);
                                }
                                else if (iResult > 0)
                                {
                                    Connect(k2.Item1, k1.Item1);
                                }
                            }
                        }
                    }
                    e1.Dirty = false;
                }
                foreach (var k1 in m_cConnectFrom)
                {
                    m_cConnectFromCached[k1.Key] = k1.Value.ToArray();
                }
            }

            if (m_bDirty)
            {
                Sort();
            }
            m_bDirty = false;

            // The full order is filtered to the requested keys, keeping their relative order. An
            // empty request, or no sort having run yet, yields an empty list.
            List<K> km = m_cSortedArray?.Where(x => m_cNodeSet[x.GraphAccessId].Item2.IsRegistered()).ToList() ??
                new List<K>();
            return km;
        }

        private int visitNumFuncCall = -1;
        /// <summary>
        /// Depth-first topological sort: VisitNode places all of a node's predecessors before the
        /// node itself. Example: box A lies left of box B with overlapping y, so A.CompareTo(B) is
        /// -1 and an edge goes from A to B. B has no outgoing edge, so visiting B first visits A,
        /// giving A rank 0 and B rank 1.
        /// </summary>
        private void Sort()
        {
            // Sized by slot count, which includes freed slots; the Resize below trims it to the
            // number of nodes actually ranked.
            m_cSortedArray = new K[CurrentRegistrationCount];
            currentRank = 0;
            visitNumFuncCall = 0;
            GraphNodeInfo_cl.ResetAllVisited();
            foreach (var k in m_cNodeSetCache)
            {
                var t = k.Item2;
                // Only nodes with no outgoing edge start a walk. Other nodes are ranked when they
                // are reached as predecessors.
                if (m_cConnectTo[k.Item1].Count() == 0 && !t.IsVisited())
                {
                    VisitNode(k.Item1);
                }
            }

            System.Array.Resize(ref m_cSortedArray, currentRank);
        }
        /// <summary>
        /// Marks the node before recursing, so a node reached twice is ranked only once. Its rank
        /// is taken only after every predecessor has been ranked, and recursion depth grows with
        /// the longest predecessor chain.
        /// </summary>
        private void VisitNode(K node)
        {
            visitNumFuncCall++;
            var groupID = node.GraphAccessId;
            var group = m_cNodeSet[groupID].Item2;
            group.MarkVisited();
            foreach (var iDependency in m_cConnectFromCached[node])
            {
                var dependency = m_cNodeSet[iDependency.GraphAccessId].Item2;
                if (!dependency.IsVisited())
                {
                    VisitNode(iDependency);
                }
            }
            group.Rank = currentRank;
            m_cSortedArray[group.Rank] = node;
            currentRank++;
        }
    }
}
