/*
 * Runs the event hub menu. It shows a 3D menu room with the event's car, lays an event UI template
 * over it, and lets a tap on the 3D area switch between that UI and a free orbit camera with a
 * back button. Init builds the camera controller, UI, back button and toolbox overlay. OnPush then
 * claims or records the score and calls ShowEventMenuRoom, which hooks the loader callbacks,
 * requests the car and returns to the UI state. Claiming a toolbox hides the room and UI until the
 * opening animation completes. When an event completes, the stack pops back to the HUD, and OnPop
 * and OnRemovedFromStage undo the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Aspects;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.Graphics.MenuRoom;
using Game.Components.Graphics.VFX;
using Game.Components.Settings;
using Game.Data.Cars;
using Game.Tutorial;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using UserInterface.Bridges;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Ixtarex.DeltaDNA;
using Game.Data.SemEvents;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Popups;
using Ixtarex.Util;
using Ixtarex.Cinematic.Player;
using static UserInterface.Bridges.MenuInteractions;
using Ixtarex.VSS;

namespace UserInterface.Menus.EventMenu
{
    [Aspect]
	public class EventMenu : MenuBase
    {
        /// <summary>
        /// Event room found by path in Init. Later methods use it directly, so they rely on Init
        /// having found it.
        /// </summary>
        MenuRoomComponent _menuRoom;
        VisualLoaderComponent _loaderBackground;
        VisualLoaderComponent _loaderCar;
        private OrbitCameraController _cameraController;
        private OrbitCameraBehavior _orbitCamera;
        PlayerProfileBridge _playerBridge;
        private VFXManager _vFXManager;
        string _lastVfxPathRedBackLight = null;
        string _lastVfxPathFrontLight = null;
        /// <summary>
        /// Light VFX paths taken from the car's VFX table in ShowEventMenuRoom before the car is
        /// requested. SyncTaskOnCar reads them when the model finishes loading, so the spawned
        /// lights match that car.
        /// </summary>
        string _vfxPathRedBackLight = null;
        string _vfxPathFrontLight = null;
        /// <summary>
        /// Spawned light VFX instances. DestroyVfx hands them back to the VFX manager for reuse
        /// before new ones are spawned on a freshly loaded car.
        /// </summary>
        GameObject BackLightLVfx = null;
        GameObject BackLightRVfx = null;
        GameObject FrontLightLVfx = null;
        GameObject FrontLightRVfx = null;
        private EventMenuUI _menuUI;
        private FancyButton _backButton;
        private ToolboxOpeningManager _toolboxOpening;
        private EventManagerComponent _evtMgr;


        /// <summary>
        ///     Current Event
        /// </summary>
        public RacingEventComponent CurrentEvent => _menuUI?.CurrentEvent;

        /// <summary>
        ///     Progress bar of the current milestone
        /// </summary>
        public ProgressBar TicketsProgressBar => _menuUI?.TicketsProgressBar;
 

        /// <summary>
        /// Runs before Init. It only hooks stage removal and takes the event manager client, which
        /// may be null and is checked before each use.
        /// </summary>
        public EventMenu()
        {
            RemovedFromStage += OnRemovedFromStage;
            _evtMgr = EventManagerComponent.SafeLoader.Client;
        }

        protected override void Init()
        {
            base.Init();

            // Resolves the event room by path. The car loader and the orbit camera behaviour below
            // both come from it.
            _menuRoom = Stage?.World.Root.FindComponent("/MenuRoom:EventRoom") as MenuRoomComponent;
            _loaderCar = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.StaticCarLoader);
            // Takes the first OrbitCameraBehavior found searching down from the menu camera's
            // object, or null if there is none.
            _orbitCamera = _menuRoom.MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>(GameExt.FindDirection.Down).FirstOrDefault();
            _vFXManager = Stage?.World.GetGlobalComponent<VFXManager>();

            // Covers the local viewport and starts disabled and hidden. SyncTaskOnCar makes it
            // visible once a car loads, and TransitionIn enables it. OnStageTouchTap also uses it
            // as the only tap target that toggles the menu.
            _cameraController = new OrbitCameraController(
                    LocalViewport.Width,
                    LocalViewport.Height,
                    GameOptionComponent.OrbitCameraFriction,
                    GameOptionComponent.OrbitCameraSmoothing,
                    GameOptionComponent.MouseWheelFudgeFactor)
            {
                X = LocalViewport.X,
                Y = LocalViewport.Y,
                OrbitCamera = _orbitCamera,
                Enabled = false,
                Visible = false
            };
            AddChild(_cameraController);

            // Event-specific or default template; the result can be null if the file does not
            // produce an EventMenuUI.
            _menuUI = CreateMenuUI();

            if (_menuUI != null)
            {
                AddChild(_menuUI);
                // Claiming the toolbox in the UI starts the overlay animation that replaces the
                // room and UI.
                _menuUI.onClaimToolbox += StartToolboxAnimation;
            }

            // Back button with a single-space label, anchored bottom-left. It stays hidden until
            // TransitionIn shows it in the 3D state.
            _backButton = MenuUtils.CreateCustomNineSliceButton(130, 93, "Menus/assets/png/" + Assets.common.btn_back, default(Borders), " ", "rajdhani_semibold", 40, 0x3A3532, TextFormatAlign.CENTER);
            _backButton.Padding = new Borders(58,0,0,0);
            _backButton.VAnchor = VerticalAnchor.BOTTOM;
            _backButton.HAnchor = HorizontalAnchor.LEFT;
            _backButton.Visible = false;
            
            AddChild(_backButton);

            // Overlay stays hidden until StartToolboxAnimation. Its onOpen and onComplete events
            // drive reward claiming and the return to the menu.
            _toolboxOpening = new ToolboxOpeningManager(ToolboxOpeningManager.ToolboxType.PlasticBox);
            _toolboxOpening.Visible = false;
            AddChild(_toolboxOpening);

            // Exposes four UI buttons to MenuInteractions under menu-type keys. OnPop clears the
            // same four keys.
            Interactions.RegisterControl(MenusTypes.EventMenuSelectTrack, _menuUI.SelectTrackButton.Button);
            Interactions.RegisterControl(MenusTypes.EventMenuCompetitionButton, _menuUI.CompetitionButton.Button);
            Interactions.RegisterControl(MenusTypes.EventMenuUpgradeButton, _menuUI.UpgradeButton.Button);
            Interactions.RegisterControl(MenusTypes.EventMenuProgRewardsButton, _menuUI.RewardsButton.Button);

            // The back button returns to the UI state rather than popping the menu.
            _backButton.onClick += TransitionOut;
            // Captures every tap on the stage. The handler filters out taps that do not land on
            // the camera controller.
            Stage.CaptureTouchTap += OnStageTouchTap;
            _toolboxOpening.onOpen += OnOpenToolbox;
            _toolboxOpening.onComplete += OnToolboxAnimationComplete;
        }

        /// <summary>
        /// Create the EventMenu UI template.
        /// The primary template is the event-specific one, found in the Event Manager.
        /// If there's none, we use a default one.
        /// </summary>
        private EventMenuUI CreateMenuUI()
        {
            // Example: if the active event is a racing event whose HubUX is set, that file is
            // loaded. If the path is empty, or the file does not yield an EventMenuUI, the default
            // event_menu.ui template is used instead.
            RacingEventComponent eventComponent = _evtMgr?.ActiveEvent as RacingEventComponent;
            string templatePath = eventComponent?.EventData.HubUX;

            if(!string.IsNullOrEmpty(templatePath))
            {
                EventMenuUI res = DisplayObject.CreateFromFile(templatePath) as EventMenuUI;
                if(res != null)
                    return res;
            }

            return DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/event_menu.ui") as EventMenuUI;
        }
        /// <summary>
        /// Starts the animation on the Progress bar icon
        /// </summary>
        public void ProgressBarIconBump()
        {
            _menuUI?.ProgressBarIconBump();
        }

        /// <summary>
        ///  Starts the animation for the plastic box and new milestone rewards
        /// </summary>
        void StartToolboxAnimation()
        {
            // Starts the claim sequence. The overlay raises onOpen, handled by OnOpenToolbox to
            // set rewards, and then onComplete, handled by OnToolboxAnimationComplete to restore
            // the menu.
            _menuUI.Visible = false;
            _backButton.Visible = false;
            
            _menuRoom.Hide();
            _toolboxOpening.Visible = true;
            _toolboxOpening.StartAnimation();
        }

        /// <summary>
        /// Hide the toolboxOpening and show the EventMenu
        /// </summary>
        void OnToolboxAnimationComplete()
        {
            _menuUI.Visible = true;
            // The back button stays hidden because the restored state is the UI state.
            // ShowEventMenuRoom ends in TransitionOut as well.
            _backButton.Visible = false;
            _toolboxOpening.Visible = false;
            
            ShowEventMenuRoom();
        }

        void OnOpenToolbox()
        {
            MiniGameEvent data;
            // Milestones for the current score are claimed only when the event has data. The
            // returned reward table, if any, is handed to the overlay to display.
            if ((data = _menuUI.CurrentEvent.Data) != null)
            {
                ITokenTable rewards = _menuUI.CurrentEvent.CheckAndClaimNewMilestones(_menuUI.CurrentEvent.Score);
                if(rewards != null)
                    _toolboxOpening.SetRewards(rewards);
            }
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            AudioGlobalActorComponent audioManager = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            if (audioManager != null)
            {
                audioManager.SetState("AE_ST_GameMode", "ST_GameMode_Garage");
            }

            if (_menuUI != null)
            {
                // When pushed with EventMenuArgs, the score is stored as LastScore for the UI.
                // Otherwise pending milestones for the current score are claimed at once, and the
                // returned reward table is not shown here.
                if(e.Param is EventMenuArgs args)
                {
                    _menuUI.LastScore = args.Score;
                }
                else if (_menuUI.CurrentEvent != null)
                {
                    _menuUI.CurrentEvent.CheckAndClaimNewMilestones(_menuUI.CurrentEvent.Score);
                }
            }

            ShowEventMenuRoom();

            if (_evtMgr != null)
            {
                // Added on every push. OnPop and OnRemovedFromStage both remove it.
                _evtMgr.OnStateChanged += OnEventStateChange;
            }


        }

        void OnEventStateChange( EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState oldState)
        {
            // Reacts to any event reaching Completed, or to a null event, not only to the event
            // shown in this menu.
            if(ev==null || ev.State == EventComponent.EEventState.Completed)
            {
                // The offline check runs as a detached task so the menu pop below is not delayed
                // by the network probe. It waits up to 2000 ms and is cancelled with the world's
                // token. The prompt is shown only when no connection is found.
                Task<Task> connectionCheck = new Task<Task>(async () =>
                {
                    bool bOnline = await Connectivity.IsInternetAvailable(2000, Stage.World.CancellationToken);

                    if (!bOnline)
                        PlayerUtils.Root.PromptManager.ShowFeatureNotSupportedOfflinePrompt();
                });

                // RunSynchronously runs the async lambda on this thread up to its first await and
                // yields the inner task. Unwrap exposes that inner task, which FireAndForgetTask
                // lets finish without being awaited.
                connectionCheck.RunSynchronously();
                connectionCheck.Unwrap().FireAndForgetTask();

                // We may be in the event screen, return to HUDOnly.
                if (MenuStack.Contains(typeof(EventMenu)))
                {
                    // Pops every menu above the HUD, this one included, so OnPop runs and removes
                    // this handler.
                    MenuStack.PopAllAbove(typeof(Menus.HUD.HUD));
                }
            }

        }

        private void ShowEventMenuRoom()
        {
            _playerBridge = Root.GetBridge<PlayerProfileBridge>();

            if (_loaderCar != null)
            {
                // Post-load callbacks. They add the light VFX and driver to each loaded car, and
                // the brand texture to each loaded background.
                _loaderCar.ExternalSynchronousTask = SyncTaskOnCar;
            }

            _loaderBackground = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.BackgroundLoader);

            if (_loaderBackground != null)
            {
                _loaderBackground.ExternalSynchronousTask = SyncTaskOnBackground;
            }

            if (_menuUI?.CurrentEvent != null)
            {
                // The event car's model path is matched against Cars.Table to get the full car
                // record with its VFX table. If the path is empty or nothing matches, activeCar
                // stays null and no room call is made here.
                Car eventCar = _menuUI.CurrentEvent.Event?.EventCarInfo.Data;

                string carModelPath = eventCar?.ModelPath;

                Car activeCar = null;

                if (!string.IsNullOrEmpty(carModelPath))
                {
                    activeCar = Cars.Table.Where(c => c.ModelPath == carModelPath).FirstOrDefault();
                }

                if (_menuRoom != null && activeCar != null)
                {
                    if (_menuRoom.Isvisible || _menuRoom.IsLoading) //If the room is visible or is currently loading but we request a new car, request new assets and re do vfxs.
                    {
                        // If FastReloadIfAlreadyRequested returns true, no new request is made and
                        // the current VFX paths are kept. Otherwise the paths are refreshed and
                        // the car model is requested.
                        if (_loaderCar != null && !_loaderCar.FastReloadIfAlreadyRequested(carModelPath, false))
                        {
                            // Takes the path of the first VFX entry whose element id is Rearlight
                            // or Frontlight. The result is null if the car has no VFX table or no
                            // entry matches.
                            _vfxPathRedBackLight = _lastVfxPathRedBackLight = activeCar.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Rearlight")?.FirstOrDefault()?.VFXPath;
                            _vfxPathFrontLight = _lastVfxPathFrontLight = activeCar.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Frontlight")?.FirstOrDefault()?.VFXPath;
                            _menuRoom.SetObjectToLoad(VisualLoaderDefinitions.StaticCarLoader, activeCar.ModelPath);
                        }
                    }
                    else if (!_menuRoom.Isvisible) //Else if room is not Visible && not loading and vfxs need to be done anyway since HideMenuRoom destroys them.
                    {
                        _vfxPathRedBackLight = _lastVfxPathRedBackLight = activeCar.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Rearlight")?.FirstOrDefault()?.VFXPath;
                        _vfxPathFrontLight = _lastVfxPathFrontLight = activeCar.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Frontlight")?.FirstOrDefault()?.VFXPath;
                        // Shows the room with the static car loader mapped to the car's model
                        // path.
                        _menuRoom.ShowMenuRoom(new Dictionary<string, string>() { { VisualLoaderDefinitions.StaticCarLoader, activeCar.ModelPath } });
                    }
                }
            }
            else
            {
                // With no current event, the room is shown without a car override.
                _menuRoom.ShowMenuRoom();
            }

            // Every show ends in the UI state with orbit input disabled.
            TransitionOut();
        }


        protected override void OnPop(object sender, EventArgs e)
        {
            // Puts the audio state back to Tycoon, the counterpart of the Garage state set in
            // OnPush.
            AudioGlobalActorComponent audioManager = Stage?.World?.GetGlobalComponent<AudioGlobalActorComponent>();
            if (audioManager != null)
            {
                audioManager.SetState("AE_ST_GameMode", "ST_GameMode_Tycoon");
            }

            // Covers both a shown room and one that is still loading.
            if ((_menuRoom != null && _menuRoom.Isvisible) || _menuRoom.IsLoading)
            {
                _menuRoom.HideMenuRoom(true);
            }

            _toolboxOpening.HideRoom();

            // Reports the menu as hidden, then clears the controls registered in Init.
            Interactions?.StateChanged(MenusTypes.EventMenu, MenuStates.Hidden);
            
            Interactions.ClearRegisteredControl(MenusTypes.EventMenuSelectTrack, null);
            Interactions.ClearRegisteredControl(MenusTypes.EventMenuCompetitionButton, null);
            Interactions.ClearRegisteredControl(MenusTypes.EventMenuProgRewardsButton, null);
            Interactions.ClearRegisteredControl(MenusTypes.EventMenuUpgradeButton, null);

            if (_evtMgr != null)
            {
                _evtMgr.OnStateChanged -= OnEventStateChange;
            }

            base.OnPop(sender, e);
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            // Undoes the subscriptions made in Init and OnPush. Removing an event handler that is
            // not attached does nothing, so it does no harm that OnPop may already have removed
            // OnEventStateChange.
            Stage.CaptureTouchTap -= OnStageTouchTap;

            _backButton.onClick -= TransitionOut;

            if (_menuUI != null)
                _menuUI.onClaimToolbox -= StartToolboxAnimation;

            _toolboxOpening.onComplete -= OnToolboxAnimationComplete;

            if (_evtMgr != null)
            {
                _evtMgr.OnStateChanged -= OnEventStateChange;
            }

            base.OnRemovedFromStage(sender, e);
        }

        private void SyncTaskOnCar(VisualLoaderComponent.LoadedObject carLoaded)
        {
           
            // The callback can arrive for a load whose token was cancelled. Nothing is added in
            // that case.
            if (carLoaded.CancellationTokenSource.IsCancellationRequested == false)
            {
                // Finds the four light anchors by full path under the chassis. VFX are spawned
                // only when all four exist, after the previous instances are returned by
                // DestroyVfx.
                GameObject lBrakeLightOutsideVFX = carLoaded.GameObject.FindObject(carLoaded.GameObject.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Rear_Light_FX");
                GameObject rBrakeLightOutsideVFX = carLoaded.GameObject.FindObject(carLoaded.GameObject.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Rear_Light_FX");
                GameObject rHeadLightOutsideVFX = carLoaded.GameObject.FindObject(carLoaded.GameObject.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Front_Light_FX");
                GameObject lHeadLightOutsideVFX = carLoaded.GameObject.FindObject(carLoaded.GameObject.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Front_Light_FX");

                if (lBrakeLightOutsideVFX != null && rBrakeLightOutsideVFX != null && rHeadLightOutsideVFX != null && lHeadLightOutsideVFX != null)
                {
                    DestroyVfx();
                    BackLightLVfx = _vFXManager?.SpawnVFXOnObject(lBrakeLightOutsideVFX, _vfxPathRedBackLight);
                    BackLightRVfx = _vFXManager?.SpawnVFXOnObject(rBrakeLightOutsideVFX, _vfxPathRedBackLight);
                    FrontLightLVfx = _vFXManager?.SpawnVFXOnObject(rHeadLightOutsideVFX, _vfxPathFrontLight);
                    FrontLightRVfx = _vFXManager?.SpawnVFXOnObject(lHeadLightOutsideVFX, _vfxPathFrontLight);
                }
                // The controller becomes visible, and so tappable, once a car has loaded, whether
                // or not the light anchors were found.
                _cameraController.Visible = true;

                // A driver mesh is attached under the first pilot node found, if there is one.
                GameObject driver = carLoaded.GameObject.FindObjects("Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/Pilot_CTRL").FirstOrDefault();
                if (driver != null)
                {
                    var driverModel = driver.AddGameObjectFromFile("3d/Cars/Common_Mesh/Driver.tx");
                    driverModel.CanSave = false;
                }
            }
        }

        private void OnStageTouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Only taps that land on the camera controller, the 3D area, toggle the state. Taps on
            // UI elements are ignored here.
            if (touchEvent.Target != _cameraController || _menuUI == null)
                return;
            
            // Toggling during the score animation or the toolbox overlay would reveal the back
            // button over them.
            if (_menuUI.ScoreChangeAnimationPlaying ||
                _toolboxOpening.Visible) //TAP to show BackButton should not occur while score animation or toolbox
                return;

            // Example: with the UI visible, a tap calls TransitionIn, which hides the UI and
            // enables orbiting and the back button. The next tap calls TransitionOut and restores
            // the UI.
            if (_menuUI.Visible)
                TransitionIn();
            else
                TransitionOut();
        }

        /// <summary>
        /// Method to be called when you want to show the menu ui.
        /// This method make all the necessary setting to transition to that state.
        /// </summary>
        public void TransitionOut()
        {
            _menuRoom.CameraTransitionOut(false, null);
            // Disabling the controller stops orbit input while the UI is shown. It stays visible,
            // so taps still reach it.
            _cameraController.Enabled = false;
            _menuUI.Visible = true;
            _backButton.Visible = false;
        }

        /// <summary>
        /// Method to be called when you want to show the 3d room and hide the menu ui.
        /// This method make all the necessary setting to transition to that state.
        /// </summary>
        public void TransitionIn()
        {
            _menuRoom.CameraTransitionIn(false);
            // Enables orbit input and shows the back button, whose click calls TransitionOut.
            _cameraController.Enabled = true;
            _menuUI.Visible = false;
            _backButton.Visible = true;

        }

        private void DestroyVfx()
        {
            if (BackLightLVfx != null)
            {
                // Passed by ref, so the manager can update the field itself when it takes the
                // instance back.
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

        private void SyncTaskOnBackground(VisualLoaderComponent.LoadedObject backgroundLoaded)
        {

            // Cancelled background loads are skipped.
            if (backgroundLoaded.CancellationTokenSource.IsCancellationRequested == false)
            {
                GameObject brandNameGo = backgroundLoaded.GameObject.FindObject(backgroundLoaded.GameObject.Path + "/Brand_Name");
                if (brandNameGo != null)
                {
                    // Looks up a material by name among the components of the brand node's parent.
                    // If found, its diffuse texture is set to a fixed logo image. If not, the
                    // brand node is disabled so no untextured sign shows.
                    MaterialComponent material = brandNameGo.Parent.AllComponents.Where(c => c.Name == "_1_-_Default").FirstOrDefault() as MaterialComponent;
                    if (material != null)
                    {
                        IMaterialParameter parameter = material.Material.GetParameter("DiffuseSampler");
                        parameter.SetTexture("Menus/assets/png/racing/makes/dodge.png");
                    }
                    else
                    {
                        brandNameGo.Enabled = false;
                    }

                }
            }
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);

            // Focus handling applies only while an event is current. It refreshes the UI, reports
            // the menu as shown and clears the HUD's IsGoingToLoad flag.
            if (CurrentEvent != null)
            {
                _menuUI?.OnFocusIn();

                Interactions?.StateChanged(MenusTypes.EventMenu, UserInterface.Bridges.MenuInteractions.MenuStates.Shown);
               
                if (Root?.MenuStack?.GetMenuByType(typeof(Menus.HUD.HUD)) is Menus.HUD.HUD hud)
                    hud.IsGoingToLoad = false;
            }
        }

        public override void OnBackKeyPress()
        {
            // The back key advances the toolbox opening while the overlay is visible. It is
            // ignored during the score animation, and otherwise the base menu handling runs.
            if (_toolboxOpening.Visible)
            {
                _toolboxOpening.ContinueToolboxOpening();
            }
            else
            {
                if (_menuUI?.ScoreChangeAnimationPlaying ?? false)
                    return;

                base.OnBackKeyPress();
            }
        }

    }
}
