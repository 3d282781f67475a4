/*
 * Collects reflection and small runtime helpers, many of them one-line extension wrappers over
 * Type, Assembly, Thread, Regex or stream APIs. The substantial part caches reflection results in
 * ConcurrentDictionary instances keyed by small equatable structs. It caches attributes per type
 * or member and inherit flag, declared methods per type and binding flags, and field-or-property
 * tables per type and binding flags. GenerateFieldOrProperties builds those tables recursively: it
 * takes the base type's cached table, re-wraps its entries for the derived type, then appends the
 * type's own declared members. Type names are shortened and resolved through two more caches, and
 * the assembly helpers filter loaded assemblies by name.
 */
#pragma warning disable 219

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Ixtarex.Aspects;
using Ixtarex.Logs;

namespace Ixtarex.Util
{
    public static class MoreReflection
    {
        public static int ToInt32(object value)
        {
            // Uses the invariant culture so string input parses the same whatever the current
            // culture; doubles round to even, so 2.5 gives 2 and 3.5 gives 4, and out-of-range
            // values throw OverflowException.
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static int ToInt32(object value, IFormatProvider provider)
        {
            return Convert.ToInt32(value, provider);
        }

        public static string Intern(string str)
        {
            return String.Intern(str);
        }

        /// <summary>
        /// When called without an argument, CallerMemberName fills member with the name of the
        /// calling method or property, and that name is returned.
        /// </summary>
        public static string GetCaller([CallerMemberName] string member = "")
        {
            return member;
        }

        public static List<string> CloneStringList(this List<string> instance)
        {
            return new List<string>(instance);
        }

        public static System.IO.BufferedStream BufferStream(System.IO.Stream stream, int bufferSize)
        {
            return new System.IO.BufferedStream(stream, bufferSize);
        }

        public static System.IO.BufferedStream BufferStream(System.IO.Stream stream)
        {
            // Uses BufferedStream's default buffer size of 4096 bytes.
            return new System.IO.BufferedStream(stream);
        }

        public static MethodInfo GetMethod(this Delegate instance)
        {
            return instance.Method;
        }

        public static int GetCurrentThreadID()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }

        public static Thread CreateNewMultothreadingElement(ThreadStart action)
        {
            return new Thread(action);
        }

        public static List<Thread> CreateNewMultithreadingList()
        {
            return new List<Thread>();
        }

        public static Exception SocketNotSupportedExtension()
        {
            // Builds but does not throw a SocketException carrying the SocketNotSupported error
            // code; the caller decides whether to throw it.
            return new SocketException((int)SocketError.SocketNotSupported);
        }

        public static Regex CreateRegexNewInstance(string pattern)
        {
            // RegexOptions.Compiled makes construction slower and matching faster, so this suits
            // patterns that are reused many times.
            return new Regex(pattern, RegexOptions.Compiled);
        }

        public static bool Equals(this string instance, string param1)
        {
            return instance.Equals(param1, StringComparison.InvariantCultureIgnoreCase);
        }
        
        public static int LastIndexOf(this string instance, string param1)
        {
            return instance.LastIndexOf(param1, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsGenericType(this Type type)
        {
            return type.IsGenericType;
        }

        public static bool IsGenericTypeDefinition(this Type type)
        {
            return type.IsGenericTypeDefinition;
        }

        public static bool IsValueType(this Type type)
        {
            return type.IsValueType;
        }

        public static bool IsEnum(this Type type)
        {
            return type.IsEnum;
        }

        public static Assembly Assembly(this Type type)
        {
            return type.Assembly;
        }

        public static bool IsPrimitive(this Type type)
        {
            return type.IsPrimitive;
        }

        public static bool IsInterface(this Type type)
        {
            return type.IsInterface;
        }

        public static bool IsAbstract(this Type type)
        {
            return type.IsAbstract;
        }

        public static IEnumerable<CustomAttributeData> CustomAttributes(this Type type)
        {
            return type.CustomAttributes;
        }

        public static Type BaseType(this Type type)
        {
            return type.BaseType;
        }

        public static TypeCode GetTypeCode(this Type type)
        {
            return Type.GetTypeCode(type);
        }

        public static bool IsAsyncMethod(this MethodInfo methodInfo)
        {
            // True only when the method carries AsyncStateMachineAttribute, which marks methods
            // declared async; a method that just returns a Task without async reports false.
            return methodInfo.GetCustomAttribute(typeof(AsyncStateMachineAttribute)) is AsyncStateMachineAttribute;
        }

        public static bool IsEmitSupported { get; private set; }

        public static string GetCurrentFullMethodName(this MethodBase methodBase)
        {
            // Joins ReflectedType.FullName, a dot, the method name and a parenthesised list of
            // "type name" pairs; for Run(int count) reflected on N.Worker the result is
            // N.Worker.Run(System.Int32 count).
            return methodBase.ReflectedType.FullName + "." + methodBase.Name + "(" +
                   string.Join(",", methodBase.GetParameters().Select(o =>
                       string.Format("{0} {1}", o.ParameterType, o.Name)).ToArray()) + ")";
        }

        #region --- Cached Reflection Methods ---

        /// <summary>
        /// Caches attribute arrays per type and inherit flag; true and false for the same type are
        /// separate entries, and the stored array is handed out as IEnumerable on every later call.
        /// </summary>
        private static ConcurrentDictionary<TypeAndInherit, Attribute[]> attributeTypeCache =
            new ConcurrentDictionary<TypeAndInherit, Attribute[]>();

        /// <summary>
        /// Member counterpart of attributeTypeCache, keyed by MemberInfo and inherit flag.
        /// </summary>
        private static ConcurrentDictionary<MemberInfoAndInherit, Attribute[]> attributeMemberCache =
            new ConcurrentDictionary<MemberInfoAndInherit, Attribute[]>();

        private static Attribute[] GenerateAttributeList(TypeAndInherit ti)
        {
            // Casts each object from GetCustomAttributes to Attribute so the cache holds a typed
            // array.
            return ti.Type.GetCustomAttributes(ti.Inherit).Cast<Attribute>().ToArray();
        }

        private static Attribute[] GenerateAttributeList(MemberInfoAndInherit mi)
        {
            return mi.MemberInfo.GetCustomAttributes(mi.Inherit).Cast<Attribute>().ToArray();
        }

        public static IEnumerable<Attribute> GetCachedAttributes(this Type t, bool inherit = true)
        {
            return attributeTypeCache.GetOrAdd(new TypeAndInherit {Type = t, Inherit = inherit},
                GenerateAttributeList);
        }

        public static IEnumerable<T> GetCachedAttributes<T>(this Type t, bool inherit = true)
        {
            // Filters the cached array with an is T test, so T may be an interface or a base
            // attribute class, and matching subclasses are included.
            return GetCachedAttributes(t, inherit).Where(x => x is T).Cast<T>();
        }

        public static IEnumerable<Attribute> GetCachedAttributes(this MemberInfo mi, bool inherit = true)
        {
            return attributeMemberCache.GetOrAdd(new MemberInfoAndInherit {MemberInfo = mi, Inherit = inherit},
                GenerateAttributeList);
        }

        public static IEnumerable<T> GetCachedAttributes<T>(this MemberInfo mi, bool inherit = true)
        {
            return GetCachedAttributes(mi, inherit).Where(x => x is T).Cast<T>();
        }

        public static IEnumerable<Attribute> GetCachedAttributes(this MemberInfo mi, Type t, bool inherit = true)
        {
            // Matches by IsAssignableFrom on each attribute's runtime type, so typeof(Attribute)
            // returns every cached attribute and a base attribute type also returns its
            // subclasses; FieldOrPropertyInfo_Field relies on this overload.
            return mi.GetCachedAttributes(inherit).Where(x => t.IsAssignableFrom(x.GetType()));
        }

        /// <summary>
        /// Holds one list per type and binding flags; GetDeclaredMethodInfos always adds
        /// DeclaredOnly before building the key, so each entry contains only the methods declared
        /// on that exact type.
        /// </summary>
        private static ConcurrentDictionary<TypeAndBindingFlags, List<MethodInfo>> methodsCache =
            new ConcurrentDictionary<TypeAndBindingFlags, List<MethodInfo>>();


        /// <summary>
        /// Cache key pairing a Type with BindingFlags; value equality lets two separately built
        /// keys reach the same cache entry.
        /// </summary>
        private struct TypeAndBindingFlags : IEquatable<TypeAndBindingFlags>
        {
            public Type Type;
            public BindingFlags BindingFlags;

            public bool Equals(TypeAndBindingFlags other)
            {
                return Type == other.Type && BindingFlags == other.BindingFlags;
            }

            public override bool Equals(object obj)
            {
                return obj != null && (obj is TypeAndBindingFlags flags && Equals((TypeAndBindingFlags) obj));
            }

            public override int GetHashCode()
            {
                // Mixes the type hash with the flag bits; Equals still compares both fields, so a
                // hash collision only costs an extra comparison.
                return 391 + 23 * Type.GetHashCode() + (int) BindingFlags;
            }
        }

        private struct TypeAndInherit : IEquatable<TypeAndInherit>
        {
            public Type Type;
            public bool Inherit;

            public bool Equals(TypeAndInherit other)
            {
                return Type == other.Type && Inherit == other.Inherit;
            }

            public override bool Equals(object obj)
            {
                return obj != null && obj is TypeAndInherit inherit && Equals((TypeAndInherit) obj);
            }

            public override int GetHashCode()
            {
                return 391 + 23 * Type.GetHashCode() + (Inherit ? 1 : 0);
            }
        }

        private struct MemberInfoAndInherit : IEquatable<MemberInfoAndInherit>
        {
            public MemberInfo MemberInfo;
            public bool Inherit;

            public bool Equals(MemberInfoAndInherit other)
            {
                return MemberInfo == other.MemberInfo && Inherit == other.Inherit;
            }

            public override bool Equals(object obj)
            {
                return obj != null && obj is MemberInfoAndInherit info && Equals((MemberInfoAndInherit) obj);
            }

            public override int GetHashCode()
            {
                return 391 + 23 * MemberInfo.GetHashCode() + (Inherit ? 1 : 0);
            }
        }


        public static IEnumerable<MethodInfo> GetMethodInfos(this Type type,
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static)
        {
            // Without DeclaredOnly the walk recurses into the base type first, so results run from
            // the root type down to this type. An overridden method appears once per declaring
            // level: a virtual A.M overridden in B yields A.M before B.M.
            if ((bindingFlags & BindingFlags.DeclaredOnly) == 0 && type.BaseType() != null)
            {
                foreach (var method in type.BaseType().GetMethodInfos(bindingFlags))
                {
                    yield return method;
                }
            }

            foreach (var method in type.GetDeclaredMethodInfos(bindingFlags))
            {
                yield return method;
            }
        }

        private static IEnumerable<MethodInfo> GetDeclaredMethodInfos(this Type type, BindingFlags bindingFlags)
        {
            // Forcing DeclaredOnly keeps each cached list to one level, so the recursion in
            // GetMethodInfos does not yield base methods twice.
            bindingFlags |= BindingFlags.DeclaredOnly;

            TypeAndBindingFlags key = new TypeAndBindingFlags
                {Type = type, BindingFlags = bindingFlags};

            // GetOrAdd may run FindMethods more than once when first calls race, but only one list
            // is stored and returned for the key.
            return methodsCache.GetOrAdd(key, FindMethods);
        }

        private static List<MethodInfo> FindMethods(TypeAndBindingFlags x)
        {
            List<MethodInfo> methodset = new List<MethodInfo>();

            foreach (MethodInfo mi in x.Type.GetMethods(x.BindingFlags))
            {
                methodset.Add(mi);
            }

            return methodset;
        }

        /// <summary>
        /// Per-type lookup table: AllProperties keeps every wrapped member in order with base
        /// members first, while PropertyByName maps each name to one wrapper.
        /// </summary>
        private class FieldOrPropertyCacheForType
        {
            public List<FieldOrPropertyInfo> AllProperties { get; private set; } = new List<FieldOrPropertyInfo>();
            public Dictionary<string, FieldOrPropertyInfo> PropertyByName { get; private set; } = new Dictionary<string, FieldOrPropertyInfo>();
        }


        static ConcurrentDictionary<TypeAndBindingFlags, FieldOrPropertyCacheForType> fieldOrPropertiesCache = new ConcurrentDictionary<TypeAndBindingFlags, FieldOrPropertyCacheForType>();

        static Func<TypeAndBindingFlags, FieldOrPropertyCacheForType> fieldOrPropertyGenerator = GenerateFieldOrProperties;

        private static FieldOrPropertyCacheForType GenerateFieldOrProperties(TypeAndBindingFlags typeAndBinding)
        {
            FieldOrPropertyCacheForType ret = new FieldOrPropertyCacheForType();

            var type = typeAndBinding.Type;

            // Without DeclaredOnly the base type's cached table is pulled in first, recursively up
            // to a type with no base.
            if ((typeAndBinding.BindingFlags & BindingFlags.DeclaredOnly) == 0)
            {
                var baseType = type.BaseType();
                if (baseType != null)
                {
                    // typeAndBinding is a struct copy, so changing Type here only builds the base
                    // key and leaves the key this entry is stored under unchanged; the type is set
                    // back afterwards for the declared-members step.
                    typeAndBinding.Type = baseType;

                    // This calls GetOrAdd on the same dictionary from inside its value factory,
                    // which is allowed for a different key; each base table is then shared by the
                    // builds of all its derived types.
                    FieldOrPropertyCacheForType baseProperty = GetFieldsOrProperties(typeAndBinding);

                    // Base entries are re-wrapped with the derived type, so Create chooses the
                    // variant for that type instead of reusing the base table's objects.
                    ret.AllProperties.AddRange(baseProperty.AllProperties.Select(x => RecreateFieldOrPropertyInfoWithType(x, type)).ToList());
                    
                    foreach (var pair in baseProperty.PropertyByName)
                    {
                        // Base names are written first, so they are already present when declared
                        // members are considered below.
                        ret.PropertyByName[pair.Key] = RecreateFieldOrPropertyInfoWithType(pair.Value, type);
                    }
                    
                    typeAndBinding.Type = type;
                }
            }

            var allProperties = GenerateDeclaredFieldOrProperties(typeAndBinding);

            ret.AllProperties.AddRange(allProperties);

            foreach (var x in allProperties)
            {
                // The first name wins: when a declared member has the same name as a base member,
                // PropertyByName keeps the base entry while AllProperties lists both. If base A
                // has field Id and derived B declares a new property Id, looking up "Id" on B
                // returns A's field re-wrapped for B.
                if (!ret.PropertyByName.ContainsKey(x.Name))
                {
                    ret.PropertyByName[x.Name] = x;
                }
            }

            return ret;
        }

        //we want to make sure in the case of inheritance it always returns a FieldOrPropertyInfo object referring to the correct class
        private static FieldOrPropertyInfo RecreateFieldOrPropertyInfoWithType(FieldOrPropertyInfo info, Type type)
        {
            // Dispatches on the wrapped reflection member and rebuilds it through the matching
            // Create overload; any other member kind yields null.
            var memberInfo = info.MemberInfo;

            //why can't FieldOrPropertyInfo be a struct and allow for switch statements :(
            if (memberInfo is FieldInfo) return FieldOrPropertyInfo.Create(type, memberInfo as FieldInfo);
            else if (memberInfo is PropertyInfo) return FieldOrPropertyInfo.Create(type, memberInfo as PropertyInfo);
            else return null;
        }

        private static List<FieldOrPropertyInfo> GenerateDeclaredFieldOrProperties(TypeAndBindingFlags typeAndBinding)
        {
            // typeAndBinding is a copy, so adding DeclaredOnly here leaves the caller's key
            // untouched.
            typeAndBinding.BindingFlags |= BindingFlags.DeclaredOnly;

            var fields = typeAndBinding.Type.GetFields(typeAndBinding.BindingFlags)
                .Select(field => FieldOrPropertyInfo.Create(typeAndBinding.Type, field));

            var properties = typeAndBinding.Type.GetProperties(typeAndBinding.BindingFlags)
                .Where(prop => !prop.GetIndexParameters().Any())
                .Select(prop => FieldOrPropertyInfo.Create(typeAndBinding.Type, prop));

            // Fields and properties are sorted together by name, so field b and property a come
            // back as a, then b; OrderBy is stable, so ties keep fields ahead of properties.
            return fields.Concat(properties).OrderBy(prop => prop.Name).ToList();
        }

        private static FieldOrPropertyCacheForType GetFieldsOrProperties(TypeAndBindingFlags typeAndBinding)
        {
            return fieldOrPropertiesCache.GetOrAdd(typeAndBinding, fieldOrPropertyGenerator);
        }

        public static IEnumerable<FieldOrPropertyInfo> GetFieldsOrProperties(this Type type, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static)
        {
            // Returns the cached list itself, so every caller gets the same instance for a given
            // type and set of flags.
            return GetFieldsOrProperties(new TypeAndBindingFlags { Type = type, BindingFlags = bindingFlags }).AllProperties;
        }

        public static FieldOrPropertyInfo GetFieldOrProperty(this Type type, string name, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static)
        {
            FieldOrPropertyInfo ret;
            // Lookup is by exact, case-sensitive name; when nothing matches, TryGetValue leaves
            // ret null and null is returned.
            GetFieldsOrProperties(new TypeAndBindingFlags { Type = type, BindingFlags = bindingFlags }).PropertyByName.TryGetValue(name, out ret);
            return ret;
        }

        public static bool InheritsFrom(this Type type, Type baseType)
        {
            // IsSubclassOf follows only the class chain, so an interface the type implements gives
            // false here; ImplementsInterface covers that case.
            return type == baseType || type.IsSubclassOf(baseType);
        }

        public static bool ImplementsInterface(this Type type, string interfaceName)
        {
            // Type.GetType returns null when the name is not resolvable, and the result is then
            // false.
            var interfaceType = Type.GetType(interfaceName);
            return interfaceType != null && ImplementsInterface(type, interfaceType);
        }

        public static bool HasAttribute(this Type type, string attribute)
        {
            // Compares the string form of each named-argument value on each attribute, not the
            // attribute type name: [Foo(Name = "Bar")] makes HasAttribute("Bar") true and
            // HasAttribute("Foo") false.
            return CustomAttributes(type).Any(c => c.NamedArguments.Any(a => a.TypedValue.Value.ToString() == attribute));
        }

        public static bool HasAttributeOfType(this MemberInfo info, Type attribute)
        {
            // Compares the exact attribute type, so a subclass of the attribute does not match;
            // CustomAttributes reads attribute data without constructing the attributes.
            return info.CustomAttributes.Any(c => c.AttributeType == attribute);
        }

        public static bool HasAttribute(this MemberInfo info, string attribute)
        {
            return info.CustomAttributes.Any(c => c.NamedArguments.Any(a => a.TypedValue.Value.ToString() == attribute));
        }

        public static bool ImplementsInterface(this Type type, Type interfaceType)
        {
            // IsAssignableFrom is true for any assignable type, not only interfaces, so the type
            // itself, a base class or object also return true.
            return interfaceType.IsAssignableFrom(type);
        }

        public static bool IsNumeric(this Type type)
        {
            // decimal is neither integral nor floating point under these checks, so
            // IsNumeric(typeof(decimal)) is false.
            return IsIntegral(type) || IsFloatingPoint(type);
        }

        // Returns true if passed as integral.
        public static bool IsIntegral(this Type type)
        {
            // char counts as integral here, while bool and decimal do not.
            return type == typeof(sbyte) ||
                   type == typeof(byte) ||
                   type == typeof(char) ||
                   type == typeof(short) ||
                   type == typeof(ushort) ||
                   type == typeof(int) ||
                   type == typeof(uint) ||
                   type == typeof(long) ||
                   type == typeof(ulong);
        }

        public static bool IsFloatingPoint(this Type type)
        {
            return type == typeof(float) || type == typeof(double);
        }

        static ConcurrentDictionary<Type, string> shortAssemblyQualifiedName = new ConcurrentDictionary<Type, string>();

        static Func<Type, string> getShortAssemblyQualifiedName = type =>
        {
            //is the type from mscorlib
            var mscorlib = typeof(int).Assembly();

            // The assembly name is appended only for types outside both the assembly holding int
            // and the assembly running this code; Type.GetType can find types from those two
            // without an assembly name.
            bool assembly = type.Assembly() != mscorlib && type.Assembly != System.Reflection.Assembly.GetExecutingAssembly();

            return type.GetShortAssemblyQualifiedName(assembly);
        };

        public static string GetShortAssemblyQualifiedName(this Type type)
        {
            // Caches per Type, so the name is built on the first call and later calls return the
            // stored string.
            return shortAssemblyQualifiedName.GetOrAdd(type, getShortAssemblyQualifiedName);
        }

        private static string GetShortAssemblyQualifiedName(this Type type, bool assembly)
        {
            // A nested type is written as its declaring type's name, '+' and its simple name, and
            // the declaring part never gets an assembly suffix; a top-level type uses Namespace +
            // '.' + Name.
            string name = type.DeclaringType != null
                ? type.DeclaringType.GetShortAssemblyQualifiedName(false) + '+' + type.Name
                : type.Namespace + '.' + type.Name;

            if (type.IsConstructedGenericType)
            {
                // Each generic argument is shortened through the cached public overload, so it
                // carries its own assembly suffix. List<Foo>, for N.Foo in assembly Bar, gives
                // System.Collections.Generic.List`1[[N.Foo,Bar]], with no suffix after the
                // brackets when List<T> shares int's assembly.
                name += '[' + String.Join(",", type.GetGenericArguments().Select(t => '[' + t.GetShortAssemblyQualifiedName() + ']')) + ']';
            }

            if (assembly)
            {
                name += ',' + type.Assembly().GetName().Name;
            }

            return name;
        }


        static ConcurrentDictionary<string, Type> getTypeCache = new ConcurrentDictionary<string, Type>();
        public static Type GetType(string typeName)
        {
            // Results are stored per exact string, including null for a name that does not
            // resolve, so a repeat call returns the stored value without resolving again.
            return getTypeCache.GetOrAdd(typeName, Type.GetType);
        }

        #endregion

        public static TypeID GetTypeID(this Type type)
        {
            return TypeID.FromType(type, true);
        }

        public static Type GetType(TypeID typeID)
        {
            return TypeID.GetType(typeID, true);
        }

        public static IEnumerable<Assembly> GetApplicationAssemblies()
        {
            return GetLoadedApplicationAssemblies();
        }

        /// <summary>
        /// Lazy iterator: the assembly list is read when enumeration starts, not when the method is
        /// called. Dynamic and system-named assemblies are skipped, and
        /// MoreAssembly.IsAssemblyValid is consulted only when validOnly is true.
        /// </summary>
        internal static IEnumerable<Assembly> GetLoadedApplicationAssemblies(bool validOnly = true)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                if (!IsSystemAssembly(assembly) && !assembly.IsDynamic)
                {
                    if (!validOnly || MoreAssembly.IsAssemblyValid(assembly))
                    {
                        yield return assembly;
                    }
                }
            }
        }

        public static bool IsSystemAssembly(Assembly assembly)
        {
            return IsSystemAssembly(assembly.GetName().Name);
        }

        internal static bool IsSystemAssembly(string assemblyName)
        {
            // Matches by case-sensitive prefix or by exact name, so System.Core and
            // Microsoft.CSharp count as system assemblies, and so does any name starting with
            // System, such as SystemsLib.
            return assemblyName.StartsWith("System") || assemblyName.StartsWith("Microsoft") || assemblyName.StartsWith("Windows") || assemblyName.StartsWith("netstandard") || assemblyName == "HiddenScope" || assemblyName == "mscorlib" || assemblyName == "SMDiagnostics";
        }

        public static bool TryGetTypes(this Assembly assembly, out IEnumerable<Type> types)
        {
            // types is set before the try so the out value is an empty sequence when the call
            // fails.
            types = Enumerable.Empty<Type>();
            try
            {
                types = assembly.GetTypes();
                return true;
            }
            catch (Exception e) when (ExceptionUtil.CanHandleException(e)) {}
            // Reached only after a handled exception: ExceptionUtil.CanHandleException decides
            // which exceptions are swallowed, and any it rejects propagate to the caller.
            return false;
        }

        //We only want public types
        public static bool TryGetExposedTypes(this Assembly assembly, out IEnumerable<Type> types)
        {
            types = Enumerable.Empty<Type>();
            try
            {
                // ExportedTypes lists only types visible outside the assembly: public top-level
                // types and public types nested in them.
                types = assembly.ExportedTypes;
                return true;
            }
            catch (Exception e) when (ExceptionUtil.CanHandleException(e)) {}
            return false;
        }

        public static IEnumerable<Type> GetInheritance(this Type type)
        {
            // Yields the type itself first and then each base type up to the root; for string the
            // sequence is String then Object, and for an interface it is only the interface, since
            // its BaseType is null.
            yield return type;
            if (type.BaseType() != null)
            {
                foreach (var ret in type.BaseType().GetInheritance())
                    yield return ret;
            }
        }
    }
}
