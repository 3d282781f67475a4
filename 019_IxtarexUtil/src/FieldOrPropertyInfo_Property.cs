/*
 * Wrappers that present a property or field through the FieldOrPropertyInfo members.
 * FieldOrPropertyInfo_Property answers type, accessibility and staticness from the PropertyInfo
 * and its accessors, and reads and writes through reflection. The fast variants keep a token from
 * construction; when the target implements IFastAccess, get and set go through FastAccess with it,
 * and otherwise fall back to the reflection path. Constructors are internal, so instances are made
 * only within the assembly.
 */
using System;
using System.Linq;
using System.Reflection;
using Ixtarex.Aspects;

namespace Ixtarex.Util
{
	/// <summary>
	/// Property wrapper that reads and writes through PropertyInfo.GetValue and SetValue.
	/// </summary>
	public class FieldOrPropertyInfo_Property : FieldOrPropertyInfo
	{
		public PropertyInfo Property { get; private set; }

		public override MemberInfo MemberInfo
		{
			get
			{
				return this.Property;
			}
		}

		public override Type FieldOrPropertyType
		{
			get
			{
				return this.Property.PropertyType;
			}
		}

		public override Type DeclaringType
		{
			get
			{
				return this.Property.DeclaringType;
			}
		}

		/// <summary>
		/// CanRead and CanWrite only tell whether an accessor exists: a property with a private
		/// setter is Settable although IsSetPublic is false.
		/// </summary>
		public override bool Gettable
		{
			get
			{
				return this.Property.CanRead;
			}
		}

		public override bool Settable
		{
			get
			{
				return this.Property.CanWrite;
			}
		}

		/// <summary>
		/// A property is public when either accessor is, and private when every accessor it has
		/// is.
		/// </summary>
		public override bool IsPublic
		{
			get
			{
				return this.IsGetPublic || this.IsSetPublic;
			}
		}

		public override bool IsPrivate
		{
			get
			{
				// A missing accessor counts as private. A public getter with a private setter
				// gives IsPublic true and IsPrivate false; an internal getter alone gives neither.
				var getter = this.Property.GetMethod;
				var setter = this.Property.SetMethod;
				return (getter == null || getter.IsPrivate) && (setter == null || setter.IsPrivate);
			}
		}

		public override bool IsGetPublic
		{
			get
			{
				return this.Property.GetMethod != null && this.Property.GetMethod.IsPublic;
			}
		}

		public override bool IsGetPrivate
		{
			get
			{
				return this.Property.GetMethod != null && this.Property.GetMethod.IsPrivate;
			}
		}

		public override bool IsSetPublic
		{
			get
			{
				return this.Property.SetMethod != null && this.Property.SetMethod.IsPublic;
			}
		}

		public override bool IsSetPrivate
		{
			get
			{
				return this.Property.SetMethod != null && this.Property.SetMethod.IsPrivate;
			}
		}

		/// <summary>
		/// GetValue and SetValue pass no index arguments, so they serve only properties for which
		/// this is false.
		/// </summary>
		public override bool IsIndexedProperty
		{
			get
			{
				return this.Property.GetIndexParameters().Length > 0;
			}
		}

		public override bool IsStatic
		{
			get
			{
				// Takes the getter when there is one, otherwise the setter.
				return (this.Property.GetMethod ?? this.Property.SetMethod).IsStatic;
			}
		}

		public override bool IsField
		{
			get
			{
				return false;
			}
		}

		public override bool IsProperty
		{
			get
			{
				return true;
			}
		}

		internal FieldOrPropertyInfo_Property(PropertyInfo property)
		{
			this.Property = property;
		}

		public override object GetValue(object obj)
		{
			return this.Property.GetValue(obj, null);
		}

		public override void SetValue(object obj, object value)
		{
			this.Property.SetValue(obj, value, null);
		}

		/// <summary>
		/// Two wrappers are equal when they wrap the same PropertyInfo.
		/// </summary>
		public override bool Equals(object obj)
		{
			// The is test also accepts the fast subclass, so a FastProperty and a plain wrapper
			// over the same PropertyInfo are equal whatever their tokens.
			return obj != null && obj is FieldOrPropertyInfo_Property && this.Property.Equals((obj as FieldOrPropertyInfo_Property).Property);
		}

		public override int GetHashCode()
		{
			// Hashes the same PropertyInfo that Equals compares, keeping the two consistent.
			if (this.Property != null)
				return this.Property.GetHashCode();
			else
				return base.GetHashCode();
		}

		public override T GetCustomAttribute<T>()
		{
			// The first cached attribute of type T, or null cast to T when the property has none.
			return (T) this.Property.GetCachedAttributes(typeof(T)).FirstOrDefault();
		}

		public override T[] GetCustomAttributes<T>()
		{
			return this.Property.GetCachedAttributes(typeof(T)).Cast<T>().ToArray();
		}
	}

	/// <summary>
	/// Field wrapper that goes through the instance's fast accessor when the instance implements
	/// IFastAccess, and through reflection otherwise (static fields, other instances).
	/// </summary>
	public class FieldOrPropertyInfo_FastField : FieldOrPropertyInfo_Field
	{
		/// <summary>
		/// Identifies this field to the instance's fast accessor; passed unchanged on every get and
		/// set.
		/// </summary>
		private readonly int token;

		internal FieldOrPropertyInfo_FastField(FieldInfo field, int token)
			: base(field)
		{
			this.token = token;
		}

		public override object GetValue(object obj)
		{
			// The cast yields null for a static access with a null obj and for instances without
			// IFastAccess; both take the reflection path.
			var fastAccess = obj as IFastAccess;
			if (fastAccess != null)
				return FastAccess.GetFastValue(fastAccess, token);
			return base.GetValue(obj);
		}

		public override void SetValue(object obj, object value)
		{
			var fastAccess = obj as IFastAccess;
			if (fastAccess != null)
				FastAccess.SetFastValue(fastAccess, token, value);
			else
				base.SetValue(obj, value);
		}
	}

	/// <summary>
	/// Property wrapper with the same fast path as FieldOrPropertyInfo_FastField.
	/// </summary>
	public class FieldOrPropertyInfo_FastProperty : FieldOrPropertyInfo_Property
	{
		/// <summary>
		/// Same role as the token of FieldOrPropertyInfo_FastField, for a property.
		/// </summary>
		private readonly int token;

		internal FieldOrPropertyInfo_FastProperty(PropertyInfo property, int token)
			: base(property)
		{
			this.token = token;
		}

		public override object GetValue(object obj)
		{
			// Equality is inherited and ignores this token, so two wrappers with different tokens
			// still compare equal.
			var fastAccess = obj as IFastAccess;
			if (fastAccess != null)
				return FastAccess.GetFastValue(fastAccess, token);
			return base.GetValue(obj);
		}

		public override void SetValue(object obj, object value)
		{
			var fastAccess = obj as IFastAccess;
			if (fastAccess != null)
				FastAccess.SetFastValue(fastAccess, token, value);
			else
				base.SetValue(obj, value);
		}
	}
}
