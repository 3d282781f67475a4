/*
 * Holds the attribute and enums that mark members for fast access, and turns a reflected member
 * into an int token for IFastAccess. A token comes from calling, through reflection, a non-public
 * static method declared on the type that takes a FastTokenKey and a level and returns int. Both
 * that method and each token it returns are cached in concurrent dictionaries. The token's low 24
 * bits are a member index and the bits above are a level; the extension methods split them before
 * calling the IFastAccess accessors.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;

namespace Ixtarex.Aspects
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Delegate | AttributeTargets.Method)]
    public class FastAccessAttribute : Attribute
    {
        public FastAccessAttribute()
        { }

        public FastAccessAttribute(bool include)
        { }

        public FastAccessAttribute(string name)
        { }

        public FastAccessAttribute(FastAccessType type)
        { }

        public FastAccessAttribute(FastAccessFlag flag)
        { }

        public string Name { get; set; }
        public bool Setter { get; set; }
        public bool SetFast { get; set; }
        public bool GetFast { get; set; }
        public bool NoChange { get; set; }
        public bool IgnoreBaseMembers { get; set; }
        public FastScope FieldDefaultScope { get; set; }
        public FastScope MethodDefaultScope { get; set; }
    }

    /// <summary>
    /// The accessors the weaver generates for a FastAccess member.
    /// </summary>
    public enum FastAccessType
    {
        All,
        GetOnly,
        SetOnly
    }

    public enum FastAccessFlag
    {
        None,
        Relevant
    }

    /// <summary>
    /// The part of the type hierarchy that fast-access tokens are resolved in.
    /// </summary>
    public enum FastScope
    {
        Type,
        Level
    }

    /// <summary>
    /// Names a member by a type string and a member name; this is the value handed to a type's
    /// token lookup method.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public struct FastTokenKey
    {
        public string TypeName;
        public string MemberName;

        /// <summary>The member index a fast token carries below bit 24, as the weaved switches name it.</summary>
        public enum FastTokenMemberIndexType { }

        public FastTokenKey(string typeName, string memberName)
        {
            this.TypeName = typeName;
            this.MemberName = memberName;
        }

        public bool Equals(FastTokenKey other)
        {
            return TypeName == other.TypeName && MemberName == other.MemberName;
        }

        public override int GetHashCode()
        {
            // Mixes both string hashes with the 17/23 scheme; a key whose TypeName or MemberName
            // is null throws here when hashed.
            return (17 * 23 + TypeName.GetHashCode()) * 23 + MemberName.GetHashCode();
        }
    }

    public static class FastAccess
    {
        /// <summary>
        /// Builds the type string from the member's declaring type, not from the type the token is
        /// asked for, so an inherited member keys to the base class that declares it.
        /// </summary>
        private static FastTokenKey GetFastTokenKey(System.Reflection.MemberInfo member)
        {
            string asm = "";

            // A nested type becomes the outer type's full name, a slash and its own name, as in
            // "[Lib.dll]N.Outer/Inner"; a top-level type becomes namespace, dot and name, as in
            // "[Lib.dll]N.Outer".
            if (member.DeclaringType.DeclaringType != null)
            {
                asm = "[" + member.DeclaringType.Module.Name + "]" + member.DeclaringType.DeclaringType.FullName + "/" + member.DeclaringType.Name;
            }
            else
            {
                asm = "[" + member.DeclaringType.Module.Name + "]" + member.DeclaringType.Namespace + "." + member.DeclaringType.Name;
            }

            return new FastTokenKey(asm, member.Name);
        }

        /// <summary>
        /// Uses the instance's runtime type, so the cached entry and the lookup method belong to
        /// the most derived class.
        /// </summary>
        public static int GetFastToken(this IFastAccess fastAccess, System.Reflection.MemberInfo member)
        {
            return GetFastToken(fastAccess.GetType(), member);
        }

        public static object GetFastValue(this IFastAccess fastAccess, int token)
        {
            // Token 0x02000005 splits into member index 5 and level 2.
            return fastAccess.GetFastValue(token & 0xFFFFFF, token >> 24);
        }

        public static void SetFastValue(this IFastAccess fastAccess, int token, object value)
        {
            fastAccess.SetFastValue(token & 0xFFFFFF, token >> 24, value);
        }

        /// <summary>
        /// Lookup method per type; a null result is stored too, so a type with no lookup is not
        /// searched again.
        /// </summary>
        private static ConcurrentDictionary<Type, System.Reflection.MethodInfo> getFastTokenMethods = new ConcurrentDictionary<Type, System.Reflection.MethodInfo>();
        private static System.Collections.Concurrent.ConcurrentDictionary<TypeMemberInfo, int> fastTokens = new System.Collections.Concurrent.ConcurrentDictionary<TypeMemberInfo, int>();

        public static int GetFastToken(Type type, System.Reflection.MemberInfo member)
        {
              // Tokens are cached per (type, member) pair, and a 0 from a missing lookup is cached
              // as well. Under concurrent first calls GetOrAdd may run the factory more than once
              // for one key and keeps a single result.
              return fastTokens.GetOrAdd(new TypeMemberInfo(type, member), GetFastTokenInternal);
        }

        /// <summary>
        /// Key for the token cache; equality compares the Type and the MemberInfo with their ==
        /// operators.
        /// </summary>
        private struct TypeMemberInfo : IEquatable<TypeMemberInfo>
        {
            public TypeMemberInfo(Type type, System.Reflection.MemberInfo memberInfo)
            {
                Type = type;
                MemberInfo = memberInfo;
            }

            public Type Type { get; private set; }
            public System.Reflection.MemberInfo MemberInfo { get; private set; }

            public bool Equals(TypeMemberInfo other)
            {
                return Type == other.Type && MemberInfo == other.MemberInfo;
            }

            public override int GetHashCode()
            {
                return 391 + 23 * Type.GetHashCode() + MemberInfo.GetHashCode();
            }
        }

        /// <summary>
        /// Passes level 0 on both paths, and returns 0 when the type declares no matching method.
        /// </summary>
        private static int GetFastTokenInternal(TypeMemberInfo info)
        {
            var method = GetFastTokenMethod(info.Type);
            if (method == null)
            {
                return 0;
            }

            // For value types the call is serialized by locking the shared MethodInfo; reference
            // types call it without a lock.
            if (info.Type.IsValueType)
            {
                lock (method)
                {
                    return (int)method.Invoke(null, new object[] { GetFastTokenKey(info.MemberInfo), 0 });
                }
            }

            return (int)method.Invoke(null, new object[] { GetFastTokenKey(info.MemberInfo), 0 });
        }

        private static System.Reflection.MethodInfo GetFastTokenMethod(Type type)
        {
            return getFastTokenMethods.GetOrAdd(type, GetFastTokenMethodInternal);
        }

        private static System.Reflection.MethodInfo GetFastTokenMethodInternal(Type type)
        {
            // Looks up the static token lookup declared directly on the type: its name varies from
            // type to type, its form (FastTokenKey key, int level) returning int does not.
            return type.GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Static)
                .FirstOrDefault(m => m.ReturnType == typeof(int) && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(FastTokenKey), typeof(int) }));
        }
    }
}
