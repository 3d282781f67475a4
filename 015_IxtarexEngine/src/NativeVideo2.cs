/*
 * Wraps a native video player and routes its audio requests back into managed code. Each instance
 * forwards application focus changes to the native side. It can also hold an IAudioTrack, kept in
 * a static map keyed by its native pointer. The native library calls a single static dispatcher,
 * registered in the static constructor, to have that track loaded, unloaded, started, stopped or
 * asked for its position. The dispatcher posts that work to GameApplication's Context and spins
 * until it has run or the track is gone. On disposal the instance detaches its handlers and
 * unloads and forgets its track before the native object is destroyed.
 */
namespace Ixtarex.Engine {
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Ixtarex.Util;
    using Ixtarex.Templates;
    using Ixtarex;
    using System.Threading;
    using MonoTouch;
    
    public class NativeVideo2: IDisposable, INativeReference {

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_Destruct")]
        static extern void NativeVideo2_Destruct(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_SetCallback")]
        static extern void NativeVideo2_SetCallback(GenericFunc cb);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_Construct")]
        static extern System.IntPtr NativeVideo2_Construct();

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_SetFocus")]
        static extern void NativeVideo2_SetFocus(System.IntPtr self, int hasFocus);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_SetDisplaySize")]
        static extern void NativeVideo2_SetDisplaySize(System.IntPtr self, int width, int height);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_SetBufferSize")]
        static extern void NativeVideo2_SetBufferSize(System.IntPtr self, int maxFramesToBuffer);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_EnableAudio")]
        static extern void NativeVideo2_EnableAudio(System.IntPtr self, int isEnabled);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_Load")]
        static extern void NativeVideo2_Load(System.IntPtr self, string path);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_Play")]
        static extern void NativeVideo2_Play(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_Stop")]
        static extern void NativeVideo2_Stop(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_Pause")]
        static extern void NativeVideo2_Pause(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_Update")]
        static extern System.IntPtr NativeVideo2_Update(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention=CallingConvention.Cdecl, EntryPoint="NativeVideo2_Render")]
        static extern void NativeVideo2_Render(System.IntPtr self, System.IntPtr renderHandler, RenderNativeData data);

        [TemplateIgnoreAttribute(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                // A zero pointer means the native object was destroyed, so wrappers throw instead
                // of passing a null pointer to native code.
                if (self == System.IntPtr.Zero)
                {
                    throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }

                return self;
            }
        }

        [TemplateIgnoreAttribute(true)]
        System.IntPtr self;
        protected event System.Action Disposing;
        private bool disposed = false;
        private bool autoDestroy = true;

        /// <summary>
        /// With autoDestroy false, CloseHandle leaves the pointer alone and the finalizer warning
        /// is suppressed.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            this.self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                System.GC.SuppressFinalize(this);
            }
        }

        private void CloseHandle() 
        {
            // Zeroing after destruct means a second close skips the native call, and later calls
            // through Self throw.
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                NativeVideo2_Destruct(self);
                self = System.IntPtr.Zero;
            }
        }

        void System.IDisposable.Dispose() 
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose() 
        {
            (this as System.IDisposable).Dispose();
        }
        
        /// <summary>
        /// Runs once because of the disposed flag. Disposing runs before CloseHandle, and this
        /// order matters here: NativeVideo_Disposing uses this.self as the map key, and that key is
        /// zero afterwards.
        /// </summary>
        protected virtual void Dispose2(bool disposing) 
        {
            if (!this.disposed) 
            {
                if (disposing) 
                {
                    System.Action disposingHandler = this.Disposing;
                    if (disposingHandler != null) 
                    {
                        disposingHandler();
                    }
                }

                CloseHandle();

                this.disposed = true;
            }
        }

        ~NativeVideo2() 
        {
            // Only warns; the handlers, the map entry and the native object are left in place.
            System.Console.WriteLine("WARNING: Object of type NativeVideo2 was not disposed");
        }
    
        internal const string logCategory = "video";
        /// <summary>
        /// Shared by every instance and read from the native callback path, so every access locks
        /// the map. Keys are native pointers compared with MoreRuntime.IntPtrEqualityComparer. A
        /// value can be null when SetAudioTrack was given null.
        /// </summary>
        private static Dictionary<IntPtr, IAudioTrack> audioHandlersMap = new Dictionary<IntPtr, IAudioTrack>(MoreRuntime.IntPtrEqualityComparer);

        /// <summary>
        /// Default width and height (320 by 240) and default frame-buffer count (30) as int values.
        /// </summary>
        public enum Constant : int {
            WidthDefault = 320,
            HeightDefault = 240,
            MaxFramesToBufferDefault = 30
        }

        /// <summary>
        /// Shape of the call the native side makes: the native instance pointer, the action wanted
        /// and a pointer to extra data. The bool result is marshaled as one byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I1)]
        public delegate bool GenericFunc(IntPtr instance, VideoCallbacks id, IntPtr data);
        
        internal static void SetCallback(GenericFunc cb) 
        {
            NativeVideo2_SetCallback(cb);
        }
        
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays referenced and is not
        /// garbage-collected while native code can still call it.
        /// </summary>
        private static GenericFunc DispatchCallbackPtr = new GenericFunc(DispatchCallback);

        /// <summary>
        /// The focus handlers are attached before the native object exists. The Disposing handler
        /// is attached afterwards and detaches all three itself.
        /// </summary>
        internal NativeVideo2() 
        {
            GameApplication.Instance.AppFocusLost += NativeVideo2_AppFocusLost;
            GameApplication.Instance.AppFocusGained += NativeVideo2_AppFocusGained;
            
            ConstructNative();
            this.Disposing += NativeVideo_Disposing;
        }

        private void NativeVideo2_AppFocusGained()
        {
            SetFocus(1);
        }

        private void NativeVideo2_AppFocusLost()
        {
            SetFocus(0);
        }

        /// <summary>
        /// If a non-null track is registered, it is unloaded, and then the entry is removed whether
        /// or not it existed. Once the entry is gone, a dispatcher spinning for this instance stops
        /// waiting and returns false.
        /// </summary>
        private void NativeVideo_Disposing()
        {
            GameApplication.Instance.AppFocusLost -= NativeVideo2_AppFocusLost;
            GameApplication.Instance.AppFocusGained -= NativeVideo2_AppFocusGained;
            this.Disposing -= NativeVideo_Disposing;
            lock(audioHandlersMap)
            {
                IAudioTrack tmpAudioTrack;
                if ( (audioHandlersMap.TryGetValue(this.self, out tmpAudioTrack)) && (tmpAudioTrack != null))
                {
                    tmpAudioTrack.Unload();
                }
                audioHandlersMap.Remove(this.self);
            }
        }

        /// <summary>
        /// A different non-null previous track is unloaded, but passing the same track again leaves
        /// it loaded. Null is stored as well. Native audio is set to 1 for a non-null track and to
        /// 0 for null.
        /// </summary>
        internal void SetAudioTrack(IAudioTrack audioTrack)
        {
            lock(audioHandlersMap)
            {
                IAudioTrack tmpAudioTrack;
                if ((audioHandlersMap.TryGetValue(this.self, out tmpAudioTrack)) && (tmpAudioTrack != null) && (tmpAudioTrack != audioTrack))
                {
                    tmpAudioTrack.Unload();
                }
                audioHandlersMap[this.self] = audioTrack;
            }
            EnableAudio((audioTrack == null) ? 0 : 1);
        }

        /// <summary>
        /// Returns null both when the instance has no entry and when its entry holds null.
        /// </summary>
        private static IAudioTrack GetAudioHandler(IntPtr instance)
        {
            IAudioTrack res = null;
            lock(audioHandlersMap)
            {
                audioHandlersMap.TryGetValue(instance, out res);
            }
            return res;
        }

        /// <summary>
        /// Sequential layout so the fields match the structure the GetPosition callback fills: a
        /// double position followed by an int status.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct GetPositionData
        {
            public double position;
            public int status;
        }

        /// <summary>
        /// MonoPInvokeCallback lets this static method be called from native code under
        /// ahead-of-time compilation.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeVideo2.GenericFunc))]
        private static bool DispatchCallback(IntPtr instance, VideoCallbacks id, IntPtr data)
        {
            // These locals are captured by the posted delegate and written on the context's
            // thread. The calling thread reads them once the spin ends.
            bool success = false;
            bool isResultReady = false;
            double position = double.NaN;
            AudioTrackStatus status = AudioTrackStatus.NOT_READY;
            // The handler lookup and the track call both run where GameApplication's Context
            // dispatches them. With no handler, the work ends at once and success stays false.
            GameApplication.Instance.Context.Post( delegate(object x) {
                IAudioTrack handler = GetAudioHandler(instance);
                if (handler == null)
                {
                    isResultReady = true;
                    return;
                }
                switch(id)
                {
                    case VideoCallbacks.Load:
                        success = handler.Load();
                        break;

                    case VideoCallbacks.Unload:
                        handler.Unload();
                        success = true;
                        break;

                    case VideoCallbacks.Start:
                        handler.Start();
                        success = true;
                        break;

                    // Stop maps to IAudioTrack.Pause, so the track stays loaded.
                    case VideoCallbacks.Stop:
                        handler.Pause();
                        success = true;
                        break;

                    // The only case that produces output values. position starts as NaN and status
                    // as NOT_READY until GetCursorPosition sets them.
                    case VideoCallbacks.GetPosition:
                        success = handler.GetCursorPosition(out position, out status);
                        break;
                }
                // An id not handled by the switch still marks the result ready, and success stays
                // false.
                isResultReady = true;
            }, null);
            // Blocks the native caller with no timeout. It stops when the posted work has
            // finished, or when no non-null track is registered for the instance any more, for
            // example after the entry was removed by disposal or set to null.
            System.Threading.SpinWait.SpinUntil( delegate() {
                    return isResultReady || (GetAudioHandler(instance)==null);
            });
            // Reaching this point with false means the wait ended because the track went away, not
            // because the work ran.
            if (!isResultReady) return false;

            // For GetPosition, data points to a GetPositionData struct. It is written only on
            // success; on failure it is left as the native side passed it.
            if (id == VideoCallbacks.GetPosition)
            {
				unsafe {
					var ptr = (GetPositionData*) data;
					if (success)
					{
	                    ptr->status = (int)status;
	                    ptr->position = position;
					}
				}
            }
            return success;
        }

        /// <summary>
        /// Registers the one dispatcher for all instances; calls are told apart by their instance
        /// pointer.
        /// </summary>
        static NativeVideo2()
        {
            SetCallback(DispatchCallbackPtr);
        }

        protected virtual void ConstructNative() {
            this.InitSelf(NativeVideo2_Construct());
        }

        /// <summary>
        /// 1 for focused and 0 for unfocused, as the focus handlers pass.
        /// </summary>
        internal void SetFocus(int hasFocus) {
            NativeVideo2_SetFocus((this as INativeReference).Self, hasFocus);
        }

        internal void SetDisplaySize(int width, int height) {
            NativeVideo2_SetDisplaySize((this as INativeReference).Self, width, height);
        }

        internal void SetBufferSize(int maxFramesToBuffer) {
            NativeVideo2_SetBufferSize((this as INativeReference).Self, maxFramesToBuffer);
        }

        internal void EnableAudio(int isEnabled) {
            NativeVideo2_EnableAudio((this as INativeReference).Self, isEnabled);
        }

        /// <summary>
        /// The path goes through the marshaler and back via PtrToStringAnsi. A zero buffer keeps
        /// the original string. The buffer is freed after the native load returns.
        /// </summary>
        internal void Load(string path) {
            var tmp_self = (this as INativeReference).Self;
            var tmp_aux0 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(path);
            path = (tmp_aux0 == System.IntPtr.Zero) ? path : Marshal.PtrToStringAnsi(tmp_aux0);
            NativeVideo2_Load(tmp_self, path);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(tmp_aux0);
        }

        internal void Play() {
            NativeVideo2_Play((this as INativeReference).Self);
        }

        internal void Stop() {
            NativeVideo2_Stop((this as INativeReference).Self);
        }

        internal void Pause() {
            NativeVideo2_Pause((this as INativeReference).Self);
        }

        /// <summary>
        /// Returns the native function's pointer result unchanged.
        /// </summary>
        internal System.IntPtr Update() {
            return NativeVideo2_Update((this as INativeReference).Self);
        }

        internal void Render(System.IntPtr renderHandler, RenderNativeData data) {
            NativeVideo2_Render((this as INativeReference).Self, renderHandler, data);
        }
    }
}
