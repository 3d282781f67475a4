/*
 * Passes application-delegate callbacks on iOS, such as launch, activation, opened URLs, user
 * activities, device-token registration and log messages, into the native NativeFirebaseApp
 * library. Each public method hands its arguments unchanged to a private extern function whose
 * name is the same with an AppiOSPluginNative_ prefix. The native library must export exactly
 * those symbols, or .NET throws when the first call tries to resolve them. Handles travel as raw
 * IntPtr values that are never checked for zero or released here, and the class holds no state.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Firebase.App
{
	/// <summary>
	/// Static bridge from the iOS app delegate's events to the native Firebase App plugin.
	/// </summary>
	public static class AppiOSPluginNative
	{
		/// <summary>
		/// Cdecl must match the calling convention of the native exports, or arguments arrive
		/// corrupted.
		/// </summary>
		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_didFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions);

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_continueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler);

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_didRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken);

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_applicationDidBecomeActive(IntPtr application);

		/// <summary>
		/// Both strings go through the UTF8StringMarshaler custom marshaler with the cookie given,
		/// so the native side receives UTF-8 text.
		/// </summary>
		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_openURL(IntPtr application, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Ixtarex.Engine.UTF8StringMarshaler", MarshalCookie = "empty")] string url, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Ixtarex.Engine.UTF8StringMarshaler", MarshalCookie = "empty")] string sourceApplication, IntPtr annotation);

		[DllImport("NativeFirebaseApp", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AppiOSPluginNative_log([MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Ixtarex.Engine.UTF8StringMarshaler", MarshalCookie = "empty")] string format, IntPtr valist);

		public static void didFinishLaunchingWithOptions(IntPtr application, IntPtr launchOptions) { AppiOSPluginNative_didFinishLaunchingWithOptions(application, launchOptions); }

		public static void continueUserActivity(IntPtr application, IntPtr userActivity, IntPtr restorationHandler) { AppiOSPluginNative_continueUserActivity(application, userActivity, restorationHandler); }

		public static void didRegisterForRemoteNotificationsWithDeviceToken(IntPtr application, IntPtr deviceToken) { AppiOSPluginNative_didRegisterForRemoteNotificationsWithDeviceToken(application, deviceToken); }

		public static void applicationDidBecomeActive(IntPtr application) { AppiOSPluginNative_applicationDidBecomeActive(application); }

		public static void openURL(IntPtr application, string url, string sourceApplication, IntPtr annotation) { AppiOSPluginNative_openURL(application, url, sourceApplication, annotation); }

		/// <summary>
		/// The va_list pointer is passed through untouched, so it must be valid on the native side
		/// at the moment of the call.
		/// </summary>
		public static void log(string format, IntPtr valist) { AppiOSPluginNative_log(format, valist); }
	}
}
