/*
 * Wraps a native iOS-parameters builder handle and pushes managed settings into it. The
 * constructor asks the native library to build an object from the given pointer and keeps the
 * returned handle in self. Every later native call gets that handle through INativeReference.Self,
 * which throws once the handle has been zeroed. Callers fill Parameters, then call
 * applyParameters, which copies each non-null value through the matching Set method; editing
 * Parameters alone sends nothing to the native side. Dispose destroys the native object once,
 * while the finalizer only prints a warning.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkiOSParametersBuilder : IDynamicLinkParametersBuilder<DynamicLinkiOSParameters>, IDisposable, INativeReference
    {
        /// <summary>
        /// Starts as an empty instance and is never replaced in this class, so callers change its
        /// properties in place and must call applyParameters afterwards.
        /// </summary>
        public DynamicLinkiOSParameters Parameters { get; private set; } = new DynamicLinkiOSParameters();

    #region DLL native functions declaration

        // destructor
        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_Destruct(IntPtr self);

        // constructor
        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DynamicLinkiOSParametersBuilder_Construct(IntPtr nativeiOSParameters);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_BuildNative(IntPtr self, IntPtr nativeDynamicLinkBuilder);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetAppStoreId(IntPtr self, string appStoreId);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetCustomScheme(IntPtr self, string customScheme);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetFallbackUrl(IntPtr self, string fallbackUrl);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetIPadBundleId(IntPtr self, string bundleId);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetIPadFallbackUrl(IntPtr self, string fallbackUrl);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetMinimumVersion(IntPtr self, string minimumVersion);

    #endregion
        /// <summary>
        /// False means the native object is not owned here: CloseHandle leaves it alone and the
        /// finalizer is suppressed.
        /// </summary>
        bool autoDestroy = true;

        public DynamicLinkiOSParametersBuilder(IntPtr nativeIOSBuilder)
        {
            // Passes the caller's pointer to the native constructor; the new handle, not this
            // pointer, is what later calls use.
            ConstructNative(nativeIOSBuilder);
        }

        /// <summary>
        /// Each property is sent only when it is non-null, so an unset value leaves the native
        /// builder untouched, while an empty string is still sent.
        /// </summary>
        public void applyParameters()
        {
            if (this.Parameters.AppStoreId != null)
            {
                this.SetAppStoreId(this.Parameters.AppStoreId);
            }

            if (this.Parameters.CustomScheme != null)
            {
                this.SetCustomScheme(this.Parameters.CustomScheme);
            }
            
            // Uri values are sent as AbsoluteUri, so a relative Uri throws
            // InvalidOperationException here and the remaining settings are not applied.
            if (this.Parameters.FallbackUrl != null)
            {
                this.SetFallbackUrl(this.Parameters.FallbackUrl.AbsoluteUri);
            }
            
            if (this.Parameters.IPadBundleId != null)
            {
                this.SetIPadBundleId(this.Parameters.IPadBundleId);
            }

            if (this.Parameters.IPadFallbackUrl != null)
            {
                this.SetIPadFallbackUrl(this.Parameters.IPadFallbackUrl.AbsoluteUri);
            }

            // The minimum version is a string on iOS and is forwarded unchanged; no parsing
            // happens here.
            if (this.Parameters.MinimumVersion != null)
            {
                this.SetMinimumVersion(this.Parameters.MinimumVersion);
            }
        }

        #region DISPOSABLE pattern to handle <delete > native memory

        /// <summary>
        /// Routes through the explicit IDisposable.Dispose, so both entry points share one cleanup
        /// path.
        /// </summary>
        public void Dispose() => ((IDisposable)this).Dispose();

        /// <summary>
        /// Delegates executed at Dispose,allowing caller to perform pre-destruction actions.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Set up C# Handle for native instance and determines ownership over native instance
        /// </summary>
        /// <param name="_self">C# Handle to newly-created native instance</param>
        /// <param name="autoDestroy">Flag to determine if destruction of native instance is automated (invoked from by GC or Dispose)</param>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            // Suppressing finalization for an unowned handle stops the warning finalizer from
            // running for an object it cannot free.
            if (!autoDestroy)
                GC.SuppressFinalize(this);

        }

        /// <summary>
        /// Kill reference to native instance 
        /// </summary>
        private void CloseHandle()
        {
            // A zero handle means it is already released, and autoDestroy false means it is not
            // owned; in either case no native destruct call is made.
            if (self != IntPtr.Zero && autoDestroy)
            {
                DynamicLinkiOSParametersBuilder_Destruct(self);
                // Zeroing the handle makes any later call through Self throw
                // ObjectDisposedException instead of using a freed pointer.
                self = IntPtr.Zero;
            }
        }
        #region IDisposable support.

        /// <summary>
        /// Dispose explicit implementation (The Microsoft suggested way to implement Dispose pattern)
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            // Suppression after disposal keeps the warning finalizer from firing for a correctly
            // disposed object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the
        /// runtime from inside the finalizer and you should not reference
        /// other objects. Only unmanaged resources can be disposed.
        /// </summary>
        /// <param name="disposing">flag to determine unmanaged resources cleanup only</param>
        protected virtual void Dispose2(bool disposing)
        {
            // The disposed flag makes a repeated Dispose a no-op, so Disposing fires at most once
            // and the native object is destroyed at most once.
            if (!disposed)
            {
                if (disposing)
                    Disposing?.Invoke(); // fire the event only if this method is called by user's code.
                CloseHandle();  // release /clean your native resources.
                disposed = true;
            }
        }

        #endregion
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            // Guards every native call below; this also throws if the native constructor returned
            // a zero handle.
            get { if (self == IntPtr.Zero) { throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed."); } return self; }
        }

        #endregion

        /// <summary>
        /// Finalizer
        /// </summary>
        ~DynamicLinkiOSParametersBuilder()
        {
            // Only logs: the native object is not destroyed here, so Dispose is the only path that
            // frees it.
            Console.WriteLine("WARNING: Object of type DynamicLinkiOSParametersBuilder was not disposed");
        }

        bool disposed;
        [TemplateIgnore(true)]
        IntPtr self;
        protected virtual void ConstructNative(IntPtr nativeiOSParameters)
        {
            // Builders made through this constructor always own their native object, with
            // autoDestroy set to true.
            InitSelf(DynamicLinkiOSParametersBuilder_Construct(nativeiOSParameters), true);
        }
		public void BuildNative(IntPtr nativeDynamicLinkBuilder)
		{
		 	// The handle is read through Self, so calling this after Dispose throws before any
		 	// native call is made.
		 	DynamicLinkiOSParametersBuilder_BuildNative((((INativeReference)this).Self), nativeDynamicLinkBuilder);
		}
		public void SetAppStoreId(string appStoreId)
		{
		// The string is run through the marshaler into a temporary native buffer, which is read
		// back with PtrToStringAnsi and passed to the native setter.
		IntPtr tmp_appStoreId = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(appStoreId);
 				// When the marshaler returns a zero pointer, for example for a null string, the
 				// original argument is passed on unchanged.
 				appStoreId = tmp_appStoreId == IntPtr.Zero ? appStoreId : Marshal.PtrToStringAnsi(tmp_appStoreId);
		 	DynamicLinkiOSParametersBuilder_SetAppStoreId((((INativeReference)this).Self), appStoreId);
			// The temporary buffer is released only after the native call, so the same conversion
			// pattern holds in every setter below.
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( tmp_appStoreId);
		}
		public void SetCustomScheme(string customScheme)
		{
		IntPtr tmp_customScheme = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(customScheme);
 				customScheme = tmp_customScheme == IntPtr.Zero ? customScheme : Marshal.PtrToStringAnsi(tmp_customScheme);
		 	DynamicLinkiOSParametersBuilder_SetCustomScheme((((INativeReference)this).Self), customScheme);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( tmp_customScheme);
		}
		/// <summary>
		/// This setter has the same conversion and cleanup steps as SetAppStoreId; applyParameters
		/// calls it with the Uri's AbsoluteUri text.
		/// </summary>
		public void SetFallbackUrl(string fallbackUrl)
		{
		IntPtr tmp_fallbackUrl = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fallbackUrl);
 				fallbackUrl = tmp_fallbackUrl == IntPtr.Zero ? fallbackUrl : Marshal.PtrToStringAnsi(tmp_fallbackUrl);
		 	DynamicLinkiOSParametersBuilder_SetFallbackUrl((((INativeReference)this).Self), fallbackUrl);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( tmp_fallbackUrl);
		}
		public void SetIPadBundleId(string bundleId)
		{
		IntPtr tmp_bundleId = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(bundleId);
 				bundleId = tmp_bundleId == IntPtr.Zero ? bundleId : Marshal.PtrToStringAnsi(tmp_bundleId);
		 	DynamicLinkiOSParametersBuilder_SetIPadBundleId((((INativeReference)this).Self), bundleId);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( tmp_bundleId);
		}
		/// <summary>
		/// This is a separate native setter for the iPad fallback, which applyParameters feeds from
		/// IPadFallbackUrl.AbsoluteUri.
		/// </summary>
		public void SetIPadFallbackUrl(string fallbackUrl)
		{
		IntPtr tmp_fallbackUrl = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fallbackUrl);
 				fallbackUrl = tmp_fallbackUrl == IntPtr.Zero ? fallbackUrl : Marshal.PtrToStringAnsi(tmp_fallbackUrl);
		 	DynamicLinkiOSParametersBuilder_SetIPadFallbackUrl((((INativeReference)this).Self), fallbackUrl);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( tmp_fallbackUrl);
		}
		/// <summary>
		/// Takes a string, unlike the Android builder's int version; it uses the same conversion
		/// and cleanup as the other setters.
		/// </summary>
		public void SetMinimumVersion(string minimumVersion)
		{
		IntPtr tmp_minimumVersion = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(minimumVersion);
 				minimumVersion = tmp_minimumVersion == IntPtr.Zero ? minimumVersion : Marshal.PtrToStringAnsi(tmp_minimumVersion);
		 	DynamicLinkiOSParametersBuilder_SetMinimumVersion((((INativeReference)this).Self), minimumVersion);
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( tmp_minimumVersion);
		}
	}
}
