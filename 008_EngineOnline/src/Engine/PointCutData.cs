/*
 * Holds a location string plus a JSON payload that is stored either as text or as a parsed
 * JObject. Each form is converted from the other lazily, on first read.
 */
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace EngineOnline.Engine
{
    public class PointCutData
    {
        public string Location { get; private set; }

        private string stringValue;

        public string ValueString
        {
            get => stringValue ?? Ixtarex.Util.Json.ToCompactString(Value);
            private set
            {
                // Changing the text discards the cached object, so Value re-parses the new text.
                if (stringValue != value)
                {
                    jsonValue = null;
                    stringValue = value;
                }
            }
        }

        private JObject jsonValue;

        [SerializeIgnore]
        public JObject Value
        {
            // Parses the stored text once and caches the result; returns null when neither form is
            // set.
            get => jsonValue ?? (jsonValue = (stringValue is null ? null : Json.LoadObject(stringValue)));
            private set
            {
                if (jsonValue != value)
                {
                    stringValue = null;
                    jsonValue = value;
                }
            }
        }

        public PointCutData() { }

        public PointCutData(string location, string jsonString)
        {
            Location = location;

            ValueString = jsonString;
        }

        /// <summary>
        /// Serializes the object with Newtonsoft first, so Value is later parsed back from that
        /// text.
        /// </summary>
        public PointCutData(string location, object value)
            : this(location, Newtonsoft.Json.JsonConvert.SerializeObject(value))
        {
        }
    }
}
