/*
 * OnInitialize reads the JNIWrapper and AnalyticsiOSPlugin Instance properties and discards both
 * values.
 */
namespace Ixtarex.Firebase.Analytics
{
	public class NativeFirebaseAnalyticsDll
	{
		public static void OnInitialize()
		{
			_ = JNIWrapper.Instance;
			_ = AnalyticsiOSPlugin.Instance;
		}
	}
}
