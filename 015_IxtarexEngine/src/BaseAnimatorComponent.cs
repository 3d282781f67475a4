/*
 * Wraps a native animator object and routes its events back to managed handlers. Each constructor
 * creates the native object, takes a fresh uid from a shared counter, hands that uid to the native
 * side and records the instance in a concurrent uid map. The static constructor registers two
 * callbacks once. Native code uses them to raise events, which are looked up by uid and delivered
 * first to the global handler and then to the instance handlers, and to drop map entries. Dispose
 * releases the native handle. A fast-access table maps member names to numeric tokens for
 * reflection-free reads and writes.
 */
using Ixtarex.Aspects;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;
using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Ixtarex.Engine
{
    [Component("Graphics/Base Animator", true)]
    [Scriptable]
    public class BaseAnimatorComponent : Component, IDisposable, INativeReference, IFastAccess
    {
        #region Statics

        /// <summary>
        /// Advanced with Interlocked.Increment, so uids start at 1 and concurrent constructors
        /// never get the same value.
        /// </summary>
        private static int UidCounter = 0;

        /// <summary>
        /// Entries are added by the constructor and removed only when the native side calls
        /// UnregisterUid.
        /// </summary>
        private static ConcurrentDictionary<int, BaseAnimatorComponent> InstanceByUid = new ConcurrentDictionary<int, BaseAnimatorComponent>();

        public delegate void UnregisterUidCallback(int uid);

        /// <summary>
        /// Keeping the delegate in a static field keeps it reachable for as long as native code may
        /// call it.
        /// </summary>
        private static UnregisterUidCallback UnregisterUidCallbackDelegate = new UnregisterUidCallback(UnregisterUid);

        [MonoTouch.MonoPInvokeCallback(typeof(UnregisterUidCallback))]
        private static /*aot*/ void UnregisterUid(int uid)
        {
            BaseAnimatorComponent component;
            // An unknown uid is ignored, because TryRemove simply returns false.
            InstanceByUid.TryRemove(uid, out component);
        }

        [Scriptable]
        public event AnimatorEventHandler EventHandlers;
        public static event AnimatorEventHandler GlobalEventHandler;

        public delegate void DispatchEventCallback(int uid, string eventName, float elapsedTime);

        /// <summary>
        /// Held statically for the same reason as the unregister delegate.
        /// </summary>
        private static DispatchEventCallback DispatchEventCallbackDelegate = new DispatchEventCallback(DispatchEvent);

        [MonoTouch.MonoPInvokeCallback(typeof(DispatchEventCallback))]
        private static /*aot*/ void DispatchEvent(int uid, string eventName, float elapsedTime)
        {
            BaseAnimatorComponent component;

            // Events for uids no longer in the map are dropped silently.
            if (InstanceByUid.TryGetValue(uid, out component))
            {
                // Each handler gets its own AnimatorEventArgs. Exceptions accepted by
                // ExceptionUtil.CanHandleException are swallowed so they do not unwind into the
                // native caller. If the global handler throws, the instance handlers are skipped.
                try
                {
                    if (GlobalEventHandler != null)
                        GlobalEventHandler(component.GameObject, new AnimatorEventArgs(eventName, elapsedTime));

                    if (component.EventHandlers != null)
                        component.EventHandlers(component.GameObject, new AnimatorEventArgs(eventName, elapsedTime));
                }
                catch (System.Exception ex) when (ExceptionUtil.CanHandleException(ex))
                {
                }
            }
        }

        /// <summary>
        /// Runs once before the type is first used, so the callbacks are in place before any
        /// instance exists.
        /// </summary>
        static BaseAnimatorComponent()
        {
            SetCallbacks(UnregisterUidCallbackDelegate, DispatchEventCallbackDelegate);
        }

        private bool autoDestroy = true;

        /// <summary>
        /// ConstructNative must set the native pointer before SetUid, since SetUid reads Self,
        /// which throws while the pointer is zero. The instance becomes reachable through the map
        /// only after the native side knows its uid.
        /// </summary>
        public BaseAnimatorComponent()
        {
            ConstructNative();

            var uid = Interlocked.Increment(ref UidCounter);

            SetUid(uid);

            InstanceByUid[uid] = this;
        }
        
        /// <summary>
        /// Returns 0 without touching anything when predicate or skeletonRoot is null. colladaRoot
        /// is only used once at least one node was pruned.
        /// </summary>
        public static int PruneSkeleton(GameObject colladaRoot, GameObject skeletonRoot, Func<string, bool> predicate)
        {
            int prunedCount = 0;

            // Check if we have a valid predicate and skeleton
            if (predicate != null && skeletonRoot != null)
            {
                var recursiveList = new List<GameObject>();
                recursiveList.Add(skeletonRoot);

                // The list is filled one level at a time: lastStart..currStart is the slice added
                // by the previous pass, and the loop stops when a pass adds nothing. For example,
                // a root with two children, each with one child, grows 1 → 3 → 5, and the next
                // pass breaks.
                int lastStart = 0;

                while (true)
                {
                    int currStart = recursiveList.Count;

                    for (int currIndex = lastStart; currIndex < currStart; currIndex++)
                    {
                        var childGameObject = recursiveList[currIndex];

                        if (childGameObject.ChildrenCount > 0)
                            recursiveList.AddRange(childGameObject.Children);
                    }

                    lastStart = currStart;

                    if (currStart == recursiveList.Count)
                        break;
                }

                // Walking the list backwards visits deeper nodes first. A node is destroyed only
                // if it has no children at that moment and the predicate accepts its name.
                for (int i = recursiveList.Count - 1; i >= 0; i--)
                {
                    var childGameObject = recursiveList[i];

                    if (childGameObject.ChildrenCount == 0 && predicate(childGameObject.Name))
                    {
                        childGameObject.Destroy();

                        prunedCount++;
                    }
                }

                // After any removal, every MeshComponent under colladaRoot is re-attached to the
                // skeleton root's native handle and the animator bindings are refreshed.
                if (prunedCount > 0)
                {
                    var meshComponents = colladaRoot.AllComponents.OfType<MeshComponent>();

                    foreach (var mc in meshComponents)
                        mc.AttachSkeleton(((INativeReference)skeletonRoot).Self);

                    UpdateAnimatorBindings(colladaRoot);
                }
            }

            return prunedCount;
        }
        
        public static void UpdateAnimatorBindings(GameObject colladaRoot)
        {
            UpdateAnimatorBindings_private(((INativeReference)colladaRoot).Self);
        }

        public static float GetEventTimeByName(GameObject colladaRoot, string eventName)
        {
            return GetEventTimeByName_private(((INativeReference)colladaRoot).Self, eventName);
        }

        #endregion

        /// <summary>
        /// Every native call goes through this getter, so use after disposal fails with
        /// ObjectDisposedException rather than passing a zero pointer.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");

                return self;
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void BaseAnimatorComponent_Destruct(IntPtr self);

        [TemplateIgnore(true)]
        private IntPtr self;

        protected bool IsDisposed { get { return disposed; } }

        protected event Action Disposing;

        private bool disposed;

        /// <summary>
        /// With autoDestroy false, CloseHandle leaves the native object alive and the finalizer is
        /// suppressed at once.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;

            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }
        private void CloseHandle()
        {
            // Zeroing self after destruction makes a second call a no-op.
            if (self != IntPtr.Zero && autoDestroy == true)
            {
                BaseAnimatorComponent_Destruct(self);
                self = IntPtr.Zero;
            }
        }
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Public dispose method. Inherited classes should not override this method.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Dispose2 is the Dispose pattern method called by Dispose methods.
        /// </summary>
        /// <remarks>
        /// Inherited classes should override this method instead of Dispose().
        /// </remarks>
        protected virtual void Dispose2(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls harmless. Disposing is raised only
            // for explicit disposal, not from a finalizer path.
            if (!disposed)
            {
                if (disposing)
                {
                    // release managed stuff here
                    Action handler = Disposing;
                    if (handler != null)
                        handler();
                }

                //release unmanaged stuff here
                CloseHandle();

                disposed = true;
            }
        }

        /// <summary>
        /// Only writes a warning. It does not release the native object.
        /// </summary>
        ~BaseAnimatorComponent()
        {
            Console.WriteLine("WARNING: Object of type BaseAnimatorComponent was not disposed");
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr BaseAnimatorComponent_Construct();


        /// <summary>
        /// Called from the constructor before a subclass constructor body runs, so an override must
        /// not rely on subclass fields set there.
        /// </summary>
        protected virtual void ConstructNative()
        {
            this.InitSelf(BaseAnimatorComponent_Construct());
        }

        void IFastAccess.SetFastValue(int token, int level, object value) => SetFastValueAtLevel(token, level, value);

        object IFastAccess.GetFastValue(int token, int level) => GetFastValueAtLevel(token, level);

        protected new object GetFastValueAtLevel(int token, int level)
        {
            // Level 0 addresses this class's members. Higher levels are forwarded to the base
            // class with the level reduced by one.
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1: return EventHandlers;
                case 2: return self;
                case 3: return Disposing;
                case 4: return autoDestroy;
                case 5: return disposed;
                case 6: return IsDisposed;
                case 7: return ((INativeReference)this).Self;
                default:
                    throw new FastAccessException(token);
            }
        }

        protected new void SetFastValueAtLevel(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else
            {
                switch (token)
                {
                    case 1: EventHandlers = (AnimatorEventHandler)value; break;
                    case 2: self = (IntPtr)value; break;
                    case 3: Disposing = (Action)value; break;
                    case 4: autoDestroy = (bool)value; break;
                    case 5: disposed = (bool)value; break;
                    // Tokens 6 and 7 are read-only properties, so writes to them are ignored.
                    case 6: break;
                    case 7: break;
                    default:
                        throw new FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Built lazily on the first token request.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <hidden/>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            // MethodImplOptions.Synchronized serialises the lazy initialisation across threads.
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>(7);

                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BaseAnimatorComponent", "EventHandlers")] = 1;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BaseAnimatorComponent", "self")] = 2;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BaseAnimatorComponent", "Disposing")] = 3;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BaseAnimatorComponent", "autoDestroy")] = 4;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BaseAnimatorComponent", "disposed")] = 5;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BaseAnimatorComponent", "IsDisposed")] = 6;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BaseAnimatorComponent", "Ixtarex.Engine.INativeReference.Self")] = 7;
            }

            int nextToken;
            // Unknown keys are passed to Component with level + 1. Keys found here carry the level
            // in bits 24 and up, e.g. token 3 at level 1 becomes 3 | (1 << 24) = 16777219.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out nextToken))
            {
                nextToken = Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
            }
            else
                nextToken |= (level << 24);

            return nextToken;
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void BaseAnimatorComponent_SetUid(IntPtr self, int uid);

        public void SetUid(int uid)
        {
            BaseAnimatorComponent_SetUid(((INativeReference)this).Self, uid);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern int BaseAnimatorComponent_GetUid(IntPtr self);

        public int GetUid()
        {
            return BaseAnimatorComponent_GetUid(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void BaseAnimatorComponent_SetCallbacks(UnregisterUidCallback unregisterUid, DispatchEventCallback dispatchEvent);

        public static void SetCallbacks(UnregisterUidCallback unregisterUid, DispatchEventCallback dispatchEvent)
        {
            BaseAnimatorComponent_SetCallbacks(unregisterUid, dispatchEvent);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void BaseAnimatorComponent_UpdateAnimatorBindings_private(IntPtr colladaRoot);

        protected static void UpdateAnimatorBindings_private(IntPtr colladaRoot)
        {
            BaseAnimatorComponent_UpdateAnimatorBindings_private(colladaRoot);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern float BaseAnimatorComponent_GetEventTimeByName_private(IntPtr colladaRoot, string eventName);

        protected static float GetEventTimeByName_private(IntPtr colladaRoot, string eventName)
        {
            // The name is marshaled to a native UTF-8 buffer and read back as an ANSI string for
            // the call. If the marshaler returns a zero handle, the original string is used. The
            // buffer is freed only after the native call returns.
            var eventNameHandle = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(eventName);
            eventName = (eventNameHandle == IntPtr.Zero ? eventName : Marshal.PtrToStringAnsi(eventNameHandle));

            // The native side returns a float, which the public GetEventTimeByName passes on.
            float returnValue = BaseAnimatorComponent_GetEventTimeByName_private(colladaRoot, eventName);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(eventNameHandle);

            return returnValue;
        }

    }
}
