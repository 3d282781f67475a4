/*
 * Binds the plugin's iOS lifecycle and log entry points to C functions in the native analytics
 * library, and manages an optional native object handle. The static methods are plain
 * pass-throughs, except log, which re-marshals its format string before the call. The handle side
 * follows the dispose pattern: InitSelf stores a pointer, Dispose raises Disposing and then
 * CloseHandle destroys the native object, and a disposed flag makes repeat calls do nothing.
 */
using System.Runtime.InteropServices;
using System;

using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.Analytics
{
    public class AnalyticsiOSPluginNative : IDisposable,
                                            INativeReference
    {
        [DllImport (NativeFirebaseAnalytics.DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnalyticsiOSPluginNative_Destruct(IntPtr self);
        
        [DllImport (NativeFirebaseAnalytics.DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnalyticsiOSPluginNative_didFinishLaunchingWithOptions(
            IntPtr application, 
            IntPtr launchOptions);
        
        [DllImport (NativeFirebaseAnalytics.DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnalyticsiOSPluginNative_continueUserActivity(
            IntPtr application, 
            IntPtr userActivity, 
            IntPtr restorationHandler);
        
        [DllImport (NativeFirebaseAnalytics.DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnalyticsiOSPluginNative_applicationDidBecomeActive(IntPtr application);

        [DllImport (NativeFirebaseAnalytics.DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnalyticsiOSPluginNative_log(string format, IntPtr valist);


        /// <summary>
        /// Native object pointer; IntPtr.Zero means none was set or it has already been destroyed.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self = IntPtr.Zero;

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self 
        { 
            // Reading Self after CloseHandle has cleared the pointer throws
            // ObjectDisposedException instead of handing out a dead pointer.
            get
            {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                else
                    return self;
            }
        }

        protected event Action Disposing;

        private bool autoDestroy = true;

        /// <summary>
        /// With autoDestroy false the native object belongs to someone else, so CloseHandle will
        /// not destroy it and the finalizer warning is turned off.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;

            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The pointer is reset to zero after destruction, so a second call cannot destroy the same
        /// native object twice.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                AnalyticsiOSPluginNative_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        private bool disposed = false;

        /// <summary>
        /// Disposing subscribers run only on an explicit Dispose, and before the handle is closed,
        /// so they can still reach Self. The handle is closed either way and the disposed flag then
        /// blocks any later call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Action dispHandler = Disposing;
                    if (dispHandler != null)
                        dispHandler();
                }

                CloseHandle();

                disposed = true;
            }
        }

        /// <summary>
        /// The finalizer only writes a warning; the native object is released only through Dispose.
        /// </summary>
        ~AnalyticsiOSPluginNative()
        {
            Console.WriteLine("WARNING: Object of type AnalyticsiOSPluginNative was not disposed");
        }

        public static void didFinishLaunchingWithOptions(
            IntPtr application, 
            IntPtr launchOptions)
        {
            AnalyticsiOSPluginNative_didFinishLaunchingWithOptions(application, launchOptions);
        }
        
        public static void continueUserActivity(
            IntPtr application, 
            IntPtr userActivity, 
            IntPtr restorationHandler)
        {
            AnalyticsiOSPluginNative_continueUserActivity(application, userActivity, restorationHandler);
        }
        
        public static void applicationDidBecomeActive(IntPtr application)
        {
            AnalyticsiOSPluginNative_applicationDidBecomeActive(application);
        }

        /// <summary>
        /// The format is converted with UTF8StringMarshaler into a native buffer. If that gives a
        /// non-zero pointer, format is rebuilt from the buffer's bytes with PtrToStringAnsi;
        /// otherwise the original string is kept. The buffer is freed only after the native log
        /// call has returned.
        /// </summary>
        public static void log(string format, IntPtr valist)
        {
            var __format = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(format);
            format=__format==IntPtr.Zero?format:Marshal.PtrToStringAnsi(__format);

            AnalyticsiOSPluginNative_log(format, valist);

            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(__format);
        }
    }
}
