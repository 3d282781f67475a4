using System;
using System.Runtime.InteropServices;


namespace Ixtarex.Engine
{
#if UNITY_IPHONE
using System.Runtime.InteropServices.ComTypes;
#endif
    public class NativeScreenshot : IDisposable, INativeReference
    {
        // These Delegate SHOULD NOT be converted into System actions, because we 
        //  need to use MonoPInvokeCallback attribute to specify the callconv
        [ return: MarshalAs( UnmanagedType.U1)]
        public delegate bool OnRenderForScreenshot();

        // Destructor
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeScreenshot_Destruct(IntPtr self);
     
        // Constructor
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NativeScreenshot_Construct(OnRenderForScreenshot renderForScreenshotCallback);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeScreenshot_Take(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeScreenshot_GetSize(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeScreenshot_GetWidth(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeScreenshot_GetHeight(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern int NativeScreenshot_GetStride(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NativeScreenshot_GetData(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern glitch.video.E_PIXEL_FORMAT NativeScreenshot_GetPixelFormat(IntPtr self);

        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self { get {
            if (self == IntPtr.Zero)
                throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
            return self;
        } }
        protected event System.Action Disposing;
        protected IntPtr self;
        bool autoDestroy = true;

        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy) GC.SuppressFinalize(this);
        }

        void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                NativeScreenshot_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        bool disposed;

        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            (this as IDisposable).Dispose();
        }

        [Ixtarex.Templates.TemplateIgnore(true)]
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (Disposing != null)
                        Disposing();
                }

                CloseHandle();
                disposed = true;
            }
        }

        ~NativeScreenshot()
        {
            Console.WriteLine("WARNING: Object of type NativeScreenshot was not disposed");
        }

        [Ixtarex.Templates.TemplateIgnore(true)]
        protected virtual void ConstructNative(OnRenderForScreenshot renderForScreenshotCallback)
        {
            InitSelf(NativeScreenshot_Construct(renderForScreenshotCallback));
        }

		public void Take( )
		{
			NativeScreenshot_Take ((this as INativeReference).Self);
		}
	
		public int	GetSize( )
		{
			return NativeScreenshot_GetSize ((this as INativeReference).Self);
		}
	
		public int	GetWidth( )
		{
			return NativeScreenshot_GetWidth ((this as INativeReference).Self);
		}
	
		public int	GetHeight( )
		{
			return NativeScreenshot_GetHeight ((this as INativeReference).Self);
		}
	
		public int	GetStride( )
		{
			return NativeScreenshot_GetStride ((this as INativeReference).Self);
		}
	
		public IntPtr	GetData( )
		{
			return NativeScreenshot_GetData ((this as INativeReference).Self);
		}


		public glitch.video.E_PIXEL_FORMAT	GetPixelFormat( )
		{
			return NativeScreenshot_GetPixelFormat ((this as INativeReference).Self);
		}

        public NativeScreenshot()
        {
            ConstructNative(OnRenderForScreenshotDelegate);
        }

        public IntPtr GetNativeSelf()
        {
            return self;
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnRenderForScreenshot))]
        static bool RenderForScreenshotStatic()
        {
            GameApplication.Instance.World.Render(RenderFilter.All);
            return true;
        }

        static OnRenderForScreenshot OnRenderForScreenshotDelegate = new OnRenderForScreenshot(RenderForScreenshotStatic);
    }
}
