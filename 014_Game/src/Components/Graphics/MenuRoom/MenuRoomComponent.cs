/*
 * Drives a menu scene: a show switches the main camera, lighting set and sprite rendering, stops
 * configured parent objects from rendering, and loads one object per configured
 * VisualLoaderComponent. ShowMenuRoom runs ApplyConfiguration and then LoadMenuRoom. LoadMenuRoom
 * queues the loads and registers a ManualResetEvent for each load that is awaited; a worker task
 * waits on them, and OnMenuRoomLoaded then marks the room visible, may start a cutscene and raises
 * OnRoomLoaded. The loader callbacks set those handles by matching a "loader-ID" string.
 * HideMenuRoom undoes a show: it releases pending handles, resets and unloads the loaders used,
 * and restores the previous camera and lighting set. Init must run before a show (from OnStart, or
 * from Show when no loaders are known), as it builds the loader table and the event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Templates;

using Game.Components.Gameplay.Animations;
using Game.Components.Graphics.IBL;
using Game.Components.Graphics._2D;

using Game.Components.Gameplay;
using Ixtarex.Aspects;
using Game.Utils.Extensions;
using Game.Utils;
using System.IO;
using Game.Components.Utils;

namespace Game.Components.Graphics.MenuRoom
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/Menu/MenuRoomComponent", false)]
    [FastAccess()]
    public class MenuRoomComponent : Component
    {
        /// <summary>
        /// Pairs a wait handle with the text "&lt;loader name&gt;-&lt;object ID&gt;" that the
        /// loader callbacks compare against to find which handle to set.
        /// </summary>
        public class WaitingEvent
        {
            public System.Threading.ManualResetEvent manualResetEvent;
            public string ID;
        }

        /// <summary>
        /// Only cutscenes with one of these names have their opening FOV keyframe rewritten by
        /// AdjustCameraFOVToFitTheDisplay.
        /// </summary>
        private readonly List<string> CUTSCENE_NAMES = new List<string>() { "carProductionWaiting", "carProductionStart", "carProductionLoop", "carProductionStop" };
        
        [TemplateIgnore(true)]
        public string TestCutsceneName { get; set; } = string.Empty;
        /// <summary>
        /// Holds one entry per awaited load issued since the last clear; LoadMenuRoom clears it
        /// before queuing, and HideMenuRoom and OnMenuRoomLoaded clear it again.
        /// </summary>
        private List<WaitingEvent> _loadingEvent = new List<WaitingEvent>();
        public List<LoaderConfig> LoaderConfigList { get; set; } = new List<LoaderConfig>();
        /// <summary>
        /// Keyed by each VisualLoaderComponent's Name, as built in Init; every lookup by loader
        /// name in this class goes through this table.
        /// </summary>
        [FastAccess()]
        private Dictionary<string, VisualLoaderComponent> _loaders = new Dictionary<string, VisualLoaderComponent>();

        /// <summary>
        /// When true, SetObjectToLoad passes CreateOptions.Unlocked instead of CreateOptions.None.
        /// </summary>
        public bool DisabledVisualObjectUntilIsLoaded { get; set; } = false;
        /// <summary>
        /// Init sets PreloadAtStartDone only when at least one loader exists, so a later Init
        /// retries the preload when none were found.
        /// </summary>
        public bool PreloadAtStart { get; set; } = false;
        /// <summary>
        /// _isVisible and _isLoading move together: ShowMenuRoom sets loading, OnMenuRoomLoaded
        /// swaps it to visible, and HideMenuRoom clears both. A show called while still loading
        /// passes the !Isvisible guard again.
        /// </summary>
        private bool _isVisible = false;
        private bool _isLoading = false;

        public float CameraTransitionDuration { get; set; } = 1.0f;

		/// <summary>
		/// Set by Init after the preload pass, so later Init calls do not queue the preload loads
		/// again.
		/// </summary>
		public bool PreloadAtStartDone = false;
		/// <summary>
		/// Maps each path to the object found for it. cachePathOfGoToDeactivate and
		/// EnableParentsObjects fill it and OnStop empties it; a path that resolves to nothing is
		/// not cached and is looked up again on each call.
		/// </summary>
		private Dictionary<string, GameObject> _parentGoToDeactivateOnShown = new Dictionary<string, GameObject>();
		public List<string> ParentPathToDeactivateOnShown { get; set; } = new List<string>();

        public event EventHandler<EventArgs> OnRoomLoaded;
		public event EventHandler<EventArgs> OnCinematicStopped;

        public bool Isvisible { get { return _isVisible; } }
        public bool IsLoading { get { return _isLoading; } }

        /// <summary>
        /// Set in LoadMenuRoom to the main camera of that moment and read back by HideMenuRoom to
        /// restore it.
        /// </summary>
        private WeakRef<CameraComponent> _lastMainCameraRef = new WeakRef<CameraComponent>(null);
		public string PathCamera { get; set; } = string.Empty;
        public string PathDefaultCameraReturn { get; set; } = string.Empty;
        /// <summary>
        /// Path under this object to the camera rig that PathAnimationCamera animates; Init
        /// resolves it.
        /// </summary>
        public string PathAnimatedCameraGo { get; set; } = string.Empty;
        [FileName("Bdae animation", "*.bdae")]
        public string PathAnimationCamera { get; set; } = string.Empty;
        /// <summary>
        /// Clip selected once the camera animation file loads; when no clip has this name, clip 0
        /// stays current.
        /// </summary>
        public string ClipAnimationCamera { get; set; } = string.Empty;

        public bool ResetCameraMainAfterCutscene { get; set; } = true;
		/// <summary>
		/// When set, the cutscene length passed to PlayCutscene comes from the camera clip length.
		/// </summary>
		public bool UseCameraAnimationForLength { get; set; } = false;
        /// <summary>
        /// When both this and InitialTargetOffset are zero, LoadMenuRoom leaves the orbit camera
        /// where it is.
        /// </summary>
        public Vector3 InitialCamPosition { get; set; }
        public Vector3 InitialTargetOffset { get; set; }

        public CinematicManager CinematicManager
        {
            get { return _cinematicManager; }
        }
        private CameraComponent _lastMainCamera
        {
            get { return _lastMainCameraRef.Target; }
        }

        public CameraComponent MenuCamera;
        private CameraComponent DefaultCameraReturn;
        private GameObject _animatedCamera;
        private CinematicManager _cinematicManager;
        /// <summary>
        /// Maps loader name to object path for the loads of the last show; HideMenuRoom resets and
        /// unloads exactly these loaders.
        /// </summary>
        private Dictionary<string, string> loadersUsedAtShown;
        private DateTime _timeStartLoad;

        public string CutsceneNameToPlayOnLoad { get; set; } = string.Empty;
        public List<string> CutsceneParametersToNotReset { get; set; } = new List<string>();
        public bool ShowFadeOutAtTheEndCutscene { get; set; } = true;

        /// <summary>
        /// Image-based lighting set applied on show, unless ShowMenuRoom receives a non-empty
        /// override.
        /// </summary>
        public string LightingSet { get; set; } = "TycoonSky";
        private string _lastLightingSet = "";
        
        /// <summary>
        /// True from the start of ShowMenuRoom until HideMenuRoom. It is static, so it reflects
        /// whichever instance was last shown or hidden.
        /// </summary>
        public static bool IsInMenuRoom { get; private set; }
        [Verb]
        private void TestPlayCutscene()
        {
            PlayCutsceneOnCurrentMenuRoom(TestCutsceneName, null, null);
        }

        /// <summary>
        /// Subscribed to CinematicStop only by OnMenuRoomLoaded, through
        /// PlayCutsceneOnCurrentMenuRoom.
        /// </summary>
        private void OnCutSceneStop(object sender, CinematicManager.CinematicEventArgs e)
        {
			if (e.CinematicManagerState == CinematicManager.CinematicManagerState.Stop)
			{
				if (ResetCameraMainAfterCutscene)
				{
                    // Moves the orbit camera to where the animated cutscene camera ended, keeping
                    // InitialTargetOffset, so the menu view resumes from that point when Main is
                    // handed back.
                    if (_animatedCamera != null)
                    {
                        CameraComponent camera = _animatedCamera.FindComponent<CameraComponent>(GameExt.FindDirection.Leaf);
                        if (camera != null)
                        {
                            OrbitCameraBehavior orbitCam = MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>(GameExt.FindDirection.Leaf).FirstOrDefault();
                            orbitCam?.Init(camera.GameObject.WorldPosition, InitialTargetOffset, null, null, false);
                        }
					}
					MenuCamera.Main = true;
				}
			}
			// Runs whatever the state, so this handler serves a single CinematicStop event.
			// OnCinematicStopped is raised each time it runs.
			_cinematicManager.CinematicStop -= OnCutSceneStop;
			OnCinematicStopped?.Invoke(this, new System.EventArgs());
		}

        /// <summary>
        /// Cameras are resolved by path here, before OnStart. A path that finds nothing leaves the
        /// field null, and LoadMenuRoom and HideMenuRoom then do nothing.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
            MenuCamera = GameObject.FindObject(PathCamera)?.GetComponent<CameraComponent>();
            DefaultCameraReturn = GameObject.FindObject(PathDefaultCameraReturn)?.GetComponent<CameraComponent>();
        }
        /// <summary>
        /// Builds the loader table from this object's VisualLoaderComponents, finds the
        /// CinematicManager starting from the parent, subscribes to each loader's completion events
        /// and runs the optional preload. Loader names must be distinct, as ToDictionary rejects a
        /// repeated key.
        /// </summary>
        protected void Init()
        {
            _loaders = this.GameObject.GetComponents<VisualLoaderComponent>().ToDictionary(v => v.Name, v => v);
            _cinematicManager = GameObject.Parent.FindComponent<CinematicManager>(GameExt.FindDirection.LeafThenRoot);

            _animatedCamera = this.GameObject.FindObject(PathAnimatedCameraGo);

            foreach (KeyValuePair<string, VisualLoaderComponent> loader in _loaders)
            {
                loader.Value.OnGameObjectLoaded += OnObjectLoaded;
                loader.Value.OnGameObjectCanceled += OnObjectCanceled;
                loader.Value.OnGameObjectDestroyed += OnObjectDestroyed;
            }

            // Preloads each configured PathObject asynchronously without waiting for it. No wait
            // handles are created, so these loads do not hold up OnMenuRoomLoaded.
            if (PreloadAtStart && !PreloadAtStartDone)
			{
				if (_loaders.Count > 0)
				{
					PreloadAtStartDone = true;
					foreach (LoaderConfig loaderConfig in LoaderConfigList)
					{
						VisualLoaderComponent loaderComp = GetLoaderByName(loaderConfig.LoaderName);
						if (loaderComp != null && !string.IsNullOrEmpty(loaderConfig.PathObject))
						{
							loaderComp.LoadGameObjectAsync(loaderConfig.PathObject, null, CreateOptions.Unlocked);
						}
					}
				}
			}

			// Resolves the parent paths now, so EnableParentsObjects finds them in the cache.
			cachePathOfGoToDeactivate();
		}

		public override void OnStart()
        {
			Init();
        }

        private void cachePathOfGoToDeactivate()
        {
			foreach (string pathGo in ParentPathToDeactivateOnShown)
			{
				GameObject goToDe;
				if (!_parentGoToDeactivateOnShown.TryGetValue(pathGo, out goToDe))
				{
					goToDe = this.World.Root.FindObject(pathGo);
					if (goToDe != null)
					{
						_parentGoToDeactivateOnShown.Add(pathGo, goToDe);
					}
				}
			}
		}

        /// <summary>
        /// Switches rendering of the objects listed in ParentPathToDeactivateOnShown; LoadMenuRoom
        /// calls it with false and HideMenuRoom with true.
        /// </summary>
        private void EnableParentsObjects(bool enable)
		{
			foreach (string pathGo in ParentPathToDeactivateOnShown)
			{
				GameObject goToDe;
				if (!_parentGoToDeactivateOnShown.TryGetValue(pathGo, out goToDe))
				{
					goToDe = this.World.Root.FindObject(pathGo);
					if (goToDe != null)
					{
						// Enabling sets Enabled back and clears the RenderingDisabled status. Disabling
						// only sets that status, so the object keeps running but is not drawn.
						if (enable) goToDe.Enabled = enable;
						goToDe.SetStatus(GameObject.StatusFlags.RenderingDisabled, !enable);
						_parentGoToDeactivateOnShown.Add(pathGo, goToDe);
					}
				} else
				{
					if (enable) goToDe.Enabled = enable;
					goToDe.SetStatus(GameObject.StatusFlags.RenderingDisabled, !enable);
				}
			}
		}

		/// <summary>
		/// Removes the subscriptions made in Init, clears the loaders' external tasks and turns
		/// sprite rendering back on, which LoadMenuRoom had turned off.
		/// </summary>
		public override void OnStop()
        {
            SpriteAdvancedManager SpriteManager = SpriteAdvancedManager.GetInstance();
            SpriteManager.EnableRender = true;

            // Clearing the cache makes the next EnableParentsObjects call look the paths up again.
            _parentGoToDeactivateOnShown.Clear();

            foreach (KeyValuePair<string, VisualLoaderComponent> loader in _loaders)
            {
                loader.Value.OnGameObjectLoaded -= OnObjectLoaded;
                loader.Value.OnGameObjectCanceled -= OnObjectCanceled;
                loader.Value.OnGameObjectDestroyed -= OnObjectDestroyed;
                loader.Value.ExternalAsyncTask = null;
                loader.Value.ExternalSynchronousTask = null;
            }
            _loadingEvent?.Clear();
            if(_cinematicManager != null)
                _cinematicManager.CinematicStop -= OnCutSceneStop;
        }

        [Verb]
        public void Show()
        {
            // If Show is called before OnStart has built the loader table, Init runs first.
            if (_loaders.Count == 0) Init(); 
            ShowMenuRoom(null, "", true);
        }

        [Verb]
        public void Hide()
        {
            HideMenuRoom(true);
        }

        Dictionary<string, string> _initialObjectsToLoad = new Dictionary<string, string>();
        bool _allObjectNotUsingTask = false;

        /// <summary>
        /// Copies each LoaderConfig onto its loader and rebuilds the map from initial loader to
        /// path. _allObjectNotUsingTask ends true only if every configured loader that exists
        /// either does not await the room or runs without a task. For example, two loaders where
        /// one awaits with a task give false, and LoadMenuRoom then waits on handles.
        /// </summary>
        public void ApplyConfiguration()
        {
            // Do a new list to be sure we have alla parameters set by code 
            _allObjectNotUsingTask = true;
            _initialObjectsToLoad.Clear();
            _initialObjectsToLoad = new Dictionary<string, string>();

            foreach (LoaderConfig loaderCfg in LoaderConfigList)
            {
                // Animation settings apply only when the loader is an AnimatedLoaderComponent;
                // Time is rewound to 0 on each apply.
                if (loaderCfg.AnimFileNames.Count > 0)
                {
                    AnimatedLoaderComponent animLoader = this.GetLoaderByName(loaderCfg.LoaderName) as AnimatedLoaderComponent;
                    if (animLoader != null)
                    {
                        animLoader.TimeScale = loaderCfg.TimeScale;
                        animLoader.Time = 0;
                        animLoader.AnimFilenames = loaderCfg.AnimFileNames;
                        animLoader.AnimClipName = loaderCfg.AnimClipName;
                    }
                }
                VisualLoaderComponent VisualLoader = this.GetLoaderByName(loaderCfg.LoaderName);
                if(VisualLoader != null)
				{
					VisualLoader.RunWithoutTask = loaderCfg.RunWithoutTask;
					VisualLoader.InitialOffset = loaderCfg.InitialOffset;
                    VisualLoader.InitialRotation = loaderCfg.InitialRotation;
					VisualLoader.OverrideContainerPath = loaderCfg.OverrideContainerPath;
					VisualLoader.InitialScale = loaderCfg.InitialScale;
					VisualLoader.DisabledOnSpawn = loaderCfg.DisabledOnSpawn;
					VisualLoader.IsAwaitingLoaderForRoom = loaderCfg.IsAwaitingLoaderForRoom;
					_allObjectNotUsingTask = (VisualLoader.IsAwaitingLoaderForRoom == false || VisualLoader.RunWithoutTask) && _allObjectNotUsingTask;
				}
                // A config with an empty PathObject still configures its loader but queues no
                // load. Each LoaderName may appear only once here, since Dictionary.Add throws on
                // a repeated key.
                if (loaderCfg.PathObject.Count() > 0)
                    _initialObjectsToLoad.Add(loaderCfg.LoaderName, loaderCfg.PathObject);
            }

        }
        /// <summary>
        /// Starts a show unless the room is already visible. It unloads whatever every loader holds
        /// and reapplies the configuration when asked. objectsToLoad then adds or replaces loader
        /// paths; for example, {"Car": "b.bdae"} replaces a configured "Car" path. Then the loads
        /// start. FXAA is set from saved settings even when the room is already visible.
        /// </summary>
        public void ShowMenuRoom(Dictionary<string,string> objectsToLoad = null, string lightingSetOverride = "", bool applyConfiguration = true)
        {
            if (!Isvisible)
            {
                _timeStartLoad = DateTime.Now;
                IsInMenuRoom = true;
                _isLoading = true;
                foreach (KeyValuePair<string, VisualLoaderComponent> loader in _loaders)
                {
                    // Unloading first means every load of this show starts from an empty loader.
                    loader.Value.UnloadGameObject();
                }
                if(applyConfiguration)
					ApplyConfiguration();
                if (objectsToLoad != null)
                {
                    foreach (KeyValuePair<string, string> keyval in objectsToLoad)
                    {
                        if (!_initialObjectsToLoad.ContainsKey(keyval.Key))
                            _initialObjectsToLoad.Add(keyval.Key, keyval.Value);
                        else
                            _initialObjectsToLoad[keyval.Key] = keyval.Value;
                    }
                }
                LoadMenuRoom(lightingSetOverride);
            }
			FXAA.TrySetEnableFrom(Path, GameApplication.Instance.Settings.GetComponent<Game.Components.Settings.GreaseSettingsComponent>().SavedSettings.EnableFXAA);
        }
		/// <summary>
		/// Convenience overload that discards the load ID.
		/// </summary>
		public bool SetObjectToLoad(string loaderName, string objectPathToShow)
        {
            int n = -1;
            return SetObjectToLoad(loaderName, objectPathToShow, ref n);
        }
        public VisualLoaderComponent GetLoaderByName(string loaderName)
        {
            return _loaders.ContainsKey(loaderName) ? _loaders[loaderName] : null;
        }
        /// <summary>
        /// Queues one load on the named loader and returns its ID through ID. An empty path unloads
        /// instead and returns false; an unknown loader name also returns false. In both cases ID
        /// is left as given.
        /// </summary>
        public bool SetObjectToLoad(string loaderName, string objectPathToShow, ref int ID)
        {
            VisualLoaderComponent loader = _loaders.ContainsKey(loaderName) ? _loaders[loaderName] : null;

            if (loader != null)
            {
                if (objectPathToShow.Length == 0)
                {
                    loader.UnloadGameObject();
                }
                else
                {
					// For an awaited loader, a wait handle is registered before the load starts.
					// Its ID uses loader.LastID, read before LoadGameObject runs, while the
					// callbacks rebuild the text from loader.Name and the loaded object's ID. The
					// two must match for the handle to be set; for example, loader "Car" with
					// LastID 3 gives "Car-3".
					if (loader.IsAwaitingLoaderForRoom)
					{
						_loadingEvent.Add(new WaitingEvent());

						int indexLoadingEvent = _loadingEvent.Count() - 1;
						_loadingEvent[indexLoadingEvent].manualResetEvent = new System.Threading.ManualResetEvent(false);
						_loadingEvent[indexLoadingEvent].ID = string.Format("{0}-{1}", loaderName, loader.LastID);
					}

                    
                    if (DisabledVisualObjectUntilIsLoaded)
						ID = loader.LoadGameObject(objectPathToShow, null, CreateOptions.Unlocked, null, loader.RunWithoutTask);
                    else 
                        ID = loader.LoadGameObject(objectPathToShow, null, CreateOptions.None, null, loader.RunWithoutTask);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Performs the visible switch and queues the loads. Everything is skipped when MenuCamera
        /// is null, so that show never reaches OnMenuRoomLoaded.
        /// </summary>
        protected void LoadMenuRoom(string lightingSetOverride = "")
        {
            if (MenuCamera != null)
            {
                // The camera animation is loaded frozen at time 0; PlayCameraAnimation starts it
                // later.
                if (PathAnimationCamera.Count() > 0)
                {
                    AnimationBinderComponent camAnimBinder = _animatedCamera.GetComponent<AnimationBinderComponent>();

                    if (camAnimBinder != null)
                    {
                        camAnimBinder.TimeScale = 0.0f;

                        Action<bool> AnimLoadedActionsHandlers = null;
                        // The handler removes itself, so clip selection runs only on the first
                        // load after this subscription. It is attached before Filenames is
                        // assigned, so it is in place when that file finishes loading.
                        AnimLoadedActionsHandlers = (bool success) =>
                        {
                            int indexClip = camAnimBinder.GetClipIndex(ClipAnimationCamera);
                            if (indexClip != -1)
                                camAnimBinder.CurrentClip = indexClip;
                            camAnimBinder.TimeScale = 0.0f;
                            camAnimBinder.TimeMS = 0f;
                            camAnimBinder.Loop = false;
                            camAnimBinder.OnLoaded -= AnimLoadedActionsHandlers;
                        };
                        camAnimBinder.OnLoaded += AnimLoadedActionsHandlers;
                        camAnimBinder.CurrentClip = 0;
                        camAnimBinder.Filenames = new List<string> { PathAnimationCamera };
                    }
                }
                HUDCommandComponent hudCommmandComponent = World.GetGlobalComponent<HUDCommandComponent>();
                if (hudCommmandComponent != null)
                    hudCommmandComponent.ShowFadeScreen(0);
                GameObject.Enabled = true;

                var reflectionProbe = World.LevelComponents.GetChildByName("IBLGlobalProbe", false);
				if (reflectionProbe != null)
				{
					reflectionProbe.Enabled = true;
				}
                SpriteAdvancedManager SpriteManager = SpriteAdvancedManager.GetInstance();
                SpriteManager.EnableRender = false;
                EnableParentsObjects(false);
				// Captured before MenuCamera becomes main, so it records the camera to restore on
				// hide.
				_lastMainCameraRef.Target = World.MainCamera;
                MenuCamera.GameObject.Enabled = true;

                // If either vector is non-zero, the orbit camera is positioned; if both are zero,
                // its pose stays as it was.
                if (InitialCamPosition != Vector3.Zero || InitialTargetOffset != Vector3.Zero)
                {
                    OrbitCameraBehavior orbitCam = MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>(GameExt.FindDirection.Leaf).FirstOrDefault();
                    orbitCam?.Init(InitialCamPosition, InitialTargetOffset, null, null, false);
                }
                MenuCamera.Main = true;
                // Handles from an earlier show are dropped before this show registers its own in
                // SetObjectToLoad.
                _loadingEvent.Clear();
                List<KeyValuePair<string, string>> param = _initialObjectsToLoad.ToList();
                // Loaders with RunWithoutTask sort to the end, so every task-based load is queued
                // before any load that runs without a task. The comparer looks up each loader by
                // name and takes RunWithoutTask from the result; a key in _initialObjectsToLoad
                // that names no loader counts as task-based.
                param.Sort((pair1, pair2) => (GetLoaderByName(pair1.Key)?.RunWithoutTask == true ? 1 : 0) - (GetLoaderByName(pair2.Key)?.RunWithoutTask == true ? 1 : 0));

				foreach (KeyValuePair<string, string> pair in param)
				{
					int tempId = -1;
					SetObjectToLoad(pair.Key, pair.Value, ref tempId);
				}

                // This is the same dictionary instance, not a copy.
                loadersUsedAtShown = _initialObjectsToLoad;

                ImageBasedLightingManager IBL = World.WorldComponents.GetComponent<ImageBasedLightingManager>();

                if (IBL != null)
                {
                    // The previous set is saved for HideMenuRoom, which restores it only if the
                    // room was visible or loading.
                    _lastLightingSet = IBL.CurrentSet;
                    IBL.CurrentSet = lightingSetOverride != string.Empty ? lightingSetOverride : LightingSet;
                }

                // If no load needs waiting, the room counts as loaded right away.
                if (_allObjectNotUsingTask == false)
                {
					// The worker waits on a copy, as a hide sets the handles and clears the list; a
					// completion whose handles are no longer listed is from an earlier show.
					WaitingEvent[] waitingEvents = _loadingEvent.ToArray();
					Task.Run(() =>
					{
						foreach (WaitingEvent item in waitingEvents)
						{
							if (item == null) continue;
							item.manualResetEvent?.WaitOne();
						}
					}).GetAwaiter().OnCompleted(() =>
                    {
                        // An empty waitingEvents passes All, so a show that registered no handles,
                        // such as an awaited loader with no path, still completes here.
                        if (waitingEvents.All(_loadingEvent.Contains))
                            OnMenuRoomLoaded();
                    });
                } else
                {
                    _loadingEvent.Clear();
                    OnMenuRoomLoaded();
                }
            }
        }

        /// <summary>
        /// Makes the animated camera main and plays its clip from 0 at normal speed in a loop. It
        /// expects PathAnimatedCameraGo to have resolved in Init to an object with both a camera
        /// and an AnimationBinderComponent.
        /// </summary>
        public void PlayCameraAnimation()
        {
            AnimationBinderComponent camAnimBinder = _animatedCamera.GetComponent<AnimationBinderComponent>();
            CameraComponent camera = _animatedCamera.FindComponent<CameraComponent>(GameExt.FindDirection.Leaf);
            camera.GameObject.Enabled = true;
            camera.Enabled = true;
            camera.Main = true;
            camAnimBinder.Loop = true;
            camAnimBinder.Time = 0;
            camAnimBinder.TimeScale = 1.0f;
        }

        /// <summary>
        /// Gives Main back to MenuCamera and freezes the camera clip at time 0, the state
        /// LoadMenuRoom leaves it in.
        /// </summary>
        public void StopCameraAnimation()
        {
            AnimationBinderComponent camAnimBinder = _animatedCamera.GetComponent<AnimationBinderComponent>();
            MenuCamera.Main = true;
            camAnimBinder.Time = 0;
            camAnimBinder.TimeScale = 0.0f;
        }

        /// <summary>
        /// Unlike LoadMenuRoom, only a non-zero InitialCamPosition triggers the reset.
        /// </summary>
        public void ResetCamera()
        {
            if (MenuCamera != null && InitialCamPosition != Vector3.Zero)
            {
                OrbitCameraBehavior orbitCam = MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>(GameExt.FindDirection.Leaf).FirstOrDefault();
                orbitCam?.Init(InitialCamPosition, InitialTargetOffset, null, null, false);
            }
        }

        /// <summary>
        /// Moves the orbit camera to InitialCamPosition with a zero target offset and no mesh
        /// target. The move takes CameraTransitionDuration seconds, or TimeSpan.Zero when immediate
        /// is set.
        /// </summary>
        public void CameraTransitionIn(bool changeFOV, bool immediate = false)
		{
            if (MenuCamera != null)
            {
                TimeSpan timeToApply = immediate ? TimeSpan.Zero : TimeSpan.FromSeconds(CameraTransitionDuration);
                MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>(GameExt.FindDirection.Leaf).FirstOrDefault()?.TransitionTo(changeFOV, InitialCamPosition, Vector3.Zero, null, timeToApply, Vector3.Zero);
            }
		}

		/// <summary>
		/// Makes the same move as CameraTransitionIn, but aims with InitialTargetOffset at
		/// meshTarget.
		/// </summary>
		public void CameraTransitionOut(bool changeFOV, MeshComponent meshTarget, bool immediate = false)
		{
			if (MenuCamera != null)
			{
                TimeSpan timeToApply = immediate ? TimeSpan.Zero : TimeSpan.FromSeconds(CameraTransitionDuration);
                MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>(GameExt.FindDirection.Leaf).FirstOrDefault()?.TransitionTo(changeFOV, InitialCamPosition, InitialTargetOffset, meshTarget, timeToApply, Vector3.Zero);
            }
		}

		/// <summary>
		/// Null position and offset fall back to the initial values; a null duration passes
		/// TimeSpan.Zero.
		/// </summary>
		public void CameraTransitionTo(bool changeFOV, Vector3? position, Vector3? targetOffset, MeshComponent meshTarget, TimeSpan? duration)
		{
			if (MenuCamera != null)
			{
                MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>(GameExt.FindDirection.Leaf).FirstOrDefault()?.TransitionTo(changeFOV, position.HasValue ? position.Value : InitialCamPosition, targetOffset.HasValue ? targetOffset.Value : InitialTargetOffset, meshTarget, duration.HasValue ? duration.Value : TimeSpan.Zero, null);
			}
		}

		/// <summary>
		/// Reverses a show. When MenuCamera is null, it changes only IsInMenuRoom and returns
		/// false.
		/// </summary>
		public bool HideMenuRoom(bool hideFadeScreen = true)
        {
            IsInMenuRoom = false;
            if (MenuCamera != null)
            {
                HUDCommandComponent hudCommmandComponent = World.GetGlobalComponent<HUDCommandComponent>();
                // The fade is shown here only if it is not already visible, and hidden at the end
                // only if it is visible then; hideFadeScreen set to false skips both.
                if (hudCommmandComponent != null && !hudCommmandComponent.IsFadeVisible() && hideFadeScreen)
                    hudCommmandComponent.ShowFadeScreen(20f);

                if (_cinematicManager != null)
                {
                    _cinematicManager.StopCurrentCutScene();
                    _cinematicManager.CinematicStop -= OnCutSceneStop;
                }

                ImageBasedLightingManager IBL = World.WorldComponents.GetComponent<ImageBasedLightingManager>();
                if (IBL != null && (Isvisible || IsLoading))
                {
                    IBL.CurrentSet = _lastLightingSet;
                }

                // The saved camera is restored only when it is non-null and not already main;
                // otherwise DefaultCameraReturn, if found, becomes main.
                if (_lastMainCamera != null && _lastMainCamera != World.MainCamera)
                {
                    _lastMainCamera.Main = true;
                } else if(DefaultCameraReturn != null)
                {
                    DefaultCameraReturn.Main = true;
                }
                // Setting every handle releases a waiting worker. Clearing the list right after
                // makes its completion check fail, so OnMenuRoomLoaded is not called for the
                // abandoned show.
                _loadingEvent.ForEach(item => item.manualResetEvent?.Set());
                _loadingEvent.Clear();
                if (loadersUsedAtShown != null)
                {
                    // Each loader used at the last show is reset to default settings and unloaded;
                    // ApplyConfiguration sets those settings again on the next show.
                    foreach (KeyValuePair<string, string> loader in loadersUsedAtShown)
                    {
                        VisualLoaderComponent VisualLoader = _loaders.ContainsKey(loader.Key) ? _loaders[loader.Key] : null;
                        if (VisualLoader != null)
                        {
                            VisualLoader.RunWithoutTask = false;
                            VisualLoader.ExternalAsyncTask = null;
                            VisualLoader.ExternalSynchronousTask = null;
                            VisualLoader.InitialOffset = Vector3.Zero;
                            VisualLoader.InitialRotation = GameExQuat.FromEulerDeg(Vector3.Zero);
                            VisualLoader.OverrideContainerPath = "";
                            VisualLoader.InitialScale = Vector3.Zero;
                            VisualLoader.DisabledOnSpawn = false;
                            VisualLoader.UnloadGameObject();
                        }
                    }
                }
                GameObject.Enabled = false;
                if (hudCommmandComponent != null && hudCommmandComponent.IsFadeVisible() && hideFadeScreen)
                    hudCommmandComponent.HideFadeScreen(200f);

                _isVisible = false;
                _isLoading = false;
                SpriteAdvancedManager SpriteManager = SpriteAdvancedManager.GetInstance();
                SpriteManager.EnableRender = true;
                EnableParentsObjects(true);
                // The menu camera's object is disabled only if another camera took Main above;
                // otherwise it stays enabled.
                if (MenuCamera.Main == false)
                {
                    MenuCamera.GameObject.Enabled = false;
                }
				FXAA.TrySetEnableFrom(Path, false);
				return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a named cutscene if the CinematicManager has it, and returns false when there is
        /// no manager or no such cutscene. Live objects from the last show are renamed "&lt;loader
        /// key&gt;-0" (loader "Car" gives "Car-0") before the cutscene is reloaded.
        /// OncinematicStop, when given, is added to CinematicStop; OnCutSceneStop removes itself,
        /// but other handlers stay subscribed.
        /// </summary>
        public bool PlayCutsceneOnCurrentMenuRoom(string CutsceneNameToPlayOnLoad, HashSet<string> parameterToNotReset, EventHandler<CinematicManager.CinematicEventArgs> OncinematicStop)
        {
            if (_cinematicManager != null && _cinematicManager.HasCutSceneToPlay(CutsceneNameToPlayOnLoad))
            {
                // Rename AnimLoader if not set to the previous name
                foreach (var loader in loadersUsedAtShown)
                {
                    VisualLoaderComponent VisualLoader = GetLoaderByName(loader.Key);
                    if(VisualLoader != null && VisualLoader.LastObjectLoaded != null && !VisualLoader.LastObjectLoaded.IsDisposed())
                    {
                        VisualLoader.LastObjectLoaded.Name = loader.Key + "-0";
                    }
                }

                _cinematicManager.ReloadCutScene(CutsceneNameToPlayOnLoad);
                this.CutsceneNameToPlayOnLoad = CutsceneNameToPlayOnLoad;
				// Relies on CutsceneNameToPlayOnLoad being set just above, since the FOV fit reads
				// it.
				AdjustCameraFOVToFitTheDisplay();

                float newLength = -1;
				if (_animatedCamera != null)
				{
					CameraComponent camera = _animatedCamera.FindComponent<CameraComponent>(GameExt.FindDirection.Leaf);
					camera.GameObject.Enabled = true;
					camera.Enabled = true;

					AnimationBinderComponent camAnimBinder = _animatedCamera.GetComponent<AnimationBinderComponent>();

					// The clip length is in milliseconds and is passed in seconds, so 4500 gives
					// 4.5. -1 is passed when the option is off or the clip length is not positive.
					newLength = UseCameraAnimationForLength && camAnimBinder != null && camAnimBinder.CurrentClipLength > 0 ? camAnimBinder.CurrentClipLength / 1000.0f : -1;
				}

                _cinematicManager.PlayCutscene(CutsceneNameToPlayOnLoad, parameterToNotReset, ShowFadeOutAtTheEndCutscene, true, newLength);

                if (OncinematicStop != null)
                    _cinematicManager.CinematicStop += OncinematicStop;

                return true;
            }
            return false;
        }

		/// <summary>
		/// For cutscenes listed in CUTSCENE_NAMES, rewrites the time-0 FOV keyframe of the menu
		/// camera's actor, scaling 28 degrees at 3:2 inversely with the aspect ratio, capped at
		/// 16:9. At 4:3 (1.333) this gives 28*1.5/1.333 = 31.5; at 16:9 or wider, such as 21:9, it
		/// gives 28*1.5/1.778 = 23.625. The same value is applied to MenuCamera at once.
		/// </summary>
		public void AdjustCameraFOVToFitTheDisplay()
        {
            if (CUTSCENE_NAMES.Any(x => x == CutsceneNameToPlayOnLoad))
            {
                // The actor is found by the menu camera's GameObject name, and its track with
                // property FOV and sub-property Degrees supplies the keyframe.
                ActorGroup att = _cinematicManager.GetCutScene(CutsceneNameToPlayOnLoad).Cinematic.Cinematic.FindActor(MenuCamera.GameObject.Name);
                Track track = att.Tracks.Find(x => x.Property.Name.Equals("FOV") && x.SubProperty.Name.Equals("Degrees"));
                Keyframe frame = track?.Keyframes.First(x => x.TimeBegin == 0);

                if (frame != null)
                {
                    float AspectRatio = (float)RenderTarget.ScreenRenderTarget.Width / RenderTarget.ScreenRenderTarget.Height;
                    if (AspectRatio >= ASPECT_RATIO_THRESHOLD)
                    {
                        frame.Value = STANDARD_FOV_IN_DEGREES * STANDARD_ASPECT_RATIO / ASPECT_RATIO_THRESHOLD;
                    }
                    else
                    {
                        frame.Value = STANDARD_FOV_IN_DEGREES * STANDARD_ASPECT_RATIO / AspectRatio;
                    }
                    Angle newFov = MenuCamera.FOV;
                    newFov.Degrees = (float)frame.Value;
                    MenuCamera.FOV = newFov;
                }
            }
        }

        const float STANDARD_ASPECT_RATIO = 3 / 2.0f;
        const float ASPECT_RATIO_THRESHOLD = 16 / 9.0f;
        const float STANDARD_FOV_IN_DEGREES = 28f;

		/// <summary>
		/// Completes a show only while it is loading and not yet visible, so a late call after a
		/// hide, or a repeated call, does nothing. When no cutscene is configured or it cannot
		/// start, the fade is hidden here; otherwise the fade is left as it is.
		/// </summary>
		public void OnMenuRoomLoaded()
		{
			if (_isVisible == false && _isLoading == true)
			{
                _loadingEvent.Clear();
                if (string.IsNullOrEmpty(CutsceneNameToPlayOnLoad) || !PlayCutsceneOnCurrentMenuRoom(CutsceneNameToPlayOnLoad, CutsceneParametersToNotReset.ToHashSet(), OnCutSceneStop))
				{
					HUDCommandComponent hudCommmandComponent = World.GetGlobalComponent<HUDCommandComponent>();
					if (hudCommmandComponent != null && hudCommmandComponent.IsFadeVisible())
						hudCommmandComponent.HideFadeScreen(0);
				}

				_isVisible = true;
				_isLoading = false;

				OnRoomLoaded?.Invoke(this, EventArgs.Empty);
			}
        }
        /// <summary>
        /// Sets the handle whose ID equals "&lt;loader name&gt;-&lt;loaded object ID&gt;". A load
        /// with no handle, whether not awaited or from a preload, finds none and returns.
        /// </summary>
        public void OnObjectLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            VisualLoaderComponent loader = sender as VisualLoaderComponent;

            if (loader != null)
            {
                IEnumerable<WaitingEvent> IE = _loadingEvent.Where(ev => ev.ID == string.Format("{0}-{1}", loader.Name, e.LoadedObject.ID));

				WaitingEvent singleEvent = IE.FirstOrDefault();
				if (singleEvent == null)
					return;
                singleEvent.manualResetEvent.Set();
            }
        }

        /// <summary>
        /// A canceled load releases its handle the same way as a finished one, so a cancel does not
        /// hold up OnMenuRoomLoaded.
        /// </summary>
        public void OnObjectCanceled(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            VisualLoaderComponent loader = sender as VisualLoaderComponent;

            if (loader != null)
            {
                IEnumerable<WaitingEvent> IE = _loadingEvent.Where(ev => ev.ID == string.Format("{0}-{1}", loader.Name, e.LoadedObject.ID));


				WaitingEvent singleEvent = IE.FirstOrDefault();
				if (singleEvent == null)
					return;
				singleEvent.manualResetEvent.Set();
			}
        }
        /// <summary>
        /// A destroyed object also releases its handle, using the same matching.
        /// </summary>
        public void OnObjectDestroyed(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            VisualLoaderComponent loader = sender as VisualLoaderComponent;

            if (loader != null)
            {
                IEnumerable<WaitingEvent> IE = _loadingEvent.Where(ev => ev.ID == string.Format("{0}-{1}", loader.Name, e.LoadedObject.ID));
                
				WaitingEvent singleEvent = IE.FirstOrDefault();
				if (singleEvent == null)
					return;
				singleEvent.manualResetEvent.Set();
			}
        }

        /// <summary>
        /// Per-loader settings that ApplyConfiguration copies onto the named loader; Init's preload
        /// also uses PathObject.
        /// </summary>
        [FastAccess()]
        public class LoaderConfig
		{
            public string LoaderName { get; set; } = string.Empty;
            [FileName("*.bdae;*.tx", "*.*")]
            public string PathObject { get; set; } = string.Empty;
            public float TimeScale { get; set; } = 0.0f;
            [FileName("Bdae animation", "*.bdae")]
            public List<string> AnimFileNames { get; set; } = new List<string>();
            public string AnimClipName { get; set; } = string.Empty;
            public bool RunWithoutTask { get; set; } = false;
            public Vector3 InitialOffset { get; set; } = Vector3.Zero;
            public Quaternion InitialRotation { get; set; }
            public Vector3 InitialScale { get; set; } = Vector3.Zero;
            public bool DisabledOnSpawn { get; set; } = false;
            /// <summary>
            /// True by default, so a loader is awaited unless configured otherwise; with
            /// RunWithoutTask set, ApplyConfiguration does not count it as needing a wait.
            /// </summary>
            public bool IsAwaitingLoaderForRoom { get; set; } = true;
            public string OverrideContainerPath { get; set; } = string.Empty;
        }
    }
}
