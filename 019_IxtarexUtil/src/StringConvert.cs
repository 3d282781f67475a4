using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Ixtarex.Util
{
	/// <summary>
	/// Helper to convert strings to and from basic types like string/int/enum/etc.
	/// </summary>
	public static class StringConvert
	{
		/// <summary>
		/// Convert a string to a given type. Doesn't throw when conversion fails. Use <see cref="CanConvertFromString"/> to validate if a type is convertible.
		/// </summary>
		/// <typeparam name="T">Target type to convert to from a string.</typeparam>
		/// <param name="stringValue">The string to convert.</param>
		/// <param name="value">The value to retrieve after the conversion.</param>
		/// <returns>True if the conversion was a success.</returns>
		public static bool TryParseString<T>(string stringValue, ref T value)
		{
			var type = typeof(T);
			try
			{
				// Primitives parse with the invariant culture, so "1.5" reads the same on every
				// machine.
				if (MoreReflection.IsPrimitive(type))
				{
					value = (T)Convert.ChangeType(stringValue, type, CultureInfo.InvariantCulture);
					return true;
				}
				else if (MoreReflection.IsEnum(type))
				{
					// Enum.Parse is case sensitive here and also accepts numeric strings.
					value = (T)Enum.Parse(type, stringValue);
					return true;
				}
				else if (value is IStringConvertible<T> convertible)
				{
					// FromString returns its own success flag and fills the instance in place;
					// value is not reassigned.
					return convertible.FromString(stringValue);
				}
				else
				{
					TypeConverter converter = TypeDescriptor.GetConverter(type);
					if (converter != null && converter.CanConvertFrom(typeof(string)))
					{
						value = (T)(converter.ConvertFrom(stringValue));
						return true;
					}
				}
			}
			catch { return false; }
			return false;
		}

		/// <summary>
		/// Convert value to string.
		/// </summary>
		/// <typeparam name="T">Type of the value to convert to a string.</typeparam>
		/// <param name="value">The value to convert.</param>
		public static string ToString<T>(T value)
		{
			var type = typeof(T);

			// Primitives use ToString with the invariant culture, matching parsing.
			if (MoreReflection.IsPrimitive(type) || MoreReflection.IsEnum(type))
				return Convert.ToString(value, CultureInfo.InvariantCulture);
				
			if (value is IStringConvertible<T> convertibleType)
				return convertibleType.ToString();

			// The converter is looked up from the instance, so a null value with no earlier match
			// throws here.
			TypeConverter converter = TypeDescriptor.GetConverter(value);
			if (converter != null && converter.CanConvertTo(typeof(string)))
				return  (string)converter.ConvertTo(value, typeof(string));
			return value.ToString();
		}

		/// <summary>
		/// Can this type be converted to string.
		/// </summary>
		/// <param name="type">The type to convert to a string..</param>
		public static bool CanConvertTostring(Type type)
		{
			if (MoreReflection.IsPrimitive(type) || MoreReflection.IsEnum(type))
				return true;
			
			// IStringConvertible is only assumed when the type implements it for itself as the
			// type argument.
			var t = typeof(IStringConvertible<>);
			t = t.MakeGenericType(type);
			if (t.IsAssignableFrom(type))
				return true;

			TypeConverter converter = TypeDescriptor.GetConverter(type);
			if (converter != null && converter.CanConvertTo(typeof(string)))
				return true;
			
			// A ToString declared by the type itself counts as convertible even without a
			// converter.
			var mi = type.GetMethod("ToString", BindingFlags.Public | BindingFlags.Instance);
			return (mi.DeclaringType != typeof(object));
		}

		/// <summary>
		/// Can this type be converted from a string.
		/// </summary>
		/// <param name="type">The type to convert from a string..</param>
		public static bool CanConvertFromString(Type type)
		{
			if (MoreReflection.IsPrimitive(type) || MoreReflection.IsEnum(type))
				return true;
			
			var t = typeof(IStringConvertible<>);
			t = t.MakeGenericType(type);
			if (t.IsAssignableFrom(type))
				return true;

			TypeConverter converter = TypeDescriptor.GetConverter(type);
			if (converter != null && converter.CanConvertFrom(typeof(string)))
				return true;
				
			return false;
		}
	}
}
