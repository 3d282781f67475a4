using System.Collections.Generic;
using System.Reflection;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Animation.Plugin
{
    /// <summary>
    /// Tweens a named pseudo-property that is not a plain field or property of the target: the
    /// plugin works out its start and end values and applies each step itself.
    /// </summary>
    public abstract class TweenPlugin
    {
        private static readonly Dictionary<string, TweenPlugin> plugins = new Dictionary<string, TweenPlugin>
        {
            [DisplayObjectSizePlugin.Scale] = new DisplayObjectSizePlugin(DisplayObjectSizePlugin.Scale),
            [DisplayObjectSizePlugin.ScaleX] = new DisplayObjectSizePlugin(DisplayObjectSizePlugin.ScaleX),
            [DisplayObjectSizePlugin.ScaleY] = new DisplayObjectSizePlugin(DisplayObjectSizePlugin.ScaleY),
            [DisplayObjectSizePlugin.Width] = new DisplayObjectSizePlugin(DisplayObjectSizePlugin.Width),
            [DisplayObjectSizePlugin.UpdateScale] = new DisplayObjectSizePlugin(DisplayObjectSizePlugin.Scale),
            [DisplayObjectSizePlugin.UpdateAlpha] = new DisplayObjectSizePlugin(DisplayObjectSizePlugin.UpdateAlpha),
            [DisplayObjectSizePlugin.Angle] = new DisplayObjectSizePlugin(DisplayObjectSizePlugin.Angle),
            [ScrollPanePositionPlugin.Value] = new ScrollPanePositionPlugin(),
        };

        public static void Register(string propertyName, TweenPlugin plugin)
        {
            plugins[propertyName] = plugin;
        }

        public static bool IsPluginProperty(string propertyName)
        {
            return plugins.ContainsKey(propertyName);
        }

        public static TweenPlugin GetPlugin(string propertyName)
        {
            TweenPlugin plugin;
            plugins.TryGetValue(propertyName, out plugin);
            return plugin;
        }

        /// <summary>
        /// The given values are null when the tween has none for the property.
        /// </summary>
        public abstract void SetFromTo(object target, Tween tween, object fromValue, object toValue, out object from, out object to);

        public abstract void SetValue(object target, Tween tween, object from, object to, double currentTimeValue, double timeRatio);
    }

    public static class TweenValuesExtensions
    {
        /// <summary>
        /// Reads a public field or property of a values object, such as an anonymous
        /// new { X = 10 }; null when it has none of that name.
        /// </summary>
        public static object Get(this object values, string name)
        {
            FieldOrPropertyInfo info = MoreReflection.GetFieldOrProperty(values.GetType(), name, BindingFlags.Public | BindingFlags.Instance);
            return info?.GetValue(values);
        }
    }
}
