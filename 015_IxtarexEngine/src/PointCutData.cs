/*
 * Holds a pointcut location and its JSON payload, kept either as text or as a parsed JObject and
 * converted lazily between the two. PointCutTrigger pairs one payload with a delay that defaults
 * to 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ixtarex.Util;

namespace Ixtarex.Engine {
    public class PointCutData {
        private string stringValue = null;
        private JObject jsonValue = null;
        
        public string Location { get; private set; }
        /// <summary>
        /// Setting a different string drops the cached JObject so the two forms never disagree;
        /// reading with only the JObject present serializes it compactly.
        /// </summary>
        public string ValueString { get { return stringValue ?? Value.ToCompactString(); } private set { if (this.stringValue != value) { this.jsonValue = null; this.stringValue = value; } } }
        [SerializeIgnore]
        public JObject Value { get { return jsonValue ?? (jsonValue = stringValue == null ? null : Json.LoadObject(stringValue)); } private set { if (this.jsonValue != value) { this.stringValue = null; this.jsonValue = value; } } }

        public PointCutData() {
        }

        public PointCutData(string location, string jsonString) {
            this.Location = location;
            this.ValueString = jsonString;
        }
        
        /// <summary>
        /// The object is turned into a JSON string with Json.NET, so the payload is held as text
        /// until Value is first read.
        /// </summary>
        public PointCutData(string location, object value) : this(location, JsonConvert.SerializeObject(value)) {
        }
    }

    public class PointCutTrigger {
        public uint Delay { get; set; }
        public PointCutData PointCut { get; private set; }

        public PointCutTrigger(PointCutData pointCut, uint delay = 1) {
            this.PointCut = pointCut;
            this.Delay = delay;
        }

        public PointCutTrigger() {
        }

        public PointCutTrigger(string location, string jsonData, uint delay = 1) : this(new PointCutData(location, jsonData), delay) {
        }

        public PointCutTrigger(string location, object data, uint delay = 1) : this(new PointCutData(location, data), delay) {
        }
    }    
}
