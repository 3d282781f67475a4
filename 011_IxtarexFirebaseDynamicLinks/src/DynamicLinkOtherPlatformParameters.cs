/*
 * Holds a single fallback Uri, which stays null until a caller assigns one.
 */
using System;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkOtherPlatformParameters : IDynamicLinkParameters
    {
        public Uri FallbackUrl { get; set; }
    }
}
