/*
 * Holds one named custom field and converts its raw value on request: strings become enums through
 * GenericEnumConverter, and anything else goes through Convert.ChangeType with the invariant
 * culture.
 */
using System;
using System.Globalization;
using Ixtarex.Util;

namespace EngineOnline.OnlinePlatform
{
    public class CategoryFieldItem
    {
        public string Name { get; internal set; }
        public object Value { get; internal set; }

        public T GetAs<T>()
        {
            var type = typeof(T);
            if (type.IsEnum && Value is string)
            {
                return (T)GenericEnumConverter.GetEnumValueFromString(Value as string, type);
            }
            return (T)Convert.ChangeType(Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
