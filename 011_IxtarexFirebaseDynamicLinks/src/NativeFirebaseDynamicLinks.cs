/*
 * Holds the native library name that every DllImport in these wrappers uses.
 */
namespace Ixtarex.Firebase.DynamicLinks {
    internal static class NativeFirebaseDynamicLinks {
      public const string DllName = "NativeFirebaseDynamicLinks";
    }
}
