using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Collections.Concurrent;
using Ixtarex.Aspects;
using System.Collections;

namespace Ixtarex.Util
{
    /// <summary>
    /// Names one field, property or provider-supplied value, optionally linked through Parent into
    /// a dotted path such as position.X. The head of the chain (Parent == null) is the Root and
    /// holds the instance that path reads start from.
    /// </summary>
    [DebuggerDisplay("{FullName}")]
    public class PropertyReference
    {
        private string name;
        private MemberInfo memberInfo;
        private int fastToken;

        private object instance;
        private object index;
        private PropertyReference parent;

        // A Reference has a bunch of parameters now,
        // first off, we have the memberInfo.  If this
        // is null, it might be because we are using
        // a PropertyProvider, and the instance object
        // passed to the constructor is the provider.
        // For that, we have the name.  PR.IsProvided
        // is used to determine the difference.

        // In both cases, we enable attribute lookup
        // so you can get metadata about the property, based on
        // its attributes.

        // For providers, this is a little bit different,
        // since it has its own metadata system.  GetAttributes
        // works regardless, but there some of the helper, accessor
        // functions need to branch to work properly.

        // For providers, we call the provider for get and sets.
        // For all else we use fast accessors if available.
        #region Setters and Getters

        public static object GetLocalValue(object instance, string name)
        {
            // Goes through the shared per-type cache, which resolves with the default binding
            // flags and stores no instance, so the object is always passed in explicitly.
            return GetCachedReference(instance.GetType(), name).GetLocalValue(instance);
        }

        public static void SetLocalValue(object instance, string name, object value)
        {
            GetCachedReference(instance.GetType(), name).SetLocalValue(instance, value);
        }

        public object GetValue()
        {
            // Uses the instance stored on the Root, so a chain built from a Type alone reads from
            // null unless an instance is given.
            return GetValue(Root.Instance);
        }

        public object GetValue(object rootInstance)
        {
            // Each call overwrites the stored instance of every link with the value just read from
            // its parent, so Instance afterwards reflects the last read.
            if (!IsResolved)
                throw new InvalidOperationException("Property reference not resolved");
            // If this property is a sub-property
            // then we need to first resolve its parent
            // first, take that value, reassign it to our instance
            // then fluff through like usual.  By doing this
            // means each Property in the chain needs to be resolved.
            if(Parent != null && Parent.IsResolved)
                instance = Parent.GetValue(rootInstance);

            // We can dynamically change the instance that is being read or written to.
            // (Useful for when you have a root Class thats reused)
            // Or can specify this at the root Property when you first start the chain
            if (Parent == null)
                instance = rootInstance;
            return GetLocalValue();
        }

        public void SetValue(object value)
        {
            SetValue(Root.Instance, value);
        }

        public void SetValue(object rootInstance, object value)
        {
            if (!IsResolved)
                throw new InvalidOperationException("Property reference not resolved");

            // If this property is a sub-property
            // then we need to first resolve its parent
            // first, take that value, reassign it to our instance
            // then fluff through like usual.  By doing this
            // means each Property in the chain needs to 
            // be resolved.
            if (Parent != null && Parent.IsResolved)
            {
                // The parent's value is re-read on every set, walking up to the root first.
                instance = Parent.GetValue(rootInstance);

                // set the child object (most of the time, will be a reference anyway)
                if (Instance != null)
                    SetLocalValue(value);

                // at end of propert chain, set reassign value of parent 
                if (MoreReflection.IsValueType(Parent.PropertyType))
                    Parent.SetValue(rootInstance, Instance);
            }
            else
            {
                // A root link, or one whose parent is unresolved, writes straight into
                // rootInstance.
                SetLocalValue(rootInstance, value);
            }
        }

        // Only gets or sets on this PropertyRef and its instance
        // doesn't bother with children or parents.
        public object GetLocalValue()
        {
            return GetLocalValue(Instance);
        }

        public object GetLocalValue(object instance)
        {
            var ip = instance as IPropertyProvider;
            // Order is provider, then fast accessor, then reflected property, then field.
            if (IsProvided)
            {
                return ip.GetPropertyValue(Name);
            }
            // The fast path needs both a token and an instance that implements IFastAccess; any
            // other instance falls through to reflection.
            if (fastToken != 0 && instance is IFastAccess)
            {
                return GetFastValue(fastToken, (IFastAccess)instance);
            }
            if (PropertyInfo != null)
            {
                // Only indexed references carry an Index; it goes to reflection as a one-element
                // argument array.
                return GetProperty(PropertyInfo, instance, Index == null ? null : new[] { Index });
            }
            if (FieldInfo != null)
            {
                return GetField(FieldInfo, instance);
            }
            throw new InvalidOperationException("Property reference not resolved");
        }

        /// <summary>
        /// Gets the values for all of the given instances from the PropertyReference.
        /// </summary>
        public object[] GetLocalValues(IEnumerable<object> instances)
        {
            // Any exception from any instance yields an empty array rather than partial results,
            // so a failure looks the same to callers as empty input.
            try
            {
                return instances.Select(i => GetLocalValue(i)).ToArray();
            }
            catch (Exception e)
            {
                Log.Error("Exception occured while getting value", exception: e);
                return Array.Empty<object>();
            }
        }

        /// <summary>
        /// Gets the locally shared value of all the instance's properties.  If they are not
        /// locally shared, then return false with a null return value.
        /// </summary>
        public bool GetLocalValue(IEnumerable<object> instances, out object returnValue)
        {
            var values = GetLocalValues(instances);

            // Empty input, or a read that failed, gives false with a null value.
            if (values.Length == 0)
            {
                returnValue = null;
                return false;
            }

            var testValue = values[0];

            returnValue = testValue;

            // Each value is compared to the first with Equals, and nulls only match nulls.
            // returnValue holds the first value even when false is returned: {1, 1, 2} gives 1 and
            // false.
            return values.All(v => (v == null && testValue == null) || (v != null && v.Equals(testValue)));
        }

        public void SetLocalValue(object value)
        {
            SetLocalValue(Instance, value);
        }

        public void SetLocalValue(object instance, object value)
        {
            var ip = instance as IPropertyProvider;
            if (IsProvided)
            {
                ip.SetPropertyValue(Name, value);
            }
            else if (!IsResolved)
            {
                // Unlike the getters, an unresolved set only logs a warning and leaves the target
                // unchanged.
                Log.AddEntry(Logs.LogLevel.Warning, "Property reference: " + Name + " not resolved");
            }
            else if (fastToken != 0 && instance != null)
            {
                // The fast setter receives the raw object, so null for a value, enum or primitive
                // type and values of the wrong type are rejected here, before it runs.
                if(value == null) 
                { 
                    if(Nullable.GetUnderlyingType(this.PropertyType) == null && (MoreReflection.IsValueType(this.PropertyType) || MoreReflection.IsEnum(this.PropertyType) || MoreReflection.IsPrimitive(this.PropertyType)))
                    {
                        throw new ArgumentNullException("value");
                    }
                }

                if (value != null && !PropertyType.IsInstanceOfType(value))
                {
                    throw new InvalidOperationException("Value is not type compatible with target accessor");
                }
                SetFastValue(fastToken, (IFastAccess)instance, value);
            }
            else if (PropertyInfo != null)
            {
                // Index is passed the same way as in the getter, so indexed properties are set at
                // that index.
                SetProperty(PropertyInfo, instance, value, Index == null ? null : new[] { Index });
            }
            else if (FieldInfo != null)
            {
                SetField(FieldInfo, instance, value);
            }
        }

        private static void SetProperty(PropertyInfo property, object instance, object value, object[] indexArray)
        {
            property.SetValue(instance, value, indexArray);
        }

        private static object GetProperty(PropertyInfo property, object instance, object[] indexArray)
        {
            return property.GetValue(instance, indexArray);
        }


        private static void SetField(FieldInfo field, object instance, object value)
        {
            field.SetValue(instance, value);
        }

        private static object GetField(FieldInfo field, object instance)
        {
            return field.GetValue(instance);
        }

        private static object GetFastValue(int fastToken, IFastAccess instance)
        {
            return FastAccess.GetFastValue(instance, fastToken);
        }

        private static void SetFastValue(int fastToken, IFastAccess instance, object value)
        {
            FastAccess.SetFastValue(instance, fastToken, value);
        }


        #endregion

        //Attribute retrieval
        #region Attributes

        public IEnumerable<Attribute> GetAttributes(Type type, bool inherit = true)
        {
            // Member attributes win over provider metadata. Provider attributes are filtered by
            // assignability, so subclasses of the asked type match too. An unresolved reference
            // gives an empty sequence.
            if (!typeof(Attribute).IsAssignableFrom(type))
                throw new ArgumentException($"Type '{type.Name}' is not an Attribute.", "type");
            if (PropertyInfo != null)
                return MoreReflection.GetCachedAttributes(PropertyInfo, type, inherit);
            if (FieldInfo != null)
                return MoreReflection.GetCachedAttributes(FieldInfo, type, inherit);
            if (IsProvided)
                return PropertyProvider.GetPropertyAttributes(Name).Where(x => type.IsAssignableFrom(x.GetType()));
            return Enumerable.Empty<Attribute>();
        }

        public IEnumerable<T> GetAttributes<T>(bool inherit = true) where T : Attribute
        {
            return GetAttributes(typeof(T), inherit).Cast<T>();
        }

        #endregion

        // Access to very common attrib codes
        #region Common Attribute codes

        // A property is "Browsable" if a browsable attribute is placed on it, or
        // its property type
        // and it has a public getter on it.
        public bool Browsable
        {
            // A property-level BrowsableAttribute overrides one on the property's type: type false
            // plus property true counts as browsable. The result needs a readable member (public,
            // or any getter when marked browsable), no unbrowsable mark, and either a browsable
            // mark or a public setter. A public read-only property with no attribute is therefore
            // not browsable.
            get
            {
                BrowsableAttribute propertyAttr = null;
                BrowsableAttribute typeAttr = null;
                if (IsProvided)
                {
                    propertyAttr = PropertyProvider.GetPropertyAttributes(Name).OfType<BrowsableAttribute>().SingleOrDefault();
                    typeAttr = (BrowsableAttribute)MoreReflection.GetCachedAttributes(PropertyProvider.GetPropertyType(Name), typeof(BrowsableAttribute), true).SingleOrDefault();
                }
                else
                {
                    // An unresolved member, or one with no type, is never browsable.
                    if (MemberInfo == null || PropertyType == null)
                        return false;
                    propertyAttr = (BrowsableAttribute)MoreReflection.GetCachedAttributes(MemberInfo, typeof(BrowsableAttribute), true).SingleOrDefault();
                    typeAttr = (BrowsableAttribute)MoreReflection.GetCachedAttributes(PropertyType, typeof(BrowsableAttribute), true).SingleOrDefault();
                }
                var typeBrowsableYes = typeAttr != null && typeAttr.Browsable;
                var typeBrowsableNo = typeAttr != null && !typeAttr.Browsable;
                var propertyBrowsableYes = propertyAttr != null && propertyAttr.Browsable;
                var propertyBrowsableNo = propertyAttr != null && !propertyAttr.Browsable;

                var browsable = (typeBrowsableYes && !propertyBrowsableNo) || propertyBrowsableYes;
                var unBrowsable = (typeBrowsableNo && !propertyBrowsableYes ) || propertyBrowsableNo;

                return (CanPublicRead || (CanRead && browsable)) && !unBrowsable && (browsable || (CanPublicWrite));
            }
        }

        /// <summary>
        /// Creates a copy of the property, including a fresh copy of the parent chain
        /// </summary>
        public static PropertyReference Copy(PropertyReference property)
        {
            if (property == null)
                return null;

            return new PropertyReference(property);
        }

        /// <summary>
        /// Creates a copy of the property but with the new instance.  Uses a fresh copy of the parent chain.
        /// </summary>
        public PropertyReference WithInstance(object instance)
        {
            var copy = Copy(this);
            // The instance is placed on the Root because the argument-free GetValue and SetValue
            // read Root.Instance.
            copy.Root.instance = instance;
            return copy;
        }

        public PropertyReference AttachToRoot(PropertyReference root)
        {
            // The result is a copy of this reference with a copy of root hung above the top of its
            // chain, so this reference becomes the leaf.
            return new PropertyReference(this, root);
        }


        /// <summary>
        /// Copies this propert and returns the copy with the parent chain cleared ( alias for new PropertyReference(this, null) )
        /// </summary>
        public PropertyReference DetatchParent()
        {
            return new PropertyReference(this) { parent = null };
        }

        #endregion

        // Easy constructors and multi-constructors for building chains
        #region Constructors
        /// <summary>
        /// Gets a property reference by type and name
        /// </summary>
        public static PropertyReference FromName(Type type, string name)
        {
            return GetCachedReference(type, name);
        }

        /// <summary>
        /// Gets a property reference by type and enumerable of names
        /// in the case that it is a deep/complex property.  i.e. "position.X"
        /// is equal to the enumerable { "position", "X" }
        /// </summary>
        public static PropertyReference FromNames(object root, IEnumerable<string> names)
        {
            // names must hold at least one entry; First throws on an empty sequence. Any segment
            // that fails to resolve makes the whole result null.
            var rootChain = new PropertyReference(root, names.First());

            if (!rootChain.IsResolved)
                return null;
            
            foreach (var name in names.Skip(1))
            {
                // Later segments resolve against the declared type of the previous segment, not
                // the runtime type of its value, so members that exist only on a subclass are not
                // found.
                var chain = new PropertyReference(rootChain.PropertyType, name);

                if (!chain.IsResolved)
                    return null;

                rootChain = chain.AttachToRoot(rootChain);
            }

            return rootChain;

        }

        /// <summary>
        /// Gets a property reference by type and enumerable of names
        /// in the case that it is a deep/complex property.  i.e. "position.X"
        /// is equal to the enumerable { "position", "X" }
        /// </summary>
        public static PropertyReference FromNames(Type rootType, IEnumerable<string> names)
        {

            // With only a Type, the Root holds no instance, so reads need the rootInstance
            // overloads.
            var rootChain = new PropertyReference(rootType, names.First());

            if (!rootChain.IsResolved)
                return null;

            foreach (var name in names.Skip(1))
            {
                var chain = new PropertyReference(rootChain.PropertyType, name);

                if (!chain.IsResolved)
                    return null;

                rootChain = chain.AttachToRoot(rootChain);
            }

            return rootChain;

        }

        /// <summary>
        /// Establishes a Reference based on a copy of another.
        /// </summary>
        private PropertyReference(PropertyReference property, PropertyReference root = null)
        {
            // Instance and index objects are shared with the source, while each parent link is a
            // new object. The Name setter interns the string.
            this.memberInfo = property.MemberInfo;
            this.instance = property.Instance;
            this.index = property.Index;
            this.Name = property.Name;
            this.fastToken = property.fastToken;

            if (property.Parent != null)
            {
                parent = new PropertyReference(property.Parent);
            }

            if (root != null)
            {
                // root is attached above the top of this copy's chain, not directly above this
                // link.
                Root.parent = new PropertyReference(root);
            }

        }


        /// <summary>
        /// Private property, gets generated on construction of another property, signifies
        /// where it came from and acts as a chain or LL.
        /// </summary>
        public PropertyReference(object instance, MemberInfo memberInfo, object index = null, PropertyReference parent = null)
            : this(instance?.GetType(), memberInfo, index, parent)
        {
            this.instance = instance;
        }

        /// <summary>
        /// Private property, gets generated on construction of another property, signifies
        /// where it came from and acts as a chain or LL.
        /// </summary>
        public PropertyReference(Type type, MemberInfo memberInfo, object index = null, PropertyReference parent = null)
        {
            this.memberInfo = memberInfo;
            // memberInfo must not be null, since its Name is read before any null check.
            this.name = memberInfo.Name;
            this.index = index;
            if (memberInfo != null && type != null)
            {
                fastToken = FastAccess.GetFastToken(type, memberInfo);
                // A token whose low 24 bits are zero carries no accessor. It is stored as 0 so
                // that IsFast and every fastToken != 0 test mean the same thing.
                if ((fastToken & 0x00FFFFFF) == 0)
                {
                    // faster member accessor not available
                    fastToken = 0;
                }
            }

            if (parent != null)
            {
                // The parent is copied, so later changes to the caller's chain do not reach this
                // one.
                this.parent = new PropertyReference(parent);
            }

        }

        /// <summary>
        /// Most generic and vital constructor for property reference,
        /// not commonly used outside of the class for copies or internal methods.
        /// </summary>
        public PropertyReference(object instance, string propertyName, object index = null, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, PropertyReference parent = null)
            : this(instance?.GetType(), propertyName, index?.GetType(), bindingFlags, parent)
        {
            // The index type is taken from the runtime type of index, and the index value is kept
            // for later calls.
            this.instance = instance;
            this.index = index;
        }

        /// <summary>
        /// Most generic and vital constructor for property reference,
        /// not commonly used outside of the class for copies or internal methods.
        /// </summary>
        public PropertyReference(Type type, string propertyName, Type indexType = null, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, PropertyReference parent = null)
        {
            this.instance = null;
            this.name = propertyName;

            memberInfo = null;

            if (type != null)
            {
                if (indexType != null)
                {
                    // Indexed lookups never get a fast token, so indexed properties always go
                    // through reflection.
                    memberInfo = GetIndexedProperty(type, propertyName, new[] { indexType }, bindingFlags);
                }
                else
                {
                    var member = MoreReflection.GetFieldOrProperty(type, propertyName, bindingFlags);
                    memberInfo = member?.MemberInfo;
                    if (MemberInfo != null)
                    {
                        fastToken = FastAccess.GetFastToken(type, MemberInfo);
                        {
                            // faster member accessor not available
                            if ((fastToken & 0x00FFFFFF) == 0)
                            {
                                fastToken = 0;
                            }
                        }
                    }
                }
            }



            if (parent != null)
            {
                this.parent = new PropertyReference(parent);
            }
        }

        private PropertyInfo GetIndexedProperty(Type type, string propertyName, Type[] indexTypes, BindingFlags bindingFlags)
        {
            // An empty name selects the type's default member, which is Item for C# indexers.
            // First throws if the type has no DefaultMemberAttribute.
            if (string.IsNullOrEmpty(propertyName))
                propertyName = ((DefaultMemberAttribute[])MoreReflection.GetCachedAttributes(type, typeof(DefaultMemberAttribute), true)).First().MemberName;

            var properties = type.GetProperties(bindingFlags).Where(p => p.Name == propertyName).ToArray();

            // Picks the overload whose index parameters fit indexTypes. It returns null when none
            // fits, which leaves the reference unresolved.
            return Type.DefaultBinder.SelectProperty(bindingFlags, properties, null, indexTypes, null);
        }


        #endregion

        #region Basic Getters

        /// <summary>
        /// Null when the reference is unresolved.
        /// </summary>
        public Type PropertyType
        {
            get
            {
                if (IsProvided)
                    return PropertyProvider.GetPropertyType(Name);
                if (PropertyInfo != null)
                    return PropertyInfo.PropertyType;
                if (FieldInfo != null)
                    return FieldInfo.FieldType;
                return null;
            }
        }

        public IEnumerable<PropertyReference> ParentsAndSelf
        {
            get
            {
                var p = this;
                while (p != null)
                {
                    yield return p;
                    p = p.Parent;
                }
            }
        }

        public IEnumerable<PropertyReference> Parents
        {
            get
            {
                var p = Parent;
                while (p != null)
                {
                    yield return p;
                    p = p.Parent;
                }
            }
        }

        public bool CanRead
        {
            get
            {
                if (IsProperty && PropertyInfo.CanRead)
                    return true;
                if (IsField)
                    return true;
                return IsProvided;
            }
        }

        /// <summary>
        /// A field counts as writable here even when readonly; only CanPublicWrite checks
        /// IsInitOnly.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                if (IsProperty && PropertyInfo.CanWrite)
                    return true;
                if (IsField)
                    return true;
                return IsProvided;
            }
        }

        public bool CanPublicRead
        {
            get
            {
                // GetGetMethod() without arguments returns only a public getter, so a property
                // with a private getter is readable but not publicly readable.
                if (IsProperty && PropertyInfo.CanRead && PropertyInfo.GetGetMethod() != null)
                    return true;
                if (IsField && FieldInfo.IsPublic)
                    return true;
                return IsProvided;
            }
        }

        public bool CanPublicWrite
        {
            get
            {
                if (IsProperty && PropertyInfo.CanWrite && PropertyInfo.GetSetMethod() != null)
                    return true;
                if (IsField && FieldInfo.IsPublic && !FieldInfo.IsInitOnly)
                    return true;
                return IsProvided;
            }
        }

        public string Description
        {
            get
            {
                var attr = GetAttributes<DescriptionAttribute>().FirstOrDefault();
                return attr?.Description;
            }
        }

        #endregion

        #region Attribute Shortcuts

        public bool IsNullItemAllowed
        {
            get
            {
                // PropertyType must be resolved; a null type throws here. Value types never allow
                // null. A ChoiceAttribute forbids null whatever AllowNullItem says, and no
                // attribute means allowed.
                if (PropertyType.IsClass)
                {
                    var attrib = GetAttributes<AllowNullItemAttribute>().FirstOrDefault();
                    return (attrib?.Allow ?? true) && !GetAttributes<ChoiceAttribute>().Any();
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsNullAllowed
        {
            get
            {
                if (PropertyType.IsClass)
                {
                    var attrib = GetAttributes<AllowNullAttribute>().FirstOrDefault();
                    return (attrib?.Allow ?? true) && !GetAttributes<ChoiceAttribute>().Any();
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsEmptyAllowed
        {
            get
            {
                var attrib = GetAttributes<AllowEmptyAttribute>().FirstOrDefault();
                // No attribute means empty is allowed.
                return (attrib?.Allow ?? true);
            }
        }

        #endregion

        // Ultimate generator for PropertyReference chains
        #region FromType

        public static IEnumerable<PropertyReference> FromType(Type type, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
        {
            // Using GetProperties with no name minimizes GC pressure
            var props =
                // "GetProperties" returns the most derived property first, then the next,
                // up until we (normally) get to the object property.
                type.GetProperties(bindingFlags)
                .SelectMany(GetAllDeclaring) // For indexed properties that are hidden from overridden properties in the backing type
                .Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => new PropertyReference(type, p));

            // Each property expands to every same-named property on its declaring type, so hidden
            // ones also get references. Indexers are dropped, and fields follow all properties.
            var fields =
                type.GetFields(bindingFlags)
                .Select(f => new PropertyReference(type, f));


            // The sequence is lazy and builds new references each time it is enumerated.
            return props.Concat(fields);
        }

        public static PropertyInfo GetDeclaring(PropertyInfo propertyInfo)
        {
            // Type.GetProperty throws AmbiguousMatchException when the declaring type has several
            // properties of that name, such as indexer overloads. GetAllDeclaring returns them all
            // instead.
            return propertyInfo.DeclaringType.GetProperty(propertyInfo.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
        }

        public static PropertyInfo[] GetAllDeclaring(PropertyInfo propertyInfo)
        {
            return propertyInfo.DeclaringType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .Where(x => x.Name == propertyInfo.Name).ToArray();
        }


        #endregion

        #region Static cache

        /// <summary>
        /// Keyed by type, then by name. Entries are never removed and are shared by every caller,
        /// which is why they hold no instance.
        /// </summary>
        static ConcurrentDictionary<Type, ConcurrentDictionary<string, PropertyReference>> cache =
            new ConcurrentDictionary<Type, ConcurrentDictionary<string, PropertyReference>>();

        static PropertyReference GetCachedReference(Type type, string name)
        {
            var tcache = cache.GetOrAdd(type, (t) => new ConcurrentDictionary<string, PropertyReference>());

            // Under contention the factory may run more than once, but only one reference is kept
            // for each name.
            return tcache.GetOrAdd(name, (n) => new PropertyReference(type, name));
        }

        #endregion

        #region Helpers

        public bool IsField
        {
            get { return FieldInfo != null; }
        }

        public bool IsProperty
        {
            get { return PropertyInfo != null; }
        }

        public bool IsProvided
        {
            // Only a reference with no reflected member has a provider. The provider must either
            // claim all unknown names or report this name.
            get { return PropertyProvider != null && (PropertyProvider.ProvidesAllUnknownProperties() && MemberInfo == null || PropertyProvider.HasProperty(Name)); }
        }

        public bool IsResolved
        {
            get { return memberInfo != null || IsProvided; }
        }

        public bool IsRoot
        {
            get
            {
                return Parent == null;
            }
        }

        public bool IsFast
        {
            get
            {
                return fastToken != 0;
            }
        }

        public string Name
        {
            get { return name; }
            // Interning lets the many references to one member share a single name string.
            private set { name = MoreReflection.Intern(value); }
        }

        public string FullName
        {
            // For a root on an instance whose ToString is obj, the chain position then X gives
            // obj.position.X. An index appends [index].
            get { return (Parent != null ? Parent.FullName + "." : (Instance != null ? Instance.ToString() + "." : "")) + Name + (Index != null ? "[" + Index.ToString() + "]" : ""); }
        }

        public PropertyReference Root
        {
            get
            {
                if (IsRoot)
                    return this;
                // Recursive, so the cost grows with chain length.
                return Parent.Root;
            }
        }

        public PropertyInfo PropertyInfo
        {
            get { return memberInfo as PropertyInfo; }
        }

        public FieldInfo FieldInfo
        {
            get { return memberInfo as FieldInfo; }
        }

        public MemberInfo MemberInfo
        {
            get { return memberInfo; }
        }

        public object Instance
        {
            get { return instance; }
        }


        public object Index
        {
            get
            {
                return index;
            }
        }

        public PropertyReference Parent
        {
            get { return parent; }
        }

        public IPropertyProvider PropertyProvider
        {
            get
            {
                // A provider is recognised only when no member was resolved, so a provider type's
                // real members take precedence.
                return memberInfo == null ? instance as IPropertyProvider : null;
            }
        }


        #endregion
    }

}
