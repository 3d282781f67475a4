using System;

namespace Ixtarex.Engine.UI.Diagnostics
{
    /// <summary>
    /// Attribute that marks a static method or property to be shown in the debug menu under the given category.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class DebugAttribute : Attribute
    {
        public string Category { get; private set; }

        /// <summary>
        /// The category text is also the button label and the filter key in the menu.
        /// </summary>
        public DebugAttribute(string category)
        {
            Category = category;
        }
    }

    /// <summary>
    /// Names the property that supplies the choices for a debug method parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class DebugMethodParamAttribute : Attribute
    {
        public string ChoicesPropertySource { get; private set; }

        public DebugMethodParamAttribute(string choicesPropertySource)
        {
            ChoicesPropertySource = choicesPropertySource;
        }
    }

    /// <summary>
    /// DebugMethods that are marked with this attribute signal that the menu data changed
    /// as soon as they are executed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class DebugMethodChangedDataAttribute : Attribute
    {
        public DebugMethodChangedDataAttribute()
        {

        }
    }

    /// <summary>
    /// Attribute that specified a range of values for a property. Used to generate the slider UI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DebugRangeAttribute : Attribute
    {
        public float MinValue { get; private set; }
        public float MaxValue { get;private set; }
        public float Interval { get;private set; }
        public float DefaultValue { get;private set; }

        /// <summary>
        /// Without a default, the default value is int.MinValue. The step between values defaults
        /// to 0.01.
        /// </summary>
        public DebugRangeAttribute(float minValue, float maxValue, float defaultValue = int.MinValue, float interval = 0.01f)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            DefaultValue = defaultValue;
            Interval = interval;
        }
    }
}
