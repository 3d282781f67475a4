using System;
using System.Linq;
using System.Reflection;

namespace EngineOnline.OnlinePlatform
{
	public static class GenericEnumConverter
	{
		/// <summary>
		/// Returns the method that converts a string into an enum value.
		/// </summary>
		/// <returns>The parse method.</returns>
		public static MethodInfo EnumParseMethod => typeof(Enum).GetMethods()
			.FirstOrDefault(x => x.Name == nameof(Enum.TryParse) && x.GetParameters().Count() == 2);

		/// <summary>
		/// Returns an enum value form it string representation
		/// </summary>
		/// <returns>The enum value.</returns>
		/// <param name="value">The enum value as string</param>
		/// <param name="enumType">The enum type</param>
		public static object GetEnumValueFromString(string value, Type enumType)
		{
			// Returns null when parsing fails; on success Invoke has written the out result back
			// into parameters[1].
			object outValue = null;
			var parameters = new object[] { value, outValue };
			var method = EnumParseMethod.MakeGenericMethod(new Type[] { enumType });

			if ((bool)method?.Invoke(null, parameters))
			{
				outValue = parameters[1];
			}

			return outValue;
		}
	}
}
