/*
 * On initialisation, reads the Instance properties of JNIWrapper and DynamicLinksiOSPlugin so both
 * singletons are created; the values are discarded.
 */
using Ixtarex.Engine;
using Ixtarex.Firebase.DynamicLinks;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class NativeFirebaseDynamicLinksDll
    {
        public static void OnInitialize()
        {
        #pragma warning disable 0168
            var javaUtils = JNIWrapper.Instance;
            var mainThread = DynamicLinksiOSPlugin.Instance;
        #pragma warning restore 0168
        }
    }
}
