/*
 * Runs the garage screen: a 3D menu room showing a car or a waiting mesh, a bottom strip of nine
 * order slots, and side panels for the selected order. OnPush takes the GarageComponent passed as
 * the menu parameter and subscribes to its order events and to inventory changes. It then fills
 * the cards through RefreshData, picks a slot with GetFirstReadySlot and shows it through
 * SelectItem. Loader callbacks (OnCarLoaded, OnWorkingMenLoaded) and OnRoomLoaded finish the scene
 * once assets arrive. Touches on the camera surface enter a preview mode that fades the panels
 * out, and Silence timers ticked in Advance bring them back. OnRemoved and Destroy undo the
 * subscriptions made in Init and OnPush.
 */
namespace UserInterface.Menus.Garage
{
    using Ixtarex.Aspects;
    using Game;
    using Game.Components.Gameplay;
    using Game.Components.Gameplay.Animations;
    using Game.Components.Gameplay.Buildings.Orders;
    using Game.Components.Gameplay.Buildings.Orders.Generic;
    using Game.Components.Graphics;
    using Game.Components.Graphics.MenuRoom;
    using Game.Components.Graphics.VFX;
    using Game.Components.PlayerProfile;
    using Game.Components.Settings;
    using Game.Components.Utils;
    using Game.Data;
    using Game.Data.Cars;
    using Game.Motion;
    using Game.Tutorial;
    using Game.Utils;
    using Game.Utils.Extensions;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Animation;
    using Ixtarex.Engine.UI.Animation.Easing;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Diagnostics;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Events;
    using Ixtarex.Engine.UI.Flash.Filters;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Text;
    using Managers;
    using System;
    using System.Linq;
    using UserInterface.Bridges;
    using UserInterface.Bridges.PlayerProfile;
    using UserInterface.Controls;
    using UserInterface.Popups;
    using UserInterface.Utilities;
    using UserInterface.Widgets;
    using UserInterface.Widgets.FlatGrey;
    using Components = Game.Components;
    using Ixtarex.VSS;
    using System.Collections.Generic;
    using Ixtarex.Engine.UI.Flash.Filters;
    using System.IO;

    /// <summary>
    /// Controls are built once in Init and refilled on each push. The fields below are shared
    /// between the selection logic, the loader callbacks and the touch and preview handlers.
    /// </summary>
    public class GarageMenu : MenuBase, IFastAccess
    {
        /// <summary>
        /// The close button pops the menu. The back button is shown only in preview mode, and it
        /// calls TransitionOut.
        /// </summary>
        private FancyButton _closeButton;
        private FancyButton _backButton;

        /// <summary>
        /// Holds the year-and-make line and the car name line. It fades together with the panels
        /// when preview mode starts or ends.
        /// </summary>
        private ContainerControl _topLeftContainer;
        private TextBase _carName;
        private TextBase _carMakeName;

        /// <summary>
        /// Solid strip behind the slot cards, BOTTOM_DRAWER_HEIGHT tall and the full viewport wide.
        /// AlignCardsItem redraws it when the viewport size changes.
        /// </summary>
        private Sprite _bottomBgList;
        /// <summary>
        /// The client and detail windows are shown for a Ready slot. The cooldown window is shown
        /// for any other slot state.
        /// </summary>
        private ClientWindow _clientWindow;
        private GarageDetailWIndow _detailWindow;
        private GarageCooldownWindow _cooldownWindow;
        private Sprite _clientCardsContainer;

        private BitmapBase _bgRight;

        private MenuRoomComponent _menuRoom;
        private TextBase _loadingText;

        /// <summary>
        /// Each fade is kept in a field so that KillAnimation can stop the running fades before
        /// TransitionIn or TransitionOut starts the opposite ones.
        /// </summary>
        private Tween _animClientWindow;
        private Tween _animPanelDetail;
        private Tween _animPanelCooldown;
        private Tween _animTopLeftContainer;
        private Tween _bgRightAnim;
        private Tween _showConfirmOrderAnim;

        private GarageAnimationComponent _garageAnimationComponent;

        #region Order Data
        /// <summary>
        /// Orders read from the garage in RefreshData. Order i is shown on the card named "item_" +
        /// i. _selectedIndex stays -1 until the first selection.
        /// </summary>
        private IEnumerable<OrderComponent.IOrder> _orderData;
        private int _selectedIndex = -1;
        /// <summary>
        /// Card state captured by SelectItem. RefreshData, OnOrderChanged and OnClienCardTap
        /// compare it with the card's live state to decide whether the slot must be selected again.
        /// </summary>
        private OrderComponent.EOrderState _currentSlotState;
        /// <summary>
        /// Car whose model OnCarLoaded will accept. SelectItem sets it to null first, then assigns
        /// it again when a Ready order or a servicing order supplies a car.
        /// </summary>
        private Car _currentCar = null;
        #endregion

        #region Preview Data
        /// <summary>
        /// True once AdjustWorkerPositions has shifted the mechanics. ResetWorkerPositions clears
        /// it, so each adjustment is applied only once, starting from the saved positions.
        /// </summary>
        private bool _workerPosMoved = false;

        private bool _permaShowcase = false;

        /// <summary>
        /// When set, hides the close and back buttons and the bottom card list.
        /// </summary>
        public bool PermaShowcase
        {
            get => _permaShowcase;
            set
            {
                _permaShowcase = value;
                bool listsVisible = false;
                // The chained assignment leaves listsVisible equal to the negated value. The card
                // list, its background and both buttons therefore always share one visibility.
                // Preview mode itself is not touched here.
                _bottomBgList.Visible = _clientCardsContainer.Visible = listsVisible = !_permaShowcase;
                _closeButton.Visible = _backButton.Visible = listsVisible;
            }
        }
        /// <summary>
        /// _cameraController is a full-viewport touch surface that drives _orbitCamera. It is
        /// hidden at the start of each SelectItem and shown again only when OnCarLoaded accepts a
        /// car, so the camera cannot be orbited before a car is in place.
        /// </summary>
        private OrbitCameraController _cameraController;
        private OrbitCameraBehavior _orbitCamera;
        /// <summary>
        /// _previewMode is true between TransitionIn and TransitionOut. _transitionOut counts down
        /// to an automatic TransitionOut. _autoRotate counts down to AutoRotate when AutoRotation
        /// is on. _startedAutoRotate makes sure AutoRotate enters preview mode only once per run.
        /// </summary>
        private bool _previewMode = false;
        private Silence _transitionOut;
        private Silence _autoRotate;
        private bool _startedAutoRotate;

        /// <summary>
        /// Layout sizes in stage units, used by both Init and OnResize. Because these are static
        /// and writable, a change shows up only on the next Init or OnResize.
        /// </summary>
        public static float BOTTOM_DRAWER_HEIGHT = 212;
        public static float RIGHT_WINDOW_WIDTH = 555;

        /// <summary>
        /// Debug switch. When set, updateWorkingMen and SelectItem skip the branches that enable
        /// the mechanics.
        /// </summary>
        [Debug("Garage")]
        public static bool HideMechanics { get; set; }

        /// <summary>
        /// Debug switch. It lets OnRoomLoaded and OnStageTouchEnd start the idle timer that leads
        /// to AutoRotate.
        /// </summary>
        [Debug("Garage")]
        public static bool AutoRotation { get; set; }

        /// <summary>
        /// Both delays are in seconds and go through TimeSpan.FromSeconds: 3 seconds before leaving
        /// preview and 5 seconds before auto-rotation.
        /// </summary>
        private const float _transitionOutDelay = 3;
        private const float _autoRotateDelay = 5;
        #endregion

        /// <summary>
        /// The garage is held weakly so this menu does not keep it alive. _building can therefore
        /// read null after the target is collected, so OnRemoved checks it before using it.
        /// </summary>
        private Game.Utils.WeakRef<GarageComponent> _buildingRef = new Game.Utils.WeakRef<GarageComponent>(null);
        /// <summary>
        /// Every use of the garage goes through this getter. OnPush reads it right after storing
        /// the target, while RefreshData and OnRemoved guard against a null target.
        /// </summary>
        private GarageComponent _building { get => _buildingRef.Target; }

        /// <summary>
        /// Obtained in OnPush. OnCarLoaded uses it to apply the player's customization to the
        /// loaded car.
        /// </summary>
        private PlayerProfileBridge _playerBridge;

        /// <summary>
        /// Parts of the cancel-order confirmation built by CreateConfirmCancelOrderPopup.
        /// OnBackKeyPress reads the blocker's visibility as the sign that the popup is open.
        /// </summary>
        private Sprite _confirmCancelPopupBlocker;
        private TopBarWindow _confirmCancelPopup;
        private FancyButton _confirmCancelPopupButton;
        private BitmapBase _confirmCancelPopupImg;

        /// <summary>
        /// _margins insets the top-left text block from the viewport edge. _garageSlots is the
        /// fixed number of cards; cards beyond the garage's order count show a locked state.
        /// </summary>
        private const float _margins = 40;
        private const int _garageSlots = 9;

        /// <summary>
        /// Wheel spacing of the reference car. AdjustWorkerPositions moves the mechanics by half
        /// the difference between these values and the spacing measured by FindWheels. For example,
        /// a measured X spacing of 1.621991 gives a shift of 0.1 on X.
        /// </summary>
        private const float _referenceWheelDistanceX = 1.821991f;
        private const float _referenceWheelDistanceZ = 2.646494f;
        private float _wheelDistanceX;
        private float _wheelDistanceZ;

        /// <summary>
        /// Looked up once in Init and possibly null, so every use is guarded.
        /// </summary>
        private CinematicManager _cinematicManager;
        private Sprite _loadingScreen;
        private string _lastVfxPathRedBackLight;
        private string _lastVfxPathFrontLight;
        /// <summary>
        /// Light effect paths chosen by setVfxForCar. OnCarLoaded reads them when it spawns the
        /// rear and front light effects.
        /// </summary>
        private string _vfxPathRedBackLight;
        private string _vfxPathFrontLight;

        /// <summary>
        /// Slot index and order captured by SelectItem. updateWorkingMen and updateAnimationOfCar
        /// compare the index with the order being serviced, and GetCurrentOrder hands both out.
        /// </summary>
        private int _currentIndexSlot;
        private OrderComponent.IOrder _currentOrder;

        private VFXManager _vFXManager = null;

        /// <summary>
        /// Returns the values captured by the last SelectItem. Before any selection they hold their
        /// defaults: index 0, the default state and a null order.
        /// </summary>
        public void GetCurrentOrder(out int currentSlotIndex, out OrderComponent.EOrderState currentOrderState, out OrderComponent.IOrder currentOrder)
        {
            currentSlotIndex = _currentIndexSlot;
            currentOrderState = _currentSlotState;
            currentOrder = _currentOrder;
        }
        /// <summary>
        /// Light effects attached to the loaded car. DestroyVfx hands them back to the VFX manager
        /// before a new car's effects are spawned or the selection changes.
        /// </summary>
        private GameObject BackLightLVfx;
        private GameObject BackLightRVfx;
        private GameObject FrontLightLVfx;
        private GameObject FrontLightRVfx;

        /// <summary>
        /// loaderWorkingMen loads the mechanics scene, and loaderCar loads the selected car or the
        /// waiting mesh. man1 to man3, tablet and groundShadow stay null until OnWorkingMenLoaded
        /// fills them, which is why updateWorkingMen and SelectItem check them first.
        /// </summary>
        private AnimatedLoaderComponent loaderWorkingMen = null;
        private AnimatedLoaderComponent loaderCar = null;

        private GameObject man1 = null;
        private GameObject tablet = null;
        private GameObject man2 = null;
        private GameObject man3 = null;

        private GameObject groundShadow = null;

        /// <summary>
        /// Each handler is kept in a field so that it can remove itself from its animation binder
        /// once that binder reports it has loaded.
        /// </summary>
        private Action<bool> onMen1AnimLoaded;
        private Action<bool> onMen2AnimLoaded;
        private Action<bool> onMen3AnimLoaded;

        /// <summary>
        /// World positions of the mechanics recorded when they loaded. ResetWorkerPositions
        /// restores them after AdjustWorkerPositions has moved the figures.
        /// </summary>
        private Vector3 _man1Pos;
        private Vector3 _man2Pos;
        private Vector3 _man3Pos;

        /// <summary>
        /// Subscribed in OnPush and unsubscribed in OnRemoved. Any deposit or withdrawal rebuilds
        /// the card contents through RefreshData.
        /// </summary>
        private InventoryComponent _invCmpt;

        /// <summary>
        /// Only the removal hook is attached here; every control and every other subscription is
        /// created in Init and OnPush.
        /// </summary>
        public GarageMenu()
        {
            RemovedFromStage += OnRemoved;
        }

        protected override void Init()
        {
            base.Init();
            // Init expects a stage and a "GarageRoom" menu room to exist, because the lines that
            // follow use _menuRoom and the mechanics loader without null checks.
            _menuRoom = Stage?.World.Root.FindComponent("/MenuRoom:GarageRoom") as MenuRoomComponent;
            loaderWorkingMen           = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.LoaderOne) as AnimatedLoaderComponent;
            loaderWorkingMen.OnGameObjectLoaded += OnWorkingMenLoaded;
 
            // The car loader subscription is guarded and removed again in Destroy. The mechanics
            // loader subscription is removed in OnRemoved instead.
            loaderCar = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.AnimatedCarLoader) as AnimatedLoaderComponent;
            if (loaderCar != null)
                loaderCar.OnGameObjectLoaded += OnCarLoaded;

            var localViewport = LocalViewport;
            var safeAreaInsets = PlatformInfo.GetSafeAreaInsets();

            // Added first, so this full-viewport cover sits below every later control.
            // OnRoomLoaded hides it once the room is ready.
            _loadingScreen = Draw.DrawRectangle(localViewport, 0);
            AddChild(_loadingScreen);

            _topLeftContainer = new ContainerControl();
            // Width is the viewport width minus the right panel, both margins and the left safe
            // inset. For example, 1920 - 555 - 80 - 0 = 1285 for a 1920 viewport with no inset.
            _topLeftContainer.AnchorBounds = new Rectangle(0, 0, localViewport.Width - RIGHT_WINDOW_WIDTH - _margins * 2 - safeAreaInsets.Left, localViewport.Height - _margins * 2);
            _topLeftContainer.X = localViewport.X + _margins + safeAreaInsets.Left;
            _topLeftContainer.Y = localViewport.Y + _margins;
            AddChild(_topLeftContainer);

            _carMakeName = new TextBase();
            _carMakeName.Name = "carMakeName";
            _carMakeName.Width = _topLeftContainer.AnchorBounds.Width;
            _carMakeName.FontName = "Raleway_SemiBoldItalic";
            _carMakeName.Align = TextFormatAlign.Left;
            _carMakeName.Text = "CAR NAME";
            _carMakeName.FontSize = 40;
            _carMakeName.Filters = new[] { new DropShadowFilter(4, (float)(Math.PI / 4), 1, false) };
            _carMakeName.TextColor = 12120575;

            _topLeftContainer.AddChild(_carMakeName);

            _carName = new TextBase();
            _carName.Name = "carName";
            // Placed under the make text for now. SelectItem later moves it to the make text's
            // TextHeight minus 15.
            _carName.Y = _carMakeName.Height;
            _carName.Width = _topLeftContainer.AnchorBounds.Width;
            _carName.FontName = "Raleway_SemiBoldItalic";
            _carName.Align = TextFormatAlign.Left;
            _carName.Text = "CAR NAME";
            _carName.FontSize = 45;
            _carName.Filters = new[] { new DropShadowFilter(4, (float)(Math.PI / 4), 1, false) };
            _carName.TextColor = 12120575;
            _topLeftContainer.AddChild(_carName);

            _orbitCamera = _menuRoom.MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>().FirstOrDefault();
            
            // The controller starts hidden. OnStageTouchTap and OnStageTouchMove only react when
            // the touch target is this control, so hiding it also blocks entry into preview mode.
            _cameraController = new OrbitCameraController(localViewport.Width, localViewport.Height, GameOptionComponent.OrbitCameraFriction, GameOptionComponent.OrbitCameraSmoothing, GameOptionComponent.MouseWheelFudgeFactor);
            _cameraController.X = localViewport.X;
            _cameraController.Y = localViewport.Y;
            _cameraController.OrbitCamera = _orbitCamera;
            _cameraController.Visible = false;
            AddChild(_cameraController);

            _bgRight = new BitmapBase();
            _bgRight.Img = Assets.garage.bg_requirement;
            _bgRight.Height = localViewport.Height;
            // Setting the height first and then copying ScaleY into ScaleX keeps the image
            // proportions. The width is then overridden with the panel width plus 350 plus the
            // right inset, for example 905 with no inset, and the panel is placed flush with the
            // right edge.
            _bgRight.ScaleX = _bgRight.ScaleY;
            if (PlatformInfo.CurrentPlatform != PlatformInfo.PlatformType.iOS)
            {
                _bgRight.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Parent;
            }
            _bgRight.Width = RIGHT_WINDOW_WIDTH + 350 + safeAreaInsets.Right;
            _bgRight.AnchorBounds = new Rectangle(0f, 0f, RIGHT_WINDOW_WIDTH + 350 + safeAreaInsets.Right, _bgRight.Height);
            _bgRight.X = localViewport.X + localViewport.Width - _bgRight.AnchorBounds.Width;
            _bgRight.Y = localViewport.Y;
            AddChild(_bgRight);

            // Covers the area left of the right panel and above the drawer. Input stays off until
            // a Ready slot is selected.
            _clientWindow = new ClientWindow(localViewport.Width - RIGHT_WINDOW_WIDTH, localViewport.Height - BOTTOM_DRAWER_HEIGHT);
            _clientWindow.X = localViewport.X;
            _clientWindow.Y = localViewport.Y;
            _clientWindow.Visible = false;

            _clientWindow.MouseEnabled = false;
            _clientWindow.MouseChildren = false;

            AddChild(_clientWindow);

            _bottomBgList = new Sprite();

            _bottomBgList.Graphics.BeginFill(2240832);
            _bottomBgList.Graphics.DrawRect(0, 0, localViewport.Width, BOTTOM_DRAWER_HEIGHT);
            _bottomBgList.Graphics.EndFill();

            _bottomBgList.X = localViewport.X;
            _bottomBgList.Y = localViewport.Y + localViewport.Height - BOTTOM_DRAWER_HEIGHT;

            AddChild(_bottomBgList);

            // Sits 25 units in from the right panel edge and the safe inset. Its cancel request
            // opens the confirmation popup instead of cancelling at once.
            _detailWindow = new GarageDetailWIndow(RIGHT_WINDOW_WIDTH, localViewport.Height - BOTTOM_DRAWER_HEIGHT, false);
            _detailWindow.X = localViewport.X + localViewport.Width - RIGHT_WINDOW_WIDTH - 25 - safeAreaInsets.Right;
            _detailWindow.Y = localViewport.Y + 25;
            _detailWindow.onCancelOrder += ShowConfirmOrderCancelPopup;
            _detailWindow.Visible = false;
            AddChild(_detailWindow);

            _cooldownWindow = new GarageCooldownWindow(RIGHT_WINDOW_WIDTH, 470);
            _cooldownWindow.X = localViewport.X + localViewport.Width - RIGHT_WINDOW_WIDTH - 25 - safeAreaInsets.Right;
            // Centres the 470-tall window in the area above the drawer, since 235 is half of 470.
            // For a 1080 viewport: (1080 - 212) * 0.5 - 235 = 199.
            _cooldownWindow.Y = localViewport.Y + (localViewport.Height - BOTTOM_DRAWER_HEIGHT) * .5f - 235f;
            _cooldownWindow.Visible = false;
            AddChild(_cooldownWindow);

            // Cards are added after the drawer background, so they draw above it.
            CreateClientCards();

            _loadingText = new TextBase();

            _loadingText.Text = "loading.LOADING".LocString();
            _loadingText.FontSize = 30;
            // Placed at half the detail window's X. Its vertical position is derived from the
            // detail window's width.
            _loadingText.X = _detailWindow.X / 2f;
            _loadingText.Y = localViewport.Y + _detailWindow.Width / 2 + 25;

            _loadingText.Visible = false;
            AddChild(_loadingText);

            _closeButton = MenuUtils.CreateBitmapButton(129, 80, Assets.common.btn_home, null, null, 20, 0);
            _closeButton.Name = "btn_close";
            _closeButton.X = localViewport.X + localViewport.Width - _closeButton.AnchorBounds.Width;
            _closeButton.Y = localViewport.Y + 25;
            _closeButton.onClick += CloseMenu;
            AddChild(_closeButton);

            // CreateButton builds the back button from two tinted copies of the same image.
            _backButton = CreateButton(Assets.common.btn_back);
            _backButton.Name = "_backButton";
            _backButton.Y = localViewport.Y + 10;
            _backButton.X = localViewport.X;
            _backButton.Visible = false;
            _backButton.onClick += TransitionOut;

            AddChild(_backButton);

            // Created after all other controls, so the blocker and the popup sit on top of
            // everything.
            CreateConfirmCancelOrderPopup();

            // Capture-phase touch handlers drive preview mode and its timers. OnRemoved removes
            // all four.
            Stage.CaptureTouchBegin += OnStageTouchBegin;
            Stage.CaptureTouchEnd += OnStageTouchEnd;
            Stage.CaptureTouchTap += OnStageTouchTap;
            Stage.CaptureTouchMove += OnStageTouchMove;
            // Advance sets this flag again on every tick, so the menu keeps receiving Advance
            // calls for the timers.
            NeedsAdvance = true;
            _cinematicManager = GameApplication.Instance.World.EnumerateActiveComponents<CinematicManager>().FirstOrDefault();
            // May be null. Every spawn and release call goes through the null-conditional
            // operator.
            _vFXManager = GameApplication.Instance.World.GetGlobalComponent<VFXManager>();
        }
        /// <summary>
        /// Runs when the mechanics scene loads. It finds the three figures, the tablet prop and the
        /// ground shadow, records their positions, and enables the scene root with all figures
        /// disabled. It then runs updateWorkingMen either at once, if the clips are already
        /// available, or once man1's binder reports it has loaded.
        /// </summary>
        private void OnWorkingMenLoaded(object sender, Components.Graphics.MenuRoom.VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            // GetChildByName and FindObject results are used without null checks, so the loaded
            // scene must contain man1, man2, man3 and the tablet path.
            man1 = loaderWorkingMen.LastObjectLoaded.GetChildByName("man1", false);

            tablet = man1.FindObject("Bip001/Hips/Spine/Spine1/Spine2/Neck/LeftShoulder/LeftArm/LeftForeArm/LeftHand/B_Notepad_Ref/Garage_mecano_notepad_mesh");
            
            man2 = loaderWorkingMen.LastObjectLoaded.GetChildByName("man2", false);
            
            man3 = loaderWorkingMen.LastObjectLoaded.GetChildByName("man3", false);

            groundShadow = loaderWorkingMen.LastObjectLoaded.GetChildByName("shadow", false);

            _man1Pos = man1.WorldPosition;
            _man2Pos = man2.WorldPosition;
            _man3Pos = man3.WorldPosition;

            loaderWorkingMen.LastObjectLoaded.Enabled = true;
            man1.Enabled = false;
            man2.Enabled = false;
            man3.Enabled = false;

            // Only man1's handler refreshes the figures. The handlers for man2 and man3 just
            // remove themselves.
            onMen1AnimLoaded = (bool loaded) =>
            {
                man1.GetComponent<AnimationBinderComponent>().OnLoaded -= onMen1AnimLoaded;
                updateWorkingMen();
            };
            onMen2AnimLoaded = (bool loaded) =>
            {
                man2.GetComponent<AnimationBinderComponent>().OnLoaded -= onMen2AnimLoaded;
            };
            onMen3AnimLoaded = (bool loaded) =>
            {
                man3.GetComponent<AnimationBinderComponent>().OnLoaded -= onMen3AnimLoaded;
            };

            // A ClipCount of -1 is treated as clips not yet available. Any other value means the
            // animations can be assigned now.
            if (man1.GetComponent<AnimationBinderComponent>().ClipCount != -1)
            {
                updateWorkingMen();
                return;
            }
            else
            {
                man1.GetComponent<AnimationBinderComponent>().OnLoaded += onMen1AnimLoaded;
                man2.GetComponent<AnimationBinderComponent>().OnLoaded += onMen2AnimLoaded;
                man3.GetComponent<AnimationBinderComponent>().OnLoaded += onMen3AnimLoaded;
            }

        }

        /// <summary>
        /// Only the car loader subscription is removed here; the rest are removed in OnRemoved.
        /// </summary>
        protected override void Destroy()
        {
            if (loaderCar != null)
                loaderCar.OnGameObjectLoaded -= OnCarLoaded;
        }

        /// <summary>
        /// Finishes the scene for a freshly loaded car: light effects, camera target, shadows,
        /// customization and the camera surface.
        /// </summary>
        private void OnCarLoaded(object sender, Components.Graphics.MenuRoom.VisualLoaderComponent.LoadedObjectEventArgs e)
        {
            // Acts only when the loader's last request is the current car's model. A load of the
            // waiting mesh, or a car replaced by a later selection, is ignored.
            if (_currentCar != null && loaderCar.LastObjectPathRequested == _currentCar.ModelPath)
            {
                _loadingText.Visible = false;
                if (loaderCar.LastObjectLoaded != null)
                {
                    // Wheels are measured only when the room is showing and not loading. Otherwise
                    // OnRoomLoaded measures them later.
                    if (!_menuRoom.IsLoading && _menuRoom.Isvisible)
                    {
                        FindWheels();
                        AdjustWorkerPositions();
                    }
                    var body = loaderCar.LastObjectLoaded;
                    var BackLightL = body.FindObject(body.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Rear_Light_FX");
                    var BackLightR = body.FindObject(body.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Rear_Light_FX");
                    var FrontLightL = body.FindObject(body.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/R_Front_Light_FX");
                    var FrontLightR = body.FindObject(body.Path + "/Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Chassis_Group/L_Front_Light_FX");
                    // Light effects are spawned only when all four anchors exist, so a car that
                    // lacks any anchor gets none. DestroyVfx runs first so that effects from an
                    // earlier car are released.
                    if (BackLightL != null && BackLightR != null && FrontLightL != null && FrontLightR != null)
                    {
                        DestroyVfx();
                        BackLightLVfx = _vFXManager?.SpawnVFXOnObject(BackLightL, _vfxPathRedBackLight, "loop", 1f, true, true, Vector3.Zero, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.None);
                        BackLightRVfx = _vFXManager?.SpawnVFXOnObject(BackLightR, _vfxPathRedBackLight, "loop", 1f, true, true, Vector3.Zero, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.None);
                        FrontLightLVfx = _vFXManager?.SpawnVFXOnObject(FrontLightL, _vfxPathFrontLight, "loop", 1f, true, true, Vector3.Zero, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.None);
                        FrontLightRVfx = _vFXManager?.SpawnVFXOnObject(FrontLightR, _vfxPathFrontLight, "loop", 1f, true, true, Vector3.Zero, null, VFXManager.Vfx.vfxDestroyOption.Nothing, CreateOptions.None);
                    }
                    var camTarget = loaderCar.LastObjectLoaded.FindComponent<CameraTarget>();
                    var camTargetMesh = loaderCar.LastObjectLoaded.GetChildByName("carpaint", true)?.GetComponent<MeshComponent>();
                    // Resets the orbit camera to the room's initial position and target offset,
                    // aimed at the car's paint mesh and its CameraTarget.
                    _menuRoom.MenuCamera.GameObject.FindComponents<OrbitCameraBehavior>().FirstOrDefault()?.Init(_menuRoom.InitialCamPosition, _menuRoom.InitialTargetOffset, camTargetMesh, camTarget, true);

                    var shadowChild = loaderCar.LastObjectLoaded.GetChildByName("shadow", true);
                    if (shadowChild != null)
                    {
                        // The car's own shadow child is turned off.
                        shadowChild.Enabled = false;
                    }

                    // Applies the player's customization for this car ID, then turns the servicing
                    // decor on and shows the camera surface so the car can be orbited.
                    _playerBridge.Customization.ApplyAllCustomization(_currentCar.CarID, loaderCar.LastObjectLoaded, false);
                    ShowShadowOfDecor(true);

                    _cameraController.Visible = true;
                }
            }
        }

        /// <summary>
        /// Builds the cancel confirmation: a translucent blocker, a popup window with a
        /// description, a car image with a cancel icon, and a confirm button. Tapping the blocker
        /// or the close button hides it.
        /// </summary>
        private void CreateConfirmCancelOrderPopup()
        {
            var localViewport = LocalViewport;

            _confirmCancelPopupBlocker = Draw.DrawRectangle(localViewport, 0x152E43U);
            _confirmCancelPopupBlocker.Alpha = 0.7f;
            _confirmCancelPopupBlocker.Visible = false;
            AddChild(_confirmCancelPopupBlocker);

            _confirmCancelPopup = new TopBarWindow("menu.CANCEL_ORDER_TITLE".LocString(), TopBarWindow.Style.Popup);
            _confirmCancelPopup.X = localViewport.X + (localViewport.Width - _confirmCancelPopup.AnchorBounds.Width) / 2;
            _confirmCancelPopup.Y = localViewport.Y + (localViewport.Height - _confirmCancelPopup.AnchorBounds.Height) / 2;
            _confirmCancelPopup.Visible = false;

            AddChild(_confirmCancelPopup);

            var descText = new Textfield();
            descText.X = 25;
            descText.Width = _confirmCancelPopup.AnchorBounds.Width - 50;
            descText.Height = _confirmCancelPopup.topBar.AnchorBounds.Height * 1.5f;

            descText.FontName = "rajdhani_semibold";
            descText.Align = TextFormatAlign.Center;
            descText.VAlign = TextFormatVAlign.Middle;
            descText.AntiSpillType = AntiSpillType.None;
            descText.TextColor = 0x34424E;
            descText.FontSize = 40;
            descText.Text = "menu.CANCEL_ORDER_DESC".LocString();
            descText.MouseEnabled = false;

            _confirmCancelPopup.content.AddChild(descText);

            _confirmCancelPopupImg = new BitmapBase(Assets.racing.audi);
            // The car image fills 55% of the content width, keeps its aspect ratio, and is centred
            // both ways in the content area.
            _confirmCancelPopupImg.Width = _confirmCancelPopup.content.AnchorBounds.Width * .55f;
            _confirmCancelPopupImg.ScaleY = _confirmCancelPopupImg.ScaleX;
            _confirmCancelPopupImg.X = (_confirmCancelPopup.content.AnchorBounds.Width - _confirmCancelPopupImg.Width) * 0.5f;
            _confirmCancelPopupImg.Y = (_confirmCancelPopup.content.AnchorBounds.Height - _confirmCancelPopupImg.Height) * 0.5f;
            _confirmCancelPopup.content.AddChild(_confirmCancelPopupImg);

            var iconCancel = new BitmapBase(Assets.edit_mode.icon_cancel);
            // The cancel icon is a quarter of the image width, tinted and set near the image's
            // top-right corner.
            iconCancel.Width = _confirmCancelPopupImg.Width * .25f;
            iconCancel.ScaleY = iconCancel.ScaleX;
            Colorize.Tint(iconCancel, 0xE14B65, 1f);
            iconCancel.X = _confirmCancelPopupImg.X + _confirmCancelPopupImg.Width - (iconCancel.Width * 1.10f);
            iconCancel.Y = _confirmCancelPopupImg.Y + iconCancel.Height;
            _confirmCancelPopup.content.AddChild(iconCancel);

            _confirmCancelPopupButton = MenuUtils.CreateNineSliceButton(350, 90, $"Menus/assets/png/{Assets.common.btn_generique_green}", "menu.CONFIRM".LocString(), textColor: 0x3A3532);
            _confirmCancelPopupButton.Name = "ConfirmCancelOrderButton";
            // The confirm button is centred horizontally and placed 30 units above the popup's
            // bottom edge.
            _confirmCancelPopupButton.X = (_confirmCancelPopup.AnchorBounds.Width - _confirmCancelPopupButton.AnchorBounds.Width) * 0.5f;
            _confirmCancelPopupButton.Y = _confirmCancelPopup.AnchorBounds.Height - _confirmCancelPopupButton.AnchorBounds.Height - 30;

            _confirmCancelPopup.AddChild(_confirmCancelPopupButton);

            _confirmCancelPopupButton.onClick += OnOrderCancelConfirmed;

            _confirmCancelPopup.closeButton.onClick += HideConfirmOrderCancelPopup;
            _confirmCancelPopup.closeButton.Name = "ConfirmCancelPopupCloseButton";

            _confirmCancelPopupBlocker.TouchTap += HideConfirmOrderCancelPopup;
        }

        /// <summary>
        /// The detail window performs the cancel, and only then is the popup closed.
        /// </summary>
        public void OnOrderCancelConfirmed()
        {
            _detailWindow.CancelOrder();
            HideConfirmOrderCancelPopup();
        }

        /// <summary>
        /// Shows the popup for the given car. If no car in the table matches the ID, the previous
        /// image is kept.
        /// </summary>
        public void ShowConfirmOrderCancelPopup(string carID)
        {
            var carToShow = Cars.Table.Where(c => c.CarID == carID).FirstOrDefault();
            if (carToShow != null)
            {
                _confirmCancelPopupImg.Img = carToShow.ImagePreviewPath;
                _confirmCancelPopupImg.Width = _confirmCancelPopup.content.AnchorBounds.Width * .55f;
                _confirmCancelPopupImg.ScaleY = _confirmCancelPopupImg.ScaleX;
                _confirmCancelPopupImg.X = (_confirmCancelPopup.content.AnchorBounds.Width - _confirmCancelPopupImg.Width) * 0.5f;
                _confirmCancelPopupImg.Y = (_confirmCancelPopup.content.AnchorBounds.Height - _confirmCancelPopupImg.Height) * 0.5f;
            }

            _confirmCancelPopupBlocker.Visible = true;
            _confirmCancelPopup.Alpha = 0.00001f;
            _confirmCancelPopup.Visible = true;
            // The popup starts at 60% of its resting X with almost no alpha and moves back over
            // 450 ms. For example, a resting X of 500 starts at 300.
            var finalX = _confirmCancelPopup.X;
            _confirmCancelPopup.X -= _confirmCancelPopup.X * 0.40f;
            _showConfirmOrderAnim = Tween.To(_confirmCancelPopup, 450, new TweenProperties(new { Alpha = 1.0f, X = finalX }, 0, Quartic.EaseOut));
        }

        /// <summary>
        /// Hides the blocker and popup and kills the entry tween so it cannot keep animating a
        /// hidden popup.
        /// </summary>
        public void HideConfirmOrderCancelPopup()
        {
            _confirmCancelPopupBlocker.Visible = false;
            _confirmCancelPopup.Visible = false;
            _showConfirmOrderAnim?.Kill();
        }

        /// <summary>
        /// Touch-event overload so the blocker's TouchTap can use the same hide logic.
        /// </summary>
        public void HideConfirmOrderCancelPopup(object sender, TouchEventArgs touchEvent)
        {
            HideConfirmOrderCancelPopup();
        }

        /// <summary>
        /// Reacts only to the insufficient-resources popup. Other popup types are ignored.
        /// </summary>
        private void OnPopupClose(PopupEventArgs e)
        {
            if (e.type == typeof(InsufficientResourcesPopup))
            {
                //if the order was completed, we shouldn't be updating this, because the new order has been set, resulting in a crash
                if ((e.data as InssuficientClosingArgs).wasClosed)
                {
                    _detailWindow.SetContent(_currentOrder);
                }
            }
        }

        /// <summary>
        /// Removes the popup-close handler added in OnPush before the base class removes its own
        /// listeners.
        /// </summary>
        protected override void RemoveBaseListeners()
        {
            DisplayObjectUtilities.GetRoot(Stage).PopupManager.CurrentPopupClose -= OnPopupClose;
            base.RemoveBaseListeners();
        }

        /// <summary>
        /// Reverses the subscriptions from Init and OnPush. _invCmpt is used without a check, so
        /// this expects OnPush to have run.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            GameApplication.Instance.AppFocusGained -= OnAppFocusGained;
            var building = _building;
            if (building != null)
            {
                // The garage may already be collected, so its events are removed only when the
                // weak reference still resolves.
                building.OnOrdersModified -= OnOrderChanged;
                building.OnGarageOrderCompleted -= OnGarageOrderCompleted;
                building.OnGarageOrderCancelled -= OnGarageOrderCancelled;
            }

            Stage.CaptureTouchBegin -= OnStageTouchBegin;
            Stage.CaptureTouchEnd -= OnStageTouchEnd;
            Stage.CaptureTouchTap -= OnStageTouchTap;
            Stage.CaptureTouchMove -= OnStageTouchMove;

            _menuRoom.OnRoomLoaded -= OnRoomLoaded;

            loaderWorkingMen.OnGameObjectLoaded -= OnWorkingMenLoaded;

            _detailWindow.onCancelOrder -= ShowConfirmOrderCancelPopup;

            _confirmCancelPopupButton.onClick -= OnOrderCancelConfirmed;
            _confirmCancelPopup.closeButton.onClick -= HideConfirmOrderCancelPopup;
            _confirmCancelPopupBlocker.TouchTap -= HideConfirmOrderCancelPopup;

            _invCmpt.OnDeposit -= OnInventoryChange;
            _invCmpt.OnWithdrawal -= OnInventoryChange;

            // Clears the slot registration made in CreateClientCards.
            Interactions?.ClearRegisteredControl(MenusTypes.GarageSlots);
        }

        /// <summary>
        /// Creates all nine slot cards, names them "item_" + index for later lookup, and registers
        /// them with the interaction system.
        /// </summary>
        private void CreateClientCards()
        {
            var localViewport = LocalViewport;

            _clientCardsContainer = new Sprite();
            _clientCardsContainer.X = localViewport.X;
            _clientCardsContainer.Y = localViewport.Y + localViewport.Height - BOTTOM_DRAWER_HEIGHT;

            // Initial card width: (viewport width - 40) / 9, for example 208.9 for a 1920
            // viewport. The X positions set in the loop are temporary, because AlignCards lays the
            // cards out again after each selection.
            var intialCardWidth = (localViewport.Width - 40) / 9;
            for (var i = 0; i < _garageSlots; ++i)
            {
                var card = new ClientCard(intialCardWidth);
                _clientCardsContainer.AddChild(card);
                card.Name = "item_" + i;
                card.Index = i;
                card.TouchTap += OnClienCardTap;
                card.X = (intialCardWidth - 20) * i;
            }

            _clientCardsContainer.Name = "content";
            AddChild(_clientCardsContainer);

            Interactions?.RegisterControl(MenusTypes.GarageSlots, _clientCardsContainer.Children);
        }

        /// <summary>
        /// Every child of the container is cast to ClientCard and used directly, so the container
        /// must hold only cards.
        /// </summary>
        private void UnselectAll()
        {
            for (var i = 0; i < _clientCardsContainer.Children.Count(); ++i)
            {
                var card = (_clientCardsContainer.Children.ElementAt(i) as ClientCard);
                card.Selected = false;
            }
        }

        /// <summary>
        /// Prepares the menu for the garage passed in e.Param. Order matters here: the garage must
        /// be stored before RefreshData reads its orders, RefreshData must run before
        /// GetFirstReadySlot reads _orderData, and OnRoomLoaded must be subscribed before
        /// SelectItem may show the room.
        /// </summary>
        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            AudioGlobalActorComponent audioGlobalActorComponent = base.Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();
            if (audioGlobalActorComponent != null)
            {
                audioGlobalActorComponent.SetState("AE_ST_GameMode", "ST_GameMode_Garage");
            }
            // e.Param must be a GarageComponent, because _building is dereferenced on the next
            // line.
            _buildingRef.Target = e.Param as GarageComponent;
            _garageAnimationComponent = _building.GameObject.GetComponent<GarageAnimationComponent>();

            _building.OnOrdersModified += OnOrderChanged;
            _building.OnGarageOrderCompleted += OnGarageOrderCompleted;
            _building.OnGarageOrderCancelled += OnGarageOrderCancelled;

            _playerBridge = Root.GetBridge<PlayerProfileBridge>();

            RefreshData();

            _selectedIndex = GetFirstReadySlot();

            _menuRoom.OnRoomLoaded += OnRoomLoaded;
            SelectItem(_clientCardsContainer.GetChildByName("item_" + _selectedIndex) as ClientCard, _selectedIndex);

            Interactions?.StateChanged(MenusTypes.GarageMenu, MenuInteractions.MenuStates.Shown);
            
            // Runs after SelectItem has made the panels visible, dropping them to near-zero alpha.
            // TransitionOut fades them in once OnRoomLoaded fires.
            HideAll();
            
            Root.LayerFreemiumBar.Visible = false;
            Root.LayerBackground.Visible = false;

            Root.PopupManager.CurrentPopupClose += OnPopupClose;
            GameApplication.Instance.AppFocusGained += OnAppFocusGained;

            _invCmpt = GameDll.World.GetGlobalComponent<InventoryComponent>();
            _invCmpt.OnDeposit += OnInventoryChange;
            _invCmpt.OnWithdrawal += OnInventoryChange;
        }

        private void OnInventoryChange(InventoryComponent.OperationContext context)
        {
            RefreshData();
        }

        /// <summary>
        /// Runs the full layout again with the current viewport and safe-area insets.
        /// </summary>
        private void OnAppFocusGained()
        {
            OnResize(null, null);
        }

        /// <summary>
        /// One-shot handler that removes itself. It hides the loading cover, fades the panels in,
        /// measures the wheels if a car is already loaded, and starts the auto-rotate timer when
        /// that switch is on.
        /// </summary>
        private void OnRoomLoaded(object sender, EventArgs e)
        {
            _loadingScreen.Visible = false;
            _menuRoom.OnRoomLoaded -= OnRoomLoaded;
            TransitionOut();
            if (loaderCar.LastObjectLoaded != null)
            {
                FindWheels();
                AdjustWorkerPositions();
            }

            if (AutoRotation)
            {
                _autoRotate = new Silence(TimeSpan.FromSeconds(_autoRotateDelay));
            }
        }
        /// <summary>
        /// Sets the mechanics for the selected slot and does nothing until all three are loaded.
        /// With a Ready slot and either no order in servicing or a filled one, only man1 plays clip
        /// 0 with the tablet. When the selected slot is the one in servicing, all three play clips
        /// 1 to 3 without the tablet. In every other case all three are disabled.
        /// </summary>
        private void updateWorkingMen()
        {

            if (man1 != null && man2 != null && man3 != null)
            {
                if (_currentSlotState == OrderComponent.EOrderState.Ready && (_garageAnimationComponent.OrderInServicing == null || _garageAnimationComponent.OrderInServicing.IsFilled))
                {
                    ResetWorkerPositions();
                    if (!HideMechanics)
                    {
                        man1.Enabled = true;
                        if (tablet != null)
                        {
                            tablet.Enabled = true;
                        }

                        man1.GetComponent<AnimationBinderComponent>().CurrentClip = 0;

                        man2.Enabled = false;
                        man3.Enabled = false;
                    }
                }
                else if (_garageAnimationComponent.OrderInServicing != null && _currentIndexSlot == _garageAnimationComponent.OrderInServicing.Index)
                {
                    if (!HideMechanics)
                    {
                        man1.Enabled = true;
                        if (tablet != null)
                        {
                            tablet.Enabled = false;
                        }

                        man2.Enabled = true;
                        man3.Enabled = true;
                    }

                    // The clips are assigned even when HideMechanics keeps the figures disabled.
                    if (man1.GetComponent<AnimationBinderComponent>() != null)
                    {
                        man1.GetComponent<AnimationBinderComponent>().CurrentClip = 1;
                    }

                    if (man2.GetComponent<AnimationBinderComponent>() != null)
                    {
                        man2.GetComponent<AnimationBinderComponent>().CurrentClip = 2;
                    }

                    if (man3.GetComponent<AnimationBinderComponent>() != null)
                    {
                        man3.GetComponent<AnimationBinderComponent>().CurrentClip = 3;
                    }
                }
                else
                {
                    ResetWorkerPositions();
                    man1.Enabled = false;
                    man2.Enabled = false;
                    man3.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Alpha is set close to zero rather than changing Visible, so later fades can start from a
        /// visible control.
        /// </summary>
        private void HideAll()
        {
            _clientWindow.Alpha = 0.00001f;
            _detailWindow.Alpha = 0.00001f;
            _cooldownWindow.Alpha = 0.00001f;
            _topLeftContainer.Alpha = 0.00001f;
            _bgRight.Alpha = 0.00001f;
        }

        /// <summary>
        /// Shows the customer's angry emoji bubble above the car object.
        /// </summary>
        private void OnGarageOrderCancelled(OrderComponent.IOrder order, GameObject carGo)
        {
            Root.GameObjectBubbleManager.ShowBubble(order.Character.OrderMadEmojiPath, carGo);
        }

        /// <summary>
        /// Shows the happy emoji bubble and closes the menu once an order completes.
        /// </summary>
        private void OnGarageOrderCompleted(OrderComponent.IOrder order, GameObject carGo)
        {
            Root.GameObjectBubbleManager.ShowBubble(order.Character.OrderHappyEmojiPath, carGo);
            MenuStack.Pop();
        }

        /// <summary>
        /// Restores the tycoon audio state, hides the menu room, unloads the right-panel bitmap
        /// and, after the base pop, shows the root's freemium bar and background layers again.
        /// </summary>
        protected override void OnPop(object sender, EventArgs e)
        {
            AudioGlobalActorComponent audioGlobalActorComponent = base.Stage?.World?.GetGlobalComponent<AudioGlobalActorComponent>();
            if (audioGlobalActorComponent != null)
            {
                audioGlobalActorComponent.SetState("AE_ST_GameMode", "ST_GameMode_Tycoon");
            }
            if (_menuRoom != null && _menuRoom.Isvisible || _menuRoom.IsLoading)
            {
                _menuRoom.HideMenuRoom();
            }
            Interactions?.StateChanged(MenusTypes.GarageMenu, MenuInteractions.MenuStates.Hidden);
            _bgRight.UnloadBitmap();
            base.OnPop(sender, e);

            RootManager root = Root;
            if (root != null)
            {
                root.LayerFreemiumBar.Visible = true;
                root.LayerBackground.Visible = true;
            }
        }

        /// <summary>
        /// Picks the slot to open on push, using three passes in order of priority: the first order
        /// on cooldown that was not cancelled, then the first fulfillable order, then the first
        /// Ready order, and index 0 otherwise. For example, orders [Ready but not fulfillable,
        /// fulfillable, on cooldown] give index 2.
        /// </summary>
        private int GetFirstReadySlot()
        {
            for (var i = 0; i < _orderData.Count(); ++i)
            {
                if (_orderData.ElementAt(i).IsOnCooldown && !_orderData.ElementAt(i).WasCancelled)
                    return i;
            }

            for (var i = 0; i < _orderData.Count(); ++i)
            {
                if (_orderData.ElementAt(i).IsFulfillable)
                    return i;
            }

            for (var i = 0; i < _orderData.Count(); ++i)
            {
                if (_orderData.ElementAt(i).State == OrderComponent.EOrderState.Ready)
                    return i;
            }

            return 0;
        }

        /// <summary>
        /// Reloads orders from the garage into the nine cards. If the garage is gone, _orderData is
        /// null and no card changes.
        /// </summary>
        private void RefreshData()
        {
            _orderData = _building?.Orders;
            if (_orderData != null)
            {
                for (var i = 0; i < _garageSlots; ++i)
                {
                    var card = _clientCardsContainer.GetChildByName("item_" + i) as ClientCard;
                    if (i < _orderData.Count())
                    {
                        card.SetContent(_orderData.ElementAt(i));
                        // If the selected card's state differs from the one captured at selection,
                        // the slot is selected again so that the panels and scene match the new
                        // state.
                        if (_selectedIndex != -1 && _selectedIndex == i && _currentSlotState != card.State)
                        {
                            SelectItem(card, card.Index);
                        }
                    }
                    else
                    {
                        card.Selected = false;
                        // Slots beyond the order count show the level at which the garage unlocks
                        // them.
                        card.SetLockedState(_building.GetUnlockLevelForOrder(i));
                    }
                }
            }
        }

        /// <summary>
        /// While in preview, a new touch cancels the pending return to the panels and stops
        /// auto-rotation. Resetting _startedAutoRotate makes the next AutoRotate call enter preview
        /// mode again.
        /// </summary>
        private void OnStageTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            if (_previewMode)
            {
                _transitionOut = null;

                if (AutoRotation)
                {
                    _autoRotate = null;
                    _startedAutoRotate = false;
                }
            }
        }

        /// <summary>
        /// While in preview, lifting the finger restarts the 5 s auto-rotate timer. Unless
        /// PermaShowcase is set, it also restarts the 3 s timer that leaves preview mode.
        /// </summary>
        private void OnStageTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            if (_previewMode)
            {
                if (AutoRotation)
                {
                    _autoRotate = new Silence(TimeSpan.FromSeconds(_autoRotateDelay));
                }

                if (!PermaShowcase)
                {
                    _transitionOut = new Silence(TimeSpan.FromSeconds(_transitionOutDelay));
                }
            }
        }

        /// <summary>
        /// A tap or drag enters preview mode only when it lands on the camera surface itself.
        /// Touches on panels or cards do not.
        /// </summary>
        private void OnStageTouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.Target == _cameraController && !_previewMode)
            {
                TransitionIn();
            }
        }
        
        private void OnStageTouchMove(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.Target == _cameraController && !_previewMode)
            {
                TransitionIn();
            }
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            NeedsAdvance = true;

            // When Play returns false, the delay is treated as elapsed. TransitionOut clears
            // _transitionOut, so this fires once per timer.
            if (_transitionOut != null && !_transitionOut.Play(dt, false))
            {
                TransitionOut();
            }

            // AutoRotate does not clear _autoRotate. The field stays set until a touch begins or a
            // new timer replaces it.
            if (AutoRotation && _autoRotate != null && !_autoRotate.Play(dt, false))
            {
                AutoRotate();
            }
        }

        /// <summary>
        /// Leaves preview mode: hides the back button (unless PermaShowcase is set), restores input
        /// on the panels, moves the camera back, and fades all panels to full alpha over 750 ms.
        /// The right background is made visible when its fade starts, because TransitionIn hides it
        /// when its fade-out completes.
        /// </summary>
        public void TransitionOut()
        {
            _previewMode = false;
            _transitionOut = null;
            if (!PermaShowcase)
            {
                _backButton.Visible = false;
            }
            _detailWindow.MouseEnabled = _detailWindow.MouseChildren = true;
            _menuRoom.CameraTransitionOut(false, null);
            KillAnimation();
            _animTopLeftContainer = Tween.To(_topLeftContainer, 750, new TweenProperties(new { Alpha = 1.0f }, 0, Quartic.EaseOut));
            _animPanelDetail = Tween.To(_detailWindow, 750, new TweenProperties(new { Alpha = 1.0f }, 0, Quartic.EaseOut));
            _animClientWindow = Tween.To(_clientWindow, 750, new TweenProperties(new { Alpha = 1.0f }, 0, Quartic.EaseOut));
            _animPanelCooldown = Tween.To(_cooldownWindow, 750, new TweenProperties(new { Alpha = 1.0f }, 0, Quartic.EaseOut));
            _bgRightAnim = Tween.To(
                _bgRight,
                750,
                new TweenProperties(new { Alpha = 1.0f }, 0, Quartic.EaseOut)
                {
                    OnStart = OnBeginFadeIn
                }
            );
            _clientWindow.MouseEnabled = true;
            _clientWindow.MouseChildren = true;
        }

        /// <summary>
        /// On the first call of a run it enters preview mode. Each call then orbits the camera by
        /// -3 horizontally, and it also turns input on the detail window back on after TransitionIn
        /// disabled it.
        /// </summary>
        public void AutoRotate()
        {
            if (!_startedAutoRotate)
            {
                TransitionIn();
                _startedAutoRotate = true;
            }
            _detailWindow.MouseEnabled = _detailWindow.MouseChildren = true;
            _orbitCamera.Move(-3f, 0f);
        }

        private void OnBeginFadeIn(object sender)
        {
            _bgRight.Visible = true;
        }
        /// <summary>
        /// Enters preview mode. Unless PermaShowcase is set, it schedules the 3 s automatic return
        /// and shows the back button. Input on the panels is disabled, the camera moves in, and
        /// every panel fades to zero over 750 ms.
        /// </summary>
        public void TransitionIn()
        {
            _previewMode = true;
            if (!PermaShowcase)
            {
                _transitionOut = new Silence(TimeSpan.FromSeconds(_transitionOutDelay));
                _backButton.Visible = true;
            }
            
            _detailWindow.MouseEnabled = _detailWindow.MouseChildren = false;
            _menuRoom.CameraTransitionIn(false);
            KillAnimation();
            _animTopLeftContainer = Tween.To(_topLeftContainer, 750, new TweenProperties(new { Alpha = 0.0f }, 0, Quartic.EaseOut));
            _animPanelDetail = Tween.To(_detailWindow, 750, new TweenProperties(new { Alpha = 0.0f }, 0, Quartic.EaseOut));
            _animClientWindow = Tween.To(_clientWindow, 750, new TweenProperties(new { Alpha = 0.0f }, 0, Quartic.EaseOut));
            _animPanelCooldown = Tween.To(_cooldownWindow, 750, new TweenProperties(new { Alpha = 0.0f }, 0, Quartic.EaseOut));
            _bgRightAnim = Tween.To(
                _bgRight,
                750,
                new TweenProperties(new { Alpha = 0.0f }, 0, Quartic.EaseOut)
                {
                    OnComplete = OnBgFaded
                }
            );
            _clientWindow.MouseEnabled = false;
            _clientWindow.MouseChildren = false;
        }

        private void OnBgFaded(object sender)
        {
            _bgRight.Visible = false;
        }

        /// <summary>
        /// Stops every stored tween, including the popup's entry animation, so opposite fades never
        /// run at the same time.
        /// </summary>
        private void KillAnimation()
        {
            _animClientWindow?.Stop();
            _animPanelDetail?.Stop();
            _animPanelCooldown?.Stop();
            _animTopLeftContainer?.Stop();
            _bgRightAnim?.Stop();
            _showConfirmOrderAnim?.Stop();
        }

        /// <summary>
        /// Handles order changes from the garage. After refreshing, the slot is selected again if
        /// its state changed. Otherwise only the repair button is updated, enabled once the shared
        /// cooldown has passed (remaining time of zero or less). When RefreshData has already
        /// selected the card again, the states match here and the else branch runs.
        /// </summary>
        private void OnOrderChanged()
        {
            RefreshData();
            var currentCard = _clientCardsContainer.GetChildByName("item_" + _selectedIndex) as ClientCard;
            if (_selectedIndex != -1 && _currentSlotState != currentCard.State)
            {
                SelectItem(_clientCardsContainer.GetChildByName("item_" + _selectedIndex) as ClientCard, _selectedIndex);
            }
            else
            {
                _detailWindow?.UpdateRepairButton(_building.__SharedCooldown - ServerTime.Now <= TimeSpan.Zero);
            }
            updateWorkingMen();
        }

        /// <summary>
        /// A locked card shows a floating message and records a tracking event. Otherwise a
        /// different card, or the same card whose state changed since it was selected, is selected.
        /// Tapping the unchanged selected card does nothing.
        /// </summary>
        private void OnClienCardTap(object sender, TouchEventArgs touchEvent)
        {
            var card = touchEvent.CurrentTarget as ClientCard;
            if (card.IsLocked)
            {
                (Root as RootAction).FloatingText.SendFloatingText("menu.GARAGE_LOCKED".LocString());
                HUDTrackerUtils.Tracker?.CustomEvent(nameof(GarageMenu), "onItemLocked", HUDTrackerComponent.MenuEventType.MenuAction);
            }
            else
            {
                if (card.Index != _selectedIndex || (card.Index == _selectedIndex && card.State != _currentSlotState))
                {
                    SelectItem(card, card.Index);
                    HUDTrackerUtils.Tracker?.CustomEvent("GarageMenu", "onItemSelected", HUDTrackerComponent.MenuEventType.MenuAction);
                }
            }
        }

        /// <summary>
        /// Measures the loaded car's wheel spacing: X is the right front wheel minus the left front
        /// wheel, and Z is the right rear wheel minus the right front wheel. If any wheel is
        /// missing, the previous values are kept.
        /// </summary>
        private void FindWheels()
        {
            var FrontWheelLeft = loaderCar?.LastObjectLoaded?.FindObject("Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Front_wheels_CTRL/Left_Front_Wheel_Suspension_CTRL/Left_Front_Wheel_CTRL/L_Front_Wheel_Spin_Fx");
            var FrontWheelRight = loaderCar?.LastObjectLoaded?.FindObject("Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Front_wheels_CTRL/Right_Front_Wheel_Suspension_CTRL/Right_Front_Wheel_CTRL/R_Front_Wheel_Spin_Fx");
            var RearWheelRight = loaderCar?.LastObjectLoaded?.FindObject("Spline_Contraint_CTRL/Root_CTRL/Drift_CTRL/Rear_Wheels_CTRL/Right_Rear_Wheel_Suspension_CTRL/Right_Rear_Wheel_CTRL/R_Rear_Wheel_Spin_Fx");
            
            if(FrontWheelLeft != null && FrontWheelRight != null && RearWheelRight != null)
            {
                _wheelDistanceX = FrontWheelRight.WorldPosition.X - FrontWheelLeft.WorldPosition.X;
                _wheelDistanceZ = RearWheelRight.WorldPosition.Z - FrontWheelRight.WorldPosition.Z;
            }
            
        }

        private void AdjustWorkerPositions()
        {
            // Applies only while man2 is enabled, that is in the servicing pose, and only once
            // until ResetWorkerPositions runs. man1 moves by half the spacing difference and man2
            // by the opposite amount. For example, a car 0.2 narrower than the reference moves
            // them 0.1 apart on X.
            if (!_workerPosMoved && man1 != null && man2 != null && man2.Enabled)
            {
                _workerPosMoved = true;
                var mocharray = new Vector3((_referenceWheelDistanceX - _wheelDistanceX) / 2 , 0, (_referenceWheelDistanceZ - _wheelDistanceZ)/ 2);

                man1.Translate(mocharray);
                man2.Translate(-mocharray);
            }
        }

        /// <summary>
        /// Restores the positions recorded in OnWorkingMenLoaded. The mechanics must already be
        /// loaded.
        /// </summary>
        private void ResetWorkerPositions()
        {
            man1.WorldPosition = _man1Pos;
            man2.WorldPosition = _man2Pos;
            man3.WorldPosition = _man3Pos;
            _workerPosMoved = false;
        }

        /// <summary>
        /// Takes the first VFX table entry with ID "Rearlight" and the first with ID "Frontlight".
        /// A path becomes null if the table is missing or has no match.
        /// </summary>
        private void setVfxForCar(Car carToShow)
        {
            string rearlight = this._vfxPathRedBackLight;
            this._lastVfxPathRedBackLight = rearlight = carToShow.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Rearlight")?.FirstOrDefault()?.VFXPath;
            this._vfxPathRedBackLight = rearlight;
            string frontlight = this._vfxPathFrontLight;
            this._lastVfxPathFrontLight = frontlight = carToShow.VfxTableRef?.Where(vfx => vfx.VFXElementID == "Frontlight")?.FirstOrDefault()?.VFXPath;
            this._vfxPathFrontLight = frontlight;
        }
        /// <summary>
        /// Makes a card the selection and rebuilds the panels and the 3D scene for it. A Ready slot
        /// shows the client and detail windows and loads its customer's car. Any other slot shows
        /// the cooldown window and loads either the car in servicing or the waiting mesh. Selection
        /// state is reset first, so a load that completes later is matched against the new
        /// _currentCar.
        /// </summary>
        private void SelectItem(ClientCard item, int index)
        {
            _cameraController.Visible = false;
            if (_previewMode)
            {
                TransitionOut();
            }
            UnselectAll();
            _cooldownWindow.KillCoolDownTimer();
            _selectedIndex = index;
            _carName.Text = "";
            _carMakeName.Visible = false;
            _currentCar = null;

            _currentSlotState = item.State;
            _currentIndexSlot = index;
            _currentOrder = item.Data;

            // Ready slot: tell the interaction system if the order cannot be fulfilled, set up
            // man1, fill the windows and load the customer's car.
            if (_currentSlotState == OrderComponent.EOrderState.Ready)
            {
                if (_currentOrder != null && !_currentOrder.IsFulfillable)
                {
                    Interactions?.InvokeOnOrderMissingTokens();
                }
                if (loaderWorkingMen.LastObjectLoaded != null && man1 != null)
                {
                    ResetWorkerPositions();
                    if (!HideMechanics)
                    {
                        // man1 is enabled only while no order is in servicing, and its idle clip 0
                        // is restored.
                        man1.Enabled = _garageAnimationComponent.OrderInServicing == null;
                        if (man1.GetComponent<AnimationBinderComponent>().CurrentClip != 0)
                        {
                            man1.GetComponent<AnimationBinderComponent>().CurrentClip = 0;
                        }

                        man2.Enabled = false;
                        man3.Enabled = false;
                        if (groundShadow != null)
                        {
                            groundShadow.Enabled = true;
                        }

                    }
                }
                // Moves the selected card to the end of the child list, so it draws above its
                // neighbours.
                _clientCardsContainer.SetChildIndex(item, _clientCardsContainer.NumChildren - 1);
                _clientWindow.SetContent(item.Data);
                _detailWindow.SetContent(item.Data);

                var carToShow = _currentCar = item.Data.Character.Car;
                _carName.Text = carToShow.ShortName.LocString().ToLocalUpper();

                var carReqToken = carToShow.Token;
                var playerLevel = Root.GetBridge<PlayerProfileBridge>().GetPlayerInfos().PlayerLevel;

                var carMake = carToShow.CarMake;
                _carMakeName.Text = $"{carToShow.Year.ToString()} {carMake.NameCaps.LocString()}";
                _carMakeName.Visible = true;
                // Puts the name just under the make line. For example, a TextHeight of 50 gives Y
                // = 35.
                _carName.Y = _carMakeName.TextHeight - 15;

                item.Selected = true;

                _clientWindow.Visible = true;
                _clientWindow.MouseEnabled = true;
                _clientWindow.MouseChildren = true;
                _detailWindow.Visible = true;
                _cooldownWindow.Visible = false;
                if (_menuRoom != null)
                {
                    var carData = item.Data.Character.Car;
                    if (carData != null)
                    {
                        if (loaderCar != null)
                        {
                            // The loading text stays visible until OnCarLoaded hides it for the
                            // matching car.
                            _loadingText.Visible = true;
                            loaderCar.ExternalAsyncTask = AsyncTaskOnCar;
                        }
                        DestroyVfx();
                        if ((_menuRoom.Isvisible || _menuRoom.IsLoading))
                        {
                            // If the loader can reuse a model it has already requested, it does
                            // so, and updateAnimationOfCar is passed along with the request.
                            // Otherwise the light paths are set and the room is asked to load the
                            // model.
                            if (loaderCar != null && !loaderCar.FastReloadIfAlreadyRequested(carData.ModelPath, true, updateAnimationOfCar))
                            {
                                setVfxForCar(carData);
                                _menuRoom.SetObjectToLoad(VisualLoaderDefinitions.AnimatedCarLoader, carData.ModelPath);
                            }
                        }
                        else if (!_menuRoom.Isvisible)
                        {
                            setVfxForCar(carData);
                            _menuRoom.ShowMenuRoom(new Dictionary<string, string>() { { VisualLoaderDefinitions.AnimatedCarLoader, carData.ModelPath } });
                        }

                        var preset = item.Data.Character.OrderPreset;
                        // Any running cutscene is stopped and its saved values are restored before
                        // the new preset's clip and cinematic are chosen.
                        _cinematicManager?.StopCurrentCutScene();
                        if (_cinematicManager != null && _cinematicManager.HasValueToRestore())
                        {
                            _cinematicManager.RestoreValueAfterCutScene();
                        }

                        if (loaderCar != null)
                        {
                            if (preset != null)
                            {
                                if (!string.IsNullOrEmpty(preset.AnimClip))
                                {
                                    loaderCar.AnimClipName = preset.AnimClip;
                                }
                                else
                                {
                                    // Without a preset clip, the clip named in the room's
                                    // configuration for the animated car loader is used.
                                    loaderCar.AnimClipName = _menuRoom.LoaderConfigList.Where(c => c.LoaderName == VisualLoaderDefinitions.AnimatedCarLoader).FirstOrDefault()?.AnimClipName;
                                }

                                if (!string.IsNullOrEmpty(preset.CinematicFile) && _cinematicManager != null)
                                {
                                    // A cutscene is registered once under its file name without
                                    // extension, for example "showcase" for "a/b/showcase.xml",
                                    // then reloaded and played.
                                    string cutsceneName = Path.GetFileNameWithoutExtension(preset.CinematicFile);
                                    if (!_cinematicManager.HasCutSceneToPlay(cutsceneName))
                                    {
                                        _cinematicManager.CutSceneList.Add(new CinematicManager.CutScene(null, cutsceneName, preset.CinematicFile, null));
                                        _cinematicManager.ReloadCutScene(cutsceneName);
                                    }
                                    _cinematicManager.PlayCutscene(cutsceneName, null);
                                }
                            }

                            // Applies the play or freeze rule to the most recent loaded object.
                            updateAnimationOfCar(loaderCar.LoadedObjects.Last());
                        }
                    }
                }
            }
            else
            {
                // Non-Ready slot: the scene shows the servicing car when the mechanics are in the
                // servicing pose, and the waiting mesh otherwise.
                if (_menuRoom != null)
                {
                    if (_menuRoom.Isvisible || _menuRoom.IsLoading)
                    {
                        if (loaderCar != null)
                        {
                            updateWorkingMen();
                            // True when man2 is missing or was not enabled by updateWorkingMen,
                            // meaning the selected slot is not the one being serviced, or
                            // HideMechanics is on.
                            var shouldUpdate = man2 == null || !man2.Enabled;
                            DestroyVfx();
                            if (loaderCar != null)
                            {
                                if (shouldUpdate || _garageAnimationComponent.OrderInServicing == null || _garageAnimationComponent.OrderInServicing.Character == null)
                                {
                                    if (!loaderCar.FastReloadIfAlreadyRequested("3d/Animations/part_order_menu/Parts_order_menu_garage_mesh_waiting.tx", false))
                                    {
                                        // Waiting-mesh and servicing loads run without the
                                        // external task, and the mechanics' ground shadow is
                                        // turned off.
                                        loaderCar.ExternalAsyncTask = null;
                                        _menuRoom.SetObjectToLoad(VisualLoaderDefinitions.AnimatedCarLoader, "3d/Animations/part_order_menu/Parts_order_menu_garage_mesh_waiting.tx");
                                        if (groundShadow != null)
                                        {
                                            groundShadow.Enabled = false;
                                        }
                                    }
                                }
                                else
                                {
                                    // The servicing car becomes _currentCar, so OnCarLoaded will
                                    // accept its model when the load completes.
                                    _currentCar = _garageAnimationComponent.OrderInServicing.Character.Car;
                                    setVfxForCar(_garageAnimationComponent.OrderInServicing.Character.Car);
                                    if (!loaderCar.FastReloadIfAlreadyRequested(_garageAnimationComponent.OrderInServicing.Character.Car.ModelPath, true, updateAnimationOfCar))
                                    {
                                        loaderCar.ExternalAsyncTask = null;
                                        _menuRoom.SetObjectToLoad(VisualLoaderDefinitions.AnimatedCarLoader, _garageAnimationComponent.OrderInServicing.Character.Car.ModelPath);
                                        updateAnimationOfCar(loaderCar.LoadedObjects.Last());
                                    }
                                }
                            }

                            _loadingText.Visible = false;
                            // The servicing decor is hidden for every non-Ready slot.
                            ShowShadowOfDecor(false);
                        }
                    }
                    else
                    {
                        updateWorkingMen();
                        var shouldUpdate = false;
                        if (man2 != null)
                        {
                            shouldUpdate = !man2.Enabled;
                        }
                        // Same choice as above when the room is hidden, except that the room is
                        // shown with the chosen model instead of asking it to load.
                        if (shouldUpdate || _garageAnimationComponent.OrderInServicing == null)
                        {
                            _menuRoom.ShowMenuRoom(new Dictionary<string, string>() { { VisualLoaderDefinitions.AnimatedCarLoader, "3d/Animations/part_order_menu/Parts_order_menu_garage_mesh_waiting.tx" } });
                            ShowShadowOfDecor(false);
                            if (groundShadow != null)
                            {
                                groundShadow.Enabled = false;
                            }
                        }
                        else
                        {
                            _currentCar = _garageAnimationComponent.OrderInServicing.Character.Car;
                            setVfxForCar(_garageAnimationComponent.OrderInServicing.Character.Car);
                            _menuRoom.ShowMenuRoom(new Dictionary<string, string>() { { VisualLoaderDefinitions.AnimatedCarLoader, _garageAnimationComponent.OrderInServicing.Character.Car.ModelPath } });
                            updateAnimationOfCar(loaderCar.LoadedObjects.Last());
                        }
                    }

                }

                item.Selected = true;

                // The cooldown window is filled for the selected non-Ready order and takes the
                // right panel's place.
                _cooldownWindow.SetContent(item.Data, false);

                _clientWindow.Visible = false;
                _clientWindow.MouseEnabled = false;
                _clientWindow.MouseChildren = false;

                _detailWindow.Visible = false;
                _cooldownWindow.Visible = true;
            }

            // Cards are laid out again after every selection, using their current widths and
            // scales.
            AlignCards();
        }

        /// <summary>
        /// The slot being serviced shows its car animation frozen at Time 1. Any other slot plays
        /// the animation from Time 0 at normal speed.
        /// </summary>
        private void updateAnimationOfCar(Components.Graphics.MenuRoom.VisualLoaderComponent.LoadedObject loadedObject)
        {
            if (loadedObject.Loader is AnimatedLoaderComponent loader)
            {
                if (_garageAnimationComponent.OrderInServicing != null && _currentIndexSlot == _garageAnimationComponent.OrderInServicing.Index)
                {
                    loader.TimeScale = 0f;
                    loader.Time = 1f;
                }
                else
                {
                    loader.Time = 0f;
                    loader.TimeScale = 1f;
                }
            }
        }


        /// <summary>
        /// Each spawned light effect is handed back by reference to the VFX manager's reuse call.
        /// Fields that are still null are skipped.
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

        private void AsyncTaskOnCar(VisualLoaderComponent.LoadedObject carLoaded)
        {
            if (!carLoaded.CancellationTokenSource.IsCancellationRequested)
            {
            }
        }

        /// <summary>
        /// The back key closes the cancel popup if it is open, and closes the menu otherwise.
        /// </summary>
        public override void OnBackKeyPress()
        {
            if (_confirmCancelPopupBlocker.Visible)
            {
                HideConfirmOrderCancelPopup();
            }
            else
            {
                MenuStack.Pop();
            }
        }

        /// <summary>
        /// Turns the servicing decor in the background scene on or off. If the background's first
        /// object is not active yet, a one-shot handler applies the value when the background loads
        /// and then removes itself. Otherwise the value is applied at once.
        /// </summary>
        private void ShowShadowOfDecor(bool show)
        {
            VisualLoaderComponent Bkgdloader = _menuRoom.GetLoaderByName(VisualLoaderDefinitions.BackgroundLoader);
            if (Bkgdloader != null)
            {
                if (Bkgdloader.LoadedObjects.FirstOrDefault() != null && Bkgdloader.LoadedObjects.FirstOrDefault().Status != VisualLoaderComponent.LoadedObject.LoadedObjectStatus.Active)
                {
                    EventHandler<VisualLoaderComponent.LoadedObjectEventArgs> OnBackgroundLoaded = null;

                    OnBackgroundLoaded = (object sender, VisualLoaderComponent.LoadedObjectEventArgs e) =>
                    {
                        if (sender is VisualLoaderComponent loader && loader.LastObjectLoaded != null)
                        {
                            var decor = Bkgdloader.LastObjectLoaded.GetChildByName("Parts_order_menu_garage_mesh_servicing", false);
                            if (decor != null)
                            {
                                decor.Enabled = show;
                            }
                        }
                        Bkgdloader.OnGameObjectLoaded -= OnBackgroundLoaded;
                    };

                    Bkgdloader.OnGameObjectLoaded += OnBackgroundLoaded;
                }
                else if (Bkgdloader.LastObjectLoaded != null)
                {
                    var decor = Bkgdloader.LastObjectLoaded.GetChildByName("Parts_order_menu_garage_mesh_servicing", false);
                    if (decor != null)
                    {
                        decor.Enabled = show;
                    }
                }
            }
        }

        /// <summary>
        /// Lays the cards left to right with a gap of 2 between them. For example, cards 200 wide
        /// and unscaled land at 0, 202, 404 and so on.
        /// </summary>
        private void AlignCards()
        {
            var posY = 0f;

            for (var i = 0; i < _garageSlots; ++i)
            {
                var card = _clientCardsContainer.GetChildByName("item_" + i) as ClientCard;
                card.X = posY;

                posY += card.bounds.Width * card.ScaleX + 2;
            }
        }

        /// <summary>
        /// Layout after a resize: the drawer background is redrawn at the new width, the container
        /// is moved to the new bottom edge, and each card is resized to (width - 40) / 9 before the
        /// same left-to-right layout runs.
        /// </summary>
        private void AlignCardsItem()
        {
            var localViewport = LocalViewport;

            _bottomBgList.Graphics.Clear();

            _bottomBgList.Graphics.BeginFill(2240832);
            _bottomBgList.Graphics.DrawRect(0, 0, localViewport.Width, BOTTOM_DRAWER_HEIGHT);
            _bottomBgList.Graphics.EndFill();

            _bottomBgList.X = localViewport.X;
            _bottomBgList.Y = localViewport.Y + localViewport.Height - BOTTOM_DRAWER_HEIGHT;

            _clientCardsContainer.X = localViewport.X;
            _clientCardsContainer.Y = localViewport.Y + localViewport.Height - BOTTOM_DRAWER_HEIGHT;

            var posY = 0f;

            for (var i = 0; i < _garageSlots; ++i)
            {
                var card = (_clientCardsContainer.GetChildByName("item_" + i) as ClientCard);
                var intialCardWidth = (localViewport.Width - 40 ) / 9;
                card.OnResize(intialCardWidth);

                card.X = posY;

                posY += card.bounds.Width * card.ScaleX + 2;
            }
        }

        /// <summary>
        /// Pops the menu, then hides the room if it is still visible, clearing the car loader's
        /// external task first.
        /// </summary>
        private void CloseMenu()
        {
            MenuStack.Pop();
            if (_menuRoom != null && _menuRoom.Isvisible)
            {
                if (loaderCar != null)
                {
                    loaderCar.ExternalAsyncTask = null;
                }
                _menuRoom.HideMenuRoom();
            }
        }

        /// <summary>
        /// Builds a button from two 50×50 copies of the image. The copy tinted at 0.2 serves as
        /// both the over state and the pressed state.
        /// </summary>
        private FancyButton CreateButton(string image)
        {
            var itemSprite = new Sprite();
            var itemSpriteExtra = new BitmapBase(image, false, 50, 50);
            itemSprite.AddChild(itemSpriteExtra);

            var itemSpriteOver = new Sprite();
            var itemSpriteExtraOver = new BitmapBase(image, false, 50, 50);
            Colorize.Tint(itemSpriteExtraOver, 0U, .2f);
            itemSpriteOver.AddChild(itemSpriteExtraOver);

            return new FancyButton(itemSprite.Width, itemSprite.Height, itemSprite, itemSpriteOver, itemSpriteOver, 20);
        }

        /// <summary>
        /// Repeats the Init layout using the current viewport and safe-area insets. The camera
        /// surface is stretched to the full viewport, and the cooldown window stays centred above
        /// the drawer.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            var localViewport = LocalViewport;
            var safeAreaInsets = PlatformInfo.GetSafeAreaInsets();

            _closeButton.X = localViewport.X + localViewport.Width - _closeButton.AnchorBounds.Width;
            _closeButton.Y = localViewport.Y + 25;

            _backButton.Y = localViewport.Y + 10;
            _backButton.X = localViewport.X;

            _detailWindow.X = localViewport.X + localViewport.Width - RIGHT_WINDOW_WIDTH - 25 - safeAreaInsets.Right;
            _detailWindow.Y = localViewport.Y + 25;
            _detailWindow.OnResize(RIGHT_WINDOW_WIDTH, localViewport.Height - BOTTOM_DRAWER_HEIGHT);

            AlignCardsItem();

            _topLeftContainer.X = localViewport.X + _margins + safeAreaInsets.Left;
            _topLeftContainer.Y = localViewport.Y + _margins;

            _cameraController.AnchorBounds = new Rectangle(0,0, localViewport.Width, localViewport.Height);
            _cameraController.X = localViewport.X;
            _cameraController.Y = localViewport.Y;

            _clientWindow.X = localViewport.X;
            _clientWindow.Y = localViewport.Y;
            _clientWindow.OnResize(localViewport.Width - RIGHT_WINDOW_WIDTH, localViewport.Height - BOTTOM_DRAWER_HEIGHT);

            _bgRight.Height = localViewport.Height;
            _bgRight.Width = RIGHT_WINDOW_WIDTH + 350 + safeAreaInsets.Right;
            _bgRight.AnchorBounds = new Rectangle(0f, 0f, RIGHT_WINDOW_WIDTH + 350 + safeAreaInsets.Right, _bgRight.Height);
            _bgRight.X = localViewport.X + localViewport.Width - _bgRight.AnchorBounds.Width;
            _bgRight.Y = localViewport.Y;

            _cooldownWindow.X = localViewport.X + localViewport.Width - RIGHT_WINDOW_WIDTH - 25 - safeAreaInsets.Right;
            _cooldownWindow.Y = localViewport.Y + (localViewport.Height - BOTTOM_DRAWER_HEIGHT) * .5f - 235f;

            _loadingText.X = _detailWindow.X / 2f;
            _loadingText.Y = localViewport.Y + _detailWindow.Width / 2 + 25;
        }

        /// <summary>
        /// Debug: loads the next car in table order.
        /// </summary>
        [Debug("Garage")]
        public static void LoadNextCar()
        {
            LoadCar(1);
        }

        /// <summary>
        /// Debug: loads the previous car in table order.
        /// </summary>
        [Debug("Garage")]
        public static void LoadPreviousCar()
        {
            LoadCar(-1);
        }

        /// <summary>
        /// Debug: loads a car chosen by name from CarList. Unlike LoadCar, it does not check
        /// whether the room is visible or loading.
        /// </summary>
        [Debug("Garage")]
        public static void LoadCarByName([DebugMethodParam("CarList")] string name)
        {
            var GarageMenu = GameApplication.Instance.World.Root.FindComponents<MenuRoomComponent>()
                .Where(c => c.Name == "GarageRoom").FirstOrDefault();
            String modelChosen = Cars.Table.Where(c => c.Name == name).FirstOrDefault().ModelPath;
            GarageMenu.SetObjectToLoad(VisualLoaderDefinitions.AnimatedCarLoader, modelChosen);
        }

        /// <summary>
        /// Steps through the car table by Index, but only while the room is visible and not
        /// loading. The current index comes from the table entry whose model matches the loader's
        /// last request, and the step wraps around. With 10 cars, index 9 stepping +1 goes to 0,
        /// and index 0 stepping -1 goes to 9.
        /// </summary>
        public static void LoadCar(int forward)
        {
            var GarageMenu = GameApplication.Instance.World.Root.FindComponents<MenuRoomComponent>()
                .Where(c => c.Name == "GarageRoom").FirstOrDefault();
            if (GarageMenu.Isvisible && !GarageMenu.IsLoading)
            {
                var oldIndex = Cars.Table.Where(c => c.ModelPath == GarageMenu.GetLoaderByName("AnimatedCarLoader").LastObjectPathRequested).FirstOrDefault().Index;
                var modelChosen = Cars.Table.Where(
                    c => c.Index == ((oldIndex + forward > -1) ?
                                        (oldIndex + forward > Cars.Table.Count - 1) ? 0 : oldIndex + forward
                                     : Cars.Table.Count - 1))
                    .FirstOrDefault().ModelPath;
                GarageMenu.SetObjectToLoad(VisualLoaderDefinitions.AnimatedCarLoader, modelChosen);
            }
        }

        /// <summary>
        /// Name-to-name map used as the "CarList" choice source for LoadCarByName. ToDictionary
        /// throws if two cars share a name.
        /// </summary>
        private static Dictionary<string, object> CarList
        {
            get
            {
                Dictionary<string, object> dic = Cars.Table.ToDictionary(c => c.Name, c => (object)c.Name);
                return dic;
            }
        }
    }
}
