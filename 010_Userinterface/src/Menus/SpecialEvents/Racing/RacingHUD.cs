/*
 * Builds and runs the in-race overlay: the danger overlay, drift warning, time box, footer,
 * tutorial hints, pedals, track text animations, countdown, pause screen and pause button. Init
 * creates these views, looks up the RaceManager, the race end room, its CinematicManager and the
 * audio component, sets the autopilot flags, attaches a DialogManager and subscribes to popup and
 * race events. It then calls RaceReady at once or waits for OnRaceReady, depending on whether the
 * RaceManager is already ready. Pedal touches are tracked per touch ID, with at most two stored,
 * and drive both the pedal visuals and the player car's accelerator. BumpTime flashes the time
 * label by scaling and tinting it, then tweens both back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;

using Ixtarex.Cinematic.Player;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Ixtarex.VSS;
using Newtonsoft.Json;
using UserInterface.Controls;
using UserInterface.Menus.Racing.Components;
using UserInterface.Menus.SpecialEvents.Racing;
using UserInterface.Managers;
using UserInterface.Popups;
using UserInterface.Utilities;
using Game.Data.MiniGameEvents;
using Game.Utils.Extensions;
using Game.Data;

using MiniGameComponent = Game.Components.Gameplay.MiniGames.MiniGameComponent;
using CinematicManager = Game.Components.Gameplay.Animations.CinematicManager;

using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Settings;
using Game;
using UserInterface.Components.Racing;
using UserInterface.Widgets;
using UserInterface.Menus.Racing;
using UserInterface.Components.Generic;
using Ixtarex.Firebase.DynamicLinks;
using Game.Data.MiniGameEvents.Extensions;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Graphics.MenuRoom;
using Ixtarex.Aspects;
using UserInterface.Animations;
using UserInterface.Popups.NewRaceEndPopup;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    public partial class RacingHUD : MenuBase, IFastAccess
    {
        /// <summary>
        /// Tween.To animates this property by name, so every tween step passes through the setter
        /// and recolors the label container.
        /// </summary>
        public float TimeLabelTint
        {
            get
            {
                return _timeLabelTint;
            }
            set
            {
                _timeLabelTint = value;

                // The tint is reapplied on every write with the new value as its strength, toward
                // the fixed color 0x79F970. BumpTime sets it to 1 and tweens it to 0, which fades
                // the highlight out.
                UserInterface.Utilities.Colorize.Tint(_labelContainer, 0x79F970, _timeLabelTint);
            }
        }

        /// <summary>
        /// The button returned here is parented to Root.LayerPopUps in Init, not to this menu, so
        /// hiding the HUD does not hide it.
        /// </summary>
        public UserInterface.Widgets.FancyButton PauseButton
        {
            get { return _buttonPause; }
        }

        public float _timeLabelTint = 0;

        #region accessors

        /// <summary>
        /// This is evaluated on each access. It yields null whenever the world's current mini-game
        /// component is not a RacingEventComponent.
        /// </summary>
        private RacingEventComponent _currentEvent { get { return GameApplication.Instance.World.CurrentMiniGameComponent() as RacingEventComponent; } }

        /// <summary>
        /// This is fetched from the settings on every read, unlike _greaseSettings, which the
        /// constructor caches once.
        /// </summary>
        private GreaseSettingsComponent _gameSettings { get { return GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>(); } }

        #endregion

        #region properties

        /// <summary>
        /// These asset paths are only defaults; because they have public setters, callers can
        /// replace them before they are used.
        /// </summary>
        public string PilotMesh { get; set; } = "3d/Cars/Common_Mesh/Driver.tx";

        public string PilotBone { get; set; } = "Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/Pilot_CTRL";

        public string GazBtnImg { get; set; } = "racing/pedal.png";

        public string GearDownImg { get; set; } = "racing/GearDown.png";

        public string GearUpImg { get; set; } = "racing/GearUp.png";

        #endregion

        #region Overrides from Menu
        /// <summary>
        /// After the base focus handling, visibility is forced to the debug toggle, so each time
        /// the menu regains focus the HUD shows or hides from that flag, whatever Visible was
        /// before.
        /// </summary>
        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            base.Visible = MenuUtils.s_dbgToggleRaceHUDVisibilityIsOn;
        }
        #endregion

        #region info

        private bool _isPanning = false;
        private bool _isRaceOver = false;
        private bool _isCustomizationApply = false;
        private bool _hudVisible = true;

        private Ixtarex.Engine.Vector2 _lastPos;

        /// <summary>
        /// Maps touch IDs to a pressed flag. PedalTouchBegin refuses new IDs once two are stored,
        /// and PedalTouchEnd releases the pedals only when HasNoValidTouch reports none left.
        /// </summary>
        Dictionary<int, bool> _validTouch = new Dictionary<int, bool>();

        private string _bossUIAnim = string.Empty;
        private GameObject _setMenuRoomCustomization = null;
        /// <summary>
        /// This gates acceleration in PedalTouchBegin. While it is false, touches still push the
        /// pedal visuals down but never set AccelatingPressed on the car.
        /// </summary>
        private bool _readyToReceivedInput = false;

        #endregion

        #region race logic

        private CarEngineV2.GearState _lastGearState = CarEngineV2.GearState.Invalid;
        private CarEngineV2.GearState _lastGearState2 = CarEngineV2.GearState.Invalid;
        private int _lastStateAccBoost = -1;

        private LoaderData[] _carRootLoaderData = new LoaderData[4];

        /// <summary>
        /// The bump and color tweens for the time label are kept so that BumpTime can stop running
        /// ones before it starts new ones.
        /// </summary>
        Tween _labelContainerBumpAnim, _labeContainerlColorAnim;

        private bool _tutoRaceBrakeShown = false;
        private bool _tutoRaceSlowDownShown = false;

        #endregion

        #region components

        private ContainerControl _timeBox, _labelContainer;

        TextBase _timeBoxLabel;

        private ContainerControl _footer;

        private TextBase _positionlabel, _speedValue, _speedLabel, _lapValue;

        private TextBase _timeBoxAdded;

        private SpeedometerV2 _speedometer;

        private Tween _timeAddedTween;

        private Sprite _dangerScreen;

        private Time _timeObject;

        private RaceManager _raceManager;
        private DriftSpeedWarning _driftSpeedWarning;

        GenericFadableContent _brakeVisual = null;
        GenericFadableContent _accelerateVisual = null;
        GenericFadableContent _slowDownVisual = null;

        PedalAssetV3 _pedalAssetLeft, _pedalAssetRight;

        RaceTrackTextAnim _raceTrackTextAnim;
        RaceTrackTextAnim _raceTrackTextTimeAnim;
        bool _preventStartRace = false;

        #endregion

        #region UI

        FancyButton _buttonPause;
        PauseScreen _pauseScreen;
        ContainerControl _dragRaceContainer;
        LabeledProgressBar _boostAccBar;
        #endregion

        #region MenuRoom

        MenuRoomComponent _menuRoomIntro, _menuRoomEnd;

        Tween _endRaceDelay;

        private Task _startScreenTask;
        IntroRaceDataDisplayer _introRaceDataDisplayer;

        bool _shouldShowStartScreenOnClosePopup = false;

        RaceTapToStart _tapMe;
        Tween _tapMeDelayedAuto;
        CarControllerBase.PathCompletedEventArgs _raceEndEvent;
        bool _popupShown = false;


        CinematicManager _cinematicManager;

        CountdownAnim _countdownAnim;

        TextBase _autoBoxLabel;

        Tween _autoBoxLabelAnim;

        ContainerControl _autoplayBox;

        bool _musicPaused = false;

        BitmapBase _gearDownImg;
        BitmapBase _gearUpImg;

        BitmapBase _dragRaceGazBtn;

        private Tween _autoShakeDelay;
        private ShakeAnim _autoShake;

        RacingLineMap _racingLineMap;
        RacingMiniMap _racingMiniMap;
        #endregion
        GreaseSettingsComponent _greaseSettings = null;
        DialogManager _dialogManager = null;
        PopupData _popupDatEndRace;
        AudioGlobalActorComponent _audioGlobalActorComponent;

        bool _canAutopilot = false;
        bool _autopilotActivated = false;

        bool _canSpeedUp = false;
        bool _speedUpActivated = false;
        private Toggle _autoModeButton;
        private ButtonInAnim _autoModeButtonAnim;

        private Toggle _autoModeSpeedButton;
        private ButtonInAnim _autoModeSpeedButtonAnim;

        private TextBase _autoModeSpeedButtonLabel; 
        private TextBase _boostLabel;

        private List<BitmapData> _carNames = new List<BitmapData>();
        private List<GameObject> _carNamesGo = new List<GameObject>();

        private PopupManager _popupMgr;

        private EndRacePopup _endRacePopup;


        /// <summary>
        /// The constructor only sets menu flags and caches the settings component; all view
        /// building happens later in Init.
        /// </summary>
        public RacingHUD() : base()
        {
            Name = "menu_RacingHUD";
            NeedsAdvance = true;
            EnableBackButton = true;
            _greaseSettings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
        } // Constructor      

        protected override void Init()
        {
            base.Init();

            // The viewport becomes the menu's anchor bounds and is the reference for centering the
            // hint visuals and track text animations below.
            Rectangle viewport = LocalViewport;

            AnchorBounds = viewport;

            _isRaceOver = false;

            // This is a full-viewport rectangle at 30% alpha. It starts hidden with MouseEnabled
            // off, so even when it is shown it does not take touches meant for controls beneath
            // it.
            _dangerScreen = new RectangleSprite(viewport, Color32.Black, Color32.Red, 1.0f, -1f, -1f);
            _dangerScreen.Alpha = 0.3f;
            _dangerScreen.Visible = false;
            _dangerScreen.MouseEnabled = false;

            AddChild(_dangerScreen);

            _driftSpeedWarning = new DriftSpeedWarning();
            AddChild(_driftSpeedWarning);

            // CreateTimeBox must run before the tutorial visuals are placed, because their Y is
            // computed from _timeBox's position and height.
            CreateTimeBox();

            // This label starts hidden and ignores the mouse. It is sized to 80 wide with centered
            // 40-point text.
            _timeBoxAdded = new TextBase();

            AddChild(_timeBoxAdded);

            _timeBoxAdded.Width = 80;
            _timeBoxAdded.Align = TextFormatAlign.Center;
            _timeBoxAdded.FontSize = 40;
            _timeBoxAdded.FontName = "rajdhani_semibold";
            _timeBoxAdded.TextColor = 0xBBFF02;
            _timeBoxAdded.MouseEnabled = false;
            _timeBoxAdded.Visible = false;

            CreateFooter();

            // The first active RaceManager in the world is taken. Most of the rest of Init
            // dereferences it directly.
            _raceManager = Stage.World.EnumerateActiveComponents<RaceManager>().FirstOrDefault();

            _brakeVisual = new UserInterface.Menus.Racing.Components.GenericFadableContent();
            _brakeVisual.Name = "_brakeVisual";
            _brakeVisual.MouseChildren = _brakeVisual.MouseEnabled = false;
            AddChild(_brakeVisual);
            _brakeVisual.SetContent(ContainerControl.CreateFromFile("Menus/UITemplates/race_tutorial/brake_visual.ui") as ContainerControl);
            // The visual is centered horizontally: with viewport X 0 and width 1280 and a visual
            // 400 wide, X = 0 + 640 - 200 = 440. Y sits 32 units below the bottom of the time box.
            _brakeVisual.X = viewport.X + viewport.Width * 0.5f - _brakeVisual.AnchorBounds.Width * 0.5f;              
            _brakeVisual.Y = _timeBox.Y + _timeBox.AnchorBounds.Height + 32f;
                
            // Each hint visual is added and then immediately hidden with Hide(350), so none of
            // them appears until it is shown later.
            _brakeVisual.Hide(350);

            _accelerateVisual = new UserInterface.Menus.Racing.Components.GenericFadableContent();
            _accelerateVisual.Name = "_accelerateVisual";
            _accelerateVisual.MouseChildren = _accelerateVisual.MouseEnabled = false;
            AddChild(_accelerateVisual);
            _accelerateVisual.SetContent(ContainerControl.CreateFromFile("Menus/UITemplates/race_tutorial/accelerate_visual.ui") as ContainerControl);
            _accelerateVisual.X = viewport.X + viewport.Width * 0.5f - _accelerateVisual.AnchorBounds.Width * 0.5f;
            _accelerateVisual.Y = _timeBox.Y + _timeBox.AnchorBounds.Height + 32f;
            _accelerateVisual.Hide(350);

            _slowDownVisual = new UserInterface.Menus.Racing.Components.GenericFadableContent();
            _slowDownVisual.Name = "_slowDownVisual";
            _slowDownVisual.MouseChildren = _slowDownVisual.MouseEnabled = false;
            AddChild(_slowDownVisual);
            _slowDownVisual.SetContent(ContainerControl.CreateFromFile("Menus/UITemplates/race_tutorial/slow_down_visual.ui") as ContainerControl);
            _slowDownVisual.X = viewport.X + viewport.Width * 0.5f - _slowDownVisual.AnchorBounds.Width * 0.5f;
            _slowDownVisual.Y = _timeBox.Y + _timeBox.AnchorBounds.Height + 32f;
            _slowDownVisual.Hide(350);

            // Both pedals share the same touch handlers, are anchored to the bottom corners of the
            // parent, start released through SetIsUp(true) and start hidden.
            _pedalAssetRight = new PedalAssetV3(true, PedalAssetV3.AnchorPos.Right);
            AddChild(_pedalAssetRight);
            _pedalAssetRight.TouchBegin += PedalTouchBegin;
            _pedalAssetRight.TouchEnd += PedalTouchEnd;
            _pedalAssetRight.AnchorReference = AnchorReference.Parent;
            _pedalAssetRight.HAnchor = HorizontalAnchor.Right;
            _pedalAssetRight.VAnchor = VerticalAnchor.Bottom;
            _pedalAssetRight.Padding = new Borders(0f, 0f, 0f, 0f);
            _pedalAssetRight.SetIsUp(true);            
            _pedalAssetRight.Visible = false;

            _pedalAssetLeft = new PedalAssetV3(false, PedalAssetV3.AnchorPos.Left);
            AddChild(_pedalAssetLeft);
            _pedalAssetLeft.TouchBegin += PedalTouchBegin;
            _pedalAssetLeft.TouchEnd += PedalTouchEnd;
            _pedalAssetLeft.AnchorReference = AnchorReference.Parent;
            _pedalAssetLeft.HAnchor = HorizontalAnchor.Left;
            _pedalAssetLeft.VAnchor = VerticalAnchor.Bottom;
            _pedalAssetLeft.Padding = new Borders(0f, 0f, 0f, 0f);
            _pedalAssetLeft.SetIsUp(true);           
            _pedalAssetLeft.Visible = false;

            _raceTrackTextAnim = new RaceTrackTextAnim();
            AddChild(_raceTrackTextAnim);

            _raceTrackTextAnim.MouseChildren = _raceTrackTextAnim.MouseEnabled = false;
            // The text is centered vertically and then raised 100: with viewport Y 0, height 720
            // and text height 120, Y = 0 + 360 - 60 - 100 = 200.
            _raceTrackTextAnim.Y = viewport.Y + viewport.Height * 0.5f - _raceTrackTextAnim.AnchorBounds.Height * 0.5f - 100;

            _raceTrackTextTimeAnim = new RaceTrackTextAnim();
            // Only this second animation has OnBumpTime wired, so only it triggers the time label
            // flash in BumpTime.
            _raceTrackTextTimeAnim.OnBumpTime += BumpTime;
            AddChild(_raceTrackTextTimeAnim);
            _raceTrackTextTimeAnim.MouseChildren = _raceTrackTextTimeAnim.MouseEnabled = false;
            _raceTrackTextTimeAnim.Y = viewport.Y + viewport.Height * 0.5f - _raceTrackTextTimeAnim.AnchorBounds.Height * 0.5f - 100;

            // The race end room is found by a fixed path under the world root.
            _menuRoomEnd = Stage?.World.Root.FindComponent("/raceRelated/MenuRacingRoom:RaceEndRoom") as MenuRoomComponent;
                         
            // If the cut scene container exists, it is excluded from saving and disabled. If it is
            // missing, nothing changes.
            var menuRoomCutScenes = Stage?.World.Root.GetChildByName("MenuRoomCutScenes", false);
            if (menuRoomCutScenes != null)
            {
                menuRoomCutScenes.CanSave = false;
                menuRoomCutScenes.Enabled = false;
            }
           
            // The CinematicManager is searched downward from the parent of the end room's
            // GameObject.
            _cinematicManager = ((Component)_menuRoomEnd).GameObject.Parent.FindComponent<CinematicManager>(Game.Utils.Extensions.GameExt.FindDirection.Down);

            _audioGlobalActorComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();

            _countdownAnim = new CountdownAnim();
            AddChild(_countdownAnim);
            _countdownAnim.MouseChildren = _countdownAnim.MouseEnabled = false;
            _countdownAnim.Visible = false;

            // The pause screen lives on the popup layer and reports quit, resume, how-to-play and
            // pedal-side changes back to this menu.
            _pauseScreen = new PauseScreen();
            _pauseScreen.QuitRace += OnRaceQuit;
            _pauseScreen.ResumeRace += OnRaceResume;
            _pauseScreen.HowToPlay += OnHowToPlay;
            _pauseScreen.ChangePedalSide += ChangePedalSide;
            Root.LayerPopUps.AddChild(_pauseScreen);

            // The pause button is created on the popup layer, anchored top-left and hidden at
            // first.
            _buttonPause = MenuUtils.CreatePauseButton(184f);
            Root.LayerPopUps.AddChild(_buttonPause);
            _buttonPause.TouchTap += OnPause;
            _buttonPause.AnchorReference = AnchorReference.Parent;
            _buttonPause.HAnchor = HorizontalAnchor.Left;
            _buttonPause.VAnchor = VerticalAnchor.Top;
            _buttonPause.Visible = false;

            // Autopilot is allowed per race through Item3 of RaceInformations, defaulting to false
            // when Item3 is null. It is activated only when allowed and enabled in the player's
            // progression. For example, with AutoDriveEnabled true, AutoDriveX3Enabled false and
            // EnableAutoPilotSpeedUp true, _canSpeedUp and _speedUpActivated are false and fast
            // forward is turned off.
            RacingProgression rProg = Ixtarex.Engine.GameApplication.Instance.World.GetRacingProgression();
            if (rProg != null)
            {
                _canAutopilot = _raceManager.RaceInformations.Item3?.AutoDriveEnabled ?? false;
                _canSpeedUp = _raceManager.RaceInformations.Item3?.AutoDriveX3Enabled ?? false;
                _autopilotActivated = _canAutopilot && rProg.EnableAutoPilot;
                _speedUpActivated = _canSpeedUp && rProg.EnableAutoPilotSpeedUp;

                if (_canAutopilot)
                {
                    CreateAutoPlayBox(_autopilotActivated, _speedUpActivated);

                    // Rc_Cheat_fastforward is static, so each branch writes it explicitly. When
                    // rProg is null, none of these flags or the static are changed here.
                    if (_canSpeedUp) { RaceManager.Rc_Cheat_fastforward = rProg.EnableAutoPilotSpeedUp; }
                    else { RaceManager.Rc_Cheat_fastforward = false; }
                }
                else
                {
                    RaceManager.Rc_Cheat_fastforward = false;
                }
            }

            // The DialogManager is added to the RaceManager's GameObject with CanSave off, and its
            // finished and index events report back to this menu.
            _dialogManager = ((Component)_raceManager).GameObject.AddComponent<DialogManager>();
            _dialogManager.OnDialogFinished += OnDialogFinished;
            _dialogManager.OnDialogIndexShown += OnDialogIndexShown;
            _dialogManager.CanSave = false;

            // These popup events let the HUD react when popups open, finish showing or close
            // during the race.
            Root.PopupManager.CurrentPopupClose += OnPopupClosed;
            Root.PopupManager.OnPopupShown += PopUpWillBeShown;
            Root.PopupManager.OnPopupPostShown += PopupPostShown;

            _raceManager.OnRacingPhaseChanged += _raceManager_OnRacingPhaseChanged;

            // Both cases are handled so that RaceReady runs whether the RaceManager became ready
            // before Init or only becomes ready afterwards.
            if (!_raceManager.IsReady)
            {
                _raceManager.OnRaceReady += OnRaceReady;
            }
            else
            {
                RaceReady();
            }
        }

        /// <summary>
        /// Running tweens are stopped first so they do not fight the new ones. The label then snaps
        /// to 1.1 scale and full tint, and both ease back to 1 and 0 over 2000 ms.
        /// </summary>
        private void BumpTime()
        {
            _labeContainerlColorAnim?.Stop();
            _labelContainerBumpAnim?.Stop();
            _labelContainer.ScaleX = 1.1f;
            _labelContainer.ScaleY = 1.1f;

            TimeLabelTint = 1f;

            _labelContainerBumpAnim = Tween.To(_labelContainer, 2000, new TweenProperties(new
            {
                ScaleX = 1f,
                ScaleY = 1f
            }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseOut));

            _labeContainerlColorAnim = Tween.To(this, 2000, new TweenProperties(new
            {
                TimeLabelTint = 0f
            }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseOut));
        }

        private void OnAnimPart2(object sender)
        {
            _labelContainerBumpAnim = Tween.To(_labelContainer, 330, new TweenProperties(new
            {
                ScaleX = 1f,
                ScaleY = 1f
            }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseOut));

            _labeContainerlColorAnim = Tween.To(this, 330, new TweenProperties(new
            {
                TimeLabelTint = 0f
            }, 0f, Ixtarex.Engine.UI.Animation.Easing.Quadratic.EaseOut));

            _labeContainerlColorAnim?.Stop();
            _labelContainerBumpAnim?.Stop();
        }

        /// <summary>
        /// Pedals are released visually only when no valid touch remains, so lifting one of two
        /// fingers keeps them pressed.
        /// </summary>
        void PedalTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            if (HasNoValidTouch())
            {
                _pedalAssetRight.SetIsUp(true);
                _pedalAssetLeft.SetIsUp(true);
            }
        }

        /// <summary>
        /// A third simultaneous touch is ignored entirely: it neither presses the pedals nor
        /// reaches the car.
        /// </summary>
        void PedalTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            if (_validTouch.Count >= 2)
            {
                return;
            }

            // A touch ID that is already stored is marked pressed again instead of being added
            // twice, which would throw.
            if (!_validTouch.ContainsKey(touchEvent.TouchID))
            {
                _validTouch.Add(touchEvent.TouchID, true);
            }
            else
            {
                _validTouch[touchEvent.TouchID] = true;
            }

            // Both pedals are shown pressed whichever one was touched.
            _pedalAssetRight.SetIsUp(false);
            _pedalAssetLeft.SetIsUp(false);

            // The touch is also forwarded to the UI touch manager with a zero position.
            Root.UITouchManager.CallOnTouchBegin(new Ixtarex.Engine.Vector2());

            // This reads _raceManager before the null check below, and _tapMe must already exist
            // whenever the phase is RacingTapToStart.
            if (_raceManager.CurrentPhase == RaceManager.RacingPhase.RacingTapToStart)
            {
                _tapMe.OnTapToContinue();
            }

            if (_raceManager != null)
            {
                // Acceleration is set only when a player car exists, input is accepted and the
                // intro menu room is not visible.
                CarControllerBase playercar = _raceManager.GetPlayerCarController();

                if (playercar != null && _readyToReceivedInput && !(_menuRoomIntro != null && _menuRoomIntro.Isvisible))
                {
                    playercar.AccelatingPressed = true;
                }
            }
        }
    }
}
