/*
 * TValue is the leaf node of a template tree: it stores one scalar and keeps a classification of
 * its CLR type in step with it. TemplatePath parses a path into TName segments and records where
 * each segment type last occurs, and where the first property occurs. Its accessors can then
 * return one segment or a slice of the path without rescanning. The static SelectNode,
 * SelectNodes, GetValue and SetValue walk a node tree one segment at a time through TNode.Node,
 * and the instance overloads run the same walk over the parsed segments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;

using Ixtarex.Util;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Diagnostics;

namespace Ixtarex.Templates
{
    /// <summary>
    /// Holds one scalar value together with a cached TValueType that consumers can check without
    /// inspecting the object.
    /// </summary>
    [DebuggerDisplay("{Path}={Value}")]
    public class TValue : TNode
    {
        object value;
        /// <summary>
        /// Set together with value by the Value setter and by MergeWith.
        /// </summary>
        TValueType valueType;

        public TValue(TName name, object value) : base(name)
        {
            Value = value;
        }

        public TValue(object value)
        {
            Value = value;
        }

        public object Value
        {
            get
            {
                return value;
            }
            set
            {
                // Assigning a value equal to the current one does nothing, so neither the stored
                // reference nor valueType changes. Strings pass through MoreReflection.Intern
                // before they are stored.
                if (!Object.Equals(this.value, value))
                {
                    if (value is string)
                    {
                        this.value = MoreReflection.Intern((string)value);
                    }
                    else
                    {
                        this.value = value;
                    }

                    // Classified from the incoming argument.
                    this.valueType = GetValueType(value);
                }
            }
        }

        public TValueType ValueType
        {
            get { return valueType; }
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. For example, long gives Integer,
        /// decimal gives Float, any enum gives Enum, and char or Guid give Unknown; null gives
        /// Null.
        /// </summary>
        TValueType GetValueType(object v)
        {
            if (v == null)
                return TValueType.Null;

            Type type = v.GetType();

            if (IsInteger(type))
                return TValueType.Integer;

            if (IsFloat(type))
                return TValueType.Float;

            if (IsBool(type))
                return TValueType.Bool;

            if (IsString(type))
                return TValueType.String;

            if (IsDateTime(type))
                return TValueType.DateTime;

            if (v is Enum)
                return TValueType.Enum;

            return TValueType.Unknown;
        }

        public static bool IsInteger(Type type)
        {
            return (type == typeof(int)
                || type == typeof(long)
                || type == typeof(short)
                || type == typeof(uint)
                || type == typeof(ulong)
                || type == typeof(ushort)
                || type == typeof(sbyte)
                || type == typeof(byte))
                ;
        }

        public static bool IsString(Type type)
        {
            return type == typeof(string);
        }

        public static bool IsDateTime(Type type)
        {
            return type == typeof(DateTime);
        }

        public static bool IsBool(Type type)
        {
            return type == typeof(bool);
        }

        public static bool IsFloat(Type type)
        {
            return type == typeof(float)
                || type == typeof(double)
                || type == typeof(decimal);
        }

        /// <summary>
        /// Covers the five scalar checks but not enums, although GetValueType classifies enum
        /// instances as Enum.
        /// </summary>
        public static bool IsValue(Type type)
        {
            return IsBool(type) || IsString(type) || IsInteger(type) || IsFloat(type) || IsDateTime(type)
                ;
        }

        /// <summary>
        /// The string cast uses Convert.ToString with the current culture, and a null value gives
        /// an empty string. The int and float casts use the invariant culture.
        /// </summary>
        public static explicit operator string(TValue v)
        {
            return Convert.ToString(v.value);
        }

        public static explicit operator int(TValue v)
        {
            // For example, a TValue holding "42" casts to 42, and one holding 2.5 casts to 2,
            // because Convert rounds halves to even.
            return Convert.ToInt32(v.value, CultureInfo.InvariantCulture);
        }
        
        public static explicit operator bool(TValue v)
        {
            // Numbers convert as nonzero is true; strings must read "True" or "False", ignoring
            // case.
            return Convert.ToBoolean(v.value);
        }

        public static explicit operator float(TValue v)
        {
            return Convert.ToSingle(v.value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The node must be a TValue, or the cast throws. The value and type are copied directly,
        /// bypassing the setter's equality check and interning, and then the base merge runs.
        /// </summary>
        public override void MergeWith(TNode node)
        {
            TValue value = (TValue)node;

            this.valueType = value.valueType;
            this.value = value.value;

            base.MergeWith(node);
        }
    }

    /// <summary>
    /// A parsed template path that gives quick access to the last segment of each segment type, and
    /// to the path up to it.
    /// </summary>
    public class TemplatePath : IEnumerable<TName>
    {
        List<TName> segments;

        // Various indexes for fast retrieval of a singular segment
        int objectIndex = -1;
        /// <summary>
        /// -1 means the path has no segment of that type.
        /// </summary>
        int propertyIndex = -1;
        /// <summary>
        /// Only properties track both their first and their last occurrence; the other types track
        /// only the last.
        /// </summary>
        int firstPropertyIndex = -1;
        int attributeIndex = -1;
        int componentIndex = -1;
        int templateIndex = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplatePath"/> class.
        /// </summary>
        /// <param name="path">Absolute or relative path of a template.</param>
        public TemplatePath(string path)
        {
            // Path keeps the string exactly as given, while the segments come from parsing it.
            this.Path = path;
            Parse(TName.ParsePath(path, TNameType.Property));
        }

        /// <summary>
        /// Parse must run first, because BuildPath reads the segments it fills.
        /// </summary>
        public TemplatePath(IEnumerable<TName> path)
        {
            this.Parse(path);
            this.Path = TName.BuildPath(segments);
        }

        /// <summary>
        /// Fills every index in one pass. For example, [Child a, Property b, Property c, Attribute
        /// d] gives objectIndex 0, firstPropertyIndex 1, propertyIndex 2 and attributeIndex 3,
        /// while componentIndex and templateIndex stay -1. Segment types not listed in the switch
        /// set no index.
        /// </summary>
        void Parse(IEnumerable<TName> path)
        {
            segments = path.ToList();

            for (int i = 0; i < segments.Count; i++)
            {
                TName s = segments[i];

                switch (s.Type)
                {
                    case TNameType.Property:
                        if (firstPropertyIndex == -1)
                            firstPropertyIndex = i;

                        propertyIndex = i;
                        break;
                    case TNameType.Type:
                        componentIndex = i;
                        break;
                    case TNameType.Attribute:
                        attributeIndex = i;
                        break;
                    case TNameType.Child:
                        objectIndex = i;
                        break;
                    case TNameType.Template:
                        templateIndex = i;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the the absolute template path.
        /// </summary>
        /// <value>The path.</value>
        public string Path { get; private set; }

        /// <summary>
        /// Gets the last attribute of the path.
        /// </summary>
        /// <value>The name of the attribute.</value>
        public TName Attribute
        {
            get
            {
                return this.attributeIndex == -1 ? TName.Empty : this.segments[attributeIndex];
            }
        }

        /// <summary>
        /// Gets the name of each attribute of the path.
        /// </summary>
        /// <value>The name of the attribute.</value>
        public IEnumerable<TName> AttributePath
        {
            get
            {
                // Prefix accessors yield segments 0 through the stored index, inclusive. With the
                // example above this yields a, b, c, d; with index -1 it yields nothing.
                return YieldSegmentsUntil(attributeIndex);
            }
        }

        /// <summary>
        /// Gets the name of the last property of the template path.
        /// </summary>
        /// <value>The property.</value>
        public TName Property
        {
            get
            {
                return this.propertyIndex == -1 ? TName.Empty : this.segments[propertyIndex];
            }
        }

        /// <summary>
        /// Gets the name of each property of the path.
        /// </summary>
        /// <value>The property path.</value>
        public IEnumerable<TName> Properties
        {
            get
            {
                // With the example above this yields b and c; it yields nothing when the path has
                // no property.
                return this.firstPropertyIndex == -1 ? Enumerable.Empty<TName>() : YieldSegmentsRange(firstPropertyIndex, propertyIndex);
            }
        }

        /// <summary>
        /// Gets the name of the path up until the last property.
        /// </summary>
        /// <value>The property path.</value>
        public IEnumerable<TName> PropertyPath
        {
            get
            {
                return YieldSegmentsUntil(propertyIndex);
            }
        }

        /// <summary>
        /// Gets all segments between and inclusive of the first and last property.
        /// </summary>
        /// <value>The property segments.</value>
        public IEnumerable<TName> PropertySegments
        {
            get
            {
                return YieldSegmentsRange(firstPropertyIndex, propertyIndex);
            }
        }

        /// <summary>
        /// Gets the last object of hte path.
        /// </summary>
        /// <value>The name of the object.</value>
        public TName Object
        {
            get
            {
                return this.objectIndex == -1 ? TName.Empty : this.segments[objectIndex];
            }
        }

        /// <summary>
        /// Gets the name of each object of the path.
        /// </summary>
        /// <value>The path.</value>
        public IEnumerable<TName> ObjectPath
        {
            get
            {
                return YieldSegmentsUntil(objectIndex);
            }
        }

        /// <summary>
        /// Gets the component type specified (if any).
        /// </summary>
        /// <value>The name of the template component.</value>
        public TName Component
        {
            get
            {
                return this.componentIndex == -1 ? TName.Empty : this.segments[componentIndex];
            }
        }

        /// <summary>
        /// Gets the path until the first component is specified (if any).
        /// </summary>
        /// <value>The component path.</value>
        public IEnumerable<TName> ComponentPath
        {
            get
            {
                return YieldSegmentsUntil(componentIndex);
            }
        }

        /// <summary>
        /// Gets the number of nodes specified from the last object set until a namespaced component (if any) is specified.
        /// </summary>
        /// <value>The component segments.</value>
        public IEnumerable<TName> ComponentSegments
        {
            get
            {
                // Starts just after the last child segment, or at 0 when there is none. For
                // example, [Child a, Property b, Type t] yields b and t.
                return YieldSegmentsRange(objectIndex + 1, componentIndex);
            }
        }

        /// <summary>
        /// Gets the template reference of the path (if any).
        /// </summary>
        /// <value>The template reference.</value>
        public TName TemplateReference
        {
            get
            {
                return this.templateIndex == -1 ? TName.Empty : this.segments[templateIndex];
            }
        }

        /// <summary>
        /// The path until the template reference (if any).
        /// </summary>
        /// <value>The template reference path.</value>
        public IEnumerable<TName> TemplateReferencePath
        {
            get
            {
                return YieldSegmentsUntil(templateIndex);
            }
        }

        public TNode SelectNode(TNode root)
        {
            return SelectNode(root, this.segments);
        }

        public static TNode SelectNode(TNode root, string path)
        {
            return SelectNode(root, TName.ParsePath(path, TNameType.Property));
        }

        /// <summary>
        /// Each step calls Node on the node reached so far. The walk returns the final node, or
        /// null at the first step that finds nothing. An empty path returns null, not root.
        /// </summary>
        public static TNode SelectNode(TNode root, IEnumerable<TName> path)
        {
            TNode node = null;

            foreach (TName step in path)
            {
                node = GetNextNode(root, step);
                root = node;

                if (node == null)
                    break;
            }

            return node;
        }

        public IEnumerable<TNode> SelectNodes(TNode root, bool includeRoot = false)
        {
            return SelectNodes(root, this.segments, includeRoot);
        }

        public static IEnumerable<TNode> SelectNodes(TNode root, string path, bool includeRoot = false)
        {
            return SelectNodes(root, TName.ParsePath(path, TNameType.Property), includeRoot);
        }

        /// <summary>
        /// Runs lazily. If any step fails, nothing is yielded at all, even for nodes found earlier.
        /// With includeRoot, the original root is yielded first.
        /// </summary>
        public static IEnumerable<TNode> SelectNodes(TNode root, IEnumerable<TName> path, bool includeRoot = false)
        {
            // Nodes are collected before anything is yielded. With an empty path, only root is
            // yielded, and only when includeRoot is set.
            TNode previous = null, start = root;
            List<TNode> nodes = new List<TNode>();

            foreach (TName step in path)
            {
                previous = GetNextNode(root, step);
                root = previous;

                if (previous == null)
                    yield break;

                nodes.Add(previous);
            }

            if (includeRoot)
                yield return start;

            foreach (TNode node in nodes)
                yield return node;
        }

        /// <summary>
        /// Returns true only when the path ends at a TValue. A missing node, or one that is not a
        /// value, returns false and changes nothing.
        /// </summary>
        public static bool SetValue<T>(TNode root, IEnumerable<TName> path, T value)
        {
            if (SelectNode(root, path) is TValue valueNode)
            {
                valueNode.SetValue<T>(value);
                return true;
            }

            return false;
        }

        public static bool SetValue<T>(TNode root, string path, T value)
        {
            return SetValue<T>(root, TName.ParsePath(path, TNameType.Property), value);
        }

        public static bool SetValue<T>(TNode root, TName name, T value)
        {
            // Yield wraps the single name into a one-step path.
            return SetValue<T>(root, Yield(name), value);
        }

        public bool SetValue<T>(TNode root, T value)
        {
            return SetValue<T>(root, this.segments, value);
        }

        public static T GetValue<T>(TNode root, IEnumerable<TName> path, T defaultValue = default(T))
        {
            // Returns defaultValue when the path misses or ends at a node that is not a value.
            return SelectNode(root, path) is TValue valueNode ? valueNode.GetValue(defaultValue) : defaultValue;
        }

        public static T GetValue<T>(TNode root, string path, T defaultValue = default(T))
        {
            return GetValue<T>(root, TName.ParsePath(path, TNameType.Property), defaultValue);
        }

        public static T GetValue<T>(TNode root, TName name, T defaultValue = default(T))
        {
            return GetValue<T>(root, Yield(name), defaultValue);
        }

        public T GetValue<T>(TNode root, T defaultValue = default(T))
        {
            return GetValue<T>(root, this.segments, defaultValue);
        }

        static TNode GetNextNode(TNode rootNode, TName pathSegment)
        {
            // The null-conditional call lets a walk past a missing node return null instead of
            // throwing.
            return rootNode?.Node(pathSegment);
        }

        public IEnumerator<TName> GetEnumerator()
        {
            return ((IEnumerable<TName>)this.segments).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<TName>)this.segments).GetEnumerator();
        }

        IEnumerable<TName> YieldSegmentsRange(int startIndex, int endIndex)
        {
            // The range is inclusive at both ends, and an endIndex below startIndex yields
            // nothing.
            for (int i = startIndex; i <= endIndex; i++)
            {
                yield return this.segments[i];
            }
        }

        IEnumerable<TName> YieldSegmentsUntil(int endIndex)
        {
            return YieldSegmentsRange(0, endIndex);
        }

        static IEnumerable<T> Yield<T>(T o)
        {
            yield return o;
        }

        public override string ToString()
        {
            // Returns the path as given to the string constructor, or as rebuilt by BuildPath.
            return this.Path;
        }
    }
}
