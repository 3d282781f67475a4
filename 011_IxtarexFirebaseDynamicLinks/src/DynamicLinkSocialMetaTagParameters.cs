/*
 * Plain holder for a description, a title and an image Uri; every property starts null.
 */
using System;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkSocialMetaTagParameters : IDynamicLinkParameters
    {
        public string Description { get; set; }

        public Uri ImageUrl { get; set; }

        public string Title { get; set; }
    }
}
