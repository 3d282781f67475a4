/*
 * Keeps child nodes keyed by name in a dictionary that is created only on the first Add, so every
 * read path treats a null dictionary as empty. Enumeration yields the dictionary values through a
 * struct enumerator. Insert and Remove rebuild the order by copying the values, clearing the
 * dictionary and re-adding them, and FindIndex counts positions in that enumeration order. Names
 * must be unique, because Dictionary.Add throws on a duplicate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Templates
{
	public class NodeCollection : IEnumerable<TNode>
	{
		#region IEnumerable
		/// <summary>
		/// Returned for a collection that has never had a node added, so enumeration ends at the
		/// first MoveNext.
		/// </summary>
		public static readonly Enumerator EmptyEnumerator = new Enumerator(new Dictionary<TName, TNode>().GetEnumerator());

		[Serializable]
		public struct Enumerator : IEnumerator<TNode>
		{
			private Dictionary<TName, TNode>.Enumerator e;
			internal Enumerator (Dictionary<TName, TNode>.Enumerator e)
			{
				this.e = e;
			}

			public void Dispose ()
			{
				
			}

			public bool MoveNext ()
			{
				return e.MoveNext();
			}

			public TNode Current
			{
				get
				{
					return e.Current.Value;
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}

			void IEnumerator.Reset ()
			{
				((IEnumerator) e).Reset();
			}
		}
		#endregion

		private Dictionary<TName, TNode> nodes;

		public NodeCollection ()
		{
			nodes = null;
		}

		public NodeCollection(IEnumerable<TNode> nodes)
		{
			this.nodes = nodes.ToDictionary(n => n.Name);
		}
		
		public void Add(TNode node)
		{
			if(nodes == null)
			{
				nodes = new Dictionary<TName, TNode>();
			}
			nodes.Add(node.Name, node);
		}

		public void Insert(int index, TNode node)
		{
			int count = Count;
			if(index < 0 || index > count)
			{
				throw new ArgumentOutOfRangeException();
			}
			// Appending goes through Add, which also creates the dictionary; any smaller valid
			// index implies a non-empty dictionary.
			if(index == count)
			{
				Add(node);
				return;
			}

			TNode[] tempNodes = new TNode[nodes.Count];
			nodes.Values.CopyTo(tempNodes, 0);
			nodes.Clear();
			
			int i = 0;
			// For example, inserting x at index 1 into a, b, c re-adds a, then x, b, c.
			foreach(TNode n in tempNodes)
			{
				if(i == index)
				{
					nodes.Add(node.Name, node);
				}

				nodes.Add(n.Name, n);
				i++;
			}
		}

		public TNode this[TName name]
		{
			get
			{
				if(nodes == null)
				{
					return null;
				}
				TNode node;
				// TryGetValue leaves node null when the name is absent, so a missing name yields
				// null rather than throwing.
				nodes.TryGetValue(name, out node);
				return node;
			}
		}

		public void Remove(TNode node)
		{
			if(nodes == null)
			{
				return;
			}
			TNode[] tempNodes = new TNode[nodes.Count];
			nodes.Values.CopyTo(tempNodes, 0);
			nodes.Clear();
			
			foreach(TNode n in tempNodes)
			{
				// Matching is by reference, so a different node that shares the name stays in the
				// collection.
				if(!ReferenceEquals(node, n))
				{
					nodes.Add(n.Name, n);
				}
			}
		}

		public void Clear()
		{
			if(nodes == null)
			{
				return;
			}
			nodes.Clear();
		}

		public void ChangeKey(TName oldKey, TName newKey)
		{
			if(nodes == null)
			{
				return;
			}
			// A missing oldKey throws here, and a newKey that is already present throws on Add
			// after oldKey has been removed.
			TNode node = nodes[oldKey];
			nodes.Remove(oldKey);
			nodes.Add(newKey, node);
		}

		/// <summary>
		/// Position, in enumeration order, of the first node that matches, or -1.
		/// </summary>
		public int FindIndex(Predicate<TNode> match)
		{
			int i = 0;
			foreach(TNode node in this)
			{
				if(match(node))
				{
					return i;
				}
				i++;
			}
			return -1;
		}

		public Enumerator GetEnumerator()
		{
			if(nodes == null)
			{
				return EmptyEnumerator;
			}
			return new Enumerator(nodes.GetEnumerator());
		}

		IEnumerator<TNode> IEnumerable<TNode>.GetEnumerator ()
		{
			return nodes != null ? new Enumerator(nodes.GetEnumerator()) : EmptyEnumerator;
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return nodes != null ? new Enumerator(nodes.GetEnumerator()) : EmptyEnumerator;
		}

		public int Count
		{
			get
			{
				return nodes != null ? nodes.Count : 0;
			}
		}
	}
}
