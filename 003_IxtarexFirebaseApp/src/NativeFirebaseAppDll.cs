/*
 * OnInitialize reads JNIWrapper.Instance and AppiOSPlugin.Instance, which creates the AppiOSPlugin
 * singleton, and discards both values.
 */
using Ixtarex.Firebase.Analytics;

namespace Ixtarex.Firebase.App
{
	public class NativeFirebaseAppDll
	{
		public static void OnInitialize() {
			var jni= JNIWrapper.Instance;
			var iOSPlugin = AppiOSPlugin.Instance;
		}
	}
}
