/*
 * Binds the main-loop functions of the native library "nativeengine" through P/Invoke and exposes
 * them as static wrappers. All imports use Cdecl, and bools cross the boundary as single bytes
 * (U1). The instance part ties a MainLoop object to a native pointer. InitSelf stores the pointer
 * and says whether this object owns it. Dispose raises Disposing and destroys the native object
 * only if it is owned; the finalizer only prints a warning. AbortWithObjectiveC sends its two
 * strings through the UTF-8 marshaler before the native call and frees those buffers afterwards.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Collections;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    // The MainLoop class can be used to start and stop a the C# main loop, and to setup it's
    // delegates currently.
    public unsafe partial class MainLoop : INativeReference
    {
        #region DLLIMPORTS
        /// <summary>
        /// Takes the instance pointer; it is called only from CloseHandle.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "MainLoop_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MainLoop_Destruct(IntPtr self);

        /// <summary>
        /// argv is marshaled as a string array. The native side keeps onStarted for later, so the
        /// managed delegate must stay referenced for as long as native code can call it.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "MainLoop_Start", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MainLoop_Start(int argc, string[] argv, int mode, OnStartedFunction onStarted);

        /// <summary>
        /// The bool is sent as one byte to match a native one-byte flag.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "MainLoop_SetDoNotStart_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MainLoop_SetDoNotStart_private([MarshalAs(UnmanagedType.U1)] bool value);

        /// <summary>
        /// The delegate passed here must also stay referenced while native code can still call it.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "MainLoop_SetOnEnded", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MainLoop_SetOnEnded(OnEndedFunction onEnded);

        [DllImport("nativeengine", EntryPoint = "MainLoop_Loop", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MainLoop_Loop();

        [DllImport("nativeengine", EntryPoint = "MainLoop_End", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MainLoop_End();

        [DllImport("nativeengine", EntryPoint = "MainLoop_Stop", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MainLoop_Stop();

        /// <summary>
        /// The one-byte native result is read as a bool.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "MainLoop_IsStarted", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MainLoop_IsStarted();

        /// <summary>
        /// The enum is returned directly as an integer; -1 maps to NotStarted.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "MainLoop_GetMode", CallingConvention = CallingConvention.Cdecl)]
        private static extern ModeType MainLoop_GetMode();

        [DllImport("nativeengine", EntryPoint = "MainLoop_SetIsEditor_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MainLoop_SetIsEditor_private([MarshalAs(UnmanagedType.U1)] bool isEditor);

        [DllImport("nativeengine", EntryPoint = "MainLoop_GetIsEditor_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MainLoop_GetIsEditor_private();

        [DllImport("nativeengine", EntryPoint = "MainLoop_SetIsRenderThreadDisabled_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MainLoop_SetIsRenderThreadDisabled_private([MarshalAs(UnmanagedType.U1)] bool value);

        [DllImport("nativeengine", EntryPoint = "MainLoop_GetIsRenderThreadDisabled_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MainLoop_GetIsRenderThreadDisabled_private();

        [DllImport("nativeengine", EntryPoint = "MainLoop_IsSyslogOpened", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MainLoop_IsSyslogOpened();

        [DllImport("nativeengine", EntryPoint = "MainLoop_IsAutoMake", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MainLoop_IsAutoMake();

        [DllImport("nativeengine", EntryPoint = "MainLoop_DoesSyslogWriteToFile", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool MainLoop_DoesSyslogWriteToFile();

        /// <summary>
        /// The strings and offset tables cross as raw pointers together with their counts; nothing
        /// is copied or checked here.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "MainLoop_RegisterAndroidJNIClassList", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MainLoop_RegisterAndroidJNIClassList(
             IntPtr osStrings, IntPtr osOffsets, int numOsOffsets,
             IntPtr constStrings, IntPtr constOffsets, int numConstOffsets);

        [DllImport("nativeengine", EntryPoint = "MainLoop_SetSnapCondition", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MainLoop_SetSnapCondition(
             float minRatio, float maxRatio, float minHeight, float maxHeight);

        /// <summary>
        /// The two strings use default marshaling; the frame data crosses as raw pointers and a
        /// count.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "MainLoop_AbortWithObjectiveC", CallingConvention = CallingConvention.Cdecl)]
        private static extern void MainLoop_AbortWithObjectiveC(
             string exceptionName,
             string stackTrace,
             IntPtr instructionsPtr,
             IntPtr frameArrayPtr,
             IntPtr frameOffsetPtr,
             Int32  numFrames);
        #endregion

        #region WRAPPING
        [TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // Any use after destruction throws instead of passing a zero pointer to native
                // code.
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
                return self;
            }
        }

        /// <summary>
        /// Raised only by an explicit Dispose; the finalizer does not raise it.
        /// </summary>
        protected event Action Disposing;

        private bool autoDestroy = true;
        /// <summary>
        /// With autoDestroy false, the native object is owned elsewhere. Suppressing finalization
        /// also keeps the finalizer's warning from printing.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (autoDestroy == false)
                GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            // Clears self after destroying, so a second call does nothing. An unowned pointer is
            // never destroyed and stays readable through Self.
            if (self != IntPtr.Zero && autoDestroy == true)
            {
                MainLoop_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            // Suppressed after disposal so the finalizer's warning does not print.
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }


        protected virtual void Dispose2(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    Disposing?.Invoke();
                }

                CloseHandle();
                disposed = true;
            }
        }

        ~MainLoop()
        {
            // Reached only when neither Dispose nor a non-owning InitSelf suppressed finalization.
            // It prints a warning and frees nothing.
            System.Console.WriteLine("WARNING: Object of type MainLoop was not disposed");
        }
        #endregion

        #region WRAPPERS
        public static int Start(int argc, string[] argv, int mode, OnStartedFunction onStarted)
        {
            // Returns the native result unchanged.
            return MainLoop_Start(argc, argv, mode, onStarted);
        }


        protected static void SetDoNotStart_private([MarshalAs(UnmanagedType.U1)] bool value)
        {
            MainLoop_SetDoNotStart_private(value);
        }

        public static void SetOnEnded(OnEndedFunction onEnded)
        {
            // Stores the callback natively; nothing is kept here.
            MainLoop_SetOnEnded(onEnded);
        }

        public static void Loop()
        {
            // The main-loop control calls (Loop, End and Stop) are thin wrappers with no managed
            // state.
            MainLoop_Loop();
        }

        public static void End()
        {
            MainLoop_End();
        }

        public static void Stop()
        {
            MainLoop_Stop();
        }

        public static bool IsStarted()
        {
            // Both the start state and the mode are read live from native code on each call.
            return MainLoop_IsStarted();
        }

        public static ModeType GetMode()
        {
            return MainLoop_GetMode();
        }

        protected static void SetIsEditor_private([MarshalAs(UnmanagedType.U1)] bool isEditor)
        {
            MainLoop_SetIsEditor_private(isEditor);
        }

        protected static bool GetIsEditor_private()
        {
            return MainLoop_GetIsEditor_private();
        }

        protected static void SetIsRenderThreadDisabled_private([MarshalAs(UnmanagedType.U1)] bool value)
        {
            MainLoop_SetIsRenderThreadDisabled_private(value);
        }

        protected static bool GetIsRenderThreadDisabled_private()
        {
            return MainLoop_GetIsRenderThreadDisabled_private();
        }

        /// <summary>
        /// The syslog and auto-make queries also go straight to native code on every call.
        /// </summary>
        public static bool IsSyslogOpened()
        {
            return MainLoop_IsSyslogOpened();
        }

        public static bool IsAutoMake()
        {
            return MainLoop_IsAutoMake();
        }

        public static bool DoesSyslogWriteToFile()
        {
            return MainLoop_DoesSyslogWriteToFile();
        }

        public static void RegisterAndroidJNIClassList(
            IntPtr osStrings, IntPtr osOffsets, int numOsOffsets,
            IntPtr constStrings, IntPtr constOffsets, int numConstOffsets)
        {
            MainLoop_RegisterAndroidJNIClassList(
                osStrings, osOffsets, numOsOffsets,
                constStrings, constOffsets, numConstOffsets);
        }

        public static void SetSnapCondition(
            float minRatio, float maxRatio, float minHeight, float maxHeight
        )
        {
            // The four limits are passed through without any check.
            MainLoop_SetSnapCondition(minRatio, maxRatio, minHeight, maxHeight);
        }

        internal static void AbortWithObjectiveC(
            string exceptionName,
            string stackTrace,
            IntPtr instructionsPtr,
            IntPtr frameArrayPtr,
            IntPtr frameOffsetPtr,
            Int32 numFrames
        )
        {
            // Writes the name as UTF-8 to a native buffer and reads it back. If the marshaler
            // returns a zero pointer, the original string is kept.
            var exceptionNamePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(exceptionName);
            exceptionName   = exceptionNamePtr == IntPtr.Zero ? exceptionName : Marshal.PtrToStringAnsi(exceptionNamePtr);
            var stackTracePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(stackTrace);
            stackTrace      = stackTracePtr == IntPtr.Zero ? stackTrace : Marshal.PtrToStringAnsi(stackTracePtr);
            // The strings read back are marshaled again by the default P/Invoke rules for this
            // call.
            MainLoop_AbortWithObjectiveC(exceptionName, stackTrace, instructionsPtr, frameArrayPtr, frameOffsetPtr, numFrames);

            // Both native buffers are freed only once the native call has returned.
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(exceptionNamePtr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(stackTracePtr);
        }
        #endregion
    }

}
