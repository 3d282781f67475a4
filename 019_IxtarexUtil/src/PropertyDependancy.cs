/*
 * Attributes that tie a field, method or property to a bool member named by PropertyName on the
 * same instance, giving enable and visibility conditions; the Not variants stand for the inverted
 * condition. VerbAttribute.VerbInfo reads EnabledIf, VisibleIf and VisibleIfNot from a verb method
 * and resolves the name against the verb's instance with PropertyReference. When the name doesn't
 * resolve, VerbInfo treats the verb as enabled or visible.
 */
using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Get using the following format: EnabledIfAttribute -> EnabledIf
    /// </summary>
    public abstract class PropertyDependantAttribute : Attribute
    {
        /// <summary>
        /// Protected, so the name can only be set through a subclass constructor; it is stored as
        /// given and not checked against any member here.
        /// </summary>
        protected PropertyDependantAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Gets the name of the local property
        /// </summary>
        public string PropertyName
        {
            get;
            private set;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property)]
    public class EnabledIfAttribute : PropertyDependantAttribute
    {
        public EnabledIfAttribute(string propertyName)
            : base(propertyName)
        {
        }

        private bool IsEnabled(object instance)
        {
            return (bool)PropertyReference.GetLocalValue(instance, PropertyName);
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property)]
    public class EnabledIfNotAttribute : PropertyDependantAttribute
    {
        public EnabledIfNotAttribute(string propertyName)
            : base(propertyName)
        {
        }

        private bool IsEnabled(object instance)
        {
            return !(bool)PropertyReference.GetLocalValue(instance, PropertyName);
        }
    }

    /// <summary>
    /// When a method has both VisibleIf and VisibleIfNot, VerbInfo.Visible lets a resolved
    /// VisibleIf decide and looks at VisibleIfNot only if VisibleIf is absent or unresolved.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property)]
    public class VisibleIfAttribute : PropertyDependantAttribute
    {
        public VisibleIfAttribute(string propertyName)
            : base(propertyName)
        {
        }

        private bool IsVisible(object instance)
        {
            return (bool)PropertyReference.GetLocalValue(instance, PropertyName);
        }

    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property)]
    public class VisibleIfNotAttribute : PropertyDependantAttribute
    {
        public VisibleIfNotAttribute(string propertyName)
            : base(propertyName)
        {
        }

        private bool IsVisible(object instance)
        {
            return !(bool)PropertyReference.GetLocalValue(instance, PropertyName);
        }
    }
}
