/*
 * Builds and runs the career screen where the player picks a car before entering a race. The view
 * sits on the car detail view stack. Init runs when the view is added to the stage and builds
 * every control. OnPush runs on each push: it filters the player's cars for the current race,
 * sorts them by descending power rating and hands them to SetContent, which fills a virtualised
 * scrolling list and selects the first car. OnPush uses controls that Init creates, so Init must
 * run first. Tapping a list item updates _racingConfig.carId and the left-hand detail panel. The
 * start button runs this chain: a PR check, an optional warning popup, a key-payment animation,
 * StartRace, a purchase callback and finally an async race launch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components;
using Game.Components.Gameplay.MiniGames;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Graphics.MenuRoom;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Data.Extensions;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.VSS;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.CarCenter.Customization;
using UserInterface.Menus.CarCenter.CarUpgrade;
using UserInterface.Menus.CarCenter.Utils;
using UserInterface.Menus.HUD;
using UserInterface.Menus.HUD.Controls;
using UserInterface.Menus.Racing;
using UserInterface.Popups;
using UserInterface.Popups.PRWarning;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.CareerMenu
{
    /// <summary>
    /// Screen pushed onto CarDetailViewStack; from here it pushes the camera orbit, customization
    /// and upgrade views onto the same stack, and the back button pops it.
    /// </summary>
    class CareerCarSelectionView : CarDetailView
    {
        /// <summary>
        /// Full-screen rectangle that is the first child added, so it sits beneath the other
        /// controls; its TouchTap opens the orbit camera view.
        /// </summary>
        private RectangleSprite _blocker;
        private BitmapBase _bg;

        /// <summary>
        /// Subtracted from the view height, together with _listHeight, to size the left panel; also
        /// used as the header height.
        /// </summary>
        private float _headerHeight = 84f;
        private const float _leftPanelWidth = 800f;
        private const float _rightPanelWidth = 510f;
        /// <summary>
        /// Shared height of the bottom car list strip and the right panel, both of which are placed
        /// against the bottom edge.
        /// </summary>
        private const float _listHeight = 265f;
        private ContainerControl _headerContainer;
        private ContainerControl _rightPanelContainer;
        private ContainerControl _listContainer;

        private Tween _buttonGlowAnim;
        private RecommendedPrBox _prBox;
        private NineSliceSprite _buttonGlow;
        private ScrollingList _carsScrollList;

        private const float _buttonCloseWidth = 130f;

        private const float _buttonCloseHeight = 93f;

        /// <summary>
        /// Full car list given to SetContent, already sorted by OnPush; OnCarChanged looks cars up
        /// in it by Id.
        /// </summary>
        private List<PlayerProgressionComponent.ICarInfo> _cars = new List<PlayerProgressionComponent.ICarInfo>();
        /// <summary>
        /// Copy of _cars that the scrolling list indexes into: ItemIndex in the list's ItemData and
        /// ItemTap events is an index into this list.
        /// </summary>
        private List<PlayerProgressionComponent.ICarInfo> _currentCarList = new List<PlayerProgressionComponent.ICarInfo>();
        private RacingProgression _racingProgression;
        /// <summary>
        /// Carries the race to launch: carId is rewritten on every selection, and StartRace reads
        /// chapterId and raceIndex from it before LaunchRaceAsync receives the whole config.
        /// </summary>
        private RacingProgression.RacingConfig _racingConfig;
        /// <summary>
        /// Race's recommended power rating. It is compared with each car's rating to colour the PR
        /// box and to decide whether the warning popup appears.
        /// </summary>
        private int _prRecommendedValue;
        private CarClassTabsContainer _tabsContainer;
        /// <summary>
        /// Raised with the racing progression's CarInfo for the car the player tapped.
        /// </summary>
        public Action<PlayerProgressionComponent.CarInfo> OnSelectCar;
        public MenuInteractions _interactions;
        private FancyButton _startRaceBtn;
        private BitmapBase _startRaceKeyIco;
        /// <summary>
        /// Icon scale measured when the button is built, restored by StartRace after the payment
        /// animation has shrunk the icon.
        /// </summary>
        private float _startRaceKeyIcoScale;
        private Tween _startRaceKeyIcoAnim;
        /// <summary>
        /// Delayed StartRace call from the key animation; OnPop stops it so a race is not started
        /// after the view has left the stack.
        /// </summary>
        private Tween _startRaceDelay;
        private CarClass _currentClass;

        /// <summary>
        /// Captured once in Init; its left inset shifts the stats panel away from screen cutouts.
        /// </summary>
        private PlatformInfo.SafeAreaInsets _safeAreaInsets;

        #region right_panel
        private ContainerControl _leftPanel;
        private ContainerControl _leftPanelHeader;
        private ContainerControl _prContainer;
        private TextBase _carMake;
        private TextBase _carName;
        private BitmapBase _classImage;
        private FancyButton _upgradeButton;
        private FancyButton _customizationButton;
        private CarStarDisplay _starDisplay;
        private TextBase _prValue;
        private CarUpgradeStatsPanel _carUpgradeStatsPanel;
        #endregion

        public FancyButton BackButton { get; private set; }
        private CareerCarSelectionViewArgs _data;
        /// <summary>
        /// Car shown in the left panel; SetSelectedData writes it and OnCarChanged replaces it with
        /// the updated info.
        /// </summary>
        public PlayerProgressionComponent.ICarInfo CurrentCar;
        private PopupManager _popupManager;
        private CurrencyButton _keysButton;

        /// <summary>
        /// Building is deferred to AddedToStage because Init reads the stage viewport and root
        /// bridges; Destroy detaches everything on removal.
        /// </summary>
        public CareerCarSelectionView()
        {
            RemovedFromStage += Destroy;
            AddedToStage += Init;
        }

        /// <summary>
        /// args[0] must be a CareerCarSelectionViewArgs; its race, campaign, racing progression,
        /// config and recommended PR drive the rest of the screen.
        /// </summary>
        public override void OnPush(ViewsStackActionArgs<CarDetailView> actionArgs, params object[] args)
        {
            base.OnPush(actionArgs, args);
            var playerProgression = GameDll.World.GetPlayerProgression();
            _data = args[0] as CareerCarSelectionViewArgs;
            List<PlayerProgressionComponent.ICarInfo> list;
            // The race state list is indexed by the current race's Index. An empty list yields no
            // RaceProg, and so does a loader that is not found.
            var raceState = Stage.World.Root.FindComponent<MenuCareerLoader>()?.RaceStates;
            RacingProgression.RaceProg raceProg = null;
            if (raceState != null)
            {
                raceProg = raceState.Count != 0 ? raceState[_data.currentRace.Index].RaceProg : null;
            }
            // When the race ignores its requirements once completed and the player already holds
            // gold on it, every unlocked car shown in the car center qualifies; otherwise only
            // cars passing IsValidForCar for this race and campaign are listed.
            if (raceProg != null && (_data.currentRace.IgnoreRequirementIfCompleted == true && raceProg.HasGold))
            {
                // Descending order puts the strongest car first, for example ratings 620, 540,
                // 480; SetContent then selects index 0.
                list = playerProgression.CarInfos.Where(c => c.IsUnlocked && c.Data.ShowInCarCenter).OrderByDescending(c => c.Stats.ToPowerRating()).ToList();
            }
            else
            {
                list = playerProgression.CarInfos.Where(c => _data.currentRace.IsValidForCar(c.Data, _data.currentCampaign, _data.racingProgression))
                .OrderByDescending(c => c.Stats.ToPowerRating()).ToList();
            }


            // SetContent reads element 0 of the list, so an empty list makes ElementAt throw
            // ArgumentOutOfRangeException.
            SetContent(list, _data.racingProgression, _data.racingConfig, _data.currentRace.PlayerCarPPRecommended);
            // Keeps the panel and list item in sync when the shown car changes elsewhere, for
            // example after an upgrade; the handler is removed in Destroy.
            GameDll.World.GetPlayerProgression().OnCarInfoStateChanged += OnCarChanged;
            // Key count is re-read from the profile bridge on every push, not only when the view
            // is built.
            _keysButton.CurrencyValue = Stage.GetRoot().GetBridge<PlayerProfileBridge>().GetCurrencyValue(Constants.CURRENCYID_KEYS);
        }

        void OnCarChanged(PlayerProgressionComponent.ICarInfo carInfo)
        {
            // Only changes to the car currently shown are handled; changes to other cars are left
            // for the list to pick up when items are refilled.
            if (CurrentCar.Data.Id == carInfo.Data.Id)
            {
                CurrentCar = carInfo;
                // Position is searched in _cars by Id, because the incoming carInfo may be a
                // different object from the stored one.
                var carIndex = _cars.IndexOf(_cars.Where(c => c.Data.Id == CurrentCar.Data.Id).FirstOrDefault());
                SetSelectedData(CurrentCar);
                // GetItemByDataIndex works on displayed items, so the item is only refreshed when
                // it is on screen.
                var item = _carsScrollList.GetItemByDataIndex(carIndex) as CareerCarSelectionItemView;
                if (item != null)
                {
                    item.SetContent(CurrentCar, _prRecommendedValue);
                    item.Selected = true;
                }
                // The changed car may have a new rating, so the box colours are computed again.
                RefreshPr();
            }
        }

        /// <summary>
        /// Uses the same rule as SetContent and OnCarSelected: one colour pair when the recommended
        /// PR exceeds the car's unrounded float rating, and another pair when the car meets it.
        /// </summary>
        void RefreshPr()
        {
            if ((float)_prRecommendedValue > CurrentCar.Stats.ToPowerRating())
            {
                _prBox.SetBgColor((uint)15609168);
                _prBox.SetLabelColor((uint)16777215);
            }
            else
            {
                _prBox.SetBgColor((uint)10411776);
                _prBox.SetLabelColor((uint)0);
            }
        }

        /// <summary>
        /// Stopping the pending delayed call is required; otherwise StartRace would run two seconds
        /// after leaving. _data is dropped because OnPush supplies a new set each time.
        /// </summary>
        public override void OnPop(ViewsStackActionArgs<CarDetailView> actionArgs)
        {
            base.OnPop(actionArgs);
            _startRaceDelay?.Stop();
            _data = null;
        }

        /// <summary>
        /// Reverses the subscriptions made in Init, CreateRightPanel, CreateList and OnPush, so
        /// long-lived objects such as the popup manager, the player progression and the stage stop
        /// calling into a removed view.
        /// </summary>
        private void Destroy(object sender, EventArgs e)
        {
            _popupManager.OnPopupPostShown -= OnPopupShow;
            RemovedFromStage -= Destroy;
            #region right_panel
            _startRaceBtn.onClick -= OnStartRaceBtnClicked;
            #endregion
            #region list_container
            _blocker.TouchTap -= OnTapBlocker;
            _carsScrollList.ItemData -= OnCarSet;
            _carsScrollList.ItemTap -= OnCarSelected;
            #endregion

            GameDll.World.GetProfileComponent<PlayerProgressionComponent>().OnCarInfoStateChanged -= OnCarChanged;

            // Matches the RegisterControl call for the start button in CreateRightPanel.
            _interactions.ClearRegisteredControl(MenusTypes.RaceCarSelectionStartRaceButton);
            Stage.StageResized -= OnResize;

        }


        /// <summary>
        /// Build order matters: _interactions must be set before CreateRightPanel registers the
        /// start button, _bg must exist before CreateRightPanel reads its scale, and CreateList
        /// must run before the buttons are placed relative to _listContainer.Y.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            _interactions = Stage.GetRoot()?.GetBridge<MenuInteractions>();

            var viewport = this.LocalViewport;
            _safeAreaInsets = PlatformInfo.SafeArea;

            AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height);

            #region Blocker
            _blocker = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black);
            _blocker.Alpha = .0001f;
            _blocker.TouchTap += OnTapBlocker;
            AddChild(_blocker);
            #endregion Blocker

            //BG
            _bg = new BitmapBase();
            _bg.Name = "_bg";
            _bg.Img = "Menus/assets/png/" + car_select.carSelect_bg;
            // The background is stretched to the view width, scaled uniformly and bottom-aligned.
            // For a 1920x1080 view and a 1024x512 image, the scale is 1.875, the height is 960 and
            // Y is 120.
            _bg.Width = this.AnchorBounds.Width;
            _bg.ScaleY = _bg.ScaleX;
            _bg.Y = this.AnchorBounds.Height - _bg.Height;
            AddChild(_bg);

            //Create List
            CreateList();
            CreateRightPanel();
            #region LeftPanel

            CreateLeftPanel();

            #endregion
            #region UpgradeButton

            _upgradeButton = MenuUtils.CreateCarDetailButton("menu.UPGRADE_CAPS", "./Menus/assets/png/common/upgrade_arrow.png");
            _upgradeButton.Name = "_upgradeButton";
            _upgradeButton.Visible = true;

            _upgradeButton.TouchTap += OnUpgradeButton;

            this.AddChild(_upgradeButton);

            // The upgrade button sits 35 above the list's top edge and 30 in from the right; the
            // customization button sits 5 to the left of it at the same height.
            _upgradeButton.Y = _listContainer.Y - _upgradeButton.AnchorBounds.Height - 35f;
            _upgradeButton.X = this.AnchorBounds.Width - _upgradeButton.AnchorBounds.Width - 30f;
            #endregion UpgradeButton
            #region CustomizeButton
            _customizationButton = MenuUtils.CreateCarDetailButton("menu.CUSTOMIZE_BUTTON", "Menus/assets/png/" + collection.btn_icon_customization);
            _customizationButton.Name = "_customizationButton";
            _customizationButton.TouchTap += OnCustomizationButton;
            this.AddChild(_customizationButton);
            _customizationButton.X = _upgradeButton.X - _customizationButton.AnchorBounds.Width - 5;
            _customizationButton.Y = _listContainer.Y - _customizationButton.AnchorBounds.Height - 35f;
            #endregion
            #region BackButton

            // Popping is handled in OnBackButton; the button is hidden while an
            // insufficient-resources popup is open.
            BackButton = MenuUtils.CreateBitmapButton(_buttonCloseWidth, _buttonCloseHeight, "Menus/assets/png/" + common.btn_back, null, null);
            BackButton.Name = "_backButton";
            BackButton.Y = 15;
            this.AddChild(BackButton);
            BackButton.TouchTap += OnBackButton;
            #endregion

            #region popup_manager
            _popupManager = Stage.GetRoot().PopupManager;
            // Lets the view hide its keys and back buttons while certain popups are shown.
            _popupManager.OnPopupPostShown += OnPopupShow;
            #endregion
            #region keys_button

            // Anchored to the parent's top-right corner; the padding sets its offset from that
            // corner.
            _keysButton = new CurrencyButton(290, 90, Constants.CURRENCYID_KEYS);
            _keysButton.Name = "btn_keys";
            _keysButton.AnchorReference = AnchorReference.Parent;
            _keysButton.HAnchor = HorizontalAnchor.Right;
            _keysButton.VAnchor = VerticalAnchor.Top;
            _keysButton.Padding = new Borders(25, 655, 0, 0);
            AddChild(_keysButton);

            #endregion
            // Removed again in Destroy.
            this.Stage.StageResized += OnResize;
        }

        /// <summary>
        /// Listeners for window resize
        /// </summary>
        private void OnResize(object sender, EventArgs e)
        {
            var viewport = this.LocalViewport;
            this.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // The list strip always spans the view width minus 255. On a 1920-wide view that is
            // 1665.
            this._listContainer.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width - 255f, _listHeight);
            var sp = new RectangleSprite(new Rectangle(0, 0, this._listContainer.AnchorBounds.Width, this._listContainer.AnchorBounds.Height), Color32.Black, Color32.Black);
            sp.Width = this._listContainer.AnchorBounds.Width;
            sp.Height = this._listContainer.AnchorBounds.Height;
            this._blocker.Width = viewport.Width;
            this._blocker.Height = viewport.Height;
            this._bg.Width = this.AnchorBounds.Width;
            _bg.ScaleY = _bg.ScaleX;
            _bg.Y = this.AnchorBounds.Height - _bg.Height;
            _upgradeButton.Y = _listContainer.Y - _upgradeButton.AnchorBounds.Height - 35f;
            _upgradeButton.X = this.AnchorBounds.Width - _upgradeButton.AnchorBounds.Width - 30f;
            _customizationButton.X = _upgradeButton.X - _customizationButton.AnchorBounds.Width - 5;
            _customizationButton.Y = _listContainer.Y - _customizationButton.AnchorBounds.Height - 35;

            this._rightPanelContainer.AnchorBounds = new Rectangle(0, 0, _rightPanelWidth, _listHeight);
            // Right panel is pinned to the bottom-right corner: X = width - 510, Y = height - 265.
            this._rightPanelContainer.X = this.AnchorBounds.Width - this._rightPanelContainer.AnchorBounds.Width;
            this._rightPanelContainer.Y = this.AnchorBounds.Height - this._rightPanelContainer.AnchorBounds.Height;
            this._buttonGlow.X = (this._rightPanelContainer.AnchorBounds.Width - this._buttonGlow.Width) / 2;
            this._buttonGlow.Y = this._rightPanelContainer.AnchorBounds.Height - _buttonGlow.Height * 0.85f;

            // Start button is centred inside the glow sprite on both axes.
            this._startRaceBtn.X = _buttonGlow.X + (_buttonGlow.Width - _startRaceBtn.AnchorBounds.Width) / 2;
            this._startRaceBtn.Y = _buttonGlow.Y + (_buttonGlow.Height - _startRaceBtn.AnchorBounds.Height) / 2;
        }

        private void OnTapBlocker(object sender, TouchEventArgs touchEvent)
        {
            // The orbit behaviour comes from the customization arguments supplied on push, so this
            // works only while _data is set.
            CameraOrbitViewArgs cameraOrbitArgs = new CameraOrbitViewArgs();
            cameraOrbitArgs.orbitCameraBehavior = _data.customizationArg.orbitCamera;
            CarDetailViewStack.Push(typeof(CameraOrbitView), cameraOrbitArgs);
        }

        private void OnPopupShow(PopupData data)
        {
            // Only the insufficient-resources popup hides the keys and back buttons; OnPopupClose
            // shows them again when that popup closes.
            if (data.Type == typeof(InsufficientResourcesPopup))
            {
                _keysButton.Visible = false;
                _popupManager.CurrentOverlayPopup.PopupClose += OnPopupClose;
                BackButton.Visible = false;
            }
        }

        private void OnPopupClose(PopupBase popup)
        {
            _keysButton.Visible = true;
            BackButton.Visible = true;
        }
        private void OnBackButton(object sender, TouchEventArgs touchEvent)
        {
            // Returns to whatever view lies below this one on the car detail stack.
            CarDetailViewStack.Pop();
        }

        private void OnCustomizationButton(object sender, TouchEventArgs touchEvent)
        {
            // Reuses the customization arguments from the push data unchanged.
            CarDetailViewStack.Push(typeof(CarCustomizationRootView), _data.customizationArg);
            
        }

        /// <summary>
        /// The sender and event arguments are ignored, which lets OnCurrentPopupClose call this
        /// with nulls to open the upgrade view for CurrentCar.
        /// </summary>
        private void OnUpgradeButton(object sender, TouchEventArgs touchEvent)
        {
            CarUpgradeViewArgs upgradeViewArgs = new CarUpgradeViewArgs();
            upgradeViewArgs.CarID = this.CurrentCar.Data.Id;
            upgradeViewArgs.CarInfo = this.CurrentCar;
            upgradeViewArgs.CustomizationArg = _data.customizationArg;
            CarDetailViewStack.Push(typeof(CarUpgradeView), upgradeViewArgs);
        }

        #region left
        /// <summary>
        /// Builds the make and name texts, star rating, PR readout, class badge and stats panel;
        /// the "90 000 PR" texts are placeholders that SetSelectedData overwrites.
        /// </summary>
        private void CreateLeftPanel()
        {
            this._leftPanel = new ContainerControl();
            // Panel height is whatever remains above the header and list, for example 1080 - 84 -
            // 265 = 731.
            this._leftPanel.AnchorBounds = new Rectangle(0, 0, _leftPanelWidth, this.AnchorBounds.Height - _headerHeight - _listHeight);
            this.AddChild(_leftPanel);

            this._leftPanelHeader = new ContainerControl();
            this._leftPanelHeader.Y = 115;
            this._leftPanelHeader.AnchorBounds = new Rectangle(0, 0, this._leftPanel.AnchorBounds.Width, 200);
            this._leftPanel.AddChild(this._leftPanelHeader);
            #region Car_Make
            _carMake = new TextBase();
            _carMake.Name = "carMake";
            _carMake.FontSize = 45;
            _carMake.Width = this._leftPanelHeader.AnchorBounds.Width;
            _carMake.Height = 50;
            _carMake.AntiSpillType = AntiSpillType.None;
            _carMake.FontName = "Raleway_SemiBoldItalic";
            _carMake.TextColor = 0xffffff;
            _carMake.Align = TextFormatAlign.Left;
            _carMake.VAlign = TextFormatVAlign.Bottom;
            _carMake.MouseEnabled = false;
            _carMake.Text = "90 000 PR";
            _carMake.Multiline = false;
            _carMake.X = 115;
            this._leftPanelHeader.AddChild(_carMake);
            #endregion
            #region Car_Name
            _carName = new TextBase();
            _carName.Name = "carName";
            _carName.FontSize = 50;
            _carName.Width = this._leftPanelHeader.AnchorBounds.Width;
            _carName.Height = 55;
            _carName.AntiSpillType = AntiSpillType.None;
            _carName.FontName = "Raleway_SemiBoldItalic";
            _carName.TextColor = 0xffffff;
            _carName.Align = TextFormatAlign.Left;
            _carName.VAlign = TextFormatVAlign.Bottom;
            _carName.MouseEnabled = false;
            _carName.Text = "90 000 PR";
            _carName.Multiline = false;
            _carName.X = 105;
            // Name line starts just under the rendered make text, overlapping it by 5.
            _carName.Y = _carMake.TextHeight - 5;
            this._leftPanelHeader.AddChild(_carName);

            #endregion
            #region starDisplay
            _starDisplay = new CarStarDisplay(360, 36);
            // Initial right-aligned spot only; SetSelectedData moves the stars to 30 past the end
            // of the make text.
            _starDisplay.X = _leftPanelHeader.AnchorBounds.Width - _starDisplay.AnchorBounds.Width;
            _starDisplay.Y = 5;
            this._leftPanelHeader.AddChild(_starDisplay);

            #endregion
            #region PR_CONTAINER



            _prContainer = new ContainerControl();
            _prContainer.AnchorBounds = new Rectangle(0, 0, 460, 75);
            _prContainer.X = 85;
            // PR box rests on the bottom of the 200-high header: Y = 200 - 75 = 125.
            _prContainer.Y = _leftPanelHeader.AnchorBounds.Height - _prContainer.AnchorBounds.Height;
            this._leftPanelHeader.AddChild(_prContainer);
            SkewedMask prBg = new SkewedMask(460, 75, 11);
            prBg.Alpha = .5f;
            _prContainer.AddChild(prBg);

            _prValue = new TextBase();
            _prValue.Name = "carName";
            _prValue.FontSize = 50;
            _prValue.Width = _prContainer.AnchorBounds.Width;
            _prValue.Height = _prContainer.AnchorBounds.Height;
            _prValue.AntiSpillType = AntiSpillType.None;
            _prValue.FontName = "rajdhani_semibold";
            _prValue.TextColor = 0xffffff;
            _prValue.Align = TextFormatAlign.Right;
            _prValue.VAlign = TextFormatVAlign.Bottom;
            _prValue.Filters = TextColors.LightBlueShadow;
            _prValue.MouseEnabled = false;
            _prValue.Text = "90 000 PR";
            _prValue.Multiline = false;

            _prContainer.AddChild(_prValue);
            // Empty until SetSelectedData assigns the class image and places it to the right of
            // the PR box.
            _classImage = new BitmapBase();

            _leftPanelHeader.AddChild(_classImage);
            #endregion
            #region stats_view

            _carUpgradeStatsPanel = new CarUpgradeStatsPanel(CarUpgradeStatsPanel.CarStatsOrientation.Vertical, 365, 300);
            _carUpgradeStatsPanel.X = 95 + _safeAreaInsets.Left;
            // Stats panel starts 55 below the header: 115 + 200 + 55 = 370.
            _carUpgradeStatsPanel.Y = _leftPanelHeader.Y + _leftPanelHeader.AnchorBounds.Height + 55;
            AddChild(_carUpgradeStatsPanel);
            #endregion
        }

        #endregion

        #region right
        /// <summary>
        /// Bottom-right panel holding the recommended-PR box, the pulsing glow and the start
        /// button, which is registered with MenuInteractions.
        /// </summary>
        private void CreateRightPanel()
        {
            this._rightPanelContainer = new ContainerControl();
            this._rightPanelContainer.AnchorBounds = new Rectangle(0, 0, _rightPanelWidth, _listHeight);
            this._rightPanelContainer.X = this.AnchorBounds.Width - this._rightPanelContainer.AnchorBounds.Width;
            this._rightPanelContainer.Y = this.AnchorBounds.Height - this._rightPanelContainer.AnchorBounds.Height;
            this.AddChild(_rightPanelContainer);

            //RecommendedPrBox
            BitmapBase hBg = new BitmapBase();
            hBg.Name = "bg";
            hBg.Img = "Menus/assets/png/" + car_select.recommendPR_bg;
            hBg.Height = 285;
            hBg.Y = -20;
            // Uses the background's scale so the art matches the background's resolution.
            hBg.ScaleX = this._bg.ScaleY;
            this._rightPanelContainer.AddChild(hBg);
            this._prBox = new RecommendedPrBox(this._rightPanelContainer.AnchorBounds.Width + 16, 108f, 25, 70);
            this._prBox.X = 26f;
            this._prBox.Y = 18f;
            this._prBox.SetLabelsHeight(32f, 48f);

            this._rightPanelContainer.AddChild(this._prBox);

            RectangleSprite carPrMask = new RectangleSprite();
            carPrMask.Width = _rightPanelContainer.AnchorBounds.Width;
            carPrMask.Height = _prBox.Height;
            carPrMask.X = 0;
            carPrMask.Y = _prBox.Y;
            this._rightPanelContainer.AddChild(this._prBox);
            this._prBox.Mask = carPrMask;

            this._buttonGlow = new NineSliceSprite("Menus/assets/png/" + common.btn_generique_glow, 455, 147, 60, 75, 60, 75);
            this._rightPanelContainer.AddChild(this._buttonGlow);
            this._buttonGlow.X = 20 + (this._rightPanelContainer.AnchorBounds.Width - this._buttonGlow.Width) / 2;
            this._buttonGlow.Y = this._rightPanelContainer.AnchorBounds.Height - _buttonGlow.Height * 0.95f;


            this._buttonGlow.Visible = true;
            this._buttonGlow.Alpha = 1f;
            // Looping yoyo tween pulses the glow between alpha 1 and 0 every 750 ms with sine
            // easing.
            this._buttonGlowAnim = Tween.To(_buttonGlow, 750, new TweenProperties(new { alpha = 0f }, 0f, Sine.EaseInOut));
            _buttonGlowAnim.Yoyo = true;
            _buttonGlowAnim.Loop = true;

            // Passing an icon makes CreateNineSliceButton also create _startRaceKeyIco and record
            // its scale, which SetContent and the start-race animation rely on.
            this._startRaceBtn = this.CreateNineSliceButton(420f, 85f, "Menus/assets/png/" + common.btn_generique_green, "menu.ENTER_RACE".LocString(), 35, 0x000000, TextFormatAlign.Right,
                "Menus/assets/png/" + tokens.token_currency_keys, 0, 10);
            this._startRaceBtn.Name = "_startRaceBtn";
            this._startRaceBtn.X = _buttonGlow.X + (_buttonGlow.Width - _startRaceBtn.AnchorBounds.Width) / 2;
            this._startRaceBtn.Y = _buttonGlow.Y + (_buttonGlow.Height - _startRaceBtn.AnchorBounds.Height) / 2;
            this._startRaceBtn.onClick += OnStartRaceBtnClicked;
            this._rightPanelContainer.AddChild(this._startRaceBtn);

            // Registers the button under a menu key so other code can find it through
            // MenuInteractions; Destroy clears the registration.
            _interactions.RegisterControl<FancyButton>(MenusTypes.RaceCarSelectionStartRaceButton, this._startRaceBtn);
        }

        /// <summary>
        /// Resets the screen for a new car set. It stores the list and a working copy, clears any
        /// existing list items, and selects the first car, which is the strongest under OnPush's
        /// ordering. It then colours the PR box and labels the start button according to the race's
        /// entry cost.
        /// </summary>
        public void SetContent(List<PlayerProgressionComponent.ICarInfo> cars, RacingProgression racingProgression, RacingProgression.RacingConfig racingConfig, int prRecommendedValue)
        {
            _cars = cars;
            _currentCarList = _cars.ToList();
            _racingProgression = racingProgression;
            _racingConfig = racingConfig;
            _prRecommendedValue = prRecommendedValue;

            if (_carsScrollList.ItemCount > 0)
            {
                // Clearing before resetting ItemCount stops items from the previous push from
                // staying on screen.
                _carsScrollList.Clear();
            }

            _racingConfig.carId = _cars.ElementAt<PlayerProgressionComponent.ICarInfo>(0).Data.CarID;
            this._prBox.SetContent(_prRecommendedValue);
            // Only the count is given to the list; items are created on demand and filled through
            // OnCarSet.
            this._carsScrollList.ItemCount = _cars.Count<PlayerProgressionComponent.ICarInfo>();
            this.CurrentCar = _cars.ElementAt<PlayerProgressionComponent.ICarInfo>(0);
            this.SetSelectedData(_cars.ElementAt<PlayerProgressionComponent.ICarInfo>(0));
            if ((float)_prRecommendedValue > this.CurrentCar.Stats.ToPowerRating())
            {
                this._prBox.SetBgColor((uint)15609168);
                this._prBox.SetLabelColor((uint)16777215);
            }
            else
            {
                this._prBox.SetBgColor((uint)10411776);
                this._prBox.SetLabelColor((uint)0);
            }

            var label = this._startRaceBtn.additionalContent.GetChildByName("Label") as Textfield;
            // A race with no entry cost is shown as a practice race: the key icon is hidden and
            // the label takes the button width minus 20 (400 for the 420 button); otherwise the
            // label also gives up the icon's width.
            if (_data.currentRace.EntryCost == 0)
            {
                label.Text = "menu.START_PRACTICE_RACE".LocString();
                label.Width = this._startRaceBtn.AnchorBounds.Width - 20;
                this._startRaceKeyIco.Visible = false;
            }
            else
            {
                label.Text = "menu.ENTER_RACE".LocString();
                label.Width = this._startRaceBtn.AnchorBounds.Width - 20 - _startRaceKeyIco.Width;
                this._startRaceKeyIco.Visible = true;
            }
        }

        private void OnTabSelected(int index, CarClass carClass)
        {
            if (_currentClass == carClass)
                return;

            this._currentClass = carClass;
            this._currentCarList.Clear();
            if (carClass == null)
            {
                _currentCarList = _cars.ToList();
            }
            else
            {
                this._currentCarList = this._cars.Where(cp => cp.Data.CarClass.Id == this._currentClass.Id).OrderByDescending(c => c.Stats.ToPowerRating()).ToList();
            }

            if (_currentCarList.Count > 0)
            {
                if (this._carsScrollList.ItemCount > 0)
                {
                    this._carsScrollList.Clear();
                }
                this._racingConfig.carId = this._currentCarList.ElementAt<PlayerProgressionComponent.ICarInfo>(0).Data.CarID;
                this._carsScrollList.ItemCount = this._currentCarList.Count<PlayerProgressionComponent.ICarInfo>();
                OnSelectCar?.Invoke(this._racingProgression.GetCarInfo(this._currentCarList.ElementAt<PlayerProgressionComponent.ICarInfo>(0).Data.CarID));
            }
        }

        private void OnStartRaceBtnClicked()
        {
            // The car comes from _racingConfig.carId, the last selection, and is read from the
            // world's racing progression rather than from CurrentCar.
            var carInfo = Stage.World.GetRacingProgression().GetCarInfo(this._racingConfig.carId);

            // Child input stays off until the flow ends. It is turned back on by the popup
            // handler, by RaceCostValidate or never if the race launches.
            this.MouseChildren = false;
            _data.interactions.StateChanged(MenusTypes.CAREER_RACE_INFORMATION, MenuInteractions.MenuStates.Changed);

            // The rating is rounded before comparing, so 499.6 against a recommendation of 500
            // counts as meeting it and skips the warning.
            if ((int)GameMath.Round(carInfo.Stats.ToPowerRating()) < this._prRecommendedValue)
            {
                PopupPrWaringArgs args = new PopupPrWaringArgs();
                args.CarInfo = carInfo;
                args.PrRecommended = _prRecommendedValue;
                // OnCurrentPopupClose continues the flow once the warning is answered.
                this._popupManager.CurrentPopupClose += OnCurrentPopupClose;
                this._popupManager.ShowPopup(new PopupData(typeof(PopupPrWarning), args));
                GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("Play_sfx_start_race_generic");
            }
            else
            {
                GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("sfx_pop_up_insufficient_ressources");
                StartRaceOrAnimated();
            }
        }

        /// <summary>
        /// With keys in stock and a paid race, it plays the payment animation and starts the race
        /// after a delay; in every other case it calls StartRace at once and leaves the cost check
        /// to the purchase step.
        /// </summary>
        private void StartRaceOrAnimated()
        {
            var viewport = this.LocalViewport;

            // Re-enabled in StartRace, once the delay or the immediate call has run.
            this._startRaceBtn.interactable = false;

            var keys = Stage.World.GetInventory().GetToken(Constants.CURRENCYID_KEYS);

            if (keys > 0 && _data.currentRace.EntryCost != 0)
            {
                // Car taps are turned off so the selection cannot change during the delay, and
                // they are turned back on when the race cost validation returns.
                this._carsScrollList.ItemTap -= OnCarSelected;

                // Origin of the token animation: 75 left of the right panel's centre and 400 above
                // its top, converted to global coordinates.
                var originPoint = new Vector2(this._rightPanelContainer.X + this._rightPanelContainer.AnchorBounds.Width * .5f - 75f, viewport.Y + this._rightPanelContainer.Y - 400);
                originPoint = this.Stage.LocalToGlobal(originPoint);

                // The icon shrinks to 0.2 scale and alpha over 420 ms, then onAnimComplete hides
                // it.
                this._startRaceKeyIcoAnim = Tween.To(_startRaceKeyIco, .42f * 1000, new TweenProperties(new { scaleX = 0.2f, scaleY = 0.2f, alpha = 0.2f }, 0f, Back.EaseIn) { OnComplete = onAnimComplete });
                (Stage.GetRoot() as RootAction).DepositWidthdrawDisplayer.ShowSingleTokenPayement(Constants.CURRENCYID_KEYS.ToToken(), 1, originPoint);
                // The two-second delay lets the token animation play; the handle is kept so OnPop
                // can cancel it.
                this._startRaceDelay = Tween.DelayedCall(2000, StartRace);
            }
            else
            {
                StartRace(null);
            }
        }

        /// <summary>
        /// Reacts only to the PR warning and unsubscribes itself, so each start click leaves at
        /// most one live handler.
        /// </summary>
        private void OnCurrentPopupClose(PopupEventArgs e)
        {
            if (e.type == typeof(PopupPrWarning))
            {
                this._popupManager.CurrentPopupClose -= OnCurrentPopupClose;
                var closingData = e.data as PopupPrWaringClosingArgs;
                // RaceAnyway continues to the normal start path; otherwise either the upgrade view
                // opens or the popup was just closed, and both paths give input back.
                if (closingData.RaceAnyway)
                {
                    StartRaceOrAnimated();
                }
                else
                {
                    if (!closingData.WasClose)
                    {
                        OnUpgradeButton(null, null);
                        MouseChildren = true;
                    }
                    else
                        MouseChildren = true;
                }
            }
        }

        /// <summary>
        /// Keeps the shrunken icon hidden until StartRace restores it.
        /// </summary>
        private void onAnimComplete(object sender)
        {
            this._startRaceKeyIco.Visible = false;
        }

        /// <summary>
        /// The sender argument is ignored, so this serves both as the delayed-call callback and as
        /// a direct call with null. It resets the icon and button, then asks the inventory to buy
        /// the race's cost; token IDs and amounts are sent as two lists in the same order.
        /// </summary>
        private void StartRace(object sender)
        {
            this._startRaceKeyIco.Visible = true;
            this._startRaceKeyIco.Alpha = 1;
            // Restores the scale recorded when the button was built, undoing the 0.2 shrink.
            this._startRaceKeyIco.ScaleX = this._startRaceKeyIco.ScaleY = this._startRaceKeyIcoScale;

            this._startRaceBtn.interactable = true;
            var raceInformation = _racingProgression.GetRaceInformations(this._racingConfig.chapterId, this._racingConfig.raceIndex);
            var raceCost = _racingProgression.GetCostForRace(ref raceInformation);
            _racingProgression.Inventory.PurchaseIfNeeded(raceCost.Select(c => c.Token.ID).ToList(), raceCost.Select(c => c.Amount).ToList(), InventoryComponent.OperationContext.EReason.Racing, RaceCostValidate, "RaceCareer");
        }

        /// <summary>
        /// Runs as the purchase callback. Only a successful purchase launches the race. On Success,
        /// the HUD is flagged as loading and everything above it is popped, returning early with
        /// input still off. Results ordered below Success raise UnknownError, other results fall
        /// through, and cancellation is swallowed.
        /// </summary>
        private async void RaceCostValidate(bool valid)
        {
            if (valid)
            {
                var menuStack = this.Stage.GetRoot().MenuStack;
                try
                {
                    var result = await this._racingProgression.LaunchRaceAsync(this._racingConfig);

                    switch (result)
                    {
                        case RacingProgression.StartRaceResult.Success:
                            GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("Play_sfx_career_start_race");
                            var hud = menuStack.GetMenuByType(typeof(HUD.HUD)) as HUD.HUD;
                            hud.IsGoingToLoad = true;
                            // Leaves the HUD as the top menu, which removes this screen.
                            menuStack.PopAllAbove(typeof(HUD.HUD));
                            return;
                        default:
                            // Relies on the enum's order: any result below Success is treated as
                            // an error.
                            if (result < RacingProgression.StartRaceResult.Success)
                            {
                                GameDll.World?.GetGlobalComponent<GameComponent>()?.RaiseGameError(new UnknownError());
                            }
                            break;
                    }

                }
                catch (OperationCanceledException)
                {
                }
            }
            // Removing before adding keeps exactly one subscription, whether or not
            // StartRaceOrAnimated had removed it.
            this._carsScrollList.ItemTap -= OnCarSelected;
            this._carsScrollList.ItemTap += OnCarSelected;
            this.MouseChildren = true;
        }

        #endregion

        #region Car_List
        /// <summary>
        /// List strip anchored to the parent's bottom-left, view width minus 255 wide. The scroll
        /// list's inner bounds are another 255 narrower than its outer bounds, so on a 1920 view
        /// the container is 1665 and the inner area 1410.
        /// </summary>
        private void CreateList()
        {
            _listContainer = new ContainerControl();
            _listContainer.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width - 255f, _listHeight);
            _listContainer.AnchorReference = AnchorReference.Parent;
            _listContainer.HAnchor = HorizontalAnchor.Left;
            _listContainer.VAnchor = VerticalAnchor.Bottom;
            this.AddChild(_listContainer);

            var layout = new HorizontalLayout();
            // Negative spacing makes neighbouring item views overlap by 30.
            layout.HSpacing = -30;
            layout.HAnchor = HorizontalAnchor.Left;
            layout.VAnchor = VerticalAnchor.Middle;
            //Create the listArea
            var listArea = new Rectangle(_listContainer.AnchorBounds.X, _listContainer.AnchorBounds.Y, _listContainer.AnchorBounds.Width - 255f, _listContainer.AnchorBounds.Height);
            var outer = _listContainer.AnchorBounds;
            // Mask sized to the whole container; it clips items scrolled outside it and ignores
            // input.
            RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, _listContainer.AnchorBounds.Width, _listContainer.AnchorBounds.Height), Color32.Black, Color32.Black);
            mask.MouseEnabled = mask.MouseChildren = false;
            _carsScrollList = new ScrollingList(typeof(CareerCarSelectionItemView))
            {
                Layout = layout,
                InnerBounds = listArea,
                OuterBounds = outer,
                Mask = mask
            };
            _carsScrollList.AddChild(mask);
            _carsScrollList.ItemCount = 0;
            this._listContainer.AddChild(_carsScrollList);

            // ItemData fills each item as it is displayed; ItemTap handles selection.
            this._carsScrollList.ItemData += OnCarSet;
            this._carsScrollList.ItemTap += OnCarSelected;
        }

        private void OnCarSelected(object sender, ListViewItemEventArgs e)
        {
            // Only displayed items are visited; an item shown later gets its selected state from
            // OnCarSet.
            foreach (CareerCarSelectionItemView listItem in this._carsScrollList.GetDisplayedItems())
            {
                if (listItem == (e.DisplayItem as CareerCarSelectionItemView))
                {
                    listItem.Selected = true;
                }
                else
                {
                    listItem.Selected = false;
                }
            }
            // ItemIndex indexes _currentCarList, the list the scroll list was sized from.
            var carInfo = this._currentCarList.ElementAt<PlayerProgressionComponent.ICarInfo>(e.ItemIndex);
            this._racingConfig.carId = carInfo.Data.CarID;
            SetSelectedData(carInfo);

            this.OnSelectCar?.Invoke(this._racingProgression.GetCarInfo(carInfo.Data.CarID));

            // Same colour rule as RefreshPr, applied to the tapped car.
            if (this._prRecommendedValue > carInfo.Stats.ToPowerRating())
            {
                this._prBox.SetBgColor((uint)15609168);
                this._prBox.SetLabelColor((uint)16777215);
            }
            else
            {
                this._prBox.SetBgColor((uint)10411776);
                this._prBox.SetLabelColor((uint)0);
            }
        }

        /// <summary>
        /// Fills the left panel for one car and makes it CurrentCar. The make is looked up in
        /// CarMakes.Table by the car's brand id, so the brand must exist there.
        /// </summary>
        private void SetSelectedData(PlayerProgressionComponent.ICarInfo carInfo)
        {
            this.CurrentCar = carInfo;

            CarMake carMake = CarMakes.Table.Where(cm => cm.Id == carInfo.Data.BrandID.Data.Id).FirstOrDefault<CarMake>();

            _carMake.Text = carMake.NameCaps.LocString();
            // Stars follow the measured make text, for example 30 past a make label 300 wide that
            // starts at X 115.
            _starDisplay.X = _carMake.X + this._carMake.TextWidth + 30;

            _carName.Text = carInfo.Data.ShortName.LocString().ToLocalUpper();
            // Rating is rounded and localized, so 512.6 is shown as 513 followed by the localized
            // PR label.
            _prValue.Text = ((int)GameMath.Round(carInfo.Stats.ToPowerRating())).LocNumber() + " " + "menu.PR".LocString();
            this._carUpgradeStatsPanel.SetContent(carInfo.Stats);
            _starDisplay.SetContent(carInfo, false, true);

            _classImage.Img = "";
            _classImage.Img = MenuUtils.GetClassImage(carInfo.Data.CarClass, true);

            // Badge is 3 shorter than the 75-high PR box (72), scaled uniformly, placed 20 right
            // of it and 2 lower.
            _classImage.Height = _prContainer.AnchorBounds.Height - 3;
            _classImage.ScaleX = _classImage.ScaleY;
            _classImage.X = this._prContainer.X + this._prContainer.AnchorBounds.Width + 20;
            _classImage.Y = this._prContainer.Y + 2;
        }

        private void OnCarSet(object sender, ListViewItemEventArgs e)
        {
            // Data comes from _currentCarList at the item's index, while the item is filled from
            // the racing progression's CarInfo for the same CarID.
            var car = this._currentCarList.ElementAt<PlayerProgressionComponent.ICarInfo>(e.ItemIndex).Data;
            var carListItem = e.DisplayItem as CareerCarSelectionItemView;
            carListItem.SetContent(this._racingProgression.GetCarInfo(car.CarID), this._prRecommendedValue);
            // A refilled item is marked selected when its car matches the current carId, so the
            // highlight survives scrolling.
            if (car.CarID == this._racingConfig.carId)
            {
                carListItem.Selected = true;
            }
        }
        #endregion


        #region HEADER
        /// <summary>
        /// Create Header
        /// </summary>
        private void CreateHeader()
        {
            this._headerContainer = new ContainerControl();
            this._headerContainer.AnchorBounds = new Rectangle(0, 0, this.AnchorBounds.Width, this._headerHeight);
            this._headerContainer.Y = this.AnchorBounds.Height - this._headerContainer.AnchorBounds.Height - _listHeight + 10;
            this.AddChild(this._headerContainer);

            var blackBg = new RectangleSprite(this._headerContainer.AnchorBounds, Color32.Black, Color32.Black);
            this._headerContainer.AddChild(blackBg);

            var bg = new RectangleSprite(new Rectangle(0, 5, this.AnchorBounds.Width, this._headerHeight - 10), new Color32(52, 77, 108, 255), new Color32(52, 77, 108, 255));
            this._headerContainer.AddChild(bg);

            var sortBg = new SkewedMask(295, _headerHeight - 10, 11, true,0, false, 1,0);
            sortBg.X = -10;
            sortBg.Y = 5;
            sortBg.Tint(0x364F6E);
            this._headerContainer.AddChild(sortBg);

            var sortLabel = new TextBase();
            sortLabel.Name = "sortByLabel";
            sortLabel.FontName = "rajdhani_semibold";
            sortLabel.Align = TextFormatAlign.Center;
            sortLabel.VAlign = TextFormatVAlign.Bottom;
            sortLabel.FontSize = 40;
            sortLabel.TextColor = 0x617B9D;
            sortLabel.Width = sortBg.Width - 20;
            sortLabel.Height = sortBg.Height;
            sortLabel.AntiSpillType = AntiSpillType.None;
            sortLabel.Text = "menu.SORT_BY".LocString();
            sortLabel.Y = sortBg.Y;
            sortLabel.X = sortBg.X;

            this._headerContainer.AddChild(sortLabel);

            this._tabsContainer = new CarClassTabsContainer(660, this._headerHeight - 60, 5, true);
            this._tabsContainer.X = this.AnchorBounds.Width - this._tabsContainer.AnchorBounds.Width - 120;
            this._tabsContainer.Y = 30;
            this._tabsContainer.SelectTab(0);
            this._headerContainer.AddChild(this._tabsContainer);
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Builds a nine-slice button whose pressed state is the same art darkened by a 20% black
        /// tint. The label is named "Label" so SetContent can find it. Passing an icon also creates
        /// _startRaceKeyIco, sized to the button height minus twice the margin and pivoted at its
        /// centre, and narrows a right-aligned label by the icon's width.
        /// </summary>
        private FancyButton CreateNineSliceButton(float width, float height, string bg, string text, int fontSize = 40, uint textColor = 0x3A3532, TextFormatAlign textAlign = TextFormatAlign.Right, string icon = null, float iconMargins = 0, float textMargins = 0)
        {
            var normal = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);

            var tapped = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);
            tapped.Tint(0x000000, .2f);

            var newButton = new FancyButton(normal.Width, normal.Height, normal, tapped, tapped);

            var textii = new Textfield();

            if (!string.IsNullOrEmpty(text))
            {
                textii.FontName = "rajdhani_semibold";
                textii.TextColor = textColor;
                textii.Align = textAlign;
                textii.Name = "Label";
                textii.VAlign = TextFormatVAlign.Bottom;
                textii.FontSize = fontSize;
                textii.X = textMargins;
                // Label is inset by the margin on both sides: 420 - 2 x 10 = 400 for the start
                // button.
                textii.Width = newButton.AnchorBounds.Width - textMargins * 2;
                textii.Height = newButton.AnchorBounds.Height;
                textii.AntiSpillType = AntiSpillType.None;
                textii.Multiline = false;
                textii.HtmlText = text;
                newButton.additionalContent.AddChild(textii);
            }

            if (icon != null)
            {
                _startRaceKeyIco = new BitmapBase(icon);
                _startRaceKeyIco.Height = height - (iconMargins * 2);
                _startRaceKeyIco.ScaleX = _startRaceKeyIco.ScaleY;
                // Saved so StartRace can restore this exact scale after the payment animation.
                _startRaceKeyIcoScale = _startRaceKeyIco.ScaleX;
                _startRaceKeyIco.Y = -80f;
                _startRaceKeyIco.NormalizedPivot = new Vector2(0.5f, 0.5f);
                newButton.additionalContent.AddChild(_startRaceKeyIco);
                _startRaceKeyIco.X = 250;
                if (textAlign == TextFormatAlign.Right)
                    textii.Width -= _startRaceKeyIco.Width;
            }
            return newButton;
        }

        //Anims for btn anim
        private void OnFadeInComplete(object sender)
        {
            _buttonGlowAnim = Tween.To(_buttonGlow, .75f * 1000, new TweenProperties(new { alpha = 0f }, 0f, Quartic.EaseOut) { OnComplete = OnFadeOutComplete });
        }

        private void OnFadeOutComplete(object sender)
        {
            _buttonGlowAnim = Tween.To(_buttonGlow, .75f * 1000, new TweenProperties(new { alpha = 1f }, 0f, Quartic.EaseOut) { OnComplete = OnFadeInComplete });
        }

        #endregion
    }
}
