using System;

namespace Ixtarex.Aspects
{
    // Weaver markers that single menus carry (currency button, account conflict menu, store
    // item); like AspectAttribute they carry no data at run time.

    [AttributeUsage(AttributeTargets.Class)]
    public class AllowFastAccessAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AspectedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ReloadableAttribute : Attribute
    {
    }
}
