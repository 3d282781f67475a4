/*
 * Builds dynamic links by collecting a link, a domain and optional per-platform parameter groups
 * in managed objects, and pushes them into a native builder only when a link is requested. Each
 * parameter group sits behind a Lazy, so its native sub-builder exists only after its property is
 * first read, and applyParameters copies only those groups. BuildLink returns at once.
 * BuildShortLink returns a Task that a static native callback completes later; the callback finds
 * the Task by a GUID string kept in a static dictionary that is locked on every access. The
 * constructor needs FirebaseDynamicLinksManager.Instance to already hold a DynamicLinksInstance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Firebase.App;
using Ixtarex.Templates;
using Task = System.Threading.Tasks.Task;
using TaskCompletionSource = System.Threading.Tasks.TaskCompletionSource<Ixtarex.Firebase.DynamicLinks.ShortDynamicLink>;

namespace Ixtarex.Firebase.DynamicLinks
{
    public partial class DynamicLinkBuilder : IDisposable, INativeReference
    {
        #region Public Vars
        public Uri Link { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// Reading any of these parameter properties forces its Lazy, which creates a native
        /// sub-builder from this builder's handle; a group whose property is never read gets no
        /// sub-builder and is skipped at build time.
        /// </summary>
        public DynamicLinkAndroidParameters AndroidParameters { get => androidParametersBuilder.Value.Parameters; }
        
        public DynamicLinkiOSParameters iOSParameters { get => iOSParametersBuilder.Value.Parameters; }
        
        public DynamicLinkGoogleAnalyticsParameters GoogleAnalyticsParameters { get => googleAnalyticsParametersBuilder.Value.Parameters; }
        
        public DynamicLinkiTunesConnectAnalyticsParameters iTunesConnectAnalyticsParameters { get => iTunesConnectAnalyticsParametersBuilder.Value.Parameters; }
        
        public DynamicLinkNavigationInfoParameters NavigationInfoParameters { get => navigationInfoParametersBuilder.Value.Parameters; }
        
        public DynamicLinkSocialMetaTagParameters SocialMetaTagParameters { get => socialMetaTagParametersBuilder.Value.Parameters; }

        public DynamicLinkOtherPlatformParameters OtherPlatformParameters { get => otherPlatformParametersBuilder.Value.Parameters; }
        #endregion

        #region Private Vars
        /// <summary>
        /// The package name and bundle id are kept here, but the Lazy factories in the constructor
        /// capture the constructor arguments, which shadow these fields.
        /// </summary>
        private string androidPackageName;
        private string iOSBundleId;
        /// <summary>
        /// One Lazy per parameter group. The IsValueCreated checks in applyParameters depend on a
        /// group being created only through its public property.
        /// </summary>
        private Lazy<DynamicLinkAndroidParametersBuilder> androidParametersBuilder;
        private Lazy<DynamicLinkiOSParametersBuilder> iOSParametersBuilder;
        private Lazy<DynamicLinkGoogleAnalyticsParametersBuilder> googleAnalyticsParametersBuilder;
        private Lazy<DynamicLinkiTunesConnectAnalyticsParametersBuilder> iTunesConnectAnalyticsParametersBuilder;
        private Lazy<DynamicLinkNavigationInfoParametersBuilder> navigationInfoParametersBuilder;
        private Lazy<DynamicLinkSocialMetaTagParametersBuilder> socialMetaTagParametersBuilder;
        private Lazy<DynamicLinkOtherPlatformParametersBuilder> otherPlatformParametersBuilder;
        #endregion

        #region Delegates
        /// <summary>
        /// The native library calls this when a short link finishes. taskGuidString is the key that
        /// BuildShortLink stored in taskGuidDict, and a zero nativeShortLink means no link was
        /// produced.
        /// </summary>
        public delegate void OnBuildNativeShortLinkCompleted(string taskGuidString, IntPtr nativeShortLink);

        public delegate void OnNewDynamicLinkDelegate(PendingDynamicLinkData pendingDynamicLinkData);
        #endregion

        #region Constructors
        public DynamicLinkBuilder(string androidPackageName, string iOSBundleId)
        {
            this.androidPackageName = androidPackageName;
            this.iOSBundleId = iOSBundleId;

            // The native builder must exist before any Lazy factory runs, because each factory
            // calls a GetNative method that reads Self. The static delegate field is passed here
            // so the delegate stays reachable for as long as native code may call it.
            ConstructNative(FirebaseDynamicLinksManager.Instance.DynamicLinksInstance.NativeInstance, OnBuildShortLinkCompletedDelegate);

            androidParametersBuilder = new Lazy<DynamicLinkAndroidParametersBuilder>(() =>
            {
                return new DynamicLinkAndroidParametersBuilder(GetNativeAndroidBuilder(androidPackageName));
            });

            iOSParametersBuilder = new Lazy<DynamicLinkiOSParametersBuilder>(() =>
            {
                return new DynamicLinkiOSParametersBuilder(GetNativeiOSBuilder(iOSBundleId));
            });

            googleAnalyticsParametersBuilder = new Lazy<DynamicLinkGoogleAnalyticsParametersBuilder>(() =>
            {
                return new DynamicLinkGoogleAnalyticsParametersBuilder(GetNativeGoogleAnalyticsBuilder());
            });

            iTunesConnectAnalyticsParametersBuilder = new Lazy<DynamicLinkiTunesConnectAnalyticsParametersBuilder>(() =>
            {
                return new DynamicLinkiTunesConnectAnalyticsParametersBuilder(GetNativeiTunesConnectAnalyticsBuilder());
            });

            navigationInfoParametersBuilder = new Lazy<DynamicLinkNavigationInfoParametersBuilder>(() =>
            {
                return new DynamicLinkNavigationInfoParametersBuilder(GetNativeNavigationInfoBuilder());
            });

            socialMetaTagParametersBuilder = new Lazy<DynamicLinkSocialMetaTagParametersBuilder>(() =>
            {
                return new DynamicLinkSocialMetaTagParametersBuilder(GetNativeSocialMetaTagBuilder());
            });

            otherPlatformParametersBuilder = new Lazy<DynamicLinkOtherPlatformParametersBuilder>(() =>
            {
                return new DynamicLinkOtherPlatformParametersBuilder(GetNativeOtherPlatformBuilder());
            });
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Order matters: link and domain are set first, then each created group copies its managed
        /// values into its sub-builder (applyParameters) and attaches that sub-builder to this
        /// builder's native instance (BuildNative). A null Link or Domain is skipped, so any value
        /// already set natively stays.
        /// </summary>
        private void applyParameters()
        {
            // AbsoluteUri throws InvalidOperationException for a relative Uri, so Link must be
            // absolute.
            if (Link != null)
                SetLink(Link.AbsoluteUri);

            if (Domain != null)
                SetDomain(Domain);

            if (androidParametersBuilder.IsValueCreated)
            {
                androidParametersBuilder.Value.applyParameters();
                androidParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (iOSParametersBuilder.IsValueCreated)
            {
                iOSParametersBuilder.Value.applyParameters();
                iOSParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (googleAnalyticsParametersBuilder.IsValueCreated)
            {
                googleAnalyticsParametersBuilder.Value.applyParameters();
                googleAnalyticsParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (iTunesConnectAnalyticsParametersBuilder.IsValueCreated)
            {
                iTunesConnectAnalyticsParametersBuilder.Value.applyParameters();
                iTunesConnectAnalyticsParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (navigationInfoParametersBuilder.IsValueCreated)
            {
                navigationInfoParametersBuilder.Value.applyParameters();
                navigationInfoParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (socialMetaTagParametersBuilder.IsValueCreated)
            {
                socialMetaTagParametersBuilder.Value.applyParameters();
                socialMetaTagParametersBuilder.Value.BuildNative(NativeInstance);
            }

            if (otherPlatformParametersBuilder.IsValueCreated)
            {
                otherPlatformParametersBuilder.Value.applyParameters();
                otherPlatformParametersBuilder.Value.BuildNative(NativeInstance);
            }
        }
        
        /// <summary>
        /// Parameters are applied on every call, so changes made between two builds reach the
        /// native builder. The raw pointer is wrapped in a DynamicLink.
        /// </summary>
        public DynamicLink BuildLink()
        {
            applyParameters();

            return new DynamicLink(BuildNative());
        }

        /// <summary>
        /// Returns at once. The Task completes through OnBuildShortLinkCompleted, or faults if the
        /// native call throws.
        /// </summary>
        public System.Threading.Tasks.Task<ShortDynamicLink> BuildShortLink(DynamicLinkPathLength pathLength = DynamicLinkPathLength.Undefined)
        {
            TaskCompletionSource taskCompletionSource = new TaskCompletionSource();

            applyParameters();

            // A fresh GUID such as "3f2b...-...", which is 36 ASCII characters, keys this request,
            // so concurrent builds from any builder instance do not collide in the shared
            // dictionary.
            string taskGuidString = Guid.NewGuid().ToString();
            // The entry is registered before the native call starts, so a callback that fires
            // immediately still finds its Task.
            lock (taskGuidDict)
                taskGuidDict[taskGuidString] = taskCompletionSource;

            // The native request runs on a separate task, so the caller's thread does not block on
            // the native call.
            new Task(() =>
            {
                try
                {
                    BuildNativeShortLink(taskGuidString, pathLength);
                }
                catch (Exception e)
                {
                    // On a synchronous native failure the entry is removed so it does not stay in
                    // the dictionary. TrySetException does not throw if the Task was already
                    // completed.
                    lock (taskGuidDict)
                        taskGuidDict.Remove(taskGuidString);
                    taskCompletionSource.TrySetException(e);
                }
            }).Start();

            return taskCompletionSource.Task;
        }
        #endregion

        #region Private Delegate Functions
        /// <summary>
        /// Held in a static field so the garbage collector never frees the delegate while native
        /// code keeps a pointer to it.
        /// </summary>
        private static OnBuildNativeShortLinkCompleted OnBuildShortLinkCompletedDelegate = new OnBuildNativeShortLinkCompleted(OnBuildShortLinkCompleted);

        /// <summary>
        /// The attribute marks this static method as callable from native code under ahead-of-time
        /// compilation, as on iOS.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(OnBuildNativeShortLinkCompleted))]
        private static void OnBuildShortLinkCompleted(string GuidString, IntPtr nativeShortDynamicLink)
        {
            TaskCompletionSource tcs;

            // Lookup and removal happen under one lock. An unknown GUID, or a second callback for
            // the same GUID, finds no entry and does nothing.
            lock (taskGuidDict)
            {
                if (taskGuidDict.ContainsKey(GuidString))
                    tcs = taskGuidDict[GuidString];
                else
                    tcs = null;

                taskGuidDict.Remove(GuidString);
            }

            if (tcs != null)
            {
                // The result is set after the lock is released, so continuations that run
                // synchronously do not hold the lock. A zero pointer completes the Task with null
                // rather than an exception.
                tcs.SetResult(nativeShortDynamicLink != IntPtr.Zero ? new ShortDynamicLink(nativeShortDynamicLink) : null);
            }
        }
        #endregion

        #region Private Vars
        /// <summary>
        /// Shared by all builders and touched from both the build path and the native callback;
        /// every access locks on it.
        /// </summary>
        private static Dictionary<string, TaskCompletionSource> taskGuidDict = new Dictionary<string, TaskCompletionSource>();
        #endregion
    }
}
