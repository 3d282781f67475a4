/*
 * Holds the native handle behind DynamicLinkBuilder and wraps each NativeFirebaseDynamicLinks
 * entry point it uses. ConstructNative stores the handle through InitSelf. Every wrapper reads the
 * handle through INativeReference.Self, which throws ObjectDisposedException once the handle is
 * zero. String arguments are marshalled into a native UTF-8 buffer, read back as a managed string
 * for the import, and the buffer is freed in a finally block. Dispose raises Disposing, destroys
 * the native object once and marks the instance disposed. The finalizer only prints a warning.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Firebase.App;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public partial class DynamicLinkBuilder : Ixtarex.Engine.INativeReference
    {
#region Ixtarex.IDTemplates.cs.INativeReferenceDefinition
		// Method Destructor
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkBuilder_Destruct (IntPtr self);

		// Constructor
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkBuilder_Construct(IntPtr firebaseDynamicLinks, DynamicLinkBuilder.OnBuildNativeShortLinkCompleted onBuildNativeShortLinkCompletedCallback);

    	//#####################|	C# managed members	|#####################
#region _GenericMembers_
		[TemplateIgnore(true)]
        private IntPtr self;
        /// <summary>
        /// Makes Dispose2 run its body once, so repeated Dispose calls never reach the native
        /// destructor a second time.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// When false, this instance does not own the handle: CloseHandle leaves it alone, and Self
        /// keeps returning it even after Dispose.
        /// </summary>
        private bool autoDestroy = true;
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // A zero handle means the native object was never created or has already been
                // destroyed. Every wrapper goes through this check.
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
			// A handle this instance does not own needs no disposal, so the finalizer warning is
			// turned off for it.
			if (!autoDestroy)
			{
				GC.SuppressFinalize(this);
			}
		}
	    private void CloseHandle()
        {
			// Both conditions are needed: zero means already destroyed, and autoDestroy false
			// means another object owns the handle.
			if (self != IntPtr.Zero && autoDestroy)
            {
				DynamicLinkBuilder_Destruct(self);
                // Zeroing the handle makes later calls through Self throw instead of using a
                // destroyed native object.
                self = IntPtr.Zero;
            }
        }
	    void IDisposable.Dispose() 
		{
			Dispose2(true);
			// After an explicit dispose the finalizer's warning is not needed, so finalization is
			// suppressed.
			GC.SuppressFinalize(this);
		}
	    /// <summary>
        /// Releases all resources used by this DynamicLinkBuilder.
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
                    // Disposing is raised only on an explicit dispose, and before the handle is
                    // closed, so handlers can still use Self.
                    if(Disposing != null) Disposing();
                }

                CloseHandle();

                // The flag is set even when CloseHandle skipped a handle it does not own.
                disposed = true;
            }
        }
	    /// <summary>
	    /// The finalizer writes a warning and does not call Dispose2, so the native object is
	    /// released only through Dispose.
	    /// </summary>
	    ~DynamicLinkBuilder() {
            System.Console.WriteLine("WARNING: Object of type DynamicLinkBuilder was not disposed");
        }
#endregion
		//Constructor
		protected virtual void ConstructNative(IntPtr firebaseDynamicLinks, DynamicLinkBuilder.OnBuildNativeShortLinkCompleted onBuildNativeShortLinkCompletedCallback) {
			// true means this instance owns the returned handle and destroys it on Dispose.
			InitSelf(DynamicLinkBuilder_Construct(firebaseDynamicLinks, onBuildNativeShortLinkCompletedCallback), true);
		}
		//Method BuildNative
		public IntPtr BuildNative() {
			
			// Returns the raw native link pointer; BuildLink wraps it.
			return DynamicLinkBuilder_BuildNative(((INativeReference)this).Self);
		}
		//Method BuildNativeShortLink
		public void BuildNativeShortLink(string taskGuidString, DynamicLinkPathLength pathLength) {
			
			// Marshal the string into a native UTF-8 buffer, then read that buffer back with
			// PtrToStringAnsi into the string passed to the import. If the marshaler returns a
			// zero pointer, the original string is passed unchanged. The finally block frees the
			// buffer even when the native call throws.
			IntPtr pTaskGuidString = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(taskGuidString);  // convert
			try {
				taskGuidString = pTaskGuidString == IntPtr.Zero ? taskGuidString : Marshal.PtrToStringAnsi(pTaskGuidString);  // convert
				// The GUID string holds only hex digits and hyphens, so the round trip leaves it
				// unchanged and the callback receives the same key.
				DynamicLinkBuilder_BuildNativeShortLink(((INativeReference)this).Self, taskGuidString, pathLength);
			}
			finally {
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pTaskGuidString);  // convert
			}
		}
		//Method SetLink
		public void SetLink(string link) {
			
			IntPtr pLink = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(link);  // convert
			try {
				// Link is a URI, so the same round trip applies to the absolute URI text produced
				// in applyParameters.
				link = pLink == IntPtr.Zero ? link : Marshal.PtrToStringAnsi(pLink);  // convert
				DynamicLinkBuilder_SetLink(((INativeReference)this).Self, link);
			}
			finally {
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pLink);  // convert
			}
		}
		//Method SetDomain
		public void SetDomain(string domain) {
			
			IntPtr pDomain = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(domain);  // convert
			try {
				domain = pDomain == IntPtr.Zero ? domain : Marshal.PtrToStringAnsi(pDomain);  // convert
				DynamicLinkBuilder_SetDomain(((INativeReference)this).Self, domain);
			}
			finally {
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pDomain);  // convert
			}
		}
		//Method GetNativeAndroidBuilder
		public IntPtr GetNativeAndroidBuilder(string packageName) {
			
			IntPtr pPackageName = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(packageName);  // convert
			try {
				packageName = pPackageName == IntPtr.Zero ? packageName : Marshal.PtrToStringAnsi(pPackageName);  // convert
				// The returned pointer is handed to the Android sub-builder's constructor by the
				// Lazy factory.
				return DynamicLinkBuilder_GetNativeAndroidBuilder(((INativeReference)this).Self, packageName);
			}
			finally {
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pPackageName);  // convert
			}
		}
		//Method GetNativeiOSBuilder
		public IntPtr GetNativeiOSBuilder(string bundleID) {
			
			IntPtr pBundleID = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(bundleID);  // convert
			try {
				bundleID = pBundleID == IntPtr.Zero ? bundleID : Marshal.PtrToStringAnsi(pBundleID);  // convert
				return DynamicLinkBuilder_GetNativeiOSBuilder(((INativeReference)this).Self, bundleID);
			}
			finally {
				UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(pBundleID);  // convert
			}
		}
		//Method GetNativeGoogleAnalyticsBuilder
		public IntPtr GetNativeGoogleAnalyticsBuilder() {
			
			// No string argument here, so no marshalling is needed.
			return DynamicLinkBuilder_GetNativeGoogleAnalyticsBuilder(((INativeReference)this).Self);
		}
		//Method GetNativeiTunesConnectAnalyticsBuilder
		public IntPtr GetNativeiTunesConnectAnalyticsBuilder() {
			
			return DynamicLinkBuilder_GetNativeiTunesConnectAnalyticsBuilder(((INativeReference)this).Self);
		}
		//Method GetNativeNavigationInfoBuilder
		public IntPtr GetNativeNavigationInfoBuilder() {
			
			return DynamicLinkBuilder_GetNativeNavigationInfoBuilder(((INativeReference)this).Self);
		}
		//Method GetNativeSocialMetaTagBuilder
		public IntPtr GetNativeSocialMetaTagBuilder() {
			
			return DynamicLinkBuilder_GetNativeSocialMetaTagBuilder(((INativeReference)this).Self);
		}
		//Method GetNativeOtherPlatformBuilder
		public IntPtr GetNativeOtherPlatformBuilder() {
			
			return DynamicLinkBuilder_GetNativeOtherPlatformBuilder(((INativeReference)this).Self);
		}
		//Getter property NativeInstance
		public IntPtr NativeInstance { 
			// Each read calls into native code. applyParameters reads it once for every created
			// parameter group.
			get { 
			
				return DynamicLinkBuilder_GetNativeInstance(((INativeReference)this).Self);
				
			}
		}
#endregion
#region private API methods
		// Method BuildNative
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkBuilder_BuildNative(IntPtr self);

		// Method BuildNativeShortLink
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkBuilder_BuildNativeShortLink(IntPtr self, string taskGuidString, DynamicLinkPathLength pathLength);

		// Method SetLink
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkBuilder_SetLink(IntPtr self, string link);

		// Method SetDomain
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern void DynamicLinkBuilder_SetDomain(IntPtr self, string domain);

		// Method GetNativeAndroidBuilder
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkBuilder_GetNativeAndroidBuilder(IntPtr self, string packageName);

		// Method GetNativeiOSBuilder
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkBuilder_GetNativeiOSBuilder(IntPtr self, string bundleID);

		// Method GetNativeGoogleAnalyticsBuilder
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkBuilder_GetNativeGoogleAnalyticsBuilder(IntPtr self);

		// Method GetNativeiTunesConnectAnalyticsBuilder
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkBuilder_GetNativeiTunesConnectAnalyticsBuilder(IntPtr self);

		// Method GetNativeNavigationInfoBuilder
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkBuilder_GetNativeNavigationInfoBuilder(IntPtr self);

		// Method GetNativeSocialMetaTagBuilder
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkBuilder_GetNativeSocialMetaTagBuilder(IntPtr self);

		// Method GetNativeOtherPlatformBuilder
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkBuilder_GetNativeOtherPlatformBuilder(IntPtr self);

		// Getter property NativeInstance
		[DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr DynamicLinkBuilder_GetNativeInstance(IntPtr self);
#endregion
    }
}
