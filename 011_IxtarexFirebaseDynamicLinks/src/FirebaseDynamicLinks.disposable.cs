/*
 * Holds the native handle of the dynamic links service object and wraps its entry points.
 * ConstructNative creates the handle from a native FirebaseApp instance and marks it as owned.
 * Every wrapper reads it through INativeReference.Self, which throws ObjectDisposedException once
 * it is zero. OpenURLNative passes a URL string through a native UTF-8 buffer freed in finally and
 * returns the native bool. NativeInstance is the pointer DynamicLinkBuilder passes to its own
 * native constructor. Dispose destroys the native object once; the finalizer only prints a
 * warning.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Firebase.App;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public partial class FirebaseDynamicLinks : Ixtarex.Engine.INativeReference
    {
#region Ixtarex.IDTemplates.cs.INativeReferenceDefinition
		// Method Destructor
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void FirebaseDynamicLinks_Destruct (IntPtr self);

		// Constructor
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr FirebaseDynamicLinks_Construct(IntPtr nativeFirebaseApp);

    	//#####################|	C# managed members	|#####################
#region _GenericMembers_
		[TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed = false;
        private bool autoDestroy = true;
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // Zero means never constructed or already destroyed. Any later wrapper call,
                // including NativeInstance, throws here.
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self;
            }
        }
		protected event System.Action Disposing;
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}
	    private void CloseHandle()
        {
			if (self != IntPtr.Zero && autoDestroy)
            {
				// Destroys only an owned, live handle and then zeroes it, so a second close does
				// nothing.
				FirebaseDynamicLinks_Destruct(self);
                self = IntPtr.Zero;
            }
        }
	    void IDisposable.Dispose() 
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}
	    /// <summary>
        /// Releases all resources used by this FirebaseDynamicLinks.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }
	    protected virtual void Dispose2(bool disposing) 
        {
            if(!disposed)
            {
                if(disposing)
                {
                    if(Disposing != null) Disposing();
                }

                CloseHandle();

                disposed = true;
            }
        }
	    /// <summary>
	    /// Writes a warning only; the native object is released only through Dispose.
	    /// </summary>
	    ~FirebaseDynamicLinks() {
            System.Console.WriteLine("WARNING: Object of type FirebaseDynamicLinks was not disposed");
        }
#endregion
		//Constructor
		protected virtual void ConstructNative(IntPtr nativeFirebaseApp) {
			// true marks the handle as owned by this instance, so Dispose destroys it.
			InitSelf(FirebaseDynamicLinks_Construct(nativeFirebaseApp), true);
		}
		//Method OpenURLNative
		public bool OpenURLNative(string urlString) {
			
			// The URL goes through a native UTF-8 buffer and back into a managed string for the
			// import. The buffer is freed in finally even if the call throws.
			IntPtr pUrlString = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(urlString);  // convert
			try {
				urlString = pUrlString == IntPtr.Zero ? urlString : Marshal.PtrToStringAnsi(pUrlString);  // convert
				// The native bool is marshalled as a single byte (U1), so any non-zero byte reads
				// as true.
				return FirebaseDynamicLinks_OpenURLNative(((INativeReference)this).Self, urlString);
			}
			finally {
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pUrlString);  // convert
			}
		}
		//Getter property NativeInstance
		public IntPtr NativeInstance { 
			get { 
			
				// Each read calls native code; DynamicLinkBuilder's constructor reads it to create
				// its native builder.
				return FirebaseDynamicLinks_GetNativeInstance(((INativeReference)this).Self);
				
			}
		}
#endregion
#region private API methods
		// Method OpenURLNative
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool FirebaseDynamicLinks_OpenURLNative(IntPtr self, string urlString);

		// Getter property NativeInstance
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr FirebaseDynamicLinks_GetNativeInstance(IntPtr self);
#endregion
    }
}
