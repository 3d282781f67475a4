using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Marks whether a component type is kept when running headless; DeviceEventDispatcherComponent
    /// passes false.
    /// </summary>
    public class KeepInHeadlessModeAttribute : Attribute
    {
        public bool Keep { get; private set; }
        public KeepInHeadlessModeAttribute(bool keep)
        {
            Keep = keep;
        }
    }

    public class EditorOnlyAttribute : Attribute
    {
        public EditorOnlyAttribute()
        {
        }
    }

    public class PassCheckSumAttribute : Attribute
    {
        public PassCheckSumAttribute()
        {
        }
    }

    public class ComponentAttribute : Attribute
    {
        public string CategoryAndName { get; private set; }
        public bool Hidden { get; private set; }
        public string DefaultIcon { get; private set; }
        /// <summary>
        /// DefaultIcon is never set here and stays null.
        /// </summary>
        public ComponentAttribute(string categoryAndName, bool hidden = false)
        {
            CategoryAndName = categoryAndName;
            Hidden = hidden;
        }
    }
}
