/*
 * Optional iOS settings read by DynamicLinkiOSParametersBuilder.applyParameters, which forwards
 * only the non-null ones and sends each Uri as its AbsoluteUri text.
 */
using System;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkiOSParameters: IDynamicLinkParameters
    {
        public string AppStoreId { get; set; }

        public string CustomScheme { get; set; }

        public Uri FallbackUrl { get; set; }

        public string IPadBundleId { get; set; }

        public Uri IPadFallbackUrl { get; set; }

        public string MinimumVersion { get; set; }
    }
}
