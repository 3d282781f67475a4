/*
 * Wraps a string-to-object dictionary whose keys are stored with a leading underscore, and adds
 * typed reads, copies and JSON export. Each public key-based method first passes the key through
 * GetFixedKey, so "score" and "_score" name the same entry. ToJObjectNoUnderscore strips the
 * prefix again for output. Each change made through these methods, and each replacement of the
 * backing dictionary, raises PropertyChanged with the name "customProperties". The implicit
 * conversions wrap an existing dictionary as is and unwrap to the same instance, so the wrapper
 * and the raw dictionary share their entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace EngineOnline.OnlinePlatform
{
    public class CustomProperties : IEnumerable<KeyValuePair<string, object>>, INotifyPropertyChanged
    {

        public CustomProperties()
        {
            customProperties = new Dictionary<string, object>();
        }
        private Dictionary<string, object> _customProperties;
        [Ixtarex.Util.Serialize]
        Dictionary<string, object> customProperties
        {
            get { return _customProperties; }
            set
            {
                if (_customProperties != value)
                {
                    _customProperties = value;
                    OnPropertyChanged("customProperties");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Never overwrites: a second Add with an existing key is ignored without error, unlike
        /// Dictionary.Add.
        /// </summary>
        public void Add(string key, object value)
        {
            AddIfNotExists(key, value);
        }

        public void AddIfNotExists(string key, object value)
        {
            key = GetFixedKey(key);
            // GetFixedKey leaves an already prefixed key unchanged, so fixing the key again inside
            // TryGetValue gives the same key.
            if (!TryGetValue(key, out _))
            {
                customProperties.Add(key, value);
                OnPropertyChanged("customProperties");
            }
        }

        public object AddOrReplace(string key, object value)
        {
            key = GetFixedKey(key);
            if (customProperties.ContainsKey(key))
            {
                customProperties[key] = value;
                OnPropertyChanged("customProperties");
            }
            else
            {
                customProperties.Add(key, value);
                OnPropertyChanged("customProperties");
            }
            return value;
        }

        public bool ContainsKey(string key)
        {
            return customProperties.ContainsKey(GetFixedKey(key));
        }

        public bool Remove(string key)
        {
            if (customProperties.Remove(GetFixedKey(key)))
            {
                OnPropertyChanged("customProperties");
                return true;
            }

            return false;
        }

        public bool TryGetValue(string key, out object value)
        {
            return customProperties.TryGetValue(GetFixedKey(key), out value);
        }

        /// <summary>
        /// Keys in the wrapped dictionary are not rewritten. Entries stored without an underscore
        /// cannot be reached through the key methods, which always look up the prefixed form.
        /// </summary>
        public static implicit operator CustomProperties(Dictionary<string, object> customProperties)
        {
            var properties = new CustomProperties();
            properties.customProperties = customProperties ?? new Dictionary<string, object>();
            return properties;
        }

        public static implicit operator Dictionary<string, object>(CustomProperties customProperties)
            => customProperties.customProperties;
        /// <summary>
        /// The unused ignore parameter gives this overload and the class-constrained one different
        /// signatures, so both can be named Get.
        /// </summary>
        public T Get<T>(string key, T defaultValue, RequireStruct<T> ignore = default) where T : struct
        {
            var type = typeof(T);
            string keyFixed = GetFixedKey(key);
            if (!customProperties.ContainsKey(keyFixed))
                return defaultValue;

            object storedValue;
            // Enums are read from their string form. A stored name or its number as text parses,
            // and a failed parse returns defaultValue.
            if (MoreReflection.IsEnum(type))
            {
                var str = customProperties[keyFixed].ToString();
                if (Enum.TryParse<T>(str, out var value))
                    return value;
                return defaultValue;
            }

            storedValue =
                customProperties[keyFixed];
            // A string is parsed by finding the type's static TryParse(string, out T) through
            // reflection, so "42" read as int gives 42. On this path a failed parse, or a type
            // without such a TryParse, returns default(T) and not defaultValue.
            if (storedValue is string)
            {
                var method = type.GetMethodInfos(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x => x.Name == "TryParse" && x.IsStatic
                    && x.GetParameters().Length == 2 && x.GetParameters()[0].ParameterType == typeof(string)
                    && x.GetParameters()[1].ParameterType == type.MakeByRefType());
                var param = new object[2] { storedValue.ToString(), null };
                var res = method?.Invoke(null, param);
                if (res is bool ok && ok)
                    return (T)param[1];
                else
                    return default;
            }
            // Other values go through Convert.ChangeType, so a stored long 5 read as int gives 5.
            // An incompatible value throws here.
            return (T)Convert.ChangeType(customProperties[keyFixed], type);
        }

        /// <summary>
        /// Returns the stored object only when its runtime type is T or derives from it. Any other
        /// stored type yields defaultValue.
        /// </summary>
        public T Get<T>(string key, T defaultValue, RequireClass<T> ignore = default) where T : class
        {
            var type = typeof(T);
            string keyFixed = GetFixedKey(key);
            if (!customProperties.ContainsKey(keyFixed))
                return defaultValue;

            var storedValue = customProperties[keyFixed];
            var storedType = storedValue.GetType();
            if (type.IsAssignableFrom(storedType))
                return (T)storedValue;
            return defaultValue;
        }

        /// <summary>
        /// Example: "level" becomes "_level", while "_level" is kept as is.
        /// </summary>
        private static string GetFixedKey(string key)
        {
            if (key.StartsWith("_"))
                return key;
            return "_" + key;
        }

        /// <summary>
        /// Removes exactly one leading underscore, so a key stored as "__x" is output as "_x".
        /// </summary>
        private static string GetUnfixedKey(string key)
        {
            if (key.StartsWith("_"))
                return key.Substring(1);
            return key;
        }
        /// <summary>
        /// Yields the stored keys with their underscore prefix.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            foreach (var e in customProperties)
                yield return e;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Builds a new dictionary that holds the same value objects, so mutable values stay shared
        /// with the original.
        /// </summary>
        public CustomProperties ShallowCopy()
        {
            var copy = new CustomProperties();
            copy.customProperties = customProperties.ToDictionary(x => x.Key, x => x.Value);
            return copy;
        }

        /// <summary>
        /// Round-trips the dictionary through BinaryFormatter, so the values are copied as well.
        /// Every stored value must be serializable, or Serialize throws.
        /// </summary>
        public CustomProperties DeepCopy()
        {
            var copy = new CustomProperties();
            using (Stream stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, customProperties);
                stream.Position = 0;
                copy.customProperties = (Dictionary<string, object>)formatter.Deserialize(stream);
            }
            return copy;
        }

        public JObject ToJObject()
        {
            var j = new JObject();
            foreach (var e in customProperties)
            {
                // Keys keep their underscore here. Each value is converted with Newtonsoft's
                // default serializer.
                j.Add(e.Key, JToken.FromObject(e.Value));
            }

            return j;
        }

        public JObject ToJObjectNoUnderscore()
        {
            var j = new JObject();
            foreach (var e in customProperties)
            {
                // Output names drop the prefix, so "_score" becomes "score".
                j.Add(GetUnfixedKey(e.Key), JToken.FromObject(e.Value));
            }

            return j;
        }
    }
}
