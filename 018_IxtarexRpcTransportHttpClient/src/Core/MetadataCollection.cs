using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Rpc.Core
{
    /// <summary>
    /// Key/value pairs sent with a call. A key holds one value: adding it again replaces the value.
    /// </summary>
    public sealed class MetadataCollection : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> entries = new Dictionary<string, string>();

        public void Add(string key, string value)
        {
            entries[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return entries.ContainsKey(key);
        }

        public string GetString(string key)
        {
            return entries[key];
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
