/*
 * Optional Android settings; the Android builder's applyParameters forwards only the non-null
 * ones.
 */
using System;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkAndroidParameters : IDynamicLinkParameters
    {
        public Uri FallbackUrl { get; set; }

        public int? MinimumVersion { get; set; }
    }
}
