/*
 * Holds a named template tree in which each node owns an ordered, name-keyed set of children and
 * may inherit from a base node. The base is either set directly through DeclaredBase or found by
 * searching the parent's base chain for a child with the same name. The Extended lookups walk that
 * chain, and nearer nodes hide farther ones. Children are attached through Add or Insert, which
 * reject empty and duplicate names before setting the parent link, and a rename rekeys the
 * parent's collection. Copy and Extract build new trees, while MergeWith and SortWith reshape this
 * node to match another one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Templates
{
    [System.Diagnostics.DebuggerDisplay("{Path}")]
    public abstract class TNode : System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<TNode>
    {
        /// <summary>
        /// Created on the first SetAnnotation; null means the node has no annotations.
        /// </summary>
        private Dictionary<string, object> annotations;

        /// <summary>
        /// Created on the first Add or Insert, so readers treat null as an empty child list.
        /// </summary>
        private NodeCollection nodes;

        public TNode()
            : this(TName.Empty, null)
        {
        }

        public TNode(TName name)
            : this(name, null)
        {
        }

        public TNode(params TNode[] nodes)
            : this(TName.Empty, nodes)
        {
        }

        /// <summary>
        /// Sets the name field directly, skipping ChangeName, because there is no parent yet to
        /// check for conflicts. Each given child goes through Add, so an empty or duplicate name
        /// throws TemplateException, and a null array adds nothing.
        /// </summary>
        public TNode(TName name, params TNode[] nodes)
        {
            this.name = name;

            if (nodes != null)
            {
                for (int i = 0; i < nodes.Length; i++)
                {
                    Add(nodes[i]);
                }
            }
        }

        /// <summary>
        /// Makes a deep copy: CopyNode clones this node's own fields, then each child is copied
        /// recursively and attached with Add, so the copy has its own parent links and no parent of
        /// its own.
        /// </summary>
        public TNode Copy()
        {
            TNode copy = CopyNode();

            if (nodes != null)
            {
                foreach (var value in nodes)
                {
                    copy.Add(value.Copy());
                }
            }

            return copy;
        }

        private TNode CopyNode()
        {
            // MemberwiseClone shares every field with the original, so the lines below reset the
            // ones that must not be shared: children, parent, annotation dictionary and event
            // subscriptions.
            TNode copy = (TNode)this.MemberwiseClone();

            copy.nodes = null;

            copy.parent = null;

            copy.annotations = this.annotations != null ? new Dictionary<string, object>(this.annotations) : null;

            copy.ReferenceChanged = null;

            copy.BaseChanged = null;

            // Clearing the field first makes the DeclaredBase setter see a change, so the copy
            // subscribes its own handlers to the base when hot reloading is on; assigning the
            // field alone would skip that.
            copy.declaredBase = null;

            copy.DeclaredBase = DeclaredBase;

            return copy;
        }

        /// <summary>
        /// The attribute that DeclaredType and ExtendedType read and write.
        /// </summary>
        public static readonly TName TypeName = TName.AttributeName("type");

        /// <summary>
        /// The attribute ExtractLayer reads to decide which layer a node belongs to.
        /// </summary>
        public static readonly TName LayerName = TName.AttributeName("layer");

        /// <summary>
        /// Name of this node.
        /// </summary>
        private TName name = TName.Empty;

        public TName Name
        {
            get
            {
                return name;
            }
            set
            {
                ChangeName(value);
            }
        }

        /// <summary>
        /// Throws TemplateException if a sibling already uses the new name, then rekeys the
        /// parent's collection so Node(newName) finds this node. Renaming to the current name does
        /// nothing.
        /// </summary>
        public void ChangeName(TName newName)
        {
            if (name != newName)
            {
                if (parent?.Node(newName) != null)
                {
                    throw new TemplateException(string.Format("Conflict with '{0}'", parent.Node(newName)));
                }

                var oldName = name;

                name = newName;

                parent?.OnChildNameChanged(this, oldName, newName);

                OnChanged();
            }
        }

        /// <summary>
        /// Concatenates the formatted names from the root down to this node and adds no separator,
        /// so any separator comes from TName.ToString.
        /// </summary>
        public string Path
        {
            get
            {
                if (parent != null)
                {
                    return parent.Path + Name.ToString(true, false);
                }
                else
                {
                    return Name.ToString(true, false);
                }
            }
        }

        /// <summary>
        /// An explicit DeclaredBase wins. Otherwise the base is implicit: the parent's base chain
        /// is searched, nearest first, for a child with this node's name. For example, if P has
        /// base Q and Q has a child x, then P's child x gets Q's x as its base. A root with no
        /// declared base has no base.
        /// </summary>
        public TNode Base
        {
            get
            {
                if (declaredBase != null)
                {
                    return declaredBase;
                }

                // Without a parent there is no chain to search.
                if (declaredBase == null && parent == null)
                {
                    return null;
                }

                // Each step reads Base again, so the search recurses both up through the parents
                // and along each base chain.
                for (var curr = parent.Base; curr != null; curr = curr.Base)
                {
                    var node = curr.Node(Name);
                    if (node != null)
                    {
                        return node;
                    }
                }

                return null;
            }
        }

        public TNode Root
        {
            get
            {
                TNode curr = this;
                while (curr.Parent != null)
                {
                    curr = curr.Parent;
                }
                return curr;
            }
        }

        public bool IsRoot
        {
            get
            {
                return Parent == null;
            }
        }

        private TNode declaredBase;

        /// <summary>
        /// The setter unhooks the handlers from the old base and hooks them to the new one, but
        /// only when TemplateManager.SupportsHotReloading is set. In either case OnBaseChanged then
        /// raises BaseChanged and calls OnChanged. Setting the same value does nothing.
        /// </summary>
        public TNode DeclaredBase
        {
            get { return declaredBase; }
            set
            {
                if (declaredBase != value)
                {
                    var oldDeclaredBase = declaredBase;

                    if (declaredBase != null &&
                        TemplateManager.SupportsHotReloading)
                    {
                        declaredBase.ReferenceChanged -= declaredBase_ReferenceChanged;
                        declaredBase.BaseChanged -= declaredBase_BaseChanged;
                    }

                    declaredBase = value;

                    if (declaredBase != null &&
                        TemplateManager.SupportsHotReloading)
                    {
                        declaredBase.ReferenceChanged += declaredBase_ReferenceChanged;
                        declaredBase.BaseChanged += declaredBase_BaseChanged;
                    }

                    OnBaseChanged(oldDeclaredBase, declaredBase);
                }
            }
        }

        /// <summary>
        /// When the base reports that it has been replaced, this node rebases onto the new
        /// reference. This goes through the setter, so the subscriptions are rewired too.
        /// </summary>
        void declaredBase_ReferenceChanged(TNode oldReference, TNode newReference)
        {
            DeclaredBase = newReference;
        }

        /// <summary>
        /// Passes a base change from further up the declared chain on to this node's own
        /// subscribers.
        /// </summary>
        private void declaredBase_BaseChanged(TNode oldReference, TNode newReference)
        {
            if (BaseChanged != null)
            {
                BaseChanged(oldReference, newReference);
            }
        }

        private TNode parent;

        /// <summary>
        /// Moves the node: it is removed from the old parent, then added to the new one through
        /// Add, which can throw on an empty or conflicting name. If Add throws, the node has
        /// already left its old parent. Setting null only detaches the node.
        /// </summary>
        public TNode Parent
        {
            get { return parent; }
            set
            {
                if (parent != value)
                {
                    if (parent != null)
                    {
                        parent.RemoveNode(this);
                    }

                    if (value != null)
                    {
                        value.Add(this);
                    }
                }
            }
        }

        public IEnumerable<TNode> Parents()
        {
            for (var node = this.Parent; node != null; node = node.Parent)
            {
                yield return node;
            }
        }

        public IEnumerable<TNode> ParentsAndSelf()
        {
            for (var node = this; node != null; node = node.Parent)
            {
                yield return node;
            }
        }

        public IEnumerable<TNode> BasesAndSelf()
        {
            yield return this;

            for (var node = this.Base; node != null; node = node.Base)
            {
                yield return node;
            }
        }

        /// <summary>
        /// Follows Base to the end of the chain and returns this node when it has no base.
        /// </summary>
        public TNode LastBase()
        {
            TNode node = this, next = this.Base;

            while (next != null)
            {
                node = next;

                next = node.Base;
            }

            return node;
        }

        /// <summary>
        /// Walks this node and its bases to the first one with an explicit DeclaredBase, and
        /// returns null if none has one.
        /// </summary>
        public TNode DeclaringBase()
        {
            TNode node = this;
            while (node != null && node.DeclaredBase == null)
            {
                node = node.Base;
            }

            return node;
        }

        /// <summary>
        /// Sets only the link. The collection side is handled by the callers: Add, Insert,
        /// RemoveNode and Clear.
        /// </summary>
        internal void SetParentInternal(TNode parent)
        {
            this.parent = parent;
        }

        public void RemoveSelf()
        {
            if (Parent != null)
            {
                Parent.RemoveNode(this);
            }
        }

        protected virtual void OnChanged()
        {
        }

        /// <summary>
        /// Raises BaseChanged before the OnChanged hook runs.
        /// </summary>
        protected virtual void OnBaseChanged(TNode oldReference, TNode newReference)
        {
            if (BaseChanged != null)
            {
                BaseChanged(oldReference, newReference);
            }

            OnChanged();
        }

        public IEnumerable<TNode> Nodes()
        {
            return nodes ?? Enumerable.Empty<TNode>();
        }

        /// <summary>
        /// Merges the children of the whole base chain into one dictionary keyed by name, so a name
        /// defined nearer this node replaces the inherited one. validNodes is a flag mask matched
        /// against each name's type.
        /// </summary>
        public IEnumerable<TNode> ExtendedNodes(TNameType validNodes = TNameType.All)
        {
            var dictionary = new Dictionary<TName, TNode>();
            CollectExtendedNodes(dictionary, validNodes);
            return dictionary.Values;
        }

        private void CollectExtendedNodes(Dictionary<TName, TNode> dictionary, TNameType nodeType)
        {
            // The base is collected before this node's own children, so this node's entries
            // overwrite the inherited entries with the same name.
            var baseTemplate = Base;
            if (baseTemplate != null)
            {
                baseTemplate.CollectExtendedNodes(dictionary, nodeType);
            }

            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    // A node is kept when its name type shares any bit with the mask.
                    if ((node.Name.Type & nodeType) != 0)
                    {
                        dictionary[node.Name] = node;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike ExtendedNodes, takes every name type and records only the names, not which level
        /// defined them.
        /// </summary>
        public HashSet<TName> ExtendedNodeNames()
        {
            var names = new HashSet<TName>();
            for (TNode curr = this; curr != null; curr = curr.Base)
            {
                if (curr.nodes != null)
                {
                    foreach (var node in curr.nodes)
                    {
                        names.Add(node.Name);
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// Searches direct children only; inherited children need ExtendedNode.
        /// </summary>
        public TNode Node(TName name)
        {
            if (nodes == null)
            {
                return null;
            }
            return nodes[name];
        }

        /// <summary>
        /// Checks this node first and then each base in turn, and returns the first match, so the
        /// nearest definition wins.
        /// </summary>
        public TNode ExtendedNode(TName name)
        {
            for (TNode curr = this; curr != null; curr = curr.Base)
            {
                var node = curr.Node(name);
                if (node != null)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Rejects an empty name and turns the collection's ArgumentException on a duplicate name
        /// into a TemplateException that names the existing node. The parent link is set only after
        /// the collection accepts the node. Add does not take the node out of a previous parent's
        /// collection; the Parent setter does that before calling Add.
        /// </summary>
        public virtual void Add(TNode node)
        {
            if (node.Name.IsEmpty)
            {
                throw new TemplateException("Empty name");
            }

            if (nodes == null)
            {
                nodes = new NodeCollection();
            }

            try
            {
                nodes.Add(node);
            }
            catch (ArgumentException)
            {
                throw new TemplateException(string.Format("Conflict with '{0}'", nodes[node.Name]));
            }

            node.SetParentInternal(this);
        }

        /// <summary>
        /// Makes the same checks as Add but places the node at a given position; DeclaredType uses
        /// it to put the type attribute first.
        /// </summary>
        private void Insert(int index, TNode node)
        {
            if (node.Name.IsEmpty)
            {
                throw new TemplateException("Empty name");
            }

            if (nodes == null)
            {
                nodes = new NodeCollection();
            }

            try
            {
                nodes.Insert(index, node);
            }
            catch (ArgumentException)
            {
                throw new TemplateException(string.Format("Conflict with '{0}'", nodes[node.Name]));
            }

            node.SetParentInternal(this);
        }

        /// <summary>
        /// Rebuilds the collection in the order of the rule's keys. OrderBy is stable, so nodes
        /// with equal keys keep their current order. The same nodes are reused, so parent links
        /// stay as they are.
        /// </summary>
        public void ReorderNodes(Func<TNode, int> rule)
        {
            if (nodes != null && nodes.Count > 1)
            {
                nodes = new NodeCollection(nodes.OrderBy(x => rule(x)));
            }
        }

        public int Count
        {
            get
            {
                if (nodes == null)
                {
                    return 0;
                }
                else
                {
                    return nodes.Count;
                }
            }
        }

        public bool HasName(TName name)
        {
            return Node(name) != null;
        }

        /// <summary>
        /// Null is ignored, which lets SetNode pass the result of Node(name) without checking it.
        /// The parent link is cleared even if the node is not in this collection.
        /// </summary>
        internal void RemoveNode(TNode node)
        {
            if (node == null)
            {
                return;
            }

            node.SetParentInternal(null);

            if (nodes != null)
            {
                nodes.Remove(node);
            }
        }

        public IEnumerable<TNode> Attributes()
        {
            return Nodes().Where(t => t.Name.Type == TNameType.Attribute);
        }

        public IEnumerable<TNode> ExtendedAttributes()
        {
            return ExtendedNodes(TNameType.Attribute);
        }

        public TNode Attribute(string name)
        {
            return Node(TName.AttributeName(name));
        }

        public TNode ExtendedAttribute(string name)
        {
            return ExtendedNode(TName.AttributeName(name));
        }

        /// <summary>
        /// Works on the type attribute of this node only. Setting null removes it; setting a value
        /// updates the existing node or inserts a new value node at position 0.
        /// </summary>
        public string DeclaredType
        {
            get
            {
                return TemplateExtensions.GetValue<string>(this.Node(TypeName), null);
            }
            set
            {
                var node = this.Node(TypeName);
                if (node != null)
                {
                    if (value == null)
                    {
                        RemoveNode(node);
                    }
                    else
                    {
                        TemplateExtensions.SetValue<string>(node, value);
                    }
                }
                else
                {
                    if (value != null)
                    {
                        Insert(0, new TValue(TypeName, value));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the same attribute, found along the base chain.
        /// </summary>
        public string ExtendedType
        {
            get
            {
                return TemplateExtensions.GetValue<string>(this.ExtendedNode(TypeName), null);
            }
        }

        /// <summary>
        /// Replaces any child with this name. The new node is renamed before Add, and if it still
        /// has a parent, the rename is checked against that parent's children.
        /// </summary>
        public void SetNode(TName name, TNode node)
        {
            RemoveNode(Node(name));

            if (node != null)
            {
                node.Name = name;
                Add(node);
            }
        }

        /// <summary>
        /// Returns null both for a missing key and when the node has no annotations.
        /// </summary>
        public object GetAnnotation(string name)
        {
            if (annotations == null)
            {
                return null;
            }

            object value;
            annotations.TryGetValue(name, out value);

            return value;
        }

        /// <summary>
        /// A null value removes the key, so a stored annotation is never null and HasAnnotation can
        /// test against null.
        /// </summary>
        public void SetAnnotation(string name, object value)
        {
            if (annotations == null)
            {
                annotations = new Dictionary<string, object>();
            }

            if (value == null)
            {
                annotations.Remove(name);
            }
            else
            {
                annotations[name] = value;
            }
        }

        public bool HasAnnotation(string name)
        {
            return GetAnnotation(name) != null;
        }

        /// <summary>
        /// Returns the first non-null value found on this node or along its bases.
        /// </summary>
        public object GetExtendedAnnotation(string name)
        {
            for (TNode curr = this; curr != null; curr = curr.Base)
            {
                var value = curr.GetAnnotation(name);
                if (value != null)
                {
                    return value;
                }
            }

            return null;
        }

        public bool HasExtendedAnnotation(string name)
        {
            return GetExtendedAnnotation(name) != null;
        }

        public string SourceName
        {
            get
            {
                return (string)GetAnnotation("SourceName");
            }
            set
            {
                SetAnnotation("SourceName", value);
            }
        }

        /// <summary>
        /// Stored as a boxed bool annotation and read as false when absent; setting false stores
        /// false rather than removing the key.
        /// </summary>
        public bool IsTaggedReference
        {
            get
            {
                if (HasAnnotation("TaggedReference") == false)
                {
                    return false;
                }
                else
                {
                    return (bool)GetAnnotation("TaggedReference");
                }
            }
            set
            {
                SetAnnotation("TaggedReference", value);
            }
        }

        /// <summary>
        /// Copies the other node's annotations over this node's; the values are assigned, not
        /// cloned. Children are then merged by name. A child missing here is added as a deep copy,
        /// a child of the same runtime type merges recursively, and a child of a different type is
        /// replaced by a copy. Children found only here are kept, and the argument's children are
        /// copied, never moved.
        /// </summary>
        public virtual void MergeWith(TNode node)
        {
            if (node.annotations != null)
            {
                foreach (var kv in node.annotations)
                {
                    SetAnnotation(kv.Key, kv.Value);
                }
            }

            if (node.nodes != null)
            {
                foreach (TNode child in node.nodes)
                {
                    TNode mergedChild = Node(child.Name);
                    if (mergedChild == null)
                    {
                        Add(child.Copy());
                    }
                    else if (mergedChild.GetType() == child.GetType())
                    {
                        mergedChild.MergeWith(child);
                    }
                    else
                    {
                        SetNode(child.Name, child.Copy());
                    }
                }
            }
        }

        /// <summary>
        /// Reorders the children to follow other's layout, then recurses into each child that has a
        /// matching name in other. Children are grouped by name type. Groups are ordered by where
        /// that type first appears in other; a type absent from other goes first for attributes,
        /// next for properties, and last for child nodes.
        /// </summary>
        public virtual void SortWith(TNode other)
        {
            var index = 0;

            // With nothing to align against, the order stays as it is and no recursion takes
            // place.
            if (nodes == null || other.nodes == null)
                return;

            // Names found in other get their position there (0 to m-1). This node's nodes then get
            // running indexes from m upward, so unmatched names sort after matched ones and keep
            // their original order. For example, if other holds attributes a and b and this node
            // holds c, b, a, the keys are c=2, b=1, a=0, giving a, b, c.
            var otherOrder = other.nodes.ToDictionary(n => n.Name, n => index++);
            var order = nodes.ToDictionary(n => n, n => index++);

            nodes = new NodeCollection(nodes.GroupBy(n => n.Name.Type)
                                            .OrderBy(g =>
                                            {
                                                // FindIndex gives the position of the first node of
                                                // this type in other.
                                                var i = other.nodes.FindIndex(n => n.Name.Type == g.Key);
                                                if (i == -1)
                                                {
                                                    if (g.Key == TNameType.Attribute)
                                                        i = -2;
                                                    if (g.Key == TNameType.Property)
                                                        i = -1;
                                                    if (g.Key == TNameType.Child)
                                                        i = other.nodes.Count;
                                                }
                                                return i;
                                            })
                                            .SelectMany(g =>
                                            {
                                                // Child groups keep their current order; only
                                                // attributes and properties are aligned by name.
                                                if (g.Key == TNameType.Child)
                                                    return g.AsEnumerable();
                                                else
                                                {
                                                    return g.OrderBy(n =>
                                                           {
                                                               int i;
                                                               if (!otherOrder.TryGetValue(n.Name, out i))
                                                                   i = order[n];
                                                               return i;
                                                           });
                                                }
                                            }));

            foreach (TNode child in nodes)
            {
                var otherChild = other.Node(child.Name);
                if (otherChild != null)
                {
                    child.SortWith(otherChild);
                }
            }
        }

        /// <summary>
        /// Copies out the nodes whose effective layer equals the requested layer. A node's layer is
        /// the nearest layer attribute on itself or on an ancestor in this tree. Having no
        /// attribute and the value "default" both mean the default layer, so asking for "default"
        /// is the same as asking for null.
        /// </summary>
        public TNode ExtractLayer(string layer)
        {
            if (layer == "default")
            {
                layer = null;
            }

            return Extract(n =>
            {
                // Walks ancestors with ParentsAndSelf and reads attributes with Node, so layer
                // attributes inherited from bases are not consulted.
                var nodeLayer = n.ParentsAndSelf().Select(p => TemplateExtensions.GetValue<string>(p.Node(LayerName), null)).FirstOrDefault(l => l != null);
                if (nodeLayer == "default")
                {
                    nodeLayer = null;
                }
                return nodeLayer == layer;
            });
        }

        /// <summary>
        /// Builds a new tree from the selected nodes plus the ancestors needed to reach them. A
        /// selected node becomes a shallow CopyNode copy. An unselected node with selected
        /// descendants becomes an empty TObject of the same name, without its annotations or base.
        /// Unselected children of a selected node are left out, and the result is null when nothing
        /// in the subtree is selected.
        /// </summary>
        public TNode Extract(Func<TNode, bool> selector)
        {
            TNode node = null;

            if (selector(this))
            {
                node = this.CopyNode();
            }

            if (nodes != null)
            {
                foreach (var child in this.nodes)
                {
                    var childNode = child.Extract(selector);
                    if (childNode != null)
                    {
                        if (node == null)
                        {
                            node = new TObject(this.Name);
                        }
                        node.Add(childNode);
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Returns all nodes below this one, depth-first and pre-order, without this node itself.
        /// </summary>
        public IEnumerable<TNode> Descendants()
        {
            if (nodes == null)
                return Enumerable.Empty<TNode>();

            return nodes.SelectMany(n => n.DescendantsAndSelf());
        }

        public IEnumerable<TNode> DescendantsAndSelf()
        {
            return new TNode[] { this }.Concat(Descendants());
        }

        /// <summary>
        /// Clears every child's parent link before emptying the collection; the collection object
        /// itself is kept.
        /// </summary>
        public void Clear()
        {
            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    node.SetParentInternal(null);
                }

                nodes.Clear();
            }
        }

        /// <summary>
        /// Nodes that declare this node as their base subscribe to this event, and they rebase onto
        /// the new reference it passes.
        /// </summary>
        public event Action<TNode, TNode> ReferenceChanged;

        internal void OnReferenceChanged(TNode oldReference, TNode newReference)
        {
            if (ReferenceChanged != null)
            {
                ReferenceChanged(oldReference, newReference);
            }
        }

        public event Action<TNode, TNode> BaseChanged;

        /// <summary>
        /// Keeps the collection's key in step with the child's new name. ChangeName calls it after
        /// updating the name field, and the collection exists because the child was added to it.
        /// </summary>
        private void OnChildNameChanged(TNode child, TName previousName, TName newName)
        {
            nodes.ChangeKey(previousName, newName);
        }

        /// <summary>
        /// Delegates path lookups and path writes to TemplatePath.
        /// </summary>
        public TNode Select(string path)
        {
            return TemplatePath.SelectNode(this, path);
        }

        public TNode Select(IEnumerable<TName> path)
        {
            return TemplatePath.SelectNode(this, path);
        }

        public T SelectValue<T>(string path, T defaultValue = default(T))
        {
            return TemplatePath.GetValue<T>(this, path, defaultValue);
        }

        public T SelectValue<T>(IEnumerable<TName> path, T defaultValue = default(T))
        {
            return TemplatePath.GetValue<T>(this, path, defaultValue);
        }

        public bool SetValueAt<T>(string path, T value)
        {
            return TemplatePath.SetValue<T>(this, path, value);
        }

        public bool SetValueAt<T>(IEnumerable<TName> path, T value)
        {
            return TemplatePath.SetValue<T>(this, path, value);
        }

        /// <summary>
        /// Enumerates the direct children; when there is no collection a shared empty enumerator is
        /// returned, so foreach needs no null check.
        /// </summary>
        public NodeCollection.Enumerator GetEnumerator()
        {
            if (nodes == null)
            {
                return NodeCollection.EmptyEnumerator;
            }
            return nodes.GetEnumerator();
        }

        IEnumerator<TNode> IEnumerable<TNode>.GetEnumerator()
        {
            return GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
