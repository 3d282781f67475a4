using DiagnosticManager = Ixtarex.Engine.Diagnostic.Diagnostic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Xml.Linq;
using Ixtarex.Aspects;
using Ixtarex.Collections;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;
using MonoTouch;

using ThreadPool = Ixtarex.Util.ThreadPool;
using EngineOnline.Engine;

namespace Ixtarex.Engine
{
    public class GameApplication : IDisposable, INativeReference
    {
        public static LoadingTracker sLoadingTracker = new LoadingTracker();

        public static int ThreadPoolSize { get; set; } = 8;

        private World world;
        private static ThreadPool loadingThreadPool;
        private double totalTime;
        private double time;
        private bool? supportsDataChanged;
        private volatile bool interrupted;
        private bool suspendUpdateInBackground;
        private bool addingSystems;
        [TemplateIgnoreAttribute(true)]
        private IntPtr self;
        private bool disposed;
        private bool autoDestroy = true;

        private List<Type> systemsToAdd = new List<Type>();
        private List<Type> systemsToCreate = new List<Type>();
        private List<Type> systemsToRemove = new List<Type>();
        private List<ISystem> systems = new List<ISystem>();
        private Dictionary<Type, ISystem> systemMap = new Dictionary<Type, ISystem>();
        private List<(Type, Type)> dependencyEdges = new List<(Type, Type)>();

        public class Arguments
        {
            public Arguments() { }

            public string Level;
            public string ReplayFile;
            public string Credential;
            public string Password;
            public string DeviceId;
            public string SuperCredential;
            public string SuperPassword;
            public string ClientId;
            public string DataCenter;
            public string Country;
            public string SetupFile;
            public string BotHostName;
            public string InvalidRPCCommand;
            public string LogCategoryFilter;
            public bool LogElkEnabled;
            public bool LogElkToFile;
            public bool LogElkDontUsePrefix;
            public string GameAssembliesFile;
            public bool Server;
            public string Slot;
            public string Revision;
            public string ServerType;
            public bool Headless;
            public bool Watchdog;
            public bool AutoMake;
            public bool ListFileOpen;
            public ClientComponent.ClientMode ClientMode;
            public ClientComponent.ClientMode GSClientMode;
            public bool Tunneling;
            public string RemoteIp;
            public string GSRemoteIp;
            public bool AutomatedTests;
            public int? AutomatedTestsPort;
            public bool MemoryMonitor;
            public bool AllowP2P;
            public bool DisableLogFileMemberLine;
            public string EnvironmentSwitcherUrl;
            public int? Port;
            public int? GSPort;
            public string Automatcher;
            public string UnixDomainSocketPath;
            public bool Offline;
            public bool DemoMode;
            public string[] Args;
            public bool SimulateAnubisSlots;
            public bool StartTalrolinProfiler;
            public bool NoXtra;
            public string Features;
            public bool PerformIapCheck;
            public bool EnableFileListing;
            public string DataPaths;
            public bool DisableTimeout;
            public bool CompileAssemblies;

            public static Arguments FromString(string arguments)
            {
                return ApplicationArguments.Parse<Arguments>(arguments);
            }

            public string Path => Args.Any() ? Args[0] : null;
        }

        public class DataChangedEventArgs : EventArgs
        {
            public DataChangedEventArgs(string filePath)
            {
                FilePath = filePath;
            }

            public string FilePath
            {
                get;
                private set;
            }
        }

        private class AutoReleasePool : IDisposable
        {
            private readonly IntPtr Handle;
            private readonly int ThreadId;

            public AutoReleasePool()
            {
                Handle = CreateAutoReleasePool();
                ThreadId = Thread.CurrentThread.ManagedThreadId;
            }

            public void Dispose()
            {
                if (ThreadId == Thread.CurrentThread.ManagedThreadId)
                {
                    ReleaseAutoReleasePool(Handle);
                }
            }
        }


        public static GameApplication Instance { get; private set; }
        public World World
        {
            get
            {
                if (world == null)
                {
                    if (Worlds.Count <= 0)
                        return null;
                    return Worlds[0];
                }
                return world;
            }
            set
            {
                if (world != value)
                {
                    if (world != null)
                    {
                        world.PlayModeChanged -= World_PlayModeChanged;
                        ActiveWorld = IntPtr.Zero;
                    }
                    world = value;

                    if (world != null)
                    {
                        ActiveWorld = ((INativeReference)world).Self;
                        world.PlayModeChanged += World_PlayModeChanged;
                        SetPlayMode_private(world.PlayMode);
                        UpdateFramerateLimit();
                    }
                }
            }
        }
        public ObservableList<World> Worlds = new ObservableList<World>();

        public World GameDefinitionWorld => GetSystem<GameDefinitionSystem>().GameDefinitionWorld;
        public GameObject GameDefinition => GetSystem<GameDefinitionSystem>().GameDefinition;
        public GameObject Settings => GetSystem<GameDefinitionSystem>().Settings;
        public string RootPath => GetSystem<FileSystemManager>().RootPath;
        public string DataPath => GetSystem<FileSystemManager>().DataPath;
        public string RootPathLeaf => GetSystem<FileSystemManager>().RootPathLeaf;
        public Thread GameApplicationThread { get; }

        internal static ThreadPool LoadingThreadPool
        {
            get
            {
                ThreadPool v = loadingThreadPool;
                if (v == null)
                {
                    if (systemsCreated)
                    {
                        v = new ThreadPool(ThreadPoolSize, LoadingThreadPoolInitialization_private, LoadingThreadPoolTermination_private);
                    }
                    else
                    {
                        v = new ThreadPool();
                    }
                    loadingThreadPool = v;
                }
                return v;
            }
        }
        public GameSynchronizationContext Context { get; } = new GameSynchronizationContext();

        private string CrashesLogDir { get; set; } = "Crashes";
        private IndexedMulticastDelegate<DataChangedDelegate> dataChanged = new IndexedMulticastDelegate<DataChangedDelegate>();
        private List<string> fileChangesToIgnore = new List<string>();
        public Arguments Args { get; private set; }
        [Obsolete]
        public string GameName => GetSystem<GameDefinitionSystem>().GameName;
        [Obsolete]
        public string GameProfileSelector => GetSystem<GameDefinitionSystem>().GameProfileSelector;

        public ReachabilityStatus GetReachabilityStatus()
        {
            return (ReachabilityStatus)GetReachabilityStatus_private();
        }

        public static string GetRelativeToDataPath(string absolutePath)
        {
            return Instance.GetSystem<FileSystemManager>().GetRelativeToDataPath(absolutePath);
        }

        public static string GetAbsolutePath(string relativeToDataPath)
        {
            return Instance.GetSystem<FileSystemManager>().GetAbsolutePath(relativeToDataPath);
        }

        public static GameApplication Create(Arguments arguments)
        {
            return new GameApplication(arguments);
        }

        public static void Destroy()
        {
            if (Instance != null)
            {
                Instance.Dispose();
                Instance = null;
            }
        }

        private void GameApplication_Disposing()
        {
            StopRenderThread();
            World[] existingWorlds = Worlds.ToArray();
            Worlds.Clear();
            foreach (World existingWorld in existingWorlds)
            {
                existingWorld.Dispose();
            }
            loadingThreadPool?.Dispose();
            loadingThreadPool = null;
            Context.Dispose();
            GameLog.RemoveLoggers();
            Destroy_private();
            systemsCreated = false;
            DestroySystems();
        }

        public string Facebook { get; internal set; } = "";
        public string GameApi { get; internal set; } = "";
        public string GameCenter { get; internal set; } = "";
        public string GameCircle { get; internal set; } = "";
        public string Msn { get; internal set; } = "";
        public string GLLive { get; internal set; } = "";

        public GameSynchronizationContext RenderContext { get; } = new GameSynchronizationContext();
        private static bool systemsCreated = false;

        private static Logger.LogFunction NativeLogDelegate = new Logger.LogFunction(NativeLog);

        [MonoPInvokeCallback(typeof(Logger.LogFunction))]
        static void NativeLog(Logger.LogLevel logLevel, string category, string log)
        {
            LogLevel level = LogLevel.Info;
            switch (logLevel)
            {
                case Logger.LogLevel.Fatal:
                    level = LogLevel.Fatal;
                    break;
                case Logger.LogLevel.Error:
                    level = LogLevel.Error;
                    break;
                case Logger.LogLevel.Warning:
                    level = LogLevel.Warning;
                    break;
                case Logger.LogLevel.Debug:
                    level = LogLevel.Debug;
                    break;
            }
            Log.AddEntry(level, log, category);
        }

        private GameApplication(Arguments arguments)
        {
            DiagnosticManager.InitDiagnotic();
            sLoadingTracker.AddScope("FirstLoading", DateTime.Now - Process.GetCurrentProcess().StartTime, true);
            sLoadingTracker.AddScope("ProcessStart", DateTime.Now - Process.GetCurrentProcess().StartTime, true);
            sLoadingTracker.PushScope("GameApplication", true);
            bool startTalrolinProfiler = arguments.StartTalrolinProfiler;
            MoreEnvironment.EnableStackTrace = MainLoop.IsEditor;
            Log.StackTraceProvider = MoreEnvironment.StackTraceProvider;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            SynchronizationContext.SetSynchronizationContext(Context);
            GameApplicationThread = Thread.CurrentThread;

            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

            // redirect native log to managed log
            Logger.SetLogFunction(NativeLogDelegate);

            Args = arguments;

            totalTime = 0.0;

            Ixtarex.Log.DisableLogFileMemberLine = Args.DisableLogFileMemberLine;

            GameLog.AddLoggers();

            ConstructNative(
                    _UpdateWorldsDelegate,
                    _AppMinimizedDelegate,
                    _OnAppResumedDelegate,
                    _OnAppFocusLostDelegate,
                    _OnAppFocusGainedDelegate,
                    _OnAppWillCreateSurfacetDelegate,
                    _OnAppSurfaceCreatedDelegate
                    );
            Instance = this;
            DataChanged += GameApplication_DataChanged;

            HashSumExtension.RegisterAll();

            if (Args.DisableTimeout)
            {
                AsyncTimeout.TimeoutEnabled = false;
            }

            CreateSystems();

            systemsCreated = true;

            if (loadingThreadPool != null)
            {
                loadingThreadPool.Start(ThreadPoolSize, LoadingThreadPoolInitialization_private, LoadingThreadPoolTermination_private);
            }

            GetSystem<FileSystemManager>().SetUseObfuscatedFileSystem(GameDefinition.GetComponent<GameDefinitionComponent>().UseObfuscatedFileSystem);

            GetSystem<GraphicsSystem>().ShowSplashScreen(GameDefinition.GetComponent<GameDefinitionComponent>().SplashScreenFilename);

            Worlds.ItemAdded += Worlds_ItemAdded;
            Worlds.ItemRemoved += Worlds_ItemRemoved;
            sLoadingTracker.PushScope("InitWorld", false);
            Worlds.Add(new World(arguments.Headless, true, arguments.Server));
            World = Worlds[0];
            sLoadingTracker.PopScope("InitWorld");

            Disposing += GameApplication_Disposing;

            if (MainLoop.IsStandalone && !arguments.Server)
            {
                string levelName = null;

                if (!string.IsNullOrEmpty(arguments.Level))
                {
                    levelName = arguments.Level;
                }
                else if (GameDefinition != null)
                {
                    LevelsComponent levels = GameDefinition.GetComponent<LevelsComponent>();

                    if (levels != null && levels.Levels != null && levels.Levels.Any())
                    {
                        levelName = levels.Levels.FirstOrDefault();
                    }
                }

                var levelArgs = new LevelArguments();

                if (!string.IsNullOrEmpty(levelName))
                {
                    levelArgs = LevelArguments.FromFile(levelName);
                }

                World.LoadLevel(levelArgs);
            }

            AppPreferences.LoadPreferences();
            loadingThreadPool?.Dispose();
            loadingThreadPool = new ThreadPool(ThreadPoolSize);
            GetSystem<TemplateSystem>().SetThreadPool(loadingThreadPool);
            sLoadingTracker.PopScope("GameApplication");

        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Fatal("UnhandledException", exception: (Exception)e.ExceptionObject);

            if (EnableCrashesLog)
            {
                if ((PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS) || (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.tvOS) || (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.macOS))
                {
                    DateTime dateTime = DateTime.Now;
                    string logFilename = String.Format("{0}_{1}_{2}_{3}_{4}_{5}.txt",
                        dateTime.Year, dateTime.Month, dateTime.Day,
                        dateTime.Hour, dateTime.Minute, dateTime.Second);
                    DirectoryInfo infoDir = Directory.CreateDirectory(Path.Combine(PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS ? TalrolinStream.SavePath : TalrolinStream.CachePath, CrashesLogDir));
                    TalrolinStream logStream;
                    if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS)
                    {
                        logStream = SaveStream.OpenWrite(Path.Combine(CrashesLogDir, logFilename));
                    }
                    else
                    {
                        logStream = CacheStream.OpenWrite(Path.Combine(CrashesLogDir, logFilename));
                    }

                    if (logStream.IsOpen && logStream.CanWrite)
                    {
                        using (TalrolinStream logStreamFiltered = logStream)
                        {
                            logStreamFiltered.Write("Unhandled Exception: " + ((Exception)e.ExceptionObject).Message + "\n");
                            logStreamFiltered.Write(((Exception)e.ExceptionObject).StackTrace);
                        }
                    }
                }
            }

            if ((PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS) || (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.tvOS) || (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.macOS))
            {
                // Show Xamarin Error Popup
#pragma warning disable CS0618
                var resolver = new XamarinAppleStackTraceHandler();
                resolver.AbortWithAppleCrashReport(e.ExceptionObject as Exception);
#pragma warning restore CS0618
            }
        }

        public bool EnableCrashesLog { get; set; }

        private void World_PlayModeChanged(object sender, PlayModeChangedEventArgs e)
        {
            SetPlayMode_private(e.PlayMode);
            UpdateFramerateLimit();
        }

        private void UpdateFramerateLimit()
        {
            var component = GameDefinition.GetComponent<GameDefinitionComponent>();

            if (component != null)
            {
                if (World.Headless)
                {
                    FramerateLimit = component.HeadlessFramerateLimit;
                    return;
                }

                switch (World.PlayMode)
                {
                    case PlayMode.Loading:
                        FramerateLimit = component.LoadingFramerateLimit;
                        return;
                    default:
                        if (MainLoop.IsEditor)
                        {
                            FramerateLimit = component.EditorFramerateLimit;
                        }
                        else
                        {
                            FramerateLimit = component.FramerateLimit;
                        }
                        break;
                }
            }
        }

        public event ItemEventHandler<World> WorldAdded;
        public event ItemEventHandler<World> WorldRemoved;
        private void Worlds_ItemAdded(IndexedListItemArgs<World> e)
        {
            WorldAdded?.Invoke(this, new ItemEventArgs<World>(e.Item));
        }
        private void Worlds_ItemRemoved(IndexedListItemArgs<World> e)
        {
            WorldRemoved?.Invoke(this, new ItemEventArgs<World>(e.Item));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool UpdateWorldsFunction(double frameTime, double dt);
        [MonoPInvokeCallback(typeof(UpdateWorldsFunction))]
        static bool _UpdateWorlds(double frameTime, double dt)
        {
            return Instance.UpdateWorlds(frameTime, dt);
        }

        static UpdateWorldsFunction _UpdateWorldsDelegate = new UpdateWorldsFunction(_UpdateWorlds);
        static AppMinimizedFunction _AppMinimizedDelegate = new AppMinimizedFunction(_OnAppMinimized);
        static AppResumedFunction _OnAppResumedDelegate = new AppResumedFunction(_OnAppResumed);
        static AppFocusLostFunction _OnAppFocusLostDelegate = new AppFocusLostFunction(_OnAppFocusLost);
        static AppFocusGainedFunction _OnAppFocusGainedDelegate = new AppFocusGainedFunction(_OnAppFocusGained);
        static AppWillCreateSurfaceFunction _OnAppWillCreateSurfacetDelegate = new AppWillCreateSurfaceFunction(_OnAppWillCreateSurface);
        static AppSurfaceCreatedFunction _OnAppSurfaceCreatedDelegate = new AppSurfaceCreatedFunction(_OnAppSurfaceCreated);

        private bool UpdateWorlds(double frameTime, double dt)
        {
            bool success = false;

#if !TALROLIN_DBG && !TALROLIN_QA
            try
            {
                success = UpdateWorldsUnhandled(frameTime, dt);
            }
            catch (Exception e)
            when (e.CanHandleException())
            {
            }
#else
            success = UpdateWorldsUnhandled(frameTime, dt);
#endif

            return success;
        }

        private bool UpdateWorldsUnhandled(double frameTime, double dt)
        {
            var worlds = Worlds.ToList();

            UpdateSystems(dt);

            if (suspendUpdateInBackground)
                return true;

            time = dt;
            totalTime += time;

            Context.ExecuteItems();

            foreach (var world in worlds)
            {
                if (world.Disposed)
                    continue;

                world.Update(dt);
                if (RenderThreadEnabled)
                {
                    world.SynchronizeTransformations();
                }
            }

            Render(frameTime);

            return true;
        }

        public Time ApplicationTime => Time.FromSeconds((float)totalTime);
        public Time ApplicationDeltaTime => Time.FromSeconds((float)time);

        // In .Net an "event" is multicast, where C-Style callbacks are not
        // In order to be compatible with native side, use Add/Remove directly on the multicast delegate rather than a C# "event"
        public event DataChangedDelegate DataChanged
        {
            add
            {
                if (SupportsDataChanged)
                {
                    dataChanged.Add(value);
                }
            }

            remove
            {
                if (SupportsDataChanged)
                {
                    dataChanged.Remove(value);
                }
            }
        }

        public bool SupportsDataChanged
        {
            get
            {
                if (!supportsDataChanged.HasValue)
                {
                    supportsDataChanged = MainLoop.IsAutoMake();
                }
                return (bool)supportsDataChanged;
            }
        }

        public delegate void DataChangedDelegate(object sender, DataChangedEventArgs e);

        public void OnDataChanged(string filePath)
        {
            if (fileChangesToIgnore.Contains(filePath))
            {
                fileChangesToIgnore.Remove(filePath);
                return;
            }

#if !TALROLIN_DBG && !TALROLIN_QA
            try
            {
#endif
            DataChangedEventArgs eventArgs = new DataChangedEventArgs(filePath);
            foreach (var handler in dataChanged)
            {
                handler(this, eventArgs);
            }
#if !TALROLIN_DBG && !TALROLIN_QA
            }
            catch (Exception ex)
            when (ex.CanHandleException())
            {
            }
#endif
        }

        private void GameApplication_DataChanged(object sender, DataChangedEventArgs e)
        {
            Texture.OnDataChanged(e.FilePath);
        }

        public void IgnoreFileChangeOnce(string filePath)
        {
            fileChangesToIgnore.Add(filePath);
        }

        public bool Interrupted
        {
            get
            {
                return interrupted;
            }
            set
            {
                interrupted = value;
            }
        }

        public event Action AppMinimized;
        public delegate void AppMinimizedFunction();
        [MonoPInvokeCallback(typeof(AppMinimizedFunction))]
        static void _OnAppMinimized()
        {
            Instance?.OnAppMinimized();
        }
        protected void OnAppMinimized()
        {
            Interrupted = true;
            AppMinimized?.Invoke();

            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
                suspendUpdateInBackground = true;
        }

        public event Action AppResumed;
        public delegate void AppResumedFunction();
        [MonoPInvokeCallback(typeof(AppResumedFunction))]
        static void _OnAppResumed()
        {
            Instance?.OnAppResumed();
        }
        protected void OnAppResumed()
        {
            Interrupted = false;
            AppResumed?.Invoke();

            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
                suspendUpdateInBackground = false;
        }

        public event Action AppFocusLost;
        public delegate void AppFocusLostFunction();
        [MonoPInvokeCallback(typeof(AppFocusLostFunction))]
        static void _OnAppFocusLost()
        {
            Instance?.OnAppFocusLost();
        }
        protected void OnAppFocusLost()
        {
            AppFocusLost?.Invoke();
        }

        public event Action AppFocusGained;
        public delegate void AppFocusGainedFunction();
        [MonoPInvokeCallback(typeof(AppFocusGainedFunction))]
        static void _OnAppFocusGained()
        {
            Instance?.OnAppFocusGained();
        }
        protected void OnAppFocusGained()
        {
            AppFocusGained?.Invoke();
        }

        public event Action AppWillCreateSurface;
        public delegate void AppWillCreateSurfaceFunction();
        [MonoPInvokeCallback(typeof(AppFocusLostFunction))]
        static void _OnAppWillCreateSurface()
        {
            Instance?.OnAppWillCreateSurface();
        }
        protected void OnAppWillCreateSurface()
        {
            AppWillCreateSurface?.Invoke();
        }

        public event Action AppSurfaceCreated;
        public delegate void AppSurfaceCreatedFunction();
        [MonoPInvokeCallback(typeof(AppFocusLostFunction))]
        static void _OnAppSurfaceCreated()
        {
            Instance?.OnAppSurfaceCreated();
        }
        protected void OnAppSurfaceCreated()
        {
            AppSurfaceCreated?.Invoke();
        }

        public delegate void SignalTaskFunction();

        private event Action nativeTaskAdded;
        public event Action NativeTaskAdded
        {
            add
            {
                nativeTaskAdded += value;

                if (nativeTaskAdded != null)
                {
                    SetSignalTask_private(_SignalTaskDelegate);
                }
            }
            remove
            {
                nativeTaskAdded -= value;

                if (nativeTaskAdded == null)
                {
                    SetSignalTask_private(null);
                }
            }
        }

        [MonoPInvokeCallback(typeof(AppFocusGainedFunction))]
        static void _SignalTask()
        {
            Instance?.SignalTask();
        }

        void SignalTask()
        {
            nativeTaskAdded?.Invoke();
        }

        static SignalTaskFunction _SignalTaskDelegate = new SignalTaskFunction(_SignalTask);


        public GameDefinitionComponent Defs
        {
            get
            {
                if (defs == null)
                {
                    defs = GameDefinition?.GetComponent<GameDefinitionComponent>();
                }
                return defs;
            }
        }

        public string AndroidHDIDFV => PlatformInfo.GetHDIDFV();
        public string AndroidUDID => PlatformInfo.GetAndroidID();
        public string AndroidUID => PlatformInfo.GetSerial();
        public string BundleId => Defs?.BundleId ?? "";
        public string ClientId => Defs?.ClientID ?? "";
        public string DlcSlot => Defs?.DlcSlot ?? "";
        public Culture Culture => World.GetLocalization()?.Culture ?? World.GetLocalizationFormatter().DefaultCulture;
        public string Device => PlatformInfo.DeviceModel;
        public string ExpandedLanguageCode => World.GetLocalization()?.Language?.ExpandedLanguageCode ?? World.GetLocalizationFormatter().DefaultLanguage.ExpandedLanguageCode;
        public string Firmware => PlatformInfo.Firmware;
        public string Game => Defs?.GameCode ?? "";
        public string GameCode => Defs?.GameCode ?? "";
        public string GGI => Defs?.ClientID_GGI ?? "";

        public string TalrolinInfo => PlatformInfo.AllTalrolinInfo;
        public string Idfa => PlatformInfo.Idfa;
        public bool IdfaOptout => PlatformInfo.IdfaOptout;
        public string Idfv => PlatformInfo.Idfv;
        public string InstallDate
        {
            get
            {
                string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                LocalStorageComponent localStorage = World.GetLocalStorage();
                if (localStorage == null)
                {
                    return date;
                }

                if(localStorage.HasMember("installDate"))
                {
                    return localStorage.Get<string>("installDate");
                }

                localStorage.Set("installDate", date);
                localStorage.Save();
                return date;
            }
        }
        public string LanguageCode => World.GetLocalization()?.Language?.LanguageCode ?? World.GetLocalizationFormatter().DefaultLanguage.LanguageCode;
        public int LanguageIndex => World.GetLocalization()?.Language?.LanguageIndex ?? World.GetLocalizationFormatter().DefaultLanguage.LanguageIndex;
        public string MacAddress => PlatformInfo.MacAddress;
        public string OfflineLaunches => World.GetLocalStorage()?.Get("hitOfflineDateS", "") ?? "";
        public string Operator => PlatformInfo.Operator;
        public string Pid => Defs?.ClientID_PID ?? "";
        public string Revision => Defs?.Revision ?? "";
        public string Version => Defs?.Version ?? "";

        private GameDefinitionComponent defs;

        private GitVersion engineVersion;
        public GitVersion EngineVersion
        {
            get
            {
                if (engineVersion == null)
                {
                    try
                    {
                        engineVersion = new GitVersion(AssetStream.ReadAllText("EngineVersion.json", false));
                    }
                    catch (Exception)
                    {
                        engineVersion = new GitVersion("{}");
                    }
                }
                return engineVersion;
            }
        }

        public void RemoveUnusedGlitchResources(GlitchRemoveUnusedFilter filter)
        {
            RenderContext.Run(() => RemoveUnusedGlitchResources_private((uint)filter), SynchronizationContextRunOption.Send);
        }

        public void CommitRenderWarmup()
        {
            RenderContext.Run(() => { GetSystem<GraphicsSystem>().CommitRenderWarmup(); }, SynchronizationContextRunOption.Post);
        }

        public int SkipRenderFrames { get; set; }

        private RenderThreadMode renderThreadMode = MainLoop.IsEditor ? RenderThreadMode.None : RenderThreadMode.Full;

        public RenderThreadMode RenderThreadMode
        {
            get
            {
                if (!RenderThreadEnabled)
                {
                    return RenderThreadMode.None;
                }
                return renderThreadMode;
            }
            set
            {
                renderThreadMode = MainLoop.IsRenderThreadDisabled ? RenderThreadMode.None : value;
            }
        }

        RenderThreadMode currentRenderThreadMode;
        RenderThread renderThread;
        ManualResetEventSlim renderSignal;
        AutoReleasePool autoReleasePool;

        private void StopRenderThread()
        {
            if (renderThread != null)
            {
                renderThread.Dispose();
                renderThread = null;
                if (renderSignal != null)
                {
                    renderSignal.Dispose();
                    renderSignal = null;
                }
                if (renderTask != null && renderTask.IsFaulted)
                {
                    throw renderTask.Exception;
                }
                renderTask = null;
            }
        }

        private void ApplyRenderThreadMode()
        {
            if (RenderThreadMode != RenderThreadMode.None && renderThread == null)
            {
                renderThread = new RenderThread(RenderContext);
                renderSignal = new ManualResetEventSlim(true);
            }
            else if (RenderThreadMode == RenderThreadMode.None && renderThread != null)
            {
                StopRenderThread();
            }
            currentRenderThreadMode = RenderThreadMode;
        }

        private Task renderTask;

        private void Render(double frameTime)
        {
            ApplyRenderThreadMode();

            bool noRendering = SkipRenderFrames > 0 ||
                MainLoop.GetMode() == MainLoop.ModeType.FormsHostsNative;

            if (SkipRenderFrames > 0)
                SkipRenderFrames--;

            if (renderThread == null || !renderThread.IsAlive)
            {
                RenderContext.ExecuteItems();

                DrawDebug.SwapAndClear();
                BeginRenderFrame();
                if (!noRendering)
                {
                    World.Render();
                    SwapBuffers();
                }
                EndRenderFrame();

                renderSignal?.Set();
                LimitFramerate(frameTime);
                return;
            }

            {
                renderSignal.Wait();

                if (renderTask != null && renderTask.IsFaulted)
                {
                    throw renderTask.Exception;
                }

                DrawDebug.SwapAndClear();
                LimitFramerate(frameTime);
                renderSignal.Reset();

                RenderContext.Run(() =>
                {
                    if (autoReleasePool != null)
                    {
                        autoReleasePool.Dispose();
                        autoReleasePool = null;
                    }
                    autoReleasePool = new AutoReleasePool();
                    BeginRenderFrame();
                }, SynchronizationContextRunOption.Send);

                if (!noRendering)
                {
                    renderTask = World.RenderAsync();
                }

                bool skipCopy = noRendering;
                RenderContext.Run(() =>
                {
                    if (!skipCopy && !Instance.Interrupted)
                    {
                        SwapBuffers();
                    }
                    EndRenderFrame();
                    renderSignal?.Set();
                }, SynchronizationContextRunOption.Send);
            }

            if (currentRenderThreadMode == RenderThreadMode.Synchronous)
            {
                renderSignal?.Wait();
            }
        }

        private void CreateSystems()
        {
            AddSystem<Watchdog>();
            AddSystem<AssetBuilder>();
            AddSystem<FileSystemManager>();
            AddSystem<GlueSystem>();
            AddSystem<TrackingManager>();
            AddSystem<ComponentAssemblies>();
            AddSystem<GameDefinitionSystem>();
            AddSystem<GameOptionManager>();
            AddSystem<PerformanceOptionSystem>();
            AddSystem<GraphicsSystem>();
            AddSystem<ColladaManager>();
            AddSystem<TemplateSystem>();
            AddSystem<SequenceSystem>();
            AddSystem<InputManager>();
            AddSystem<MenuManager>();
            AddSystem<SystemLoader>();
            // Check dependencies and create systems
            CreatePendingSystems();
        }

        private void UpdateSystems(double dt)
        {
            CreatePendingSystems();
            DestroyPendingSystems();

            foreach (var system in systems)
            {
#if !TALROLIN_DBG && !TALROLIN_QA
                try
                {
#endif
                system.OnUpdate(dt);
#if !TALROLIN_DBG && !TALROLIN_QA
            }
            catch (Exception e)
            when (e.CanHandleException())
            {
            }
#endif
            }
        }

        internal void CreatePendingSystems()
        {
            if (addingSystems)
                return;

            if (systemsToAdd.Count > 0)
            {
                sLoadingTracker.PushScope("CreatePendingSystems", false);
                addingSystems = true;
                Stopwatch sw = new Stopwatch();
                List<ISystem> systemsCreatedThisTimeList = new List<ISystem>(systemsToAdd.Count);
                List<TimeSpan> durationConstructors = new List<TimeSpan>(systemsToAdd.Count);
                List<TimeSpan> durationCreate = new List<TimeSpan>(systemsToAdd.Count);
                List<Type> sortedConstructTypes = TopologicalSort(systemsToAdd, dependencyEdges);
                List<Type> sortedCreateOnceTypes = TopologicalSort(systemsToCreate, dependencyEdges);

                while (sortedConstructTypes.Any() || sortedCreateOnceTypes.Any())
                {
                    while (sortedConstructTypes.Any())
                    {
                        Type systemType = sortedConstructTypes.First();
                        sortedConstructTypes.Remove(systemType);
                        systemsToAdd.Remove(systemType);

                        sw.Restart();
                        ISystem systemInstance = null;
#if !TALROLIN_DBG && !TALROLIN_QA
                        try
                        {
#endif
                        systemInstance = (ISystem)SuperActivator.CreateInstance(systemType, Array.Empty<object>());
#if !TALROLIN_DBG && !TALROLIN_QA
                        }
                        catch (Exception e)
                        when (e.CanHandleException())
                        {
                            sortedCreateOnceTypes.Remove(systemType);
                        }
#endif

                        if (systemInstance != null)
                        {
                            if (systemInstance is INativeReference)
                            {
                                AddSystem_private(((INativeReference)systemInstance).Self);
                            }
                            systemsCreatedThisTimeList.Add(systemInstance);
                            systems.Add(systemInstance);
                            systemMap.Add(systemInstance.GetType(), systemInstance);
                            // ^^^ This has to be set up ASAP in case any system or component requires it during the next loop, which happens right after.
                        }

                        sw.Stop();

                        if (systemInstance != null)
                        {
                            durationConstructors.Add(sw.Elapsed);
                        }
                    }

                    while (sortedCreateOnceTypes.Any())
                    {
                        Type createSystemType = sortedCreateOnceTypes.First();
                        sortedCreateOnceTypes.Remove(createSystemType);
                        systemsToCreate.Remove(createSystemType);
                        int sentinel = systemsToAdd.Count;
                        ISystem createSystemInstance = systemMap[createSystemType];

                        sw.Restart();
#if !TALROLIN_DBG && !TALROLIN_QA
                        try
                        {
#endif
                        createSystemInstance.OnCreate();
#if !TALROLIN_DBG && !TALROLIN_QA
                        }
                        catch (Exception e)
                        when (e.CanHandleException())
                        {
                        }
#endif

                        sw.Stop();
                        durationCreate.Add(sw.Elapsed);

                        if (sentinel != systemsToAdd.Count)
                        {
                            sortedConstructTypes = TopologicalSort(systemsToAdd, dependencyEdges);
                            sortedCreateOnceTypes = TopologicalSort(systemsToCreate, dependencyEdges);
                            break;
                        }
                    }
                }

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("CreatePendingSystems:");
                for (int i = 0; i < durationConstructors.Count; ++i)
                {
                    int duration = (int)(durationConstructors[i].TotalMilliseconds + durationCreate[i].TotalMilliseconds);
                    sb.AppendLine($"   {systemsCreatedThisTimeList[i].GetType().Name}: {duration} ms");
                    sLoadingTracker.AddScope($"{systemsCreatedThisTimeList[i].GetType().Name}", new System.TimeSpan(0, 0, 0, 0, duration), false);
                }
                System.Diagnostics.Debug.WriteLine(sb.ToString());
                addingSystems = false;
                sLoadingTracker.PopScope("CreatePendingSystems");
            }
        }

        private void DestroyPendingSystems()
        {
            if (systemsToRemove.Count > 0)
            {
                var removedSystems = systemsToRemove.Select(x => systemMap[x]).ToArray().Reverse();
                systemsToRemove.Clear();

                removedSystems.ForEach(x =>
                {
#if !TALROLIN_DBG && !TALROLIN_QA
                    try
                    {
#endif
                    x.OnDestroy();
#if !TALROLIN_DBG && !TALROLIN_QA
                }
                catch (Exception e)
                when (e.CanHandleException())
                {
                }
#endif
                });
                foreach (var s in removedSystems)
                {
                    if (s is INativeReference)
                    {
                        RemoveSystem_private(((INativeReference)s).Self);
                    }

                    systems.Remove(s);
                    systemMap.Remove(s.GetType());
                }
                removedSystems.ForEach(x =>
                {
#if !TALROLIN_DBG && !TALROLIN_QA
                    try
                    {
#endif
                    (x as IDisposable)?.Dispose();
#if !TALROLIN_DBG && !TALROLIN_QA
                }
                catch (Exception e)
                when (e.CanHandleException())
                {
                }
#endif
                });
            }
        }

        private void DestroySystems()
        {
            systems.ForEach(x => systemsToRemove.Add(x.GetType()));
            DestroyPendingSystems();
        }

        public void AddSystem<T>() where T : ISystem
        {
            AddSystem(typeof(T));
        }

        public void AddSystem(Type type)
        {
            CacheDependencies(type);
            systemsToAdd.Add(type);
            systemsToCreate.Add(type);
        }

        public T GetSystem<T>() where T : ISystem
        {
            systemMap.TryGetValue(typeof(T), out ISystem result);
            return (T)result;
        }

        /// <summary>
        /// Whether the system is created or waiting to be.
        /// </summary>
        internal bool HasSystem(Type type) => systemMap.ContainsKey(type) || systemsToAdd.Contains(type);

        private void RemoveSystem<T>() where T : ISystem
        {
            systemsToRemove.Add(typeof(T));
        }

        private void CacheDependencies(Type t)
        {
            foreach (var attribute in t.GetCustomAttributes(typeof(DependsOnAttribute), true))
            {
                Type dependency = (attribute as DependsOnAttribute).Dependency;
                dependencyEdges.Add((dependency, t));
            }

            foreach (var attribute in t.GetCustomAttributes(typeof(DependsOfAttribute), true))
            {
                Type dependency = (attribute as DependsOfAttribute).Dependency;
                dependencyEdges.Add((dependency, t));
            }
        }

        private List<T> TopologicalSort<T>(List<T> objToSort, List<(T, T)> edges)
        {
            // Representing a map of type -> List<types which depend on that type being resolved>
            List<Tuple<T, List<T>>> incomingEdges = new List<Tuple<T, List<T>>>(objToSort.Count);
            foreach (var (dependant, dependency) in edges)
            {
                if (objToSort.Contains(dependant) && objToSort.Contains(dependency))
                {
                    // If the dependant is a valid type candidate - create/retrieve its entry and append the dependency to resolve.
                    Tuple<T, List<T>> dependantEntry = incomingEdges.FirstOrDefault(x => x.Item1.Equals(dependency));
                    if (dependantEntry == null)
                    {
                        dependantEntry = new Tuple<T, List<T>>(dependency, new List<T>());
                        incomingEdges.Add(dependantEntry);
                    }
                    dependantEntry.Item2.Add(dependant);
                }
            }

            List<T> sortedList = new List<T>(objToSort.Count);
            List<T> rootObjs = objToSort.Where(x => !incomingEdges.Any(y => y.Item1.Equals(x))).ToList();

            while (rootObjs.Count > 0)
            {
                T parentObj = rootObjs.First();
                rootObjs.RemoveAt(0);
                int index = rootObjs.Count;
                //there were other objects w/o parents, up to the root

                sortedList.Add(parentObj);
                foreach (var edge in incomingEdges)
                {
                    if (edge.Item2.Remove(parentObj) && edge.Item2.Count == 0)
                    {
                        rootObjs.Add(edge.Item1);
                    }
                }

                //discard the remaining nodes w/o parents
                for (int i = index; i < rootObjs.Count; ++i)
                {
                    incomingEdges.RemoveAll(x => x.Item1.Equals(rootObjs[i]));
                }
            }

            // Check for leftover edges
            if (incomingEdges.Count > 0)
            {
                throw new ArgumentException("Can't topological sort a cyclic graph");
            }

            return sortedList;
        }

        [TemplateIgnoreAttribute(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        protected event Action Disposing;

        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;

            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }
        void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                GameApplication_Destruct(self);
                self = IntPtr.Zero;
            }
        }
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Disposing?.Invoke();
                }
                CloseHandle();
                disposed = true;
            }
        }
        ~GameApplication()
        {
            Console.WriteLine("WARNING: Object of type GameApplication was not disposed");
        }

        [DllImport("nativeengine", EntryPoint = "GameApplication_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_Destruct(IntPtr self);
        [DllImport("nativeengine", EntryPoint = "GameApplication_SetDenormalFlushToZero", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_SetDenormalFlushToZero();
        public static void SetDenormalFlushToZero()
        {
            GameApplication_SetDenormalFlushToZero();
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GameApplication_Construct(UpdateWorldsFunction Update, AppMinimizedFunction appMinimizedFunction, AppResumedFunction appResumedFunction, AppFocusLostFunction appFocusLostFunction, AppFocusGainedFunction appFocusGainedFunction, AppWillCreateSurfaceFunction appWillCreateSurfaceFunction, AppSurfaceCreatedFunction appSurfaceCreatedFunction);
        protected virtual void ConstructNative(UpdateWorldsFunction Update, AppMinimizedFunction appMinimizedFunction, AppResumedFunction appResumedFunction, AppFocusLostFunction appFocusLostFunction, AppFocusGainedFunction appFocusGainedFunction, AppWillCreateSurfaceFunction appWillCreateSurfaceFunction, AppSurfaceCreatedFunction appSurfaceCreatedFunction)
        {
            InitSelf(GameApplication_Construct(Update, appMinimizedFunction, appResumedFunction, appFocusLostFunction, appFocusGainedFunction, appWillCreateSurfaceFunction, appSurfaceCreatedFunction), true);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_Destroy_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_Destroy_private(System.IntPtr self);
        protected void Destroy_private()
        {
            GameApplication_Destroy_private(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_IsNullDriver", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool GameApplication_IsNullDriver(System.IntPtr self);
        public bool IsNullDriver()
        {
            return GameApplication_IsNullDriver(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_SetPlayMode_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_SetPlayMode_private(System.IntPtr self, PlayMode value);
        protected void SetPlayMode_private(PlayMode value)
        {
            GameApplication_SetPlayMode_private(((INativeReference)this).Self, value);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_GetPlayMode", CallingConvention = CallingConvention.Cdecl)]
        private static extern PlayMode GameApplication_GetPlayMode(System.IntPtr self);
        public PlayMode GetPlayMode()
        {
            return GameApplication_GetPlayMode(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_SetFramerateLimit", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_SetFramerateLimit(System.IntPtr self, float value);
        [DllImport("nativeengine", EntryPoint = "GameApplication_GetFramerateLimit", CallingConvention = CallingConvention.Cdecl)]
        private static extern float GameApplication_GetFramerateLimit(System.IntPtr self);
        public float FramerateLimit
        {
            get
            {
                return GameApplication_GetFramerateLimit(((INativeReference)this).Self);
            }
            set
            {
                GameApplication_SetFramerateLimit(((INativeReference)this).Self, value);
            }
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_GetFrameCounter", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GameApplication_GetFrameCounter(System.IntPtr self);
        public int FrameCounter
        {
            get
            {
                return GameApplication_GetFrameCounter(((INativeReference)this).Self);
            }
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_SetSignalTask_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_SetSignalTask_private(System.IntPtr self, SignalTaskFunction callback);
        protected void SetSignalTask_private(SignalTaskFunction callback)
        {
            GameApplication_SetSignalTask_private(((INativeReference)this).Self, callback);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_GetCurrentPlatform", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr GameApplication_GetCurrentPlatform(System.IntPtr self);
        public string CurrentPlatform
        {
            get
            {
                System.IntPtr self = ((INativeReference)this).Self;
                String result;
                System.IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(null);
                result = resultPtr == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(resultPtr);
                result = (System.String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(GameApplication_GetCurrentPlatform(self));
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_RemoveUnusedGlitchResources_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_RemoveUnusedGlitchResources_private(System.IntPtr self, uint flags);
        protected void RemoveUnusedGlitchResources_private(uint flags)
        {
            GameApplication_RemoveUnusedGlitchResources_private(((INativeReference)this).Self, flags);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_ConsumeNativeTasks", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool GameApplication_ConsumeNativeTasks(System.IntPtr self, double time);
        public bool ConsumeNativeTasks(double time)
        {
            return GameApplication_ConsumeNativeTasks(((INativeReference)this).Self, time);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_ConsumeNativeTasks0", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool GameApplication_ConsumeNativeTasks0(System.IntPtr self);
        public bool ConsumeNativeTasks()
        {
            return GameApplication_ConsumeNativeTasks0(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_CanConsumeNativeTasks", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool GameApplication_CanConsumeNativeTasks(System.IntPtr self);
        public bool CanConsumeNativeTasks()
        {
            return GameApplication_CanConsumeNativeTasks(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_UpdateScreenCaptureGlobalParameter", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_UpdateScreenCaptureGlobalParameter(System.IntPtr self, System.IntPtr screenCaptureTextureHandle);
        public void UpdateScreenCaptureGlobalParameter(System.IntPtr screenCaptureTextureHandle)
        {
            GameApplication_UpdateScreenCaptureGlobalParameter(((INativeReference)this).Self, screenCaptureTextureHandle);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_GetPlatformId", CallingConvention = CallingConvention.Cdecl)]
        private static extern Ixtarex.Engine.PlatformId GameApplication_GetPlatformId(System.IntPtr self);
        public Ixtarex.Engine.PlatformId PlatformId
        {
            get
            {
                return GameApplication_GetPlatformId(((INativeReference)this).Self);
            }
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_SwapBuffers", CallingConvention = CallingConvention.Cdecl)]
        private static extern Ixtarex.Engine.FrameStats GameApplication_SwapBuffers(System.IntPtr self);
        public Ixtarex.Engine.FrameStats SwapBuffers()
        {
            return GameApplication_SwapBuffers(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_GrabGraphicsContext", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_GrabGraphicsContext(System.IntPtr self);
        public void GrabGraphicsContext()
        {
            GameApplication_GrabGraphicsContext(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_BeginRenderFrame", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_BeginRenderFrame(System.IntPtr self);
        public void BeginRenderFrame()
        {
            GameApplication_BeginRenderFrame(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_LimitFramerate", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_LimitFramerate(System.IntPtr self, double beginFrameTime);
        public void LimitFramerate(double beginFrameTime)
        {
            GameApplication_LimitFramerate(((INativeReference)this).Self, beginFrameTime);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_EndRenderFrame", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_EndRenderFrame(System.IntPtr self);
        public void EndRenderFrame()
        {
            GameApplication_EndRenderFrame(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_ReleaseGraphicsContext", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_ReleaseGraphicsContext(System.IntPtr self);
        public void ReleaseGraphicsContext()
        {
            GameApplication_ReleaseGraphicsContext(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_GetFrameStats", CallingConvention = CallingConvention.Cdecl)]
        private static extern Ixtarex.Engine.FrameStats GameApplication_GetFrameStats(System.IntPtr self);
        public Ixtarex.Engine.FrameStats FrameStats
        {
            get
            {
                return GameApplication_GetFrameStats(((INativeReference)this).Self);
            }
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_GetReachabilityStatus_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GameApplication_GetReachabilityStatus_private(System.IntPtr self);
        protected int GetReachabilityStatus_private()
        {
            return GameApplication_GetReachabilityStatus_private(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_SetActiveWorld", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_SetActiveWorld(System.IntPtr self, System.IntPtr world);
        [DllImport("nativeengine", EntryPoint = "GameApplication_GetActiveWorld", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr GameApplication_GetActiveWorld(System.IntPtr self);
        public System.IntPtr ActiveWorld
        {
            get
            {
                return GameApplication_GetActiveWorld(((INativeReference)this).Self);
            }
            set
            {
                GameApplication_SetActiveWorld(((INativeReference)this).Self, value);
            }
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_UpdateSceneStats", CallingConvention = CallingConvention.Cdecl)]
        private static extern Ixtarex.Engine.Profiler.SceneStats GameApplication_UpdateSceneStats(System.IntPtr self);
        public Ixtarex.Engine.Profiler.SceneStats UpdateSceneStats()
        {
            return GameApplication_UpdateSceneStats(((INativeReference)this).Self);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_SetScreenScale", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_SetScreenScale(System.IntPtr self, float value);
        public void SetScreenScale(float value)
        {
            GameApplication_SetScreenScale(((INativeReference)this).Self, value);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_SetVsync", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_SetVsync(System.IntPtr self, [MarshalAs(UnmanagedType.U1)] bool value);
        public void SetVsync([MarshalAs(UnmanagedType.U1)] bool value)
        {
            GameApplication_SetVsync(((INativeReference)this).Self, value);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_SetMinNumGlitchCPUThreads", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_SetMinNumGlitchCPUThreads(System.IntPtr self, int numThreads);
        public void SetMinNumGlitchCPUThreads(int numThreads)
        {
            GameApplication_SetMinNumGlitchCPUThreads(((INativeReference)this).Self, numThreads);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_AddSystem_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_AddSystem_private(System.IntPtr self, System.IntPtr system);
        protected void AddSystem_private(System.IntPtr system)
        {
            GameApplication_AddSystem_private(((INativeReference)this).Self, system);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_RemoveSystem_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_RemoveSystem_private(System.IntPtr self, System.IntPtr system);
        protected void RemoveSystem_private(System.IntPtr system)
        {
            GameApplication_RemoveSystem_private(((INativeReference)this).Self, system);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_SetRenderThreadEnabled", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_SetRenderThreadEnabled([MarshalAs(UnmanagedType.U1)] bool value);
        public static bool RenderThreadEnabled
        {
            get
            {
                return GameApplication_GetRenderThreadEnabled();
            }
            set
            {
                GameApplication_SetRenderThreadEnabled(value);
            }
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_GetRenderThreadEnabled", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool GameApplication_GetRenderThreadEnabled();
        [DllImport("nativeengine", EntryPoint = "GameApplication_GetRenderResolution", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr GameApplication_GetRenderResolution(System.IntPtr self);
        public string RenderResolution
        {
            get
            {
                System.IntPtr self = ((INativeReference)this).Self;
                String result;
                System.IntPtr resultPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(null);
                result = resultPtr == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(resultPtr);
                result = (System.String)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(GameApplication_GetRenderResolution(self));
                UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(resultPtr);
                return result;
            }
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_CanShowNativeReviewPrompt", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool GameApplication_CanShowNativeReviewPrompt();
        public static bool CanShowNativeReviewPrompt()
        {
            return GameApplication_CanShowNativeReviewPrompt();
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_ShowNativeReviewPrompt", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_ShowNativeReviewPrompt();
        public static void ShowNativeReviewPrompt()
        {
            GameApplication_ShowNativeReviewPrompt();
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_CreateAutoReleasePool", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr GameApplication_CreateAutoReleasePool();
        public static System.IntPtr CreateAutoReleasePool()
        {
            return GameApplication_CreateAutoReleasePool();
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_ReleaseAutoReleasePool", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_ReleaseAutoReleasePool(System.IntPtr handle);
        public static void ReleaseAutoReleasePool(System.IntPtr handle)
        {
            GameApplication_ReleaseAutoReleasePool(handle);
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_LoadingThreadPoolInitialization_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_LoadingThreadPoolInitialization_private();
        protected static void LoadingThreadPoolInitialization_private()
        {
            GameApplication_LoadingThreadPoolInitialization_private();
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_LoadingThreadPoolTermination_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_LoadingThreadPoolTermination_private();
        protected static void LoadingThreadPoolTermination_private()
        {
            GameApplication_LoadingThreadPoolTermination_private();
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_GetPropertyInt", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GameApplication_GetPropertyInt(string keyProperty, string nameProperty, int intDefault);
        public static int GetPropertyInt(string keyProperty, string nameProperty, int intDefault)
        {
            int result;
            System.IntPtr keyPropertyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(keyProperty);
            keyProperty = keyPropertyPtr == IntPtr.Zero ? keyProperty : Marshal.PtrToStringAnsi(keyPropertyPtr);
            System.IntPtr namePropertyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(nameProperty);
            nameProperty = namePropertyPtr == IntPtr.Zero ? nameProperty : Marshal.PtrToStringAnsi(namePropertyPtr);
            result = GameApplication_GetPropertyInt(keyProperty, nameProperty, intDefault);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(keyPropertyPtr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePropertyPtr);
            return result;
        }
        [DllImport("nativeengine", EntryPoint = "GameApplication_SetPropertyInt", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameApplication_SetPropertyInt(string keyProperty, string nameProperty, int value);
        public static void SetPropertyInt(string keyProperty, string nameProperty, int value)
        {
            System.IntPtr keyPropertyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(keyProperty);
            keyProperty = keyPropertyPtr == IntPtr.Zero ? keyProperty : Marshal.PtrToStringAnsi(keyPropertyPtr);
            System.IntPtr namePropertyPtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(nameProperty);
            nameProperty = namePropertyPtr == IntPtr.Zero ? nameProperty : Marshal.PtrToStringAnsi(namePropertyPtr);
            GameApplication_SetPropertyInt(keyProperty, nameProperty, value);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(keyPropertyPtr);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePropertyPtr);
        }
    }
}
