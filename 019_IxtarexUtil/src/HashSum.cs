/*
 * Builds deterministic integer hashes from primitive values, strings and sequences by folding each
 * part into a running value with value * 31 + part, starting from 17. A static table maps runtime
 * types to generator functions. The static constructor fills it for eight primitive types, and
 * RegisterGenerator lets callers add more before hashing their own types. FromObject picks a
 * generator by type, and the sequence methods call a generator for every element. An optional
 * Logger receives one line per hashed value, indented by the current nesting depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Util
{
    public partial struct HashSum
    {
        /// <summary>
        /// Seed for every fold; an empty sequence or empty string hashes to 17.
        /// </summary>
        public static readonly HashSum Default = new HashSum(17);

        public int Value { get { return value; } }

        int value;

        /// <summary>
        /// Keyed by the exact runtime type, so a derived type needs its own entry.
        /// </summary>
        static Dictionary<Type, Func<object, HashSum>> hashGenerators = new Dictionary<Type, Func<object, HashSum>>();

        public static Action<string> Logger;
        /// <summary>
        /// Nesting level of FromEnumerable calls, used only to indent log lines.
        /// </summary>
        static int loggerDepth = 0;

        #region CONSTRUCTORS
        public HashSum(int value) { this.value = value; }
        #endregion

        #region METHODS
        public bool Equals(HashSum b) { return Value == b.Value; }
        /// <summary>
        /// Mutates this value; the arithmetic wraps on overflow unless overflow checking is enabled
        /// for the build.
        /// </summary>
        public void Append(HashSum other) { value = value * 31 + other.Value; }
        #endregion

        #region OPERATORS
        public static explicit operator HashSum(int hash) { return new HashSum(hash); }
        public static explicit operator int(HashSum hash) { return hash.Value; }
        #endregion

        #region STATIC_METHODS
        public static HashSum FromObject(object o)
        {
            // Enums use the int generator, which unboxes them as int. A null argument fails at
            // GetType, and a type with no generator raises KeyNotFoundException.
            var generator = GetGenerator(o is Enum ? typeof(int) : o.GetType());
            if (generator == null) { throw new KeyNotFoundException("No hash generator was registered for type : " + o.GetType().ToString()); }
            var hash = generator(o);
            if (Logger != null) { Log(hash, o); }
            return hash;
        }

        public static HashSum FromObjects(params object[] args)
        {
            return FromEnumerable(args);
        }

        public static HashSum FromEnumerable(System.Collections.Generic.IEnumerable<object> enumerable)
        {
            return FromEnumerable(enumerable, FromObject);
        }

        public static HashSum FromEnumerable<T>(System.Collections.Generic.IEnumerable<T> enumerable)
        {
            return FromEnumerable(enumerable.Cast<object>());
        }

        /// <summary>
        /// Folds each element's hash into 17 in order, so order matters: FromObjects(1, 2) gives 17
        /// * 31 + 1 = 528, then 528 * 31 + 2 = 16370. Log reports the running value before each
        /// append.
        /// </summary>
        public static HashSum FromEnumerable<T>(System.Collections.Generic.IEnumerable<T> enumerable, Func<T, HashSum> generator)
        {
            ++loggerDepth;
            var result = Default;
            foreach (var el in enumerable)
            {
                var hash = generator(el);
                if (Logger != null) { Log(result, el); }
                result.Append(hash);
            }

            --loggerDepth;
            return result;
        }
        #endregion

        #region GENERATOR
        public static void RegisterGenerator(Type type, Func<object, HashSum> generator)
        {
            // Dictionary.Add throws if the type is already registered, including the eight
            // built-in types.
            hashGenerators.Add(type, generator);
        }

        public static Func<object, HashSum> GetGenerator(Type type)
        {
            Func<object, HashSum> ret = null;
            bool found = hashGenerators.TryGetValue(type, out ret);
            if (!found) { return null; }
            return ret;
        }

        static HashSum()
        {
            RegisterGenerator(typeof(bool), (x) => { return ComputeHash((bool)x); });
            RegisterGenerator(typeof(int), (x) => { return ComputeHash((int)x); });
            RegisterGenerator(typeof(uint), (x) => { return ComputeHash((uint)x); });
            RegisterGenerator(typeof(long), (x) => { return ComputeHash((long)x); });
            RegisterGenerator(typeof(ulong), (x) => { return ComputeHash((ulong)x); });
            RegisterGenerator(typeof(float), (x) => { return ComputeHash((float)x); });
            RegisterGenerator(typeof(double), (x) => { return ComputeHash((double)x); });
            RegisterGenerator(typeof(string), (x) => { return ComputeHash((string)x); });
        }

        public static HashSum ComputeHash(bool x) { return (HashSum)(x ? 1 : 0); }
        public static HashSum ComputeHash(int x) { return (HashSum)x; }
        public static HashSum ComputeHash(uint x) { return (HashSum)(int)x; }
        /// <summary>
        /// Folds the two 32-bit halves with XOR: for 1L &lt;&lt; 32 the low half is 0 and the high
        /// half is 1, giving 1.
        /// </summary>
        public static HashSum ComputeHash(long x) { return (HashSum)((int)x ^ (int)(x >> 32)); }
        public static HashSum ComputeHash(ulong x) { return (HashSum)((int)x ^ (int)(x >> 32)); }
        /// <summary>
        /// Uses the raw IEEE bit pattern as the hash; 0 == -0 is true, so both zeros map to 0 even
        /// though their bits differ.
        /// </summary>
        public static unsafe HashSum ComputeHash(float x)
        {
            if (x == 0) { return (HashSum)0; } //avoid the '-0' case
            return (HashSum)(*(int*)&x);
        }
        public static unsafe HashSum ComputeHash(double x)
        {
            if (x == 0) { return (HashSum)0; } //avoid the '-0' case
            // Reinterprets the double's 64 bits and folds them the same way as ComputeHash(long).
            var bits = *(long*)&x;
            return (HashSum)((int)bits ^ (int)(bits >> 32));
        }
        /// <summary>
        /// Folds each char in like FromEnumerable, so the hash is the same in every process (unlike
        /// string.GetHashCode). Example: "a" gives 17 * 31 + 97 = 624.
        /// </summary>
        public static HashSum ComputeHash(string x)
        {
            var result = Default;
            foreach (var c in x)
                result.Append((HashSum)(int)c);
            return result;
        }
        #endregion

        #region LOGGER

        private static void Log(HashSum hash, object source)
        {
            // Indents by one space per nesting level before the asterisk, then writes the hash and
            // the source's ToString.
            string value = string.Format("HashSum:{0}*{1}({2})", new string(' ', loggerDepth), (int)hash, source);
            Logger(value);
        }
        #endregion
    }
}
