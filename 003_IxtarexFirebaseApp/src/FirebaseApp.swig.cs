/*
 * Binds FirebaseApp to its native library. The public constructor first calls InitializeApp, which
 * creates a native app from an options pointer (IntPtr.Zero when options is null) and an optional
 * name. The returned pointer goes to the IntPtr constructor, which wraps it through
 * FirebaseApp_Construct and InitSelf. Instance getters pass the wrapper handle from Self, so they
 * throw ObjectDisposedException after Dispose.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;

using Ixtarex.Engine;

namespace Ixtarex.Firebase.App
{
	public partial class FirebaseApp
	{
		#region Wrapper methods

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseApp_Construct")]
		private static extern IntPtr FirebaseApp_Construct(IntPtr nativeFirebaseApp);

		/// <summary>
		/// Chains into FirebaseApp(IntPtr), so both constructors finish in ConstructNative.
		/// </summary>
		public FirebaseApp(FirebaseOptions options = null, string name = null) :
			this(InitializeApp(options?.NativeInstance ?? IntPtr.Zero, name))
		{

		}

		public FirebaseApp(IntPtr nativeFirebaseApp)
		{
			ConstructNative(nativeFirebaseApp);
		}

		/// <summary>
		/// Virtual so subclasses can build a different native wrapper; the resulting handle is
		/// owned and destroyed on Dispose.
		/// </summary>
		protected virtual void ConstructNative(IntPtr nativeFirebaseApp)
		{
			InitSelf(FirebaseApp_Construct(nativeFirebaseApp));
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseApp_GetNativeInstance")]
		private static extern IntPtr FirebaseApp_GetNativeInstance(IntPtr self);

		/// <summary>
		/// Returns the underlying app pointer, which is distinct from the wrapper handle kept in
		/// self; FirebaseAppManager matches apps by this value.
		/// </summary>
		public IntPtr NativeInstance {
			get {
				var self = ((INativeReference)this).Self;
				return FirebaseApp_GetNativeInstance(self);
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseApp_GetOptions")]
		private static extern IntPtr FirebaseApp_GetOptions(IntPtr self);

		public IntPtr Options {
			get {
				var self = ((INativeReference)this).Self;
				return FirebaseApp_GetOptions(self);
			}
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseApp_GetName")]
		private static extern IntPtr FirebaseApp_GetName(IntPtr self);

		public string Name {
			get {
				var self = ((INativeReference)this).Self;
				// Decodes the native string as UTF-8.
				return UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(FirebaseApp_GetName(self)) as string;
			}
		}

		#region Methods with type, type pointer, or type reference return value and/or type, type pointer, and/or type reference parameters


		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseApp_InitializeApp")]
		private static extern IntPtr FirebaseApp_InitializeApp(IntPtr options, string name);

		/// <summary>
		/// Encodes name through the UTF-8 marshaler. When the result is non-zero, name is replaced
		/// by that buffer read back with PtrToStringAnsi; otherwise the original string is passed
		/// unchanged. The temporary buffer is freed only after the native call returns.
		/// </summary>
		public static IntPtr InitializeApp(IntPtr options, string name)
		{
			var tmpname2 = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(name);
			name = tmpname2 == IntPtr.Zero ? name : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(tmpname2);
			var RhsOriginal = FirebaseApp_InitializeApp(options, name);
			UTF8StringMarshaler.GetInstance().CleanUpNativeData(tmpname2);
			return RhsOriginal;
		}

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl, EntryPoint="FirebaseApp_GetNativeApps")]
		private static extern IntPtr FirebaseApp_GetNativeApps();

		/// <summary>
		/// Returns a raw pointer to a native array of app pointers. FirebaseAppManager reads it as
		/// a list that ends at a zero entry.
		/// </summary>
		public static IntPtr NativeApps {
			get {
				return FirebaseApp_GetNativeApps();
			}
		}
		#endregion

		#endregion
	}
}
