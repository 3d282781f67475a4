using System;

namespace Ixtarex.Aspects
{
    /// <summary>
    /// Marks a class for the aspect weaver; it carries no data at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class AspectAttribute : Attribute
    {
        public AspectAttribute()
        {
        }

        public AspectAttribute(params object[] args)
        {
        }

        public string Scope { get; set; }
    }

    /// <summary>
    /// Marks a type or member whose fast-access tokens the weaver generates, with the names of
    /// further members to include.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Delegate, AllowMultiple = true)]
    public class FastTokenAttribute : Attribute
    {
        public FastTokenAttribute(params string[] members)
        {
        }

        public FastTokenAttribute(int token)
        {
        }
    }
}
