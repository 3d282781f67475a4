/*
 * Wraps the platform's in-game browser for the engine. It opens URLs and fixed pages through
 * InGameBrowser and Bridge, locates and caches the marketing service URL, and builds redirect
 * requests against that URL. OnStart and OnStop pair up subscriptions to authentication,
 * localization and ads-profile changes, and a successful session open triggers a browser setup
 * that picks a marketing site once per component. Native callbacks arrive on static methods, which
 * forward to the most recently constructed component through the static Instance property and
 * raise the matching C# events.
 */
using atlas;
using Ixtarex.Engine;
using Ixtarex.Util;
using MonoTouch;
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

#pragma warning disable 67
namespace EngineOnline.Engine
{
    /// <summary>
    /// In/Out-Game Browser component.
    /// </summary>
    [KeepInHeadlessMode(true)]
    [Ixtarex.Engine.Component("Online Platform/Browser")]
    public class BrowserComponent : Component
    {
        public delegate void NewsRefreshedHandler(int unreadNews);
        public delegate void FacebookShareLinkHandler(string p1);
        public delegate void ModalWebViewHandler(string p1, string p2);
        public delegate void RewardReceivedHandler(string rewardType, bool delivered);
        public delegate void IgbStartedHandler();
        public delegate void IgbExitedHandler();
        public delegate void FreemiumIgpStateChangedHandler(bool onScreen);

        /// <summary>
        /// Native-side signatures: each carries an instance integer that the static handlers below
        /// ignore, and the bool parameters are marshalled as single bytes.
        /// </summary>
        public delegate void OnRefreshNewsCallback(int instance, int unreadNews);
        public delegate void OnFacebookShareLinkCallback(int instance, string p1);
        public delegate void OnModalWebViewCallback(int instance, string p1, string p2);
        public delegate void OnRewardCallback(int instance, string rewardType, [MarshalAs(UnmanagedType.U1)] bool delivered);
        public delegate void OnIgbStartCallback(int instance);
        public delegate void OnIgbExitCallback(int instance);
        public delegate void OnFreemiumIgpStateChangedCallback(int instance, [MarshalAs(UnmanagedType.U1)] bool onScreen);

        public event NewsRefreshedHandler NewsRefreshed;
        public event FacebookShareLinkHandler FacebookShareLink;
        public event ModalWebViewHandler ModalWebView;
        public event RewardReceivedHandler RewardReceived;
        public event IgbStartedHandler IgbStarted;
        public event IgbExitedHandler IgbExited;
        public event FreemiumIgpStateChangedHandler FreemiumIgpStateChanged;
        public event EventHandler<string> URLOpened;

        /// <summary>
        /// Shared by all instances, so a restarted component does not resend an unchanged language;
        /// it starts empty, so the first non-empty code seen in OnStart is always sent.
        /// </summary>
        private static String lastLanguage = "";

        /// <summary>
        /// Cached result of the last marketing-service lookup; while it is empty, FindMarketingSite
        /// queries the federation again.
        /// </summary>
        public String MarketingUrl { get; private set; } = "";

        /// <summary>
        /// Fallback site used when neither a supplied nor a located marketing URL passes
        /// ValidateURL.
        /// </summary>
        public String DefaultMarketingUrl { get; set; } = "https://marketing.example";

        /// <summary>
        /// Set once the first InitInGameBrowserTask run has chosen a site; later runs go straight
        /// to the ban/credential step.
        /// </summary>
        private bool inGameBrowserInitialized = false;

        public BrowserComponent()
        {
            // The last constructed component wins; the static native callbacks route every event
            // to this one.
            Instance = this;
        }

        private static BrowserComponent Instance { get; set; }

        public override void OnStart()
        {
            base.OnStart();

            // Age and gender are seeded only when local storage exists; zero or negative ages and
            // empty genders are not forwarded.
            if (World.GetLocalStorage() != null)
            {
                int age = World.GetAge();
                string gender = World.GetGender();

                if (age > 0)
                    SetUserAgeThreadSafe(age);

                if (!string.IsNullOrEmpty(gender))
                    SetUserGenderThreadSafe(gender);
            }

            World.GetAuthentication().OpenSessionSucceded += Authentication_OpenSessionSucceded;

            World.GetLocalization().LanguageChanged += Localization_LanguageChanged;

            // Both tasks run unawaited and are tied to the level's token, so leaving the level
            // cancels them.
            InitAdsCallbacks(World.LevelCancellationToken).FireAndForgetTask();

            FindMarketingSite(World.LevelCancellationToken).FireAndForgetTask();

            // Example: with code "fr" and lastLanguage "fr" nothing is sent; switching to "de"
            // updates the field first, then informs the bridge.
            var lang = World.GetLocalization().Language;
            if (!string.IsNullOrEmpty(lang.LanguageCode) && lang.LanguageCode != lastLanguage)
            {
                lastLanguage = lang.LanguageCode;
                Bridge.SetGameLanguage(lang.LanguageCode);
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            // Removes exactly the handlers OnStart added, so a stopped component receives no
            // further session or language events.
            World.GetAuthentication().OpenSessionSucceded -= Authentication_OpenSessionSucceded;
            World.GetLocalization().LanguageChanged -= Localization_LanguageChanged;

            DeinitAdsCallback();
        }

        /// <summary>
        /// Returns the cached MarketingUrl unless it is empty or force is set, in which case it
        /// asks the federation for the HTTPS Marketing service. Cancellation, upgrade-required,
        /// banned and failed-request exceptions are swallowed, leaving the previous value (possibly
        /// empty) as the result, so callers must check for an empty string.
        /// </summary>
        public async Task<String> FindMarketingSite(CancellationToken ct, Boolean force = false)
        {
            try
            {
                if (force || String.IsNullOrEmpty(MarketingUrl))
                {
                    MarketingUrl = await World.GetOnlinePlatform().Federation.LocateService(
                        OnlinePlatform.OnlineService.Marketing,
                        OnlinePlatform.Federation.Protocol.HTTPS,
                        ct);

                    // The located URL has already been stored, so a cancellation here keeps it
                    // cached while still ending through the swallowed exception.
                    ct.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException) { }
            catch (OnlinePlatform.UpgradeRequiredException) { }
            catch (OnlinePlatform.UserBannedException) { }
            catch (OnlinePlatform.OnlineRequestFailedException) { }

            return MarketingUrl;
        }

        /// <summary>
        /// Subscribes to the user's AdsComponent and seeds age and gender from it; if cancellation
        /// comes before the component arrives, nothing is subscribed.
        /// </summary>
        private async Task InitAdsCallbacks(CancellationToken ct)
        {
            try
            {
                if (World.GetCRM() != null)
                {
                    AdsComponent ads = await World.GetCRM()?.GetUserComponentAsync<AdsComponent>(ct);
                    ct.ThrowIfCancellationRequested();
                    if (ads != null)
                    {
                        ads.PropertyChanged += Ads_PropertyChanged;
                        if (ads.Age.HasValue)
                            SetUserAgeThreadSafe(ads.Age.Value);
                        if (!string.IsNullOrEmpty(ads.Gender))
                            SetUserGenderThreadSafe(ads.Gender);
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Re-sends the age when the birthdate changes, since Age is read from the component after
        /// that change, and re-sends the gender when it is non-empty; other property names are
        /// ignored.
        /// </summary>
        private void Ads_PropertyChanged(Component sender, string propertyName)
        {
            var ads = (AdsComponent)sender;

            switch (propertyName)
            {
                case nameof(ads.Birthdate):
                    if (ads.Age.HasValue)
                        SetUserAgeThreadSafe(ads.Age.Value);
                    break;
                case nameof(ads.Gender):
                    if (!string.IsNullOrEmpty(ads.Gender))
                        SetUserGenderThreadSafe(ads.Gender ?? "");
                    break;
            }
        }

        /// <summary>
        /// Uses the synchronous lookup, so it detaches only when that lookup returns the component.
        /// </summary>
        private void DeinitAdsCallback()
        {
            var ads = World.GetCRM()?.GetUserComponent<AdsComponent>();
            if (ads != null)
            {
                ads.PropertyChanged -= Ads_PropertyChanged;
            }
        }

        /// <summary>
        /// Runs setup with the newly opened session on the component's own token, unawaited.
        /// </summary>
        private void Authentication_OpenSessionSucceded(AuthenticationComponent sender, OnlinePlatform.Session session)
        {
            InitInGameBrowserTask(CancellationToken, session).FireAndForgetTask();
        }

        private void OnUserBanned(object sender, OnlinePlatform.BannedFrom e)
        {
            InitInGameBrowserTask(CancellationToken, null, true).FireAndForgetTask();
        }

        /// <summary>
        /// Supplies DefaultMarketingUrl directly, which skips the federation lookup when it passes
        /// ValidateURL.
        /// </summary>
        private void OnUpgradeRequired(object sender, EventArgs e)
        {
            InitInGameBrowserTask(CancellationToken, null, true, DefaultMarketingUrl).FireAndForgetTask();
        }

        /// <summary>
        /// Forwards the new culture through its string conversion, without consulting or updating
        /// lastLanguage.
        /// </summary>
        private void Localization_LanguageChanged(Culture? from, Culture to)
        {
            Bridge.SetGameLanguage((string)to);
        }

        /// <summary>
        /// Normalizes a few known hosts, raises URLOpened with the final URL, then hands that URL
        /// to the platform browser together with the negated ingame flag.
        /// </summary>
        public void OpenUrl(string url, bool ingame = true)
        {
            if (url.Contains("youtube.com"))
            {
                try
                {
                    Uri uri = new Uri(url);
                    NameValueCollection queryString = uri.ParseQueryString();
                    string videoId = queryString["v"];
                    if (!string.IsNullOrEmpty(videoId))
                    {
                        url = uri.Scheme + "://" + uri.Authority + "/embed/" + videoId;
                    }
                }
                catch
                {
                    // pass, open the normal url then
                }
            }

            if (url.Contains("surveymonkey.com"))
            {
                ingame = false;
                url += "?" + GetSurveyMonkeyVariables();
            }

            URLOpened?.Invoke(this, url);

            InGameBrowser.IGBOpenURL(url, !ingame);
        }

        /// <summary>
        /// Builds a single FedId pair with the id URL-encoded, so a space becomes + and reserved
        /// characters become percent escapes.
        /// </summary>
        private string GetSurveyMonkeyVariables()
        {
            var vars = "";

            var fedId = (string)World.GetAuthentication().FedId;
            fedId = HttpUtility.UrlEncode(fedId);
            vars += "FedId=" + fedId;

            return vars;
        }

        /// <summary>
        /// True when Uri's constructor accepts the string as an absolute URI; any exception means
        /// false.
        /// </summary>
        private bool IsValidUri(string uri)
        {
            try
            {
                Uri myUri = new Uri(uri);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void OpenFacebook()
        {
            InGameBrowser.ShowFacebookPage();
        }

        public void OpenForum()
        {
            InGameBrowser.ShowForum();
        }

        /// <summary>
        /// Requests an access token for the auth scope, then opens the survey with the token, the
        /// current language code and a fixed campaign appended as the query.
        /// </summary>
        public async Task OpenSurvey(string url, CancellationToken ct)
        {
            string accessToken = await World.GetAuthentication().Session.GetAccessToken(new[] { "auth" }, true, null, ct);
            // Cancellation during the token request surfaces as an exception here, so nothing is
            // opened.
            ct.ThrowIfCancellationRequested();

            OpenUrl(url + "?fed_access_token=" + accessToken + "&lang=" + World.GetLocalization().Language.LanguageCode + "&campaign=DUMMY");
        }

        public void ShowCustomerCare()
        {
            InGameBrowser.ShowCustomerCare();
        }

        public void ShowCustomerCareWithBANType(int banType)
        {
            InGameBrowser.ShowCustomerCareWithBANType(banType);
        }

        public void ShowMoreGames()
        {
            GameDefinitionComponent gameDefComponent = GameApplication.Instance.GameDefinition.GetComponent<GameDefinitionComponent>();
            int langIndex = World.GetLocalization().Language.LanguageIndex;
            String gameVersionString = gameDefComponent?.Version ?? "Unknown";
        }

        /// <summary>
        /// Reports the outcome through ResultWithException: false without a session, without a
        /// marketing URL or without a redirect link; the caught exception if fetching the link or
        /// opening it fails; and true once the URL is handed to OpenUrl.
        /// </summary>
        public async Task<ResultWithException> RedirectToAppStore(CancellationToken ct, String promotedGame, String ctg)
        {
            if (World.GetAuthentication()?.Session != null)
            {
                String marketingUrl = await World.GetBrowser()?.FindMarketingSite(ct);
                if (String.IsNullOrEmpty(marketingUrl))
                    return false;

                // The redirect request carries source, device, advertising-identifier and profile
                // parameters, plus the promoted game and category passed in.
                var request = new HitsFedRequestMessage(World, marketingUrl, "redir/");
                request.AddFrom();
                request.AddOperator();
                request.AddPP();
                request.AddPromotedGame(promotedGame);
                request.AddCtg(ctg);
                request.AddVersion();
                request.AddLanguage();
                request.AddCountry();
                request.AddDevice();
                request.AddFirmware();
                request.AddUniqueDeviceIdentifier();
                request.AddIdfa();
                request.AddIdfv();
                request.AddIdfaOptout();
                request.AddAge();
                request.AddGender();

                try
                {
                    string url = await request.GetRedirectLink(ct);
                    if (url == null)
                        return false;

                    // Cancellation after the link arrives is thrown inside the try, so it comes
                    // back as the returned exception rather than propagating.
                    ct.ThrowIfCancellationRequested();

                    OpenUrl(url);
                }
                catch (Exception e)
                {
                    return e;
                }

                return true;
            }

            return false;
        }

        public void ShowGameReview()
        {
            InGameBrowser.ShowGameReview(true);
        }

        public void ShowGameUpdate()
        {
            Bridge.ShowGameUpdateVersion(true);
        }

        public void ShowPrivacyPolicy()
        {
            InGameBrowser.ShowPrivacyPolicy();
        }

        public void ShowTermsOfUse()
        {
            InGameBrowser.ShowTermsOfUse();
        }

        public void ShowEULA()
        {
            InGameBrowser.ShowEULA();
        }

        /// <summary>
        /// Each delegate is kept in a static field, so a reference to it lives as long as the type.
        /// The MonoPInvokeCallback methods are static, hence the forward through Instance.
        /// </summary>
        private static OnRefreshNewsCallback OnRefreshNewsDelegate = OnRefreshNews;
        [MonoPInvokeCallback(typeof(OnRefreshNewsCallback))]
        private static void OnRefreshNews(int instance, int unreadNews)
        {
            Instance?.NewsRefreshed?.Invoke(unreadNews);
        }

        private static OnFacebookShareLinkCallback OnFacebookShareLinkDelegate = OnFacebookShareLink;
        [MonoPInvokeCallback(typeof(OnFacebookShareLinkCallback))]
        private static void OnFacebookShareLink(int instance, string p1)
        {
            Instance?.FacebookShareLink?.Invoke(p1);
        }

        private static OnModalWebViewCallback OnModalWebViewDelegate = OnModalWebView;
        [MonoPInvokeCallback(typeof(OnModalWebViewCallback))]
        private static void OnModalWebView(int instance, string p1, string p2)
        {
            Instance?.ModalWebView?.Invoke(p1, p2);
        }

        private static OnRewardCallback OnRewardDelegate = OnReward;
        [MonoPInvokeCallback(typeof(OnRewardCallback))]
        private static void OnReward(int instance, string rewardType, bool delivered)
        {
            Instance?.RewardReceived?.Invoke(rewardType, delivered);
        }

        private static OnIgbStartCallback OnIgbStartDelegate = OnIgbStart;
        [MonoPInvokeCallback(typeof(OnIgbStartCallback))]
        private static void OnIgbStart(int instance)
        {
            Instance?.IgbStarted?.Invoke();
        }

        private static OnIgbExitCallback OnIgbExitDelegate = OnIgbExit;
        [MonoPInvokeCallback(typeof(OnIgbExitCallback))]
        private static void OnIgbExit(int instance)
        {
            Instance?.IgbExited?.Invoke();
        }

        private static OnFreemiumIgpStateChangedCallback OnFreemiumIgpStateChangedDelegate = OnFreemiumIgpStateChanged;
        [MonoPInvokeCallback(typeof(OnFreemiumIgpStateChangedCallback))]
        private static void OnFreemiumIgpStateChanged(int instance, bool onScreen)
        {
            Instance?.FreemiumIgpStateChanged?.Invoke(onScreen);
        }

        /// <summary>
        /// The first call picks a marketing site by trying the supplied one, then a federation
        /// lookup, then DefaultMarketingUrl, each checked by ValidateURL, and seeds age and gender
        /// from World. The flag is set only after those awaits complete. Unless isBanned, it then
        /// fetches the Me credentials from session, which must therefore be non-null, and returns
        /// quietly on cancellation.
        /// </summary>
        private async Task InitInGameBrowserTask(CancellationToken ct, OnlinePlatform.Session session,
            Boolean isBanned = false, String marketingSite = null)
        {
            if (!inGameBrowserInitialized)
            {
                if (!ValidateURL(marketingSite))
                {
                    marketingSite = await FindMarketingSite(ct);
                    if (!ValidateURL(marketingSite))
                    {
                        marketingSite = DefaultMarketingUrl;
                    }
                }

                SetUserAgeThreadSafe(World.GetAge());
                SetUserGenderThreadSafe(World.GetGender());

                inGameBrowserInitialized = true;
            }

            if (isBanned)
            {
                if (World.GetAuthentication() != null)
                {
                }
            }
            else
            {
                var creds = await session.GetCredentialList(OnlinePlatform.Credential.Me, ct);
                if (ct.IsCancellationRequested)
                    return;
                foreach (OnlinePlatform.Credential cred in creds)
                {
                }
            }
        }

        private bool ValidateURL(string url)
        {
            // Here about validate is just based on some basic requirements
            if (String.IsNullOrEmpty(url))
                return false;
            else if (Regex.Matches(url, "://").Count > 1)
            {
                return false;
            }
            else
            {
                try
                {
                    Uri uri = new Uri(url);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a redirect request like RedirectToAppStore's, but with game and client-id
        /// parameters instead of a promoted game and category, and without checking the located URL
        /// for emptiness.
        /// </summary>
        private async Task<HitsFedRequestMessage> GetCommonParameterRequest(CancellationToken ct)
        {
            String marketingUrl = await World.GetBrowser().FindMarketingSite(ct);

            var request = new HitsFedRequestMessage(World, marketingUrl, "redir/");
            request.AddFrom();
            request.AddOperator();
            request.AddPP();
            request.AddGame();
            request.AddVersion();
            request.AddLanguage();
            request.AddCountry();
            request.AddDevice();
            request.AddFirmware();
            request.AddClientId();
            request.AddUniqueDeviceIdentifier();
            request.AddIdfa();
            request.AddIdfv();
            request.AddAge();
            request.AddGender();

            return request;
        }

        private void SetUserAgeThreadSafe(int userAge)
        {
        }

        private void SetUserGenderThreadSafe(string gender)
        {
        }
    }
}

#pragma warning restore 67
