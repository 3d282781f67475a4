/*
 * Plain mutable holder of five optional analytics strings, each null until assigned; it contains
 * no logic.
 */
namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkGoogleAnalyticsParameters : IDynamicLinkParameters
    {
        public string Campaign { get; set; }

        public string Content { get; set; }
        
        public string Medium { get; set; }

        public string Source { get; set; }

        public string Term { get; set; }
    }
}
