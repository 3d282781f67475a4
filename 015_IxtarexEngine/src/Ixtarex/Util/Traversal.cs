/*
 * Walks trees or graphs, given as root nodes plus a child function, and every overload funnels
 * into the one iterator Visit. The overloads differ in three ways: one root or many, an explicit
 * child function or ITraversable Children, and whether they project (TraverseSelect), flatten
 * projected sequences (TraverseSelectMany), filter (TraverseWhere) or count (TraverseCount).
 * Results are lazy: nothing runs until enumeration, and each enumeration starts a fresh walk with
 * empty state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Util
{
    public class Traversal
    {
        public static IEnumerable<TResult> TraverseSelect<TNode, TResult>(IEnumerable<TNode> nodes, Func<TNode, IEnumerable<TNode>> children, Func<TNode, TResult> selector, bool allowNull = false)
        {
            // The predicate is always true, so every non-null node is projected; allowNull decides
            // whether null projections are yielded.
            return Visit(nodes, children, x => true, selector, allowNull);
        }

        public static IEnumerable<TResult> TraverseSelect<TNode, TResult>(TNode root, Func<TNode, IEnumerable<TNode>> children, Func<TNode, TResult> selector, bool allowNull = false)
        {
            return TraverseSelect(MoreLinq.Yield(root), children, selector, allowNull);
        }

        public static IEnumerable<TResult> TraverseSelect<TNode, TResult>(TNode root, Func<TNode, TResult> selector, bool allowNull = false) where TNode : ITraversable<TNode>
        {
            return TraverseSelect(root, x => x.Children, selector, allowNull);
        }

        public static IEnumerable<TResult> TraverseSelect<TNode, TResult>(IEnumerable<TNode> roots, Func<TNode, TResult> selector, bool allowNull = false) where TNode : ITraversable<TNode>
        {
            return TraverseSelect(roots, x => x.Children, selector, allowNull);
        }

        public static IEnumerable<TResult> TraverseSelectMany<TNode, TResult>(TNode root, Func<TNode, IEnumerable<TNode>> children, Func<TNode, IEnumerable<TResult>> selector, bool allowNull = false)
        {
            // SelectMany flattens the per-node sequences in traversal order.
            return TraverseSelect(root, children, selector, allowNull).SelectMany(x => x);
        }

        public static IEnumerable<TResult> TraverseSelectMany<TNode, TResult>(TNode root, Func<TNode, IEnumerable<TResult>> selector, bool allowNull = false) where TNode : ITraversable<TNode>
        {
            return TraverseSelect(root, x => x.Children, selector, allowNull).SelectMany(x => x);
        }

        public static IEnumerable<TResult> TraverseSelectMany<TNode, TResult>(IEnumerable<TNode> nodes, Func<TNode, IEnumerable<TNode>> children, Func<TNode, IEnumerable<TResult>> selector, bool allowNull = false)
        {
            return TraverseSelect(nodes, children, selector, allowNull).SelectMany(x => x);
        }

        public static IEnumerable<TResult> TraverseSelectMany<TNode, TResult>(IEnumerable<TNode> nodes, Func<TNode, IEnumerable<TResult>> selector, bool allowNull = false) where TNode : ITraversable<TNode>
        {
            return TraverseSelect(nodes, x => x.Children, selector, allowNull).SelectMany(x => x);
        }

        public static IEnumerable<T> Traverse<T>(IEnumerable<T> nodes, Func<T, IEnumerable<T>> childSelector)
        {
            // Passes allowNull true, but with the identity selector and null nodes skipped, this
            // still yields just the non-null nodes.
            return TraverseSelect(nodes, childSelector, x => x, true);
        }

        public static IEnumerable<TNode> Traverse<TNode>(IEnumerable<TNode> nodes) where TNode : ITraversable<TNode>
        {
            return Traverse(nodes, n => n.Children);
        }

        public static IEnumerable<T> Traverse<T>(T root, Func<T, IEnumerable<T>> childSelector)
        {
            return TraverseSelect(root, childSelector, x => x, true);
        }

        public static IEnumerable<TNode> Traverse<TNode>(TNode root) where TNode : ITraversable<TNode>
        {
            return Traverse(root, x => x.Children);
        }

        public static int TraverseCount<TNode>(IEnumerable<TNode> nodes, Func<TNode, IEnumerable<TNode>> childSelector)
        {
            // Counts by enumerating the whole traversal.
            return Traverse(nodes, childSelector).Count();
        }

        public static int TraverseCount<TNode>(IEnumerable<TNode> nodes) where TNode : ITraversable<TNode>
        {
            return Traverse(nodes, node => node.Children).Count();
        }

        public static int TraverseCount<TNode>(TNode root, Func<TNode, IEnumerable<TNode>> childSelector)
        {
            return Traverse(root, childSelector).Count();
        }

        public static int TraverseCount<TNode>(TNode root) where TNode : ITraversable<TNode>
        {
            return Traverse(root, x => x.Children).Count();
        }

        public static IEnumerable<TNode> TraverseWhere<TNode>(IEnumerable<TNode> nodes, Func<TNode, IEnumerable<TNode>> children, Func<TNode, bool> predicate)
        {
            // Yields the nodes that pass the predicate. The predicate does not prune: children of
            // rejected nodes are still visited.
            return Visit(nodes, children, predicate, x => x, false);
        }

        public static IEnumerable<TNode> TraverseWhere<TNode>(IEnumerable<TNode> nodes, Func<TNode, bool> predicate) where TNode : ITraversable<TNode>
        {
            return Visit(nodes, node => node.Children, predicate, x => x, false);
        }

        public static IEnumerable<TNode> TraverseWhere<TNode>(TNode node, Func<TNode, IEnumerable<TNode>> children, Func<TNode, bool> predicate)
        {
            return Visit(MoreLinq.Yield(node), children, predicate, x => x, false);
        }

        public static IEnumerable<TNode> TraverseWhere<TNode>(TNode node, Func<TNode, bool> predicate) where TNode : ITraversable<TNode>
        {
            return Visit(MoreLinq.Yield(node), cur => cur.Children, predicate, x => x, false);
        }

        /// <summary>
        /// Depth-first pre-order walk using an explicit stack instead of recursion. Each root in
        /// nodes is walked fully before the next one. The visited set is shared across roots, so a
        /// node already reached from an earlier root is not pushed again as a child.
        /// </summary>
        public static IEnumerable<TResult> Visit<TNode, TResult>(IEnumerable<TNode> nodes, Func<TNode, IEnumerable<TNode>> children, Func<TNode, bool> predicate, Func<TNode, TResult> selector, bool allowNull = false)
        {
            HashSet<TNode> visited = new HashSet<TNode>();
            Stack<TNode> toVisit = new Stack<TNode>();

            foreach (var node in nodes)
            {
                toVisit.Push(node);
                while (toVisit.Count > 0)
                {
                    TNode current = toVisit.Pop();
                    // Null nodes, whether roots or children, are skipped: their children are not
                    // requested and they produce no result.
                    if (current != null)
                    {
                        // visited uses TNode's default equality comparer, so nodes that compare
                        // equal are treated as one node.
                        visited.Add(current);
                        // Children are requested before the predicate and selector run on current.
                        // They are pushed in enumeration order and popped last-first, so for root
                        // A with children [B, C] the yield order is A, then C's subtree, then B's
                        // subtree.
                        foreach (var child in children(current))
                        {
                            // Skipping children that were already popped keeps a cycle back to a
                            // visited node from looping forever.
                            if (!visited.Contains(child))
                            {
                                toVisit.Push(child);
                            }
                        }

                        if (predicate(current))
                        {
                            var result = selector(current);
                            // Null results are dropped unless allowNull is true.
                            if (result != null || allowNull)
                            {
                                yield return result;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a sequence holding just the one item.
        /// </summary>
        [Obsolete("Use the Yield linq extension (from MoreLinq) instead.")]
        public static IEnumerable<T> Yield<T>(T item)
        {
            yield return item;
        }
    }
}
