using System;

namespace Ixtarex.Util
{
    /// <summary>
    /// Marks an attribute class that applies to the member itself, not to the items of a collection
    /// member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NonCollectionAttribute : Attribute
    {
    }
}
