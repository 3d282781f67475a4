/*
 * Passes profiler calls to static callbacks that the host assigns. When a callback is unset, the
 * call does nothing and CreateNativeString returns IntPtr.Zero. Both PushEvent overloads and
 * PopEvent carry Conditional("ENABLE_PROFILER"), so callers built without that symbol compile them
 * out, while CreateNativeString always runs.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace Ixtarex.Sequences
{
    public class Profiler
    {
        public static CreateNativeStringCallback CreateNativeStringCallback;
        public static PushEventManagedStringCallback PushEventManagedStringCallback;
        public static PushEventNativeStringCallback PushEventNativeStringCallback;
        public static PopEventCallback PopEventCallback;

        public static IntPtr CreateNativeString(string eventName)  
        {
            CreateNativeStringCallback callback = CreateNativeStringCallback;
            if(callback != null)
            {
                return callback(eventName);
            }
            return IntPtr.Zero;
        }
        
        /// <summary>
        /// When called with no argument, CallerMemberName supplies the calling member's name as the
        /// event name.
        /// </summary>
        [Conditional("ENABLE_PROFILER")]
        public static void PushEvent([CallerMemberName] String eventName = null)        
        {
            PushEventManagedStringCallback?.Invoke(eventName);
        }
        
        [Conditional("ENABLE_PROFILER")]
        public static void PushEvent(IntPtr nativeString)
        {
            PushEventNativeStringCallback?.Invoke(nativeString);
        }
        
        [Conditional("ENABLE_PROFILER")]
        public static void PopEvent() 
        {
            PopEventCallback?.Invoke();
        }
    }
}
