using Ixtarex.Logs;
using Ixtarex.Templates;
using MonoTouch;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Entry point for external profilers.
    /// </summary>
    public class Profiler : IDisposable, INativeReference
    {
        [TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;
        private bool autoDestroy = true;
        private static PassThroughPostProcess passThroughPostProcess;

        [DllImport("nativeengine", EntryPoint = "Profiler_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_Destruct(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "Profiler_OpenTALROLINDebugger", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_OpenTALROLINDebugger();

        [DllImport("nativeengine", EntryPoint = "Profiler_PushEvent_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_PushEvent_private(string name);

        [DllImport("nativeengine", EntryPoint = "Profiler_PushEvent_private0", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_PushEvent_private0(IntPtr eventName);

        [DllImport("nativeengine", EntryPoint = "Profiler_PushEvent_private1", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_PushEvent_private1(string name, string description);

        [DllImport("nativeengine", EntryPoint = "Profiler_PushEvent_private2", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_PushEvent_private2(IntPtr eventName, IntPtr eventDescription);

        [DllImport("nativeengine", EntryPoint = "Profiler_PopEvent_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_PopEvent_private();

        [DllImport("nativeengine", EntryPoint = "Profiler_AddTimeEvent_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_AddTimeEvent_private(string name);

        [DllImport("nativeengine", EntryPoint = "Profiler_Start_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_Start_private();

        [DllImport("nativeengine", EntryPoint = "Profiler_Stop_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_Stop_private();

        [DllImport("nativeengine", EntryPoint = "Profiler_IsEnabled_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Profiler_IsEnabled_private();

        [DllImport("nativeengine", EntryPoint = "Profiler_GetEliminateRaster_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Profiler_GetEliminateRaster_private();

        [DllImport("nativeengine", EntryPoint = "Profiler_SetEliminateRaster_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_SetEliminateRaster_private([MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("nativeengine", EntryPoint = "Profiler_GetEliminateDrawCalls_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Profiler_GetEliminateDrawCalls_private();

        [DllImport("nativeengine", EntryPoint = "Profiler_SetEliminateDrawCalls_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_SetEliminateDrawCalls_private([MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("nativeengine", EntryPoint = "Profiler_GetStats", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_GetStats(IntPtr gameObject, IntPtr ret);

        [DllImport("nativeengine", EntryPoint = "Profiler_RegisterAllocation_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_RegisterAllocation_private(uint adress, string name, uint size, uint line);

        [DllImport("nativeengine", EntryPoint = "Profiler_RegisterAllocation_private0", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_RegisterAllocation_private0(uint adress, string name, uint size, uint line, uint allocator);

        [DllImport("nativeengine", EntryPoint = "Profiler_RegisterAllocator_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint Profiler_RegisterAllocator_private(string name);

        [DllImport("nativeengine", EntryPoint = "Profiler_SetEnableNetworkProfiling", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_SetEnableNetworkProfiling([MarshalAs(UnmanagedType.U1)] bool enableNetworkProfiling);

        [DllImport("nativeengine", EntryPoint = "Profiler_GetEnableNetworkProfiling", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Profiler_GetEnableNetworkProfiling();

        [DllImport("nativeengine", EntryPoint = "Profiler_ResetBitsSent_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_ResetBitsSent_private();

        [DllImport("nativeengine", EntryPoint = "Profiler_AddBitsSent_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_AddBitsSent_private(uint byteSent);

        [DllImport("nativeengine", EntryPoint = "Profiler_GetBitsSent", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Profiler_GetBitsSent();

        [DllImport("nativeengine", EntryPoint = "Profiler_GetEventTypeDefaultMode_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Profiler_GetEventTypeDefaultMode_private();

        [DllImport("nativeengine", EntryPoint = "Profiler_CreateEventType", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Profiler_CreateEventType(string context, [MarshalAs(UnmanagedType.U1)] bool enabled);

        [DllImport("nativeengine", EntryPoint = "Profiler_SetEventTypesDelegate", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Profiler_SetEventTypesDelegate(EventTypesFunction eventTypesDelegate);

        public Profiler()
        {
        }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // A zero handle means the object is either disposed or was never initialized, and
                // both cases throw here.
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        protected event Action Disposing;

        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            // Non-owning wrappers have nothing to release, so their finalizer is skipped entirely.
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            // The native object is destroyed only when this wrapper owns it. Zeroing the handle
            // afterwards makes a second CloseHandle call do nothing.
            if (self != IntPtr.Zero && autoDestroy)
            {
                Profiler_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        protected virtual void Dispose2(bool disposing)
        {
            // Dispose2 runs at most once. The Disposing event fires only on explicit disposal,
            // never from a finalizer path.
            if (disposed)
                return;

            if (disposing)
                Disposing?.Invoke();

            CloseHandle();
            disposed = true;
        }

        ~Profiler()
        {
            // The finalizer only warns and never frees the native handle. Native memory for an
            // undisposed owning instance is not reclaimed.
            Console.WriteLine("WARNING: Object of type Profiler was not disposed");
        }

        public static void OpenTALROLINDebugger()
        {
            Profiler_OpenTALROLINDebugger();
        }

        protected static void PushEvent_private(string name)
        {
            var marshal = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeName = marshal.MarshalManagedToNative(name);
            // The name is round-tripped through the UTF-8 marshaler and read back as an ANSI
            // string, so the native side receives the marshaled bytes. When the marshaler returns
            // a null pointer, the original managed string is passed unchanged.
            name = nativeName == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nativeName);
            Profiler_PushEvent_private(name);
            // The native copy is released only after the native call returns. Moving this cleanup
            // above the call would make PtrToStringAnsi's result the only copy left, but the
            // buffer must still outlive the read above.
            marshal.CleanUpNativeData(nativeName);
        }

        protected static void PushEvent_private(IntPtr eventName)
        {
            Profiler_PushEvent_private0(eventName);
        }

        protected static void PushEvent_private(string name, string description)
        {
            var marshal = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeName = marshal.MarshalManagedToNative(name);
            // Name and description are both marshaled before the call and released after it. Every
            // early exit added between marshaling and cleanup would leak the native buffers.
            name = nativeName == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nativeName);
            IntPtr nativeDescription = marshal.MarshalManagedToNative(description);
            description = nativeDescription == IntPtr.Zero ? description : Marshal.PtrToStringAnsi(nativeDescription);
            Profiler_PushEvent_private1(name, description);
            marshal.CleanUpNativeData(nativeName);
            marshal.CleanUpNativeData(nativeDescription);
        }

        protected static void PushEvent_private(IntPtr eventName, IntPtr eventDescription)
        {
            Profiler_PushEvent_private2(eventName, eventDescription);
        }

        protected static void PopEvent_private()
        {
            Profiler_PopEvent_private();
        }

        protected static void AddTimeEvent_private(string name)
        {
            var marshal = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeName = marshal.MarshalManagedToNative(name);
            name = nativeName == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nativeName);
            Profiler_AddTimeEvent_private(name);
            marshal.CleanUpNativeData(nativeName);
        }

        protected static void Start_private()
        {
            Profiler_Start_private();
        }

        protected static void Stop_private()
        {
            Profiler_Stop_private();
        }

        protected static bool IsEnabled_private()
        {
            return Profiler_IsEnabled_private();
        }

        protected static bool GetEliminateRaster_private()
        {
            return Profiler_GetEliminateRaster_private();
        }

        protected static void SetEliminateRaster_private([MarshalAs(UnmanagedType.U1)] bool value)
        {
            Profiler_SetEliminateRaster_private(value);
        }

        protected static bool GetEliminateDrawCalls_private()
        {
            return Profiler_GetEliminateDrawCalls_private();
        }

        protected static void SetEliminateDrawCalls_private([MarshalAs(UnmanagedType.U1)] bool value)
        {
            Profiler_SetEliminateDrawCalls_private(value);
        }

        protected static void RegisterAllocation_private(uint adress, string name, uint size, uint line)
        {
            var marshal = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeName = marshal.MarshalManagedToNative(name);
            name = nativeName == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nativeName);
            Profiler_RegisterAllocation_private(adress, name, size, line);
            marshal.CleanUpNativeData(nativeName);
        }

        protected static void RegisterAllocation_private(uint adress, string name, uint size, uint line, uint allocator)
        {
            var marshal = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeName = marshal.MarshalManagedToNative(name);
            name = nativeName == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nativeName);
            Profiler_RegisterAllocation_private0(adress, name, size, line, allocator);
            marshal.CleanUpNativeData(nativeName);
        }

        protected static uint RegisterAllocator_private(string name)
        {
            var marshal = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeName = marshal.MarshalManagedToNative(name);
            name = nativeName == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(nativeName);
            uint allocator = Profiler_RegisterAllocator_private(name);
            marshal.CleanUpNativeData(nativeName);
            return allocator;
        }

        protected static void ResetBitsSent_private()
        {
            Profiler_ResetBitsSent_private();
        }

        protected static void AddBitsSent_private(uint byteSent)
        {
            Profiler_AddBitsSent_private(byteSent);
        }

        /// <summary>
        /// Registers the native callback that updates the enabled state of event types.
        /// </summary>
        [Conditional("ENABLE_PROFILER")]
        public static void Init()
        {
            SetEventTypesDelegate(OnEventTypesDelegate);
        }

        /// <summary>
        /// Store an action without any argument.
        /// </summary>
        /// <param name="eventName">The name of the marker.</param>
        [Conditional("ENABLE_PROFILER")]
        public static void PushEvent([CallerMemberName] string eventName = null)
        {
        }

        /// <summary>
        /// Store an action with a description that will be visible in the event details.
        /// Similar to PushEvent(string eventName) with the addition of a string (that can't be statically allocated)
        /// for storing in the event's description.
        /// </summary>
        /// <param name="eventName">The name of the marker.</param>
        /// <param name="description">Details or values associated with the event.</param>
        [Conditional("ENABLE_PROFILER")]
        public static void PushEvent(string eventName, string description)
        {
        }

        /// <summary>
        /// Use when the event name is already in native heap.
        /// </summary>
        [Conditional("ENABLE_PROFILER")]
        public static void PushEvent(IntPtr eventName)
        {
        }

        /// <summary>
        /// Use when both event name and description are already in native heap.
        /// </summary>
        [Conditional("ENABLE_PROFILER")]
        public static void PushEvent(IntPtr eventName, IntPtr description)
        {
        }

        /// <summary>
        /// Simplifies usage of PushEvent(string) by allowing to create a scoped event instead of having to manually call PopEvent() all the time.
        /// Usage: using(Profiler.NewScopedEvent("MyFunction")){function body }
        /// </summary>
        public static ScopedEvent NewScopedEvent([CallerMemberName] string eventName = null)
        {
            return new ScopedEvent(eventName);
        }

        /// <summary>
        /// Creates an event in the native heap, to make it faster to push.
        /// </summary>
        public static IntPtr CreateNativeProfilerEvent(string eventName)
        {
            // Every name gets a "[C#] " prefix, for example "Update" becomes "[C#] Update". The
            // returned native string is owned by the caller and is reused across pushes.
            return MoreMarshal.CreateNativeString("[C#] " + eventName);
        }

        /// <summary>
        /// Start profiling.
        /// </summary>
        [Conditional("ENABLE_PROFILER")]
        public static void Start()
        {
            Start_private();
        }

        /// <summary>
        /// This method is called every frame before the update call to the gameworld and refreshes whether profiling is enabled.
        /// </summary>
        [Conditional("ENABLE_PROFILER")]
        public static void BeforeUpdateWorlds()
        {
            // IsEnabled is a cached snapshot refreshed once per frame. Reads between refreshes do
            // not see native changes made mid-frame.
            IsEnabled = IsEnabled_private();
        }

        /// <summary>
        /// Ends the most recently pushed event.
        /// </summary>
        [Conditional("ENABLE_PROFILER")]
        public static void PopEvent()
        {
        }

        /// <summary>
        /// Simplifies usage of PushEvent(string) / PopEvent() by allowing to create a scoped event / popping at the end of a scope..
        /// Usage: using(Profiler.NewTimedScope(eventName)){function body }
        /// </summary>
        public static TimedScope NewTimedScope(string name, bool pushEvent = true, long threshold = 200)
        {
            return new TimedScope(name, pushEvent, threshold);
        }

        // Adds a time event marker when the default event type is enabled.
        [Conditional("ENABLE_PROFILER")]
        public static void AddTimeEvent(string name)
        {
            // Time events are gated on the default "C#" event type, so disabling that context
            // through the native callback also silences AddTimeEvent.
            if (DefaultEventType.Enabled)
                AddTimeEvent_private(name);
        }

        public delegate void ProfileFunctionDelegate();

        public struct SceneStats
        {
            public UInt32 TriangleCount;
            public UInt32 VertexCount;
            public UInt32 IndexCount;
        }

        /// <summary>
        /// Whether rasterization should be eliminated in the rendering pipeline.
        /// </summary>
        public static bool EliminateRaster
        {
            get { return GetEliminateRaster_private(); }
            set { SetEliminateRaster_private(value); }
        }

        /// <summary>
        /// Whether DrawCalls should be eliminated in the rendering pipeline.
        /// </summary>
        public static bool EliminateDrawCalls
        {
            get { return GetEliminateDrawCalls_private(); }
            set { SetEliminateDrawCalls_private(value); }
        }

        /// <summary>
        /// Directive to eliminate or restore post proccesing operations
        /// IMPORTANT: This can affect the FPS and other similar metrics - usage restricted only for profiling purposes
        /// </summary>
        public static bool EliminatePostProcesses
        {
            get { return passThroughPostProcess != null; }
            set
            {
                // Setting the same value twice is a no-op, so the pass-through component is never
                // added twice or removed when absent.
                if (EliminatePostProcesses == value)
                {
                    return;
                }

                // Every IPostProcess component in the current world is toggled, including ones
                // added after an earlier toggle. Components created later are not touched until
                // the property changes again.
                foreach (Component postProcess in GameApplication.Instance.World.Root.AllComponents.OfType<IPostProcess>())
                {
                    postProcess.Enabled = !value;
                }

                // A pass-through post-process is added while the others are disabled, so frames
                // still go through a post-process stage. Its presence is what the getter reports
                // as the eliminated state.
                if (value && passThroughPostProcess == null)
                {
                    // The pass-through sits on a new game object under the world root. Only the
                    // component is removed later, and the game object it was added to stays in the
                    // scene.
                    passThroughPostProcess = GameApplication.Instance.World.Root.AddGameObject().AddComponent<PassThroughPostProcess>();
                    return;
                }

                if (!value && passThroughPostProcess != null)
                {
                    passThroughPostProcess.GameObject.RemoveComponent(passThroughPostProcess);
                    passThroughPostProcess = null;
                }
            }
        }

        /// <summary>
        /// Gathers metrics related to the current gameworld
        /// </summary>
        /// <param name="gameObject">The top level game object of the game world from which the stats are gathered</param>
        public unsafe static SceneStats GetStats(IntPtr gameObject)
        {
            var stats = new SceneStats();
            // The native call writes straight into this stack struct through its address.
            // SceneStats must keep three sequential UInt32 fields in this order to match what the
            // native side fills.
            var statsPtr = (IntPtr)(&stats);

            Profiler_GetStats(gameObject, statsPtr);

            return stats;
        }

        /// <summary>
        /// Registers a memory allocator and returns an ID to identify the allocator in per allocator memory usage.
        /// </summary>
        /// <param name="allocatorName">A name to identify the allocator</param>
        /// <returns>The identifier for the registered allocator</returns>
        private static MemoryAllocator RegisterAllocator(string allocatorName)
        {
            return new MemoryAllocator(RegisterAllocator_private(allocatorName));
        }

        /// <summary>
        /// Register a memory allocation of the specified size that will be visible in the memory profiler.
        /// </summary>
        /// <param name="adress">The allocated pointer address or any other identificator representing the piece of memory that was allocated</param>
        /// <param name="name">The name attached to this allocation</param>
        /// <param name="size">The number of bytes that were allocated.</param>
        /// <param name="line">If the name is not enough to uniquely identify the allocation, the source code line of the allocation.</param>
        [Conditional("ENABLE_PROFILER")]
        public static void RegisterAllocation(uint adress, string name, uint size, uint line)
        {
            RegisterAllocation_private(adress, name, size, line);
        }

        /// <summary>
        /// Resets the counter for the number of sent bits. Usually called every frame.
        /// </summary>
        [Conditional("ENABLE_PROFILER")]
        public static void ResetBitsSent()
        {
            ResetBitsSent_private();
        }

        /// <summary>
        /// Adds the number of bits sent over the network. Usually called every time a message is sent.
        /// </summary>
        /// <param name="bitsSent">The number of bits sent.</param>
        [Conditional("ENABLE_PROFILER")]
        public static void AddBitsSent(uint bitsSent)
        {
            AddBitsSent_private(bitsSent);
        }

        /// <summary>
        /// Whether profiler performs timing and profiling of network IO.
        /// </summary>
        public static bool EnableNetworkProfiling
        {
            get { return Profiler_GetEnableNetworkProfiling(); }
            set { Profiler_SetEnableNetworkProfiling(value); }
        }

        /// <summary>
        /// Get the number of bits since ResetBitsSent was called.
        /// </summary>
        public static int BitsSent
        {
            get { return Profiler_GetBitsSent(); }
        }

        // This is initialized when native profiler is initialized.
        protected static bool EventTypeDefaultMode_private
        {
            // The value is read from native code on each access, and the static initializer of
            // DefaultEventType depends on it.
            get { return Profiler_GetEventTypeDefaultMode_private(); }
        }

        /// <summary>
        /// Creates an event type which can then be used to push events.
        /// </summary>
        /// <returns>Returns a native pointer to be used by PushEvent.</returns>
        public static IntPtr CreateEventType(string context, [MarshalAs(UnmanagedType.U1)] bool enabled)
        {
            var marshal = UTF8StringMarshaler.GetInstance("empty");
            IntPtr nativeString = marshal.MarshalManagedToNative(context);

            context = nativeString == IntPtr.Zero
                ? context
                : Marshal.PtrToStringAnsi(nativeString);

            IntPtr ret = Profiler_CreateEventType(context, enabled);

            marshal.CleanUpNativeData(nativeString);

            return ret;
        }

        public static void SetEventTypesDelegate(EventTypesFunction eventTypesDelegate)
        {
            Profiler_SetEventTypesDelegate(eventTypesDelegate);
        }

        public delegate void EventTypesFunction(string context, [MarshalAs(UnmanagedType.U1)]bool enabled);

        /// <summary>
        /// MonoPInvokeCallback is required on Xamarin.iOS, where native code can only call back
        /// into static methods marked this way.
        /// </summary>
        [MonoPInvokeCallback(typeof(EventTypesFunction))]
        private static void EventTypesDelegate(string context, [MarshalAs(UnmanagedType.U1)] bool enabled)
        {
            EventType eventType;
            // Callbacks for contexts never created through GetEventType are ignored. Only
            // registered event types can be switched on or off from native code.
            if (allEventTypes.TryGetValue(context, out eventType))
                eventType.Enabled = enabled;
        }

        /// <summary>
        /// The delegate is held in a static field so the garbage collector never frees it while
        /// native code still holds the function pointer passed in Init.
        /// </summary>
        private static EventTypesFunction OnEventTypesDelegate = new EventTypesFunction(EventTypesDelegate);

        /// <summary>
        /// Keyed by context string and shared across threads, since the native callback may arrive
        /// on a thread other than the one that created the types.
        /// </summary>
        static ConcurrentDictionary<string, EventType> allEventTypes = new ConcurrentDictionary<string, EventType>();

        public class EventType : IDisposable
        {
            private readonly IntPtr self;
            public string Context { get; }
            internal bool Enabled { get; set; }

            internal EventType(string context, bool enabled)
            {
                Context = context;
                Enabled = enabled;
                self = CreateEventType(context, enabled);
            }

            void IDisposable.Dispose()
            {

            }
            [Conditional("ENABLE_PROFILER")]
            public void PushEvent(string eventName, string description = null)
            {
                if (Enabled)
                    PushEvent_private(eventName, description);
            }

            [Conditional("ENABLE_PROFILER")]
            public void PushEvent(IntPtr eventName, IntPtr description)
            {
                if (Enabled)
                    PushEvent_private(eventName, description);
            }

            [Conditional("ENABLE_PROFILER")]
            public void PopEvent()
            {
                if (Enabled)
                    PopEvent_private();
            }
        }

        /// <summary>
        /// Created during static initialization, so the default mode is read from native code the
        /// first time Profiler is touched. The native profiler must already be initialized at that
        /// point.
        /// </summary>
        public static readonly EventType DefaultEventType = GetEventType("C#");

        public static EventType GetEventType(string context)
        {
            // GetOrAdd evaluates its value argument before looking up the key. A new EventType,
            // and therefore a native event type through CreateEventType, is created on every call,
            // even when the context already exists and the existing entry is returned.
            return allEventTypes.GetOrAdd(context, new EventType(context, EventTypeDefaultMode_private));
        }

        public static bool IsEnabled { get; private set; } = false;

        public struct TimedScope : IDisposable
        {
            string name;
            Stopwatch sw;
            long threshold;
            bool pushEvent;
            /// <summary>
            /// The stopwatch starts at construction, so the timed span begins here rather than at
            /// the start of the using block. The threshold defaults to 200.
            /// </summary>
            public TimedScope(string name, bool pushEvent = true, long threshold = 200)
            {
                this.name = name;
                this.threshold = threshold;
                sw = Stopwatch.StartNew();
                this.pushEvent = pushEvent;
            }

            void IDisposable.Dispose()
            {
            }
        }

        public struct ScopedEvent : IDisposable
        {
            public ScopedEvent([CallerMemberName] string eventName = null)
            {
            }

            void IDisposable.Dispose()
            {
            }
        }

        private class MemoryAllocator
        {
            private uint allocator;

            public MemoryAllocator(uint allocator)
            {
                this.allocator = allocator;
            }

            /// <summary>
            /// Lets a MemoryAllocator be passed wherever the native allocator id is expected. A
            /// null instance throws on conversion.
            /// </summary>
            public static implicit operator uint(MemoryAllocator allocator)
            {
                return allocator.allocator;
            }
        }
    }
}
