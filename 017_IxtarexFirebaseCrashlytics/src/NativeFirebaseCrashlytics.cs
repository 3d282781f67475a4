/*
 * Names the native library that every DllImport in these bindings loads.
 */
using System.Runtime.CompilerServices;

namespace Ixtarex.Firebase.Crashlytics
{
	internal static class NativeFirebaseCrashlytics
	{
		public const string DllName = "NativeFirebaseCrashlytics";
	}
}
