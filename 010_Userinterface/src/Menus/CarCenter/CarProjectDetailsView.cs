/*
 * Drives a car-details screen built on a 3D menu room. SetContent decides whether the car is
 * locked, picks one of two rooms to match and hooks that room's shared static-car loader. Each
 * time the loader finishes an object, OnCarLoaded attaches light VFX, binds the paint materials,
 * builds the name texture and starts the livery projector, or for a locked car only tints the
 * lighting. A nested CarProjectUnlockedView holds the interactive panels and reports back through
 * events for closing, close-button fades, camera moves, paint changes and car switches. Show
 * depends on the room, car and locked flag that SetContent stores, so SetContent must run first.
 * Hide and OnRemoved undo the subscriptions and restore any lighting tint that was saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Bridges;
using Game.Components.Graphics.MenuRoom;
using Game.Data.Cars;
using Game.Data;
using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;
using Game.Utils.Extensions;
using Game.Components.PlayerProfile;
using Game.Utils;
using UserInterface.Widgets;
using UserInterface.Managers;
using UserInterface.Popups;
using UserInterface.Utilities;
using UserInterface.Controls;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Graphics.IBL;
using Game.Components.Graphics.VFX;
using Game.Components.Gameplay;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.CarCenter
{
    public class CarProjectDetailsView : Control
    {
        public delegate void CloseDetails();
        public delegate void Ready();

        /// <summary>
        /// Raised at the end of every OnCarLoaded call, even when the sender is not a loader or no
        /// object was loaded.
        /// </summary>
        public Ready OnReady;
        /// <summary>
        /// Raised by OnStackEmpty when the nested view's stack runs empty, unless
        /// callCloseDetailsOnStackEmpty is false.
        /// </summary>
        public CloseDetails OnCloseDetails;

        /// <summary>
        /// The backing flag remembers the wanted state, so OnPopupClose can put the button back
        /// after an insufficient-resources popup has hidden it.
        /// </summary>
        public bool IsCloseButtonVisible
        {
            get { return _isCloseButtonVisible; }
            set { closeButton.Visible = _isCloseButtonVisible = value; }
        }

        public FancyButton closeButton { get; private set; }

        /// <summary>
        /// Null until SetContent runs; Show checks it before loading anything.
        /// </summary>
        public PlayerProgressionComponent.ICarInfo CarInfo { get; private set; }

        /// <summary>
        /// Always set to CarInfo.Data in SetContent and read by the load handler, VFX lookups and
        /// the name texture.
        /// </summary>
        public Car car { get; private set; }

        private CarProjectUnlockedView _unlockedView;
        private DecalProjector _projector;
        private MenuRoomComponent _menuRoom;

        private bool _isCloseButtonVisible = true;

        /// <summary>
        /// NaN means nothing is saved yet. SetEnvironmentColor stores the lighting manager's
        /// multiplier here on its first tint, and Hide and OnRemoved write it back only when it is
        /// not NaN.
        /// </summary>
        private Vector4 _savedLightColor = Vector4.NaN;

        /// <summary>
        /// True when the car is neither unlocked nor affordable. It selects the locked room and the
        /// locked loader task, and OnCarLoaded then skips wheels, VFX and customization.
        /// </summary>
        private bool _isLocked = false;

        /// <summary>
        /// Lets the owner keep an emptied stack in the nested view from closing this view.
        /// </summary>
        public bool callCloseDetailsOnStackEmpty = true;

        /// <summary>
        /// Found by name under the loaded car's "Materials" child, either in OnCarLoaded or in the
        /// locked loader task; OnRemoved clears them.
        /// </summary>
        private MaterialComponent _mainMaterial;
        private MaterialComponent _secondaryMaterial;
        private MaterialComponent _interiorMaterial;

        /// <summary>
        /// The unlocked position is copied from the room in SetContent, and LoadCar writes one of
        /// the two back as the room's initial camera position.
        /// </summary>
        private Vector3 _unlockedCarCamPosition;
        private Vector3 _lockedCarCamPosition;

        /// <summary>
        /// Drawn once by DrawCarNameBitmap and reused by BindToMaterial until SetContent clears it
        /// or Hide disposes it, so each new car draws it again.
        /// </summary>
        private BitmapData _carNameBitmap;

        private PlayerProfileBridge _playerBridge;

        private VisualLoaderComponent _carLoader;

        /// <summary>
        /// The _last and current path pairs always get the same value in this class. They come from
        /// the car's VFX table entries "Rearlight" and "Frontlight" and are null when the table or
        /// the entry is missing.
        /// </summary>
        private string _lastVfxPathRedBackLight;

        private string _lastVfxPathFrontLight;

        private string _vfxPathRedBackLight;

        private string _vfxPathFrontLight;

        /// <summary>
        /// Kept so that a new toggle can stop a running fade or pending input enable before it
        /// starts another.
        /// </summary>
        private Tween _closeButtonAnim;
        private Tween _closeButtonDelay;

        private MenuInteractions _interactions;

        private PopupManager _popupManager;

        /// <summary>
        /// Handles to the looping light effects spawned on the loaded car; DestroyVfx hands each
        /// one back to the VFX manager for reuse.
        /// </summary>
        private GameObject BackLightLVfx;

        private GameObject BackLightRVfx;

        private GameObject FrontLightLVfx;

        private GameObject FrontLightRVfx;

        private VFXManager _vFXManager;

        /// <summary>
        /// Builds the nested view and the close button once. Init subscribes to the popup manager
        /// later, on AddedToStage, because it reads Stage.
        /// </summary>
        public CarProjectDetailsView(float width, float height, PlayerProfileBridge playerBridge, MenuInteractions interactions)
        {
            _playerBridge = playerBridge;
            AnchorBounds = new Rectangle(0, 0, width, height);

            _interactions = interactions;

            // The nested view starts hidden, and its events route back here for closing,
            // close-button fades, camera moves, paint changes and switching car.
            _unlockedView = new CarProjectUnlockedView(width, height, playerBridge.Customization, interactions);
            _unlockedView.OnStackEmpty += OnStackEmpty;
            _unlockedView.ToggleCloseButton += OnToggleCloseButton;
            _unlockedView.onOrbitTransition += TransitionCamera;
            _unlockedView.onColorChanged += SetCarColor;
            _unlockedView.OnSelectCar += OnSelectCar;
            _unlockedView.Visible = false;
            AddChild(_unlockedView);

            // Right-aligned inside the anchor bounds, 25 units below the top; Resize repeats the
            // same placement after the bounds change.
            closeButton = MenuUtils.CreateBitmapButton(129f, 80f, Assets.common.btn_home, null, null, 20f, 0f);
            closeButton.Name = "closeButton";
            closeButton.X = AnchorBounds.X + AnchorBounds.Width - closeButton.AnchorBounds.Width;
            closeButton.Y = AnchorBounds.Y + 25;
            closeButton.TutoOffet = -10f;
            AddChild(closeButton);
            // Registered under a tutorial menu type so that other code can look the button up;
            // OnRemoved clears the registration.
            _interactions.RegisterControl<FancyButton>(Game.Tutorial.MenusTypes.MENUS_TYPE_PROJECT_CAR_DETAIL_CLOSE_BUTTON, closeButton);
            _vFXManager = GameApplication.Instance.World.GetGlobalComponent<VFXManager>();

            // Init and OnRemoved pair up: popup events are subscribed when the view enters the
            // stage and unsubscribed when it leaves.
            RemovedFromStage += OnRemoved;
            AddedToStage += Init;
        }

        /// <summary>
        /// Passes straight through to the nested view's panel stack.
        /// </summary>
        public void PopAllAboveType(Type type)
        {
            _unlockedView.PopAllAboveType(type);
        }

        /// <summary>
        /// Re-applies the bounds to the nested view and moves the close button back to the
        /// top-right corner.
        /// </summary>
        public void Resize(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
            _unlockedView?.Resize(width, height);
            if (closeButton != null)
            {
                closeButton.X = AnchorBounds.X + AnchorBounds.Width - closeButton.AnchorBounds.Width;
                closeButton.Y = AnchorBounds.Y + 25;
            }
        }

        public void OnBack()
        {
            _unlockedView.OnBack();
        }

        /// <summary>
        /// Runs on AddedToStage because the popup manager is reached through Stage's root.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            _popupManager = Stage.GetRoot().PopupManager;
            _popupManager.OnPopupPostShown += OnPopupShow;
        }

        /// <summary>
        /// Only an insufficient-resources popup hides the close button. It also hooks that popup's
        /// close so the button returns to the IsCloseButtonVisible state.
        /// </summary>
        private void OnPopupShow(PopupData data)
        {
            if (data != null && data.Type == typeof(InsufficientResourcesPopup))
            {
                // The current overlay popup is the one that was just posted, and closing it runs
                // OnPopupClose.
                Stage.GetRoot().PopupManager.CurrentOverlayPopup.PopupClose += OnPopupClose;
                closeButton.Visible = false;
            }
        }

        private void OnPopupClose(PopupBase popup)
        {
            closeButton.Visible = _isCloseButtonVisible;
        }

        /// <summary>
        /// Reloads only when the chosen car's ID differs from the one shown, passing the profile's
        /// current level; picking the same car again does nothing.
        /// </summary>
        private void OnSelectCar(PlayerProgressionComponent.CarInfo carInfo)
        {
            if (CarInfo.Data.CarID != carInfo.Data.CarID)
                SetContent(carInfo, false, _playerBridge.PlayerProfile.Level);
        }

        /// <summary>
        /// Stops any running fade and pending delay first, so two tweens never drive alpha
        /// together. Showing makes the button visible as the fade-in starts and enables input after
        /// a delayed call of 150. Hiding fades alpha to 0 and, on completion, hides the button and
        /// turns input off.
        /// </summary>
        private void OnToggleCloseButton(bool shown)
        {
            _closeButtonAnim?.Stop();
            _closeButtonDelay?.Stop();

            if (shown)
            {
                _closeButtonDelay = Tween.DelayedCall(150, OnDelayFadeIn, null, null);
                _closeButtonAnim = Tween.To(closeButton, 420f, new TweenProperties(new
                {
                    alpha = 1f
                }, 0, Quartic.EaseOut)
                {
                    OnStart = OnStartFadeIn
                }, null);
            }
            else
            {
                _closeButtonAnim = Tween.To(closeButton, 420f, new TweenProperties(new
                {
                    alpha = 0
                }, 0, Quartic.EaseOut)
                {
                    OnComplete = OnCompleteFadeOut
                }, null);
            }
        }

        /// <summary>
        /// Input is enabled only after the delay, so the button cannot be clicked at the very start
        /// of its fade-in.
        /// </summary>
        private void OnDelayFadeIn(object sender)
        {
            closeButton.MouseChildren = closeButton.MouseEnabled = true;
        }

        private void OnStartFadeIn(object sender)
        {
            closeButton.Visible = true;
        }

        /// <summary>
        /// Turning input off along with visibility keeps a fully faded button from catching clicks.
        /// </summary>
        private void OnCompleteFadeOut(object sender)
        {
            closeButton.Visible = false;
            closeButton.MouseChildren = closeButton.MouseEnabled = false;
        }

        /// <summary>
        /// Forwards the nested view's empty stack as a close request when the flag allows it.
        /// </summary>
        private void OnStackEmpty()
        {
            if (callCloseDetailsOnStackEmpty)
                OnCloseDetails?.Invoke();
        }


        /// <summary>
        /// Both entry points open a panel in the nested view; ShowCustomization passes true to it.
        /// </summary>
        public void ShowUpgrade()
        {
            _unlockedView.ShowUpgrade();
        }

        public void ShowCustomization()
        {
            _unlockedView.ShowCustomization(true);
        }

        /// <summary>
        /// Undoes what Init, SetContent and the load handler set up: popup subscription, button
        /// images, projector, loader subscription and lighting tint. The room-related part runs
        /// only after SetContent has found a room.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            _popupManager.OnPopupPostShown -= OnPopupShow;
            closeButton?.UnloadImages();

            if (_menuRoom != null)
            {
                _projector?.StopProjector();
                _projector = null;

                _carLoader.OnGameObjectLoaded -= OnCarLoaded;

                // Restores the multiplier only if SetEnvironmentColor saved one.
                var igl = Stage.World.SceneComponents.GetComponent<ImageBasedLightingManager>();
                if (igl != null && !_savedLightColor.IsNaN)
                {
                    igl.GlobalLightmapMultiplier = _savedLightColor;
                }
            }

            _interactions.ClearRegisteredControl(Game.Tutorial.MenusTypes.MENUS_TYPE_PROJECT_CAR_DETAIL_CLOSE_BUTTON);

            // Dropping the materials means that no later color change writes into objects from a
            // room that has been left.
            _mainMaterial = null;
            _secondaryMaterial = null;
            _interiorMaterial = null;
        }


        /// <summary>
        /// Switches the view to a new car. It works out the locked state, picks the matching menu
        /// room, moves the loader subscription over and passes the car to the nested view, then
        /// loads the model at once only if this view is visible.
        /// </summary>
        public void SetContent(PlayerProgressionComponent.ICarInfo data, bool hasHighlight, int playerLevel)
        {

            this.CarInfo = data;

            // The old projector and name texture belong to the previous car, so they are released
            // before anything new is built.
            if (_projector != null) _projector.StopProjector();

            _carNameBitmap?.Clear();
            _carNameBitmap = null;

            if (_menuRoom != null)
            {
                // Unsubscribes from the current loader so that a late load of the previous car
                // cannot reach OnCarLoaded; the new room's loader is subscribed again below.
                _carLoader.OnGameObjectLoaded -= OnCarLoaded;
            }

            PlayerProgressionComponent.ECarInfoTierCostState tierCostState = data.GetNextTierCostState(data.Tier);
            // Affordable means the player's token count covers the first next-rank cost, and no
            // cost entries counts as affordable. Example: a cost of 500 with 300 tokens held gives
            // hasCredit false.
            bool hasCredit = true;
            if (data.NextRankCostTable.Count > 0)
            {
                int credits = Game.GameDll.World.GetInventoryProfile().GetToken(data.NextRankCostTable[0].Token.ID);
                hasCredit = (credits >= data.NextRankCostTable[0].Amount);
            }
            // Locked only when both tests fail: an unlocked car gives false, a car that is not
            // unlocked but affordable gives false, and one that is neither gives true.
            _isLocked = !(data.IsUnlocked || hasCredit);

            string lockedOrUnlockedRoomName = _isLocked ? "CarCollectionLockedRoom" : "CarCollectionClaimedRoom";

            // Moving between the locked and the claimed room returns the old room's VFX and hides
            // it. Staying in the same room keeps both, and the model is only swapped further down.
            var differentRooms = _menuRoom != null && _menuRoom.Name != lockedOrUnlockedRoomName;
            if (differentRooms)
            {
                DestroyVfx();
                _menuRoom.HideMenuRoom(true);
            }

            _menuRoom = Stage.World.Root.FindComponent("/MenuRoom:" + lockedOrUnlockedRoomName) as MenuRoomComponent;
            _unlockedView.SetMenuRoom(_menuRoom);

            if (_menuRoom != null)
            {
                //shared loader
                _carLoader = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.StaticCarLoader);

                // From here on, every object this shared loader finishes reaches OnCarLoaded until
                // Hide, OnRemoved or the next SetContent unsubscribes.
                _carLoader.OnGameObjectLoaded += OnCarLoaded;
            }

            //cam positions
            _unlockedCarCamPosition = _menuRoom.InitialCamPosition;
            // Fixed camera position used for locked cars; LoadCar chooses between it and the
            // unlocked position.
            _lockedCarCamPosition = new Vector3(195.000f, 0.84800f, 0.31560f);

            car = CarInfo.Data;

            // The nested view gets the room camera's first orbit behaviour, or null if the camera
            // has none.
            _unlockedView.SetContent(CarInfo, car, _menuRoom.MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>().FirstOrDefault());
            _unlockedView.Show();


            // A hidden view loads nothing here and waits for Show. On a room change the new room
            // is shown with the car's model mapped to the loader's name. In the same room the
            // model is swapped only if that room is already visible.
            if (Visible)
            {
                if (differentRooms)
                {
                    if (!_isLocked)
                    {
                        // Loader will display Navy blue car as soon as it starts, but then sequences grab setup information from preloaded elements
                        // This means Navy blue car will always be displayed first and then change to the correct one, to avoid such issue, 
                        // an empty sequence waits until the loader availability to continue with Navy blue car, so Navy blue car is only displayed when
                        // preloaded components are not available.
                        _carLoader.ExternalAsyncTask = AsyncTaskOnCar;
                    }
                    else
                    {
                        // Locked cars get a task that recolours the materials of the loaded
                        // object.
                        _carLoader.ExternalAsyncTask = AsyncTaskOnCarLocked;
                    }

                    // The VFX paths are read before the room is shown so that OnCarLoaded spawns
                    // the light effects belonging to this car.
                    _lastVfxPathRedBackLight = car.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Rearlight").FirstOrDefault()?.VFXPath;
                    _vfxPathRedBackLight = _lastVfxPathRedBackLight;

                    _lastVfxPathFrontLight = car.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Frontlight").FirstOrDefault()?.VFXPath;
                    _vfxPathFrontLight = _lastVfxPathFrontLight;

                    _menuRoom.ShowMenuRoom(new Dictionary<string, string> { { _carLoader.Name, car.ModelPath } }, _menuRoom.LightingSet, true);
                }
                else
                {
                    if (_menuRoom.Isvisible)
                    {
                        // In this branch differentRooms is false, so reloadCar is true and the
                        // model is swapped. Passing locked as false selects the unlocked camera
                        // position.
                        LoadCar(car, false, differentRooms == false);
                    }
                }
            }
        }

        /// <summary>
        /// Needs a prior SetContent, because it reads the room, car and locked flag from it. With a
        /// car set, it fetches the loader again and shows the room with that model, and OnCarLoaded
        /// does the rest. With no car it only makes the view visible.
        /// </summary>
        public void Show()
        {
            _carLoader = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.StaticCarLoader);

            if (CarInfo != null)
            {
                if (!_isLocked)
                {
                    // Loader will display Navy blue car as soon as it starts, but then sequences grab setup information from preloaded elements
                    // This means Navy blue car will always be displayed first and then change to the correct one, to avoid such issue, 
                    // an empty sequence waits until the loader availability to continue with Navy blue car, so Navy blue car is only displayed when
                    // preloaded components are not available.
                    _carLoader.ExternalAsyncTask = AsyncTaskOnCar;
                }
                else
                {
                    _carLoader.ExternalAsyncTask = AsyncTaskOnCarLocked;
                }

                _lastVfxPathRedBackLight = car.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Rearlight").FirstOrDefault()?.VFXPath;
                _vfxPathRedBackLight = _lastVfxPathRedBackLight;

                _lastVfxPathFrontLight = car.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Frontlight").FirstOrDefault()?.VFXPath;
                _vfxPathFrontLight = _lastVfxPathFrontLight;

                _menuRoom.ShowMenuRoom(new Dictionary<string, string> { { _carLoader.Name, car.ModelPath } }, _menuRoom.LightingSet, true);
            }

            // Visibility is set last. SetContent checks Visible, so a later car change while shown
            // loads straight away.
            Visible = true;
        }

        /// <summary>
        /// Pops every panel in the nested view; that may raise OnStackEmpty and so OnCloseDetails.
        /// </summary>
        public void EmptyStack()
        {
            _unlockedView.PopAll();
        }
        /// <summary>
        /// The reverse of Show. It tears down the projector, loader subscription and VFX, then
        /// hides the room.
        /// </summary>
        public void Hide()
        {
            if (_menuRoom != null)
            {
                _projector?.StopProjector();
                _projector = null;

                _carLoader.OnGameObjectLoaded -= OnCarLoaded;

                DestroyVfx();

                // Lighting is restored only when HideMenuRoom reports true, and then only if a
                // value was saved.
                if (_menuRoom.HideMenuRoom(true))
                {
                    var igl = Game.GameDll.World.WorldComponents.GetComponent<ImageBasedLightingManager>();
                    if (igl != null && !_savedLightColor.IsNaN)
                    {
                        igl.GlobalLightmapMultiplier = _savedLightColor;
                    }
                }

                // Disposed here, so BindToMaterial draws the name texture again on the next load.
                _carNameBitmap?.Dispose();
                _carNameBitmap = null;
            }

            Visible = false;
        }

        /// <summary>
        /// Hands the race context to the nested view, which then works in car-selection mode.
        /// </summary>
        public void ShowCarSelection(RacingProgression racingProgression, RacingProgression.RacingConfig racingConfig, Race currentRace, RaceCampaign currentCampaign)
        {
            _unlockedView.ShowCarSelectionMode(racingProgression, racingConfig, currentRace, currentCampaign);

        }

        /// <summary>
        /// Reloads content for a car picked in selection mode, passing the world player profile's
        /// level.
        /// </summary>
        private void UpdateCarFromCarSelection(PlayerProgressionComponent.CarInfo carInfo)
        {
            SetContent(carInfo, false, Game.GameDll.World.GetPlayerProfile().Level);
        }

        /// <summary>
        /// Plays the room's camera animation for true and stops it for false; OnCarLoaded stops it
        /// for unlocked cars.
        /// </summary>
        private void ToggleCameraAnimation(bool infoShown)
        {

            if (infoShown)
            {
                _menuRoom.PlayCameraAnimation();
            }
            else
            {
                _menuRoom.StopCameraAnimation();
            }
        }

        /// <summary>
        /// An explicit position or target offset goes to CameraTransitionTo, together with
        /// meshTarget and duration. Otherwise orbitAroundCar chooses between CameraTransitionIn and
        /// CameraTransitionOut toward meshTarget.
        /// </summary>
        private void TransitionCamera(bool orbitAroundCar, MeshComponent meshTarget, Vector3? position, Vector3? targetOffset, System.TimeSpan? duration)
        {
            if (position != null || targetOffset.HasValue)
            {
                _menuRoom.CameraTransitionTo(false, position, targetOffset, meshTarget, duration);
            }
            else if (orbitAroundCar)
            {
                _menuRoom.CameraTransitionIn(false);
            }
            else
            {
                _menuRoom.CameraTransitionOut(false, meshTarget, false);
            }
        }

        /// <summary>
        /// Each non-null handle is passed by ref to the VFX manager's reuse pool, which lets the
        /// manager change the field itself. With no manager nothing happens.
        /// </summary>
        private void DestroyVfx()
        {
            if (BackLightLVfx != null)
            {
                _vFXManager?.PutVfxToBeReused(ref BackLightLVfx);
            }
            if (BackLightRVfx != null)
            {
                _vFXManager?.PutVfxToBeReused(ref BackLightRVfx);
            }
            if (FrontLightLVfx != null)
            {
                _vFXManager?.PutVfxToBeReused(ref FrontLightLVfx);
            }
            if (FrontLightRVfx != null)
            {
                _vFXManager?.PutVfxToBeReused(ref FrontLightRVfx);
            }
        }

        /// <summary>
        /// With reloadCar true it refreshes the VFX paths, returns the old effects and asks the
        /// room to load the model into the loader's slot. With false it only resets the camera. A
        /// null car returns before anything changes.
        /// </summary>
        private void LoadCar(Car car, bool locked, bool reloadCar = true)
        {
            if (car == null)
                return;

            if (reloadCar)
            {
                _lastVfxPathRedBackLight = car.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Rearlight").FirstOrDefault()?.VFXPath;
                _vfxPathRedBackLight = _lastVfxPathRedBackLight;

                _lastVfxPathFrontLight = car.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Frontlight").FirstOrDefault()?.VFXPath;
                _vfxPathFrontLight = _lastVfxPathFrontLight;

                DestroyVfx();
                _menuRoom.SetObjectToLoad(_carLoader.Name, car.ModelPath);
            }

            // Set before ResetCamera, and before the orbit camera is set up in OnCarLoaded, so
            // both start from the position for the locked state.
            _menuRoom.InitialCamPosition = locked ? _lockedCarCamPosition : _unlockedCarCamPosition;

            if (!reloadCar)
            {
                _menuRoom.ResetCamera();
            }
        }

        //Funcitons and parameters related to display a car
        private void OnCarLoaded(object sender, VisualLoaderComponent.LoadedObjectEventArgs loadedObjectEventArgs)
        {
            // Runs whenever the shared loader finishes an object. For an unlocked car it turns the
            // wheels, spawns the light VFX, sets up the orbit camera, materials, name texture,
            // paint preset and livery projector. For a locked car it only tints the lighting from
            // the main paint colour.
            var loader = sender as VisualLoaderComponent;
            if (loader != null)
            {
                if (loader.LastObjectLoaded != null)
                {
                    if (!_isLocked)
                    {
                        RotateWheels(loader.LastObjectLoaded);
                        // The four light anchors sit at fixed paths in the car rig, and if any one
                        // is missing no light VFX is spawned.
                        var FloatingVfxGoL = loader.LastObjectLoaded.FindObject(loader.LastObjectLoaded.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Rear_Light_FX");
                        var FloatingVfxGoR = loader.LastObjectLoaded.FindObject(loader.LastObjectLoaded.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Rear_Light_FX");
                        var FloatingVfxGoFR = loader.LastObjectLoaded.FindObject(loader.LastObjectLoaded.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Front_Light_FX");
                        var FloatingVfxGoFL = loader.LastObjectLoaded.FindObject(loader.LastObjectLoaded.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Front_Light_FX");

                        if (FloatingVfxGoL != null && FloatingVfxGoR != null && FloatingVfxGoFR != null && FloatingVfxGoFL != null)
                        {
                            BackLightLVfx = _vFXManager?.SpawnVFXOnObject(FloatingVfxGoL, _vfxPathRedBackLight, "loop", 1f, true, true, default(Vector3), null, VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd, CreateOptions.None);//loop
                            BackLightRVfx = _vFXManager?.SpawnVFXOnObject(FloatingVfxGoR, _vfxPathRedBackLight, "loop", 1f, true, true, default(Vector3), null, VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd, CreateOptions.None);//loop

                            FrontLightLVfx = _vFXManager?.SpawnVFXOnObject(FloatingVfxGoFR, _vfxPathFrontLight, "loop", 1f, true, true, default(Vector3), null, VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd, CreateOptions.None);//loop
                            FrontLightRVfx = _vFXManager?.SpawnVFXOnObject(FloatingVfxGoFL, _vfxPathFrontLight, "loop", 1f, true, true, default(Vector3), null, VFXManager.Vfx.vfxDestroyOption.DestroyAtTheEnd, CreateOptions.None);//loop
                        }
                    }

                    // The orbit camera targets the "carpaint" mesh and the car's CameraTarget and
                    // starts from the initial position LoadCar set.
                    var carPaintGo = loader.LastObjectLoaded.GetChildByName("carpaint", true);
                    var chasisMestCompCar = carPaintGo.FindComponent<MeshComponent>();
                    var cameraTarget = loader.LastObjectLoaded.FindComponent<CameraTarget>();
                    _menuRoom.MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>().FirstOrDefault()?.Init(_menuRoom.InitialCamPosition, _menuRoom.InitialTargetOffset, chasisMestCompCar, cameraTarget);

                    // The component list is null when there is no "Materials" child.
                    var matChildrenComponets = loader.LastObjectLoaded.GetChildByName("Materials", false)?.AllComponents;

                    // A material that is not found gives null, and so does a component of that
                    // name that is not a MaterialComponent.
                    _mainMaterial = matChildrenComponets.Where(c => c.Name == "CarPaintRefl").FirstOrDefault() as MaterialComponent;
                    _secondaryMaterial = matChildrenComponets.Where(c => c.Name == "CarPaintRefl_custom01").FirstOrDefault() as MaterialComponent;
                    _interiorMaterial = matChildrenComponets.Where(c => c.Name == "Interior").FirstOrDefault() as MaterialComponent;

                    // Customization runs only for an unlocked car with content set; the locked
                    // path below only tints the lighting.
                    if (CarInfo != null && !_isLocked)
                    {
                        BindToMaterial();
                        ToggleCameraAnimation(false);

                        // The loaded materials are wrapped in a preset and passed with the car id
                        // to look up the stored preset. The nested view gets both through
                        // InitColors.
                        var cp = new CustomizationComponent.MaterialPreset(_mainMaterial, _secondaryMaterial);
                        var storedPreset = _playerBridge.Customization.GetCurrentPreset(car.Id, cp);

                        // The projector template goes under Chassis_Group when one is found,
                        // otherwise under the car root.
                        GameObject GOEffectsParent = loader.LastObjectLoaded.GetChildByName("Chassis_Group", true);
                        if (GOEffectsParent == null)
                            GOEffectsParent = loader.LastObjectLoaded;

                        GameObject goProjector = GOEffectsParent.AddGameObjectFromFile("Scenes/templates/RacingProjector.tx");

                        goProjector.CanSave = false;//modified so the object isn´t restored. This prohibited the driving car to sparkle when "kick" animations happens

                        // May be null if the template has no DecalProjector; the start and draw
                        // steps below are then skipped.
                        _projector = goProjector.FindComponent<DecalProjector>();

                        var collision = loader.LastObjectLoaded.GetChildByName("collision", true);
                        _unlockedView.InitMaterial(matChildrenComponets, _mainMaterial, _secondaryMaterial);
                        _unlockedView.InitProjector(chasisMestCompCar, loader.LastObjectLoaded, collision, _projector);
                        _unlockedView.InitColors(storedPreset, cp);

                        // The car's current livery set, drawn by the projector once it has
                        // started.
                        var li = _playerBridge.Customization.GetCurrentCustomLiverySet(car.Id);

                        // The projector renders the livery onto the loaded car object at a
                        // resolution of 1024, tagged with the car's ID.
                        if (_projector != null)
                        {
                            _projector.StartProjector(DecalProjector.ProjectorMode.RenderOnly, DecalProjector.Resolution.R1024);
                            _projector.SetCar(loader.LastObjectLoaded, CarInfo?.Data?.CarID);
                            _projector.DrawAll(li);
                        }
                    }
                    else
                    {
                        // The lighting tint comes from the main paint's MainColor parameter. In a
                        // room whose lighting set is "CarLocked", SetEnvironmentColor writes the
                        // saved multiplier back instead.
                        var portrait = (Color)_mainMaterial.GetParameterValue("MainColor");

                        SetEnvironmentColor(portrait);
                    }
                }
            }

            OnReady?.Invoke();
        }

        /// <summary>
        /// Sets both front wheel controls to the same rotation of -20 degrees about Y. Nothing
        /// changes if the car or either control is missing.
        /// </summary>
        private void RotateWheels(GameObject car)
        {
            if (car != null)
            {
                var leftWheel = car.FindObjectsByName("Left_Front_Wheel_Suspension_CTRL").FirstOrDefault();
                var rightWheel = car.FindObjectsByName("Right_Front_Wheel_Suspension_CTRL").FirstOrDefault();

                if (leftWheel != null && rightWheel != null)
                {
                    var crtlRot = GameExQuat.FromEulerDeg(new Vector3(0f, -20f, 0f));

                    leftWheel.LocalRotation = crtlRot;
                    rightWheel.LocalRotation = crtlRot;
                }
            }
        }

        /// <summary>
        /// Handler for the nested view's colour changes: it writes the preset into both paint
        /// materials and tints the lighting from the body colour.
        /// </summary>
        private void SetCarColor(CustomizationComponent.MaterialPreset preset)
        {
            CustomizationComponent.ApplyPreset(preset, _mainMaterial, _secondaryMaterial);
            SetEnvironmentColor(preset.MainColorBody);
        }

        /// <summary>
        /// The first call saves the lighting manager's multiplier. After that, rooms whose lighting
        /// set is not "CarLocked" use the car colour as the multiplier, and "CarLocked" gets the
        /// saved value back. With no lighting manager nothing changes.
        /// </summary>
        private void SetEnvironmentColor(Color carColor)
        {
            var igl = this.Stage.World.WorldComponents.GetComponent<ImageBasedLightingManager>();
            if (igl != null)
            {
                if (_savedLightColor.IsNaN)
                {
                    _savedLightColor = igl.GlobalLightmapMultiplier;
                }

                if (_menuRoom.LightingSet != "CarLocked")
                {
                    igl.GlobalLightmapMultiplier = carColor.ToVector4();
                }
                else
                {
                    igl.GlobalLightmapMultiplier = _savedLightColor;
                }
                // The set is assigned only when it differs, so repeated colour changes leave the
                // lighting set alone.
                if (_menuRoom.LightingSet != igl.CurrentSet)
                {
                    igl.CurrentSet = _menuRoom.LightingSet;
                }
            }

        }

        /// <summary>
        /// Does no work beyond the cancellation check and returns at once in either case.
        /// </summary>
        private void AsyncTaskOnCar(VisualLoaderComponent.LoadedObject carLoaded)
        {
            if (carLoaded.CancellationTokenSource.IsCancellationRequested)
            {
                return;
            }
        }

        /// <summary>
        /// Unless cancelled, it finds the three materials on the loaded object, sets white specular
        /// on both paints and black albedo on the interior. A missing material is skipped.
        /// </summary>
        private void AsyncTaskOnCarLocked(VisualLoaderComponent.LoadedObject carLoaded)
        {
            if (carLoaded.CancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            var matChildrenComponets = carLoaded.GameObject.GetChildByName("Materials", false)?.AllComponents;

            _mainMaterial = matChildrenComponets.Where(c => c.Name == "CarPaintRefl").FirstOrDefault() as MaterialComponent;
            _mainMaterial?.SetPropertyValue("SpecularColor", Color.White);

            _secondaryMaterial = matChildrenComponets.Where(c => c.Name == "CarPaintRefl_custom01").FirstOrDefault() as MaterialComponent;
            _secondaryMaterial?.SetPropertyValue("SpecularColor", Color.White);

            _interiorMaterial = matChildrenComponets.Where(c => c.Name == "Interior").FirstOrDefault() as MaterialComponent;
            _interiorMaterial?.SetPropertyValue("AlbedoSampler", Color.Black);

        }

        /// <summary>
        /// Composes the make logo over a black rectangle the size of the logo at 0.3 alpha. The
        /// make name goes 10 units below the logo and the short car name below that, both drawn
        /// with Erase blending. The whole container is then drawn into a transparent BitmapData of
        /// the container's size.
        /// </summary>
        private void DrawCarNameBitmap()
        {
            ContainerControl containerControl = new ContainerControl();

            CarMake make = car.CarMake;
            BitmapBase logoBitmap = new BitmapBase();
            logoBitmap.Img = make.Img;
            Sprite sprite = new Sprite();
            sprite.Graphics.BeginFill(0u);
            sprite.Graphics.DrawRect(0f, 0f, logoBitmap.Width, logoBitmap.Height);
            sprite.Graphics.EndFill();
            sprite.Alpha = 0.3f;
            containerControl.AddChild(sprite);
            containerControl.AddChild(logoBitmap);
            Textfield carNameField = new Textfield();
            carNameField.TextColor = 0x111111;
            carNameField.Multiline = false;
            carNameField.WordWrap = false;
            carNameField.Align = TextFormatAlign.Left;
            carNameField.VAlign = TextFormatVAlign.Bottom;
            carNameField.AntiSpillType = AntiSpillType.None;
            // Both text fields are twice the logo's width and do not wrap, so a long name stays on
            // one line.
            carNameField.Width = logoBitmap.Width * 2.0f;
            carNameField.Height = 256f;
            carNameField.FontSize = 55;
            carNameField.FontName = "Raleway_SemiBoldItalic";
            carNameField.Text = car.ShortName.LocString().ToLocalUpper();
            carNameField.BlendMode = BlendMode.Erase;
            containerControl.AddChild(carNameField);
            Textfield makeNameField = new Textfield();
            makeNameField.TextColor = 0x111111;
            makeNameField.Multiline = false;
            makeNameField.AntiSpillType = AntiSpillType.None;
            makeNameField.WordWrap = false;
            makeNameField.Align = TextFormatAlign.Left;
            makeNameField.VAlign = TextFormatVAlign.Bottom;
            makeNameField.Width = logoBitmap.Width * 2.0f;
            makeNameField.Height = 256f;
            makeNameField.FontSize = 45;
            makeNameField.FontName = "Raleway_SemiBoldItalic";
            makeNameField.Text = make.NameCaps.LocString();
            makeNameField.BlendMode = BlendMode.Erase;
            containerControl.AddChild(makeNameField);
            makeNameField.Y = logoBitmap.Height + 10f;
            // The car name sits right under the make name's measured text height, so taller make
            // text pushes it down.
            carNameField.Y = makeNameField.Y + makeNameField.TextHeight;
            // The size comes from the container after all children are placed, truncated to whole
            // pixels.
            _carNameBitmap = new BitmapData((int)containerControl.Width, (int)containerControl.Height, true);
            _carNameBitmap.Clear();
            _carNameBitmap.Draw(containerControl);
        }

        /// <summary>
        /// Finds "Brand_name" in the object loaded by LoaderOne and its "_1_-_Default" component,
        /// then sets the name bitmap as that material's DiffuseSampler texture. If any of these is
        /// missing, nothing is bound.
        /// </summary>
        private void BindToMaterial()
        {
            var blb = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.LoaderOne);

            if (blb.LastObjectLoaded != null)
            {
                var flatGo = blb.LastObjectLoaded.GetChildByName("Brand_name", false);
                if (flatGo != null)
                {
                    var meshComponent = flatGo.AllComponents.Where(c => c.Name == "_1_-_Default").FirstOrDefault() as MaterialComponent;
                    if (meshComponent != null)
                    {
                        // The cached texture is drawn only when there is none, which happens after
                        // SetContent or Hide has released it.
                        if (_carNameBitmap == null)
                            DrawCarNameBitmap();
                        var iMatTextP = meshComponent.Material.GetParameter("DiffuseSampler");
                        iMatTextP.SetValueTexture(_carNameBitmap.TextureHandle);
                    }
                }
            }
        }
    }
}
