using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Ixtarex.Templates;
#if __IOS__
using MonoTouch;
#endif

namespace Ixtarex.Engine
{
    [KeepInHeadlessMode(false)]
    public class DeviceEventDispatcherComponent : Component, IDisposable, INativeReference {

        public delegate void ShowTextAlertCallback (string text);
        [MonoTouch.MonoPInvokeCallbackAttribute (typeof (ShowTextAlertCallback))]
        internal static void OnShowEmailAlert(string text) {instance?.showEmailAlertSource?.TrySetResult(text);}
        /// <summary>
        /// Pins the alert callback delegate for the lifetime of the DeviceEvent class.
        /// </summary>
        static ShowTextAlertCallback OnShowEmailAlertDelegate = OnShowEmailAlert;
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void DeviceEventDispatcherComponent_Destruct(IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr DeviceEventDispatcherComponent_Construct(ShowTextAlertCallback showTextAlertCallback);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void DeviceEventDispatcherComponent_ExitApplication_private(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool restart);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void DeviceEventDispatcherComponent_ShowEmailAlert_private(IntPtr self);

        static DeviceEventDispatcherComponent instance = null;
        TaskCompletionSource<String> showEmailAlertSource = null;
        [TemplateIgnore(true)]
        IntPtr self;
        bool disposed;
        bool autoDestroy = true;
        public DeviceEventDispatcherComponent()
        {
            ConstructNative(OnShowEmailAlertDelegate);
            instance = this;
        }
        protected override void OnCreate()
        {
            base.OnCreate();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void ExitApplication(bool restart = false)
        {
            ExitApplication_private(restart);
        }
        public async Task<String> ShowEmailAlert()
        {
            String result = "";
            try
            {
                showEmailAlertSource?.TrySetCanceled();
                showEmailAlertSource = new TaskCompletionSource<String>();
                ShowEmailAlert_private();
                result = await showEmailAlertSource.Task;
            }
            catch (OperationCanceledException) { }
            catch (Exception) { }
            return result;
        }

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

        protected event Action Disposing;

        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                DeviceEventDispatcherComponent_Destruct(self);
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
            if (!disposed)
            {
                if (disposing)
                    Disposing?.Invoke();
                CloseHandle();
                disposed = true;
            }
        }

        ~DeviceEventDispatcherComponent()
        {
            Console.WriteLine("WARNING: Object of type DeviceEventDispatcherComponent was not disposed");
        }

        protected virtual void ConstructNative(ShowTextAlertCallback showTextAlertCallback)
        {
            InitSelf(DeviceEventDispatcherComponent_Construct(showTextAlertCallback), true);
        }

        protected void ExitApplication_private([MarshalAs(UnmanagedType.U1)] bool restart)
        {
            DeviceEventDispatcherComponent_ExitApplication_private(((INativeReference)this).Self, restart);
        }

        protected void ShowEmailAlert_private()
        {
            DeviceEventDispatcherComponent_ShowEmailAlert_private(((INativeReference)this).Self);
        }

    }
}
