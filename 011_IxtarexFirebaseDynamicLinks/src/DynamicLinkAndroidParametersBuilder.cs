using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    /// <summary>
    /// Holds the managed Android options and forwards them to an owned native builder; Parameters
    /// must be filled before applyParameters is called.
    /// </summary>
    public class DynamicLinkAndroidParametersBuilder : IDynamicLinkParametersBuilder<DynamicLinkAndroidParameters>, IDisposable, INativeReference
    {
        public DynamicLinkAndroidParameters Parameters { get; private set; } = new DynamicLinkAndroidParameters();

    #region DLL native functions declaration

        // destructor
        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkAndroidParametersBuilder_Destruct(IntPtr self);

        // constructor
        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DynamicLinkAndroidParametersBuilder_Construct(IntPtr nativeAndroidParameters);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkAndroidParametersBuilder_BuildNative(IntPtr self, IntPtr nativeDynamicLinkBuilder);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkAndroidParametersBuilder_SetFallbackUrl(IntPtr self, string fallbackUrl);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkAndroidParametersBuilder_SetMinimumVersion(IntPtr self, int minimumVersion);
    #endregion
        bool autoDestroy = true;

        public DynamicLinkAndroidParametersBuilder(IntPtr nativeAndroidBuilder)
        {
            ConstructNative(nativeAndroidBuilder);
        }

        /// <summary>
        /// Only non-null options are sent, so a setter value already in the native builder stays
        /// when its property is null. Call this before BuildNative so the values are included.
        /// </summary>
        public void applyParameters()
        {
            if (this.Parameters.FallbackUrl != null)
            {
                // AbsoluteUri is used, so a relative Uri throws InvalidOperationException here.
                this.SetFallbackUrl(this.Parameters.FallbackUrl.AbsoluteUri);
            }

            if (this.Parameters.MinimumVersion != null)
            {
                // This is already known to be non-null; the default of 0 is never used.
                this.SetMinimumVersion(this.Parameters.MinimumVersion ?? default(int));
            }
        }

        #region DISPOSABLE pattern to handle <delete > native memory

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
            if (!autoDestroy)
                GC.SuppressFinalize(this);

        }

        /// <summary>
        /// Kill reference to native instance 
        /// </summary>
        private void CloseHandle()
        {
            // An unowned handle is never destroyed here and stays non-zero after Dispose.
            if (self != IntPtr.Zero && autoDestroy)
            {
                DynamicLinkAndroidParametersBuilder_Destruct(self);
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
            // The flag is set even when CloseHandle skipped an unowned handle, so later Dispose
            // calls do nothing.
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
            get { if (self == IntPtr.Zero) { throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed."); } return self; }
        }

        #endregion

        /// <summary>
        /// Finalizer
        /// </summary>
        ~DynamicLinkAndroidParametersBuilder()
        {
            // Only logs; the native builder memory is not freed on this path.
            Console.WriteLine("WARNING: Object of type DynamicLinkAndroidParametersBuilder was not disposed");
        }

        bool disposed;
        [TemplateIgnore(true)]
        IntPtr self;
        protected virtual void ConstructNative(IntPtr nativeAndroidParameters)
        {
            InitSelf(DynamicLinkAndroidParametersBuilder_Construct(nativeAndroidParameters), true);
        }
		public void BuildNative(IntPtr nativeDynamicLinkBuilder)
		{
		 	// Copies the applied options into the given native link builder, which must be live
		 	// for this call.
		 	DynamicLinkAndroidParametersBuilder_BuildNative((((INativeReference)this).Self), nativeDynamicLinkBuilder);
		}
		public void SetFallbackUrl(string fallbackUrl)
		{
		// The marshaled buffer is only used for conversion and is always freed at the end of the
		// method.
		IntPtr tmp_fallbackUrl = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fallbackUrl);
 				// If marshaling gives a zero pointer, the original string is kept. Otherwise it is
 				// re-read as ANSI, so non-ASCII characters can be changed before the call.
 				fallbackUrl = tmp_fallbackUrl == IntPtr.Zero ? fallbackUrl : Marshal.PtrToStringAnsi(tmp_fallbackUrl);
		 	DynamicLinkAndroidParametersBuilder_SetFallbackUrl((((INativeReference)this).Self), fallbackUrl);
			// Runs after the native call, so the buffer lives through it; an exception in the call
			// skips this cleanup.
			UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData( tmp_fallbackUrl);
		}
		public void SetMinimumVersion(int minimumVersion)
		{
		 	DynamicLinkAndroidParametersBuilder_SetMinimumVersion((((INativeReference)this).Self), minimumVersion);
		}
	}
}
