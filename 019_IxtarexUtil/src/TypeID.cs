using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Ixtarex.Util
{
	/// <summary>
	/// Handles type identification for game instanciation and serialization.
	/// Contains helper methods for handling Type instances.
	/// </summary>
	public struct TypeID: IEquatable<TypeID>
	{
		public readonly int Value;
		public readonly List<TypeID> Arguments;

		private TypeID(int value)                                    : this(value, arguments:null) {}
		private TypeID(int value, List<TypeID> arguments)
		{
			Value = value;
			Arguments = arguments;
		}
		public static TypeID FromValue(int value)                    => new TypeID(value);
		public static TypeID FromValue(int value, List<TypeID> arguments) => new TypeID(value, arguments);

		public override bool Equals(Object obj)
		{
			if (obj == null || !(obj is TypeID))
				return false;
			return this.Equals((TypeID)obj);
		}

		public bool Equals(TypeID other)
		{
			if (Value != other.Value)
				return false;

			// Same list or both null counts as equal; argument lists are then compared element by
			// element.
			if (Arguments == other.Arguments)
				return true;

			if (Arguments == null || other.Arguments == null)
				return false;

			int count = Arguments.Count;
			if (count != other.Arguments.Count)
				return false;

			for (int i = 0; i < count; ++i)
				if (!Arguments[i].Equals(other.Arguments[i]))
					return false;
			return true;
		}

		public override int GetHashCode()
		{
			// Argument hashes are folded in order, so the hash matches the order-sensitive Equals.
			HashSum sum = HashSum.ComputeHash(Value);
			int count = (Arguments?.Count ?? 0);
			for (int i = 0; i < count; ++i)
				sum.Append(new HashSum(Arguments[i].GetHashCode()));
			return sum.Value;			
		}

		public static bool operator ==(TypeID lhs, TypeID rhs) => lhs.Equals(rhs);
		public static bool operator !=(TypeID lhs, TypeID rhs) => !lhs.Equals(rhs);

		public bool IsGenericType {
			get {
				var type = GetType(this, throwOnFail:false);
				if (type == null) return false;
				return MoreReflection.IsGenericType(type);
			}
		}
		public bool IsConstructedGenericType => (Arguments != null && Arguments.Count > 0);

		public TypeID GetGenericTypeDefinition() => new TypeID(Value);
		public List<TypeID> GetGenericArguments() => Arguments;

		public TypeID MakeGenericType(List<TypeID> arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException();

			// Only a definition, or a plain id, can take generic arguments.
			if (IsConstructedGenericType)
				throw new InvalidOperationException();

			return new TypeID(Value, arguments);
		}

		/// <summary>
		/// Both maps are guarded by locking typeIDs, including in GetType.
		/// </summary>
		private static Dictionary<Type, TypeID> typeIDs = new Dictionary<Type, TypeID>();
		private static Dictionary<TypeID, Type> reverseTypeIDs = new Dictionary<TypeID, Type>();

		private static void Add(Type type, TypeID typeID) {
			typeIDs.Add(type, typeID);
			reverseTypeIDs.Add(typeID, type);
		}

		//Enabling assemblies is preferred since assemblies can't change during runtime
		//and there is a limited, if not nil, number in a game.
		// Looping on instancisations of TypeId with this method might
		// trigger an expensive loop to identify exisiting assemblies
		// and register its types
		public static readonly TypeID Null = new TypeID();
		private static HashSet<Assembly> enabledAssemblies = new HashSet<Assembly>();

		public static void EnableAssembly(Assembly assembly)
		{
			lock (enabledAssemblies)
			{
				if (!enabledAssemblies.Contains(assembly))
				{
					// GetTypes throws ReflectionTypeLoadException if any type in the assembly
					// fails to load, and the assembly is then not marked enabled.
					foreach (Type type in assembly.GetTypes())
						EnableType(type, dependencies: false);
					enabledAssemblies.Add(assembly);
				}
			}
		}

		public static void EnableType(Type type, bool dependencies = true)
		{
			GetFromType(type, create: true, throwOnFail: false);
			if (dependencies)
			{
				if (MoreReflection.BaseType(type) != null)
					GetFromType(MoreReflection.BaseType(type), create: true, throwOnFail: false);
				foreach (Type implemenedType in type.GetInterfaces())
					GetFromType(implemenedType, create: true, throwOnFail: false);
				foreach (Type nestedType in type.GetNestedTypes())
					GetFromType(nestedType, create: true, throwOnFail: false);
			}
		}

		//Type to ID
		/// <summary>
		/// Get the TypeID from a Type. (It registers the ID-to-Type mapping) 
		/// </summary>
		/// <param name="type">The type to convert to a TypeID.</param>
		/// <param name="throwOnFail">When conversion fails, throw an exception (default behaviour) or return Null.</param>
		// Looping on instanciations of TypeId with this method might
		// trigger an expensive loop to identify exisiting types
		// and register its types ID
		public static TypeID FromType(Type type, bool throwOnFail = true)
		{
			// No new id is made here; an unregistered non-generic type throws or returns Null.
			return GetFromType(type, create:false, throwOnFail);
		}

		//
		// Looping on instanciations of TypeId with this method might
		//	trigger an expensive loop to identify exisiting types
		// and register its type IDs
		private static TypeID GetFromType(Type type, bool create, bool throwOnFail)
		{
			lock (typeIDs)
			{
				if (type == null)
					return Null;
				TypeID typeID;
				if (typeIDs.TryGetValue(type, out typeID))
					return typeID;
				// A constructed generic type is built from its definition and argument ids, so
				// List<int> needs List<> and int registered.
				if (type.IsConstructedGenericType)
				{
					var declTypeID = GetFromType(type.GetGenericTypeDefinition(), create, throwOnFail);
					if (declTypeID == Null)
						return Null;
					var argumentIDs = type.GetGenericArguments().Select(x => GetFromType(x, create, throwOnFail)).ToList();
					if (argumentIDs.Any(x => x == Null))
						return Null;
					typeID = declTypeID.MakeGenericType(argumentIDs);
					Add(type, typeID);
					return typeID;
				}
				else if (create)
				{
					// Two types whose names hash alike would make Add throw on the duplicate
					// TypeID key.
					typeID = TypeID.FromValue(HashSum.ComputeHash(MoreReflection.GetShortAssemblyQualifiedName(type)).Value);
					Add(type, typeID);
					return typeID;
				}
				if (throwOnFail)
					throw new InvalidOperationException("Can't find TypeID for this Type. To fix this, enable this Type via EnableType or EnableAssembly.");
				else
					return Null;
			}
		}

		/// <summary>
		/// Get the Type of a TypeID. (It registers the ID-to-Type mapping) 
		/// </summary>
		/// <param name="typeID">The TypeID to convert to a Type .</param>
		/// <param name="throwOnFail">When conversion fails, throw an exception (default behaviour) or return null.</param>
		public static Type GetType(TypeID typeID, bool throwOnFail = true)
		{
			lock (typeIDs)
			{
				if (typeID == Null)
					return null;
				Type type;
				if (reverseTypeIDs.TryGetValue(typeID, out type))
					return type; //No check needed, the Type was validated when the TypeID was created
				if (typeID.IsConstructedGenericType)
				{
					var declType = GetType(typeID.GetGenericTypeDefinition(), throwOnFail);
					if (declType == null)
						return null;
					var arguments = typeID.GetGenericArguments().Select(x => GetType(x, throwOnFail)).ToArray();
					if (arguments.Any(x => x == null))
						return null;
					type = declType.MakeGenericType(arguments);
					// The constructed type is added to both maps, so the next lookup of this id
					// hits the cache.
					Add(type, typeID);
					return type;
				}
				if (throwOnFail)
					throw new InvalidOperationException("Can't find Type for this TypeID. To fix this, enable the Type via EnableType or EnableAssembly.");
				else
					return null;
			}
		}
	}
}
