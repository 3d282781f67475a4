/*
 * Loads and shows the career map menu: background, foreground effects, a spline, race point
 * markers, a progress line, a race-position manager and the player's car, each through its own
 * named VisualLoaderComponent. ShowMenuCareeer subscribes load callbacks and starts the loads, and
 * the menu counts as loaded once every tracked load signals its wait event. The car is placed on
 * the spline only after the spline is built and car customization has finished; because these
 * arrive in varying order, checkifWeCanSetupCarOnSpline is called from several callbacks. The
 * camera sits at a computed default position in front of the background plane and slides sideways
 * along the screen's left-to-right axis. That sliding is bounded by the difference between the
 * plane width and the visible screen width. Per-race states supplied from outside decide which
 * markers show as current, blocked, completed, available or locked, and where the car and the
 * pulsing spotlight go.
 */
using BezierSolution;
using Game.Components.Graphics._2D;
using Game.Components.Gameplay;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Components.Util.BezierSolutionPhantom;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.VSS;
using Game.Data;
using Game.Data.Cars;
using Game.Motion;
using Game.Utils;
using Game.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Game.Components.Utils;
using Ixtarex.Util;

namespace Game.Components.Graphics.MenuRoom
{
    [KeepInHeadlessMode(false)]
    public class MenuCareerLoader : Component
    {
        /// <summary>
        /// One wait event per load started through addElementToTheLoadingList; each event's ID is
        /// "loaderName-objectID" so the loader callbacks can find and signal it.
        /// </summary>
        private List<MenuRoomComponent.WaitingEvent> _initialLoadingEvents = new List<MenuRoomComponent.WaitingEvent>();

        private Data.Cars.Car _playerCarInfo;
        private PlayerProgressionComponent _playerProgressionComponent;
        private VisualLoaderComponent _splineLoader;
        private VisualLoaderComponent _backgroundLoader;
        private VisualLoaderComponent _menuCareerManagerLoader;
        private VisualLoaderComponent _playerCarLoader;
        private VisualLoaderComponent _racesPointLoader;
        private VisualLoaderComponent _fgAndVfxLoader;
        private VisualLoaderComponent _progressLineLoader;
        private Game.Components.Gameplay.CareerLayoutManagement _careerLayout;
        private Game.Components.Gameplay.LayoutManagement _layout;
        private Dictionary<string, VisualLoaderComponent> _initialLoaders;
        private Ixtarex.Engine.CameraComponent _menuCareerCamera;
        /// <summary>
        /// Held weakly so the camera that was main before the menu opened can be restored on hide
        /// without keeping it alive; the target is null until the first show.
        /// </summary>
        private WeakRef<Ixtarex.Engine.CameraComponent> _lastMainCameraRef = new WeakRef<Ixtarex.Engine.CameraComponent>(null);

        /// <summary>
        /// Index of the chapter whose assets are loaded, matched against RaceChapter.Index; it is
        /// also the chapter the wrap-around in NextChapter and PreviousChapter starts from.
        /// </summary>
        private int _currentChapterIndex = 0;
        private Ixtarex.Engine.Vector2 _screenSize;
        private Ixtarex.Engine.Line3 _topLeftLine;
        private Ixtarex.Engine.Line3 _topRightLine;
        private Ixtarex.Engine.Line3 _bottomLeftLine;

        private float _widthScreenSizeInWorld;
        private float _widthPlaneInWorld;
        private Vector3 _dirLeftToRightOfScreenNormalized;
        private Vector3 _dirToptoBottomOfScreenNormalized;

        /// <summary>
        /// Camera position with zero sideways offset, set by
        /// GetWidthOfBackgroundAndUpdateCameraPosition; every absolute camera move is this position
        /// plus an offset along the left-to-right direction.
        /// </summary>
        private Vector3 _defaultPositionCam = Vector3.NaN;
        /// <summary>
        /// Current sideways offset of the camera from _defaultPositionCam in world units; the left
        /// and right moves keep it between 0 and _widthPlaneInWorld minus _widthScreenSizeInWorld.
        /// </summary>
        private float _currentMoveOfTheCamera = 0;
        private Vector3 _defaultPositionOfLeftCornerFrustrum;

        private MenuCareerManager _menuCareerManager;

        public Action OnRacesPointsUpdated;
        public Action OnMenuCareerLoaded;
        public Action OnMenuCareerManagerLoaded;
        public Action OnMenuCareerChapterChanged;
        public Action OnFgLoaded;
        public Action OnCameraFrustrumChanged;
        public Action OnPlayerCarOnPosition;
        public bool IsPlayerCarOnPosition = false;
        public bool IsVisible = false;
        /// <summary>
        /// Depth offsets along the top-left screen ray: the spline goes 10 units back along the ray
        /// from this object, the race points and foreground 2 units forward from the spline, and
        /// the camera 30 units back from the background's top-left corner.
        /// </summary>
        private float _distancePointFromSpline = 2;
        private float _distCameraFromPlane = 30;
        private float _distSplineFromPlane = 10;
        private int _maxChapter;
        private bool _pointOnSplineUpdated = false;
        private DateTime _timeStartLoad;
        private Dictionary<string, GameObject> _parentGoToDeactivateOnShown = new Dictionary<string, GameObject>();
        /// <summary>
        /// Index of the last race whose state is None or MissingToken, or -1; set by
        /// UpdateRaceStatus and read for marker frames, the pulse position and where the car is
        /// placed.
        /// </summary>
        int _lastRaceIndexUnlocked = -1;
        bool _noRaceUnlockednThisChapter;
        bool _firstChapterAndNoRaceUnlocked;
        /// <summary>
        /// Index of the race right after _lastRaceIndexUnlocked when that race is blocked by
        /// points, car class or trophies, otherwise -1; its marker gets the nodeRed frame.
        /// </summary>
        int _nextraceInRedStatus;
        /// <summary>
        /// True when the most recent race in this chapter is the same race that was the last
        /// unlocked one at the previous status update, so the car is placed directly and the pulse
        /// is shown.
        /// </summary>
        private bool _alreadyShownCarMoveForThisRace = false;
        private bool _chapterJustCompleted = false;

        /// <summary>
        /// Vertex indices into the background mesh's vertex list that give its top-left and
        /// top-right corners; the background width and the camera's default position come from
        /// these two vertices.
        /// </summary>
        public int IndexOfLeftTopVertice { get; set; } = 0;
        public int IndexOfRightTopVertice { get; set; } = 7;
        
        public CareerLayoutManagement CareerLayout => _careerLayout;
        public bool IsInLoading { get; private set; } = false;
        public List<string> ParentPathToDeactivateOnShown { get; set; } = new List<string>();

        private bool _carCustoApplied = false;
        public float CarSpeed { get; set; } = 1;
        public float LineSpeed { get; set; } = 1;
        public float CameraSpeed { get; set; } = 1;
        private float _currentAspectRatio = 0;

        public string GoPathPulsingNode { get; set; } = "3d/VFX/ui/UI_level_spotlight.tx";
        private GameObject _pulsingNode = null;
        /// <summary>
        /// Frame numbers forced on each race marker's mixed sprite setting in
        /// UpdateRacesPointsOnSpline.
        /// </summary>
        private static int nodeAvailable = 1;
        private static int nodeCompleted = 2;
        private static int nodeLocked = 0;
        private static int nodeRed = 4;
        private static int nodeCurrent = 3;
        
        /// <summary>
        /// One entry per race of the current chapter, in race order, filled through
        /// UpdateRaceChapterStates.
        /// </summary>
        List<RaceState> _raceStates = new List<RaceState>();
        private RaceChapter _currentChapter;
        private RacingProgression _racingProgression;
        
        private CameraComponent _lastMainCamera => _lastMainCameraRef.Target;
        
        private Ixtarex.Engine.Vector3 _leftTopVertex;
        private Ixtarex.Engine.Vector3 _rightTopVertex;

        /// <summary>
        /// Total sideways distance of the current tweened camera move; a non-zero value both lets
        /// OnUpdate advance the tween and marks a move as running.
        /// </summary>
        private float _cameraMoveToDo = 0;
        
        /// <summary>
        /// The tween runs from 0 to _cameraMoveToDo, and each value is added to
        /// _cameraPosBeforeMove, the offset recorded when the move started.
        /// </summary>
        private Tween<float> _cameraMovement;
        private float _cameraPosBeforeMove = 0;
        public Action OnCameraMovementCompleted;

        private Ixtarex.VSS.AudioGlobalActorComponent _audioGlobalActorComponent;

        public int CurrentChapterIndex
        {
            get => _currentChapterIndex;
            set => _currentChapterIndex = value;
        }

        public MenuCareerManager MenuCareerManager => _menuCareerManager;

        public int RaceInRedStatus => _nextraceInRedStatus;

        public List<RaceState> RaceStates => _raceStates;

        public Vector3 LeftTopVertex
        {
            get => _leftTopVertex;
            set => _leftTopVertex = value;
        }

        public Vector3 RightTopVertex
        {
            get => _rightTopVertex;
            set => _rightTopVertex = value;
        }

        public Vector3 DirToptoBottomOfScreenNormalized
        {
            get => _dirToptoBottomOfScreenNormalized;
            set => _dirToptoBottomOfScreenNormalized = value;
        }

        /// <summary>
        /// True from the start of a timed move in MoveCameraToSpecificRace until
        /// FinishCameraMovement, or immediately false again when no move is needed.
        /// </summary>
        public bool IsCameraMoving { get; private set; } = false;

        /// <summary>
        /// Progress and validation result of one race, as given to UpdateRaceChapterStates.
        /// </summary>
        public class RaceState
        {
            public RacingProgression.RaceProg RaceProg { get; set; }

            public Race.EInvalidRaceReason RaceValidateReason { get; set; }
        }

        /// <summary>
        /// The two SafeLoader callbacks can arrive in either order; each calls OnCarInfoLoaded,
        /// which does nothing until both components are stored, so the car is resolved by whichever
        /// arrives second. Init runs at once, without waiting for them.
        /// </summary>
        public override void OnStart()
        {
            PlayerProgressionComponent.SafeLoader.OnLoad(this, progCmp =>
            {
                _playerProgressionComponent = progCmp;
                OnCarInfoLoaded();
            });
            
            RacingProgression.SafeLoader.OnLoad(this, racingProg =>
            {
                _racingProgression = racingProg;
                OnCarInfoLoaded();
            });
            
            Init();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        /// <summary>
        /// Advances the camera tween by the frame's delta time only while a move is pending;
        /// FinishCameraMovement sets _cameraMoveToDo back to 0, which stops further Play calls.
        /// </summary>
        public override void OnUpdate()
        {
            if (_cameraMovement != null && _cameraMoveToDo != 0)
            {
                _cameraMovement.Play(TimeSpan.FromSeconds(World.DeltaTime.Seconds), false);
            }
        }

        /// <summary>
        /// Opens the map at the given chapter, or swaps chapters when it is already visible, then
        /// shows the pulse only when the car move for this race was already shown. If the
        /// race-position manager is not loaded yet, UpdatePulse disables the pulse.
        /// </summary>
        [Ixtarex.Util.Verb]
        public void GoToChapter(int chapterIndex)
        {
            IsPlayerCarOnPosition = false;
            
            if (IsVisible)
            {
                UpdateChapter(chapterIndex);
            }
            else
            {
                ShowMenuCareeer(chapterIndex);
            }

            if (_alreadyShownCarMoveForThisRace)
            {
                UpdatePulse();
            }
            else
            {
                HidePulse();
            }
        }
        
        /// <summary>
        /// Wraps past the last chapter that has a spline: with 3 such chapters, index 2 gives (2 +
        /// 1) % 3 = 0. When hidden, the map opens at chapter 0, because ShowMenuCareeer gets no
        /// index.
        /// </summary>
        [Ixtarex.Util.Verb]
        public void NextChapter()
        {
            var nextChapter = (_currentChapterIndex + 1) % Data.RaceChapters.Table.Where(rc => rc.MC_splines != String.Empty).Count();
            
            if (IsVisible)
            {
                UpdateChapter(nextChapter);
            }
            else
            {
                ShowMenuCareeer();
            }
        }
        
        /// <summary>
        /// Steps back with the Mod extension instead of %, so that going back from 0 hands -1 and
        /// the chapter count to Mod. When the map is visible the camera is also returned to its
        /// default offset.
        /// </summary>
        [Ixtarex.Util.Verb]
        public void PreviousChapter()
        {
            int n = Data.RaceChapters.Table.Where(rc => rc.MC_splines != String.Empty).Count();
            var previousChapter = (_currentChapterIndex - 1).Mod(n);
            
            if (IsVisible)
            {
                UpdateChapter(previousChapter);
                ResetCameraPosition();
            }
            else
            {
                ShowMenuCareeer();
            }
        }
        
        /// <summary>
        /// Entries are appended one at a time, so calls must fill indices in ascending order from
        /// 0: with 3 entries, index 3 adds a fourth, while index 5 adds only one entry and then
        /// indexes past the end.
        /// </summary>
        public void UpdateRaceChapterStates(int raceIndex, RacingProgression.RaceProg raceProg, Race.EInvalidRaceReason raceReason)
        {
            if (raceIndex >= _raceStates.Count)
            {
                _raceStates.Add(new RaceState());
            }
            
            _raceStates[raceIndex].RaceProg = raceProg;
            _raceStates[raceIndex].RaceValidateReason = raceReason;
        }

        /// <summary>
        /// Fills the path-to-object cache for paths that resolve now; paths not found yet are
        /// retried later in EnableParentsObjects.
        /// </summary>
        private void cachePathOfGoToDeactivate()
        {
            foreach (var v in ParentPathToDeactivateOnShown)
            {
                if (_parentGoToDeactivateOnShown.TryGetValue(v, out var goCached) == false)
                {
                    var go = World.Root.FindObject(v);
                    if (go != null)
                    {
                        _parentGoToDeactivateOnShown.Add(v, go);
                    }
                }
            }
        }

        /// <summary>
        /// Applies show or hide to every object listed in ParentPathToDeactivateOnShown, skipping
        /// destroyed ones.
        /// </summary>
        private void EnableParentsObjects(bool enable)
        {
            foreach (var v in ParentPathToDeactivateOnShown)
            {
                // Objects not yet cached are looked up and cached here. Enabling sets Enabled and
                // clears the Hidden status; hiding only sets that status, rather than disabling the
                // object.
                if (_parentGoToDeactivateOnShown.TryGetValue(v, out var goCached) == false)
                {
                    var go = World.Root.FindObject(v);
                    if (go != null && !go.Destroyed)
                    {
                        if (enable)
                        {
                            go.Enabled = enable;
                        }
                        go.SetStatus(GameObject.StatusFlags.Hidden, !enable);

                        _parentGoToDeactivateOnShown.Add(v, go);
                    }
                }
                else
                {
                    if (goCached.Destroyed == false)
                    {
                        if (enable)
                        {
                            goCached.Enabled = enable;
                        }
                        goCached.SetStatus(GameObject.StatusFlags.Hidden, !enable);
                    }
                }
            }
        }

        /// <summary>
        /// Opening order matters: state is reset, the camera frustum is measured, the previous map
        /// is unloaded (which also detaches all handlers), the handlers are attached again, and
        /// only then are the loads started. The loaded callback runs when every tracked load has
        /// signalled.
        /// </summary>
        [Ixtarex.Util.Verb]
        public void ShowMenuCareeer(int chapterIndex = 0)
        {
            _carCustoApplied = false;
            IsInLoading = true;
            _timeStartLoad = DateTime.Now;
            _pointOnSplineUpdated = false;

            // Hides the listed scene objects while the map is shown; HideMenuCareer reverses this.
            EnableParentsObjects(false);

            // The chapter count only covers chapters with a non-empty spline path; UpdateChapter
            // uses it as the upper bound for switching.
            _maxChapter = Data.RaceChapters.Table.Where(rc => rc.MC_splines != String.Empty).Count();
            _currentChapterIndex = chapterIndex;
            _currentChapter = Data.RaceChapters.Table.Where(rc => rc.Index == chapterIndex).FirstOrDefault();

            // Finds the index of the most recent career race within this chapter, or -1 when it
            // belongs to another chapter. It is compared with _lastRaceIndexUnlocked from the last
            // UpdateRaceStatus call.
            int nextRaceIndex = _currentChapter.RaceList.Where(r => r.RaceID == _racingProgression.MostRecentRaceCareerMenuStr).FirstOrDefault()?.Index ?? -1;
            _alreadyShownCarMoveForThisRace = _lastRaceIndexUnlocked == nextRaceIndex 
                                              && nextRaceIndex != -1 
                                              && _lastRaceIndexUnlocked != -1;
            
            // Created synchronously so it exists before HidePulse and UpdatePulse touch it;
            // CanSave false keeps it out of saved data, and HideMenuCareer destroys it.
            _pulsingNode = World.Root.AddGameObjectFromFile(GoPathPulsingNode, null, null, null, CreateOptions.Synchronous);
            _pulsingNode.LocalScale = 0.7f * Vector3.One;
            _pulsingNode.CanSave = false;
            HidePulse();

            // Init may not have run yet, and the loaders, the camera and the audio component are
            // read below.
            if (_initialLoaders == null)
            {
                Init();
            }

            updateCameraFrustrumDimensions();
            
            var hudCommand = World.GetGlobalComponent<HUDCommandComponent>();
            hudCommand?.ShowFadeScreen(0);

            // Stores the current main camera to restore later, unless the menu camera is already
            // the stored one. A second show therefore does not overwrite the original camera with
            // the menu's own.
            if (_lastMainCamera != _menuCareerCamera)
            {
                _lastMainCameraRef.Target = World.MainCamera;
            }
            
            // Unloading also removes every handler from the loaders, so the subscriptions below
            // are attached once per show and do not pile up.
            unloadLastMenuCareer();
            
            // These callbacks do per-asset setup. The wait-event callbacks are attached separately
            // in addElementToTheLoadingList.
            _backgroundLoader.OnGameObjectLoaded += OnBackgroundLoaded;
            _fgAndVfxLoader.OnGameObjectLoaded += OnfgAndVfxLoaded;
            _playerCarLoader.OnGameObjectLoaded += OnCarLoaded;
            _splineLoader.OnGameObjectLoaded += OnSplineLoaded;
            _racesPointLoader.OnGameObjectLoaded += OnRacesPointsLoaded;
            _menuCareerManagerLoader.OnGameObjectLoaded += OnCareerManagerLoaded;
            _progressLineLoader.OnGameObjectLoaded += OnProgressLineLoaded;

            // Falls back to the first unlocked car or the first car in the table; OnCarInfoLoaded
            // then replaces it with the last car raced once both progression components are
            // available.
            if (_playerCarInfo == null)
            {
                _playerCarInfo = GetPlayerCar();
            }
            
            OnCarInfoLoaded();

            // The car is loaded small and disabled; OnCarLoaded enables it, and placement waits
            // for customization and the spline.
            _playerCarLoader.InitialScale = new Vector3(0.15f, 0.15f, 0.15f);
            _playerCarLoader.DisabledOnSpawn = true;
            _playerCarLoader.LoadGameObject(_playerCarInfo.ModelPath);

            // The spline loader runs generateAndSetPositionSpline as its external async step,
            // which builds the spline and may trigger car placement.
            _splineLoader.ExternalAsyncTask = generateAndSetPositionSpline;

            // The foreground is loaded directly and is not added to the wait list, so opening does
            // not wait for it; OnfgAndVfxLoaded positions it whenever it arrives.
            _fgAndVfxLoader.LoadGameObject(_currentChapter.MC_fgAndVfx, options: CreateOptions.DelayedActivation);
            addElementToTheLoadingList(_backgroundLoader, _currentChapter.MC_Background, options: CreateOptions.DelayedActivation, runWithoutTask: true);
            addElementToTheLoadingList(_menuCareerManagerLoader, _currentChapter.MC_racesPositions, options: CreateOptions.DelayedActivation, runWithoutTask: true);
            addElementToTheLoadingList(_splineLoader, _currentChapter.MC_splines, options: CreateOptions.DelayedActivation, runWithoutTask: true);
            addElementToTheLoadingList(_progressLineLoader, _currentChapter.MC_progressLines, options: CreateOptions.DelayedActivation, runWithoutTask: true);
            addElementToTheLoadingList(_racesPointLoader, "3d/CareerMap/RacesPos/CareerRacesPoints2.tx", options: CreateOptions.DelayedActivation, runWithoutTask: true);
            
            _audioGlobalActorComponent?.SetState("AE_ST_GameMode", "ST_GameMode_Career_Map");
            _audioGlobalActorComponent?.SetState("AE_ST_Career_Chapter", _currentChapter.CareerChapterMusic);

            _careerLayout = GameObject.GetComponent<CareerLayoutManagement>();
            if (_careerLayout != null)
            {
                _careerLayout.Enabled = true;
            }

            _layout = World.GetLayoutManagement();
            if (_layout != null)
            {
                _layout.Enabled = false;
            }
            
            // When all four tracked loaders run without a task, the map is marked loaded at once
            // and the wait list is cleared. Otherwise a background task blocks on each wait event
            // in turn and calls MenuCareerLoaded after the last one.
            if (_racesPointLoader.RunWithoutTask && _backgroundLoader.RunWithoutTask && _splineLoader.RunWithoutTask && _progressLineLoader.RunWithoutTask)
            {
                MenuCareerLoaded();
                _initialLoadingEvents.Clear();
            }
            else
            {
                Task.Run(() =>
                {
                    foreach (var v in _initialLoadingEvents)
                    {
                        v?.manualResetEvent?.WaitOne();
                    }
                }).GetAwaiter().OnCompleted(() => { MenuCareerLoaded(); });
            }
        }

        /// <summary>
        /// Prefers the first unlocked car in the profile's car list and otherwise the first car in
        /// the car table, so it returns null only when both are empty.
        /// </summary>
        private Data.Cars.Car GetPlayerCar()
        {
            var c = _playerProgressionComponent.CarInfos.Where(info => info != null && info.IsUnlocked).FirstOrDefault()?.Data;
            return c != null ? c : Data.Cars.Cars.Table.FirstOrDefault();
        }

        /// <summary>
        /// The manager comes from the loaded race-positions object; UpdateProgressLine, race point
        /// placement, car placement and the pulse all read it later.
        /// </summary>
        private void OnCareerManagerLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            _menuCareerManager = e.LoadedObject.GameObject.GetComponent<MenuCareerManager>();
            OnMenuCareerManagerLoaded?.Invoke();
        }

        void OnProgressLineLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            UpdateProgressLine();
        }


        /// <summary>
        /// Gives the manager the PathIndicator of the progress line once both the line and the car
        /// are loaded. Called on line load and again after car placement, so whichever comes last
        /// makes the link.
        /// </summary>
        public void UpdateProgressLine()
        {
            if (_progressLineLoader.LastObjectLoaded != null && _progressLineLoader.LastObjectLoaded.Destroyed == false && _playerCarLoader.LastObjectLoaded != null)
            {
                _menuCareerManager.PathIndicator = _progressLineLoader.LastObjectLoaded.GetComponent<PathIndicator>();
            }
        }

        /// <summary>
        /// The spline may already be built by generateAndSetPositionSpline when this fires, so the
        /// placement check is tried here too.
        /// </summary>
        private void OnSplineLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            checkifWeCanSetupCarOnSpline();
        }

        void OnfgAndVfxLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            // Foreground offset: back 10 along the top-left ray for the spline depth, then forward
            // 2, so it lies 8 units back, at the same depth as the race points.
            e.LoadedObject.GameObject.WorldPosition = GameObject.WorldPosition + (-_topLeftLine.NormalizedDirection * _distSplineFromPlane + _topLeftLine.NormalizedDirection * _distancePointFromSpline);
            var rootSpriteControllers = e.LoadedObject.GameObject.FindComponents<RootSpriteController>(GameExt.FindDirection.Leaf);
            foreach (RootSpriteController r in rootSpriteControllers)
            {
                r.OnMoveAndOrResizeInternal();
            }

            OnFgLoaded?.Invoke();
        }

        /// <summary>
        /// Loaders are looked up by Name in a dictionary, so each VisualLoaderComponent on this
        /// object needs a distinct name, as ToDictionary throws on a duplicate key. GetLoaderByName
        /// returns null for a missing name, and later code uses all seven loaders directly.
        /// </summary>
        public void Init()
        {
            _initialLoaders = GameObject.GetComponents<VisualLoaderComponent>()
                .ToDictionary(test => new string(test.Name.ToCharArray()), test => test);

            _splineLoader = GetLoaderByName("splineLoader");
            _backgroundLoader = GetLoaderByName("backgroundLoader");
            _playerCarLoader = GetLoaderByName("playerCarLoader");
            _racesPointLoader = GetLoaderByName("racesPointLoader");
            _fgAndVfxLoader = GetLoaderByName("fgAndVfxLoader");
            _progressLineLoader = GetLoaderByName("progressLineLoader");
            
            _menuCareerManagerLoader = GetLoaderByName("menuCareerManagerLoader");
            
            // The first CameraComponent found below this object becomes the menu camera, and its
            // aspect ratio is stored so OnBeforeRender can detect a change.
            _menuCareerCamera = GameObject.FindComponent<CameraComponent>(GameExt.FindDirection.Leaf);
            _currentAspectRatio = _menuCareerCamera.AspectRatio;

            updateCameraFrustrumDimensions();

            GameObject loaders = GameObject.AddGameObject(null, "loaders");
            loaders.CanSave = false;
            
            cachePathOfGoToDeactivate();
            // While the map is not visible the listed objects are enabled and unhidden.
            EnableParentsObjects(!IsVisible);

            _audioGlobalActorComponent = World.GetGlobalComponent<AudioGlobalActorComponent>();
        }

        /// <summary>
        /// Closing reverses opening: projectors on the car stop, the previous main camera is
        /// restored, assets are unloaded, hidden objects come back, the layouts are swapped back
        /// and the pulse node is destroyed.
        /// </summary>
        [Ixtarex.Util.Verb]
        public void HideMenuCareer(bool hideFadeScreen = true)
        {
            IsInLoading = true;
            
            if (_playerCarLoader.LastObjectLoaded != null)
            {
                GameDll.World.GetCustomizationProfile()?.StopAllProjector(_playerCarLoader.LastObjectLoaded);
            }
            
            _pointOnSplineUpdated = false;
            _currentChapterIndex = 0;
            
            var hudCommand = World.GetGlobalComponent<HUDCommandComponent>();
            if (hudCommand != null && hideFadeScreen)
            {
                hudCommand.ShowFadeScreen(hudCommand.FadingTimeDefault);
            }
        
            // The main camera is set back both before and after the unload. The second check
            // applies only if the stored camera is not already the main one.
            if (_lastMainCameraRef != null && _lastMainCameraRef.Target != null && _lastMainCameraRef.Target.Destroyed == false)
            {
                _lastMainCameraRef.Target.Main = true;
            }

            unloadLastMenuCareer();

            // The cache is cleared after re-enabling so the next show looks up the listed paths
            // again and does not reuse objects that may since have been replaced.
            EnableParentsObjects(true);
            _parentGoToDeactivateOnShown.Clear();

            if (_lastMainCamera != null && _lastMainCamera != World.MainCamera)
            {
                _lastMainCamera.Main = true;    
            }

            if (hudCommand != null && hideFadeScreen)
            {
                hudCommand.HideFadeScreen(500);
            }

            // A width of 0 makes OnBackgroundLoaded measure the background and reposition the
            // camera on the next show.
            _widthPlaneInWorld = 0;
            IsInLoading = false;

            if (_careerLayout != null)
            {
                _careerLayout.Enabled = false;
            }

            if (_layout != null)
            {
                _layout.Enabled = true;
            }

            HidePulse();
            _initialLoadingEvents?.Clear();
            // Cleared so the next show picks the car again instead of reusing this one.
            _playerCarInfo = null;
            _pulsingNode?.Destroy();
            _pulsingNode = null;
        }
        
        /// <summary>
        /// Switches chapters while the map stays visible, behind a fade. Assets reload only when
        /// the target index differs from the current one and lies in 0 to _maxChapter minus 1, so
        /// asking for the current chapter only resets the camera and music state.
        /// </summary>
        public void UpdateChapter(int chapterIndex)
        {
            _timeStartLoad = DateTime.Now;
            var hudCommand = World.GetGlobalComponent<HUDCommandComponent>();
            if (hudCommand != null)
            {
                hudCommand.ShowFadeScreen(hudCommand.FadingTimeDefault);
            }
            _pointOnSplineUpdated = false;
            IsInLoading = true;
            ResetCameraPosition();

            _currentChapter = Data.RaceChapters.Table.Where(rc => rc.Index == chapterIndex).FirstOrDefault();
            int nextRaceIndex = _currentChapter.RaceList.Where(r => r.RaceID == _racingProgression.MostRecentRaceCareerMenuStr).FirstOrDefault()?.Index ?? -1;
            _alreadyShownCarMoveForThisRace = _lastRaceIndexUnlocked == nextRaceIndex 
                                              && nextRaceIndex != -1
                                              && _lastRaceIndexUnlocked != -1;

            // Both branches reload the same set of assets; the foreground is not given the
            // runWithoutTask option.
            if (chapterIndex > _currentChapterIndex && chapterIndex < _maxChapter)
            {
                _fgAndVfxLoader.LoadGameObject(_currentChapter.MC_fgAndVfx);
                _splineLoader.ExternalAsyncTask = generateAndSetPositionSpline;
                _menuCareerManagerLoader.LoadGameObject(_currentChapter.MC_racesPositions, runWithoutTask: true);
                _splineLoader.LoadGameObject(_currentChapter.MC_splines, runWithoutTask: true);
                _backgroundLoader.LoadGameObject(_currentChapter.MC_Background, runWithoutTask: true);
                _progressLineLoader.LoadGameObject(_currentChapter.MC_progressLines, runWithoutTask: true);

                _currentChapterIndex = chapterIndex;
            }
            else if (chapterIndex < _currentChapterIndex && chapterIndex >= 0)
            {
                _fgAndVfxLoader.LoadGameObject(_currentChapter.MC_fgAndVfx);
                _splineLoader.ExternalAsyncTask = generateAndSetPositionSpline;
                _menuCareerManagerLoader.LoadGameObject(_currentChapter.MC_racesPositions, runWithoutTask: true);
                _splineLoader.LoadGameObject(_currentChapter.MC_splines, runWithoutTask: true);
                _backgroundLoader.LoadGameObject(_currentChapter.MC_Background, runWithoutTask: true);
                _progressLineLoader.LoadGameObject(_currentChapter.MC_progressLines, runWithoutTask: true);

                _currentChapterIndex = chapterIndex;
            }

            _audioGlobalActorComponent?.SetState("AE_ST_Career_Chapter", _currentChapter.CareerChapterMusic);
        }
        

        /// <summary>
        /// Runs as the spline loader's external task. Cancellation is checked again after the
        /// component lookup, so a load cancelled in between does not generate a spline.
        /// </summary>
        private void generateAndSetPositionSpline(VisualLoaderComponent.LoadedObject e)
        {
            // The loaded object is made non-active and moved back 10 units along the top-left
            // screen ray from this object.
            if (e.CancellationTokenSource.IsCancellationRequested == false)
            {
                e.GameObject.SetFlag(GameObject.FlagsType.DontSave, false);
                e.GameObject.SetStatus(GameObject.StatusFlags.Active, false);

                e.GameObject.WorldPosition = GameObject.WorldPosition + -_topLeftLine.NormalizedDirection * _distSplineFromPlane;
                var mesh = e.GameObject.FindComponent<MeshComponent>(GameExt.FindDirection.Leaf);
                if (mesh != null)
                {
                    SplineCreatorComponent splineCreator = mesh.GameObject.GetComponent<SplineCreatorComponent>() ?? mesh.GameObject.AddComponent<SplineCreatorComponent>();
                    // The spline is built as an open curve; only a successful build triggers the
                    // placement check.
                    if (e.CancellationTokenSource.IsCancellationRequested == false)
                    {
                        splineCreator.IsALoopSpline = false;
                        if (splineCreator != null && splineCreator.GenerateSpline(notShownOnExplorer: true))
                        {
                            checkifWeCanSetupCarOnSpline();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets IsVisible false, destroys the race-position manager, and for every loader removes
        /// its handlers and unloads its object. The generic wait-event handlers are removed from
        /// all loaders in the dictionary, including ones ShowMenuCareeer never subscribed.
        /// </summary>
        private void unloadLastMenuCareer()
        {
            IsVisible = false;
            
            if (_menuCareerManager != null && _menuCareerManager.GameObject.Destroyed == false)
            {
                _menuCareerManager.GameObject?.Destroy();
                _menuCareerManager = null;
            }
            // Each per-asset handler is removed before unloading, so an unload event does not run
            // setup code for an object being discarded.
            _playerCarLoader.OnGameObjectLoaded -= this.OnCarLoaded;
            _playerCarLoader.UnloadGameObject();
            _racesPointLoader.OnGameObjectLoaded -= this.OnRacesPointsLoaded;
            _racesPointLoader.UnloadGameObject();
            _splineLoader.OnGameObjectLoaded -= this.OnSplineLoaded;
            _splineLoader.UnloadGameObject();
            _backgroundLoader.OnGameObjectLoaded -= this.OnBackgroundLoaded;
            _backgroundLoader.UnloadGameObject();
            _fgAndVfxLoader.UnloadGameObject();
            _fgAndVfxLoader.OnGameObjectLoaded -= this.OnfgAndVfxLoaded;
            _menuCareerManagerLoader.UnloadGameObject();
            _menuCareerManagerLoader.OnGameObjectLoaded -= this.OnCareerManagerLoaded;
            _progressLineLoader.UnloadGameObject();
            _progressLineLoader.OnGameObjectLoaded -= this.OnProgressLineLoaded;
            
            foreach (var loader in _initialLoaders)
            {
                loader.Value.OnGameObjectLoaded -= this.OnGameObjectLoaded;
                loader.Value.OnGameObjectCanceled -= this.OnGameObjectCanceled;
                loader.Value.OnGameObjectDestroyed -= this.OnGameObjectDestroyed;
                loader.Value.UnloadGameObject();
            }

            _initialLoadingEvents.Clear();

            _splineLoader.ExternalAsyncTask = null;
        }

        /// <summary>
        /// Signals the wait event whose ID matches this loader and object ID; events for loads that
        /// were not tracked are ignored.
        /// </summary>
        private void triggerFinishEventForLoader(VisualLoaderComponent loader, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            var waitingEvent = _initialLoadingEvents.Where(ev => ev.ID == $"{loader.Name}-{e.LoadedObject.ID}").FirstOrDefault();
            if (waitingEvent == null)
                return;
            
            waitingEvent.manualResetEvent.Set();
        }

        /// <summary>
        /// Makes the menu camera the main camera and marks the map visible and no longer loading
        /// before notifying listeners.
        /// </summary>
        private void MenuCareerLoaded()
        {
            _menuCareerCamera.Main = true;
            IsVisible = true;
            IsInLoading = false;
            OnMenuCareerLoaded?.Invoke();
        }

        /// <summary>
        /// Customization callback; it unlocks the gate in checkifWeCanSetupCarOnSpline that
        /// placement waits on.
        /// </summary>
        private void OnCutomisationApplied()
        {
            _carCustoApplied = true;
            checkifWeCanSetupCarOnSpline();
        }

        /// <summary>
        /// Placement needs customization done and a built spline. Race points are updated once per
        /// load (guarded by _pointOnSplineUpdated) and the car only once it is loaded; then the
        /// spline object is disabled so it is not shown.
        /// </summary>
        private void checkifWeCanSetupCarOnSpline()
        {
            var splinecreatorComponent = _splineLoader.LastObjectLoaded?.FindComponent<SplineCreatorComponent>(GameExt.FindDirection.Leaf);
            if (_carCustoApplied && _splineLoader.LastObjectLoaded != null && splinecreatorComponent != null && splinecreatorComponent.Spline != null && splinecreatorComponent.SplineIsBuilt)
            {
                if (_racesPointLoader.LastObjectLoaded != null && _pointOnSplineUpdated == false)
                {
                    UpdateRacesPointsOnSpline(ref splinecreatorComponent);
                }

                if (_playerCarLoader.LastObjectLoaded != null)
                {
                    setupPlayerCarOnSpline(splinecreatorComponent);
                }

                // This runs every time the gate passes, whether or not the points or the car were
                // handled.
                splinecreatorComponent.GameObject.Enabled = false;
            }
        }

        /// <summary>
        /// Enables the loaded car and applies customization, or marks customization as done at once
        /// when there is no profile or the profile is empty.
        /// </summary>
        private void OnCarLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            if (_playerCarLoader.LastObjectLoaded != null)
            {
                _playerCarLoader.LastObjectLoaded.Enabled = true;
                
                var carMeshComponents = _playerCarLoader.LastObjectLoaded.GetChildByName("carpaint", true)?.GetComponent<MeshComponent>();

                if (GameDll.World.GetCustomizationProfile() == null || GameDll.World.GetCustomizationProfile().CarCustomizations.Count == 0)
                {
                    OnCutomisationApplied();
                }
                else
                {
                    // While customization runs, the car is kept one unit in front of the menu
                    // camera; placement on the spline moves it later.
                    _playerCarLoader.LastObjectLoaded.WorldPosition = _menuCareerCamera.GameObject.WorldPosition + _menuCareerCamera.GameObject.Front;

                    GameDll.World.GetCustomizationProfile()?.ApplyAllCustomization(_playerCarInfo.CarID, _playerCarLoader.LastObjectLoaded, false, OnCutomisationApplied);
                }

                checkifWeCanSetupCarOnSpline();
            }
        }

        /// <summary>
        /// Places race points only if the spline is already built; otherwise
        /// checkifWeCanSetupCarOnSpline does it after the build.
        /// </summary>
        private void OnRacesPointsLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            VisualLoaderComponent loader = (VisualLoaderComponent)sender;
            var splinecreatorComponent = _splineLoader.LastObjectLoaded?.FindComponent<SplineCreatorComponent>(GameExt.FindDirection.Leaf);
            if (splinecreatorComponent != null && splinecreatorComponent.SplineIsBuilt 
                                               && _pointOnSplineUpdated == false
                                               && _racesPointLoader.LastObjectLoaded != null)
            {
                UpdateRacesPointsOnSpline(ref splinecreatorComponent);
            }
        }

        /// <summary>
        /// Only the first background after a show sets the camera, because HideMenuCareer resets
        /// _widthPlaneInWorld to 0; later resizes go through updateCameraView.
        /// </summary>
        private void OnBackgroundLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            VisualLoaderComponent loader = (VisualLoaderComponent)sender;
            if (_widthPlaneInWorld == 0)
            {
                GetWidthOfBackgroundAndUpdateCameraPosition(loader.LastObjectLoaded);
            }
        }

        /// <summary>
        /// Subscribes the wait-event handlers, adds an unset event keyed by the loader name and its
        /// LastID read before loading, and then starts the load.
        /// </summary>
        private void addElementToTheLoadingList(VisualLoaderComponent loader, string path, CreateOptions options = CreateOptions.None, bool runWithoutTask = false)
        {
            loader.OnGameObjectLoaded += OnGameObjectLoaded;
            loader.OnGameObjectCanceled += OnGameObjectCanceled;
            loader.OnGameObjectDestroyed += OnGameObjectDestroyed;

            _initialLoadingEvents.Add(new MenuRoomComponent.WaitingEvent());
            var i = _initialLoadingEvents.Count() - 1;
            _initialLoadingEvents[i].manualResetEvent = new ManualResetEvent(false);
            _initialLoadingEvents[i].ID = $"{loader.Name}-{loader.LastID}";

            var id = loader.LoadGameObject(path, options: options, runWithoutTask: runWithoutTask);
        }

        /// <summary>
        /// Destroyed, cancelled and loaded outcomes all signal the same wait event, so the waiting
        /// task in ShowMenuCareeer is not left blocked by a load that fails or is cancelled.
        /// </summary>
        private void OnGameObjectDestroyed(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            VisualLoaderComponent loader = (VisualLoaderComponent)sender;
            triggerFinishEventForLoader(loader, e);
        }

        private void OnGameObjectCanceled(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            VisualLoaderComponent loader = (VisualLoaderComponent)sender;
            triggerFinishEventForLoader(loader, e);
        }

        private void OnGameObjectLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            VisualLoaderComponent loader = (VisualLoaderComponent)sender;
            triggerFinishEventForLoader(loader, e);
        }

        /// <summary>
        /// Acts only once both progression components are set. It prefers the car last used in a
        /// race and otherwise uses GetPlayerCar.
        /// </summary>
        void OnCarInfoLoaded()
        {
            if (_playerProgressionComponent != null && _racingProgression != null)
            {
                if (!string.IsNullOrEmpty(_racingProgression.LastCarUsedToRace))
                {
                    _playerCarInfo = _playerProgressionComponent.CarInfos.Where(c => c.Data.CarID == _racingProgression.LastCarUsedToRace)
                            .FirstOrDefault()?.Data;
                }
                else
                {
                    _playerCarInfo = GetPlayerCar();
                }
            }
        }
        
        /// <summary>
        /// Both the race-position manager and the spline are needed. For each child of the
        /// race-points object that has a matching race position, the point on the spline is cached
        /// and the child is moved there, shifted 2 units along the top-left screen ray.
        /// </summary>
        [Ixtarex.Util.Verb]
        // use to place race btn according to line pos
        public void UpdateRacesPointsOnSpline(ref SplineCreatorComponent _splineCreatorComponent)
        {
            if (_menuCareerManager != null && _splineCreatorComponent != null)
            {
                for (int i = 0; i < _racesPointLoader.LastObjectLoaded.ChildrenCount; i++)
                {
                    if (i < _menuCareerManager.RacePositions.Count)
                    {
                        _menuCareerManager.RacePositions[i].LastPosOnSpline = _splineCreatorComponent.Spline.GetPoint(_menuCareerManager.RacePositions[i].PosOnSpline);
                        var go = _racesPointLoader.LastObjectLoaded.Children.ElementAt(i);
                        go.WorldPosition = _menuCareerManager.RacePositions[i].LastPosOnSpline + _topLeftLine.NormalizedDirection * _distancePointFromSpline;

                        var state = _raceStates.ElementAt(i);
                        var rootSpriteController = go.FindComponents<SpriteGenericComponent>(GameExt.FindDirection.Leaf).FirstOrDefault();
                        var spriteMixedSetting = rootSpriteController.SpriteSetting as SpriteGenericComponent.SpriteSettingAdvancedMixed_cl;
                        // Frame priority: last unlocked race gives nodeCurrent, the blocked next
                        // race gives nodeRed, a race valid or only missing a token gives
                        // nodeCompleted with gold and nodeAvailable without, and any other reason
                        // gives nodeLocked. For example, race 1 unlocked, race 2 blocked by points
                        // and race 0 with gold give frames 3, 4, 2.
                        spriteMixedSetting.ForceCurrentFrame = (i == _lastRaceIndexUnlocked ? nodeCurrent : 
                            i == _nextraceInRedStatus ? nodeRed : 
                            (state.RaceValidateReason == Race.EInvalidRaceReason.None || 
                             state.RaceValidateReason == Race.EInvalidRaceReason.MissingToken) ? 
                            (state.RaceProg.HasGold) ? nodeCompleted : nodeAvailable : nodeLocked);

                        var rootSpriteController2 = go.FindComponent<RootSpriteController>(GameExt.FindDirection.Leaf);
                        rootSpriteController2.OnMoveAndOrResizeInternal();
                    }
                }

                OnRacesPointsUpdated?.Invoke();
            }
            // Set even when the manager or spline is missing, so this load will not place the
            // points again.
            _pointOnSplineUpdated = true;
        }

        /// <summary>
        /// Debug verb: it rebuilds the debug object's children and builds one deviation spline per
        /// race position around its cached spline point plus its parking offset, storing the in and
        /// out positions. It expects UpdateRacesPointsOnSpline to have run so LastPosOnSpline is
        /// set.
        /// </summary>
        [Ixtarex.Util.Verb]
        public void GenerateSplineDeviationForPoint()
        {
            
            GameObject dbgGo = GameApplication.Instance.World.Root.FindObject("tempsDbgGo");

            if (dbgGo == null)
            {
                dbgGo = GameApplication.Instance.World.Root.AddGameObject(null, "tempsDbgGo");
            }
            
            GameObject parentGoForDbgSpline = dbgGo;
            
            if (parentGoForDbgSpline.ChildrenCount > 0)
            {
                parentGoForDbgSpline.DestroyAllChildren();
            }
            var splinecreatorComponent = _splineLoader.LastObjectLoaded?.FindComponent<SplineCreatorComponent>(GameExt.FindDirection.Leaf);
            if (splinecreatorComponent != null)
            {
                foreach (var _menuCareerRacePos in _menuCareerManager.RacePositions)
                {
                    _menuCareerRacePos.Spline = Game.Components.Util.BezierSolutionPhantom.SplineUtils.buildDeviationSpline(ref splinecreatorComponent, _menuCareerRacePos.LastPosOnSpline + _menuCareerRacePos.OffsetForParkingPlace, _menuCareerRacePos.RangeSplineDeviationBetweenInAndOut, 
                        out var inPos, out var outPos, _splineLoader.LastObjectLoaded, -1f, 0.1f);
                    _menuCareerRacePos.inPosN = inPos;
                    _menuCareerRacePos.outPosN = outPos;
                    _menuCareerRacePos.Spline.ShowDebugSplineTrajectory();
                }
            }
        }

        /// <summary>
        /// Expects at least one race state, since it reads the first and last entries directly.
        /// </summary>
        public void UpdateRaceStatus()
        {
            var f = _raceStates.FirstOrDefault();
            
            // && binds tighter than ||: the branch is taken when the first race is valid or only
            // missing a token and lacks bronze, or when the last race lacks bronze.
            if ((f.RaceValidateReason == Race.EInvalidRaceReason.MissingToken 
                 || f.RaceValidateReason == Race.EInvalidRaceReason.None)
                && f.RaceProg.HasBronze == false
                || _raceStates.LastOrDefault().RaceProg.HasBronze == false
               )
            {
                // Index of the last race that is valid or only missing a token. With no such race,
                // LastOrDefault gives null and IndexOf returns -1.
                _lastRaceIndexUnlocked = _raceStates.IndexOf(_raceStates.Where(r => r.RaceValidateReason == Race.EInvalidRaceReason.MissingToken || r.RaceValidateReason == Race.EInvalidRaceReason.None).LastOrDefault());
            }
            else
            {
                _lastRaceIndexUnlocked = -1;
            }

            _noRaceUnlockednThisChapter = _lastRaceIndexUnlocked == -1;
            _firstChapterAndNoRaceUnlocked = _lastRaceIndexUnlocked == -1 && _currentChapterIndex == 0;
            // For example, with states [None, None, InsuffisantPP], the last unlocked index is 1
            // and race 2 becomes the blocked one; a race after it with any other reason gives -1.
            _nextraceInRedStatus = (_lastRaceIndexUnlocked != -1 &&
                                    _lastRaceIndexUnlocked + 1 < _raceStates.Count &&
                                    (_raceStates.ElementAt(_lastRaceIndexUnlocked + 1).RaceValidateReason == Race.EInvalidRaceReason.InsuffisantPP ||
                                     _raceStates.ElementAt(_lastRaceIndexUnlocked + 1).RaceValidateReason == Race.EInvalidRaceReason.InvalidCarClass ||
                                     _raceStates.ElementAt(_lastRaceIndexUnlocked + 1).RaceValidateReason == Race.EInvalidRaceReason.MissingTrophies))
                ? (_lastRaceIndexUnlocked + 1)
                : -1;
        }

        /// <summary>
        /// Places the car and progress line once per show (IsPlayerCarOnPosition guards repeats),
        /// chooses the race index to start from, moves the camera to the car, removes the fade and
        /// raises OnPlayerCarOnPosition.
        /// </summary>
        private void setupPlayerCarOnSpline(SplineCreatorComponent _splinecreatorComponent)
        {
            if(IsPlayerCarOnPosition)
                return;
            
            var race = _currentChapter.RaceList.Where(r => r.RaceID == _racingProgression.MostRecentRaceCareerMenuStr).FirstOrDefault();
            // A chapter counts as just completed when no race is unlocked here but the most recent
            // career race belongs to this chapter.
            _chapterJustCompleted = _lastRaceIndexUnlocked == -1 && race != null;
            
            // Equivalent to first-chapter-and-none-unlocked and not just completed; a just
            // completed chapter 0 takes the completed path instead.
            _firstChapterAndNoRaceUnlocked = (_firstChapterAndNoRaceUnlocked == true && _chapterJustCompleted == true) == false && _firstChapterAndNoRaceUnlocked;

            if (!_noRaceUnlockednThisChapter || _firstChapterAndNoRaceUnlocked || _chapterJustCompleted)
            {
                // The starting race is the last unlocked one, moved back to the most recent race
                // when that race is at least one behind. For example, unlocked 3 and most recent 2
                // give 2; a just completed chapter of 5 races gives 4.
                int _lastRaceIndexCompletedThisNextRace = _lastRaceIndexUnlocked;

                var nextRaceIndex = _currentChapter.RaceList.Where(r => r.RaceID == _racingProgression.MostRecentRaceCareerMenuStr).FirstOrDefault()?.Index ?? -1;
                
                if (_noRaceUnlockednThisChapter == false 
                    && nextRaceIndex != _lastRaceIndexUnlocked 
                    && (_lastRaceIndexUnlocked - nextRaceIndex) >= 1)
                {
                    _lastRaceIndexCompletedThisNextRace = nextRaceIndex;
                }
            
                if (_chapterJustCompleted)
                {
                    _lastRaceIndexCompletedThisNextRace = _currentChapter.RaceList.Count - 1;
                }

                // Fresh start with the car and line added with no start index and the camera at
                // its default offset. When the move was already shown, the line is added first
                // with initialPointPosition, and otherwise the car goes first; both of these cases
                // scroll the camera to the car.
                if (_firstChapterAndNoRaceUnlocked)
                {
                    _menuCareerManager.AddCar(true, _playerCarLoader.LastObjectLoaded, _splinecreatorComponent, CarSpeed);
                    _menuCareerManager.AddLine(true, _playerCarLoader.LastObjectLoaded.AddGameObject(), _splinecreatorComponent, LineSpeed);
                    ResetCameraPosition();
                }
                else if (_alreadyShownCarMoveForThisRace)
                {
                    _menuCareerManager.AddLine(true, _playerCarLoader.LastObjectLoaded.AddGameObject(), _splinecreatorComponent, LineSpeed, initialPointPosition: _lastRaceIndexCompletedThisNextRace);
                    _menuCareerManager.AddCar(true, _playerCarLoader.LastObjectLoaded, _splinecreatorComponent, CarSpeed, 0, _lastRaceIndexCompletedThisNextRace);
                    MoveCameraToSeeThisPosition(_playerCarLoader.LastObjectLoaded.WorldPosition);
                }
                else
                {
                    _menuCareerManager.AddCar(true, _playerCarLoader.LastObjectLoaded, _splinecreatorComponent, CarSpeed, 0, _lastRaceIndexCompletedThisNextRace);
                    _menuCareerManager.AddLine(true, _playerCarLoader.LastObjectLoaded.AddGameObject(), _splinecreatorComponent, LineSpeed, 0, _lastRaceIndexCompletedThisNextRace);
                    MoveCameraToSeeThisPosition(_playerCarLoader.LastObjectLoaded.WorldPosition);
                }
            }
            else
            {
                // With nothing to show in this chapter, the car is parked at a fixed point far
                // from the map instead of on the spline.
                _playerCarLoader.LastObjectLoaded.WorldPosition = new Vector3(9999, 9999, 9999);
                ResetCameraPosition();
            }
            
            UpdateProgressLine();

            var hudCommand = World.GetGlobalComponent<HUDCommandComponent>();
            if (hudCommand != null && hudCommand.IsFadeVisible())
            {
                hudCommand.HideFadeScreen(0);
            }

            IsPlayerCarOnPosition = true;
            IsInLoading = false;
            OnPlayerCarOnPosition?.Invoke();
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public VisualLoaderComponent GetLoaderByName(string loaderName)
        {
            return _initialLoaders.ContainsKey(loaderName) ? _initialLoaders[loaderName] : null;
        }

        
        /// <summary>
        /// Goes back to the default position and zero offset. Does nothing before the first
        /// background measurement or without a camera.
        /// </summary>
        public void ResetCameraPosition()
        {
            if (_menuCareerCamera != null && _defaultPositionCam != Vector3.NaN)
            {
                _currentMoveOfTheCamera = 0;
                _menuCareerCamera.GameObject.WorldPosition = _defaultPositionCam;
            }
        }

        /// <summary>
        /// Re-measures the frustum and background and keeps the previous sideways offset, capped at
        /// the new maximum: an old offset of 40 with a plane width of 60 and screen width of 25
        /// becomes 35.
        /// </summary>
        public void updateCameraView()
        {
            var oldCameraPos = _currentMoveOfTheCamera;
            _currentMoveOfTheCamera = 0;
            updateCameraFrustrumDimensions();
            GetWidthOfBackgroundAndUpdateCameraPosition(_backgroundLoader.LastObjectLoaded);
            oldCameraPos = GameMath.Min(_widthPlaneInWorld - _widthScreenSizeInWorld, oldCameraPos);
            MoveCameraToPosInLength(oldCameraPos);
        }


        /// <summary>
        /// The camera is moved to the origin first, so the screen-corner rays and their start
        /// points are computed from the origin; callers must set the camera position again
        /// afterwards.
        /// </summary>
        [Ixtarex.Util.Verb]
        void updateCameraFrustrumDimensions()
        {
            _menuCareerCamera.GameObject.WorldPosition = Vector3.Zero;
            _screenSize = new Ixtarex.Engine.Vector2(RenderTarget.ScreenRenderTarget.Width, RenderTarget.ScreenRenderTarget.Height);
            _topLeftLine = _menuCareerCamera.ScreenToWorld(new Ixtarex.Engine.Vector2(0f, 0f), _screenSize);
            _topRightLine = _menuCareerCamera.ScreenToWorld(new Ixtarex.Engine.Vector2(_screenSize.X, 0f), _screenSize);
            _bottomLeftLine = _menuCareerCamera.ScreenToWorld(new Ixtarex.Engine.Vector2(0, _screenSize.Y), _screenSize);

            // The world width of the screen is the distance between the start points of the
            // top-left and top-right rays; the same vector, normalized, is the sideways movement
            // axis.
            _dirLeftToRightOfScreenNormalized = _topRightLine.Start - _topLeftLine.Start;
            _widthScreenSizeInWorld = _dirLeftToRightOfScreenNormalized.Length;
            _dirLeftToRightOfScreenNormalized = _dirLeftToRightOfScreenNormalized.GetNormalized();

            _dirToptoBottomOfScreenNormalized = (_bottomLeftLine.Start - _topLeftLine.Start).GetNormalized();
        }
        
        /// <summary>
        /// Measures the background from its two configured top vertices and moves the camera so the
        /// screen's top-left ray start lands on the background's top-left vertex, 30 units back
        /// along the ray.
        /// </summary>
        public void GetWidthOfBackgroundAndUpdateCameraPosition(GameObject gameObject)
        {
            var meshRenderer = gameObject.FindComponent<MeshComponent>(GameExt.FindDirection.Leaf);
            var vertice = meshRenderer.GetAllVertexPositions();
            
            Vector3 offsetPlaneFromBase;
            var screenTopLeftPos = _topLeftLine.Start;

            // Vertex positions are turned into world positions by adding the mesh object's world
            // position.
            _leftTopVertex = vertice.ElementAt(IndexOfLeftTopVertice) + meshRenderer.GameObject.WorldPosition;
            _rightTopVertex = vertice.ElementAt(IndexOfRightTopVertice) + meshRenderer.GameObject.WorldPosition;
            _widthPlaneInWorld = (_rightTopVertex - _leftTopVertex).Length;
            
            offsetPlaneFromBase = _leftTopVertex - screenTopLeftPos;
            
            
            // The absolute assignment on the next line decides the final position, taken from the
            // origin to match the origin-based rays of updateCameraFrustrumDimensions.
            _menuCareerCamera.GameObject.WorldPosition += offsetPlaneFromBase + -_topLeftLine.NormalizedDirection * _distCameraFromPlane;
            _defaultPositionCam = _menuCareerCamera.GameObject.WorldPosition = Vector3.Zero + offsetPlaneFromBase + -_topLeftLine.NormalizedDirection * _distCameraFromPlane;
            // The top-left frustum point at the default position is the origin of the movement
            // line used by MoveCameraToSeeThisPosition and MoveCameraToSpecificRace.
            _defaultPositionOfLeftCornerFrustrum = _menuCareerCamera.ScreenToWorld(new Ixtarex.Engine.Vector2(0f, 0f), _screenSize).Start;
        }

        [Verb]
        public void MoveCameraToTheLeft()
        {
            MoveCameraToTheLeft(0.5f);
        }

        /// <summary>
        /// Moves left by a fraction of the screen width, clamped at offset 0: width 20 and 0.5 give
        /// 10, so from offset 4 the offset becomes 0 and the camera moves back only 4.
        /// </summary>
        public void MoveCameraToTheLeft(float movePerc)
        {
            var length = _widthScreenSizeInWorld * movePerc;
            var oldCameraPos = _currentMoveOfTheCamera;
            _currentMoveOfTheCamera = GameMath.Max(_currentMoveOfTheCamera - length, 0f);
            _menuCareerCamera.GameObject.WorldPosition -= _dirLeftToRightOfScreenNormalized * (oldCameraPos - _currentMoveOfTheCamera);
        }
        
        /// <summary>
        /// Projects the point onto a line through the default top-left frustum point along the
        /// screen axis, then centres it: a distance of 30 with a screen width of 20 gives offset
        /// 20, clamped to the range 0 to plane minus screen width. Points whose projection falls
        /// left of that origin fail the dot test and leave the camera where it is.
        /// </summary>
        public void MoveCameraToSeeThisPosition(Vector3 position)
        {
            var mouvementLine = new Line3(_defaultPositionOfLeftCornerFrustrum, _defaultPositionOfLeftCornerFrustrum + (_dirLeftToRightOfScreenNormalized * 1000f));
            var perpendicular = mouvementLine.ProjectPoint(position);
            var posCentered = (_defaultPositionOfLeftCornerFrustrum - perpendicular);
            var mouvementLength = posCentered.Length;
            var newPos = GameMath.Clamp(mouvementLength - (_widthScreenSizeInWorld / 2), 0, _widthPlaneInWorld - _widthScreenSizeInWorld);

            if (posCentered.GetNormalized().Dot(_dirLeftToRightOfScreenNormalized) < 0)
            {
                MoveCameraToPosInLength(newPos);
            }
        }
        
        /// <summary>
        /// Same centring as MoveCameraToSeeThisPosition, using the race's cached spline point. With
        /// a time per unit of length given, the move becomes a tween whose duration scales with
        /// distance and inversely with CameraSpeed; otherwise the camera jumps.
        /// </summary>
        public void MoveCameraToSpecificRace(int raceIndex, int timeToDoOneLengthItInMs = -1)
        {
            var mouvementLine = new Line3(_defaultPositionOfLeftCornerFrustrum, _defaultPositionOfLeftCornerFrustrum + (_dirLeftToRightOfScreenNormalized * 1000f));
            var pos = MenuCareerManager.RacePositions[raceIndex].LastPosOnSpline;
            var perpendicular = mouvementLine.ProjectPoint(pos);
            var posCentered = (_defaultPositionOfLeftCornerFrustrum - perpendicular);
            var mouvementLength = posCentered.Length;
            var newPos = GameMath.Clamp(mouvementLength - (_widthScreenSizeInWorld / 2), 0, _widthPlaneInWorld - _widthScreenSizeInWorld);

            if (posCentered.GetNormalized().Dot(_dirLeftToRightOfScreenNormalized) < 0)
            {
                if (timeToDoOneLengthItInMs != -1)
                {
                    // Time per unit of distance divided by CameraSpeed, which is floored at 0.01:
                    // 100 ms with speed 2 gives 50 ms, and a move of 12 units then lasts 600 ms.
                    timeToDoOneLengthItInMs = GameMath.FloorInt(timeToDoOneLengthItInMs / GameMath.Max(0.01f, CameraSpeed));   
                    IsCameraMoving = true;
                    if (_cameraMovement != null)
                    {
                        _cameraMovement.OnUpdate -= UpdateCameraMovement;
                        _cameraMovement.OnFinish -= FinishCameraMovement;
                        _cameraMovement = null;
                    }
                    // A move already running is dropped by detaching its handlers; the new
                    // distance is measured from the current offset, and a zero distance completes
                    // at once.
                    _cameraMoveToDo = newPos - _currentMoveOfTheCamera;
                    if (_cameraMoveToDo == 0)
                    {
                        IsCameraMoving = false;
                        OnCameraMovementCompleted?.Invoke();
                        return;
                    }
                    // Easing sine in-out from 0 to the full distance; the starting offset is
                    // recorded below so UpdateCameraMovement can add each tweened value to it.
                    _cameraMovement = new Tween<float>(new TimeSpan(0, 0, 0, 0, GameMath.FloorInt(GameMath.Abs(_cameraMoveToDo) * timeToDoOneLengthItInMs)),
                        0, _cameraMoveToDo, Interpolation.Lerp, Ixtarex.Engine.UI.Animation.Easing.Sine.EaseInOut);
                    _cameraMovement.OnUpdate += UpdateCameraMovement;
                    _cameraMovement.OnFinish += FinishCameraMovement;
                    _cameraPosBeforeMove = _currentMoveOfTheCamera;
                }
                else
                {
                    MoveCameraToPosInLength(newPos);   
                }
            }
        }

        /// <summary>
        /// Ignored after the move has finished, when _cameraMoveToDo is back at 0.
        /// </summary>
        public void UpdateCameraMovement(float value, float progress)
        {
            if (_cameraMoveToDo != 0)
            {
                MoveCameraToPosInLength(_cameraPosBeforeMove + value);
            }
        }

        /// <summary>
        /// Raises completion only once per move, because resetting _cameraMoveToDo to 0 makes later
        /// calls skip.
        /// </summary>
        public void FinishCameraMovement()
        {
            if (_cameraMoveToDo != 0)
            {
                IsCameraMoving = false;
                OnCameraMovementCompleted?.Invoke();
                _cameraMoveToDo = 0;
                _cameraPosBeforeMove = 0;
            }
        }

        [Verb]
        public void MoveCameraToTheRight()
        {
            MoveCameraToTheRight(0.5f);
        }
        
        /// <summary>
        /// The fraction is of the screen width, not of the background width: 0.5 with width 20
        /// gives offset 10. There is no clamp here.
        /// </summary>
        public void MoveCameraToPosInPerc(float positionPerc)
        {
            var length = _widthScreenSizeInWorld * (positionPerc);
            _menuCareerCamera.GameObject.WorldPosition = _defaultPositionCam + _dirLeftToRightOfScreenNormalized * length;
            _currentMoveOfTheCamera = _widthScreenSizeInWorld * positionPerc;
        }
        
        /// <summary>
        /// Absolute move along the sideways axis; no clamp is applied, so callers pass an offset
        /// already limited to the plane.
        /// </summary>
        public void MoveCameraToPosInLength(float positionLength)
        {
            _menuCareerCamera.GameObject.WorldPosition = _defaultPositionCam + _dirLeftToRightOfScreenNormalized * positionLength;
            _currentMoveOfTheCamera = positionLength;
        }

        /// <summary>
        /// Moves right by a fraction of the screen width, clamped at plane minus screen width: with
        /// a plane of 60 and a screen of 20 the limit is 40, so from 35 a step of 10 stops at 40
        /// and moves only 5.
        /// </summary>
        public void MoveCameraToTheRight(float movePerc)
        {
            var length = _widthScreenSizeInWorld * movePerc;
            var oldCameraPos = _currentMoveOfTheCamera;
            _currentMoveOfTheCamera = GameMath.Min(_currentMoveOfTheCamera + length, _widthPlaneInWorld - _widthScreenSizeInWorld);
            
            _menuCareerCamera.GameObject.WorldPosition += _dirLeftToRightOfScreenNormalized * (_currentMoveOfTheCamera - oldCameraPos);
        }

        /// <summary>
        /// Vertical moves use the screen width for the step and do not change the tracked sideways
        /// offset; ResetCameraPosition undoes them.
        /// </summary>
        public void MoveCameraToTheTop(float movePerc)
        {
            var length = _widthScreenSizeInWorld * movePerc;
            _menuCareerCamera.GameObject.WorldPosition -= _dirToptoBottomOfScreenNormalized * length;
        }

        public void MoveCameraToTheBottom(float movePerc)
        {
            var length = _widthScreenSizeInWorld * movePerc;
            _menuCareerCamera.GameObject.WorldPosition += _dirToptoBottomOfScreenNormalized * length;
        }

        /// <summary>
        /// Uses the screen size captured at the last frustum update, so results follow the size of
        /// that update.
        /// </summary>
        public Vector2 getPositionOnScreenForRaceBtn(MenuCareerManager.RacePosition racePosition)
        {
            return _menuCareerCamera.WorldToScreen(racePosition.LastPosOnSpline, _screenSize);
        }
        
        public Vector2 getPositionOnScreen(Vector3 position)
        {
            return _menuCareerCamera.WorldToScreen(position, _screenSize);
        }

        /// <summary>
        /// Puts the spotlight on the last unlocked race's cached spline point, or hides it when no
        /// race is unlocked or the manager is not loaded.
        /// </summary>
        public void UpdatePulse()
        {
            if (_pulsingNode != null)
            {
                if (_lastRaceIndexUnlocked != -1 && _menuCareerManager != null)
                {
                    _pulsingNode.WorldPosition = _menuCareerManager.RacePositions[_lastRaceIndexUnlocked].LastPosOnSpline;
                    _pulsingNode.Enabled = true;
                }
                else
                {
                    _pulsingNode.Enabled = false;
                }
            }
        }

        public void HidePulse()
        {
            if (_pulsingNode != null)
            {
                _pulsingNode.Enabled = false;
            }
        }

        /// <summary>
        /// Debug menu entries that find the first MenuCareerLoader in the world and nudge its
        /// camera by 2 percent of the screen width.
        /// </summary>
        [Ixtarex.Engine.UI.Diagnostics.Debug("Menus")]
        public static void MenuCareerMoveCameraToLeft()
        {
            var rootRoom = GameApplication.Instance.World.Root.FindComponent<MenuCareerLoader>(GameExt.FindDirection.Leaf);
            if (rootRoom != null)
            {
                rootRoom.MoveCameraToTheLeft(0.02f);
            }
        }
        
        [Ixtarex.Engine.UI.Diagnostics.Debug("Menus")]
        public static void MenuCareerMoveCameraToRight()
        {
            var rootRoom = GameApplication.Instance.World.Root.FindComponent<MenuCareerLoader>(GameExt.FindDirection.Leaf);
            if (rootRoom != null)
            {
                rootRoom.MoveCameraToTheRight(0.02f);
            }
        }
        
        [Ixtarex.Engine.UI.Diagnostics.Debug("Menus")]
        public static void MenuCareerMoveCameraToTop()
        {
            var rootRoom = GameApplication.Instance.World.Root.FindComponent<MenuCareerLoader>(GameExt.FindDirection.Leaf);
            if (rootRoom != null)
            {
                rootRoom.MoveCameraToTheTop(0.02f);
            }
        }[Ixtarex.Engine.UI.Diagnostics.Debug("Menus")]
        public static void MenuCareerMoveCameraToBottom()
        {
            var rootRoom = GameApplication.Instance.World.Root.FindComponent<MenuCareerLoader>(GameExt.FindDirection.Leaf);
            if (rootRoom != null)
            {
                rootRoom.MoveCameraToTheBottom(0.02f);
            }
        }

        /// <summary>
        /// Only when the menu camera's aspect ratio has changed and a background is loaded does it
        /// re-measure the view and keep the camera offset, then raise OnCameraFrustrumChanged.
        /// </summary>
        public override void OnBeforeRender(RenderInfo renderInfo)
        {
            if (_menuCareerCamera != null && _backgroundLoader?.LastObjectLoaded != null && _currentAspectRatio != _menuCareerCamera.AspectRatio)
            {
                _currentAspectRatio = _menuCareerCamera.AspectRatio;
                updateCameraView();
                OnCameraFrustrumChanged?.Invoke();
            }
        }
    }
}
