using System;

namespace Game.Components.Cheats
{
    /// <summary>
    /// Marks a cheat member that other parts of the game set or subscribe to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ParamAttribute : Attribute
    {
    }
}
