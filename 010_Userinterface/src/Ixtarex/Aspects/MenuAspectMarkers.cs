using System;

namespace Ixtarex.Aspects
{
    // Markers over single menus (car customization, liveries, orders); like AspectAttribute they
    // carry no data at run time.

    /// <summary>
    /// The weaving a class asks for in [Aspect(Aspects.X)].
    /// </summary>
    public enum Aspects
    {
        DynamicMethodBody,
        Fastaccess,
        UserInterface
    }

    [AttributeUsage(AttributeTargets.All)]
    public class SingletonAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class CacheAttribute : Attribute
    {
        public CacheAttribute(int size)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class CatchAllAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class TEMPLATEAttribute : Attribute
    {
        public string namingPriority { get; set; }
    }
}
