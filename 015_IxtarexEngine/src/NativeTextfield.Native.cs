/*
 * Binds a managed NativeTextfield to a native text-field object in the "nativeengine" library
 * through cdecl P/Invoke entry points. ConstructNative stores the native pointer in self via
 * InitSelf, and every instance wrapper reads it back through INativeReference.Self, which throws
 * ObjectDisposedException once the pointer is zero. Dispose raises the Disposing event first, then
 * CloseHandle destroys the native object and zeroes self, so later calls fail in managed code
 * instead of reaching native code. The two static setters register callbacks shared by all text
 * fields, and the native side calls them with an instance pointer.
 */
using System;
using System.Runtime.InteropServices;

using Ixtarex.Util;
using Ixtarex.Collections;

using glitch.core.App;
using glitch.core;
using glitch.core.server;
using glitch.core.server.file;
using glitch.core.util;
using glitch.core.http;

using glitch.video;
using glitch.graphics;

using glitch.math;

using MonoTouch;

namespace Ixtarex.Engine
{
    public partial class NativeTextfield : IDisposable, INativeReference
    {
        // Enums
        public enum SoftKeyboardType { Default, Number, URL };
        // These Delegate SHOULD NOT be converted into System actions, because we 
        //  need to use MonoPInvokeCallback attribute to specify the callconv
        public delegate void ContentChangedFunction(IntPtr instance);
        /// <summary>
        /// The bool result is marshalled as a single byte (U1), not the default four-byte BOOL, so
        /// both sides agree on its size.
        /// </summary>
        [ return: MarshalAs( UnmanagedType.U1)]
        public delegate bool EmbeddedMovieClipCB(IntPtr instance, IntPtr data);

        // Destructor
        [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void NativeTextfield_Destruct(IntPtr self);

        // Constructor
        [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr NativeTextfield_Construct();
        /// <summary>
        /// This is a static registration with no instance argument, so one delegate serves every
        /// text field.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void NativeTextfield_SetContentChangedDelegate(ContentChangedFunction contentChangedDelegate);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void NativeTextfield_SetEmbeddedMovieClipCallback(EmbeddedMovieClipCB cb);


        [DllImport( "nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeTextfield_Init(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeTextfield_SetData(IntPtr self, IntPtr data);
		
		/// <summary>
		/// The css string is converted by the custom UTF8StringMarshaler, using the "empty" cookie
		/// as its argument.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeTextfield_SetStyleSheet(IntPtr self, 
										[MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")]
										string css);
		
		/// <summary>
		/// The caller supplies the metrics pointer, and nothing here allocates or frees that
		/// memory.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeTextfield_GetMetrics(IntPtr self, IntPtr metrics);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeTextfield_Render(IntPtr self, IntPtr renderHandler, RenderNativeData data);
		
		/// <summary>
		/// Both this call and GetCharBoundaries return a one-byte bool and write into a buffer the
		/// caller provides.
		/// </summary>
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[ return: MarshalAs( UnmanagedType.U1)]
		private static extern bool NativeTextfield_GetLineMetrics(IntPtr self, int line, IntPtr lineMetrics);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[ return: MarshalAs( UnmanagedType.U1)]
		private static extern bool NativeTextfield_GetCharBoundaries(IntPtr self, int charIndex, IntPtr bound);
		
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeTextfield_SetFocus(IntPtr self, [MarshalAs(UnmanagedType.U1)] bool hasFocus);
	
	/// <summary>
	/// Returns a raw native string pointer, which GetHyperlink converts to a managed string.
	/// </summary>
	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NativeTextfield_GetHyperlink(IntPtr self, float x, float y);
	
	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeTextfield_AddFilter(IntPtr self, IntPtr fParams, IntPtr bParams, int Id);
		
		
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeTextfield_RemoveFilters(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[ return: MarshalAs( UnmanagedType.U1)]
		private static extern bool NativeTextfield_PreloadGlyphs(IntPtr self);
	
	[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeTextfield_SetGlyphTransforms(IntPtr self, IntPtr list);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern SoftKeyboardType NativeTextfield_GetKeyboardType(IntPtr self);
		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		private static extern void NativeTextfield_SetKeyboardType(IntPtr self, SoftKeyboardType type);
		

		
		[DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
		[ return: MarshalAs( UnmanagedType.U1)]
		private static extern bool NativeTextfield_IsKeyboardVisible(IntPtr self);
        
        /// <summary>
        /// Every instance wrapper below goes through this accessor, so a disposed or unconstructed
        /// object throws instead of passing a zero pointer to native code.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        IntPtr INativeReference.Self { get {
            if (self == IntPtr.Zero)
                throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
            return self;
        } }
        /// <summary>
        /// Raised only from Dispose2 with disposing true, which means only by an explicit Dispose
        /// and never by the finalizer.
        /// </summary>
        protected event System.Action Disposing;
        protected IntPtr self;
        /// <summary>
        /// When false, the wrapper does not own the native object, and CloseHandle leaves it alive.
        /// </summary>
        bool autoDestroy = true;

        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            // With nothing to release, finalization is suppressed, so a non-owning wrapper never
            // prints the "not disposed" warning.
            if (!autoDestroy) GC.SuppressFinalize(this);
        }

        void CloseHandle()
        {
            // Zeroing self makes a second call do nothing and makes Self throw from then on.
            if (self != IntPtr.Zero && autoDestroy)
            {
                NativeTextfield_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        bool disposed;

        /// <summary>
        /// The public Dispose forwards here, so both entry points share one path.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            // Suppressing finalization keeps the finalizer's warning from being printed for
            // objects that were disposed properly.
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            (this as IDisposable).Dispose();
        }

        [Ixtarex.Templates.TemplateIgnore(true)]
        protected virtual void Dispose2(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls no-ops, so Disposing handlers run at
            // most once.
            if (!disposed)
            {
                if (disposing)
                {
                    if (Disposing != null)
                        Disposing();
                }

                // CloseHandle runs after the Disposing handlers, so those handlers can still read
                // self; the instance-map removal depends on this.
                CloseHandle();
                disposed = true;
            }
        }

        ~NativeTextfield()
        {
            Console.WriteLine("WARNING: Object of type NativeTextfield was not disposed");
        }

        /// <summary>
        /// This is virtual so a subclass can build the native object differently, but it must still
        /// call InitSelf to set self.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        protected virtual void ConstructNative()
        {
            InitSelf(NativeTextfield_Construct());
        }

        /// <summary>
        /// This call is process-wide: a new delegate replaces the one that was registered before,
        /// for every instance.
        /// </summary>
        public static void SetContentChangedDelegate(ContentChangedFunction contentChangedDelegate)
		{
			NativeTextfield_SetContentChangedDelegate (contentChangedDelegate);
		}

        internal static void SetEmbeddedMovieClipCallback(EmbeddedMovieClipCB cb)
        {
            NativeTextfield_SetEmbeddedMovieClipCallback(cb);
        }


        /// <summary>
        /// The public constructor calls this right after ConstructNative.
        /// </summary>
        public void Init()
		{
			NativeTextfield_Init ((this as INativeReference).Self);
		}
	
		public void SetData(IntPtr data)
		{  
			NativeTextfield_SetData ((this as INativeReference).Self, data);
		}
		
		public void SetStyleSheet(string css)
		{
			NativeTextfield_SetStyleSheet ((this as INativeReference).Self, css);
		}
	
		public void GetMetrics(IntPtr metrics)
		{
			NativeTextfield_GetMetrics ((this as INativeReference).Self, metrics);
		}

        public void Render(IntPtr renderHandler, RenderNativeData data)
        {
            NativeTextfield_Render((this as INativeReference).Self, renderHandler, data);
        }
	
		public bool GetLineMetrics( int line, IntPtr lineMetrics)
		{
			return NativeTextfield_GetLineMetrics ((this as INativeReference).Self, line, lineMetrics);
		}
		
		public bool GetCharBoundaries( int charIndex, IntPtr bound)
		{
			return NativeTextfield_GetCharBoundaries ((this as INativeReference).Self, charIndex, bound);
		}
		

		
		public void SetFocus([MarshalAs(UnmanagedType.U1)] bool hasFocus)
		{
			NativeTextfield_SetFocus ((this as INativeReference).Self, hasFocus);
		}
		
		/// <summary>
		/// The returned pointer is converted through the same UTF8StringMarshaler and "empty"
		/// cookie used for the stylesheet, and it is not freed here.
		/// </summary>
		public string GetHyperlink(float x, float y)
		{
			return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(NativeTextfield_GetHyperlink ((this as INativeReference).Self, x, y));
		}

    public void AddFilter(IntPtr fParams, IntPtr bParams, int Id)
		{
			NativeTextfield_AddFilter ((this as INativeReference).Self, fParams, bParams, Id);
		}
		
		
		
		public void RemoveFilters()
		{
			NativeTextfield_RemoveFilters ((this as INativeReference).Self);
		}
		
		public bool	PreloadGlyphs( )
		{
			return NativeTextfield_PreloadGlyphs ((this as INativeReference).Self);
		}
	
		public void SetGlyphTransforms(IntPtr list)
		{
			NativeTextfield_SetGlyphTransforms ((this as INativeReference).Self, list);
		}
	
		public bool	IsKeyboardVisible( )
		{
			return NativeTextfield_IsKeyboardVisible ((this as INativeReference).Self);
		}

        /// <summary>
        /// No value is cached, so each get and each set crosses into native code.
        /// </summary>
        public SoftKeyboardType	KeyboardType { 
			get{
            	return NativeTextfield_GetKeyboardType ((this as INativeReference).Self); }
			set{
            	NativeTextfield_SetKeyboardType ((this as INativeReference).Self, value); }
		}
	}
}
