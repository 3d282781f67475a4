// Stand-in for the ads library's AdsManager (namespace atlas). No ad network is reachable here: every
// location answers that no ad is available, and each request to show an ad is answered at once with
// an ad error to the registered listeners, as the library does when it has no ad to show.
using System.Collections.Generic;

namespace atlas
{
    public class AdsManager
    {
        public enum AdType
        {
            Banner,
            FullScreenAd,
            ExpectAd,
            OfferWall,
            MyAppsWall
        }

        public enum AdProvider
        {
            Unknown
        }

        public enum AvailabilityStatus
        {
            Unknown,
            Available,
            NotAvailable
        }

        public enum AdsResult
        {
            Unknown
        }

        public enum AdsAlign
        {
            Bottom
        }

        public interface IAdsListener
        {
            void OnAdView(AdType adType, AdProvider adProvider, string location, string uuid, int campaignID, int creativeID);
            void OnAdError(AdType adType, string location);
            void OnAdClicked(AdType adType, AdProvider adProvider, string location, string uuid);
            void OnAdFinished(AdType adType, AdProvider adProvider, string location, string uuid, int campaignID, int creativeID);
            void OnIncentivizedAvailabilityChanged(string location, AvailabilityStatus status);
            void OnOfferWallAvailabilityChanged(string location, AvailabilityStatus status);
            void OnIncentivizedAdReward(AdType adType, AdProvider adProvider, bool rewardDelivered, string rewardName, string location, string uuid, int campaignID, int creativeID);
            void OnAdInGameRedirectTo(AdType adType, string destination);
            void OnAdHasResumedUserMusic();
            void OnMRAIDBannerWillExpand(string location);
            void OnAdWillPauseUserMusic();
            void OnMRAIDBannerWasClosed(string location);
            void OnAdSendTraking(uint eventId, string jsonString);
        }

        static readonly List<IAdsListener> listeners = new List<IAdsListener>();

        /// <summary>
        /// There is no native ads library to hand callbacks to; listeners are reached directly.
        /// </summary>
        internal static void RegisterCallbacks()
        {
        }

        public static void RegisterAdListener(IAdsListener listener)
        {
            if (!listeners.Contains(listener))
                listeners.Add(listener);
        }

        public static AvailabilityStatus AdsManagerCheckIncentivizedAvailable(string location)
        {
            return AvailabilityStatus.NotAvailable;
        }

        public static ResponseValue ShowInterstitial(string location)
        {
            return AnswerNoAd(AdType.FullScreenAd, location);
        }

        public static ResponseValue ShowBanner(string location, int x, int y, AdsAlign align)
        {
            return AnswerNoAd(AdType.Banner, location);
        }

        public static ResponseValue ShowIncentivized(string location, bool autoReward)
        {
            return AnswerNoAd(AdType.ExpectAd, location);
        }

        /// <summary>
        /// No ad is ever shown, so there is none to hide.
        /// </summary>
        public static ResponseValue HideAd(AdType adType)
        {
            return ResponseValue.SUCCESS;
        }

        static ResponseValue AnswerNoAd(AdType adType, string location)
        {
            foreach (var listener in listeners.ToArray())
                listener.OnAdError(adType, location);

            return ResponseValue.SUCCESS;
        }
    }
}
