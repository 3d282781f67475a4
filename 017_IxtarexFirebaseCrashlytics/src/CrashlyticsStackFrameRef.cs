/*
 * Wraps a native stack-frame object held by pointer and exposes its class name, method name, file
 * name and line as managed properties. Every property reads the handle through
 * INativeReference.Self, which throws once the handle is zero. A frame must therefore receive a
 * handle through InitSelf before use. Dispose first runs the Disposing handlers, then CloseHandle
 * destructs the native object only when the wrapper owns it.
 */
using Ixtarex.Engine;
using Ixtarex.Templates;
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Firebase.Crashlytics
{
    public class CrashlyticsStackFrameRef : IDisposable, INativeReference
    {
        /// <summary>
        /// Native handle. Zero means it was never set or has already been destroyed, and every
        /// native call reads it through Self, which checks it.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;

        [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CrashlyticsStackFrameRef_Destruct(IntPtr self);
        [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CrashlyticsStackFrameRef_GetNativePtr(IntPtr self);
        [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CrashlyticsStackFrameRef_SetNativePtr(IntPtr self, IntPtr ptr);
        [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CrashlyticsStackFrameRef_GetClassName(IntPtr self);
        [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CrashlyticsStackFrameRef_GetMethodName(IntPtr self);
        [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CrashlyticsStackFrameRef_GetFileName(IntPtr self);
        [DllImport("NativeFirebaseCrashlytics", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CrashlyticsStackFrameRef_GetLine(IntPtr self);

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // A zero handle is reported as disposed even when InitSelf was never called.
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException(
                        "Object " + GetType().Name +
                        " is disposed.");
                }
                return self;
            }
        }

        protected event Action Disposing;
        /// <summary>
        /// Stores the handle and the ownership flag. With autoDestroy false the native object is
        /// not owned: CloseHandle will not destruct it, and finalization is suppressed so the
        /// warning never prints.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;

            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        private bool autoDestroy = true;

        private void CloseHandle()
        {
            // Both conditions are needed: a zero handle has nothing to free, and a non-owned
            // handle must not be destructed. Zeroing afterwards makes later Self reads throw and
            // prevents a second destruct. A non-owned handle stays set, so the properties keep
            // working after Dispose.
            if (self != IntPtr.Zero && autoDestroy)
            {
                CrashlyticsStackFrameRef_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        private bool disposed = false;

        void IDisposable.Dispose()
        {
            Dispose2(true);
            // Cleanup has already run, so the finalizer's warning is not wanted.
            GC.SuppressFinalize(this);
        }
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        protected virtual void Dispose2(bool disposing)
        {
            // Makes repeated Dispose calls no-ops, so Disposing fires and CloseHandle runs at most
            // once.
            if (disposed) return;
            if (disposing)
            {
                // Copies the event to a local before the null check, so the delegate invoked is
                // the one that was tested.
                var dispEvent = Disposing;
                if (dispEvent != null)
                    dispEvent();
            }

            CloseHandle();

            disposed = true;
        }
        ~CrashlyticsStackFrameRef()
        {
            // Runs only when neither Dispose nor InitSelf with autoDestroy false suppressed
            // finalization, and it only writes this line.
            Console.WriteLine("WARNING: Object of type CrashlyticsStackFrameRef was not disposed");
        }

        /// <summary>
        /// Reads and writes a pointer stored inside the native object; the wrapper's own handle is
        /// not changed.
        /// </summary>
        public IntPtr NativePtr
        {
            get { return CrashlyticsStackFrameRef_GetNativePtr(((INativeReference)this).Self); }
            set { CrashlyticsStackFrameRef_SetNativePtr(((INativeReference)this).Self, value); }
        }

        public string ClassName
        {
            get
            {
                IntPtr __this = ((INativeReference)this).Self;
                string __result = null;
                // Gets a UTF-8 marshaler and round-trips a null string through it; the pointer
                // this yields is released at the end of the getter.
                var __resultMarshaler = UTF8StringMarshaler.GetInstance("empty");
                IntPtr _result = __resultMarshaler.MarshalManagedToNative(__result);
                __result = _result == IntPtr.Zero ? __result : Marshal.PtrToStringAnsi(_result);

                // The native getter returns a pointer to string data, which the marshaler converts
                // into the managed string that is returned.
                __result = (string)__resultMarshaler.MarshalNativeToManaged(CrashlyticsStackFrameRef_GetClassName(__this));
                // Only the pointer from the initial null round trip is passed to
                // CleanUpNativeData; the one returned by the native getter is not.
                __resultMarshaler.CleanUpNativeData(_result);
                return __result;
            }
        }

        /// <summary>
        /// Same marshaling steps as ClassName, reading the method name instead.
        /// </summary>
        public string MethodName
        {
            get
            {
                IntPtr __this = ((INativeReference)this).Self;
                string __result = null;
                var __resultMarshaler = UTF8StringMarshaler.GetInstance("empty");
                IntPtr _result = __resultMarshaler.MarshalManagedToNative(__result);
                __result = _result == IntPtr.Zero ? __result : Marshal.PtrToStringAnsi(_result);

                __result = (string)__resultMarshaler.MarshalNativeToManaged(CrashlyticsStackFrameRef_GetMethodName(__this));
                __resultMarshaler.CleanUpNativeData(_result);
                return __result;
            }
        }

        /// <summary>
        /// Same marshaling steps as ClassName, reading the file name instead.
        /// </summary>
        public string FileName
        {
            get
            {
                IntPtr __this = ((INativeReference)this).Self;
                string __result = null;
                var __resultMarshaler = UTF8StringMarshaler.GetInstance("empty");
                IntPtr _result = __resultMarshaler.MarshalManagedToNative(__result);
                __result = _result == IntPtr.Zero ? __result : Marshal.PtrToStringAnsi(_result);

                __result = (string)__resultMarshaler.MarshalNativeToManaged(CrashlyticsStackFrameRef_GetFileName(__this));
                __resultMarshaler.CleanUpNativeData(_result);
                return __result;
            }
        }

        /// <summary>
        /// Passed straight through from native as an int, with no conversion.
        /// </summary>
        public int Line
        {
            get { return CrashlyticsStackFrameRef_GetLine(((INativeReference)this).Self); }
        }
    }
}
