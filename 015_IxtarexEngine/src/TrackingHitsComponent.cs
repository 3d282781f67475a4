/*
 * Sends tracking hits to a marketing site for game launch, resume, store links, review, social
 * link, legal pages and custom categories, and turns remote "igpcode" notifications into store
 * redirects. OnStart wires client-only handlers: an opened session refreshes credentials and, the
 * first time, sends the launch hit, and later focus gains send resume hits. On iOS, launch and
 * resume hits go out as HitsFedRequestMessage requests through the session federation, and
 * failures are queued in local storage. Other platforms hand them to native entry points. The
 * component also owns an optional native handle that is freed on dispose.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using Ixtarex.Engine;
using Ixtarex.Engine.Notifications;
using Ixtarex.Logs;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;
using Ixtarex.Collections;
using Ixtarex.Util;
using System.Threading.Tasks;
using Ixtarex.Templates;
using Ixtarex.Aspects;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
	[Component("Online Platform/Business/Tracking Hits", false)]
	[KeepInHeadlessMode(true)]
	public class TrackingHitsComponent : Component, IDisposable, INativeReference
    {
        /// <summary>
        /// Native pointer handed to interop callers. It throws ObjectDisposedException once
        /// CloseHandle has zeroed the handle, so reads after disposal fail instead of passing a
        /// null pointer.
        /// </summary>
        [TemplateIgnore]
        IntPtr INativeReference.Self
        {
            get
            {
                if(self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        /// <summary>
        /// Set true until the first successful session open. That open sends the launch hit, and
        /// only after it do focus gains send resume hits.
        /// </summary>
        private bool isFirstTime = true;
        public const string TrackingHitsLogCategory = "TrackingHits";
        /// <summary>
        /// Relative path for launch and resume requests. Other hit kinds use "redir/".
        /// </summary>
        public const string LoadingHitBaseUrlDirectory = "redir/iphoneloading.php";

        [TemplateIgnore]
        private IntPtr self;
        /// <summary>
        /// When false, the native object is not owned here: CloseHandle never destructs it.
        /// </summary>
        private bool autoDestroy = true;
        protected event Action Disposing;
        private bool disposed;

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern void TrackingHitsComponent_Destruct(IntPtr self);

        /// <summary>
        /// Binds the native handle. Passing autoDestroy false also suppresses finalization, because
        /// there is nothing for this object to release.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destructs the native object only when one is held and owned. It then zeroes the handle
        /// so a second call does nothing and Self starts throwing.
        /// </summary>
        private void CloseHandle()
        {
            if(self != IntPtr.Zero && autoDestroy)
            {
                TrackingHitsComponent_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Explicit dispose path. It suppresses the finalizer afterwards so the undisposed warning
        /// is not printed.
        /// </summary>
        void IDisposable.Dispose()
		{
			Dispose2(disposing: true);
			GC.SuppressFinalize(this);
		}

		public void Dispose()
		{
			((IDisposable)this).Dispose();
		}

		/// <summary>
		/// The disposed flag makes repeated calls no-ops. Disposing subscribers are notified only
		/// on the explicit path (disposing true), not from finalization.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
                if (disposing)
                {
                    this.Disposing?.Invoke();
                }

                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Reached only when neither Dispose nor InitSelf(autoDestroy: false) suppressed
        /// finalization, and it only logs a warning.
        /// </summary>
        ~TrackingHitsComponent()
        {
			Console.WriteLine("WARNING: Object of type TrackingHitsComponent was not disposed");
		}

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingHitsComponent_HitLaunched(string gameCode, string gameVersion, string gameLanguage, int languageIndex, string ggi, string baseUrl);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TrackingHitsComponent_HitResumed(string gameCode, string gameVersion, string gameLanguage, int languageIndex, string ggi, string baseUrl);

        /// <summary>
        /// Thin static wrappers over the native launch and resume hits, used by the non-iOS
        /// branches of HitGameLaunched and HitGameResumed.
        /// </summary>
        public static void HitLaunched(string gameCode, string gameVersion, string gameLanguage, int languageIndex, string ggi, string baseUrl)
        {
            TrackingHitsComponent_HitLaunched(gameCode, gameVersion, gameLanguage, languageIndex, ggi, baseUrl);
        }

        public static void HitResumed(string gameCode, string gameVersion, string gameLanguage, int languageIndex, string ggi, string baseUrl)
        {
            TrackingHitsComponent_HitResumed(gameCode, gameVersion, gameLanguage, languageIndex, ggi, baseUrl);
        }

        /// <summary>
        /// Cached lookup of the global NotificationComponent. It is cleared in OnStop so the next
        /// OnStart looks it up again.
        /// </summary>
        [FastAccess]
        private NotificationComponent NotificationComponent { get; set; }

        public override void OnStart()
        {
            base.OnStart();

            if (NotificationComponent == null)
            {
                NotificationComponent = World.GetGlobalComponent<NotificationComponent>();
            }

            // Notification and focus handling are client-only and need a NotificationComponent.
            // World?.IsServer == false is also false when World is null.
            if (World?.IsServer == false && NotificationComponent != null)
            {
                INotificationSystem notificationSystem = NotificationComponent.System;

                notificationSystem.NotificationReceived += NotificationReceiver_NotificationReceived;

                World.AppFocusGained += World_AppFocusGained;

                // Notifications that launched the app arrived before this subscription, so they
                // are replayed through the same handler to get the same redirect treatment.
                foreach (Notification notification in notificationSystem.LaunchNotifications)
                {
                    NotificationReceiver_NotificationReceived(notificationSystem, notification);
                }
            }

            // Subscribed even without a NotificationComponent, so launch hits and credential
            // updates still happen.
            if (World?.IsServer == false)
            {
                World.GetAuthentication().OpenSessionSucceded += Authentication_OpenSessionSucceded;
            }
        }

        public override void OnStop()
        {
            base.OnStop();

            // Mirrors OnStart. The focus handler is not detached here; OnDestroy removes it.
            if (NotificationComponent != null)
            {
                NotificationComponent.System.NotificationReceived -= NotificationReceiver_NotificationReceived;

                NotificationComponent = null;
            }

            if (World?.IsServer == false)
            {
                World.GetAuthentication().OpenSessionSucceded -= Authentication_OpenSessionSucceded;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            World.AppFocusGained -= World_AppFocusGained;
        }

        /// <summary>
        /// Acts only on remote notifications whose params carry type "igpcode" and a non-empty
        /// igpcode. Missing keys read as "", so they fail the test. The redirect runs
        /// fire-and-forget under the world's cancellation token.
        /// </summary>
        private void NotificationReceiver_NotificationReceived(object sender, Notification e)
        {
            string type = e.Params.SafeGet<string>("type", defaultValue: "");
            string igpcode = e.Params.SafeGet<string>("igpcode", defaultValue: "");

            if (type == "igpcode" && string.IsNullOrEmpty(igpcode) == false && e.Type == NotificationType.Remote)
            {
                MoreAsync.FireAndForgetTask(RedirectToAppStoreFromIgp(World.CancellationToken, igpcode, e));
            }
        }

        /// <summary>
        /// Before the first session has opened, isFirstTime is still true, so focus changes send
        /// nothing. Startup focus is therefore not counted as a resume.
        /// </summary>
        private void World_AppFocusGained()
        {
            if (World?.IsServer == true)
            {
                return;
            }
            if (isFirstTime == false)
            {
                MoreAsync.FireAndForgetTask(HitGameResumed(World.CancellationToken));
            }
        }

        /// <summary>
        /// Every session open refreshes credentials. The flag is flipped before the launch hit
        /// starts, so later session opens never send a second launch hit.
        /// </summary>
        private void Authentication_OpenSessionSucceded(AuthenticationComponent sender, Session session)
        {
            if (World?.IsServer == true)
            {
                return;
            }

            MoreAsync.FireAndForgetTask(UpdateCredentials(sender, session));

            if (isFirstTime == true)
            {
                isFirstTime = false;
                MoreAsync.FireAndForgetTask(HitGameLaunched(World.CancellationToken));
            }
        }

        /// <summary>
        /// Returns without sending when there is no session or browser, or when the marketing-site
        /// lookup yields null or empty.
        /// </summary>
        public async Task HitGameLaunched(CancellationToken ct)
        {
            if (World.GetAuthentication()?.Session == null || World.GetBrowser() == null)
            {
                return;
            }

            string baseUrl = await World.GetBrowser().FindMarketingSite(ct);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return;
            }
            // On iOS the request is built and sent here, and its outcome is recorded for later
            // resume hits. Other platforms delegate the whole hit to native code with the
            // application's identifiers.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS)
            {
                HitsFedRequestMessage request = new HitsFedRequestMessage(World, baseUrl, LoadingHitBaseUrlDirectory);
                request.AddGame();
                request.AddCountry();
                request.AddLanguage();
                request.AddIgpVersion();
                request.AddDevice();
                request.AddFirmware();
                request.AddUniqueDeviceIdentifier();
                request.AddInstallDate();
                request.AddGVersion();
                request.AddJailBroken();
                request.AddDeviceDate();
                request.AddIdfa();
                request.AddIdfv();
                request.AddIdfaOptout();

                HttpResponseMessage response = await StartHitRequest(request, ct);
                // A null response (no session, cancelled or online-request failure) counts as
                // failure, the same as a non-success status. The true argument tags the queued
                // entry as a launch.
                SaveOfflineLaunchResume(response?.IsSuccessStatusCode ?? false, true);
            }
            else
            {
                HitLaunched(
                    GameApplication.Instance.GameCode,
                    GameApplication.Instance.Version,
                    GameApplication.Instance.LanguageCode,
                    GameApplication.Instance.LanguageIndex,
                    GameApplication.Instance.GGI,
                    baseUrl);
            }
        }

        /// <summary>
        /// Same guards and field set as HitGameLaunched, plus resume and offline-launch fields.
        /// </summary>
        public async Task HitGameResumed(CancellationToken ct)
        {
            if (World.GetAuthentication()?.Session == null || World.GetBrowser() == null)
            {
                return;
            }

            string baseUrl = await World.GetBrowser().FindMarketingSite(ct);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return;
            }

            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS)
            {
                HitsFedRequestMessage request = new HitsFedRequestMessage(World, baseUrl, LoadingHitBaseUrlDirectory);
                request.AddGame();
                request.AddCountry();
                request.AddLanguage();
                request.AddIgpVersion();
                request.AddDevice();
                request.AddFirmware();
                request.AddUniqueDeviceIdentifier();
                request.AddInstallDate();
                request.AddGVersion();
                request.AddJailBroken();
                request.AddDeviceDate();
                request.AddIdfa();
                request.AddIdfv();
                request.AddIdfaOptout();
                request.AddResume();
                request.AddOfflineLaunches();

                HttpResponseMessage response = await StartHitRequest(request, ct);
                // Success clears the offline queue that the resume request reported. Failure
                // appends this resume with the "F#" marker.
                SaveOfflineLaunchResume(response?.IsSuccessStatusCode ?? false, false);
            }
            else
            {
                HitResumed(
                    GameApplication.Instance.GameCode,
                    GameApplication.Instance.Version,
                    GameApplication.Instance.LanguageCode,
                    GameApplication.Instance.LanguageIndex,
                    GameApplication.Instance.GGI,
                    baseUrl);
            }
        }

        /// <summary>
        /// Unlike the launch and resume hits, this does not check for a browser before calling
        /// GetBrowser. The returned task completes once the request is started, not when it
        /// finishes, because the send is fire-and-forget.
        /// </summary>
        public async Task HitIgpBuyLink(CancellationToken ct, string promotedGame = "", string ctg = "")
        {
            if (World.GetAuthentication()?.Session == null)
            {
                return;
            }
            string baseUrl = await World.GetBrowser().FindMarketingSite(ct);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return;
            }

            HitsFedRequestMessage request = new HitsFedRequestMessage(World, baseUrl, "redir/");
            request.AddOperator();
            request.AddPP();
            request.AddPromotedGame(promotedGame);
            request.AddVersion();
            request.AddLanguage();
            request.AddCountry();
            request.AddDevice();
            request.AddClientId();
            request.AddFirmware();
            request.AddUniqueDeviceIdentifier();
            // An empty or null category falls back to the game name. For example, ctg "" sends
            // GameApplication.Instance.Game, and ctg "menu" sends "menu".
            request.AddCtg(string.IsNullOrEmpty(ctg) ? GameApplication.Instance.Game : ctg);
            request.AddIdfa();
            request.AddIdfv();
            request.AddAge();
            request.AddGender();

            MoreAsync.FireAndForgetTask(StartHitRequest(request, ct));
        }

        /// <summary>
        /// Review hit: type "review", with the current game as both game and category.
        /// </summary>
        public async Task HitReview(CancellationToken ct)
        {
            if (World.GetAuthentication()?.Session == null)
            {
                return;
            }
            string baseUrl = await World.GetBrowser().FindMarketingSite(ct);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return;
            }

            HitsFedRequestMessage request = new HitsFedRequestMessage(World, baseUrl, "redir/");
            request.AddFrom();
            request.AddOperator();
            request.AddPP();
            request.AddType("review");
            request.AddGame();
            request.AddVersion();
            request.AddLanguage();
            request.AddCountry();
            request.AddDevice();
            request.AddFirmware();
            request.AddUniqueDeviceIdentifier();
            request.AddCtg(GameApplication.Instance.Game);
            request.AddIdfa();
            request.AddIdfv();
            request.AddAge();
            request.AddGender();

            MoreAsync.FireAndForgetTask(StartHitRequest(request, ct));
        }

        /// <summary>
        /// Social-link hit. It promotes the current game and sends a game version, age and
        /// decrypted flag rather than the device identifier set.
        /// </summary>
        public async Task HitFacebookLink(CancellationToken ct)
        {
            if (World.GetAuthentication()?.Session == null)
            {
                return;
            }
            string baseUrl = await World.GetBrowser().FindMarketingSite(ct);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return;
            }

            HitsFedRequestMessage request = new HitsFedRequestMessage(World, baseUrl, "redir/");
            request.AddFrom();
            request.AddOperator();
            request.AddType("facebook");
            request.AddPromotedGame(GameApplication.Instance.Game);
            request.AddGameVersion();
            request.AddLanguage();
            request.AddCountry();
            request.AddDevice();
            request.AddFirmware();
            request.AddAge();
            request.AddDecrypted();

            // Android-specific identifiers are added only on Android. Other platforms send the
            // common fields alone.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
            {
                request.AddAndroidOS();
                request.AddAndroidUDID();
                request.AddAndroidHDIDFV();
                request.AddAndroidUID();
            }

            MoreAsync.FireAndForgetTask(StartHitRequest(request, ct));
        }

        /// <summary>
        /// Privacy-policy and terms-of-use hits build identical requests, with the game name as
        /// category.
        /// </summary>
        public async Task HitPrivacyPolicy(CancellationToken ct)
        {
            if (World.GetAuthentication()?.Session == null)
            {
                return;
            }
            string baseUrl = await World.GetBrowser().FindMarketingSite(ct);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return;
            }

            HitsFedRequestMessage request = new HitsFedRequestMessage(World, baseUrl, "redir/");
            request.AddFrom();
            request.AddOperator();
            request.AddVersion();
            request.AddLanguage();
            request.AddCountry();
            request.AddDevice();
            request.AddFirmware();
            request.AddUniqueDeviceIdentifier();
            request.AddCtg(GameApplication.Instance.Game);
            request.AddIdfa();
            request.AddIdfv();

            MoreAsync.FireAndForgetTask(StartHitRequest(request, ct));
        }

        public async Task HitTermsOfUse(CancellationToken ct)
        {
            if (World.GetAuthentication()?.Session == null)
            {
                return;
            }
            string baseUrl = await World.GetBrowser().FindMarketingSite(ct);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return;
            }

            HitsFedRequestMessage request = new HitsFedRequestMessage(World, baseUrl, "redir/");
            request.AddFrom();
            request.AddOperator();
            request.AddVersion();
            request.AddLanguage();
            request.AddCountry();
            request.AddDevice();
            request.AddFirmware();
            request.AddUniqueDeviceIdentifier();
            request.AddCtg(GameApplication.Instance.Game);
            request.AddIdfa();
            request.AddIdfv();

            MoreAsync.FireAndForgetTask(StartHitRequest(request, ct));
        }

        /// <summary>
        /// Like the legal-page hits, but the caller supplies the category unchanged, empty values
        /// included.
        /// </summary>
        public async Task HitCustom(CancellationToken ct, string ctg)
        {
            if (World.GetAuthentication()?.Session == null)
            {
                return;
            }
            string baseUrl = await World.GetBrowser().FindMarketingSite(ct);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return;
            }

            HitsFedRequestMessage request = new HitsFedRequestMessage(World, baseUrl, "redir/");
            request.AddFrom();
            request.AddOperator();
            request.AddVersion();
            request.AddLanguage();
            request.AddCountry();
            request.AddDevice();
            request.AddFirmware();
            request.AddUniqueDeviceIdentifier();
            request.AddCtg(ctg);
            request.AddIdfa();
            request.AddIdfv();

            MoreAsync.FireAndForgetTask(StartHitRequest(request, ct));
        }

        /// <summary>
        /// Returns null when there is no session, when the send is cancelled, or when it fails with
        /// an IOnlineRequestException. Any other exception propagates to the caller. Callers that
        /// fire-and-forget this task do not observe the response.
        /// </summary>
        public async Task<HttpResponseMessage> StartHitRequest(HitsFedRequestMessage request, CancellationToken ct)
        {
            HttpResponseMessage response = null;
            if (World.GetAuthentication().Session != null)
            {
                try
                {
                    response = await World.GetAuthentication().Session.Federation.SendRequest(request, ct);
                }
                catch (OperationCanceledException)
                {
                    
                }
                catch (Exception e)
                {
                    // Online-request failures are swallowed so a failed hit yields null.
                    // Everything else is rethrown with its original stack.
                    if (!(e is IOnlineRequestException))
                    {
                        throw;
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Keeps the "hitOfflineDateS" queue in the LocalStorageComponent on this component's
        /// entity, and does nothing if there is none. Success clears the queue. Each failure
        /// appends a local timestamp in yyyy-MM-dd HH:mm:ss form followed by "#" for a launch or
        /// "F#" for a resume. A failed launch then a failed resume gives "&lt;t1&gt;#&lt;t2&gt;F#".
        /// </summary>
        private void SaveOfflineLaunchResume(bool wasRequestSuccess, bool wasLaunch)
        {
            LocalStorageComponent ls = this.GetComponent<LocalStorageComponent>();
            if (ls == null)
            {
                return;
            }
            if (wasRequestSuccess == true)
            {
                // ReSharper disable once PossibleNullReferenceException
                ls.Set("hitOfflineDateS", "");
            }
            else
            {
                string tribute = ls.Get<string>("hitOfflineDateS", defaultValue: "") + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (wasLaunch == true ? "#" : "F#");
                // ReSharper disable once PossibleNullReferenceException
                ls.Set("hitOfflineDateS", tribute);
            }
            // ReSharper disable once PossibleNullReferenceException
            ls.Save();
        }

        /// <summary>
        /// Fetches the current user's credentials and copies each recognised type into
        /// GameApplication as a string. Unrecognised types are ignored, and a later credential of
        /// the same type overwrites an earlier one.
        /// </summary>
        private async Task UpdateCredentials(AuthenticationComponent sender, Session session)
        {
            IReadOnlyList<Credential> credentials = await session.GetCredentialList(Credential.Me, World.CancellationToken);
            // The list is discarded if the world was cancelled during the fetch, so no fields
            // change after shutdown.
            if (World.CancellationToken.IsCancellationRequested)
            {
                return;
            }
            foreach (Credential credential in credentials)
            {
                switch (credential.CredentialType)
                {
                    case CredentialType.facebook:
                        GameApplication.Instance.Facebook = (string)credential;
                        break;
                    case CredentialType.gamecenter:
                        GameApplication.Instance.GameCenter = (string)credential;
                        break;
                    case CredentialType.gllive:
                        GameApplication.Instance.GLLive = (string)credential;
                        break;
                    case CredentialType.googleplaygames:
                        GameApplication.Instance.GameApi = (string)credential;
                        break;
                    case CredentialType.gamecircle:
                        GameApplication.Instance.GameCircle = (string)credential;
                        break;
                    case CredentialType.msnlive:
                        GameApplication.Instance.Msn = (string)credential;
                        break;
                }
            }
        }

		/// <summary>
		/// Without a browser, no redirect is possible and the notification is dropped.
		/// </summary>
		private async Task RedirectToAppStoreFromIgp(CancellationToken ct, string igpcode, Notification notification)
        {
            if (World.GetBrowser() == null)
            {
                return;
            }

            // Notifications that launched the app or arrived in the background redirect
            // unconditionally and are tagged "PUSH_R". Foreground ones are tagged "PUSH" and
            // redirect only if ShouldRedirectToAppStore agrees.
            string ctg = notification.WasAppLaunchedFromNotification || notification.WasInBackground ? "PUSH_R" : "PUSH";

            bool shouldRedirectToAppStore = notification.WasAppLaunchedFromNotification || notification.WasInBackground;
            if (!shouldRedirectToAppStore)
            {
                shouldRedirectToAppStore = await ShouldRedirectToAppStore(ct, notification);
            }

            if (shouldRedirectToAppStore)
            {
                ResultWithException result = await World.GetBrowser().RedirectToAppStore(ct, igpcode, ctg);
                
                // ResultWithException converts to bool, and false routes the result to
                // OnRedirectFailed.
                if (!(bool)result)
                {
                    OnRedirectFailed(result);
                }
            }
        }

		/// <summary>
		/// Hook for subclasses. The default ignores failed redirects.
		/// </summary>
		protected virtual void OnRedirectFailed(ResultWithException result) { }

		/// <summary>
		/// Hook for subclasses deciding foreground notification redirects. The default always
		/// declines, so foreground igp notifications are ignored unless overridden.
		/// </summary>
		protected virtual async Task<bool> ShouldRedirectToAppStore(CancellationToken ct, Notification notification)
        {
            return await Task.FromResult(false);
        }
	}

	/// <summary>
	/// Shortcut that fetches this component from the world's global components.
	/// </summary>
	public static class TrackingHitsExtensions
	{
		public static TrackingHitsComponent GetTrackingHits(this World world)
		{
			return world.GetGlobalComponent<TrackingHitsComponent>();
		}
	}
}
