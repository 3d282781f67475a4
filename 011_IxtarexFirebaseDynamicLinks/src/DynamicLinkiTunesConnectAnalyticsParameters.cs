/*
 * Plain holder of three optional token strings; all start null and none are validated.
 */
namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkiTunesConnectAnalyticsParameters : IDynamicLinkParameters
    {
        public string AffiliateToken { get; set; }

        public string CampaignToken { get; set; }

        public string ProviderToken { get; set; }
    }
}
