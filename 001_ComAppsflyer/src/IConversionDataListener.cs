/*
 * Binds a Java listener with a Map-based success callback and a String-based failure callback,
 * registered in the same way as the other listener interfaces.
 */
using Android.Runtime;
using Java.Interop;

namespace Com.Appsflyer {
    [Register ("com/appsflyer/ConversionDataListener", "", "Com.Appsflyer.IConversionDataListenerInvoker")]
    public interface IConversionDataListener : IJavaObject {

        [Register ("onConversionDataLoaded", "(Ljava/util/Map;)V", "GetOnConversionDataLoaded_Ljava_util_Map_Handler:Com.Appsflyer.IConversionDataListenerInvoker, BindAppsFlyer")]
        void OnConversionDataLoaded (System.Collections.Generic.IDictionary<string, string> p0);

        /// <summary>
        /// Signature (Ljava/lang/String;)V takes one java.lang.String, passed in as a .NET string,
        /// and returns nothing.
        /// </summary>
        [Register ("onConversionFailure", "(Ljava/lang/String;)V", "GetOnConversionFailure_Ljava_lang_String_Handler:Com.Appsflyer.IConversionDataListenerInvoker, BindAppsFlyer")]
        void OnConversionFailure (string p0);
    }
}
