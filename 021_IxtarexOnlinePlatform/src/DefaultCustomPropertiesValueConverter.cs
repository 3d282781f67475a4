/*
 * Turns custom property values into request strings: a string passes through, any other enumerable
 * becomes JSON text, null stays null and other values use ToString.
 */
using Ixtarex.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;

namespace Ixtarex.OnlinePlatform
{
    public class DefaultCustomPropertiesValueConverter : ICustomPropertiesValueConverter
    {
        public static string FormatObject(object value)
        {
            if (value is string)
            {
                return (string)value;
            }
            // Strings are tested first because a string is also enumerable, and SerializeObject
            // would wrap it in quotes, turning abc into "abc".
            if (value is IEnumerable)
            {
                return JsonConvert.SerializeObject(value);
            }
            if (value == null)
            {
                return null;
            }
            return value.ToString();
        }

        public string Convert(object value)
        {
            return DefaultCustomPropertiesValueConverter.FormatObject(value);
        }
    }
}
