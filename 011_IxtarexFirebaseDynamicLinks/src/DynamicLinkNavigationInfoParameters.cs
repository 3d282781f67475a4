/*
 * Holds one nullable flag, so an unset null stays distinct from an explicit false.
 */
namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkNavigationInfoParameters : IDynamicLinkParameters
    {
        public bool? ForcedRedirectEnabled { get; set; }
    }
}
