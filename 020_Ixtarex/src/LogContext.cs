/*
 * Holds key/value pairs that travel with a log entry, passed through the Log methods into
 * LogEntry. Every dictionary member forwards to one private Dictionary, so keys follow its rules:
 * a repeated Add throws, while the indexer setter overwrites. The constructor that takes a pair
 * skips null values, and Add(LogContext) merges another context into this one and returns this for
 * chaining.
 */
using System;
using System.Collections.Generic;

namespace Ixtarex {
    /// <summary>
    /// Log entry context object, used to attach user data to log entries.
    /// </summary>
    public class LogContext : IDictionary<string, Object> {
        /// <summary>
        /// Sole store for the context; enumeration, counting and lookups all read it directly.
        /// </summary>
        private Dictionary<string, object> fields = new Dictionary<string, object>();

        public LogContext() {
        }

        /// <summary>
        /// A null value leaves the context empty rather than storing a null entry.
        /// </summary>
        public LogContext(string key, object value) {
            if (value != null)
                Add(key, value);
        }

        /// <summary>
        /// Reading a missing key throws KeyNotFoundException; use TryGetValue to probe instead.
        /// </summary>
        public object this[string key] {
            get {
                return fields[key];
            }
            set {
                fields[key] = value;
            }
        }

        /// <summary>
        /// Copies every pair of other into this one; a key both share makes Add throw
        /// ArgumentException, after the earlier pairs were already copied. A null other changes
        /// nothing.
        /// </summary>
        public LogContext Add(LogContext other) {
            if (other != null) {
                foreach (var kvp in other)
                    Add(kvp.Key, kvp.Value);
            }

            return this;
        }

        #region IDictionary<string,Object> implementation
        public void Add(string key, object value) {
            fields.Add(key, value);
        }

        public bool ContainsKey(string key) {
            return fields.ContainsKey(key);
        }

        public bool Remove(string key) {
            return fields.Remove(key);
        }

        public bool TryGetValue(string key, out object value) {
            return fields.TryGetValue(key, out value);
        }

        public ICollection<string> Keys {
            get {
                return fields.Keys;
            }
        }

        public ICollection<object> Values {
            get {
                return fields.Values;
            }
        }
        #endregion IDictionary<string,Object> implementation

        #region ICollection<KeyValuePair<string,Object>> implementation

        public void Add(KeyValuePair<string, object> item) {
            fields.Add(item.Key, item.Value);
        }

        public void Clear() {
            fields.Clear();
        }

        /// <summary>
        /// Matches key and value together, comparing the value with its default equality.
        /// </summary>
        public bool Contains(KeyValuePair<string, object> item) {
            return ((ICollection<KeyValuePair<string, object>>)fields).Contains(item);
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) {
            ((ICollection<KeyValuePair<string, object>>)fields).CopyTo(array, arrayIndex);
        }

        public int Count {
            get {
                return fields.Count;
            }
        }

        public bool IsReadOnly {
            get {
                return false;
            }
        }

        /// <summary>
        /// Removes the pair only when both key and value match.
        /// </summary>
        public bool Remove(KeyValuePair<string, object> item) {
            return ((ICollection<KeyValuePair<string, object>>)fields).Remove(item);
        }

        #endregion ICollection<KeyValuePair<string,Object>> implementation

        #region IEnumerable<KeyValuePair<string,Object>> implementation

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() {
            return fields.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return fields.GetEnumerator();
        }

        #endregion IEnumerable<KeyValuePair<string,Object>> implementation
    }
}
