/*
 * Binds a two-method Java listener interface so that a managed class can receive its calls through
 * JNI registration.
 */
using Android.Runtime;
using Java.Interop;

namespace Com.Appsflyer {
    [Register ("com/appsflyer/AppsFlyerInAppPurchaseValidatorListener", "", "Com.Appsflyer.IAppsFlyerInAppPurchaseValidatorListenerInvoker")]
    public interface IAppsFlyerInAppPurchaseValidatorListener : IJavaObject {

        /// <summary>
        /// Signature ()V takes no arguments; the connector names the handler in the BindAppsFlyer
        /// assembly that dispatches the call.
        /// </summary>
        [Register ("onValidateInApp", "()V", "GetOnValidateInAppHandler:Com.Appsflyer.IAppsFlyerInAppPurchaseValidatorListenerInvoker, BindAppsFlyer")]
        void OnValidateInApp ();

        [Register ("onValidateInAppFailure", "(Ljava/lang/String;)V", "GetOnValidateInAppFailure_Ljava_lang_String_Handler:Com.Appsflyer.IAppsFlyerInAppPurchaseValidatorListenerInvoker, BindAppsFlyer")]
        void OnValidateInAppFailure (string p0);
    }
}
