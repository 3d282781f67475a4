/*
 * Creates one native JNI helper object and hands it three managed callbacks: attach to a JNI
 * environment, detach from it, and look up a Java class. Each callback forwards to JNIUtils. The
 * native pointer that JNIWrapper_Construct returns is stored through InitSelf and destroyed on
 * Dispose, as in the other native wrappers. Only the lazily built Instance exists, and it is
 * created on first access.
 */
using System.Runtime.InteropServices;
using System;

using Ixtarex.Engine;
using Ixtarex.Templates;
using MonoTouch;

namespace Ixtarex.Firebase.Analytics
{
    public class JNIWrapper : IDisposable,
                              INativeReference
    {
        /// <summary>
        /// The bool return is marshaled as a single byte so that it matches a one-byte C boolean on
        /// the native side.
        /// </summary>
        [return : MarshalAs(UnmanagedType.U1)]
        public delegate bool OnAttachEnv(IntPtr env);

        public delegate void OnDetachEnv();

        public delegate IntPtr OnGetClass(string className);

        [DllImport (NativeFirebaseAnalytics.DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void JNIWrapper_Destruct(IntPtr self);
        
        /// <summary>
        /// The delegates passed here are turned into function pointers that the native object can
        /// call later. The managed delegates must stay alive as long as it does.
        /// </summary>
        [DllImport (NativeFirebaseAnalytics.DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr JNIWrapper_Construct(
            JNIWrapper.OnAttachEnv onAttachEnvCallback, 
            JNIWrapper.OnDetachEnv onDetachEnvCallback, 
            JNIWrapper.OnGetClass onGetClassCallback);


        [TemplateIgnore(true)]
        private IntPtr self = IntPtr.Zero;

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self 
        { 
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
        /// ConstructNative calls this with the default autoDestroy true, so Dispose will call
        /// JNIWrapper_Destruct on the handle.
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
            if (self != IntPtr.Zero && autoDestroy)
            {
                JNIWrapper_Destruct(self);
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
        /// Disposing subscribers run only on an explicit Dispose and before the native object is
        /// destroyed; repeat calls do nothing.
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
        /// The finalizer only writes a warning; the native object is destroyed only through
        /// Dispose.
        /// </summary>
        ~JNIWrapper()
        {
            Console.WriteLine("WARNING: Object of type JNIWrapper was not disposed");
        }

        protected virtual void ConstructNative(
            JNIWrapper.OnAttachEnv onAttachEnvCallback, 
            JNIWrapper.OnDetachEnv onDetachEnvCallback, 
            JNIWrapper.OnGetClass onGetClassCallback)
        {
            InitSelf(JNIWrapper_Construct(onAttachEnvCallback, onDetachEnvCallback, onGetClassCallback));
        }


        /// <summary>
        /// On ahead-of-time compiled Mono targets, a static method needs MonoPInvokeCallback before
        /// native code can call it through a delegate.
        /// </summary>
        [MonoPInvokeCallback(typeof(JNIWrapper.OnAttachEnv))]
        private static bool AttachEnv(IntPtr env)
        {
            return JNIUtils.AttachEnv(env);
        }
        
        [MonoPInvokeCallback(typeof(JNIWrapper.OnDetachEnv))]
        private static void DetachEnv()
        {
            JNIUtils.DetachEnv();
        }
        
        [MonoPInvokeCallback(typeof(JNIWrapper.OnGetClass))]
        private static IntPtr GetClass(string className)
        {
            return JNIUtils.GetClass(className);
        }


        /// <summary>
        /// Static field initializers run in textual order before any static member is used, and the
        /// Lazy factory runs only when Instance is first read. The delegate fields below are
        /// therefore always set before the constructor passes them to native code.
        /// </summary>
        private static readonly Lazy<JNIWrapper> instance = new Lazy<JNIWrapper>(() => new JNIWrapper());
        /// <summary>
        /// Holding the delegates in static fields keeps the garbage collector from collecting them
        /// while native code still has their function pointers.
        /// </summary>
        private static JNIWrapper.OnAttachEnv OnAttachEnvDelegate = new JNIWrapper.OnAttachEnv(AttachEnv);
        private static JNIWrapper.OnDetachEnv OnDetachEnvDelegate = new JNIWrapper.OnDetachEnv(DetachEnv);
        private static JNIWrapper.OnGetClass OnGetClassDelegate = new JNIWrapper.OnGetClass(GetClass);

        public static JNIWrapper  Instance { get { return instance.Value; } }

        private JNIWrapper()
        {
            ConstructNative(OnAttachEnvDelegate, OnDetachEnvDelegate, OnGetClassDelegate);
        }
    }
}
