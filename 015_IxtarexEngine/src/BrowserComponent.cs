/*
 * Wraps a native in-game browser object as an engine component. The constructor creates the native
 * object with seven static callbacks, and almost every wrapper method forwards to a matching
 * nativeengine export through INativeReference.Self. On clients, OnStart forwards age and gender,
 * subscribes to session, ban, upgrade, language and ads-profile events, and starts a federation
 * lookup of the marketing URL; OnStop removes those subscriptions. A session, ban or upgrade event
 * triggers a one-time native browser initialization and then pushes credentials. Native callbacks
 * reach the C# events through the static Instance, and disposal releases the native handle.
 */
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.OnlinePlatform.Federation;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Ixtarex.Engine
{
    [Component("Online Platform/Browser", false)]
    [KeepInHeadlessMode(true)]
    public class BrowserComponent : Component, System.IDisposable, INativeReference, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Parameters: <paramref name="unreadNews"/>
        /// </summary>
        public delegate void NewsRefreshedHandler(int unreadNews);

        /// <summary>
        /// Parameters: <paramref name="p1"/>
        /// </summary>
        public delegate void FacebookShareLinkHandler(string p1);

        /// <summary>
        /// Parameters: <paramref name="p1"/>, <paramref name="p2"/>
        /// </summary>
        public delegate void ModalWebViewHandler(string p1, string p2);

        /// <summary>
        /// Parameters: <paramref name="rewardType"/>, <paramref name="delivered"/>
        /// </summary>
        public delegate void RewardReceivedHandler(string rewardType, bool delivered);

        public delegate void IgbStartedHandler();

        public delegate void IgbExitedHandler();

        /// <summary>
        /// Parameters: onScreen
        /// </summary>
        public delegate void FreemiumIgpStateChangedHandler(bool onScreen);

        /// <summary>
        /// Called when [news refreshed].
        /// </summary>
        public event NewsRefreshedHandler NewsRefreshed;

        /// <summary>
        /// Called when [facebook share link].
        /// </summary>
        public event FacebookShareLinkHandler FacebookShareLink;

        /// <summary>
        /// Called when [modal web view].
        /// </summary>
        public event ModalWebViewHandler ModalWebView;

        /// <summary>
        /// Called when [reward received].
        /// </summary>
        public event RewardReceivedHandler RewardReceived;

        /// <summary>
        /// Called when [IGB started].
        /// </summary>
        public event IgbStartedHandler IgbStarted;

        /// <summary>
        /// Called when [IGB exited].
        /// </summary>
        public event IgbExitedHandler IgbExited;

        /// <summary>
        /// Called when [freemium IGP state changed].
        /// </summary>
        public event FreemiumIgpStateChangedHandler FreemiumIgpStateChanged;

        /// <summary>
        /// Called when [URL opened].
        /// </summary>
        public event EventHandler<string> URLOpened;

        /// <summary>
        /// Gets the URL give by federation after calling FindMarketingSite. This value is used in SetIgbConfig or ShowXXX.
        /// </summary>
        /// <value>The marketing URL.</value>
        public string MarketingUrl { get; private set; } = "";

        /// <summary>
        /// Default marketing url to be used if Find Marketing Site does not deliver a URL.
        /// Value must be read before InGameBrowser is initialized
        /// </summary>
        public string DefaultMarketingUrl { get; set; } = "https://igp-default.example";

        //Constructor
        public BrowserComponent()
        {
            // ConstructNative is virtual and runs from this constructor, so an override executes
            // before any derived constructor body. The instance id is always 1, and the static
            // callbacks ignore it. Instance is set only after the native handle exists, so a
            // callback fired during construction reaches the previous Instance or none.
            ConstructNative(1, OnRefreshNewsDelegate, OnFacebookShareLinkDelegate, OnModalWebViewDelegate, OnRewardDelegate, OnIgbStartDelegate, OnIgbExitDelegate, OnFreemiumIgpStateChangedDelegate);
            Instance = this;
        }

        /// <summary>
        /// Managed-side guard for InitInGameBrowserTask, set after the first native initialization.
        /// It is separate from IsInGameBrowserInitialized, which asks the native object on each
        /// read.
        /// </summary>
        bool inGameBrowserInitialized;
        /// <summary>
        /// Native object handle. IntPtr.Zero means it was never set or has been released, and
        /// INativeReference.Self throws ObjectDisposedException in that state.
        /// </summary>
        [TemplateIgnore(true)]
        System.IntPtr self;
        /// <summary>
        /// Makes Dispose2 run its body once; later Dispose calls do nothing.
        /// </summary>
        bool disposed;
        /// <summary>
        /// When false, CloseHandle leaves the native object alive and InitSelf suppresses the
        /// finalizer. The constructor path always passes true.
        /// </summary>
        bool autoDestroy = true;
        /// <summary>
        /// Target of every static native callback. Each new BrowserComponent overwrites it, and
        /// nothing in this class clears it on stop or dispose, so callbacks reach the most recently
        /// constructed component.
        /// </summary>
        private static BrowserComponent Instance { get; set; }

        /// <summary>
        /// Client-only setup: a server instance keeps its native object but subscribes to nothing.
        /// OnStop repeats the same IsServer check, so subscriptions and removals stay paired.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            if (World.IsServer == false)
            {
                // get birthdate
                var storage = World.GetLocalStorage();
                // Age and gender are read only when local storage exists. An age of 0 or less, or
                // a null or empty gender, is not forwarded, so the native side keeps its previous
                // values.
                if (storage != null)
                {
                    int age = World.GetAge();
                    string gender = World.GetGender();

                    if (age > 0)
                    {
                        SetUserAgeThreadSafe(age);
                    }
                    if (!String.IsNullOrEmpty(gender))
                    {
                        SetUserGenderThreadSafe(gender);
                    }
                }

                // Each subscription here has a matching removal in OnStop. Adding one without the
                // other leaves this component referenced by the World service's event after it
                // stops.
                World.GetAuthentication().OpenSessionSucceded += Authentication_OpenSessionSucceded;

                // Ban and upgrade notices arrive through World handlers keyed by ClientLink ids.
                // Both paths start the browser initialization without a session.
                World.AddHandler<BannedFrom>(ClientLink.UserBanned, OnUserBanned);
                World.AddHandler<ClientLink.EventArgs>(ClientLink.UpgradeRequired, OnUpgradeRequired);
                World.GetLocalization().LanguageChanged += Localization_LanguageChanged;

                // setup callbacks for ads
                MoreAsync.FireAndForgetTask(InitAdsCallbacks(World.LevelCancellationToken));

                // Fire-and-forget lookup tied to the level token, so leaving the level cancels it.
                // FindMarketingSite swallows cancellation and online failures itself and leaves
                // MarketingUrl empty if nothing arrived.
                MoreAsync.FireAndForgetTask(FindMarketingSite(World.LevelCancellationToken));

            }
        }

        public override void OnStop()
        {
            base.OnStop();
            if (World.IsServer == false)
            {
                World.GetAuthentication().OpenSessionSucceded -= Authentication_OpenSessionSucceded;
                World.RemoveHandler<BannedFrom>(ClientLink.UserBanned, OnUserBanned);
                World.RemoveHandler<ClientLink.EventArgs>(ClientLink.UpgradeRequired, OnUpgradeRequired);
                World.GetLocalization().LanguageChanged -= Localization_LanguageChanged;

                // Removes the handler from the ads component looked up synchronously. If the CRM
                // or its ads component is unavailable at this point, nothing is removed.
                DeinitAdsCallback();
            }
        }

        /// <summary>
        /// Finds the marketing site.
        /// </summary>
        /// <param name="force">if set to <c>true</c> [force].</param>
        /// <returns>Task&lt;System.String&gt;.</returns>
        public async Task<string> FindMarketingSite(CancellationToken ct, bool force = false)
        {
            // Federation is queried only when forced or when no URL is cached, so calls after a
            // successful lookup cost nothing. Cancellation, upgrade-required, banned and
            // failed-request exceptions are swallowed, and the method then returns whatever
            // MarketingUrl holds. Any other exception reaches the caller.
            try
            {
                if (force || String.IsNullOrEmpty(MarketingUrl))
                {
                    // The result overwrites MarketingUrl even when it is null or empty, so a
                    // forced lookup that returns nothing clears the cached URL.
                    MarketingUrl = await World.GetOnlinePlatform().Federation.LocateService(OnlineService.Marketing, Protocol.Http, ct);
                    // Checked after the assignment, so a lookup cancelled late may still have
                    // updated MarketingUrl before the exception is swallowed.
                    ct.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
                // User is probably switching between sessions
            }
            catch (UpgradeRequiredException)
            {
            }
            catch (UserBannedException)
            {
            }
            catch (OnlineRequestFailedException)
            {
            }

            // A non-empty URL is pushed to the native browser only once the native side reports
            // itself initialized. Before that, InitInGameBrowserTask passes the URL as its baseUrl
            // argument instead.
            if (!String.IsNullOrEmpty(MarketingUrl))
            {
                if (IsInGameBrowserInitialized)
                {
                    SetBaseURL_private(MarketingUrl);
                }
            }
            // Returns the currently cached value, including when this call did no lookup or the
            // lookup failed.
            return MarketingUrl;
        }

        /// <summary>
        /// Inits the ads callbacks.
        /// </summary>
        /// <returns>Task.</returns>
        async Task InitAdsCallbacks(CancellationToken ct)
        {
            // Runs only on a synchronization client or server slave that has a CRM. It awaits the
            // user's ads component, subscribes to its property changes, and forwards any age and
            // non-empty gender already known. Only OperationCanceledException is caught, so other
            // failures end the fire-and-forget task.
            try
            {
                if (World.GetSynchronization().IsClient || World.GetSynchronization().IsServerSlave)
                {
                    if (World.GetCRM() != null)
                    {
                        AdsComponent ads = await World.GetCRM().GetUserComponentAsync<AdsComponent>(ct);
                        // If the level was cancelled during the await, the method stops here and
                        // no handler is attached.
                        ct.ThrowIfCancellationRequested();

                        if (ads != null)
                        {
                            ads.PropertyChanged += Ads_PropertyChanged;
                            if (ads.Age.HasValue)
                            {
                                SetUserAgeThreadSafe(ads.Age.Value);
                            }

                            if (!String.IsNullOrEmpty(ads.Gender))
                            {
                                SetUserGenderThreadSafe(ads.Gender);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Ads_PropertyChanged.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="propertyName">Name of the property.</param>
        void Ads_PropertyChanged(Component sender, string propertyName)
        {
            // The cast assumes the sender is the AdsComponent subscribed in InitAdsCallbacks. Only
            // Birthdate and Gender are handled; Birthdate refreshes the age through ads.Age, and
            // other property names are ignored.
            AdsComponent ads = (AdsComponent)sender;
            switch (propertyName)
            {
                case "Birthdate":
                    // update age
                    if (ads.Age.HasValue)
                    {
                        SetUserAgeThreadSafe(ads.Age.Value);
                    }
                    break;
                case "Gender":
                    // update gender
                    if (!String.IsNullOrEmpty(ads.Gender))
                    {
                        SetUserGenderThreadSafe(ads.Gender!);
                    }
                    break;
            }
        }

        /// <summary>
        /// Deinits the ads callback.
        /// </summary>
        void DeinitAdsCallback()
        {
            AdsComponent ads = World.GetCRM()?.GetUserComponent<AdsComponent>();
            if (ads != null)
            {
                ads.PropertyChanged -= Ads_PropertyChanged;
            }
        }

        /// <summary>
        /// Each successful session opening starts InitInGameBrowserTask with the component's own
        /// token. The native initialization happens once, but credentials from the new session are
        /// pushed every time.
        /// </summary>
        void Authentication_OpenSessionSucceded(AuthenticationComponent sender, Session session)
        {
            if (World.IsServer == true)
            {
                return;
            }
            MoreAsync.FireAndForgetTask(InitInGameBrowserTask(CancellationToken, session, false));
        }

        /// <summary>
        /// A ban has no session, so isBanned is true and InitInGameBrowserTask takes the
        /// anonymous-credential branch instead of dereferencing the null session.
        /// </summary>
        void OnUserBanned(object sender, BannedFrom e)
        {
            if (World.IsServer == true)
            {
                return;
            }
            MoreAsync.FireAndForgetTask(InitInGameBrowserTask(CancellationToken, null, true));
        }

        /// <summary>
        /// Passes DefaultMarketingUrl as the candidate, so when it passes ValidateURL the
        /// federation lookup is skipped. Like the ban path, only the anonymous credential is sent.
        /// </summary>
        void OnUpgradeRequired(object sender, EventArgs e)
        {
            if (World.IsServer == true)
            {
                return;
            }
            MoreAsync.FireAndForgetTask(InitInGameBrowserTask(CancellationToken, null, true, DefaultMarketingUrl));
        }

        /// <summary>
        /// Forwards the new culture's language code and index to the native browser. The from
        /// argument is unused and may be null.
        /// </summary>
        void Localization_LanguageChanged(Culture? from, Culture to)
        {
            if (World.IsServer == true)
            {
                return;
            }
            SetGameLanguage_private(to.Language.LanguageCode, to.Language.LanguageIndex);
        }

        /// <summary>
        /// Opens URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="ingame">Navigate as IGC</param>
        public void OpenUrl(string url, bool ingame = true)
        {
            // Server instances ignore the call. The host checks below are substring tests on the
            // whole URL, so a match anywhere, including inside the query, triggers them, and
            // several checks can apply to one URL.
            if (World.IsServer == false)
            {
                if (url.Contains("facebook.com"))
                {
                    // Records a tracking hit without awaiting it; the URL is opened whatever the
                    // hit's outcome.
                    MoreAsync.FireAndForgetTask(World.GetTrackingHits().HitFacebookLink(World.CancellationToken));
                }
                if (url.Contains("youtube.com"))
                {
                    // check for parseErrors, because we may have URI where the '%' escape character is not followed by a valid escape code
                    try
                    {
                        Uri uri = new Uri(url);
                        string? id = uri.ParseQueryString()["v"];
                        if (!String.IsNullOrEmpty(id))
                        {
                            url = uri.Scheme + "://" + uri.Authority + "/embed/" + id;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Survey links always open outside the in-game browser and get the encoded FedId
                // appended after a question mark. For example, a link ending in /r/X ends in
                // /r/X?FedId= followed by the encoded id.
                if (url.Contains("surveymonkey.com"))
                {
                    ingame = false;
                    url += "?" + GetSurveyMonkeyVariables();
                }

                // Listeners see the final rewritten URL. The event fires before the native open,
                // so an exception in a handler stops the page from opening.
                URLOpened?.Invoke(this, url);

                OpenURL_private(url, ingame);
            }
        }

        /// <summary>
        /// Builds the single FedId query pair. UrlEncode escapes characters such as spaces and
        /// ampersands, so the id cannot split into further parameters.
        /// </summary>
        string GetSurveyMonkeyVariables()
        {
            string url = "";

            string? fedId = (string)World.GetAuthentication().FedId;
            // not 100% sure if this is needed
            fedId = HttpUtility.UrlEncode(fedId);

            url += "FedId=" + fedId;

            return url;
        }

        /// <summary>
        /// True only when the Uri(string) constructor accepts the string, which requires an
        /// absolute URI. Any exception, including the one for null, gives false.
        /// </summary>
        bool IsValidUri(string uri)
        {

            try
            {
                new Uri(uri);
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the facebook.
        /// </summary>
        public void OpenFacebook()
        {
            // Always requests the external browser.
            ShowFacebookPage(true);
        }

        /// <summary>
        /// Fetches an access token for the auth scope, then appends token, language code and a
        /// fixed campaign value as a new query. The result still passes through OpenUrl's host
        /// checks, and cancellation after the token fetch throws before anything opens.
        /// </summary>
        public async Task OpenSurvey(string url, CancellationToken ct)
        {
            Session session = World.GetAuthentication().Session;
            string accessToken = await session.GetAccessToken(new string[] { "auth" }, true, null, ct);
            ct.ThrowIfCancellationRequested();

            OpenUrl(url + "?fed_access_token=" + accessToken + "&lang=" + World.GetLocalization().Language.LanguageCode + "&campaign=DUMMY");
        }

        /// <summary>
        /// Awaits the marketing lookup first, so the native browser can receive its base URL before
        /// the page opens. NotBanned shows the default customer-care page; any other value is
        /// passed to the native side as its integer value.
        /// </summary>
        public async Task ShowCustomerCareWithBanType(CancellationToken ct, BanType banType = BanType.Total)
        {
            await FindMarketingSite(ct);

            if (banType == BanType.NotBanned)
            {
                // banType = DEFAULT => show default page
                ShowCustomerCare();
            }
            else
            {
                ct.ThrowIfCancellationRequested();
                ShowCustomerCareWithBanType((int)banType);
            }
        }

        /// <summary>
        /// Shows the more games.
        /// </summary>
        public void ShowMoreGames()
        {
            // The version falls back to the literal Unknown when the game definition has no
            // GameDefinitionComponent or its version is null.
            String gameVersion = GameApplication.Instance.GameDefinition.GetComponent<GameDefinitionComponent>()?.Version ?? "Unknown";
            int languageIndex = World.GetLocalization().Language.LanguageIndex;

            ShowMoreGames_private(gameVersion, languageIndex);
        }

        /// <summary>
        /// Results are built from false, true or the caught exception. False comes when there is no
        /// session, no marketing URL or no redirect link; true comes once OpenUrl has run. Because
        /// the catch takes every Exception, a cancellation after the redirect request is returned
        /// rather than thrown.
        /// </summary>
        public async Task<ResultWithException> RedirectToAppStore(CancellationToken ct, string promotedGame, string ctg)
        {
            if (World.GetAuthentication()?.Session != null)
            {
                string? marketingSite = await BrowserExtensions.GetBrowser(World)?.FindMarketingSite(ct) ?? null;
                String? url = marketingSite;

                if (String.IsNullOrEmpty(url))
                {
                    return false;
                }

                // The request targets the redir/ path of the marketing site. It carries the
                // promoted game and category alongside device, locale, advertising-id and profile
                // values.
                HitsFedRequestMessage request = new HitsFedRequestMessage(World, url, "redir/");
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
                    string? openUrl = await request.GetRedirectLink(ct);
                    if (openUrl == null)
                    {
                        return false;
                    }
                    ct.ThrowIfCancellationRequested();

                    OpenUrl(openUrl);
                }
                catch (Exception ex)
                {
                    return ex;
                }
                return true;
            }
            return false;
        }

        public void ShowGameReview()
        {
            // Parameterless form that always passes true for showInExternalBrowser.
            ShowGameReview(true);
        }
        public void ShowGameUpdate()
        {
            // Parameterless form that always passes true for showInExternalBrowser.
            ShowGameUpdate(true);
        }

        public void ShowPrivacyPolicy()
        {
            ShowPrivacyPolicy_private();
        }

        public void ShowTermsOfUse()
        {
            ShowTermsOfUse_private();
        }

        public void ShowEULA()
        {
            ShowEULA_private();
        }

        /// <summary>
        /// Runs the native browser initialization at most once per managed flag, then always pushes
        /// credentials. The base URL is chosen in order: the given marketingSite if ValidateURL
        /// accepts it, else the result of FindMarketingSite, else DefaultMarketingUrl, which is
        /// used without validation.
        /// </summary>
        async Task InitInGameBrowserTask(CancellationToken ct, Session? session, bool isBanned = false, string? marketingSite = null)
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

                // The five trailing string arguments (apiKey, domainName, appId, hdidfv and
                // xboxID) are always empty. The age comes from World.GetAge() without the positive
                // check that OnStart applies.
                InitInGameBrowser_private(
                    GameApplication.Instance.GameCode,
                    GameApplication.Instance.Version,
                    GameApplication.Instance.LanguageCode,
                    GameApplication.Instance.LanguageIndex,
                    GameApplication.Instance.ClientId,
                    marketingSite,
                    (string)World.GetAuthentication().AnonymousCredential,
                    World.GetAge(),
                    "",
                    "",
                    "",
                    "",
                    ""
                    );

                // These setters are posted through the synchronization context, so they run after
                // this call on that context. Unlike in OnStart, age and gender are sent even when
                // zero or empty.
                SetUserAgeThreadSafe(World.GetAge());
                SetUserGenderThreadSafe(World.GetGender());

                // Set only after the native init call returns. An exception there leaves the flag
                // false, so a later session, ban or upgrade event tries again.
                inGameBrowserInitialized = true;
            }

            // Ban and upgrade paths have no session, so only the anonymous credential's type name
            // and username are sent. The authentication null check guards this branch only.
            if (isBanned)
            {
                if (World.GetAuthentication() != null)
                {
                    SetCredential_private(World.GetAuthentication().AnonymousCredential.CredentialType.ToString(), World.GetAuthentication().AnonymousCredential.Username);
                }
            }
            else
            {
                // Every credential attached to the current user is sent, one native call each,
                // with the enum name as the type string. The null-forgiving operator relies on
                // callers passing a session whenever isBanned is false.
                var credentials = await session!.GetCredentialList(Credential.Me, ct);
                // Cancellation during the fetch sends no credentials rather than a partial set.
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                foreach (Credential credential in credentials)
                {
                    SetCredential_private(credential.CredentialType.ToString(), credential.Username);
                }
            }
        }

        bool ValidateURL(string? url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return false;
            }

            var requestEntries = Regex.Matches(url, "://");
            if (requestEntries.Count > 1)
            {
                return false;
            }

            try
            {
                new Uri(url);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        #region Common Parameter Request

        /// <summary>
        /// Builds a redirect request against the marketing site with common device, locale and
        /// profile values. Unlike RedirectToAppStore, it adds the game and client id instead of a
        /// promoted game and category, and passes the URL on without an empty check.
        /// </summary>
        async Task<HitsFedRequestMessage> GetCommonParameterRequest(CancellationToken ct)
        {
            string url = await World.GetBrowser().FindMarketingSite(ct);
            HitsFedRequestMessage request = new HitsFedRequestMessage(World, url, "redir/");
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

        #endregion

        #region Delegates

        /// <summary>
        /// Native code calls these static methods. The instance argument is ignored and each call
        /// is forwarded to the current Instance, so with no component or no subscribers the
        /// callback does nothing. The attribute marks each method as a reverse P/Invoke target for
        /// ahead-of-time compiled Mono platforms.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(OnRefreshNewsCallback))]
        static void OnRefreshNews(int instance, int unreadNews)
        {
            Instance?.NewsRefreshed?.Invoke(unreadNews);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnFacebookShareLinkCallback))]
        static void OnFacebookShareLink(int instance, string p1)
        {
            Instance?.FacebookShareLink?.Invoke(p1);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnModalWebViewCallback))]
        static void OnModalWebView(int instance, string p1, string p2)
        {
            Instance?.ModalWebView?.Invoke(p1, p2);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnRewardCallback))]
        static void OnReward(int instance, string rewardType, bool delivered)
        {
            Instance?.RewardReceived?.Invoke(rewardType, delivered);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnIgbStartCallback))]
        static void OnIgbStart(int instance)
        {
            Instance?.IgbStarted?.Invoke();
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnIgbExitCallback))]
        static void OnIgbExit(int instance)
        {
            Instance?.IgbExited?.Invoke();
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnFreemiumIgpStateChangedCallback))]
        static void OnFreemiumIgpStateChanged(int instance, bool onScreen)
        {
            Instance?.FreemiumIgpStateChanged?.Invoke(onScreen);
        }

        /// <summary>
        /// OnRefreshNewsCallback
        /// </summary>
        /// <param name="instance">Instance in any class</param>
        /// <param name="unreadNews">Unread notifications counter</param>
        public delegate void OnRefreshNewsCallback(int instance, int unreadNews);

        /// <summary>
        /// OnFacebookShareLinkCallback
        /// </summary>
        /// <param name="instance">Instance in any class</param>
        /// <param name="p1"></param>
        public delegate void OnFacebookShareLinkCallback(int instance, string p1);

        /// <summary>
        /// OnModalWebViewCallback
        /// </summary>
        /// <param name="instance">Instance in any class</param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        public delegate void OnModalWebViewCallback(int instance, string p1, string p2);

        /// <summary>
        /// OnRewardCallback
        /// </summary>
        /// <param name="instance">Instance in any class</param>
        /// <param name="rewardType">The reward type</param>
        /// <param name="delivered">Whether the reward is delivered or not</param>
        public delegate void OnRewardCallback(int instance, string rewardType, [MarshalAs(UnmanagedType.U1)] bool delivered);

        /// <summary>
        /// OnIgbStartCallback
        /// </summary>
        /// <param name="instance">Instance in any class</param>
        public delegate void OnIgbStartCallback(int instance);

        /// <summary>
        /// OnIgbExitCallback
        /// </summary>
        /// <param name="instance">Instance in any class</param>
        public delegate void OnIgbExitCallback(int instance);

        /// <summary>
        /// OnFreemiumIgpStateChangedCallback
        /// </summary>
        /// <param name="instance">Instance in any class</param>
        /// <param name="onScreen"></param>
        public delegate void OnFreemiumIgpStateChangedCallback(int instance, [MarshalAs(UnmanagedType.I1)] bool onScreen);

        #endregion

        /// <summary>
        /// Static delegate instances passed to BrowserComponent_Construct. Holding them in static
        /// fields keeps them from being garbage collected while native code keeps their function
        /// pointers. As static initializers, they exist before any constructor calls
        /// ConstructNative.
        /// </summary>
        static OnRefreshNewsCallback OnRefreshNewsDelegate = new OnRefreshNewsCallback(OnRefreshNews);
        static OnFacebookShareLinkCallback OnFacebookShareLinkDelegate = new OnFacebookShareLinkCallback(OnFacebookShareLink);
        static OnModalWebViewCallback OnModalWebViewDelegate = new OnModalWebViewCallback(OnModalWebView);
        static OnRewardCallback OnRewardDelegate = new OnRewardCallback(OnReward);
        static OnIgbStartCallback OnIgbStartDelegate = new OnIgbStartCallback(OnIgbStart);
        static OnIgbExitCallback OnIgbExitDelegate = new OnIgbExitCallback(OnIgbExit);
        static OnFreemiumIgpStateChangedCallback OnFreemiumIgpStateChangedDelegate = new OnFreemiumIgpStateChangedCallback(OnFreemiumIgpStateChanged);

        #region InGameBrowser

        #region Native C# Bindings

        /// <summary>
        /// Every export lives in the nativeengine library and uses the cdecl convention. All except
        /// Construct take the native handle as their first argument, and bool parameters and
        /// returns are marshaled as one byte rather than the default four-byte BOOL.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_Destruct")]
        static extern void BrowserComponent_Destruct(System.IntPtr self);

        /// <summary>
        /// Returns the handle stored by InitSelf. The seven callback parameters map one-to-one to
        /// the static dispatchers above.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_Construct")]
        static extern System.IntPtr BrowserComponent_Construct(int instanceId, OnRefreshNewsCallback refreshNewsCallback, OnFacebookShareLinkCallback facebookShareLinkCallback, OnModalWebViewCallback modalWebViewCallback, OnRewardCallback rewardCallback, OnIgbStartCallback igbStartCallback, OnIgbExitCallback igbExitCallback, OnFreemiumIgpStateChangedCallback freemiumIgpStateChangedCallback);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_GetNumberOfUnreadNews")]
        static extern int BrowserComponent_GetNumberOfUnreadNews(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_GetIsInGameBrowserInitialized")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool BrowserComponent_GetIsInGameBrowserInitialized(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_GetIsInGameBrowserDisplayed")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool BrowserComponent_GetIsInGameBrowserDisplayed(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_InitInGameBrowser_private")]
        static extern void BrowserComponent_InitInGameBrowser_private(System.IntPtr self, string gameCode, string gameVersion, string gameLanguage, int gameLanguageIndex, string clientId, string baseUrl, string anonymous, int userAge, string apiKey, string domainName, string appId, string hdidfv, string xboxID);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_OpenURL_private")]
        static extern void BrowserComponent_OpenURL_private(System.IntPtr self, string url, [MarshalAs(UnmanagedType.I1)] bool ingame);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowCustomerCare")]
        static extern void BrowserComponent_ShowCustomerCare(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowCustomerCareWithBanType")]
        static extern void BrowserComponent_ShowCustomerCareWithBanType(System.IntPtr self, int type);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowNews")]
        static extern void BrowserComponent_ShowNews(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowForum")]
        static extern void BrowserComponent_ShowForum(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowTermsOfUse_private")]
        static extern void BrowserComponent_ShowTermsOfUse_private(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowPrivacyPolicy_private")]
        static extern void BrowserComponent_ShowPrivacyPolicy_private(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowEULA_private")]
        static extern void BrowserComponent_ShowEULA_private(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowFacebookShare")]
        static extern void BrowserComponent_ShowFacebookShare(System.IntPtr self, [MarshalAs(UnmanagedType.I1)] bool showInExternalBrowser);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowFacebookPage")]
        static extern void BrowserComponent_ShowFacebookPage(System.IntPtr self, [MarshalAs(UnmanagedType.I1)] bool showInExternalBrowser);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowGameUpdate")]
        static extern void BrowserComponent_ShowGameUpdate(System.IntPtr self, [MarshalAs(UnmanagedType.I1)] bool showInExternalBrowser);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowGameReview")]
        static extern void BrowserComponent_ShowGameReview(System.IntPtr self, [MarshalAs(UnmanagedType.I1)] bool showInExternalBrowser);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowNativeReviewPrompt")]
        static extern void BrowserComponent_ShowNativeReviewPrompt(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_CanShowNativeReviewPrompt")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool BrowserComponent_CanShowNativeReviewPrompt(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowMoreGames_private")]
        static extern void BrowserComponent_ShowMoreGames_private(System.IntPtr self, string version, int langIndex);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_RefreshNews")]
        static extern void BrowserComponent_RefreshNews(System.IntPtr self);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_GetFacebookShareLink")]
        static extern void BrowserComponent_GetFacebookShareLink(System.IntPtr self, [MarshalAs(UnmanagedType.I1)] bool showInExternalBrowser);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_QuitIGB")]
        static extern void BrowserComponent_QuitIGB(System.IntPtr self);

        /// <summary>
        /// webView is passed through as a raw pointer; this class neither owns nor checks it.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_ShowModalWebView")]
        static extern void BrowserComponent_ShowModalWebView(System.IntPtr self, string jsonParams, System.IntPtr webView);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_CancelModalWebView")]
        static extern void BrowserComponent_CancelModalWebView(System.IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_SetGameLanguage_private")]
        static extern void BrowserComponent_SetGameLanguage_private(System.IntPtr self, string language, int languageIndex);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_SetBaseURL_private")]
        static extern void BrowserComponent_SetBaseURL_private(System.IntPtr self, string baseURL);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_SetUserAge_private")]
        static extern void BrowserComponent_SetUserAge_private(System.IntPtr self, int userAge);
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_SetUserGender_private")]
        static extern void BrowserComponent_SetUserGender_private(System.IntPtr self, string gender);


        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_SetCredential_private")]
        static extern void BrowserComponent_SetCredential_private(System.IntPtr self, string type, string id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "BrowserComponent_SetHelpShiftButtonState_private")]
        static extern void BrowserComponent_SetHelpShiftButtonState_private(System.IntPtr self, [MarshalAs(UnmanagedType.I1)] bool isChatButtonActive);

        #endregion

        /// <summary>
        /// Every native wrapper reads the handle through here. Any call after Dispose, or before a
        /// handle was set, throws ObjectDisposedException instead of passing a zero pointer to
        /// native code.
        /// </summary>
        [TemplateIgnore(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                if (self == System.IntPtr.Zero)
                {
                    throw new System.ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Raised only on explicit disposal, before the native handle is released, and never from
        /// the finalizer.
        /// </summary>
        protected event System.Action Disposing;

        /// <summary>
        /// Stores the native handle and the ownership flag. With autoDestroy false the native
        /// object is treated as owned elsewhere, so the finalizer is suppressed and CloseHandle
        /// will not destroy it.
        /// </summary>
        protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (this.autoDestroy == false)
            {
                System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destroys the native object only when this component owns it, then zeroes the handle so
        /// that Self throws on later use.
        /// </summary>
        private void CloseHandle()
        {
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                BrowserComponent_Destruct(self);
                self = System.IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs Dispose2 with disposing true and suppresses the finalizer. The warning in
        /// ~BrowserComponent is therefore printed only for objects that were neither disposed nor
        /// created with autoDestroy false.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            Dispose2(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Public alias that routes through the explicit IDisposable implementation.
        /// </summary>
        public void Dispose()
        {
            ((System.IDisposable)this).Dispose();
        }

        /// <summary>
        /// Does its work once per object. Disposing listeners are notified only when disposing is
        /// true, while the native handle is released in both cases.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (this.disposed == false)
            {
                if (disposing == true)
                {
                    Disposing?.Invoke();
                }
                CloseHandle();
                this.disposed = true;
            }
        }

        ~BrowserComponent()
        {
            // Only prints a console warning; the native handle is released only through Dispose.
            System.Console.WriteLine("WARNING: Object of type BrowserComponent was not disposed");
        }

        /// <summary>
        /// Overridable hook that creates the native object. An override must call InitSelf with a
        /// valid handle, or every native wrapper throws ObjectDisposedException.
        /// </summary>
        protected virtual void ConstructNative(int instanceId, OnRefreshNewsCallback refreshNewsCallback, OnFacebookShareLinkCallback facebookShareLinkCallback, OnModalWebViewCallback modalWebViewCallback, OnRewardCallback rewardCallback, OnIgbStartCallback igbStartCallback, OnIgbExitCallback igbExitCallback, OnFreemiumIgpStateChangedCallback freemiumIgpStateChangedCallback)
        {
            InitSelf(BrowserComponent_Construct(instanceId, refreshNewsCallback, facebookShareLinkCallback, modalWebViewCallback, rewardCallback, igbStartCallback, igbExitCallback, freemiumIgpStateChangedCallback), true);
        }

        protected void InitInGameBrowser_private(string gameCode, string gameVersion, string gameLanguage, int gameLanguageIndex, string clientId, string baseUrl, string anonymous, int userAge, string apiKey, string domainName, string appId, string hdidfv, string xboxID)
        {
            BrowserComponent_InitInGameBrowser_private(((INativeReference)this).Self, gameCode, gameVersion, gameLanguage, gameLanguageIndex, clientId, baseUrl, anonymous, userAge, apiKey, domainName, appId, hdidfv, xboxID);
        }
        protected void OpenURL_private(string url, [MarshalAs(UnmanagedType.I1)] bool ingame)
        {
            BrowserComponent_OpenURL_private(((INativeReference)this).Self, url, ingame);
        }
        /// <summary>
        /// Each wrapper from here on forwards its arguments unchanged, together with the handle
        /// from Self. None of them checks World.IsServer or the initialization state.
        /// </summary>
        public void ShowCustomerCare()
        {
            BrowserComponent_ShowCustomerCare(((INativeReference)this).Self);
        }
        public void ShowCustomerCareWithBanType(int type)
        {
            BrowserComponent_ShowCustomerCareWithBanType(((INativeReference)this).Self, type);
        }
        public void ShowNews()
        {
            BrowserComponent_ShowNews(((INativeReference)this).Self);
        }
        public void ShowForum()
        {
            BrowserComponent_ShowForum(((INativeReference)this).Self);
        }
        protected void ShowTermsOfUse_private()
        {
            BrowserComponent_ShowTermsOfUse_private(((INativeReference)this).Self);
        }
        protected void ShowPrivacyPolicy_private()
        {
            BrowserComponent_ShowPrivacyPolicy_private(((INativeReference)this).Self);
        }
        protected void ShowEULA_private()
        {
            BrowserComponent_ShowEULA_private(((INativeReference)this).Self);
        }
        public void ShowFacebookShare([MarshalAs(UnmanagedType.I1)] bool showInExternalBrowser)
        {
            BrowserComponent_ShowFacebookShare(((INativeReference)this).Self, showInExternalBrowser);
        }
        public void ShowFacebookPage([MarshalAs(UnmanagedType.I1)] bool showInExternalBrowser)
        {
            BrowserComponent_ShowFacebookPage(((INativeReference)this).Self, showInExternalBrowser);
        }
        public void ShowGameUpdate([MarshalAs(UnmanagedType.I1)] bool showInExternalBrowser)
        {
            BrowserComponent_ShowGameUpdate(((INativeReference)this).Self, showInExternalBrowser);
        }
        public void ShowGameReview([MarshalAs(UnmanagedType.I1)] bool showInExternalBrowser)
        {
            BrowserComponent_ShowGameReview(((INativeReference)this).Self, showInExternalBrowser);
        }
        public void ShowNativeReviewPrompt()
        {
            BrowserComponent_ShowNativeReviewPrompt(((INativeReference)this).Self);
        }
        public bool CanShowNativeReviewPrompt()
        {
            // Returns the native object's answer directly; nothing is cached.
            return BrowserComponent_CanShowNativeReviewPrompt(((INativeReference)this).Self);
        }
        protected void ShowMoreGames_private(string version, int langIndex)
        {
            BrowserComponent_ShowMoreGames_private(((INativeReference)this).Self, version, langIndex);
        }
        public void RefreshNews()
        {
            BrowserComponent_RefreshNews(((INativeReference)this).Self);
        }
        public void GetFacebookShareLink([MarshalAs(UnmanagedType.I1)] bool showInExternalBrowser)
        {
            BrowserComponent_GetFacebookShareLink(((INativeReference)this).Self, showInExternalBrowser);
        }
        public void QuitIGB()
        {
            BrowserComponent_QuitIGB(((INativeReference)this).Self);
        }
        public void ShowModalWebView(string jsonParams, System.IntPtr webView)
        {
            BrowserComponent_ShowModalWebView(((INativeReference)this).Self, jsonParams, webView);
        }
        public void CancelModalWebView()
        {
            BrowserComponent_CancelModalWebView(((INativeReference)this).Self);
        }
        protected void SetGameLanguage_private(string language, int languageIndex)
        {
            BrowserComponent_SetGameLanguage_private(((INativeReference)this).Self, language, languageIndex);
        }
        protected void SetBaseURL_private(string baseURL)
        {
            BrowserComponent_SetBaseURL_private(((INativeReference)this).Self, baseURL);
        }
        protected void SetUserAge_private(int userAge)
        {
            BrowserComponent_SetUserAge_private(((INativeReference)this).Self, userAge);
        }
        protected void SetUserGender_private(string gender)
        {
            BrowserComponent_SetUserGender_private(((INativeReference)this).Self, gender);
        }
        protected void SetCredential_private(string type, string id)
        {
            BrowserComponent_SetCredential_private(((INativeReference)this).Self, type, id);
        }
        protected void SetHelpShiftButtonState_private([MarshalAs(UnmanagedType.I1)] bool isChatButtonActive)
        {
            BrowserComponent_SetHelpShiftButtonState_private(((INativeReference)this).Self, isChatButtonActive);
        }

        /// <summary>
        /// Read from the native object on every access; nothing is cached on the managed side.
        /// </summary>
        public int NumberOfUnreadNews
        {
            get
            {
                int _result = BrowserComponent_GetNumberOfUnreadNews(((INativeReference)this).Self);
                return (int)(_result);
            }
        }

        /// <summary>
        /// Asks the native object, which can differ from the managed inGameBrowserInitialized flag.
        /// FindMarketingSite uses this property to decide whether to push the base URL.
        /// </summary>
        public bool IsInGameBrowserInitialized
        {
            get
            {
                bool _result = BrowserComponent_GetIsInGameBrowserInitialized(((INativeReference)this).Self);
                return (bool)(_result);
            }
        }

        public bool IsInGameBrowserDisplayed
        {
            get
            {
                bool _result = BrowserComponent_GetIsInGameBrowserDisplayed(((INativeReference)this).Self);
                return (bool)(_result);
            }
        }

        #region Thread Safety

        void SetUserAgeThreadSafe(int userAge)
        {
            // Posts the native age setter to the application's synchronization context instead of
            // calling it on the current thread, so callers in async continuations or event
            // handlers get the native call on that context. The value is captured now and applied
            // when the posted callback runs.
            GameApplication.Instance.Context.Post(x => SetUserAge_private(userAge), null);
        }

        void SetUserGenderThreadSafe(string gender)
        {
            // Same posting as the age setter; the gender string is captured now and applied later
            // on the context.
            GameApplication.Instance.Context.Post(x => SetUserGender_private(gender), null);
        }

        #endregion

        #endregion

        #region Fast access utilities

        /// <summary>
        /// The level selects which class in the hierarchy owns the token: a nonzero level goes to
        /// the base class with the level reduced by one, and level 0 is handled here. Tokens 1 to
        /// 15 assign the matching field, property or event, and the cast throws
        /// InvalidCastException on a wrong value type. Any other token throws FastAccessException.
        /// </summary>
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) base.SetFastValueAtLevel(token, level - 1, value);
            else
            {
                switch (token)
                {
                    // Tokens 16 to 19 are the read-only properties Self, NumberOfUnreadNews,
                    // IsInGameBrowserInitialized and IsInGameBrowserDisplayed, so writes to them
                    // are ignored.
                    case 16: break;
                    case 17: break;
                    case 18: break;
                    case 19: break;
                    // Writing true here skips the native initialization on the next session,
                    // because InitInGameBrowserTask checks only this flag.
                    case 1: this.inGameBrowserInitialized = (bool)value; break;
                    case 2: this.NewsRefreshed = (BrowserComponent.NewsRefreshedHandler)value; break;
                    case 3: this.FacebookShareLink = (BrowserComponent.FacebookShareLinkHandler)value; break;
                    case 4: this.ModalWebView = (BrowserComponent.ModalWebViewHandler)value; break;
                    case 5: this.RewardReceived = (BrowserComponent.RewardReceivedHandler)value; break;
                    case 6: this.IgbStarted = (BrowserComponent.IgbStartedHandler)value; break;
                    case 7: this.IgbExited = (BrowserComponent.IgbExitedHandler)value; break;
                    case 8: this.FreemiumIgpStateChanged = (BrowserComponent.FreemiumIgpStateChangedHandler)value; break;
                    case 9: this.URLOpened = (EventHandler<string>)value; break;
                    // Replacing the handle does not destroy the previous native object;
                    // CloseHandle later releases whatever value is stored.
                    case 10: this.self = (System.IntPtr)value; break;
                    case 11: this.Disposing = (System.Action)value; break;
                    case 12: this.autoDestroy = (bool)value; break;
                    case 13: this.disposed = (bool)value; break;
                    case 14: this.MarketingUrl = (string)value; break;
                    case 15: this.DefaultMarketingUrl = (string)value; break;
                    default:
                        throw new global::Ixtarex.Aspects.FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Lazily built token table shared by all instances, keyed by the assembly-qualified type
        /// name and the member name.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized on a static method locks the type, so concurrent first calls build the map
        /// once. A known key returns its token with the level placed in bits 24 and up:
        /// MarketingUrl is 14, so level 2 gives 14 | (2 &lt;&lt; 24) = 33554446. An unknown key
        /// goes to Component.bcu with the level plus one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected new static int GetBrowserComponentFastToken(global::Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                // Capacity 19 matches the 19 entries. Tokens 1 to 19 here must agree with the
                // cases in SetFastValue.
                __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(19)
                    {
                        {new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "inGameBrowserInitialized"), 1},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "NewsRefreshed"), 2},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "FacebookShareLink"), 3},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "ModalWebView"), 4},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "RewardReceived"), 5},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "IgbStarted"), 6},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "IgbExited"), 7},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "FreemiumIgpStateChanged"), 8},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "URLOpened"), 9},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "self"), 10},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "Disposing"), 11},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "autoDestroy"), 12},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "disposed"), 13},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "MarketingUrl"), 14},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "DefaultMarketingUrl"), 15},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "Ixtarex.Engine.INativeReference.Self"), 16},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "NumberOfUnreadNews"), 17},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "IsInGameBrowserInitialized"), 18},{new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.BrowserComponent", "IsInGameBrowserDisplayed"), 19},
                    };
            }
            int _result;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out _result))
                _result = global::Ixtarex.Engine.Component.bcu(fastTokenKey, level + 1);
            else _result |= level << 24;
            return _result;
        }
        #endregion
    }
}
