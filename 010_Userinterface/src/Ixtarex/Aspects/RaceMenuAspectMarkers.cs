using System;

namespace Ixtarex.Aspects
{
    // Markers for the aspect weaver that only the race menus use; like AspectAttribute they carry
    // no data at run time.

    /// <summary>
    /// Marks the constructor the weaver runs the initialisation aspects from.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class InitAttribute : Attribute
    {
    }

    /// <summary>
    /// How the weaver creates the layout of a method marked with <see cref="UilAttribute"/>.
    /// </summary>
    public enum CreateMode
    {
        Auto
    }

    /// <summary>
    /// Marks the method that builds the layout of a control.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class UilAttribute : Attribute
    {
        public UilAttribute(CreateMode mode)
        {
            Mode = mode;
        }

        public CreateMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class OpenSourceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class AspectisedAttribute : Attribute
    {
    }

    /// <summary>
    /// The join point an <see cref="AspectAttribute"/> pointcut selects.
    /// </summary>
    public enum PointcutEnum
    {
        METHOD_EXECUTION
    }
}
