using System.Collections.Generic;
using System;
using UserInterface.Bridges;
using UserInterface.Bridges.Gameplay;
using UserInterface.Bridges.PlayerProfile;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Game.Utils;
using Game.Components.Gameplay;
using Game.Components.Gameplay.Animations;
using Game.Components.Gameplay.MiniGames.Events;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Components.Gameplay.Buildings;
using Ixtarex.Engine;
using Game.Components.Gameplay.Buildings.Events;
using EngineOnline.Engine;
using UserInterface.Widgets;
using Game.UI;
using UserInterface.Controls;
using Game.Social;
using Game.Online;
using Game.Utils.Extensions;
using UserInterface.Components.Firebase;
using Game.Components.Graphics;
using Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Popups.Params;
using UserInterface.Drawing;
using UserInterface.Popups;
using UserInterface.Utilities;
using UserInterface.Menus.HUD.Controls;
using System.Linq;
using Ixtarex.Engine.UI.Animation;
using UserInterface.Assets;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash;
using System.Security.Cryptography;
using Ixtarex.Aspects;

namespace UserInterface.Menus.HUD
{
    internal partial class HUD : TycoonHUDBase, IFastAccess
    {
        private new static Dictionary<FastTokenKey, int> __FastAccessMap;

        public static float topBarHeight { get { return (visitPlayer ? _friendTopBarHeight : _playerTopBarHeight); } }
        public static float margins { get { return 30; } }
        public static float bottomMargins { get { return 24; } }
        private const float _playerTopBarHeight = 120;
        private const float _friendTopBarHeight = 120;
        private const float _currencyButtonWidth = 290;
        private const float _currencyButtonHeight = 90;

        public Ixtarex.Engine.SWFComponent SWFComponent { get { return Game.GameDll.World.GetSWFComponent(); } }
        public Game.Online.GameClientComponent ClientComponent { get { return EngineOnline.Engine.ClientModeExtension.GetClient(Game.GameDll.World) as Game.Online.GameClientComponent; } }

        private CinematicManager _cinematicManager { get { return Game.GameDll.World.EnumerateActiveComponents<CinematicManager>().FirstOrDefault(); } }
        private MenuInteractions Interactions { get { return Root?.GetBridge<MenuInteractions>(); } }

        private Ixtarex.Engine.GameObject selected;
        private GameplayBridge _gameplayBridgeInstance;
        private PlayerProfileBridge _playerBridgeInstance;
        private BuildingEdition mc_buildingEdition;
        private ContainerControl _bottomBar;
        private TopBar _playerTopBar;
        private RectangleSprite _hilightScreen;
        private Tween _hilightScreenAnim;
        private ContainerControl _middleContainer;
        private ContainerControl _playerVisitedTopBar;
        private FancyButton _homeButton;
        private FancyButton _homeFromShowroomButton;
        private FancyButton _shopButton;
        private BitmapBase _shopButtonIco;
        private float _shopButtonIcoScale;
        private Notification _newShopItem;
        private FancyButton _editButton;
        private FancyButton _prodButton;
        private FancyButton _dailyQuestButton;
        private Notification _dailyQuestNotif;
        private ContainerControl _bottomRightContainer;
        private FancyButton _clansButton;
        private Notification _clansNotif;
        private FancyButton _competitionButton;
        private FancyButton _friendsButton;
        private Notification _newFriends;
        private BitmapBase _inviteFriendIcon;
        private BitmapBase _removeFriendIcon;
        private FancyButton _inviteFriendButton;
        private FancyButton _removeFriendButton;
        private TextBase _friendLevel;
        private TextBase _friendName;
        private BitmapBase _friendAvatar;
        private CarrouselDisplay _offerCaroussel;
        private GameSocialComponent _social;
        private Game.GameIapStoreComponent _store;
        private RectangleSprite _blackBg;
        private Sprite _blackBgPPMT;
        private ContainerControl _shortKeysHintContainer;
        private DisplayTextToTexture _empireName;
        private Notification _notificationInbox;

        private Queue<Tuple<Type, object>> _synchMenuQueue = new Queue<Tuple<Type, object>>();
        private DynamicLinks _dynamicLinksHandler = DynamicLinks.Instance;

        private bool IsInCinematic()
        {
            return Stage.World.Root.FindComponents<CinematicComponent>().Any(c => c.IsPlaying);
        }

        private WeakRef<IsoCameraBehavior> _cameraRef = new WeakRef<IsoCameraBehavior>(null);

        public HUD() : base()
        {
            Name = ControlName;
        }

        public override void OnBackKeyPress()
        {
            if (visitPlayer)
            {
                _playerBridgeInstance.LoadOnline();
            }
            else
            {
                if (_cinematicManager.IsPlayingCutscene || IsInCinematic())
                {
                    Root.PromptManager.ShowBackButtonDisabledPrompt();
                }
                else
                {
                    GenericPopupData data = new GenericPopupData();
                    data.buttons.Add(new GenericPopupData.ButtonData() { name = "menu.QUIT".LocString(), img = "Menus/assets/png/" + common.btn_generique_red, callback = ExitApplication, labelSFX = "WarningQuitGamePopupQuitBtn" });
                    data.buttons.Add(new GenericPopupData.ButtonData() { name = "menu.CANCEL".LocString(), img = "Menus/assets/png/" + common.btn_generique, labelSFX = "WarningQuitGamePopupCancelBtn" });
                    PopupData popData = new PopupData(typeof(GenericPopup), data);
                    popData.title = "menu.WARNING_QUIT_GAME_TITLE".LocString();
                    popData.desc = "menu.WARNING_QUIT_GAME_DESC".LocString();
                    Root.PopupManager.ShowPopup(popData);
                }
            }
        }

        private void ExitApplication()
        {
            DeviceEventDispatcherComponent eventDispatcher = Stage.World.GetGlobalComponent<DeviceEventDispatcherComponent>();
            eventDispatcher.ExitApplication(false);
        }

        #region Init

        private bool _hasCheckedLoadedMenuPush = false;
        private bool _isLoading = true;
        public bool ForceHide = false;
        public bool IsGoingToLoad = false;
        protected override void Init()
        {
            PopupLevelUp.PreCacheBitmaps();
            PopupLevelUp.PreCacheAnimations(DisplayObjectUtilities.GetRoot(Stage)?.VfxManager);
            base.Init();

#if UNITY_IOS && !UNITY_EDITOR
            PlatformInfo.SafeAreaInsets safeAreaInsets = PlatformInfo.SafeArea;
#else
            PlatformInfo.SafeAreaInsets safeAreaInsets = new PlatformInfo.SafeAreaInsets(0, 0, 0, 0);
#endif
            _gameplayBridgeInstance = Root.GetBridge<GameplayBridge>();
            _playerBridgeInstance = Root.GetBridge<PlayerProfileBridge>();

            Rectangle viewBounds = Parent.GlobalToLocal(Stage.GlobalViewport);

            _blackBg = new RectangleSprite(LocalViewport, Color32.FromARGB(0xFF152E43), Color32.FromARGB(0xFF152E43), 1, -1, -1);
            _blackBg.AnchorReference = AnchorReference.Viewport;
            _blackBg.VAnchor = VerticalAnchor.CENTER;
            _blackBg.HAnchor = HorizontalAnchor.CENTER;
            _blackBg.Name = "HUDBlackBg";
            _blackBg.Alpha = .8f;
            AddChild(_blackBg);

            _blackBgPPMT = Draw.DrawRectangle(viewBounds, 0x152E43, null);
            _blackBgPPMT.Alpha = .8f;
            Root.LayerTutorial.AddChild(_blackBgPPMT);
            _blackBgPPMT.Visible = false;

            CreatePlayerTopBar(viewBounds.Width, _playerTopBarHeight);
            CreateBottomBar(viewBounds.Width, 100);
            CreateVisitedPlayerTopBar(viewBounds.Width, _playerTopBarHeight);

            _middleContainer = new ContainerControl();
            _middleContainer.AnchorBounds = new Rectangle(0, 0, viewBounds.Width - safeAreaInsets.Left, viewBounds.Height - _playerTopBar.AnchorBounds.Height - _bottomBar.AnchorBounds.Height);
            _middleContainer.Y = _playerTopBar.Y + _playerTopBar.AnchorBounds.Height;
            _middleContainer.VAnchor = VerticalAnchor.CENTER;
            _middleContainer.HAnchor = HorizontalAnchor.CENTER;
            _middleContainer.Padding = new Borders(_playerTopBar.AnchorBounds.Height, 0, _bottomBar.AnchorBounds.Height, safeAreaInsets.Left);
            AddChild(_middleContainer);

            _surveyButton.onClick += ShowFeedbackPopup;

            _notificationInbox = new Notification(45);
            _notificationInbox.X = _surveyButton.Width - _notificationInbox.Width * 0.5f - 10 - 35;
            _notificationInbox.Y = -_notificationInbox.Height * 0.5f + 10 + 27.5f;
            _surveyButton.AddChild(_notificationInbox);

            float topOffset = 5;

            _settingsButton.onClick += ShowSettingsMenu;

            var bottomRightHolder = new ContainerControl();
            bottomRightHolder.AnchorBounds = new Rectangle(0, 0, viewBounds.Width, viewBounds.Height - _playerTopBar.AnchorBounds.Height - _bottomBar.AnchorBounds.Height);
            bottomRightHolder.Y = _playerTopBar.Y + _playerTopBar.AnchorBounds.Height;
            bottomRightHolder.VAnchor = VerticalAnchor.TOP;
            bottomRightHolder.HAnchor = HorizontalAnchor.RIGHT;
            bottomRightHolder.Padding = new Borders(_playerTopBar.AnchorBounds.Height, 0, _bottomBar.AnchorBounds.Height, 0);
            AddChild(bottomRightHolder);

            int rightMargin = Math.Max(safeAreaInsets.Right, 40);

#if !UNITY_IOS || UNITY_EDITOR
            _dailyQuestButton.Y = topOffset;
            _dailyQuestButton.X = -(_bottomRightContainer.Width - _dailyQuestButton.Width) * 0.5f;
#endif

            _offerCaroussel = new CarrouselDisplay();
            _offerCaroussel.AnchorBounds = new Rectangle(0, 0, 240, 312);
            _offerCaroussel.AnchorReference = AnchorReference.Parent;
            _offerCaroussel.VAnchor = VerticalAnchor.TOP;
            _offerCaroussel.HAnchor = HorizontalAnchor.RIGHT;
            _offerCaroussel.Padding = new Borders(
                256,
                rightMargin,
                0,
                0
            );
            bottomRightHolder.AddChild(_offerCaroussel);

#if !UNITY_IOS || UNITY_EDITOR
            _dailyQuestNotif = new Notification(48);
            _dailyQuestNotif.X = _dailyQuestButton.Width - _dailyQuestNotif.Width * 0.5f - 10;
            _dailyQuestNotif.Y = -_dailyQuestNotif.Height * 0.5f + 10;
            _dailyQuestButton.AddChild(_dailyQuestNotif);
#endif

            _empireName = new Drawing.DisplayTextToTexture(null, new Vector2(512, 512), 72, "rajdhani_semibold", "");
            InitLayout();

            RefreshInventoryLabels();
            CameraComponent camera = Stage.World.Root.FindComponent<CameraComponent>(MenuUtils.MainCameraPath);
            _cameraRef.Target = camera != null ? camera.GameObject.FindComponent<IsoCameraBehavior>() : null;
        }

        private void OnStageResize(object sender, EventArgs e)
        {
            PlatformInfo.SafeAreaInsets safeAreaInsets = PlatformInfo.SafeArea;
            int rightMargin = Math.Max(safeAreaInsets.Right, 40);
            _offerCaroussel.Padding = new Borders(256, rightMargin, 0, 0);
        }

        protected override void Destroy()
        {
            _empireName.Clear();
        }

        #endregion

        #region Create Bars

        private void CreateVisitedPlayerTopBar(float width, float height)
        {
#if UNITY_IOS && !UNITY_EDITOR
            PlatformInfo.SafeAreaInsets safeAreaInsets = PlatformInfo.SafeArea;
#else
            PlatformInfo.SafeAreaInsets safeAreaInsets = new PlatformInfo.SafeAreaInsets(0, 0, 0, 0);
#endif

            _playerVisitedTopBar = new ContainerControl();
            _playerVisitedTopBar.AnchorBounds = new Rectangle(0, 0, width - safeAreaInsets.Left, height);
            _playerVisitedTopBar.VAnchor = VerticalAnchor.TOP;
            _playerVisitedTopBar.HAnchor = HorizontalAnchor.CENTER;
            _playerVisitedTopBar.Padding = new Borders(0, 0, 0, safeAreaInsets.Left);

            Root.LayerFreemiumBar.AddChild(_playerVisitedTopBar);
            NineSliceSprite bg = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.Hud.bg_currency_keys, 450, _playerTopBarHeight - 40, 0, 20, 0, 25);
            bg.AnchorReference = AnchorReference.Parent;
            bg.VAnchor = VerticalAnchor.TOP;
            bg.HAnchor = HorizontalAnchor.LEFT;
            bg.Padding = new Borders(22, 0, 0, 178);
            bg.Name = "mc_bg";
            _playerVisitedTopBar.AddChild(bg);

            _friendName = new TextBase();
            _friendName.Name = "_friendName";
            _friendName.Width = bg.Width - 25;
            _friendName.Height = bg.Height;
            _friendName.FontName = "rajdhani_semibold";
            _friendName.Align = TextFormatAlign.LEFT;
            _friendName.VAlign = TextFormatVAlign.MIDDLE;
            _friendName.TextColor = 0xB7F0FF;
            _friendName.X = bg.X + 25;
            _friendName.Y = bg.Y;
            _friendName.Text = "My Friend Name".ToLocalUpper();
            _friendName.FontSize = 50;
            _playerVisitedTopBar.AddChild(_friendName);

            _friendAvatar = new BitmapBase();
            _friendAvatar.Name = "_friendAvatar";
            _friendAvatar.Img = friends.img_friend_generic;
            _friendAvatar.Height = 100;
            _friendAvatar.ScaleX = _friendAvatar.ScaleY;
            _friendAvatar.Center();
            _friendAvatar.AnchorReference = AnchorReference.Parent;
            _friendAvatar.VAnchor = VerticalAnchor.TOP;
            _friendAvatar.HAnchor = HorizontalAnchor.LEFT;
            _friendAvatar.Padding = new Borders(0, 0, 15, 30);
            _playerVisitedTopBar.AddChild(_friendAvatar);

            BitmapBase smallLevelIcon = new BitmapBase(UserInterface.Assets.Hud.icn_lvl, false, 50, 50);
            smallLevelIcon.ScaleX = smallLevelIcon.ScaleY = 0.82f;
            smallLevelIcon.Center();
            smallLevelIcon.AnchorReference = AnchorReference.Parent;
            smallLevelIcon.VAnchor = VerticalAnchor.TOP;
            smallLevelIcon.HAnchor = HorizontalAnchor.LEFT;
            smallLevelIcon.Padding = new Borders(15, 0, 0, 103.5f);
            _playerVisitedTopBar.AddChild(smallLevelIcon);

            _friendLevel = new TextBase();
            _friendLevel.Name = "_friendLevel";
            _friendLevel.Width = smallLevelIcon.Width;
            _friendLevel.Height = smallLevelIcon.Height;
            _friendLevel.FontName = "rajdhani_semibold";
            _friendLevel.Align = TextFormatAlign.CENTER;
            _friendLevel.VAlign = TextFormatVAlign.MIDDLE;
            _friendLevel.TextColor = 0xFFFFFF;
            _friendLevel.X = 102;
            _friendLevel.Y = 17;
            _friendLevel.Text = "99";
            _friendLevel.FontSize = 70;
            _playerVisitedTopBar.AddChild(_friendLevel);
        }
        #endregion

        #region Highlight

        public void RemoveCurrencyHighlight()
        {
            _hilightScreenAnim = Tween.To(_hilightScreen, 750, new TweenProperties(new { Alpha = 0f }, 0, Circular.EaseOut) { OnComplete = OnHilightScreenFadeOutComplete }, null);
        }

        private void OnHilightScreenFadeOutComplete(object sender)
        {
            _hilightScreen.Visible = false;
        }

        public void HighligthCurrency(HighligthCurreny currenHighligth)
        {
            _hilightScreen.Alpha = 0.85f;
            _hilightScreen.Visible = true;
            CurrencyButton button = null;
            switch (currenHighligth)
            {
                case HighligthCurreny.Soft:
                    button = _coinButton;
                    break;
                case HighligthCurreny.Hard:
                    button = _gemsButton;
                    break;
                case HighligthCurreny.Keys:
                    button = _keysButton;
                    break;
            }
            if (button != null)
            {
                DisplayObjectContainer parent = button.Parent;
                parent.AddChild(button);
                parent.AddChild(_hilightScreen);
                int index = parent.GetChildIndex(_hilightScreen);
                parent.AddChildAt(_hilightScreen, index == 0 ? 0 : index - 1);
            }
        }

        public void HighligthScreen()
        {
            _hilightScreen.Alpha = 0.85f;
            _hilightScreen.Visible = true;
            _playerTopBar.AddChildAt(_hilightScreen, 0);
        }
        #endregion

        #region Actual Buttons
        public FancyButton DailyQuestButton { get { return _dailyQuestButton; } }
        public FancyButton ClansButton { get { return _clansButton; } }

        public CurrencyButton CoinButton { get { return _coinButton; } }
        public CurrencyButton GemsButton { get { return _gemsButton; } }
        public CurrencyButton KeysButton { get { return _keysButton; } }

        private CurrencyButton _coinButton { get { return _playerTopBar.CoinBox; } }
        private CurrencyButton _gemsButton { get { return _playerTopBar.CashBox; } }
        private CurrencyButton _keysButton { get { return _playerTopBar.KeyBox; } }
        private XpGaugeBtn _xpButton { get { return _playerTopBar.XpBar; } }
        private FancyButtonAnimated _surveyButton { get { return _playerTopBar.NewsButton; } }
        private FancyButtonAnimated _settingsButton { get { return _playerTopBar.SettingsButton; } }
        #endregion

        #region Accessors

        public bool IsUpdateFrozen = false;

        private EventManagerComponent _eventManager { get { return EventManagerComponent.SafeLoader.Client; } }
        private IsoCameraBehavior _camera { get { return _cameraRef.Target; } }
        private EventComponent _currentEvent { get { return EventManagerComponent.SafeLoader.Client?.ActiveEvent; } }

        private List<NotificationBubble> _bubbles = new List<NotificationBubble>();
        private List<VisualStateOwnerComponent> _tutorialHighlight = new List<VisualStateOwnerComponent>();
        #endregion
    }
}
