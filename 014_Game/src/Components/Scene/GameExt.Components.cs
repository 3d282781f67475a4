using System;
using System.Collections.Generic;
using System.Linq;
using Game.Online;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Templates;

namespace Game.Utils.Extensions
{
    /// <summary>
    /// The piece of the game's shortcuts that the profile, market, DLC and clan competition
    /// components call.
    /// </summary>
    public static partial class GameExt
    {
        /// <summary>
        /// True when the world shows the local player's own tycoon, not a visited one.
        /// </summary>
        public static Game.Components.Map.GroundComponent GetGround(this World world) => Game.Components.Map.GroundComponent.SafeLoader.GetInst(world);

        public static bool IsLocalTycoon(this World world)
        {
            var client = world.GetGameClient();
            return client != null && client.IsTycoon && !client.VisitedPlayer;
        }

        /// <summary>
        /// True while the world holds no level, or the empty level file (GameDll.NEW_LEVEL).
        /// </summary>
        public static bool IsEmptyScene(this World world)
            => string.IsNullOrEmpty(world.CurrentLevelPath) || world.CurrentLevelPath == GameDll.NEW_LEVEL;

        /// <summary>
        /// True once a level other than the empty one has finished loading.
        /// </summary>
        public static bool IsSceneLoaded(this World world)
            => world != null && !world.IsEmptyScene() && world.PlayMode != PlayMode.Loading;

        /// <summary>
        /// Marks a synchronized property of the component dirty (or clean) for the next sync.
        /// </summary>
        public static void SetDirty(Component component, string propertyName, bool dirty)
            => component.World?.GetSynchronization()?.SetComponentPropertyDirtyValue(component, propertyName, dirty);

        /// <summary>
        /// True when the object and every parent up to the root can be saved.
        /// </summary>
        public static bool WillBeSaved(this GameObject self)
        {
            for (var go = self; go != null; go = go.Parent)
            {
                if (!go.CanSave)
                    return false;
            }
            return true;
        }

        public static bool WillBeSaved(this Component self) => self.CanSave && (self.GameObject?.WillBeSaved() ?? false);

        /// <summary>
        /// Every object met in the given direction that the predicate accepts; the predicate runs
        /// on each object before the call returns.
        /// </summary>
        public static List<GameObject> FindObjectsByPredicate(this GameObject self, FindDirection direction, Func<GameObject, bool> predicate)
            => self.Traverse(direction).Where(predicate).ToList();

        /// <summary>
        /// Marks a property of a templated node as overridden (or not), for the three kinds of
        /// templated node, which each keep their own override set.
        /// </summary>
        public static void SetTemplateOverride(this ITemplatable self, TName name, bool value)
        {
            switch (self)
            {
                case Component component: component.SetTemplateOverride(name, value); break;
                case GameObject gameObject: gameObject.SetTemplateOverride(name, value); break;
                case DisplayObject displayObject: displayObject.SetTemplateOverride(name, value); break;
                default: throw new ArgumentException($"{self?.GetType().Name ?? "null"} keeps no template overrides", nameof(self));
            }
        }

        /// <summary>
        /// The value stored under the key, or the default value when the key is absent.
        /// </summary>
        public static TValue SafeGet<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key, TValue defaultValue = default(TValue))
            => self != null && key != null && self.TryGetValue(key, out var value) ? value : defaultValue;

        /// <summary>
        /// A 32-bit FNV-1a hash of the string's UTF-16 code units; unlike GetHashCode it is the
        /// same in every run.
        /// </summary>
        public static int ToHash32(this string self)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in self)
                {
                    hash = (hash ^ (byte)c) * 16777619;
                    hash = (hash ^ (byte)(c >> 8)) * 16777619;
                }
                return (int)hash;
            }
        }

        /// <summary>
        /// Calls every handler of the delegate in turn; a handler that throws is logged and the
        /// others still run. Nothing happens for a null delegate.
        /// </summary>
        public static void SafeInvoke(this Delegate self, params object[] args)
        {
            if (self == null)
                return;
            foreach (var handler in self.GetInvocationList())
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Ixtarex.Log.Error($"{handler.Method.Name} failed", exception: e.InnerException);
                }
            }
        }

        public static void EnqueueRange<T>(this Queue<T> self, IEnumerable<T> items)
        {
            foreach (var item in items)
                self.Enqueue(item);
        }

        /// <summary>
        /// TryGetValue that answers false, with the default value, for a null dictionary or key.
        /// </summary>
        public static bool SafeTryGet<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key, out TValue value)
        {
            if (self == null || key == null)
            {
                value = default(TValue);
                return false;
            }
            return self.TryGetValue(key, out value);
        }

        /// <summary>
        /// Adds the entry, or replaces the value already stored under the key; false, with nothing
        /// stored, for a null dictionary or key.
        /// </summary>
        public static bool SafeAdd<TKey, TValue>(this Dictionary<TKey, TValue> self, TKey key, TValue value)
        {
            if (self == null || key == null)
                return false;
            self[key] = value;
            return true;
        }

        /// <summary>
        /// The midnight that starts the day of the date.
        /// </summary>
        public static DateTime GetMidnight(this DateTime self) => self.Date;

        /// <summary>
        /// The time in whole seconds as SmartSeconds counts them: rounded up, never negative.
        /// </summary>
        public static TimeSpan SmartTime(this TimeSpan self) => TimeSpan.FromSeconds(self.SmartSeconds());

        public static string WithMaxLength(this string self, int maxLength)
            => self == null || self.Length <= maxLength ? self : self.Substring(0, maxLength);

        /// <summary>
        /// The value at ratio (0..1) between min and max, rounded to the nearest integer.
        /// </summary>
        public static int LerpI(this double ratio, int min, int max)
            => (int)Math.Round(min + (max - min) * ratio);

        public static TimeSpan Lerp(this double ratio, TimeSpan min, TimeSpan max)
            => TimeSpan.FromTicks(min.Ticks + (long)Math.Round((max.Ticks - min.Ticks) * ratio));
    }
}
