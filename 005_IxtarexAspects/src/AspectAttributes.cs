using System;

namespace Ixtarex.Aspects
{
    /// <summary>
    /// Marks a class for the aspect weaver; it carries no data at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AspectAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a type or member whose fast-access tokens the weaver generates, with the names of
    /// further members to include.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field)]
    public class FastTokenAttribute : Attribute
    {
        public FastTokenAttribute(params string[] members)
        {
        }
    }
}
