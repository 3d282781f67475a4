using System;

namespace Game.Engine
{
    /// <summary>
    /// Marks a component type that templates may name as a node's extended type in place of the
    /// engine type it derives from. Marker only; it carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExtendedTypeAttribute : Attribute
    {
    }
}
