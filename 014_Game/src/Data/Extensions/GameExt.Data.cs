using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Components;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;

namespace Game.Utils.Extensions
{
    /// <summary>
    /// The game data's piece of GameExt: instance copies for table rows, template (JSON) value
    /// lookups by path, and the level settings.
    /// </summary>
    public static partial class GameExt
    {
        #region Copies

        /// <summary>
        /// Copies the instance fields that type declares from src to dst; with inherited, the
        /// fields of its base types too. The copy is shallow: cells and tables are shared.
        /// </summary>
        public static void CopyInstance(Type type, object src, object dst, bool inherited)
        {
            if (src == null || dst == null)
                return;

            for (var t = type; t != null && t != typeof(object); t = inherited ? t.BaseType : null)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(dst, field.GetValue(src));
            }
        }

        /// <summary>
        /// The copy constructors' form: copies what type declares, so each level of a class
        /// hierarchy copies its own fields.
        /// </summary>
        public static void CopyInstance(this object self, Type type, object src, object dst) => CopyInstance(type, src, dst, false);

        #endregion

        #region Values

        public static bool IsEqual(float a, float b) => Math.Abs(a - b) < 1e-5f;

        public static string ToDebug(this string self) => self == null ? "null" : "\"" + self + "\"";

        #endregion

        #region Collections

        public static void AddRange<T>(this ICollection<T> self, IEnumerable<T> items)
        {
            foreach (var item in items)
                self.Add(item);
        }

        /// <summary>
        /// The position of the first element that matches, -1 when none does.
        /// </summary>
        public static int FindIndex<T>(this IEnumerable<T> self, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (var item in self)
            {
                if (predicate(item))
                    return index;
                ++index;
            }
            return -1;
        }

        #endregion

        #region Templates

        /// <summary>
        /// The value at path ("a.b" reads b in the object a) as T, or defaultValue when a step is
        /// missing or null or the value does not convert.
        /// </summary>
        public static T FindValue<T>(this JObject self, string path, T defaultValue = default(T), char separator = '.')
            => self.TryFindValue(path, out T value, defaultValue, separator) ? value : defaultValue;

        public static bool TryFindValue<T>(this JObject self, string path, out T value, T defaultValue = default(T), char separator = '.')
        {
            value = defaultValue;

            JToken token = self;
            foreach (var key in path.Split(separator))
            {
                token = (token as JObject)?[key];
                if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                    return false;
            }

            try
            {
                value = token.ToObject<T>();
                return true;
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                value = defaultValue;
                return false;
            }
        }

        #endregion

        #region World components

        /// <summary>
        /// The level's settings component, which holds the active data scope.
        /// </summary>
        public static GameDllComponent GetLevelSettings(this World world) => GameDllComponent.SafeLoader.GetInst(world);

        #endregion
    }
}
