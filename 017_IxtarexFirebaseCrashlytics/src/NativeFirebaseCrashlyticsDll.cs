/*
 * Reading both singletons forces JNIWrapper and CrashlyticsiOSPlugin to be constructed when
 * OnInitialize runs.
 */
using Ixtarex.Engine;

namespace Ixtarex.Firebase.Crashlytics
{
public class NativeFirebaseCrashlyticsDll
{
  public static void OnInitialize() { _ = JNIWrapper.Instance; _ = CrashlyticsiOSPlugin.Instance; }
} // NativeFirebaseCrashlyticsDll
} // Ixtarex.Firebase.Crashlytics
