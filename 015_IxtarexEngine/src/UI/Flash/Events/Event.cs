using Ixtarex.Engine.UI.Input;

namespace Ixtarex.Engine.UI.Flash.Events
{
    /// <summary>
    /// Dispatch phases: from the root down to the target, at the target, then back up the tree.
    /// </summary>
    public enum EventPhase
    {
        Capturing,
        Target,
        Bubbling
    }

    /// <summary>
    /// Returns the delegate to invoke for the given target dispatcher.
    /// </summary>
    public delegate System.MulticastDelegate FunctionDelegate(EventDispatcher target);
    public delegate void EventDelegate(object sender, Event e);
}
