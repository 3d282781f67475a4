/*
 * Wraps a field or a property behind one abstract type, so callers can read metadata, get and set
 * values and query attributes without branching on the member kind. The static Create factories
 * choose the concrete wrapper. They ask FastAccess for a token, build a fast field or property
 * variant when the token's low 24 bits are nonzero, and otherwise build a reflection-backed one.
 * The base class supplies neutral defaults that each wrapper overrides. FieldOrPropertyInfo_Field
 * forwards its members to its FieldInfo and answers attribute queries through MoreReflection's
 * cached lookup.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Logs;

namespace Ixtarex.Util
{
	public abstract class FieldOrPropertyInfo
	{
		//we need to handle re-creating the FieldOrPropertyInfo to use the correct type
		internal static FieldOrPropertyInfo Create(Type type, FieldInfo field)
		{
			// Only the low 24 bits of the token decide the variant. A token such as 0x01000000 has
			// them all zero and so yields the plain reflection wrapper, while any nonzero low
			// part, e.g. 0x01000005, selects FieldOrPropertyInfo_FastField.
			int token = FastAccess.GetFastToken(type, field);
			if ((token & 0xFFFFFF) != 0)
				return new FieldOrPropertyInfo_FastField(field, token);
			else
				return new FieldOrPropertyInfo_Field(field);
		}

		internal static FieldOrPropertyInfo Create(Type type, PropertyInfo property)
		{
			// Same rule as for fields: the property is wrapped by FieldOrPropertyInfo_FastProperty
			// only when the low 24 bits of its token are nonzero.
			int token = FastAccess.GetFastToken(type, property);
			if ((token & 0xFFFFFF) != 0)
				return new FieldOrPropertyInfo_FastProperty(property, token);
			else
				return new FieldOrPropertyInfo_Property(property);
		}

		public string Name
		{
			get
			{
				// Depends on a subclass overriding MemberInfo; with the base default, which
				// returns null, this line throws NullReferenceException.
				return this.MemberInfo.Name;
			}
		}

		private object[] GetCustomAttributes(bool inherit)
		{
			return this.MemberInfo.GetCustomAttributes(inherit);
		}

		private object[] GetCustomAttributes(Type attributeType, bool inherit)
		{
			return this.MemberInfo.GetCustomAttributes(attributeType, inherit);
		}

		/// <summary>
		/// Every virtual member from here on returns a neutral default (null, false, nothing or an
		/// empty array), so a subclass only overrides what applies to its member kind.
		/// </summary>
		public virtual MemberInfo MemberInfo
		{
			get
			{
				return null;
			}
		}

		public virtual Type FieldOrPropertyType
		{
			get
			{
				return null;
			}
		}

		public virtual Type DeclaringType
		{
			get
			{
				return null;
			}
		}

		public virtual bool Gettable
		{
			get
			{
				return false;
			}
		}

		public virtual bool Settable
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsPublic
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsPrivate
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsGetPublic
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsGetPrivate
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsSetPublic
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsSetPrivate
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsIndexedProperty
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsStatic
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsField
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsProperty
		{
			get
			{
				return false;
			}
		}

		public virtual object GetValue(object obj)
		{
			return null;
		}

		public virtual void SetValue(object obj, object value)
		{

		}

		public virtual T GetCustomAttribute<T>() where T : Attribute
		{
			return default(T);
		}

		/// <summary>
		/// Returns array of custom attributes applied to this member.
		/// </summary>
		/// <typeparam name="T">The attribute Type that is to be retrieved.</typeparam>
		/// <returns>an empty array if there are no custom attributes.</returns>
		public virtual T[] GetCustomAttributes<T>() where T : Attribute
		{
			return new T[0];
		}
	}

	/// <summary>
	/// Reflection-backed wrapper around a FieldInfo: metadata is read straight from the field, and
	/// attribute queries go through the shared cache in MoreReflection.
	/// </summary>
	public class FieldOrPropertyInfo_Field : FieldOrPropertyInfo
	{
		public FieldInfo Field { get; private set; }

		public override MemberInfo MemberInfo
		{
			get
			{
				return this.Field;
			}
		}

		public override Type FieldOrPropertyType
		{
			get
			{
				return this.Field.FieldType;
			}
		}

		public override Type DeclaringType
		{
			get
			{
				return this.Field.DeclaringType;
			}
		}

		public override bool Gettable
		{
			get
			{
				// A field always has a readable value, so no check is needed.
				return true;
			}
		}

		public override bool Settable
		{
			get
			{
				// A readonly field reports false here, so callers that check Settable skip it; an
				// ordinary field reports true.
				return !this.Field.IsInitOnly;
			}
		}

		public override bool IsPublic
		{
			get
			{
				return this.Field.IsPublic;
			}
		}

		public override bool IsPrivate
		{
			get
			{
				return this.Field.IsPrivate;
			}
		}

		/// <summary>
		/// A field has a single accessibility, so the getter and setter visibility flags all mirror
		/// the field's own IsPublic and IsPrivate.
		/// </summary>
		public override bool IsGetPublic
		{
			get
			{
				return this.Field.IsPublic;
			}
		}

		public override bool IsGetPrivate
		{
			get
			{
				return this.Field.IsPrivate;
			}
		}

		public override bool IsSetPublic
		{
			get
			{
				return this.Field.IsPublic;
			}
		}

		public override bool IsSetPrivate
		{
			get
			{
				return this.Field.IsPrivate;
			}
		}

		public override bool IsIndexedProperty
		{
			get
			{
				return false;
			}
		}

		public override bool IsStatic
		{
			get
			{
				return this.Field.IsStatic;
			}
		}

		public override bool IsField
		{
			get
			{
				return true;
			}
		}

		public override bool IsProperty
		{
			get
			{
				return false;
			}
		}

		internal FieldOrPropertyInfo_Field(FieldInfo field)
		{
			this.Field = field;
		}

		public override object GetValue(object obj)
		{
			// For a static field obj is ignored and may be null; for an instance field obj must be
			// an instance of the declaring type, or FieldInfo throws.
			return this.Field.GetValue(obj);
		}

		public override void SetValue(object obj, object value)
		{
			this.Field.SetValue(obj, value);
		}

		public override bool Equals(object obj)
		{
			// Equality rests on the wrapped FieldInfo, so two wrappers built separately for the
			// same field compare equal; any object that is not a FieldOrPropertyInfo_Field gives
			// false.
			return obj != null && obj is FieldOrPropertyInfo_Field && this.Field.Equals((obj as FieldOrPropertyInfo_Field).Field);
		}

		public override int GetHashCode()
		{
			// Hashes the FieldInfo so the hash agrees with Equals; the base hash is used only when
			// Field is null.
			if (this.Field != null)
				return this.Field.GetHashCode();
			else
				return base.GetHashCode();
		}

		public override T GetCustomAttribute<T>()
		{
			// Uses the inherit=true cache and matches attributes of T or of any subclass of T;
			// returns the first match, or null when none is present.
			return (T) this.Field.GetCachedAttributes(typeof(T)).FirstOrDefault();
		}

		/// <summary>
		/// Returns array of custom attributes applied to this member.
		/// </summary>
		/// <typeparam name="T">The attribute Type that is to be retrieved.</typeparam>
		/// <returns>an empty array if there are no custom attributes.</returns>
		public override T[] GetCustomAttributes<T>()
		{
			// Uses the same cached, assignable-type filter as GetCustomAttribute, so the array may
			// hold subclasses of T; Cast cannot fail because every element already passed that
			// filter.
			return this.Field.GetCachedAttributes(typeof(T)).Cast<T>().ToArray();
		}
	}
}
