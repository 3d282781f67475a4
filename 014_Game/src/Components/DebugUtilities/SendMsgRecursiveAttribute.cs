using System;

namespace Game.Components.DebugUtilities
{
    /// <summary>
    /// Marks a component whose messages are meant for its object's children as well.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SendMsgRecursiveAttribute : Attribute
    {
    }
}
