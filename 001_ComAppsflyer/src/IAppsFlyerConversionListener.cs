/*
 * Binds a Java callback interface to .NET: each method is matched to a Java method by its JNI name
 * and signature, so Java code can call a managed implementation.
 */
using Android.Runtime;
using Java.Interop;

namespace Com.Appsflyer {
    /// <summary>
    /// The last argument names the invoker class that wraps Java-side implementations for managed
    /// callers.
    /// </summary>
    [Register ("com/appsflyer/AppsFlyerConversionListener", "", "Com.Appsflyer.IAppsFlyerConversionListenerInvoker")]
    public interface IAppsFlyerConversionListener : IJavaObject {

        /// <summary>
        /// Signature (Ljava/util/Map;)V means one java.util.Map argument and no return value; the
        /// map arrives here as a string dictionary.
        /// </summary>
        [Register ("onAppOpenAttribution", "(Ljava/util/Map;)V", "GetOnAppOpenAttribution_Ljava_util_Map_Handler:Com.Appsflyer.IAppsFlyerConversionListenerInvoker, BindAppsFlyer")]
        void OnAppOpenAttribution (System.Collections.Generic.IDictionary<string, string> p0);

        [Register ("onAttributionFailure", "(Ljava/lang/String;)V", "GetOnAttributionFailure_Ljava_lang_String_Handler:Com.Appsflyer.IAppsFlyerConversionListenerInvoker, BindAppsFlyer")]
        void OnAttributionFailure (string p0);

        [Register ("onInstallConversionDataLoaded", "(Ljava/util/Map;)V", "GetOnInstallConversionDataLoaded_Ljava_util_Map_Handler:Com.Appsflyer.IAppsFlyerConversionListenerInvoker, BindAppsFlyer")]
        void OnInstallConversionDataLoaded (System.Collections.Generic.IDictionary<string, string> p0);

        [Register ("onInstallConversionFailure", "(Ljava/lang/String;)V", "GetOnInstallConversionFailure_Ljava_lang_String_Handler:Com.Appsflyer.IAppsFlyerConversionListenerInvoker, BindAppsFlyer")]
        void OnInstallConversionFailure (string p0);
    }
}
