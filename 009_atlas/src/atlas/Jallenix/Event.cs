/*
 * Builds a tracking event from an integer type and named EventValue parameters, and writes it by
 * hand as a JSON object whose data member holds the parameters; every key and every string value
 * passes through EscapeJson.
 */
using System.Collections.Generic;

namespace atlas.Jallenix
{

    public class Event
    {

        /// <summary>
        /// Starts at 0 when the parameterless constructor is used, and SetType can change it any
        /// time before ToJsonString.
        /// </summary>
        private int type;
        private Dictionary<string, EventValue> eventParams;

        public Event()
        {
            type = 0;
            eventParams = new Dictionary<string, EventValue>();

        }

        public Event(int newType)
        {
            type = newType;
            eventParams = new Dictionary<string, EventValue>();
        }

        public void SetType(int newType)
        {
            type = newType;
        }

        public void AddParameter(string paramKey, EventValue paramValue)
        {
            // Dictionary.Add throws on a duplicate or null key, so each key can be added only once
            // per event.
            eventParams.Add(paramKey, paramValue);
        }

        /// <summary>
        /// Example: type 5 with one string parameter a = x gives {"type":5,"data":{"a":"x"}}. Keys
        /// and string values are escaped, so quotes, backslashes or control characters in them keep
        /// the JSON valid.
        /// </summary>
        public string ToJsonString()
        {
            string json = "{\"type\":" + type.ToString() + ",";
            json += "\"data\":{";

            // Output order follows Dictionary enumeration, which Dictionary does not promise to
            // match insertion order; non-string values are written raw from toString, without
            // quotes.
            foreach (KeyValuePair<string, EventValue> events in eventParams)
            {
                json += "\"" + EscapeJson(events.Key) + "\":";
                if (events.Value.GetValueType() == EventValue.ValueType.V_STR)
                {
                    json += "\"" + EscapeJson(events.Value.toString()) + "\",";
                }
                else
                {
                    json += events.Value.toString() + ",";
                }

            }
            if (eventParams.Count > 0)
            {
                // Drops the comma left after the last value; with no parameters there is none, so
                // a fresh event gives {"type":0,"data":{}}.
                json = json.Remove(json.Length - 1, 1);
            }
            json += "}}";
            return json;
        }

        private static string EscapeJson(string s)
        {
            if (s == null)
            {
                return s;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    default:
                        if (c < 0x20)
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
    }

}
