/*
 * Wraps the native Firebase options object. The constructor creates a native wrapper through
 * FirebaseOptions_Construct and stores its handle with InitSelf. Each string property passes that
 * handle from Self to a native getter and decodes the returned pointer as UTF-8, so every getter
 * throws ObjectDisposedException after Dispose. NativeInstance exposes the underlying options
 * pointer that FirebaseApp hands to FirebaseApp_InitializeApp. The static factories call the
 * native library directly and return raw pointers, not FirebaseOptions wrappers.
 */
using System;

using System.Runtime.InteropServices;

using Ixtarex.Engine;

namespace Ixtarex.Firebase.App
{
	public partial class FirebaseOptions
	{
		#region Wrapper methods

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_Construct")]
		private static extern IntPtr FirebaseOptions_Construct(IntPtr nativeFirebaseOptions);
		/// <summary>
		/// With no argument, IntPtr.Zero is passed to FirebaseOptions_Construct. The handle it
		/// returns is owned by this wrapper and destroyed on Dispose.
		/// </summary>
		public FirebaseOptions(IntPtr nativeOptions = default(IntPtr))
		{
			ConstructNative(nativeOptions);
		}

		/// <summary>
		/// Virtual so subclasses can build a different native wrapper; whatever handle InitSelf
		/// receives becomes the one Self returns.
		/// </summary>
		protected virtual void ConstructNative(IntPtr nativeFirebaseOptions)
		{
			InitSelf(FirebaseOptions_Construct(nativeFirebaseOptions));
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetApiKey")]
		private static extern IntPtr FirebaseOptions_GetApiKey(IntPtr self);

		/// <summary>
		/// All the string getters below follow one pattern. Self validates the handle, the native
		/// getter returns a char pointer, and the UTF-8 marshaler converts it to a managed string.
		/// Each read makes a new native call, so values are never cached here.
		/// </summary>
		public string ApiKey {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetApiKey(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetBundleID")]
		private static extern IntPtr FirebaseOptions_GetBundleID(IntPtr self);

		public string BundleID {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetBundleID(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetClientID")]
		private static extern IntPtr FirebaseOptions_GetClientID(IntPtr self);

		public string ClientID {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetClientID(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetTrackingID")]
		private static extern IntPtr FirebaseOptions_GetTrackingID(IntPtr self);

		public string TrackingID {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetTrackingID(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetGcmSenderID")]
		private static extern IntPtr FirebaseOptions_GetGcmSenderID(IntPtr self);

		public string GcmSenderID {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetGcmSenderID(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetProjectID")]
		private static extern IntPtr FirebaseOptions_GetProjectID(IntPtr self);

		public string ProjectID {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetProjectID(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetAndroidClientID")]
		private static extern IntPtr FirebaseOptions_GetAndroidClientID(IntPtr self);

		public string AndroidClientID {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetAndroidClientID(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetGoogleAppID")]
		private static extern IntPtr FirebaseOptions_GetGoogleAppID(IntPtr self);

		/// <summary>
		/// FirebaseApp only reads NativeInstance from an options object, so these getters have no
		/// effect on app creation.
		/// </summary>
		public string GoogleAppID {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetGoogleAppID(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetDatabaseURL")]
		private static extern IntPtr FirebaseOptions_GetDatabaseURL(IntPtr self);

		public string DatabaseURL {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetDatabaseURL(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetDeepLinkURLScheme")]
		private static extern IntPtr FirebaseOptions_GetDeepLinkURLScheme(IntPtr self);

		public string DeepLinkURLScheme {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetDeepLinkURLScheme(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetStorageBucket")]
		private static extern IntPtr FirebaseOptions_GetStorageBucket(IntPtr self);

		public string StorageBucket {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetStorageBucket(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetAppGroupID")]
		private static extern IntPtr FirebaseOptions_GetAppGroupID(IntPtr self);

		public string AppGroupID {
			get {
				var self = ((INativeReference)this).Self;
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseOptions_GetAppGroupID(self)) as string;
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_GetNativeInstance")]
		private static extern IntPtr FirebaseOptions_GetNativeInstance(IntPtr self);

		/// <summary>
		/// This is the value FirebaseApp's constructor passes to FirebaseApp_InitializeApp. It
		/// comes from the native side and differs from the wrapper handle kept in self.
		/// </summary>
		public IntPtr NativeInstance {
			get {
				var self = ((INativeReference)this).Self;
				return FirebaseOptions_GetNativeInstance(self);
			}
		}

		#region Methods with type, type pointer, or type reference return value and/or type, type pointer, and/or type reference parameters


		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_defaultOptions")]
		private static extern IntPtr FirebaseOptions_defaultOptions();

		/// <summary>
		/// Returns a raw native pointer with no managed wrapper and no Dispose path on this side.
		/// </summary>
		public static IntPtr defaultOptions()
		{
			return FirebaseOptions_defaultOptions();
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_FromFilePath")]
		private static extern IntPtr FirebaseOptions_FromFilePath(string filePath);

		/// <summary>
		/// Encodes filePath through the UTF-8 marshaler. When that buffer is non-zero, filePath is
		/// replaced by the string read back from it with PtrToStringAnsi, and the buffer is freed
		/// after the native call returns. The result is a raw pointer, not a FirebaseOptions
		/// wrapper.
		/// </summary>
		public static IntPtr FromFilePath(string filePath)
		{
			var tmpfilePath2 = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(filePath);
			filePath = tmpfilePath2 == IntPtr.Zero ? filePath : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(tmpfilePath2);
			var RhsOriginal = FirebaseOptions_FromFilePath(filePath);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(tmpfilePath2);
			return RhsOriginal;
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseOptions_FromGoogleAppID")]
		private static extern IntPtr FirebaseOptions_FromGoogleAppID(string googleAppID, string gcmSenderID);

		/// <summary>
		/// Marshals each string through its own temporary buffer and passes it on, as FromFilePath
		/// does. Both buffers stay alive until FirebaseOptions_FromGoogleAppID returns and are then
		/// freed in the same order they were made.
		/// </summary>
		public static IntPtr FromGoogleAppID(string googleAppID, string gcmSenderID)
		{
			var tmpgoogleAppID2 = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(googleAppID);
			googleAppID = tmpgoogleAppID2 == IntPtr.Zero ? googleAppID : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(tmpgoogleAppID2);
			var tmpgcmSenderID4 = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(gcmSenderID);
			gcmSenderID = tmpgcmSenderID4 == IntPtr.Zero ? gcmSenderID : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(tmpgcmSenderID4);
			var RhsOriginal = FirebaseOptions_FromGoogleAppID(googleAppID, gcmSenderID);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(tmpgoogleAppID2);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(tmpgcmSenderID4);
			return RhsOriginal;
		}
		#endregion

		#endregion
	}
}
