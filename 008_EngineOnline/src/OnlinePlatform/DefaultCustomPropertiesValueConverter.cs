/*
 * Turns arbitrary values into strings for custom request properties. The default converter keeps
 * strings, JSON-serializes collections and otherwise uses ToString, while JsonInterpretedConverter
 * always JSON-serializes behind a marker prefix.
 */
using Ixtarex.Templates;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;

namespace EngineOnline.OnlinePlatform
{
    public class DefaultCustomPropertiesValueConverter : ICustomPropertiesValueConverter
    {
        public static string FormatObject(object value)
        {
            // Checked before IEnumerable, because a string is itself enumerable and would
            // otherwise be serialized as a quoted JSON string.
            if (value is string stringValue)
                return stringValue;
            // For example, new[] { 1, 2 } becomes [1,2].
            if (value is IEnumerable)
                return JsonConvert.SerializeObject(value);

            // A null value yields null.
            return value?.ToString();
        }

        public string Convert(object value)
        {
            return FormatObject(value);
        }
    }

    // Prefixes values with "_json_:" forcing the Newtonsoft.JSON to try and interpret objects.
    public class JsonInterpretedConverter : ICustomPropertiesValueConverter
    {
        public const string Prefix = "_json_:";

        public string Convert(object value)
        {
            // For example, 5 becomes _json_:5 and "a" becomes _json_:"a".
            return Prefix + JsonConvert.SerializeObject(value);
        }
    }
}
