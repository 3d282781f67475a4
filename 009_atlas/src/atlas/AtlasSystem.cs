using System;
using System.Collections.Generic;
using System.Text;


namespace atlas
{
    /// <summary>
    /// Values are bit flags: CREATED has every subsystem flag set, and INITIAL adds NOT_CREATED.
    /// </summary>
    public enum BridgeStatus : int
    {
        INITIALIZED                 = 0x0000,
        NOT_CREATED                 = 0x0001,
        GAIA_NOT_INITIALIZED        = 0x0002,
        IAP_NOT_INITIALIZED	        = 0x0004,
        SOCIAL_NOT_INITIALIZED      = 0x0008,
        HESTIA_NOT_INITIALIZED 	    = 0x0010,
        ANUBIS_NOT_INITIALIZED 	    = 0x0020,
        SAVEGAME_NOT_INITIALIZED	= 0x0040,
        OF_NOT_INITIALIZED          = 0x0080,
        IGB_NOT_INITIALIZED         = 0x0100,
        IGP_NOT_INITIALIZED         = 0x0200,
        CHAT_NOT_INITIALIZED        = 0x0400,
        CELIB_NOT_INITIALIZED       = 0x0800,
        POPUPS_NOT_INITIALIZED      = 0x1000,
        ADS_NOT_INITIALIZED         = 0x2000,
        GAMEOPTIONS_NOT_INITIALIZED = 0x4000,
        CREATED                     = 0x7ffe,
        INITIAL                     = 0x7fff
    };
    public enum ResponseValue : int
    {
        SUCCESS = 0,
        BRIDGE_NOT_CREATED,
        BRIDGE_ALREADY_CREATED,
        CALLBACK_IS_NULL,
        CALLBACK_SAVED,
        BAD_PARAMETER
    };
    public enum SNS : int
    {
        Undefined = 0,
        Facebook = 1,
        GameCenter = 2,
        GameAPI = 3,
        MicrosoftGraph = 4,
        AppleSignIn = 5
    }
    public enum LinkCredentialFlow
    {
        NO_LINK,
        SINGLE_DEVICE,
        MULTIPLE_DEVICES,
    }

    public enum LeaderboardType
    {
        TOP = 1,
        AROUNDME = 2,
        FRIENDS = 3,
        LOCATION = 4,
    }
}

// Repeats of the atlas enums above, which callers name (atlas.SNS, atlas.LeaderboardType); each is
// built once, from namespace atlas.
#if ATLAS_ENUM_REPEATS
public enum LinkCredentialFlow
{
    NO_LINK,
    SINGLE_DEVICE,
    MULTIPLE_DEVICES,
}
#endif

namespace Ixtarex.Atlas
{
    using Ixtarex.Util;
    using Ixtarex.Engine;

#if ATLAS_ENUM_REPEATS
    public enum LeaderboardType
    {
        TOP = 1,
        AROUNDME = 2,
        FRIENDS = 3,
        LOCATION = 4,
    }
    
    public enum LinkCredentialFlow
    {
        NO_LINK,
        SINGLE_DEVICE,
        MULTIPLE_DEVICES,
    }
#endif


    internal static class NativeAtlas
    {
        public const string DllName = "NativeAtlas";
    }

#if ATLAS_ENUM_REPEATS
    public enum SNS : int
    {
        Undefined = 0,
        Facebook = 1,
        GameCenter = 2,
        GameAPI = 3,
        MicrosoftGraph = 4,
        AppleSignIn = 5
    }
#endif

    public class NativeAtlasDll
    {
        
    }

    [DependsOf(typeof(PerformanceOptionSystem))]
    [DependsOn(typeof(GameDefinitionSystem))]
    [DependsOn(typeof(AssetBuilder))]
    [DependsOn(typeof(FileSystemManager))]
    public class AtlasSystem : ISystem
    {
        public string m_creationSettings;
        private bool isCreated;
        private bool isProviderCreated;
        private AtlasPerformanceProvider _performanceProvider = new AtlasPerformanceProvider();
        private Queue<Action> m_funcsQueue = new Queue<Action>();

        public AtlasPerformanceProvider GameOptionsProvider
        {
            get { return _performanceProvider; }
            // Assignments are ignored; the provider is fixed for the lifetime of the system.
            set { }
        }

        /// <summary>
        /// Subscribes to application events, picks the per-platform settings file, creates the
        /// library from it and then starts the performance provider; platforms other than Android,
        /// iOS and UWP use the iOS settings.
        /// </summary>
        void ISystem.OnCreate()
        {
            GameApplication.Instance.WorldAdded -= OnWorldAdded;
            GameApplication.Instance.WorldRemoved -= OnWorldRemoved;
            GameApplication.Instance.AppResumed -= Resume;
            GameApplication.Instance.AppMinimized -= Pause;
            GameApplication.Instance.WorldAdded += OnWorldAdded;
            GameApplication.Instance.WorldRemoved += OnWorldRemoved;
            GameApplication.Instance.AppResumed += Resume;
            GameApplication.Instance.AppMinimized += Pause;

            switch (PlatformInfo.CurrentPlatform)
            {
                case PlatformInfo.PlatformType.Android:
                    m_creationSettings = "Config/AtlasSettings_Android.json";
                    break;
                case PlatformInfo.PlatformType.iOS:
                    m_creationSettings = "Config/AtlasSettings_iOS.json";
                    break;
                case PlatformInfo.PlatformType.UWP:
                    m_creationSettings = "Config/AtlasSettings_UWP.json";
                    break;
                default:
                    m_creationSettings = "Config/AtlasSettings_iOS.json";
                    break;
            }

            TalrolinStream.Exists(m_creationSettings);
            atlas.Bridge.SetApplicationDataPath(GameApplication.Instance.DataPath);

            // A missing or unnamed settings file yields an empty byte array, so the library is
            // created from an empty JSON string rather than skipped.
            byte[] settingsData = !string.IsNullOrEmpty(m_creationSettings) && TalrolinStream.Exists(m_creationSettings)
                ? AssetStream.ReadAllBytes(m_creationSettings, false)
                : new byte[0];

            // The streaming asset callback is registered before creation.
            atlas.Bridge.RegisterReadStreamingAssetCallback(new atlas.Bridge.Atlas_ReadStreamingAssetCallback(atlas.Bridge.ReadStreamingAsset));
            atlas.Bridge.CreateFromJson(Encoding.UTF8.GetString(settingsData));
            isCreated = true;

            if (!isProviderCreated)
            {
                _performanceProvider.OnCreate();
                isProviderCreated = true;
            }
        }

        private void OnWorldAdded(object sender, ItemEventArgs<World> e)
        {
            e.Item.PlayModeChanged += OnPlayModeChanged;
        }

        private void OnWorldRemoved(object sender, ItemEventArgs<World> e)
        {
            e.Item.PlayModeChanged -= OnPlayModeChanged;
        }

        /// <summary>
        /// Only the current world's play mode drives creation and destruction; events from other
        /// worlds are ignored.
        /// </summary>
        private void OnPlayModeChanged(object sender, PlayModeChangedEventArgs e)
        {
            if (!sender.Equals(GameApplication.Instance.World))
                return;

            switch (e.PlayMode)
            {
                case PlayMode.Playing:
                    // Creating again replaces the application event subscriptions and keeps the
                    // single performance provider registration.
                    if (!isCreated)
                        ((ISystem)this).OnCreate();
                    break;
                case PlayMode.Stopped:
                    // Stopping out of a reload keeps the library alive, so a reload does not
                    // destroy and recreate it.
                    if (e.PreviousPlayMode != PlayMode.Loading && isCreated)
                    {
                        atlas.Bridge.Destroy();
                        isCreated = false;
                    }
                    break;
            }
        }

        public void TriggerCreation()
        {
            if (!isCreated)
                ((ISystem)this).OnCreate();
        }

        public World World { get; set; }

        /// <summary>
        /// Destroy is called whether or not the library is still created.
        /// </summary>
        void ISystem.OnDestroy()
        {
            atlas.Bridge.Destroy();
            _performanceProvider.OnDestroy();
            isProviderCreated = false;
        }

        /// <summary>
        /// While playing, an uncreated library is created here, and queued work and the library
        /// update start on the following frame.
        /// </summary>
        void ISystem.OnUpdate(double dt)
        {
            switch (GameApplication.Instance.World.PlayMode)
            {
                case PlayMode.Playing:
                    if (isCreated)
                    {
                        // Actions run in the order they were scheduled, and only while playing
                        // with the library created; otherwise they stay queued.
                        while (m_funcsQueue.Count > 0)
                            m_funcsQueue.Dequeue().Invoke();

                        // Elapsed seconds become whole milliseconds, truncated: dt 0.0166 gives
                        // 16.
                        atlas.Bridge.Update((uint)(dt * 1000d));
                    }
                    else
                    {
                        ((ISystem)this).OnCreate();
                    }
                    break;
            }

            _performanceProvider.OnUpdate(dt);
        }

        public void Pause()
        {
            atlas.Bridge.Pause();
        }

        public void Resume()
        {
            atlas.Bridge.Resume();
        }

        /// <summary>
        /// Work runs later on the update loop, not on the caller's thread or immediately.
        /// </summary>
        public void Schedule(Action f)
        {
            m_funcsQueue.Enqueue(f);
        }

        public bool IsCreated()
        {
            return isCreated;
        }
    }
}
