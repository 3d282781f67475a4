/*
 * Holds the native handle of the other-platform sub-builder and wraps its entry points. The handle
 * is created from a native pointer that DynamicLinkBuilder supplies and is owned by this instance.
 * Every call reads it through INativeReference.Self, which throws once the handle is zero.
 * SetFallbackUrl sends its string through a native UTF-8 buffer that is freed in finally.
 * BuildNative attaches this sub-builder to a native dynamic link builder. Dispose raises Disposing
 * and destroys the native object once; the finalizer only writes a warning.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public partial class DynamicLinkOtherPlatformParametersBuilder : Ixtarex.Engine.INativeReference
    {
#region Ixtarex.IDTemplates.cs.INativeReferenceDefinition
		// Method Destructor
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkOtherPlatformParametersBuilder_Destruct (IntPtr self);

		// Constructor
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkOtherPlatformParametersBuilder_Construct(IntPtr otherPlatformParametersBuilder);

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
                // A zero handle means never constructed or already destroyed; calls fail here
                // instead of passing zero to native code.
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
			// Unowned handles skip the finalizer warning because there is nothing here for them to
			// release.
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}
	    private void CloseHandle()
        {
			// Destruct runs only for an owned, still-live handle. Zeroing it afterwards turns
			// later calls into ObjectDisposedException.
			if (self != IntPtr.Zero && autoDestroy)
            {
				DynamicLinkOtherPlatformParametersBuilder_Destruct(self);
                self = IntPtr.Zero;
            }
        }
	    void IDisposable.Dispose() 
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}
	    /// <summary>
        /// Releases all resources used by this DynamicLinkOtherPlatformParametersBuilder.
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
                    // Raised only on an explicit dispose and before the handle is closed, so
                    // handlers can still reach Self.
                    if(Disposing != null) Disposing();
                }

                CloseHandle();

                disposed = true;
            }
        }
	    /// <summary>
	    /// Writes a warning only. The native sub-builder is destroyed only through Dispose.
	    /// </summary>
	    ~DynamicLinkOtherPlatformParametersBuilder() {
            System.Console.WriteLine("WARNING: Object of type DynamicLinkOtherPlatformParametersBuilder was not disposed");
        }
#endregion
		//Constructor
		protected virtual void ConstructNative(IntPtr otherPlatformParametersBuilder) {
			// The argument is the pointer from DynamicLinkBuilder.GetNativeOtherPlatformBuilder;
			// true marks the new handle as owned.
			InitSelf(DynamicLinkOtherPlatformParametersBuilder_Construct(otherPlatformParametersBuilder), true);
		}
		//Method BuildNative
		public void BuildNative(IntPtr nativeDynamicLinkBuilder) {
			
			// Called by DynamicLinkBuilder.applyParameters after SetFallbackUrl, so the fallback
			// URL is in place before the sub-builder is attached.
			DynamicLinkOtherPlatformParametersBuilder_BuildNative(((INativeReference)this).Self, nativeDynamicLinkBuilder);
		}
		//Method SetFallbackUrl
		public void SetFallbackUrl(string fallbackUrl) {
			
			// Same marshalling round trip as the other string wrappers. The buffer is freed in
			// finally even if the native call throws.
			IntPtr pFallbackUrl = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fallbackUrl);  // convert
			try {
				fallbackUrl = pFallbackUrl == IntPtr.Zero ? fallbackUrl : Marshal.PtrToStringAnsi(pFallbackUrl);  // convert
				DynamicLinkOtherPlatformParametersBuilder_SetFallbackUrl(((INativeReference)this).Self, fallbackUrl);
			}
			finally {
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pFallbackUrl);  // convert
			}
		}
#endregion
#region private API methods
		// Method BuildNative
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkOtherPlatformParametersBuilder_BuildNative(IntPtr self, IntPtr nativeDynamicLinkBuilder);

		// Method SetFallbackUrl
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkOtherPlatformParametersBuilder_SetFallbackUrl(IntPtr self, string fallbackUrl);
#endregion
    }
}
