using System;

namespace Ixtarex.Aspects
{
    // Markers for the aspect weaver that single menus carry (level unlocks, daily quests,
    // newspaper); like AspectAttribute they carry no data at run time.

    /// <summary>
    /// Marks the member the weaver fills while the control initialises.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class FastInitAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class FastAspectAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class FastAccessAspectAttribute : Attribute
    {
    }
}
