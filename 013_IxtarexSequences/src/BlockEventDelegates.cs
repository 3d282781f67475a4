using System;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// delegate for block events (block added, changed, removed)
    /// </summary>
    public delegate void BlockEventHandler(object sender, BlockEventArgs e);

    /// <summary>
    /// delegate for script contexts added to or removed from a debug context
    /// </summary>
    public delegate void ContextEventHandler(object sender, ContextEventArg e);

    /// <summary>
    /// delegate for the flow an event block, a loop or a method's EventOut starts
    /// </summary>
    public delegate void EventTriggeredEventHandler(object sender, EventTriggeredEventArgs e);

    /// <summary>
    /// Delegate to turn an event name into a string in native encoding
    /// </summary>
    public delegate IntPtr CreateNativeStringCallback(string eventName);
}
