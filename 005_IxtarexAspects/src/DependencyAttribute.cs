using System;

namespace Ixtarex.Aspects
{
    /// <summary>
    /// Declares, for the named library, the type that stands in for another one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(string library, Type implementation, Type replaced)
        {
        }
    }
}
