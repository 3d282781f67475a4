/*
 * Holds the native library name that the DllImport declarations shown here bind to.
 */
namespace Ixtarex.Firebase.Analytics
{
    internal static class NativeFirebaseAnalytics
    {
        public const string DllName = "NativeFirebaseAnalytics";
    }
}
