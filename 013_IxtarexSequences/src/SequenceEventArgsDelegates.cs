using System;
using System.Runtime.CompilerServices;

namespace Ixtarex.Sequences
{
    #region delegates
    /// <summary>
    /// Delegate to pop the event in the event queue
    /// </summary>
    public delegate void PopEventCallback();

    /// <summary>
    /// Delegate to push a managed event in the queue
    /// </summary>
    /// <param name="eventName">event name</param>
    public delegate void PushEventManagedStringCallback([CallerMemberName] string eventName = null);

    /// <summary>
    /// Delegate to push a native marshaled event in the queue
    /// </summary>
    /// <param name="nativeString">string in native encoding</param>
    public delegate void PushEventNativeStringCallback(IntPtr nativeString);
    #endregion
}
