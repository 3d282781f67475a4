/*
 * Runs the 3D car production room behind the production recipe menu. Queue events from the
 * production building feed a list of cars in production: the first entry is the car being built,
 * the second waits on the other elevator, and the rest have no visuals yet. Cutscene start and
 * stop callbacks from the cinematic manager move that list forward by marking entries, unloading
 * finished cars and loading the next ones. Loader callbacks gather the spark effects, the flicker
 * material and the wheel distance as the room's models arrive. InitMenuRoom (from OnPush) must run
 * before any of these callbacks, and OnRemoved undoes its event subscriptions and restores the
 * lighting it saved.
 */
using Game;
using Game.Components.Gameplay.Animations;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.Graphics.IBL;
using Game.Components.Graphics.MenuRoom;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.VSS;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Assets;
using UserInterface.Bridges.Inventory;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using OrderComponent = Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent;
using Stage = Ixtarex.Engine.UI.Flash.Display.Stage;
using TokenTables = Game.Utils.TokenTables;
using UserInterface.Menus.Buildings;

namespace UserInterface.Menus
{
    /// <summary>
    /// The class draws its 2D layer from this UI template and adds a 3D production room that it
    /// drives from the building's token events.
    /// </summary>
    [UIAsset("Menus/UITemplates/production/recipe_selector3d.ui")]
    public class RecipeSelector3d : RecipeSelector
    {
        private float _showHud;
        private MenuRoomComponent _menuRoom;
        private CinematicManager _cinematicManager;
        private AudioGlobalActorComponent _audioGlobalActorComponent;
        /// <summary>
        /// Base value for the wheel-building arm's Z position. UpdatePostionOfWheelArms subtracts
        /// the loaded car's measured wheel distance from it.
        /// </summary>
        private const float _normalDistBtwWheelsAndMasterVeh = 1.3159416f;
        /// <summary>
        /// Local copy of the building's work queue length. It is seeded in InitMenuRoom and then
        /// kept by the queued (+1) and completed (-1) handlers, so the cutscene logic can compare
        /// it with the number of tracked cars.
        /// </summary>
        private int _nbitemInQueue = 0;
        /// <summary>
        /// Ordered cars shown or waiting in the room. Index 0 is the car on the production elevator
        /// and index 1 the car on the other elevator. Entries after that have null loaders and the
        /// Nothing state until they move up.
        /// </summary>
        private List<CarAnimState> _carsInProduction = new List<CarAnimState>();
        /// <summary>
        /// Set only in InitMenuRoom and cleared in OnRemoved, so it also marks whether the room has
        /// already been set up.
        /// </summary>
        private ProductionComponent _productionBuilding;
        /// <summary>
        /// The two car loaders and their platforms are used as pairs (loader 1 with platform 1,
        /// loader 2 with platform 2). A new car always takes the pair that the first tracked car is
        /// not using.
        /// </summary>
        private AnimatedLoaderComponent _carLoader1;
        private AnimatedLoaderComponent _carLoader2;
        private AnimatedLoaderComponent _platform1;
        private AnimatedLoaderComponent _platform2;
        private VisualLoaderComponent _builderArm1Loader;
        private VisualLoaderComponent _builderArm2Loader;
        private VisualLoaderComponent _builderWheelLoader;
        private VisualLoaderComponent _flickerLoader;
        private VisualLoaderComponent _backgroundLoader;
        private VisualLoaderComponent _padLoader;
        /// <summary>
        /// Stage of the car at the front of the line. checkProductionState reads it to pick which
        /// room cutscene to play.
        /// </summary>
        private ProductionStateEnum _productionState = ProductionStateEnum.Nothing;
        /// <summary>
        /// Spark effects found on the two builder arms. All three must be found before any welding
        /// toggle turns them on or off.
        /// </summary>
        private GameObject _vfxToTriggerOnArm1StartWelding1, _vfxToTriggerOnArm1StartWelding2, _vfxToTriggerOnArm2StartWelding1;
        private GameObject _brandMesh;
        private Vector4 _savedLightColor = Vector4.NaN;
        private Vector4 _savedDynamicLightColor = Vector4.NaN;
        private Material _flickerMaterial;
        private ImageBasedLightingManager _imageBasedLightingManager;
        private CarMake _carMake;
        /// <summary>
        /// Pad contents rendered off-screen by DrawPadDetailsBitmap. It is cleared when a token
        /// recipe is selected and when the menu is removed.
        /// </summary>
        private Ixtarex.Engine.UI.Flash.Display.BitmapData _carNameBitmap;
        private float _currentSinusPos = 0;
        /// <summary>
        /// Wheel distance of the last car whose model loaded. UpdatePostionOfWheelArms falls back
        /// to it when it is given no car.
        /// </summary>
        private float _currentlDistBtwWheelsAndMasterVeh = 0f;

        /// <summary>
        /// Animation stage of a car on the line. StartProduction, ContinueProduction,
        /// LoopProduction and EndProduction pick elevator clips and cutscenes. Waiting is for the
        /// second elevator. Nothing covers idle or not yet visualised.
        /// </summary>
        public enum ProductionStateEnum
        {
            StartProduction, ContinueProduction, LoopProduction, EndProduction, Waiting, Nothing
        }

        /// <summary>
        /// One tracked car: its data, the elevator and platform loaders it occupies (null while it
        /// is still only queued), its stage, and the wheel distance measured when its model loaded.
        /// </summary>
        private class CarAnimState
        {
            public AnimatedLoaderComponent CarLoader;
            public ProductionStateEnum ProductionStateEnum;
            public Car car;
            public AnimatedLoaderComponent PlatformLoader;
            public float currentlDistBtwWheelsAndMasterVeh;

            public CarAnimState(AnimatedLoaderComponent carLoaderComponent, ProductionStateEnum animStateEnum, Car car, AnimatedLoaderComponent platform)
            {
                CarLoader = carLoaderComponent;
                this.car = car;
                PlatformLoader = platform;
                this.ProductionStateEnum = animStateEnum;
            }
        }

        /// <summary>
        /// Makes a tap on the blocker outside the selector hide the 3D pad instead of closing the
        /// menu, by swapping the base handler for OnClickOutside.
        /// </summary>
        protected override void CreateSelector(BuildingComponent building)
        {
            base.CreateSelector(building);
            Rectangle localBounds = LocalViewport;
            _blocker.TouchTap -= OnClose;
            _blocker.TouchTap += OnClickOutside;
        }

        private void OnClickOutside(object sender, TouchEventArgs touchEvent)
        {
            HidePad();
        }

        /// <summary>
        /// Hides the root background layer so the 3D room shows through, then looks up the
        /// production room, the first active cinematic manager and the global audio component. Any
        /// of these lookups yields null when Stage is null.
        /// </summary>
        protected override void OnAdded(object sender, System.EventArgs e)
        {
            if (Root != null)
            {
                Root.LayerBackground.Visible = false;
            }
            base.OnAdded(sender, e);
            _menuRoom = Stage?.World.Root.FindComponent("/MenuRoom:CarProductionRoom") as MenuRoomComponent;
            _cinematicManager = Stage?.World.EnumerateActiveComponents<CinematicManager>().FirstOrDefault();
            // The background layer is hidden again after base.OnAdded so that it ends up invisible
            // once the base work is done.
            if (Root != null)
            {
                Root.LayerBackground.Visible = false;
            }
            _audioGlobalActorComponent = Stage?.World.GetGlobalComponent<AudioGlobalActorComponent>();
        }

        /// <summary>
        /// Undoes InitMenuRoom in roughly reverse order: cinematic hooks, room, loaders, building
        /// events, then lighting and audio. Clearing _productionBuilding lets a later push set the
        /// room up again.
        /// </summary>
        protected override void OnRemoved(object sender, System.EventArgs e)
        {
            base.OnRemoved(sender, e);
            _carNameBitmap?.Clear();
            _carNameBitmap = null;
            if (_cinematicManager != null)
            {
                _cinematicManager.CinematicStart -= OnCutSceneStart;
                _cinematicManager.CinematicStop -= OnCutSceneStop;
                // Only the loop cutscene had OnAnimEventTriggered attached (see OnCutSceneStart),
                // so that handler and its sparks are torn down only when the loop is the cutscene
                // now playing.
                CinematicManager.CutScene cutscene = _cinematicManager.GetCutScene(_cinematicManager.CurrentCinematicPlaying);
                if (cutscene?.Cinematic != null && cutscene.CinematicName == "carProductionLoop")
                {
                    if (_vfxToTriggerOnArm1StartWelding1 != null && _vfxToTriggerOnArm1StartWelding2 != null && _vfxToTriggerOnArm2StartWelding1 != null)
                    {
                        _vfxToTriggerOnArm1StartWelding1.Enabled = _vfxToTriggerOnArm1StartWelding2.Enabled = _vfxToTriggerOnArm2StartWelding1.Enabled = false;
                    }
                    cutscene.Cinematic.OnEventTrigger -= OnAnimEventTriggered;
                }
                _cinematicManager.StopCurrentCutScene();
            }
            if (_menuRoom != null)
            {
                _menuRoom.HideMenuRoom(true);
                _menuRoom.OnRoomLoaded -= _menuRoom_OnRoomLoaded;
                _carsInProduction.Clear();
            }
            if (_carLoader1 != null)
            {
                _carLoader1.OnGameObjectLoaded -= OnCarLoaded;
            }
            if (_carLoader2 != null)
            {
                _carLoader2.OnGameObjectLoaded -= OnCarLoaded;
            }
            if (_productionBuilding != null)
            {
                _productionBuilding.OnTokenQueued -= _productionBuilding_OnTokenQueue;
                _productionBuilding.OnTokenStarted -= _productionBuilding_OnTokenStarted;
                _productionBuilding.OnTokenCompleted -= _productionBuilding_OnTokenCompleted;
                _productionBuilding = null;
            }
            // Restores the lighting set and the dynamic multiplier that InitMenuRoom saved before
            // it switched to "Showroom".
            ImageBasedLightingManager ibl = Stage?.World.WorldComponents?.GetComponent<ImageBasedLightingManager>();
            if (ibl != null)
            {
                ibl.CurrentSet = _lastLightingSet;
                ibl.DynamicImageBasedLightingMultiplier = _savedDynamicLightColor;
            }
            // Stops every assembly sound still playing and returns the audio game-mode state to
            // the tycoon state set outside the room.
            _audioGlobalActorComponent?.StartAction("Stop_sfx_assembly_all");
            _audioGlobalActorComponent?.SetState("AE_ST_GameMode", "ST_GameMode_Tycoon");
        }

        /// <summary>
        /// Switches the audio state to the production room first, then builds the 3D scene.
        /// </summary>
        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            AudioGlobalActorComponent audioGlobalActorComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            if (audioGlobalActorComponent != null)
            {
                audioGlobalActorComponent.SetState("AE_ST_GameMode", "ST_GameMode_Production_Room");
            }
            InitMenuRoom();
        }

        /// <summary>
        /// Applies a named image-based lighting set and records it in _currentLightningSet, which
        /// UpdateLightingMultiplier checks. Nothing changes when no lighting manager exists.
        /// </summary>
        private void ChangeLightning(string lightningName)
        {
            ImageBasedLightingManager imageBasedLightningManager = Stage?.World.WorldComponents.GetComponent<ImageBasedLightingManager>();
            if (imageBasedLightningManager != null)
            {
                imageBasedLightningManager.CurrentSet = lightningName;
                _currentLightningSet = lightningName;
            }
        }
        /// <summary>
        /// Builds the room state for the building this menu shows. It saves the current lighting,
        /// wires the loaders' load callbacks, picks the starting state from whether a token is
        /// being worked on, and fills _carsInProduction from the building's current work token and
        /// queue.
        /// </summary>
        private void InitMenuRoom()
        {
            // Runs only when the room was found and not already set up. Without the
            // _productionBuilding check, a second push would subscribe every handler twice.
            if (_menuRoom != null && _productionBuilding == null)
            {
                ImageBasedLightingManager ambientLightningSets = Stage?.World.WorldComponents.GetComponent<ImageBasedLightingManager>();
                if (ambientLightningSets != null)
                {
                    // Saved values are put back by OnRemoved.
                    _lastLightingSet = ambientLightningSets.CurrentSet;
                    _savedDynamicLightColor = ambientLightningSets.DynamicImageBasedLightingMultiplier;
                }
                ChangeLightning("Showroom");
                if (_building is ProductionComponent)
                {
                    _productionBuilding = _building as ProductionComponent;
                    _productionBuilding.OnTokenQueued += _productionBuilding_OnTokenQueue;
                    _productionBuilding.OnTokenStarted += _productionBuilding_OnTokenStarted;
                    _productionBuilding.OnTokenCompleted += _productionBuilding_OnTokenCompleted;
                    // Brand of the building's make. SyncTaskOnBackground uses it to texture the
                    // brand sign in the background.
                    _carMake = CarMakes.Table.Where(cm => cm.CarMakeID == _productionBuilding.Data.MakeID.Data.Id).FirstOrDefault();
                    _nbitemInQueue = _productionBuilding.WorkQueueCount;
                }

                _builderArm1Loader = _menuRoom.GetLoaderByName("LoaderOne");
                _builderArm2Loader = _menuRoom.GetLoaderByName("LoaderTwo");
                // These callbacks run when each loader's object has loaded. They collect the spark
                // effects, flicker material, brand mesh and wheel distance that the cutscene
                // handlers later use.
                _builderArm1Loader.ExternalAsyncTask = AsyncTaskOnArm1;
                _builderArm2Loader.ExternalAsyncTask = AsyncTaskOnArm2;
                _builderWheelLoader = _menuRoom.GetLoaderByName("LoaderThree");

                _flickerLoader = _menuRoom.GetLoaderByName("LoaderStaticOne");
                _flickerLoader.ExternalAsyncTask = AsyncTaskOnFlicker;

                _backgroundLoader = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.BackgroundLoader);
                _backgroundLoader.ExternalSynchronousTask = SyncTaskOnBackground;
                _carLoader1 = (AnimatedLoaderComponent)_menuRoom.GetLoaderByName(VisualLoaderDefinitions.AnimatedCarLoader);
                _carLoader1.ExternalAsyncTask = AsyncTaskOnCar;
                _carLoader2 = (AnimatedLoaderComponent)_menuRoom.GetLoaderByName(VisualLoaderDefinitions.AnimatedCarLoader2);
                _carLoader2.ExternalAsyncTask = AsyncTaskOnCar;

                _platform1 = (AnimatedLoaderComponent)_menuRoom.GetLoaderByName("LoaderFour");
                _platform2 = (AnimatedLoaderComponent)_menuRoom.GetLoaderByName("LoaderSix");
                _padLoader = _menuRoom.GetLoaderByName("LoaderFive");

                // From here the code reads _productionBuilding and _cinematicManager directly, so
                // both must have been found.
                _menuRoom.ShowFadeOutAtTheEndCutscene = false;

                bool isInProduction = _productionBuilding.WorkToken != null;
                // A building with a current work token opens straight into the idle production
                // loop, and one without it opens into the waiting cutscene.
                _productionState = isInProduction ? ProductionStateEnum.LoopProduction : ProductionStateEnum.Nothing;
                _cinematicManager.CinematicStop += OnCutSceneStop;
                _cinematicManager.CinematicStart += OnCutSceneStart;
                _menuRoom.OnRoomLoaded += _menuRoom_OnRoomLoaded;

                if (_productionState == ProductionStateEnum.Nothing)
                {
                    _menuRoom.CutsceneNameToPlayOnLoad = "carProductionWaiting";
                    _menuRoom.ShowMenuRoom(null, string.Empty, true);
                    // With no car being built, the first car elevator is frozen by setting its
                    // time scale to 0.
                    _carLoader1.TimeScale = 0;
                }
                else
                {
                    // Finds the car whose token matches the building's current work token. If no
                    // car matches, no entry is added and no loop cutscene is queued.
                    Car currentCar = Cars.Table.Where(c => c.TokenID.Data != null && c.TokenID.Data.ID == _productionBuilding.WorkToken.ID).FirstOrDefault();
                    if (currentCar != null)
                    {
                        _carsInProduction.Add(new CarAnimState(_carLoader1, _productionState, currentCar, _platform1));
                        _menuRoom.CutsceneNameToPlayOnLoad = "carProductionLoop";
                    }

                    // Queue entry 1 is the car after the current one. It goes on the second
                    // elevator holding in the chain clip, while the first car idles in production.
                    if (_nbitemInQueue > 1)
                    {
                        Car nextRequestedcar = Cars.Table.Where(c => c.TokenID.Data != null && c.TokenID.Data.ID == _productionBuilding.WorkQueue.ElementAt(1).ID).FirstOrDefault();
                        if (nextRequestedcar != null)
                        {
                            _carsInProduction.Add(new CarAnimState(_carLoader2, ProductionStateEnum.Waiting, nextRequestedcar, _platform2));
                        }
                        // Maps loader name to model path, so ShowMenuRoom loads each car into its
                        // own elevator.
                        var carsToShow = new Dictionary<string, string>();
                        if (currentCar != null)
                        {
                            carsToShow.Add(_carLoader1.Name, currentCar.ModelPath);
                        }
                        if (nextRequestedcar != null)
                        {
                            carsToShow.Add(_carLoader2.Name, nextRequestedcar.ModelPath);
                        }
                        _menuRoom.ShowMenuRoom(carsToShow, string.Empty, true);

                        _carLoader1.TimeScale = _platform1.TimeScale = _carLoader2.TimeScale = _platform2.TimeScale = 1f;
                        _carLoader1.AnimClipName = _platform1.AnimClipName = "car_elevator_idle_production";
                        _carLoader2.AnimClipName = _platform2.AnimClipName = "car_elevator_chain_production_hold";
                    }
                    else
                    {
                        _menuRoom.ShowMenuRoom(currentCar != null ? new Dictionary<string, string>
                                 {
                                    {_carLoader1.Name, currentCar.ModelPath}
                                 } : null, string.Empty, true);
                        _carLoader1.TimeScale = _platform1.TimeScale = 1;
                        _carLoader1.AnimClipName = _platform1.AnimClipName = "car_elevator_idle_production";
                    }
                    // Remaining queued tokens get entries with no loaders.
                    // ElementAt(_carsInProduction.Count) reads the next unseen queue index because
                    // the list grows each pass. Example: queue of 4 with two cars placed gives
                    // remainingCars 2, which adds queue[2] and then queue[3].
                    var remainingCars = _productionBuilding.WorkQueueCount - _carsInProduction.Count;
                    for (int i = 0; i < remainingCars; i++)
                    {
                        _carsInProduction.Add(new CarAnimState(null, ProductionStateEnum.Nothing, _productionBuilding.WorkQueue.ElementAt(_carsInProduction.Count).ToCar(), null));
                    }
                }
            }
        }
        private void log()
        {
            string toLog = "";
            int i = 0;
            foreach (var carAnimState in _carsInProduction)
            {
                toLog += $" {i} {carAnimState.ProductionStateEnum}";
                i++;
            }
            toLog = "";
            i = 0;
            foreach (var carAnimState in _carsInProduction)
            {
                toLog += $" {i} {carAnimState.car.TokenID}";
                i++;
            }
            toLog = "";
            i = 0;
            foreach (var queuedToken in _productionBuilding.WorkQueue)
            {
                toLog += $" {i} {queuedToken?.ID ?? "null"}";
                i++;
            }
        }

        /// <summary>
        /// Handles a finished token. The car to finish is the first of the two elevator cars that
        /// is not already ending and whose model is loaded; it gets the end animation and the stop
        /// cutscene. If the first car is already ending, the second car is instead reset and
        /// dropped.
        /// </summary>
        private void _productionBuilding_OnTokenCompleted(ProductionComponent sender, Token token)
        {
            // Counts down before the checks, so _nbitemInQueue already excludes this token when
            // OnCutSceneStop compares it with the list length.
            _nbitemInQueue -= 1;
            if (_carsInProduction.FirstOrDefault()?.ProductionStateEnum != ProductionStateEnum.EndProduction &&
                _carsInProduction.FirstOrDefault()?.CarLoader?.LastObjectLoaded != null)
            {
                _productionState = ProductionStateEnum.EndProduction;
                _carsInProduction.FirstOrDefault().ProductionStateEnum = ProductionStateEnum.EndProduction;
                updateAnimOfCar(_carsInProduction.First(), null);
            }
            else if (_carsInProduction.Count > 1 && _carsInProduction.ElementAt(1).ProductionStateEnum != ProductionStateEnum.EndProduction &&
                _carsInProduction.ElementAt(1).CarLoader?.LastObjectLoaded != null)
            {
                // Reached when the first car is already ending (or not loaded) and the second car
                // has a loaded model. A second completion in quick succession ends the car on the
                // other elevator.
                _productionState = ProductionStateEnum.EndProduction;
                _carsInProduction.ElementAt(1).ProductionStateEnum = ProductionStateEnum.EndProduction;
                updateAnimOfCar(_carsInProduction.ElementAt(1), null);
            }
            else if (_carsInProduction.FirstOrDefault().ProductionStateEnum == ProductionStateEnum.EndProduction &&
                _carsInProduction.Count > 1 && (_carsInProduction.ElementAt(1).ProductionStateEnum == ProductionStateEnum.EndProduction || _carsInProduction.ElementAt(1).ProductionStateEnum == ProductionStateEnum.Nothing))
            {
                // Time scale 0 freezes the platform on the first frame of the start clip,
                // returning it to its empty pose before its car is unloaded and its entry removed.
                ModifyClip(_carsInProduction.ElementAt(1).PlatformLoader?.AnimationBinderComponent, "car_elevator_start_production", false, 0);
                _carsInProduction.ElementAt(1).CarLoader?.UnloadGameObject();
                _carsInProduction.RemoveAt(1);
            }
        }

        /// <summary>
        /// Places a newly queued car. An idle room starts it at once on elevator 1. The second car
        /// in line gets the free elevator and waits. Later cars are only listed until
        /// OnCutSceneStop moves them up.
        /// </summary>
        private void _productionBuilding_OnTokenQueue(ProductionComponent sender, Token token)
        {
            // The count goes up even when no car matches the token, so it can exceed the number of
            // tracked entries.
            _nbitemInQueue += 1;
            var requestedCar = Cars.Table.Where(c => c.TokenID.Data != null && c.TokenID.Data.ID == token.ID).FirstOrDefault();
            if (requestedCar != null)
            {
                if (_productionState == ProductionStateEnum.Nothing)
                {
                    _carsInProduction.Add(new CarAnimState(
                        _carLoader1, ProductionStateEnum.StartProduction,
                            requestedCar, _platform1));
                    // Loading the model raises OnCarLoaded, which plays the start animation for
                    // the new StartProduction entry.
                    _menuRoom.SetObjectToLoad(VisualLoaderDefinitions.AnimatedCarLoader, requestedCar.ModelPath);
                    _productionState = ProductionStateEnum.StartProduction;
                }
                else if (_nbitemInQueue == 2 && _carsInProduction.Count == 1)
                {
                    var carLoader = _carsInProduction.First().CarLoader == _carLoader1 ? _carLoader2 : _carLoader1;
                    var platformLoader = carLoader == _carLoader2 ? _platform2 : _platform1;
                    _carsInProduction.Add(new CarAnimState(carLoader, ProductionStateEnum.Waiting, requestedCar, platformLoader));
                    _menuRoom.SetObjectToLoad(carLoader.Name, requestedCar.ModelPath);
                }
                else
                {
                    _carsInProduction.Add(new CarAnimState(null, ProductionStateEnum.Nothing, requestedCar, null));
                }
            }
        }

        private void _productionBuilding_OnTokenStarted(ProductionComponent sender, Token token)
        {

        }

        /// <summary>
        /// Runs once after the room loads: it places the wheel arm for the first car (or the last
        /// measured distance) and only then subscribes to car loads. It removes itself so a later
        /// room load in the same session does not subscribe twice.
        /// </summary>
        private void _menuRoom_OnRoomLoaded(object sender, System.EventArgs e)
        {
            UpdatePostionOfWheelArms(_carsInProduction.FirstOrDefault());
            _carLoader1.OnGameObjectLoaded += OnCarLoaded;
            _carLoader2.OnGameObjectLoaded += OnCarLoaded;
            _menuRoom.OnRoomLoaded -= _menuRoom_OnRoomLoaded;
        }

        protected override void OnRecipeSelected(InteractableComponent.IAction data, ELockState lockState)
        {
            // A newly selected token recipe makes the previous pad image stale, so the bitmap is
            // released here.
            if (data is BuildingComponent.TokenAction)
            {
                _carNameBitmap?.Clear();
                _carNameBitmap = null;
            }
        }

        protected override void OnRecipeGrabbed(InteractableComponent.IAction data)
        {
            HidePad();
        }

        /// <summary>
        /// Plays the pad's hide clip only when the display clip has fully played (Time equals 1). A
        /// pad that is still appearing or already hidden is left alone.
        /// </summary>
        private void HidePad()
        {
            var padAnimationBinder = _padLoader?.LastObjectLoaded?.GetComponent<AnimationBinderComponent>();
            if (padAnimationBinder != null && padAnimationBinder.CurrentClipName == "notepad_display" && padAnimationBinder.Time == 1f)
            {
                padAnimationBinder.CurrentClipName = "notepad_hide";
                padAnimationBinder.TimeScale = 1f;
            }
        }
        /// <summary>
        /// Builds a 2D layout describing one car recipe and renders it into _carNameBitmap for
        /// display on the 3D pad. The layout holds the car outline and name, a timer and storage
        /// row, the buildings whose open orders need this token, and a lock section whose content
        /// depends on lockState.
        /// </summary>
        private void DrawPadDetailsBitmap(BuildingComponent.TokenAction recipe, ELockState lockState)
        {
            Car car = recipe.Token.ToCar();
            Token token = recipe.Token;
            ContainerControl padContainer = new ContainerControl();

            // The brand lookup by the car's BrandID yields null when no make matches.
            CarMake carMakeForUi = CarMakes.Table.Where(m => m.CarMakeID == car.BrandID.Data.Id).FirstOrDefault();

            BitmapBase padbackGround = new BitmapBase();
            padbackGround.Img = car_production.pad_background;
            padbackGround.Width = 768;
            padbackGround.Width = 645;
            padContainer.AddChild(padbackGround);
            padContainer.AnchorBounds = new Rectangle(0f, 0f, padbackGround.Width, padbackGround.Height);

            BitmapBase skewedMaggie = new BitmapBase();
            skewedMaggie.Img = car.OutlineImagePath;
            skewedMaggie.Width = 348;
            // Copying ScaleX into ScaleY keeps the outline's aspect ratio after its width is fixed
            // at 348.
            skewedMaggie.ScaleY = skewedMaggie.ScaleX;
            skewedMaggie.X = 10;
            padContainer.AddChild(skewedMaggie);
            var carNameTextfield = new Textfield()
            {
                TextColor = 0xFFFFFF,
                Multiline = true,
                WordWrap = false,
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.BOTTOM,
                AntiSpillType = AntiSpillType.None,
                Width = padContainer.Width - skewedMaggie.Width - 30f,
                Height = skewedMaggie.Height,
                Filters = TextColors.LightBlueShadow,
                FontSize = 45,
                FontName = "Raleway_SemiBoldItalic",
                Text = car.ShortName.LocString().ToLocalUpper()
            };
            // For this one short-name key, a space is inserted at character index 7 of the
            // upper-cased localized name.
            if (car.ShortName == "cars.MASER_QUATTRO_SHORT")
            {
                carNameTextfield.Text = carNameTextfield.Text.Insert(7, " ");
            }
            carNameTextfield.BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode.Lighten;
            padContainer.AddChild(carNameTextfield);
            carNameTextfield.X = skewedMaggie.Width + 30;
            carNameTextfield.Y = 0;

            // Translucent skewed band behind the car name. AddChildAt index 1 puts it just above
            // the pad background and below the outline image and text.
            SkewedMask greyScewed = new SkewedMask(carNameTextfield.Width + 50, carNameTextfield.Height - 35, 32, false, 0xFFFFFF, false, 1);
            greyScewed.Tint(0, 90);
            greyScewed.Alpha = 0.45f;
            greyScewed.X = carNameTextfield.X - 18;
            greyScewed.Y = carNameTextfield.Y + 17.5f;
            padContainer.AddChildAt(greyScewed, 1);

            RectangleSprite greySprite = new RectangleSprite();
            greySprite.Width = padContainer.AnchorBounds.Width;
            // The dark strip covers everything below the outline image, down to the bottom of the
            // pad's anchor bounds.
            greySprite.Height = padContainer.AnchorBounds.Height - (skewedMaggie.Y + skewedMaggie.Height);
            greySprite.Y = skewedMaggie.Y + skewedMaggie.Height;
            greySprite.Tint(0x192136, 100);
            greySprite.Alpha = 0.9f;
            padContainer.AddChild(greySprite);

            ContainerControl timeAndCapacityContainer = new ContainerControl();
            timeAndCapacityContainer.AnchorBounds = new Rectangle(30, 0, carNameTextfield.Width + 70, carNameTextfield.Height / 2);
            timeAndCapacityContainer.Y = skewedMaggie.Y + skewedMaggie.Height;
            // The row starts 48 units left of the pad's horizontal middle.
            timeAndCapacityContainer.X = padContainer.AnchorBounds.Width / 2 - 48;
            padContainer.AddChild(timeAndCapacityContainer);

            ContainerControl clockIconAndValueContainer = new ContainerControl();
            timeAndCapacityContainer.AddChild(clockIconAndValueContainer);

            BitmapBase clockIcon = new BitmapBase(common.icn_timer, false, 50, 50);
            clockIcon.Height = 40;
            clockIcon.ScaleX = clockIcon.ScaleY;
            clockIcon.Tint(0xB4EEF9);
            clockIconAndValueContainer.AddChild(clockIcon);

            Textfield timerTextfield = new Textfield();
            timerTextfield.Width = timeAndCapacityContainer.AnchorBounds.Width / 2 - clockIcon.Width;
            timerTextfield.Height = clockIcon.Height;
            timerTextfield.FontSize = 42;
            timerTextfield.FontName = "rajdhani_semibold";
            timerTextfield.TextColor = 0xB4EEF9;
            timerTextfield.AntiSpillType = AntiSpillType.None;
            timerTextfield.Align = TextFormatAlign.LEFT;
            timerTextfield.VAlign = TextFormatVAlign.BOTTOM;
            timerTextfield.Multiline = false;
            timerTextfield.Text = "00:00";
            clockIconAndValueContainer.AddChild(timerTextfield);
            timerTextfield.X = clockIcon.Width + 10;

            ContainerControl capacityAndStorageContainer = new ContainerControl();
            timeAndCapacityContainer.AddChild(capacityAndStorageContainer);

            BitmapBase capacityIcon = new BitmapBase(common.icon_storage, false, 50, 50);
            capacityIcon.Height = 40;
            capacityIcon.ScaleX = capacityIcon.ScaleY;
            capacityIcon.Tint(0xB4EEF9);
            capacityAndStorageContainer.AddChild(capacityIcon);

            Textfield quantityTxtfield = new Textfield();
            quantityTxtfield.Width = timeAndCapacityContainer.AnchorBounds.Width / 2 - capacityIcon.Width;
            quantityTxtfield.Height = capacityIcon.Height;
            quantityTxtfield.FontSize = 42;
            quantityTxtfield.FontName = "rajdhani_semibold";
            quantityTxtfield.TextColor = 0xB4EEF9;
            quantityTxtfield.AntiSpillType = AntiSpillType.None;
            quantityTxtfield.Align = TextFormatAlign.LEFT;
            quantityTxtfield.VAlign = TextFormatVAlign.BOTTOM;
            quantityTxtfield.Multiline = false;
            capacityAndStorageContainer.AddChild(quantityTxtfield);

            quantityTxtfield.Text = "3";
            quantityTxtfield.X = capacityIcon.X + capacityIcon.Width + 10;

            HorizontalLayout horizontalLayout = new HorizontalLayout();
            horizontalLayout.HAnchor = HorizontalAnchor.CENTER;
            horizontalLayout.VAnchor = VerticalAnchor.CENTER;
            horizontalLayout.Container = timeAndCapacityContainer;

            // The horizontal layout centers the clock group and the storage group inside the row.
            // It runs before the Unlocked branch sets their real texts and anchor bounds.
            horizontalLayout.UpdateLayout();
            timerTextfield.Filters = quantityTxtfield.Filters = TextColors.LightBlueShadow;

            //black transparent behind things
            SkewedMask timeAndCapacityBackground = new SkewedMask(timeAndCapacityContainer.AnchorBounds.Width, timeAndCapacityContainer.AnchorBounds.Height, 20, false, 0xFFFFFF);
            // The translucent skewed band is inserted at index 0 so it sits behind both icon
            // groups of the row.
            timeAndCapacityBackground.Tint(0, 90);
            timeAndCapacityBackground.Alpha = 0.45f;
            timeAndCapacityContainer.AddChildAt(timeAndCapacityBackground, 0);

            var styleSheet = new Ixtarex.Engine.UI.Flash.Text.StyleSheet();
            var textFormat = new Ixtarex.Engine.UI.Flash.Text.TextFormat();
            textFormat.FontName = "Raleway_SemiBoldItalic";
            styleSheet.SetStyle("RALEWAY", textFormat);
            Textfield buildingRequired = new Textfield()
            {
                Width = padContainer.AnchorBounds.Width / 2 + 20,
                Height = padContainer.AnchorBounds.Height - (timeAndCapacityContainer.Y + timeAndCapacityContainer.AnchorBounds.Height) - 20,
                FontSize = 22,
                FontName = "rajdhani_semibold",
                TextColor = 0xFFFFFF,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.LEFT,
                VAlign = TextFormatVAlign.TOP,
                StyleSheet = styleSheet,
                Multiline = true,
                Text = @"Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum."
            };
            padContainer.AddChild(buildingRequired);
            buildingRequired.X = timeAndCapacityContainer.X + 10;
            buildingRequired.Y = timeAndCapacityContainer.Y + timeAndCapacityContainer.AnchorBounds.Height + 10;
            buildingRequired.Filters = TextColors.LightBlueShadow;


            // Collects every order building on the map. When Stage, World or the map is missing,
            // it yields an empty sequence, so the pad simply shows no needed-in text.
            IEnumerable<OrderComponent> orderBuildings = Stage?.World?.GetMap()?.GetBuildings(true).OfType<OrderComponent>() ?? Enumerable.Empty<OrderComponent>().ToList();
            bool foundNeededOrder = false;
            string neededBuildingName = "";
            // A building's name is appended once (the break leaves its inner loop) if any of its
            // orders that are not OWNED lists this token in its recipe. Names are space separated
            // with a trailing space.
            foreach (OrderComponent order in orderBuildings)
            {
                IEnumerable<OrderComponent.IOrder> orderComponents = order?.Orders ?? Enumerable.Empty<OrderComponent.IOrder>();
                foreach (OrderComponent.IOrder o in orderComponents.Where(o => o.State != OrderComponent.EOrderState.OWNED))
                {
                    TokenTables.ITokenTableEntry tokenTableEntry = OrderEntry(o, recipe.Token);
                    if (tokenTableEntry != null)
                    {
                        foundNeededOrder = true;
                        neededBuildingName += order.Data.Name + " ";
                        break;
                    }
                }
            }
            buildingRequired.Visible = foundNeededOrder;
            // The localized text takes the collected building names as its argument. It is
            // assigned even when the field is hidden.
            buildingRequired.HtmlText = "menu.NEEDED_IN".LocString(neededBuildingName);

            ContainerControl buyDetailsContainer = new ContainerControl();
            buyDetailsContainer.AnchorBounds = new Rectangle(0, 0, padContainer.AnchorBounds.Width, padContainer.AnchorBounds.Height - (skewedMaggie.Y + skewedMaggie.Height));
            buyDetailsContainer.Y = greySprite.Y;
            padContainer.AddChild(buyDetailsContainer);

            BitmapBase lockClickableIcon = new BitmapBase();
            lockClickableIcon.Img = amp.lock_glow;
            lockClickableIcon.Height = timeAndCapacityBackground.Height * 0.6f;
            lockClickableIcon.ScaleX = lockClickableIcon.ScaleY;
            buyDetailsContainer.AddChild(lockClickableIcon);
            // The lock icon is centered horizontally in the buy details area, and its height
            // follows 60% of the row background's height.
            lockClickableIcon.X = (buyDetailsContainer.AnchorBounds.Width * 0.5f) - (lockClickableIcon.Width * 0.5f);

            Textfield noBlueprint = new Textfield();
            noBlueprint.X = 10;
            noBlueprint.Y = lockClickableIcon.Y;
            noBlueprint.Height = lockClickableIcon.Height * 0.7f;
            noBlueprint.Width = buyDetailsContainer.AnchorBounds.Width - 20;
            noBlueprint.FontSize = 40;
            noBlueprint.FontName = "rajdhani_semibold";
            noBlueprint.TextColor = 0xFC5775;
            noBlueprint.Filters = TextColors.LightRedShadow;
            noBlueprint.AntiSpillType = AntiSpillType.None;
            noBlueprint.Align = TextFormatAlign.CENTER;
            noBlueprint.VAlign = TextFormatVAlign.TOP;
            noBlueprint.Text = "menu.NOT_ENOUGH_BLUEPRINTS".LocString();
            noBlueprint.Visible = false;
            buyDetailsContainer.AddChild(noBlueprint);

            Textfield requiresBlueprints = new Textfield();
            requiresBlueprints.Y = lockClickableIcon.Y + (lockClickableIcon.Height * 0.8f);
            requiresBlueprints.Height = lockClickableIcon.Height;
            requiresBlueprints.Width = buyDetailsContainer.AnchorBounds.Width;
            requiresBlueprints.FontSize = 35;
            requiresBlueprints.FontName = "rajdhani_semibold";
            requiresBlueprints.TextColor = 0xB8F1FF;
            requiresBlueprints.Filters = TextColors.LightBlueShadow;
            requiresBlueprints.AntiSpillType = AntiSpillType.None;
            requiresBlueprints.Align = TextFormatAlign.CENTER;
            requiresBlueprints.VAlign = TextFormatVAlign.TOP;
            buyDetailsContainer.AddChild(requiresBlueprints);
            // Unlocked shows the real timer, the quantity and a storage icon, and hides the lock
            // section. Both locked states hide the timer row, tint the outline red and fade the
            // outline and name to 40% opacity.
            if (lockState == ELockState.Unlocked)
            {
                buyDetailsContainer.Visible = false;
                timerTextfield.Text = UserInterface.Utilities.TextUtilities.FormatTime(recipe.Timer);
                quantityTxtfield.Text = recipe.CurrentQuantity.ToString();
                // The inventory comes from the world's profile first, with the UI root's inventory
                // bridge as a fallback.
                InventoryComponent inventoryComponent = GameDll.World.GetInventoryProfile();
                if (inventoryComponent == null)
                {
                    inventoryComponent = UserInterface.Utilities.DisplayObjectUtilities.GetRoot(Stage)?.GetBridge<InventoryBridge>()?.Inventory;
                }
                StorageComponent storageComponent = inventoryComponent.GetStorageForToken(token);
                // The storage icon is cleared first, so a token with no storage shows no icon. The
                // product storage id gets its own icon and any other storage gets the raw material
                // icon.
                capacityIcon.Img = "";
                if (storageComponent != null)
                {
                    if (storageComponent.Data.Id == "storage_products_storage")
                    {
                        capacityIcon.Img = common.icon_product_storage;
                    }
                    else
                    {
                        capacityIcon.Img = common.icon_raw_material;
                    }
                }
                // Size and tint are applied again because the image was replaced after the first
                // sizing.
                capacityIcon.Height = 40;
                capacityIcon.ScaleX = capacityIcon.ScaleY;
                capacityIcon.Tint(0xB4EEF9);

                // The two groups are sized to icon + 10 + actual text width. The offsets of 40 and
                // -40 pull them toward each other.
                clockIconAndValueContainer.AnchorBounds = new Rectangle(40, 0, clockIcon.Width + 10 + timerTextfield.TextWidth, clockIcon.Height);
                capacityAndStorageContainer.AnchorBounds = new Rectangle(-40, 0, capacityIcon.Width + 10 + quantityTxtfield.TextWidth, capacityIcon.Height);
            }
            else if (lockState == ELockState.LockedByLevel)
            {
                timeAndCapacityContainer.Visible = false;
                skewedMaggie.Tint(0xCC3F4B, 50);
                skewedMaggie.Alpha = carNameTextfield.Alpha = 0.4f;
                // The hint text takes the recipe's required level.
                requiresBlueprints.HtmlText = "menu.CAR_UPGRADE_LOCKED_HINT_HAVE_BLUEPRINTS".LocString(recipe.Level);
                carNameTextfield.Filters = TextColors.None;
            }
            else if (lockState == ELockState.LockedByProgression)
            {
                noBlueprint.Visible = true;
                lockClickableIcon.Visible = false;
                timeAndCapacityContainer.Visible = false;
                skewedMaggie.Tint(0xCC3F4B, 50);
                skewedMaggie.Alpha = carNameTextfield.Alpha = 0.4f;
                // Blueprints still missing come from the first entry of the car's next-rank cost
                // table: required amount minus owned tokens. Example: 10 required and 7 owned
                // gives 3, which uses the "below 5" text. Exactly 5 also uses that text, and 6 or
                // more uses the "above 5" one.
                PlayerProgressionComponent.ICarInfo carInfo = GameExt.GetPlayerProgression(GameDll.World).CarInfos.Where(c => c.Data.Token.Id == recipe.Id).FirstOrDefault();
                int tokensMissing = 0;
                if (carInfo.NextRankCostTable.Count > 0)
                {
                    TokenTables.ITokenTableEntry tokenTableEntry = carInfo.NextRankCostTable[0];
                    int tokensOwned = GameDll.World.GetInventoryProfile().GetToken(tokenTableEntry.Token.ID);
                    tokensMissing = tokenTableEntry.Amount - tokensOwned;

                }
                if (tokensMissing > 0)
                {
                    requiresBlueprints.StyleSheet = TextColors.GetBlueprintQuantityStyleSheet(50, false);
                    requiresBlueprints.HtmlText = tokensMissing > 5 ? "menu.BLUEPRINT_REQUIRED_ABOVE_5_UNLOCK".LocString(tokensMissing).ToLocalUpper() : "menu.BLUEPRINT_REQUIRED_BELOW_5_UNLOCK".LocString(tokensMissing).ToLocalUpper();
                }
                else
                {
                    // Zero or fewer missing swaps the red "not enough" line for a green "can now
                    // unlock" line and hides the count.
                    noBlueprint.Text = "menu.YOU_CAN_NOW_UNLOCK".LocString();
                    noBlueprint.TextColor = 0xCFFEAE;
                    noBlueprint.Filters = TextColors.LightGreenShadow;
                    requiresBlueprints.Visible = false;
                }
                carNameTextfield.Filters = TextColors.None;
            }

            // Draw ui container into a bitmap data for rendering on 3d object.
            _carNameBitmap = new BitmapData((int)padbackGround.Width, (int)padbackGround.Height, true);
            // The bitmap takes the pad background's size, is cleared to transparent, and gets the
            // whole container tree drawn into it. NeedsAdvance is then set so the menu keeps
            // receiving Advance calls.
            _carNameBitmap.Clear();
            _carNameBitmap.Draw(padContainer);

            NeedsAdvance = true;
        }

        /// <summary>
        /// Linear scan of an order's recipe that returns the first entry with this token's id, or
        /// null when the recipe lacks the token.
        /// </summary>
        private TokenTables.ITokenTableEntry OrderEntry(OrderComponent.IOrder order, Token token)
        {
            foreach (TokenTables.ITokenTableEntry tokenTableEntry in order.Recipe)
            {
                if (tokenTableEntry.Token.Id == token.Id)
                {
                    return tokenTableEntry;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the loaded object back to its tracked car by loader. With no match,
        /// updateAnimOfCar gets null, IndexOf returns -1, and nothing is played.
        /// </summary>
        private void OnCarLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            CarAnimState car = _carsInProduction.Where(c => c.CarLoader == e.LoadedObject.Loader).FirstOrDefault();
            updateAnimOfCar(car);
        }

        /// <summary>
        /// Plays the elevator and platform clips and sounds for a car's stage. It acts only on list
        /// index 0 or 1, the two cars that own an elevator. Most stages also call
        /// checkProductionState, which switches the room cutscene only for the front car.
        /// </summary>
        private void updateAnimOfCar(CarAnimState car, object sender = null)
        {
            int indexOfCar = _carsInProduction.IndexOf(car);
            if (indexOfCar >= 0 && indexOfCar < 2)
            {
                switch (car.ProductionStateEnum)
                {
                    case ProductionStateEnum.StartProduction:
                        // Start clips play once. The StartProduction cutscene then follows from
                        // checkProductionState, and its natural end moves the car into the loop in
                        // OnCutSceneStop.
                        ModifyClip(car.CarLoader.AnimationBinderComponent, "car_elevator_start_production", false);
                        ModifyClip(car.PlatformLoader.AnimationBinderComponent, "car_elevator_start_production", false);
                        _audioGlobalActorComponent?.StartAction("Play_sfx_car_elevator_start_production");
                        _audioGlobalActorComponent?.StartAction("Play_sfx_wheel_car_elevator_start_production");
                        _productionState = ProductionStateEnum.StartProduction;
                        _audioGlobalActorComponent?.StartAction("Play_sfx_front_mechanical_arm_start_production");
                        _audioGlobalActorComponent?.StartAction("Play_sfx_rear_mechanical_arm_start_production");
                        UpdatePostionOfWheelArms(car);
                        // Callers in this class pass no sender, so the null cast makes
                        // checkProductionState act no matter which car this is.
                        checkProductionState((AnimatedLoaderComponent)sender);
                        break;
                    // The chain start clips bring a car waiting on the second elevator into
                    // production after the previous car has left. The shared state is still set to
                    // StartProduction, so the same start cutscene plays.
                    case ProductionStateEnum.ContinueProduction:
                        ModifyClip(car.CarLoader.AnimationBinderComponent, "car_elevator_chain_production_start", false);
                        ModifyClip(car.PlatformLoader.AnimationBinderComponent, "car_elevator_chain_production_start", false);
                        _audioGlobalActorComponent?.StartAction("Play_sfx_car_elevator_chain_production_start");
                        _audioGlobalActorComponent?.StartAction("Play_sfx_wheel_car_elevator_chain_production_start");
                        _productionState = ProductionStateEnum.StartProduction;
                        _audioGlobalActorComponent?.StartAction("Play_sfx_front_mechanical_arm_start_production");
                        _audioGlobalActorComponent?.StartAction("Play_sfx_rear_mechanical_arm_start_production");
                        UpdatePostionOfWheelArms(car);
                        checkProductionState((AnimatedLoaderComponent)sender);
                        break;
                    case ProductionStateEnum.LoopProduction:
                        // Idle clips loop until a completion sets the car to EndProduction.
                        ModifyClip(car.CarLoader.AnimationBinderComponent, "car_elevator_idle_production", true);
                        ModifyClip(car.PlatformLoader.AnimationBinderComponent, "car_elevator_idle_production", true);
                        _productionState = ProductionStateEnum.LoopProduction;
                        checkProductionState((AnimatedLoaderComponent)sender);
                        break;
                    case ProductionStateEnum.EndProduction:
                        ModifyClip(car.CarLoader.AnimationBinderComponent, "car_elevator_end_production", false);
                        ModifyClip(car.PlatformLoader.AnimationBinderComponent, "car_elevator_end_production", false);
                        _audioGlobalActorComponent?.StartAction("Play_sfx_car_elevator_end_production");
                        _audioGlobalActorComponent?.StartAction("Play_sfx_wheel_car_elevator_end_production");
                        _productionState = ProductionStateEnum.EndProduction;
                        _audioGlobalActorComponent?.StartAction("Play_sfx_front_mechanical_arm_end_production");
                        _audioGlobalActorComponent?.StartAction("Play_sfx_rear_mechanical_arm_end_production");
                        // No loader is passed, so the stop cutscene always plays for an ending
                        // car.
                        checkProductionState();
                        break;
                    case ProductionStateEnum.Waiting:
                        // Only the car at index 1 animates in on its elevator. A front car in
                        // Waiting plays nothing.
                        if (indexOfCar == 1)
                        {
                            ModifyClip(car.CarLoader.AnimationBinderComponent, "car_elevator_chain_production_appear", false);
                            ModifyClip(car.PlatformLoader.AnimationBinderComponent, "car_elevator_chain_production_appear", false);
                            _audioGlobalActorComponent?.StartAction("Play_sfx_car_elevator_chain_production_appear");
                        }
                        break;
                    case ProductionStateEnum.Nothing:
                        break;
                }
            }
        }

        /// <summary>
        /// Measures, in world Z, the gap between the car's root control and its front-wheel control
        /// once the model loads. It stores the gap on the matching tracked car and as the latest
        /// value. Loads that were cancelled, or that have no tracked car, are skipped.
        /// </summary>
        private void AsyncTaskOnCar(VisualLoaderComponent.LoadedObject carLoaded)
        {
            if (!carLoaded.CancellationTokenSource.IsCancellationRequested)
            {
                var car = _carsInProduction.Where(c => c.CarLoader == carLoaded.Loader).FirstOrDefault();
                if (car != null)
                {
                    _currentlDistBtwWheelsAndMasterVeh = carLoaded.GameObject.FindObject(carLoaded.GameObject.Path + "/Spline_Contraint_CTRL/Root_CTRL").WorldPosition.Z -
                            carLoaded.GameObject.FindObject(carLoaded.GameObject.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Front_wheels_CTRL").WorldPosition.Z;
                    car.currentlDistBtwWheelsAndMasterVeh = _currentlDistBtwWheelsAndMasterVeh;
                }
            }
        }

        /// <summary>
        /// Finds the two spark effects on the first builder arm by their fixed hierarchy paths.
        /// Each effect starts disabled and is turned on only by the startWelding event.
        /// </summary>
        private void AsyncTaskOnArm1(VisualLoaderComponent.LoadedObject armLoaded)
        {
            if (!armLoaded.CancellationTokenSource.IsCancellationRequested)
            {
                _vfxToTriggerOnArm1StartWelding1 = armLoaded.GameObject.FindObject(armLoaded.GameObject.Path + "/Root/Base_CTRL/Body_CTRL/Bone011/Bone012/Bone014/Bone015/RobotArm_E_low/fx_vehicle_construction_spark_00");
                _vfxToTriggerOnArm1StartWelding2 = armLoaded.GameObject.FindObject(armLoaded.GameObject.Path + "/Root/Base_CTRL/fx_vehicle_construction_spark_floor_Impact_00");
                if (_vfxToTriggerOnArm1StartWelding1 != null && _vfxToTriggerOnArm1StartWelding2 != null)
                {
                    _vfxToTriggerOnArm1StartWelding1.Enabled = false;
                    _vfxToTriggerOnArm1StartWelding2.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Finds the single spark effect on the second arm and starts it disabled, like the first
        /// arm's effects.
        /// </summary>
        private void AsyncTaskOnArm2(VisualLoaderComponent.LoadedObject armLoaded)
        {
            if (!armLoaded.CancellationTokenSource.IsCancellationRequested)
            {
                _vfxToTriggerOnArm2StartWelding1 = armLoaded.GameObject.FindObject(armLoaded.GameObject.Path + "/Root/Base_CTRL/Body_CTRL/Bone011/Bone012/Bone014/Bone015/RobotArm_E_low/fx_vehicle_construction_spark_01");
                if (_vfxToTriggerOnArm2StartWelding1 != null)
                {
                    _vfxToTriggerOnArm2StartWelding1.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Puts the building make's image on the background brand sign. The sign's material is
        /// looked up by name on the mesh's parent, and the sign is disabled if that material is
        /// missing. When no make or no sign exists, nothing changes.
        /// </summary>
        private void SyncTaskOnBackground(VisualLoaderComponent.LoadedObject backgroundLoaded)
        {
            if (!backgroundLoaded.CancellationTokenSource.IsCancellationRequested)
            {
                _brandMesh = backgroundLoaded.GameObject.FindObject(backgroundLoaded.GameObject.Path + "/Brand_Name");
                if (_carMake != null && _brandMesh != null)
                {
                    MaterialComponent matComp = _brandMesh.Parent.AllComponents.Where(c => c.Name == "_1_-_Default")
                        .FirstOrDefault() as MaterialComponent;
                    if (matComp != null)
                    {
                        var param = matComp.Material.GetParameter("DiffuseSampler");
                        param.SetTexture("Menus/assets/png/" + _carMake.Img);
                    }
                    else
                    {
                        _brandMesh.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the flicker effect's material and starts it fully transparent. Welding events
        /// later switch its opacity between 1 and 0.
        /// </summary>
        private void AsyncTaskOnFlicker(VisualLoaderComponent.LoadedObject flickerLoaded)
        {
            if (!flickerLoaded.CancellationTokenSource.IsCancellationRequested)
            {
                _flickerMaterial = flickerLoaded.GameObject.GetColladaMaterial("GL_Effect_Inst");
                _flickerMaterial.GetParameter("Opacity").SetValue(0);
            }
        }

        /// <summary>
        /// Moves the wheel-building arm in Z so it lines up with a car's front wheels: Z =
        /// 1.3159416 - measured distance. Example: a car measured at exactly 1.3159416 puts the arm
        /// at Z 0. With no car, the last measured distance is used.
        /// </summary>
        private void UpdatePostionOfWheelArms(CarAnimState car = null)
        {
            Vector3 builderWheelPosition = _builderWheelLoader.LastObjectLoaded.WorldPosition;
            builderWheelPosition.Z = _normalDistBtwWheelsAndMasterVeh -
                (car != null ? car.currentlDistBtwWheelsAndMasterVeh :
                _currentlDistBtwWheelsAndMasterVeh);
            _builderWheelLoader.LastObjectLoaded.WorldPosition = builderWheelPosition;
        }

        /// <summary>
        /// Plays the room cutscene for _productionState, stopping the current one first (except for
        /// Nothing). A loader argument that is not the front car's loader is ignored, so the second
        /// car cannot change the room cutscene.
        /// </summary>
        private void checkProductionState(AnimatedLoaderComponent animatedLoaderComponent = null)
        {
            if (animatedLoaderComponent == null || animatedLoaderComponent == _carsInProduction.FirstOrDefault()?.CarLoader)
            {
                switch (_productionState)
                {
                    case ProductionStateEnum.StartProduction:
                        _cinematicManager.StopCurrentCutScene();
                        _menuRoom.PlayCutsceneOnCurrentMenuRoom("carProductionStart", null, null);
                        break;
                    case ProductionStateEnum.LoopProduction:
                        _cinematicManager.StopCurrentCutScene();
                        _menuRoom.PlayCutsceneOnCurrentMenuRoom("carProductionLoop", null, null);
                        break;
                    case ProductionStateEnum.EndProduction:
                        _cinematicManager.StopCurrentCutScene();
                        _menuRoom.PlayCutsceneOnCurrentMenuRoom("carProductionStop", null, null);
                        // At the end of production, sparks, spark sound and flicker are turned off
                        // and lighting goes back to "Showroom" with the multiplier reset. This
                        // happens only when all three effects exist.
                        if (_vfxToTriggerOnArm1StartWelding1 != null && _vfxToTriggerOnArm1StartWelding2 != null && _vfxToTriggerOnArm2StartWelding1 != null)
                        {
                            _vfxToTriggerOnArm1StartWelding1.Enabled = _vfxToTriggerOnArm1StartWelding2.Enabled = _vfxToTriggerOnArm2StartWelding1.Enabled = false;
                            _audioGlobalActorComponent?.StartAction("Stop_sfx_sparks");
                            _flickerMaterial.GetParameter("Opacity").SetValue(0);
                            ChangeLightning("Showroom");
                            UpdateLightingMultiplier(0);
                        }
                        break;
                    case ProductionStateEnum.Nothing:
                        _menuRoom.PlayCutsceneOnCurrentMenuRoom("carProductionWaiting", null, null);
                        break;
                }
            }
        }

        /// <summary>
        /// When the loop cutscene starts, the front car is marked as looping and the arm idle
        /// sounds start. OnAnimEventTriggered is attached for welding events, and OnCutSceneStop or
        /// OnRemoved detaches it.
        /// </summary>
        private void OnCutSceneStart(object sender, CinematicManager.CinematicEventArgs e)
        {
            if (e.Cutscene.Cinematic != null)
            {
                if (e.CinematicName == "carProductionLoop")
                {
                    _carsInProduction.First().ProductionStateEnum = ProductionStateEnum.LoopProduction;
                    _audioGlobalActorComponent?.StartAction("Play_sfx_front_mechanical_arm_idle_production");
                    _audioGlobalActorComponent?.StartAction("Play_sfx_rear_mechanical_arm_idle_production");
                    e.Cutscene.Cinematic.OnEventTrigger += OnAnimEventTriggered;
                }
            }
        }

        /// <summary>
        /// Restarts a clip from time 0 with the given loop flag and speed. A timeScale of 0 freezes
        /// the clip on its first frame. A null binder is ignored, which covers entries without a
        /// platform.
        /// </summary>
        private void ModifyClip(AnimationBinderComponent animationBinderComponent, string clipName, bool loop = false, float timeScale = 1)
        {
            if (animationBinderComponent != null)
            {
                animationBinderComponent.CurrentClipName = clipName;
                animationBinderComponent.Time = 0;
                animationBinderComponent.TimeScale = timeScale;
                animationBinderComponent.Loop = loop;
            }
        }

        /// <summary>
        /// Moves the line forward when a room cutscene ends. A natural end of the start cutscene
        /// puts the front car into its loop and brings up the next car. A natural end of the stop
        /// cutscene removes finished cars and starts the next, or resets the room when nothing is
        /// left. The end of the loop cutscene turns the sparks off.
        /// </summary>
        private void OnCutSceneStop(object sender, CinematicManager.CinematicEventArgs e)
        {
            if (e.CinematicManagerState != CinematicManager.CinematicManagerState.Skipped && _cinematicManager.CurrentCinematicPlaying == "carProductionStart")
            {
                _productionState = ProductionStateEnum.LoopProduction;
                _carsInProduction.First().ProductionStateEnum = ProductionStateEnum.LoopProduction;
                updateAnimOfCar(_carsInProduction.First());
                // The next car is handled only when it exists, more than one item is queued, and
                // it is not already Waiting.
                if (_carsInProduction.Count > 1 && _nbitemInQueue > 1 && _carsInProduction.ElementAt(1).ProductionStateEnum != ProductionStateEnum.Waiting)
                {
                    if (_carsInProduction.ElementAt(1).CarLoader != null)
                    {
                        if (_carsInProduction.ElementAt(1).CarLoader.LastObjectLoaded != null)
                        {
                            _carsInProduction.ElementAt(1).ProductionStateEnum = ProductionStateEnum.Waiting;
                            updateAnimOfCar(_carsInProduction.ElementAt(1));
                        }
                        else
                        {
                            _carsInProduction.First().ProductionStateEnum = ProductionStateEnum.Waiting;
                        }
                    }
                    else
                    {
                        // A next car with no elevator yet gets the pair the front car is not
                        // using. Its model load then raises OnCarLoaded, which plays the Waiting
                        // appear clip.
                        var carLoader = _carsInProduction.First().CarLoader == _carLoader1 ? _carLoader2 : _carLoader1;
                        var platformLoader = carLoader == _carLoader2 ? _platform2 : _platform1;
                        _carsInProduction.ElementAt(1).CarLoader = carLoader;
                        _carsInProduction.ElementAt(1).PlatformLoader = platformLoader;
                        _carsInProduction.ElementAt(1).ProductionStateEnum = ProductionStateEnum.Waiting;
                        _menuRoom.SetObjectToLoad(carLoader.Name, _carsInProduction.ElementAt(1).car.ModelPath);
                    }
                }
            }
            // "carProductionStop" ended by itself: the finished cars leave and the next one starts. A forced
            // stop (the second car's own stop starting over it, or the game closing) leaves them to the
            // cutscene that follows.
            if (e.CinematicManagerState != CinematicManager.CinematicManagerState.Skipped && _cinematicManager.CurrentCinematicPlaying == "carProductionStop")
            {
                // The surplus is tracked cars minus queued items. RemoveRange drops all but one of
                // them, leaving the last for the EndProduction check below. Example: 4 tracked and
                // 1 queued gives 3, so two are removed; the remaining ending car is then unloaded
                // and removed, leaving 1.
                if (_carsInProduction.Any())
                {
                    var amoutOfCarToRemove = _carsInProduction.Count - _nbitemInQueue;
                    if (amoutOfCarToRemove >= 2)
                    {
                        _carsInProduction.RemoveRange(0, amoutOfCarToRemove - 1);
                    }
                    if (_carsInProduction.First().ProductionStateEnum == ProductionStateEnum.EndProduction)
                    {
                        if (_carsInProduction.First().CarLoader != null)
                        {
                            ModifyClip(_carsInProduction.First().PlatformLoader.AnimationBinderComponent, "car_elevator_start_production", false, 0);
                            _carsInProduction.First().CarLoader.UnloadGameObject();
                        }
                        _carsInProduction.RemoveAt(0);
                    }
                }
                // Cars remain and work is queued: the new front car is started. Otherwise the room
                // is reset to empty elevators and the waiting cutscene.
                if (_carsInProduction.Any() && _productionBuilding.WorkQueue.Any() && _nbitemInQueue > 0)
                {
                    if (_carsInProduction.First().ProductionStateEnum != ProductionStateEnum.EndProduction)
                    {
                        if (_carsInProduction.First().CarLoader != null)
                        {
                            // A car already loaded on its elevator comes in with the chain start
                            // clips. One still loading is only marked StartProduction, and
                            // OnCarLoaded plays it when the model arrives.
                            if (_carsInProduction.First().CarLoader?.LastObjectLoaded != null)
                            {
                                _carsInProduction.First().ProductionStateEnum = ProductionStateEnum.ContinueProduction;
                                updateAnimOfCar(_carsInProduction.First());
                            }
                            else
                            {
                                _carsInProduction.First().ProductionStateEnum = ProductionStateEnum.StartProduction;
                            }
                        }
                        else
                        {
                            // A front car with no elevator takes pair 1 and loads its model, which
                            // then plays its start animation through OnCarLoaded.
                            var carLoader = _carLoader1;
                            var platformLoader = _platform1;
                            _carsInProduction.First().CarLoader = carLoader;
                            _carsInProduction.First().PlatformLoader = platformLoader;
                            _carsInProduction.First().ProductionStateEnum = ProductionStateEnum.StartProduction;
                            _menuRoom.SetObjectToLoad(carLoader.Name, _carsInProduction.First().car.ModelPath);
                        }
                    }
                }
                else
                {
                    _carsInProduction.Clear();
                    _carLoader1.UnloadGameObject();
                    _carLoader2.UnloadGameObject();
                    // Both platforms are frozen on their start pose, so empty elevators look reset
                    // for the next car.
                    ModifyClip(_platform1.AnimationBinderComponent, "car_elevator_start_production", false, 0);
                    ModifyClip(_platform2.AnimationBinderComponent, "car_elevator_start_production", false, 0);
                    _productionState = ProductionStateEnum.Nothing;
                    checkProductionState();
                }
            }
            // Sparks are disabled when the loop ends, so they never stay lit between cutscenes,
            // and the handler is removed to match OnCutSceneStart.
            if (e.Cutscene.Cinematic != null && e.CinematicName == "carProductionLoop")
            {
                if (_vfxToTriggerOnArm1StartWelding1 != null && _vfxToTriggerOnArm1StartWelding2 != null && _vfxToTriggerOnArm2StartWelding1 != null)
                {
                    _audioGlobalActorComponent?.StartAction("Stop_sfx_sparks");
                    _vfxToTriggerOnArm1StartWelding1.Enabled = _vfxToTriggerOnArm1StartWelding2.Enabled = _vfxToTriggerOnArm2StartWelding1.Enabled = false;
                }
                e.Cutscene.Cinematic.OnEventTrigger -= OnAnimEventTriggered;
            }
        }

        /// <summary>
        /// Reacts to markers in the loop cutscene. startWelding lights the arm sparks and flicker,
        /// stopWelding turns them off and resets lighting, and startArmsLoop restarts the arm idle
        /// sounds. The welding events act only when all three spark effects were found.
        /// </summary>
        private void OnAnimEventTriggered(object sender, GameCinematicComponent.GameCinematicEventArgs e)
        {
            if (e.EventName == "startWelding")
            {
                if (_vfxToTriggerOnArm1StartWelding1 != null && _vfxToTriggerOnArm1StartWelding2 != null && _vfxToTriggerOnArm2StartWelding1 != null)
                {
                    _audioGlobalActorComponent?.StartAction("Play_sfx_sparks");
                    _vfxToTriggerOnArm1StartWelding1.Enabled = _vfxToTriggerOnArm1StartWelding2.Enabled = _vfxToTriggerOnArm2StartWelding1.Enabled = true;
                    _flickerMaterial.GetParameter("Opacity").SetValue(1);
                    ChangeLightning("Showroom");
                }
            }
            else if (e.EventName == "stopWelding")
            {
                if (_vfxToTriggerOnArm1StartWelding1 != null && _vfxToTriggerOnArm1StartWelding2 != null && _vfxToTriggerOnArm2StartWelding1 != null)
                {
                    _audioGlobalActorComponent?.StartAction("Stop_sfx_sparks");
                    _vfxToTriggerOnArm1StartWelding1.Enabled = _vfxToTriggerOnArm1StartWelding2.Enabled = _vfxToTriggerOnArm2StartWelding1.Enabled = false;
                    _flickerMaterial.GetParameter("Opacity").SetValue(0);
                    ChangeLightning("Showroom");
                    UpdateLightingMultiplier(0);
                }
            }
            else if (e.EventName == "startArmsLoop")
            {
                _audioGlobalActorComponent?.StartAction("Play_sfx_front_mechanical_arm_idle_production");
                _audioGlobalActorComponent?.StartAction("Play_sfx_rear_mechanical_arm_idle_production");
            }
        }

        /// <summary>
        /// Each call moves _currentSinusPos forward by dt. A negative sine s becomes max - s * max,
        /// so with max 2 and s -0.5 it returns 3; a non-negative s returns s * max.
        /// </summary>
        private float getSinusNumber(float timeToReachDoASinusLoop, float dt, float max)
        {
            var sinusValue = _currentSinusPos > 0 ? timeToReachDoASinusLoop / _currentSinusPos : 0;
            sinusValue = (float)System.Math.Sin(sinusValue * 360);
            _currentSinusPos += dt;
            return sinusValue < 0 ? max - sinusValue * max : sinusValue * max;
        }

        /// <summary>
        /// Lighting set that was active before the room opened, written back by OnRemoved.
        /// </summary>
        private string _lastLightingSet = string.Empty;
        private string _currentLightningSet = string.Empty;
        /// <summary>
        /// Value last written to the Y channel of the dynamic lighting multiplier.
        /// UpdateLightingMultiplier resets it to 0.
        /// </summary>
        private float _currentLightningSetMultiplier = 0;

        /// <summary>
        /// Outside the "Produced" set, a non-zero multiplier is reset once: it and _currentSinusPos
        /// go to 0, and 0 is written into the Y channel of the dynamic lighting multiplier, keeping
        /// X, Z and W. After that, calls do nothing until the value changes again.
        /// </summary>
        private void UpdateLightingMultiplier(float dt)
        {
            if (_currentLightningSet != "Produced")
            {
                if (_currentLightningSetMultiplier != 0)
                {
                    _currentLightningSetMultiplier = _currentSinusPos = 0;
                    ImageBasedLightingManager imageBasedLightningManager = Stage?.World.WorldComponents.GetComponent<ImageBasedLightingManager>();
                    if (imageBasedLightningManager != null)
                    {
                        imageBasedLightningManager.DynamicImageBasedLightingMultiplier = new Vector4(imageBasedLightningManager.DynamicImageBasedLightingMultiplier.X, _currentLightningSetMultiplier,
                                                                                                     imageBasedLightningManager.DynamicImageBasedLightingMultiplier.Z, imageBasedLightningManager.DynamicImageBasedLightingMultiplier.W);
                    }
                }
            }
        }
        public RecipeSelector3d()
        {

        }

        /// <summary>
        /// Each frame the elapsed seconds go to UpdateLightingMultiplier. Frames arrive only while
        /// NeedsAdvance is set, which DrawPadDetailsBitmap does.
        /// </summary>
        public override void Advance(ref System.TimeSpan dt)
        {
            UpdateLightingMultiplier((float)dt.TotalSeconds);
        }

        protected override void OnResize(object sender, System.EventArgs e)
        {
            base.OnResize(sender, e);
            // On iOS and Android the room camera's field of view is fitted again after each
            // resize, so the 3D room matches the new display shape.
            if ((PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.iOS
               || PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
               && _menuRoom != null)
            {
                _menuRoom.AdjustCameraFOVToFitTheDisplay();
            }
        }
    }
}
