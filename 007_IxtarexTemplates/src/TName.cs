namespace Ixtarex.Templates
{
    using Ixtarex.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///     Represents a template name.
    ///     <para><see cref="TName">TName</see> values can be constructed implicitly from strings,
    ///         so it's possible to write class J : <see cref="TObject">TObject</see>,
    ///         IEnumerable&lt;KeyValuePair&lt;<see cref="TName">TName</see>,
    ///         <see cref="TObject">TObject</see>&gt;&gt; { ... } </para>
    ///     <para>To avoid accidental misinterpretation of <see cref="TObject">TObject</see> names, its indexer only takes TName parameters,
    ///         therefore gets versatile toolbox for name access in various situations.</para>
    /// </summary>
    public struct TName : IEquatable<TName>
    {
        #region Construction
        /// <summary>
        /// Implicit name conversion from strings.
        /// </summary>
        /// <param name="s">The string to convert.</param>
        /// <returns>Constructed <see cref="TName">TName</see>.</returns>
        public static implicit operator TName(string s)
        {
            // Null or "" gives Empty; any other text is parsed with Property as the default type,
            // so "/a" becomes a Child name and "a" a Property name.
            return string.IsNullOrEmpty(s) ? Empty : Parse(s, TNameType.Property);
        }

        /// <summary>
        /// Constructs a new instance of <see cref="TName">TName</see> from string and name type.
        /// </summary>
        /// <param name="name">The name of the struct.</param>
        /// <param name="type">The type of the new name.</param>
        public TName(string name, TNameType type)
        {
            // Only Property, Index, Type and Attribute names are interned. Child and Template
            // names are stored as given, which does not affect equality because comparison uses
            // string ==.
            this.name = (type == TNameType.Property || type == TNameType.Index || type == TNameType.Type || type == TNameType.Attribute) ? MoreReflection.Intern(name) : name;
            this.type = type;
        }

        /// <summary>
        /// Constructs a new <see cref="TName">TName</see> of type <see cref="TNameType.Property">Property</see>.
        /// </summary>
        /// <param name="name">The name of the new <see cref="TName">TName</see>.</param>
        /// <returns>The created <see cref="TName">TName</see>.</returns>
        public static TName PropertyName(string name)
        {
            return new TName(name, TNameType.Property);
        }

        /// <summary>
        /// Constructs a new <see cref="TName">TName</see> of type <see cref="TNameType.Child">Child</see>.
        /// </summary>
        /// <param name="name">The name of the new <see cref="TName">TName</see>.</param>
        /// <returns>The created <see cref="TName">TName</see>.</returns>
        public static TName ChildName(string name)
        {
            return new TName(name, TNameType.Child);
        }

        /// <summary>
        /// Constructs a new <see cref="TName">TName</see> of type <see cref="TNameType.Attribute">Attribute</see>.
        /// </summary>
        /// <param name="name">The name of the new <see cref="TName">TName</see>.</param>
        /// <returns>The created <see cref="TName">TName</see>.</returns>
        public static TName AttributeName(string name)
        {
            return new TName(name, TNameType.Attribute);
        }

        /// <summary>
        /// Constructs a new <see cref="TName">TName</see> of type <see cref="TNameType.Index">Index</see>.
        /// </summary>
        /// <param name="name">The name of the new <see cref="TName">TName</see>.</param>
        /// <returns>The created <see cref="TName">TName</see>.</returns>
        public static TName IndexName(string name)
        {
            return new TName(name, TNameType.Index);
        }

        /// <summary>
        /// Constructs a new <see cref="TName">TName</see> of type <see cref="TNameType.Template">Template</see>.
        /// </summary>
        /// <param name="name">The name of the new <see cref="TName">TName</see>.</param>
        /// <returns>The created <see cref="TName">TName</see>.</returns>
        public static TName TemplateName(string name)
        {
            return new TName(name, TNameType.Template);
        }

        /// <summary>
        /// Constructs a new <see cref="TName">TName</see> of type <see cref="TNameType.Type">Type</see>.
        /// </summary>
        /// <param name="name">The name of the new <see cref="TName">TName</see>.</param>
        /// <returns>The created <see cref="TName">TName</see>.</returns>
        public static TName TypeName(string name)
        {
            return new TName(name, TNameType.Type);
        }
        #endregion

        #region Parsing
        /// <summary>
        /// Returns the <see cref="TName">TName</see> that has no type or name.
        /// </summary>
        public static TName Empty
        {
            get
            {
                // Empty has a null name and type None, which is exactly what IsEmpty checks for.
                return new TName(null, TNameType.None);
            }
        }

        /// <summary>
        /// Parses a name and returns the corresponding <see cref="TName">TName</see>.
        /// </summary>
        /// <param name="name">The <see cref="TName">TName</see> in textual form.</param>
        /// <param name="defaultType">The default type of the parsed name (when <see cref="TNameType.None">None</see> is not explicitly specified).</param>
        /// <returns>The parsed <see cref="TName">TName</see> from the textual name.</returns>
        public static TName Parse(string name, TNameType defaultType = TNameType.Property)
        {
            var parser = new TemplateNameParser(name);
            var result = TName.Empty;
            result = parser.ParseName();
            // A parsed name without a qualifier takes defaultType. Empty results keep None, so an
            // empty name never gains a type.
            if (result.Type == TNameType.None && !result.IsEmpty)
            {
                result = new TName(result.Name, defaultType);
            }

            return result;
        }

        /// <summary>
        /// Parses the text and returns the corresponding <see cref="TName">TName</see>.
        /// </summary>
        /// <param name="name">The name in textual form.</param>
        /// <param name="result">The parsed <see cref="TName">TName</see>.</param>
        /// <param name="defaultType">The default type of the parsed name (when <see cref="TNameType.None">None</see> is not explicitly specified).</param>
        /// <returns><code>true</code> if the name is successfully parsed; otherwise <code>false</code>.</returns>
        public static bool TryParse(string name, out TName result, TNameType defaultType = TNameType.Property)
        {
            var parser = new TemplateNameParser(name);

            result = TName.Empty;
            // The parser overwrites result; the earlier assignment only satisfies the out rule
            // when parsing fails.
            if (parser.TryParseName(out result))
            {
                if (result.Type == TNameType.None && !result.IsEmpty)
                {
                    result = new TName(result.Name, defaultType);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses the path and returns the corresponding <see cref="TName">TName</see> collection.
        /// </summary>
        /// <param name="path">The path in textual form.</param>
        /// <param name="defaultType">The default type of the parsed path parts (when <see cref="TNameType.None">None</see> is not explicitly specified).</param>
        /// <returns>The parsed <see cref="TName">TName</see> collection from the textual path.</returns>
        public static IEnumerable<TName> ParsePath(string path, TNameType defaultType = TNameType.Property)
        {
            var parser = new TemplateNameParser(path);
            // The query is deferred, so the default-type mapping runs each time the sequence is
            // enumerated.
            return (from n in parser.ParsePath() let type = (n.Type == TNameType.None ? defaultType : n.Type) select new TName(n.Name, type));
        }

        /// <summary>
        /// Parses the path and returns the corresponding <see cref="TName">TName</see> collection.
        /// </summary>
        /// <param name="path">The path in textual form.</param>
        /// <param name="result">The parsed <see cref="TName">TName</see> collection.</param>
        /// <param name="defaultType">The default type of the parsed path parts (when <see cref="TNameType.None">None</see> is not explicitly specified).</param>
        /// <returns><code>true</code> if the path is successfully parsed; otherwise <code>false</code>.</returns>
        public static bool TryParsePath(string path, out IEnumerable<TName> result, TNameType defaultType = TNameType.Property)
        {
            var parser = new TemplateNameParser(path);
            if (parser.TryParsePath(out result))
            {
                // result is replaced by a deferred projection over the parser's output, with
                // unqualified parts mapped to defaultType.
                result = from n in result let type = (n.Type == TNameType.None ? defaultType : n.Type) select new TName(n.Name, type);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Must stay the inverse of QualifierToType. Index maps only to the opening bracket because
        /// ToString writes index brackets itself.
        /// </summary>
        private static string TypeToQualifier(TNameType type)
        {
            if (type == TNameType.Child) return "/";
            if (type == TNameType.Property) return ".";
            if (type == TNameType.Attribute) return "@";
            if (type == TNameType.Index) return "[";
            if (type == TNameType.Template) return "$";
            if (type == TNameType.Type) return ":";
            return "";
        }

        private static TNameType QualifierToType(string qualifier)
        {
            if (qualifier == "/") return TNameType.Child;
            if (qualifier == ".") return TNameType.Property;
            if (qualifier == "@") return TNameType.Attribute;
            if (qualifier == "[") return TNameType.Index;
            if (qualifier == "$") return TNameType.Template;
            if (qualifier == ":") return TNameType.Type;

            // Any unknown qualifier maps to None.
            return TNameType.None;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the name part of the <see cref="TName">TName</see>.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Checks if a given string needs escaping.
        /// </summary>
        /// <param name="name">A string to check.</param>
        /// <returns>If the string needs to be escaped.</returns>
        public static bool NeedsEscaping(string name)
        {
            // Null or empty needs escaping, so such a name is written as quotes with nothing
            // inside.
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }

            // Example: "_a1#b" is written bare, while "1a" (leading digit) or "a-b" (hyphen) must
            // be quoted.
            return !(
                (char.IsLetter(name[0]) || name[0] == '_') &&
                name.Skip(1).All(c => char.IsLetterOrDigit(c) || c == '_' || c == '#') // # is used for template name parts containing path
            );
        }

        /// <summary>
        /// Returns the type part of the <see cref="TName">TName</see>.
        /// </summary>
        /// <value>The type.</value>
        public TNameType Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Textual representation of the <see cref="TName">TName</see> (see Ixtarex.Templates.TName.ToString(System.Boolean,System.Boolean)).
        /// Only property names are converted to string as they would be written to the file.
        /// </summary>
        /// <returns>The <see cref="System.String"/> that represents the current <see cref="TName">TName</see>.</returns>
        public override string ToString()
        {
            return ToString(false, false);
        }

        /// <summary>
        /// Checks if <see cref="TName">TName</see> is not initialized or is empty.
        /// </summary>
        /// <value><code>true</code> if the name has not been initialized; <code>false</code> otherwise.</value>
        public bool IsEmpty
        {
            // A null or "" name counts as empty only with type None; a typed name with no text is
            // not empty.
            get { return string.IsNullOrEmpty(name) && type == TNameType.None; }
        }

        /// <summary>
        /// Textual representation of the <see cref="TName">TName</see>.
        /// </summary>
        /// <param name="forceQualified">Always qualify the name, even if it doesn't have to be (for example <see cref="TNameType.Property">Property</see> names).</param>
        /// <param name="forceEscaped">Escapes the name even if it doesn't have to be.</param>
        /// <returns>The <see cref="System.String"/> that represents the current <see cref="TName">TName</see>.</returns>
        public string ToString(bool forceQualified = false, bool forceEscaped = false)
        {
            // Null prints as "<empty>" for display, whereas "" prints as nothing.
            if (name == null)
            {
                return "<empty>";
            }

            if (name == "")
            {
                return "";
            }

            // Only Property names may omit their qualifier; every other type is always prefixed.
            var qualified = forceQualified || (type != TNameType.Property);
            var esc = forceEscaped || NeedsEscaping(name);
            if (type == TNameType.Index)
            {
                if (esc)
                {
                    // Single quotes are doubled inside quoted names, e.g. index it's becomes
                    // ['it''s'] and index 0 becomes ['0'] because of the leading digit.
                    return "[\'" + name.Replace("'", "''") + "']";
                }
                else
                {
                    return "[" + name + "]";
                }
            }
            else if (qualified)
            {
                var qualifier = TypeToQualifier(type);
                if (esc)
                {
                    return qualifier + "'" + name.Replace("'", "''") + "'";
                }
                else
                {
                    return qualifier + name;
                }
            }
            else
            {
                // Example: Property "a b" prints as 'a b', and plain "ab" prints as ab.
                return esc ? "'" + name.Replace("'", "''") + "'" : name;
            }
        }
        #endregion

        #region Comparisons and hash code
        /// <summary>
        /// Determines whether the specified <see cref="TName">TName</see>s are equal.
        /// </summary>
        /// <param name="a">First <see cref="TName">TName</see>.</param>
        /// <param name="b">Second <see cref="TName">TName</see>.</param>
        /// <returns><code>true</code> if the objects are equal; <code>false</code> otherwise.</returns>
        public static bool operator ==(TName a, TName b)
        {
            // Type and name must both match; strings are compared by value, so interning is not
            // needed for equality.
            return a.type == b.type && a.name == b.name;
        }

        /// <summary>
        /// Determines whether the specified <see cref="TName">TName</see>s are not equal.
        /// </summary>
        /// <param name="a">First <see cref="TName">TName</see>.</param>
        /// <param name="b">Second <see cref="TName">TName</see>.</param>
        /// <returns><code>true</code> if the objects are not equal; <code>false</code> otherwise.</returns>
        public static bool operator !=(TName a, TName b)
        {
            return a.type != b.type || a.name != b.name;
        }

        /// <summary>
        /// Gets the hash code for this <see cref="TName">TName</see> instance.
        /// </summary>
        /// <returns>The calculated hash code.</returns>
        public override int GetHashCode()
        {
            // Combines the same two fields that Equals compares, so equal names always hash alike.
            var hash = 17;
            hash = hash * 23 + type.GetHashCode();
            hash = hash * 23 + (name?.GetHashCode() ?? 0);
            return hash;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object. </param>
        /// <returns>
        /// <code>true</code> if the specified object  is equal to the current object; otherwise, <code>false</code>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is TName))
            {
                return false;
            }

            return Equals((TName)obj);
        }

        /// <summary>
        /// Determines whether the specified <see cref="TName">TName</see> is equal to the current <see cref="TName">TName</see>.
        /// </summary>
        /// <param name="other">The other <see cref="TName">TName</see>.</param>
        /// <returns>
        ///   <code>true</code> if the specified <see cref="TName">TName</see> is equal to the current <see cref="TName">TName</see>; otherwise, <code>false</code>.
        /// </returns>
        public bool Equals(TName other)
        {
            return type == other.type && name == other.name;
        }
        #endregion

        #region Path building
        /// <summary>
        /// Builds a path from a collection of <see cref="TName">TName</see> objects. If any name uses the
        /// <see cref="TNameType.Template">Template</see> symbol, it must be used at the start of the sequence.
        /// </summary>
        /// <param name="names">The names.</param>
        /// <returns>The path as a string.</returns>
        public static string BuildPath(IEnumerable<TName> names)
        {
            // ToString(true) forces qualifiers, so Property parts get a dot. Example: Child a,
            // Property b, Index x gives "/a.b[x]"; an empty sequence gives "".
            return names.Aggregate("", (a, b) => a + b.ToString(true));
        }
        #endregion

        private TNameType type;

        private string name;
    }

    /// <summary>
    /// Denotes template name types.
    /// </summary>
    [Flags]
    public enum TNameType
    {
        /// <summary>
        /// No type.
        /// </summary>
        None = 0,

        /// <summary>
        /// Child of another <see cref="TObject">TObject</see>, written as /Name.
        /// </summary>
        Child = 1,

        /// <summary>
        /// Property of another <see cref="TObject">TObject</see>, written as .Name or Name (qualifier is optional).
        /// </summary>
        Property = 2,

        /// <summary>
        /// An attribute of <see cref="TObject">TObject</see>, can be used when searching for and decorating nodes in XML templates, written as @Name.
        /// </summary>
        Attribute = 4,

        /// <summary>
        /// Sets node's collection index if it is ITCollection. Can be written either as [index] or ['name'] or [index:'name'].
        /// </summary>
        Index = 8,

        /// <summary>
        /// Name of the template the node came from (only in combined templates), written as $Name.
        /// </summary>
        Template = 16,

        /// <summary>
        /// Sets node's type name, which will be written out as "type" / #type, written as :Name.
        /// </summary>
        Type = 32,

        /// <summary>
        /// The names other callers give these types: a searched scene node or a component is a child,
        /// a root template carries a template name, and a default name has no type of its own.
        /// </summary>
        Search = Child,
        Component = Child,
        Root = Template,
        Default = None,

        /// <summary>
        /// A link to another object by its path; no reader produces it.
        /// </summary>
        Link = 64,

        /// <summary>
        /// The types of nodes that are converted into instance content: children, properties and indexes.
        /// </summary>
        Extended = Child | Property | Index,

        /// <summary>
        /// Every type.
        /// </summary>
        All = Child | Property | Attribute | Index | Template | Type
    }
}
