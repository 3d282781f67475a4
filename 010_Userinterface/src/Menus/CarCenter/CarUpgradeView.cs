/*
 * Shows the upgrade screen for one car: header details, power rating, four tier recipe items,
 * blueprint progress and the rank, tier and unlock actions. OnAddedToStage builds every child
 * control in a fixed order, because later builders position themselves against containers and
 * fields that earlier ones set. OnPush passes the car to SetContent, and OnCarInfoStateChanged
 * passes it again whenever player progression reports a change to the same car. Rank-up and
 * tier-up confirmations arrive through OnCurrentPopupClose. They start trail animations in
 * CarUpgradeAnimManager, whose callbacks (PrAnim, StatsAnim, StarAnim, RefreshTier) update each
 * widget and play its VFX when the trail arrives. Destroy, run on RemovedFromStage, removes the
 * subscriptions made in OnAddedToStage and unloads the three VFX.
 */
using Game;
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using System;
using UserInterface.Bridges;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter.CarUpgrade;
using UserInterface.Menus.CarCenter.Customization;
using UserInterface.Menus.CarCenter.Utils;
using UserInterface.Menus.Racing.TrialsMenu;
using UserInterface.Popups;
using UserInterface.Popups.BlueprintFinder;
using UserInterface.Popups.CarUnlock;
using UserInterface.Popups.CarUpgrade;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Ixtarex.Aspects;
using Game.Data.Cars.Extensions;
using Ixtarex.Engine.UI.Flash.Text;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using UserInterface.Menus.HUD;
using UserInterface.Managers;
using Game.Components.Cheats;
using Game.Utils.TokenTables;
using System.Collections.Generic;
using System.Linq;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.CarCenter
{
/// <summary>
/// A car detail view pushed on CarDetailViewStack. Its children are built only once it reaches the
/// stage, so SetContent and every Refresh method need OnAddedToStage to have run first.
/// </summary>
[FastAccess]
    internal class CarUpgradeView : CarDetailView
    {
        #region Variables

        private const float _hMargins = 30f;
        private const float _vMargins = 25f;
        private const float _buttonCloseWidth = 130f;
        private const float _buttonCloseHeight = 93f;
        private const float _leftPanelWidth = 700f;
        /// <summary>
        /// Starts at the close-button size. OnAddedToStage changes it to a sixth of the view width
        /// only after CreateLeftPanel has run, so CustomizationButton is built with the initial 130
        /// by 93.
        /// </summary>
        private float _buttonWidth = _buttonCloseWidth;
        private float _buttonHeight = _buttonCloseHeight;
        private const float _buttonLevelUpWidth = 475f;
        /// <summary>
        /// The PR tween in PrAnim names this property in its anonymous property object, so each
        /// tween step goes through this setter. That is how the label counts up, for example
        /// 12345.6 rounds to 12346, is formatted with LocNumber, and gets the localized PR suffix.
        /// </summary>
        [FastAccess]
        public float AnimatedPr
        {
            get => _animatedPr;
            set
            {
                _animatedPr = value;
                _prLabel.Text = ((int)(Math.Round(_animatedPr))).LocNumber() + " " + LocStringExtensions.LocString("menu.PR");
            }
        }
        /// <summary>
        /// Backing value for AnimatedPr. RefreshPr writes it directly, so a later tween starts from
        /// the current rating instead of an old one.
        /// </summary>
        [FastAccess]
        float _animatedPr;
        ContainerControl _leftPanelHeader;
        NineSliceSprite _leftPanelHeaderBg;
        BitmapBase _raceClassDisplay;
        TextBase _carYear;
        BitmapBase _carCountry;
        ContainerControl _prBox;
        Tween _prAnim;
        VFX _prFeedbackVfx;
        WorldDisplay _prFeedbackVfxHolder;
        TextBase _prLabel;
        TextBase _carMake;
        TextBase _carName;
        ContainerControl _skipContainer;
        TextBase _timeLeft;
        FancyButton _skipButton;
        Tween _buttonGlowAnim;
        FancyButton _btnUpgrade;
        TextBase _buttonTime;
        BitmapBase _timeIcon;
        TextWithIcon _payAmount;
        Textfield _free;
        [FastAccess]
        public FancyButton BackButton { get; private set; }
        [FastAccess]
        public FancyButton CustomizationButton { get; private set; }
        string _carId;
        /// <summary>
        /// Car currently shown. It is replaced on every SetContent, and all Refresh methods and
        /// popup handlers read it.
        /// </summary>
        Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo _carInfo;
        RacingCar _racingCar;
        PlayerProgressionComponent _playerProgression;
        public RectangleSprite BlockerScreen { get; private set; }
        public bool IsShown { get; private set; }

        ContainerControl _leftPanel;
        BitmapBase _leftPanelBg;
        CarUpgradeStatsPanel _carUpgradeStatsPanel;
        ContainerControl _costContainer;
        HorizontalLayout _costContainerLayout;
        List<CarUpgradeRecipeItem> _recipeList;

        /// <summary>
        /// Index of the recipe item last tapped. It selects the tier cost entry and the stat
        /// difference passed to CarUpgradePopup.
        /// </summary>
        int _recipeIndex;

        ContainerControl _lockedContainer;
        ContainerControl _lockedHintContainer;
        TextBase _lockedHint;
        SkewedMask _lockedHintBg;
        BitmapBase _lockedIco;
        TextBase _lockedLabel;
        ContainerControl _recipeContainer;
        ContainerControl _tierContainer;
        VFX _tierFeedbackVfx;
        WorldDisplay _tierFeedbackVfxHolder;
        TextBase _tierLabel;
        ContainerControl _blueprintAmountContainer;
        LabeledProgressBar _bluePrintProgression;
        BigBlueprint _blueprintAsset;
        FancyButton _rankUpButton;
        FancyButton _findButton;
        ContainerControl _bluePrintContainer;
        CarStarDisplay _carStarDisplay;
        MenuInteractions _interactions;
        CarUpgradeAnimManager _carUpgradeAnimManager;

        /// <summary>
        /// Arguments from OnPush. They are cleared on pop and on back, and OnTapBlocker and
        /// OnShowCustomization read CustomizationArg from them.
        /// </summary>
        CarUpgradeViewArgs _data;

        VFX _statsExplosionVfx;
        WorldDisplay _statsExplosionVfxHolder;

        PopupManager _popupManager;
        NineSliceSprite _buttonGlow;
        PlatformInfo.SafeAreaInsets _safeAreaInsets;
        #endregion
        #region Constructor / destructor

        /// <summary>
        /// Builds nothing here. The layout depends on LocalViewport, the stage and the root, which
        /// are read in OnAddedToStage.
        /// </summary>
        public CarUpgradeView()
        {
            Name = "CarUpgradeView";
            AddedToStage += OnAddedToStage;
            RemovedFromStage += Destroy;
        }

        #endregion

        #region Interface implementation

        /// <summary>
        /// args[0] must be a CarUpgradeViewArgs. Its car id and info go straight to SetContent,
        /// which fills every widget built on stage entry.
        /// </summary>
        public override void OnPush(ViewsStackActionArgs<CarDetailView> actionArgs, params object[] args)
        {
            base.OnPush(actionArgs, args);
            _data = (args[0] as CarUpgradeViewArgs);
            SetContent(_data.CarID, _data.CarInfo);
        }

        public override void OnPop(ViewsStackActionArgs<CarDetailView> actionArgs)
        {
            _data = null;
            base.OnPop(actionArgs);
        }

        #endregion
        #region Events

        /// <summary>
        /// Pops this view off the detail stack, then drops the pushed arguments.
        /// </summary>
        private void OnBackButton(object sender, TouchEventArgs touchEvent)
        {
            // Close the view
            CarDetailViewStack.Pop();
            _data = null;
        }

        #endregion
        #region Callbacks

        /// <summary>
        /// The build order matters. _interactions must exist before CreateLeftPanel and
        /// CreateRecipeContainer register controls with it. The left panel must exist before the
        /// cost container, which takes its width. The recipe container must exist before the tier
        /// container, which sits on top of it. The PR, explosion and tier VFX each need _prBox, the
        /// stats panel and _tierContainer, so they are created last.
        /// </summary>
        private void OnAddedToStage(object sender, EventArgs e)
        {
            var viewBounds = LocalViewport;

            _safeAreaInsets = global::Ixtarex.Engine.PlatformInfo.GetSafeAreaInsets();

            _interactions = DisplayObjectUtilities.GetRoot(Stage)?.GetBridge<MenuInteractions>();

            AnchorBounds = new Rectangle(0.0f, 0.0f, viewBounds.Width, viewBounds.Height);

            // Covers the whole view and is added first, so it sits behind every later child and
            // only receives taps on empty space. SetContent shows it only for the same car states
            // that show the recipe.
            BlockerScreen = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black);
            BlockerScreen.Alpha = 0.0001f;
            BlockerScreen.Visible = false;
            BlockerScreen.TouchBegin += OnTapBlocker;
            AddChild(BlockerScreen);

            var _buttongroup = new ContainerControl();
            _buttongroup.AnchorBounds = new Rectangle(0, 0, _buttonCloseWidth, _buttonHeight);
            AddChild(_buttongroup);

            // The width includes the left safe-area inset, so the back button reaches into the
            // inset while its art keeps the same visible width.
            BackButton = MenuUtils.CreateCustomNineSliceButton(_buttonCloseWidth + _safeAreaInsets.Left, _buttonCloseHeight, "Menus/assets/png/" + Assets.common.btn_back, new Borders(0f, 90f, 0f, 15f), " ", "rajdhani_semibold", 40, 0x3A3532, TextFormatAlign.Right);
            BackButton.Name = "_backButton";
            BackButton.Y = 15f;
            BackButton.TouchTap += OnBackButton;
            _buttongroup.AddChild(BackButton);

            CreateLeftPanel();

            CreateRecipeContainer();
            CreateTierContainer();

            // For example, a 1920-wide view gives a width of 320. Only controls created after this
            // line use the new size.
            _buttonWidth = AnchorBounds.Width / 6.0f;
            _buttonHeight = 150.0f;

            _playerProgression = GameExt.GetPlayerProgression(GameApplication.Instance.World);
            NeedsAdvance = true;


            _costContainer = new ContainerControl();
            // Takes the width to the right of the left panel, for example 1920 - 700 = 1220. It is
            // anchored to the bottom of the parent at 160 high, and its horizontal layout centres
            // children with 15 spacing.
            _costContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width - _leftPanel.AnchorBounds.Width, 160);
            _costContainer.AnchorReference = AnchorReference.Parent;
            _costContainer.HAnchor = HorizontalAnchor.LEFT;
            _costContainer.VAnchor = VerticalAnchor.BOTTOM;
            _costContainer.Padding = new Borders(0, 0, 200, 0);
            AddChild(_costContainer);

            _costContainerLayout = new HorizontalLayout();
            _costContainerLayout.HAnchor = HorizontalAnchor.CENTER;
            _costContainerLayout.VAnchor = VerticalAnchor.CENTER;
            _costContainerLayout.HSpacing = 15;
            _costContainerLayout.Container = _costContainer;

            // Any progression change to the car on screen refreshes the view through SetContent
            // with fromRefresh set. Destroy removes this handler.
            GameExt.GetPlayerProgression(Game.GameDll.World).OnCarInfoStateChanged += OnCarInfoStateChanged;

            _carUpgradeAnimManager = new CarUpgradeAnimManager();
            AddChild(_carUpgradeAnimManager);

            CreateVfxPr();
            CreateVfxExplosion();
            CreateVfxTier();
            _popupManager = DisplayObjectUtilities.GetRoot(Stage).PopupManager;
            // Hides the back button while an InsufficientResourcesPopup is open. Destroy
            // unsubscribes this handler.
            _popupManager.OnPopupPostShown += OnPopupShow;

            Stage.StageResized += OnResize;
        }

        /// <summary>
        /// Reacts only to InsufficientResourcesPopup. It hooks that popup's close event so the back
        /// button comes back when the popup goes away.
        /// </summary>
        void OnPopupShow(PopupData data)
        {
            if (data.Type == typeof(InsufficientResourcesPopup))
            {
                _popupManager.CurrentPopup.PopupClose += OnPopupClose;
                BackButton.Visible = false;
            }
        }

        void OnPopupClose(PopupBase popup)
        {
            BackButton.Visible = true;
        }

        /// <summary>
        /// A tap on the empty background opens the orbit camera view, using the orbit camera
        /// behaviour from the pushed customization arguments.
        /// </summary>
        void OnTapBlocker(object sender, TouchEventArgs touchEvent)
        {

            CameraOrbitViewArgs cameraOrbitViewArgs = new CameraOrbitViewArgs();
            cameraOrbitViewArgs.orbitCameraBehavior = _data.CustomizationArg.orbitCamera;
            CarDetailViewStack.Push(typeof(CameraOrbitView), cameraOrbitViewArgs);

        }

        /// <summary>
        /// Loads the explosion disabled, with TimeScale 0 and no looping, so it stays idle until
        /// TriggerExplosionOfStats restarts it. It is placed at the same point the all-stats trail
        /// flies to: 600 to the right of the stats panel's right edge, at the panel's vertical
        /// middle.
        /// </summary>
        void CreateVfxExplosion()
        {
            _statsExplosionVfxHolder = new WorldDisplay();
            _statsExplosionVfxHolder.Name = "mc_vfxHolder";
            _statsExplosionVfxHolder.MouseChildren = _statsExplosionVfxHolder.MouseEnabled = false;
            AddChild(_statsExplosionVfxHolder);
            _statsExplosionVfx = DisplayObjectExtensions.LoadVFX(this, "3d/VFX/ui/UI_upgrade_stats_explosion.tx");

            _statsExplosionVfx.GameObject.Enabled = false;
            _statsExplosionVfx.AnimatorComponent.TimeScale = 0;
            _statsExplosionVfx.Loop = false;


            _statsExplosionVfx.X = _carUpgradeStatsPanel.X + _carUpgradeStatsPanel.AnchorBounds.Width + _allStatsOffset;
            _statsExplosionVfx.Y = _carUpgradeStatsPanel.Y + _carUpgradeStatsPanel.AnchorBounds.Height * 0.5f;
            _statsExplosionVfxHolder.AddChild(_statsExplosionVfx);
        }

        /// <summary>
        /// Loads the tier VFX idle, like the other two, and centres it inside the tier container.
        /// StartTierVfx plays it when the tier trail arrives.
        /// </summary>
        void CreateVfxTier()
        {
            _tierFeedbackVfxHolder = new WorldDisplay();
            _tierFeedbackVfxHolder.Name = "mc_vfxHolder";
            _tierFeedbackVfxHolder.MouseChildren = _tierFeedbackVfxHolder.MouseEnabled = false;
            _tierContainer.AddChild(_tierFeedbackVfxHolder);
            _tierFeedbackVfx = DisplayObjectExtensions.LoadVFX(this, "3d/VFX/ui/UI_upgrade_Tier_feedback_00.tx");

            _tierFeedbackVfx.GameObject.Enabled = false;
            _tierFeedbackVfx.AnimatorComponent.TimeScale = 0;
            _tierFeedbackVfx.Loop = false;


            _tierFeedbackVfx.X = _tierContainer.AnchorBounds.Width * 0.5f;
            _tierFeedbackVfx.Y = _tierContainer.AnchorBounds.Height * 0.5f;
            _tierFeedbackVfxHolder.AddChild(_tierFeedbackVfx);
        }

        /// <summary>
        /// Loads the PR VFX idle and centres it in the PR box. It is added to _prBox, so it needs
        /// CreateLeftPanelHeader to have run.
        /// </summary>
        void CreateVfxPr()
        {

            _prFeedbackVfxHolder = new WorldDisplay();
            _prFeedbackVfxHolder.Name = "mc_vfxHolder";
            _prFeedbackVfxHolder.MouseChildren = _prFeedbackVfxHolder.MouseEnabled = false;
            _prBox.AddChild(_prFeedbackVfxHolder);
            _prFeedbackVfx = DisplayObjectExtensions.LoadVFX(this, "3d/VFX/ui/UI_upgrade_PR_feedback_00.tx");

            _prFeedbackVfx.GameObject.Enabled = false;
            _prFeedbackVfx.AnimatorComponent.TimeScale = 0;
            _prFeedbackVfx.Loop = false;


            _prFeedbackVfx.X = _prBox.AnchorBounds.Width * 0.5f;
            _prFeedbackVfx.Y = _prBox.AnchorBounds.Height * 0.5f;
            _prFeedbackVfxHolder.AddChild(_prFeedbackVfx);

        }

        /// <summary>
        /// Places the tier strip 70 from the right edge and overlapping the top of the recipe row
        /// by 10. For example, in a 1920 by 1080 view the recipe row Y is 1080 - 290 - 60 = 730, so
        /// the strip is at X 1920 - 390 - 70 = 1460 and Y 730 - 100 + 10 = 640.
        /// </summary>
        void CreateTierContainer()
        {
            _tierContainer = new ContainerControl();
            _tierContainer.AnchorBounds = new Rectangle(0, 0, 390, 100);
            _tierContainer.X = AnchorBounds.Width - _tierContainer.AnchorBounds.Width - 70;
            _tierContainer.Y = _recipeContainer.Y - _tierContainer.AnchorBounds.Height + 10;
            AddChild(_tierContainer);

            SkewedMask mask = new SkewedMask(_tierContainer.AnchorBounds.Width, _tierContainer.AnchorBounds.Height, 20, false);
            mask.Alpha = 0.5f;
            _tierContainer.AddChild(mask);


            var bg = new BitmapBase(Assets.specializations.top_bar_gradient);
            bg.Width = mask.Width;
            bg.Height = mask.Height;
            // Mirrors the gradient horizontally. After the flip the image extends to the left of
            // its origin, so moving X by its width brings it back inside the strip.
            bg.ScaleX = -bg.ScaleX;
            bg.X = bg.Width;
            bg.Tint(0x07172D);
            bg.Alpha = 0.7f;
            _tierContainer.AddChild(bg);
            bg.Mask = mask;

            _tierLabel = new TextBase();
            _tierLabel.Name = "_tierLabel";
            _tierLabel.FontSize = 55;
            _tierLabel.Width = _tierContainer.AnchorBounds.Width - 20;
            _tierLabel.Height = _tierContainer.AnchorBounds.Height;

            _tierLabel.FontName = "Raleway_SemiBoldItalic";
            _tierLabel.TextColor = 0xffffff;
            _tierLabel.Align = TextFormatAlign.Center;
            _tierLabel.VAlign = TextFormatVAlign.Bottom;
            _tierLabel.MouseEnabled = false;
            _tierLabel.Text = "30 000 PR";

            _tierContainer.AddChild(_tierLabel);

            // The glow is only shown while the upgrade button is visible. RefreshRecipe then
            // pulses it in and out.
            _buttonGlow = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique_glow, 331, 147, 60, 75, 60, 75);
            _tierContainer.AddChild(_buttonGlow);
            _buttonGlow.Y = (_tierContainer.AnchorBounds.Height * 0.5f) - (_buttonGlow.Height * 0.5f);
            _buttonGlow.Visible = false;

            _btnUpgrade = MenuUtils.CreateNineSliceButton(285, 80, "Menus/assets/png/" + Assets.common.btn_generique_green, LocStringExtensions.LocString("menu.INCREASE"), 40, 0x3A3532, TextFormatAlign.Right, null, 0, 0f, 20, false, true, "", "rajdhani_semibold");
            _btnUpgrade.X = _tierContainer.AnchorBounds.Width - _btnUpgrade.Width - 2;
            _btnUpgrade.Y = (_tierContainer.AnchorBounds.Height * 0.5f) - (_btnUpgrade.AnchorBounds.Height * 0.5f);
            _btnUpgrade.TouchTap += UpgradeCar;
            _btnUpgrade.Name = "TierUpButton";
            _tierContainer.AddChild(_btnUpgrade);

            // Centres the glow on the upgrade button, whose position is only known after the
            // button is created.
            _buttonGlow.X = _btnUpgrade.X + (_btnUpgrade.Width * 0.5f) - (_buttonGlow.Width * 0.5f);
        }

        /// <summary>
        /// Ignores changes to other cars. For the car on screen it passes fromRefresh, so stars,
        /// stats, PR and blueprints are left to the animation callbacks instead of jumping at once.
        /// </summary>
        void OnCarInfoStateChanged(Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo carInfo)
        {
            if (_carId == carInfo.Data.Id)
            {
                SetContent(carInfo.Data.Id, carInfo, true);
            }
        }

        /// <summary>
        /// Runs on RemovedFromStage. It stops the glow and PR tweens and the trail animations,
        /// unloads each VFX and disposes its holder. It also clears the controls registered with
        /// MenuInteractions and removes the progression, popup and resize handlers added in
        /// OnAddedToStage.
        /// </summary>
        void Destroy(object sender, EventArgs e)
        {

            if (_buttonGlowAnim != null)
                _buttonGlowAnim.Stop();

            if (_prFeedbackVfx != null)
                DisplayObjectExtensions.UnloadVFX(this, ref _prFeedbackVfx);
            _prFeedbackVfx = null;
            _prFeedbackVfxHolder?.Dispose();

            if (_statsExplosionVfx != null)
                DisplayObjectExtensions.UnloadVFX(this, ref _statsExplosionVfx);
            _statsExplosionVfx = null;
            _statsExplosionVfxHolder?.Dispose();

            if (_tierFeedbackVfx != null)
                DisplayObjectExtensions.UnloadVFX(this, ref _tierFeedbackVfx);
            _tierFeedbackVfx = null;
            _tierFeedbackVfxHolder?.Dispose();

            _interactions.ClearRegisteredControl(MenusTypes.Customization);
            _interactions.ClearRegisteredControl(MenusTypes.CarUpgradeRecipeItem);

            var progression = GameExt.GetPlayerProgression(Game.GameDll.World);
            if (progression != null)
            {
                progression.OnCarInfoStateChanged -= OnCarInfoStateChanged;
            }
            _carUpgradeAnimManager.KillAnim();

            if (_prAnim != null)
            {
                _prAnim.Stop();
            }

            _popupManager.OnPopupPostShown -= OnPopupShow;
            Stage.StageResized -= OnResize;
        }
        #endregion
        #region Custom Utilities
        /// <summary>
        /// Horizontal distance to the right of the stats panel where the all-stats trail lands and
        /// the explosion VFX plays.
        /// </summary>
        private const float _allStatsOffset = 600;
        /// <summary>
        /// Builds the header, locked panel and blueprint panel in that order, because
        /// CreateLockedContainer sizes its label from the header's width. The stats panel is added
        /// to the view itself rather than to _leftPanel, and is centred vertically 40 below the
        /// panel's middle and 70 right of the safe-area inset.
        /// </summary>
        void CreateLeftPanel()
        {
            _leftPanel = new ContainerControl();
            AddChild(_leftPanel);
            _leftPanel.AnchorBounds = new Rectangle(0, 0, _leftPanelWidth, AnchorBounds.Height);
            _leftPanel.AnchorReference = AnchorReference.Parent;
            _leftPanel.HAnchor = HorizontalAnchor.LEFT;
            _leftPanel.VAnchor = VerticalAnchor.CENTER;

            CreateLeftPanelHeader();
            CreateLockedContainer();
            CreateBlueprintContainer();
            _carUpgradeStatsPanel = new CarUpgradeStatsPanel(CarUpgradeStatsPanel.CarStatsOrientation.Vertical, 365f, 300f, true);
            _carUpgradeStatsPanel.X = (70 + _safeAreaInsets.Left);
            _carUpgradeStatsPanel.Y = (_leftPanel.AnchorBounds.Height * 0.5f) - (_carUpgradeStatsPanel.AnchorBounds.Height * 0.5f) + 40;
            AddChild(_carUpgradeStatsPanel);
        }
        /// <summary>
        /// A 130-high strip near the bottom of the left panel, holding stars, blueprint progress,
        /// the big blueprint and the rank-up and find buttons.
        /// </summary>
        void CreateBlueprintContainer()
        {

            _bluePrintContainer = new ContainerControl();
            _bluePrintContainer.AnchorBounds = new Rectangle(0, 0, 525 + _safeAreaInsets.Left, _buttonCloseWidth);
            _leftPanel.AddChild(_bluePrintContainer);
            _bluePrintContainer.X = 85;
            _bluePrintContainer.Y = _leftPanel.AnchorBounds.Height - _bluePrintContainer.AnchorBounds.Height - 120;

            // The background starts 150 left of the strip and is 150 wider, so it runs under the
            // blueprint art that overhangs on the left.
            SkewedMask mask = new SkewedMask(_bluePrintContainer.AnchorBounds.Width + 150, _bluePrintContainer.AnchorBounds.Height, 27, false);
            mask.X = -150;
            mask.Tint(0x1C3048);
            _bluePrintContainer.AddChild(mask);

            _carStarDisplay = new CarStarDisplay(AnchorBounds.Width, 37);
            _carStarDisplay.X = 175 + _safeAreaInsets.Left;
            _carStarDisplay.Y = 15;
            _bluePrintContainer.AddChild(_carStarDisplay);



            _blueprintAmountContainer = new ContainerControl();
            _blueprintAmountContainer.AnchorBounds = new Rectangle(0, 0, 280, 90);
            _bluePrintContainer.AddChild(_blueprintAmountContainer);
            _blueprintAmountContainer.X = 140 + _safeAreaInsets.Left;
            _blueprintAmountContainer.Y = _bluePrintContainer.AnchorBounds.Height - _blueprintAmountContainer.AnchorBounds.Height;

            _bluePrintProgression = new LabeledProgressBar("Menus/assets/png/" + Assets.common.progression_bar_blueprin_bg, "Menus/assets/png/" + Assets.common.progression_bar_blueprint, new Rectangle(0, 0, _blueprintAmountContainer.AnchorBounds.Width, _blueprintAmountContainer.AnchorBounds.Height), new Rectangle(0, 0, _blueprintAmountContainer.AnchorBounds.Width - 29, _blueprintAmountContainer.AnchorBounds.Height - 34), new Borders(15, 27, 15, 27), new Borders(0, 15, 0, 15), true, 40, "rajdhani_semibold", 0xFFFFFF);
            _bluePrintProgression.Name = "_bluePrintProgression";
            _bluePrintProgression.X = -12;
            _bluePrintProgression.Y = 15;
            _bluePrintProgression.CurrentValue = 0.5f;
            _blueprintAmountContainer.AddChild(_bluePrintProgression);
            _bluePrintProgression.Fill.X = 15;
            _bluePrintProgression.Fill.Y = 17;
            _bluePrintProgression.IsTextValueRounded = true;
            _bluePrintProgression.AddIcon("Menus/assets/png/" + Assets.common.icon_blueprint, 10);
            _bluePrintProgression.SetIconColor(0xffffff);

            //DBG

            _bluePrintProgression.TouchTap += DBG_AddRemoveBluePrint;

            //DBG

            _blueprintAsset = new BigBlueprint();
            _blueprintAsset.Height = 230;
            // Height is set first and ScaleX then copies ScaleY, which keeps the blueprint art in
            // proportion at 230 high.
            _blueprintAsset.ScaleX = _blueprintAsset.ScaleY;
            _bluePrintContainer.AddChild(_blueprintAsset);
            _blueprintAsset.X = -70 + _safeAreaInsets.Left;
            // Puts 55% of the art above the strip's middle. For example, 65 - 230 × 0.55 = -61.5.
            _blueprintAsset.Y = (_bluePrintContainer.AnchorBounds.Height * 0.5f) - (_blueprintAsset.Height * (1 - (0.45f)));

            _rankUpButton = MenuUtils.CreateNineSliceButton(275, 94, "Menus/assets/png/" + Assets.common.btn_generique_green, LocStringExtensions.LocString("menu.RANK_UP"), 40, 0x3A3532, TextFormatAlign.Right, null, 0, 15f, 20, false, true, "", "rajdhani_semibold", 40);
            _rankUpButton.Name = "RankUpButton";
            _rankUpButton.X = (365 + 6) + _safeAreaInsets.Left;
            _rankUpButton.Y = _bluePrintContainer.AnchorBounds.Height - _rankUpButton.AnchorBounds.Height + 18;
            // Rank-up is registered with MenuInteractions under Customization, and Destroy clears
            // that registration.
            _rankUpButton.onClick += OnRankUp;

            _rankUpButton.TutoOffet = -40.0f;
            _bluePrintContainer.AddChild(_rankUpButton);
            _interactions.RegisterControl<FancyButton>(MenusTypes.Customization, _rankUpButton);

            _findButton = MenuUtils.CreateFinderButton(140f);
            _findButton.Name = "FindBlueprintButton";
            // Sits almost where the rank-up button is. RefreshBlueprints always shows at most one
            // of the two.
            _findButton.X = _rankUpButton.X - 2;
            _findButton.Y = _bluePrintContainer.AnchorBounds.Height - _findButton.Height + _hMargins;
            _findButton.TouchTap += OnFind;
            _bluePrintContainer.AddChild(_findButton);
        }

        /// <summary>
        /// Opens the blueprint finder for this car. CarInfos stays null when the car info is not
        /// the concrete CarInfo type.
        /// </summary>
        void OnFind(object sender, TouchEventArgs touchEvent)
        {
            RootManager root = DisplayObjectUtilities.GetRoot(Stage);
            PopupBluprintFinderArgs popupArgs = new PopupBluprintFinderArgs();
            popupArgs.CarInfos = _carInfo as Game.Components.PlayerProfile.PlayerProgressionComponent.CarInfo;
            root.PopupManager.ShowPopup(new PopupData(typeof(BlueprintFinderPopup), popupArgs));

        }
        /// <summary>
        /// Needs the cheat instance and at least one token flag. It adds one token of the next-rank
        /// cost, then redraws the blueprint progress and hint.
        /// </summary>
        void DBG_AddRemoveBluePrint(object sender, TouchEventArgs touchEvent)
        {
            var cheatRef = GameplayCheatComponent.Inst;
            if (cheatRef != null && (GameplayCheatComponent.INV_IncrementToken || GameplayCheatComponent.INV_DecrementToken))
            {
                var rankCost = _carInfo.NextRankCostTable[0];
                int token = Game.GameDll.World.GetInventoryProfile().GetToken(rankCost.Token.ID);
                cheatRef.GiveToken(rankCost.Token.ID, 1);
                RefreshBlueprints();
            }
        }
        /// <summary>
        /// Hides rank-up at once, so it cannot be tapped twice while the action runs.
        /// RefreshBlueprints shows it again later.
        /// </summary>
        void OnRankUp()
        {
            _rankUpButton.Visible = false;
            // An unlocked car goes through the confirmation popup, and its result is handled in
            // OnCurrentPopupClose. A locked car is paid for right away and goes straight to the
            // unlock popup.
            if (_carInfo.IsUnlocked)
            {
                CarUpArgs stt = new CarUpArgs();
                stt.CarInfo = _carInfo;
                stt.Mode = CarRankOrTierUpPopup.CarUpMode.Rank;
                stt.MenuInteractions = _interactions;
                DisplayObjectUtilities.GetRoot(Stage).PopupManager.ShowPopup(new PopupData(typeof(CarRankOrTierUpPopup), stt));
                _interactions?.StateChanged(MenusTypes.CarUpgradePopup, MenuInteractions.MenuStates.Shown);
                DisplayObjectUtilities.GetRoot(Stage).PopupManager.CurrentPopupClose += OnCurrentPopupClose;
            }
            else
            {
                PlayerProgressionComponent playerProfilePerformance = GameExt.GetPlayerProgression(Game.GameDll.World);
                playerProfilePerformance.PayForCarRankUp(_carInfo);

                PopupCarUnlockData data = new PopupCarUnlockData();

                RootManager root = DisplayObjectUtilities.GetRoot(Stage);

                // The top menu's parameters are read before PopAllAbove removes menus above the
                // HUD, so the unlock popup can reopen the race career or trials selection.
                if (root.MenuStack.Top is RaceCareerMenu)
                {
                    RaceCareerMenuArgs raceSelectionArgs = (root.MenuStack.Top as RaceCareerMenu).GetParams();
                    data.raceCareerMenuArgs = raceSelectionArgs;
                }
                else if (root.MenuStack.Top is TrialsRaceSelection)
                {
                    TrialsRaceSelectionMenuArg trialSelectionArgs = (root.MenuStack.Top as TrialsRaceSelection).GetParams();
                    data.trialsRaceSelectionMenuArg = trialSelectionArgs;
                }

                root.MenuStack.PopAllAbove(typeof(HUD.HUD));
                data.carData = _carInfo.Data;
                data.Interactions = _interactions;
                root.PopupManager.ShowPopup(new PopupData(typeof(CarUnlockPopup), data));
            }
        }

        /// <summary>
        /// Every popup close reaches this handler, so it filters for the rank/tier popup and then
        /// unsubscribes itself. An unlock result moves to the unlock popup. A confirmed upgrade
        /// plays the rank or tier animation, whose callbacks refresh the widgets. Any other result,
        /// such as a cancel, refreshes everything at once, which also brings back the rank-up
        /// button hidden in OnRankUp.
        /// </summary>
        void OnCurrentPopupClose(PopupEventArgs e)
        {
            if (e.type == typeof(CarRankOrTierUpPopup))
            {
                _interactions?.StateChanged(MenusTypes.CarUpgradePopup, MenuInteractions.MenuStates.Hidden);
                PopupManager currentPopupManager = DisplayObjectUtilities.GetRoot(Stage)?.PopupManager;
                if (currentPopupManager != null)
                    currentPopupManager.CurrentPopupClose -= OnCurrentPopupClose;
                CarUpClosingArgs args = e.data as CarUpClosingArgs;
                if (args.IsUnlock)
                {
                    RootManager roots = DisplayObjectUtilities.GetRoot(Stage);
                    roots.MenuStack.PopAllAbove(typeof(HUD.HUD));
                    PopupCarUnlockData data = new PopupCarUnlockData();
                    data.carData = _carInfo.Data;
                    data.Interactions = _interactions;
                    roots.PopupManager.ShowPopup(new PopupData(typeof(CarUnlockPopup), data));
                }
                else if (args.ConfirmedUpgrade)
                {
                    if (args.Mode == CarRankOrTierUpPopup.CarUpMode.Rank)
                    {
                        StartRankUpAnim();
                        HUDTrackerUtils.Tracker?.CustomEvent("CarUpgradeView", "StartRankUpAnim");
                    }
                    else
                    {
                        StartTierUpAnim();
                        HUDTrackerUtils.Tracker?.CustomEvent("CarUpgradeView", "StartTierUpAnim");
                    }
                }
                else
                {
                    RefreshBlueprints();
                    RefreshCarInfo(false);
                    RefreshRecipe(false);
                }
            }
        }
        /// <summary>
        /// Sends three trails, each delayed by its fourth argument of 0, 350 and 700: to the PR
        /// box, to the all-stats point and to the centre of the blueprint strip. Each trail's
        /// callback runs when it arrives.
        /// </summary>
        void StartRankUpAnim()
        {
            _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.Pr, new Vector2(_prBox.X, _prBox.Y), PrAnim, 0);
            _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.AllStats, new Vector2(_carUpgradeStatsPanel.X + _carUpgradeStatsPanel.AnchorBounds.Width + _allStatsOffset, _carUpgradeStatsPanel.Y + _carUpgradeStatsPanel.AnchorBounds.Height * 0.5f), StatsAnim, 350);
            _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.Stars, new Vector2(_bluePrintContainer.X + _bluePrintContainer.AnchorBounds.Width * 0.5f, _bluePrintContainer.Y + _bluePrintContainer.AnchorBounds.Height * 0.5f), StarAnim, 700);
        }

        /// <summary>
        /// Plays the PR VFX and tweens AnimatedPr to the car's new power rating over 1000 with a
        /// quartic ease-out. When the tween completes, OnAnimComplete redraws everything from the
        /// car data.
        /// </summary>
        void PrAnim(CarUpgradeTrail.Destination destination)
        {
            StartPrVfx();
            _prAnim = Tween.To(this, 1000, new TweenProperties(new { AnimatedPr = _carInfo.Stats.ToPowerRating() }, 0, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut){OnComplete = OnAnimComplete});
        }

        /// <summary>
        /// Stat indices 0 to 3 are acceleration, top speed, grip and braking, the same order as the
        /// recipe switch in RefreshRecipe. Each single-stat arrival animates only that row. The
        /// all-stats arrival sets off the explosion and sends four new trails from the explosion
        /// point to each row, staggered by 0, 150, 300 and 450, and each of those trails comes back
        /// here with its own destination.
        /// </summary>
        void StatsAnim(CarUpgradeTrail.Destination destination)
        {
            switch (destination)
            {
                case CarUpgradeTrail.Destination.Acceleration:
                    {
                        _carUpgradeStatsPanel.SetContent(_carInfo.Stats, true, true, 0);
                        break;}
                case CarUpgradeTrail.Destination.TopSpeed:
                    {
                        _carUpgradeStatsPanel.SetContent(_carInfo.Stats, true, true, 1);
                        break;}
                case CarUpgradeTrail.Destination.Grip:
                    {
                        _carUpgradeStatsPanel.SetContent(_carInfo.Stats, true, true, 2);
                        break;}
                case CarUpgradeTrail.Destination.Braking:
                    {
                        _carUpgradeStatsPanel.SetContent(_carInfo.Stats, true, true, 3);
                        break;}
                case CarUpgradeTrail.Destination.AllStats:
                    {
                        TriggerExplosionOfStats();
                        _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.Acceleration, GetStatsPosition(CarUpgradeTrail.Destination.Acceleration), StatsAnim, 0, _carUpgradeStatsPanel.X + _carUpgradeStatsPanel.AnchorBounds.Width + _allStatsOffset, _carUpgradeStatsPanel.Y + _carUpgradeStatsPanel.AnchorBounds.Height * 0.5f);
                        _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.TopSpeed, GetStatsPosition(CarUpgradeTrail.Destination.TopSpeed), StatsAnim, 150, _carUpgradeStatsPanel.X + _carUpgradeStatsPanel.AnchorBounds.Width + _allStatsOffset, _carUpgradeStatsPanel.Y + _carUpgradeStatsPanel.AnchorBounds.Height * 0.5f);
                        _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.Grip, GetStatsPosition(CarUpgradeTrail.Destination.Grip), StatsAnim, 300, _carUpgradeStatsPanel.X + _carUpgradeStatsPanel.AnchorBounds.Width + _allStatsOffset, _carUpgradeStatsPanel.Y + _carUpgradeStatsPanel.AnchorBounds.Height * 0.5f);
                        _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.Braking, GetStatsPosition(CarUpgradeTrail.Destination.Braking), StatsAnim, 450, _carUpgradeStatsPanel.X + _carUpgradeStatsPanel.AnchorBounds.Width + _allStatsOffset, _carUpgradeStatsPanel.Y + _carUpgradeStatsPanel.AnchorBounds.Height * 0.5f);
                        break;}

            }
        }

        /// <summary>
        /// Restarts the explosion from the beginning. It is enabled, given a zero-length update,
        /// marked to advance, and played at normal speed from time 0.
        /// </summary>
        void TriggerExplosionOfStats()
        {
            _statsExplosionVfx.GameObject.Enabled = true;
            _statsExplosionVfx.AnimatorComponent.FakeUpdate(0.0f);
            _statsExplosionVfx.NeedsAdvance = true;
            _statsExplosionVfx.AnimatorComponent.TimeScale = 1;
            _statsExplosionVfx.AnimatorComponent.Time = 0;
        }


        /// <summary>
        /// Returns the stats panel's left edge, at the vertical middle of the stat's row, in this
        /// view's space. Any other destination gives (0, 0).
        /// </summary>
        Vector2 GetStatsPosition(CarUpgradeTrail.Destination destination)
        {
            Vector2 position = new Vector2(0, 0);
            switch (destination)
            {
                case CarUpgradeTrail.Destination.Acceleration:
                    {
                        position = new Vector2(_carUpgradeStatsPanel.X, _carUpgradeStatsPanel.Y + _carUpgradeStatsPanel.AccelerationEntry.Y + _carUpgradeStatsPanel.AccelerationEntry.AnchorBounds.Height * 0.5f); break;
                    }
                case CarUpgradeTrail.Destination.TopSpeed:
                    {
                        position = new Vector2(_carUpgradeStatsPanel.X, _carUpgradeStatsPanel.Y + _carUpgradeStatsPanel.TopSpeedEntry.Y + _carUpgradeStatsPanel.TopSpeedEntry.AnchorBounds.Height * 0.5f); break;
                    }
                case CarUpgradeTrail.Destination.Grip:
                    {
                        position = new Vector2(_carUpgradeStatsPanel.X, _carUpgradeStatsPanel.Y + _carUpgradeStatsPanel.GripEntry.Y + _carUpgradeStatsPanel.GripEntry.AnchorBounds.Height * 0.5f); break;
                    }
                case CarUpgradeTrail.Destination.Braking:
                    {
                        position = new Vector2(_carUpgradeStatsPanel.X, _carUpgradeStatsPanel.Y + _carUpgradeStatsPanel.BrakingEntry.Y + _carUpgradeStatsPanel.BrakingEntry.AnchorBounds.Height * 0.5f); break;
                    }
            }
            return position;
        }



        /// <summary>
        /// This method and OnFadeOutComplete call each other, so the glow fades between 1 and 0
        /// every 750 until _buttonGlowAnim is stopped. _buttonGlowAnim always holds the latest
        /// tween, which is the one Stop has to reach.
        /// </summary>
        void OnFadeInComplete(object sender)
        {
            _buttonGlowAnim = Tween.To(_buttonGlow, 0.75f * 1000f, new TweenProperties(new { Alpha = 0.0f }, 0f, Easing.Quartic.EaseOut) { OnComplete = OnFadeOutComplete });
        }

        void OnFadeOutComplete(object sender)
        {
            _buttonGlowAnim = Tween.To(_buttonGlow, 0.75f * 1000f, new TweenProperties(new { Alpha = 1f }, 0f, Easing.Quartic.EaseOut) { OnComplete = OnFadeInComplete });
        }
        /// <summary>
        /// Called when the star trail arrives. The star display runs its own animation.
        /// </summary>
        void StarAnim(CarUpgradeTrail.Destination destination)
        {
            _carStarDisplay.StartStarAnim();
        }

        /// <summary>
        /// Runs when the PR tween ends. It redraws everything from the car data, including the tier
        /// label that fromRefresh updates skip.
        /// </summary>
        void OnAnimComplete(object sender)
        {
            RefreshPr();
            RefreshBlueprints();
            RefreshCarInfo(false);
            RefreshRecipe(false);
        }


        void StartPrVfx()
        {
            _prFeedbackVfx.GameObject.Enabled = true;
            _prFeedbackVfx.AnimatorComponent.FakeUpdate(0.0f);
            _prFeedbackVfx.NeedsAdvance = true;
            _prFeedbackVfx.AnimatorComponent.TimeScale = 1;
            _prFeedbackVfx.AnimatorComponent.Time = 0;
        }
        /// <summary>
        /// Follows the rank-up sequence, but the third trail goes to the centre of the tier strip
        /// and calls RefreshTier instead of the star animation.
        /// </summary>
        void StartTierUpAnim()
        {
            _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.Pr, new Vector2(_prBox.X, _prBox.Y), PrAnim, 0);
            _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.AllStats, new Vector2(_carUpgradeStatsPanel.X + _carUpgradeStatsPanel.AnchorBounds.Width + _allStatsOffset, _carUpgradeStatsPanel.Y + _carUpgradeStatsPanel.AnchorBounds.Height * 0.5f), StatsAnim, 350);
            _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.Tier, new Vector2(_tierContainer.X + _tierContainer.AnchorBounds.Width * 0.5f, _tierContainer.Y + _tierContainer.AnchorBounds.Height * 0.5f), RefreshTier, 700);
        }

        /// <summary>
        /// Redraws the recipe items and the upgrade button when the tier trail arrives, then plays
        /// the tier VFX.
        /// </summary>
        void RefreshTier(CarUpgradeTrail.Destination destination)
        {
            RefreshRecipe(false);
            StartTierVfx();
        }

        void StartTierVfx()
        {
            _tierFeedbackVfx.GameObject.Enabled = true;
            _tierFeedbackVfx.AnimatorComponent.FakeUpdate(0.0f);
            _tierFeedbackVfx.NeedsAdvance = true;
            _tierFeedbackVfx.AnimatorComponent.TimeScale = 1;
            _tierFeedbackVfx.AnimatorComponent.Time = 0;
        }

        /// <summary>
        /// Centres a 500 by 500 box in the left panel. The lock icon and level label are centred on
        /// it later, in RefreshCarInfo.
        /// </summary>
        void CreateLockedContainer()
        {
            _lockedContainer = new ContainerControl();
            _lockedContainer.AnchorBounds = new Rectangle(0, 0, 500, 500);
            _lockedContainer.X = _leftPanel.AnchorBounds.Width * 0.5f - _lockedContainer.AnchorBounds.Width * 0.5f;
            _lockedContainer.Y = _leftPanel.AnchorBounds.Height * 0.5f - _lockedContainer.AnchorBounds.Height * 0.5f;
            _leftPanel.AddChild(_lockedContainer);
            _lockedIco = new BitmapBase();
            _lockedIco.Img = "Menus/assets/png/" + Assets.amp.lock_glow;
            _lockedIco.Width = 100;
            _lockedIco.ScaleY = _lockedIco.ScaleX;
            _lockedContainer.AddChild(_lockedIco);
            _lockedLabel = new TextBase();
            _lockedLabel.Name = "_lockedLabel";
            _lockedLabel.FontSize = 50;
            _lockedLabel.Height = _lockedIco.Height;
            // Uses the header width (800) as a wide text box, so TextWidth in RefreshCarInfo
            // reflects the real text and the pair can be centred.
            _lockedLabel.Width = _leftPanelHeader.AnchorBounds.Width;

            _lockedLabel.FontName = "rajdhani_semibold";
            _lockedLabel.TextColor = 0xB8F1FF;
            _lockedLabel.Align = TextFormatAlign.Left;
            _lockedLabel.VAlign = TextFormatVAlign.Bottom;
            _lockedLabel.Filters = TextColors.BlueShadow;
            _lockedLabel.MouseEnabled = false;
            _lockedLabel.Text = "30 000 PR";

            _lockedContainer.AddChild(_lockedLabel);

            _lockedLabel.Y = _lockedIco.Y = (_lockedContainer.AnchorBounds.Height * 0.5f - (_lockedIco.Height * 0.5f));

            // The hint text can use the "white" style for 45-point white spans inside its grey
            // 40-point text.
            var white = new StyleSheet();
            var whiteEntry = new TextFormat { FontSize = 45, Color = 0xffffff };

            white.SetStyle("white", whiteEntry);

            _lockedHintContainer = new ContainerControl();
            // The hint strip spans the area right of the left panel and sits 130 above the bottom.
            // Its background is resized to fit the text in RefreshBlueprints.
            _lockedHintContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width - _leftPanel.AnchorBounds.Width, 60);
            AddChild(_lockedHintContainer);

            _lockedHintBg = new SkewedMask(_lockedHintContainer.AnchorBounds.Width + 17, _lockedHintContainer.AnchorBounds.Height, 17, false);
            _lockedHintBg.Alpha = 0.5f;
            _lockedHintBg.X = (_lockedHintContainer.AnchorBounds.Width * 0.5f) - (_lockedHintBg.Width * 0.5f);
            _lockedHintContainer.AddChild(_lockedHintBg);

            _lockedHint = new TextBase();
            _lockedHint.Name = "_lockedHint";
            _lockedHint.FontSize = 40;
            _lockedHint.Width = _lockedHintContainer.AnchorBounds.Width;
            _lockedHint.Height = _lockedHintContainer.AnchorBounds.Height;

            _lockedHint.FontName = "rajdhani_semibold";
            _lockedHint.TextColor = 0xAFAFAF;
            _lockedHint.Align = TextFormatAlign.Right;
            _lockedHint.VAlign = TextFormatVAlign.Bottom;
            _lockedHint.MouseEnabled = false;
            _lockedHint.Text = "menu.CAR_UPGRADE_LOCKED_HINT";
            _lockedHint.StyleSheet = white;

            _lockedHintContainer.AddChild(_lockedHint);
            _lockedHintContainer.X = AnchorBounds.Width - _lockedHintContainer.AnchorBounds.Width;
            _lockedHintContainer.Y = AnchorBounds.Height - _lockedHintContainer.AnchorBounds.Height - _buttonCloseWidth;
        }

        /// <summary>
        /// Creates exactly four recipe items, indexed 0 to 3. RefreshRecipe hides those beyond the
        /// car's tier cost count. They are registered with MenuInteractions, so _interactions must
        /// already be set.
        /// </summary>
        void CreateRecipeContainer()
        {
            _recipeContainer = new ContainerControl();
            _recipeContainer.AnchorBounds = new Rectangle(0, 0, 1050, 290);
            AddChild(_recipeContainer);
            _recipeContainer.X = AnchorBounds.Width - _recipeContainer.AnchorBounds.Width - 50;
            _recipeContainer.Y = AnchorBounds.Height - _recipeContainer.AnchorBounds.Height - 60;

            _recipeList = new List<CarUpgradeRecipeItem>();
            for (int i = 0; i < 4; i++)
            {
                CarUpgradeRecipeItem item = new CarUpgradeRecipeItem();
                item.Index = i;
                item.TouchTap += OnRecipeTap;
                _recipeList.Add(item);
                _recipeContainer.AddChild(item);
            }
            _interactions.RegisterControl<CarUpgradeRecipeItem>(MenusTypes.CarUpgradeRecipeItem, _recipeList.ToArray());
            // The layout is bound to the recipe container and arranges the four items centred in
            // it.
            HorizontalLayout _hLayout = new HorizontalLayout();
            _hLayout.VAnchor = VerticalAnchor.CENTER;
            _hLayout.HAnchor = HorizontalAnchor.CENTER;
            _hLayout.Container = _recipeContainer;
        }

        /// <summary>
        /// Repeats the size-dependent position formulas from the builders, so it has to be kept in
        /// step with them. Positions that do not depend on the view size are left alone.
        /// </summary>
        void OnResize(object sender, System.EventArgs e)
        {
            AnchorBounds = LocalViewport;
            _leftPanel.AnchorBounds = new Rectangle(0, 0, _leftPanelWidth, AnchorBounds.Height);
            _costContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width - _leftPanel.AnchorBounds.Width, 160);
            _bluePrintContainer.Y = _leftPanel.AnchorBounds.Height - _bluePrintContainer.AnchorBounds.Height - 120;
            _lockedContainer.X = _leftPanel.AnchorBounds.Width * 0.5f - _lockedContainer.AnchorBounds.Width * 0.5f;
            _lockedContainer.Y = _leftPanel.AnchorBounds.Height * 0.5f - _lockedContainer.AnchorBounds.Height * 0.5f;
            _carUpgradeStatsPanel.Y = (_leftPanel.AnchorBounds.Height * 0.5f) - (_carUpgradeStatsPanel.AnchorBounds.Height * 0.5f) + 40;
            _recipeContainer.X = AnchorBounds.Width - _recipeContainer.AnchorBounds.Width - 50;
            _recipeContainer.Y = AnchorBounds.Height - _recipeContainer.AnchorBounds.Height - 60;
            _tierContainer.X = AnchorBounds.Width - _tierContainer.AnchorBounds.Width - 70;
            _tierContainer.Y = _recipeContainer.Y - _tierContainer.AnchorBounds.Height + 10;
            _lockedHintContainer.X = AnchorBounds.Width - _lockedHintContainer.AnchorBounds.Width;
            _lockedHintContainer.Y = AnchorBounds.Height - _lockedHintContainer.AnchorBounds.Height - _buttonCloseWidth;
        }

        void OnRecipeTap(object sender, TouchEventArgs touchEvent)
        {
            // CurrentTarget is the item whose handler fired, which can differ from the control
            // that was actually touched.
            CarUpgradeRecipeItem bullet = touchEvent.CurrentTarget as CarUpgradeRecipeItem;
            if (bullet != null)
            {
                // Only Fulfillable or Insufficient parts open the upgrade popup. Taps in other
                // states do nothing.
                if (bullet.State == PlayerProgressionComponent.ECarInfoTierCostState.Fulfillable || bullet.State == PlayerProgressionComponent.ECarInfoTierCostState.Insufficient)
                {
                    _recipeIndex = bullet.Index;
                    CarUpgradePopupArgs popupTempData = new CarUpgradePopupArgs();
                    popupTempData.CarStats = _carInfo.Stats;
                    popupTempData.CarInfo = _carInfo;
                    // The new stats passed to the popup are the stat difference this one cost
                    // entry would give, taken for the tapped index.
                    popupTempData.NewCarStats = (_carInfo as PlayerProgressionComponent.CarInfo).GetDiffPowerStatsForNextTierCost(_recipeIndex);
                    popupTempData.Token = _carInfo.NextTierCostTable[_recipeIndex];
                    popupTempData.Interaction = _interactions;
                    popupTempData.Index = _recipeIndex;
                    DisplayObjectUtilities.GetRoot(Stage).PopupManager.ShowPopup(new PopupData(typeof(CarUpgradePopup), popupTempData));


                }

            }
        }




        /// <summary>
        /// Stacks the make, the name under it, then the PR box under the name. The country flag,
        /// year and class badge are placed later in RefreshCarInfo, because their positions depend
        /// on the measured text widths.
        /// </summary>
        void CreateLeftPanelHeader()
        {
            _leftPanelHeader = new ContainerControl();
            _leftPanelHeader.AnchorBounds = new Rectangle(0, 0, 800, 300);
            _leftPanel.AddChild(_leftPanelHeader);
            _leftPanelHeader.X = _safeAreaInsets.Left;
            _leftPanelHeader.Y = 135;


            _carYear = new TextBase();
            _carYear.Name = "_carYear";
            _carYear.FontSize = 30;
            _carYear.Height = 50;
            _carYear.Width = _leftPanelHeader.AnchorBounds.Width;

            _carYear.FontName = "rajdhani_semibold";
            _carYear.TextColor = 0xffffff;
            _carYear.Align = TextFormatAlign.Left;
            _carYear.VAlign = TextFormatVAlign.Bottom;
            _carYear.MouseEnabled = false;
            _carYear.Text = "30 000 PR";

            _leftPanelHeader.AddChild(_carYear);



            _carCountry = new BitmapBase();
            _leftPanelHeader.AddChild(_carCountry);



            int buttonWidth = 70;


            _carMake = new TextBase();
            _carMake.Name = "_carMake";
            _carMake.FontSize = 60;
            _carMake.Height = 45;
            _carMake.Width = _leftPanelHeader.AnchorBounds.Width;

            _carMake.FontName = "Raleway_SemiBoldItalic";
            _carMake.TextColor = 0xffffff;
            _carMake.Align = TextFormatAlign.Left;
            _carMake.VAlign = TextFormatVAlign.Bottom;
            _carMake.MouseEnabled = false;
            _carMake.Text = "30 000 PR";
            _carMake.X = buttonWidth + 10;
            _leftPanelHeader.AddChild(_carMake);

            _carName = new TextBase();
            _carName.Name = "_carName";
            _carName.FontSize = 70;
            _carName.Height = 60;
            _carName.Width = _leftPanelHeader.AnchorBounds.Width;

            _carName.FontName = "Raleway_SemiBoldItalic";
            _carName.TextColor = 0xffffff;
            _carName.Align = TextFormatAlign.Left;
            _carName.VAlign = TextFormatVAlign.Bottom;
            _carName.MouseEnabled = false;
            _carName.Text = "30 000 PR";
            _carName.X = buttonWidth;
            _leftPanelHeader.AddChild(_carName);
            // Sits just under the make's rendered text height, pulled up 5 so the two lines stay
            // tight.
            _carName.Y = _carMake.Y + _carMake.TextHeight - 5f;

            _prBox = new ContainerControl();
            _prBox.AnchorBounds = new Rectangle(0, 0, 460, 75);
            _prBox.X = 180;
            _prBox.Y = _carName.Y + _carName.TextHeight + 10;
            _leftPanelHeader.AddChild(_prBox);

            SkewedMask mask = new SkewedMask(_prBox.AnchorBounds.Width, _prBox.AnchorBounds.Height, 17, false);
            mask.X = -17;
            mask.Alpha = 0.5f;
            _prBox.AddChild(mask);

            _prLabel = new TextBase();
            _prLabel.Name = "_prLabel";
            _prLabel.FontSize = 75;
            _prLabel.Width = _prBox.AnchorBounds.Width;
            _prLabel.Height = _prBox.AnchorBounds.Height;

            _prLabel.FontName = "rajdhani_semibold";
            _prLabel.TextColor = 0xffffff;
            _prLabel.Align = TextFormatAlign.Right;
            _prLabel.VAlign = TextFormatVAlign.Bottom;
            _prLabel.MouseEnabled = false;
            _prLabel.Text = "30 000 PR";
            _prLabel.Filters = TextColors.BlueShadow;
            _prBox.AddChild(_prLabel);

            _raceClassDisplay = new BitmapBase();
            _leftPanelHeader.AddChild(_raceClassDisplay);

            CustomizationButton = MenuUtils.CreateBitmapButton(_buttonWidth, _buttonHeight, "Menus/assets/png/" + Assets.collection.btn_customization);
            CustomizationButton.Name = "CustomizationButton";
            CustomizationButton.TouchTap += OnShowCustomization;
            _leftPanelHeader.AddChild(CustomizationButton);
            // Overlaps the right end of the PR box by 13 and is centred on its height, with a 2
            // offset.
            CustomizationButton.X = _prBox.X + _prBox.AnchorBounds.Width - 13;
            CustomizationButton.Y = _prBox.Y + _prBox.AnchorBounds.Height * 0.5f - CustomizationButton.AnchorBounds.Height * 0.5f + 2;
        }

        /// <summary>
        /// Pushes the customization root view with the customization arguments given at push time.
        /// </summary>
        void OnShowCustomization(object sender, TouchEventArgs touchEvent)
        {
            CarDetailViewStack.Push(typeof(CarCustomizationRootView), _data.CustomizationArg);
        }

        /// <summary>
        /// Opens the rank/tier popup in tier mode. On close, OnCurrentPopupClose plays
        /// StartTierUpAnim if the tier-up was confirmed.
        /// </summary>
        void UpgradeCar(object sender, TouchEventArgs touchEvent)
        {
            CarUpArgs popupTempData = new CarUpArgs();
            popupTempData.CarInfo = _carInfo;
            popupTempData.Mode = CarRankOrTierUpPopup.CarUpMode.Tier;
            popupTempData.MenuInteractions = _interactions;

            DisplayObjectUtilities.GetRoot(Stage).PopupManager.ShowPopup(new PopupData(typeof(CarRankOrTierUpPopup), popupTempData));
            DisplayObjectUtilities.GetRoot(Stage).PopupManager.CurrentPopupClose += OnCurrentPopupClose;
        }


        /// <summary>
        /// isSameCar is read before _carId is replaced. A different car redraws its recipe items
        /// without completion animations. When fromRefresh is set, stars, stats, PR and blueprints
        /// are left untouched so the trail callbacks can animate them.
        /// </summary>
        public void SetContent(string carId, Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo carInfo, bool fromRefresh = false)
        {
            bool isSameCar = _carId == carId;

            _carId = carId;
            _carInfo = carInfo;
            RefreshCarInfo(fromRefresh);
            RefreshRecipe(!isSameCar);

            if (!fromRefresh)
            {
                _carStarDisplay.SetContent(carInfo, true, true);
                _carUpgradeStatsPanel.SetContent(_carInfo.Stats, !isSameCar);
                RefreshPr();
                RefreshBlueprints();
            }

            // The recipe, tier, blocker and stats are hidden when the state is None or
            // NeedsUpgrade. The locked panel shows for any state other than Unlocked and
            // UnlockedNeedsUpgrade, and the customization button always takes the opposite
            // visibility.
            _tierContainer.Visible = _recipeContainer.Visible = BlockerScreen.Visible = _carUpgradeStatsPanel.Visible = carInfo.State != Game.Components.PlayerProfile.PlayerProgressionComponent.ECarInfoState.None && carInfo.State != Game.Components.PlayerProfile.PlayerProgressionComponent.ECarInfoState.NeedsUpgrade;



            _lockedHintBg.Visible = _lockedHint.Visible = _lockedContainer.Visible = carInfo.State != Game.Components.PlayerProfile.PlayerProgressionComponent.ECarInfoState.Unlocked && carInfo.State != Game.Components.PlayerProfile.PlayerProgressionComponent.ECarInfoState.UnlockedNeedsUpgrade;



            CustomizationButton.Visible = !_lockedContainer.Visible;

        }

        /// <summary>
        /// Looks up the car's make for the country flag and name. The flag goes 150 right of the
        /// make's measured text, and the year 15 right of the flag. The tier label changes only
        /// when fromRefresh is false. The rank-up button label switches to the unlock text while
        /// the car is locked.
        /// </summary>
        void RefreshCarInfo(bool fromRefresh = false)
        {
            CarMake make = CarMakes.Table.Where(cm => cm.Id == _carInfo.Data.CarMake.Id).FirstOrDefault();

            _raceClassDisplay.Img = "";
            _raceClassDisplay.Img = MenuUtils.GetClassImage(_carInfo.Data.CarClass);
            _raceClassDisplay.Width = 115f;
            _raceClassDisplay.ScaleY = _raceClassDisplay.ScaleX;
            _raceClassDisplay.X = _prBox.X - _raceClassDisplay.Width - 10;
            _raceClassDisplay.Y = _prBox.Y;
            _carCountry.Img = make.Country;
            _carYear.Text = _carInfo.Data.Year.ToString();
            _carCountry.Width = 60;
            _carCountry.ScaleY = _carCountry.ScaleX;
            _carMake.Text = make.NameCaps.LocString();
            _carName.Text = _carInfo.Data.ShortName.LocString().ToLocalUpper();
            _carCountry.Y = 10;
            _carCountry.X = _carMake.X + _carMake.TextWidth + 150;
            _carYear.X = _carCountry.X + _carCountry.Width + 15;

            if (!fromRefresh)
            {
                _tierLabel.Text = ("menu.TIER").LocString(_carInfo.Tier);
            }
            _lockedLabel.Text = ("menu.LEVEL").LocString(_carInfo.Data.Token.UnlockLevel);

            // Centres the icon and label together. For example, with text 200 wide and an icon 100
            // wide, the pair is 310 wide, the icon goes at 250 - 155 = 95 and the label at 95 +
            // 100 + 10 = 205.
            var lockerWidth = (_lockedLabel.TextWidth + 10) + _lockedIco.Width;
            _lockedIco.X = _lockedContainer.AnchorBounds.Width * 0.5f - lockerWidth * 0.5f;
            _lockedLabel.X = _lockedIco.X + _lockedIco.Width + 10;

            TextBase _rankText = _rankUpButton.additionalContent.GetChildByName("Label") as TextBase;
            if (!_carInfo.IsUnlocked)
            {
                _rankText.Text = ("menu.UNLOCK_CAPS").LocString();
            }
            else
            {
                _rankText.Text = ("menu.RANK_UP").LocString();
            }

        }

        /// <summary>
        /// Sets the label and the tween's start value at once, so no animation runs.
        /// </summary>
        void RefreshPr()
        {
            float pr = _carInfo.Stats.ToPowerRating();
            _animatedPr = pr;
            _prLabel.Text = ((int)(Math.Round(pr))).LocNumber() + " " + LocStringExtensions.LocString("menu.PR");
        }

        void RefreshBlueprints()
        {
            PlayerProgressionComponent playerProfilePerformance = GameExt.GetPlayerProgression(Game.GameDll.World);

            int currentToken = 0;
            _blueprintAsset.SetContent(_carInfo.Data);
            // Shows progress only while the car is below its max rank and has a next-rank cost.
            // Only the first cost entry counts. The rank-up button shows when owned tokens reach
            // the cost, and the find button otherwise.
            if (_carInfo.Data.MaxRank != _carInfo.Rank && _carInfo.NextRankCostTable.Count > 0)
            {
                currentToken = Game.GameDll.World.GetInventoryProfile().GetToken(_carInfo.NextRankCostTable[0].Token.ID);

                _bluePrintProgression.MaxValue = _carInfo.NextRankCostTable[0].Amount;
                _bluePrintProgression.CurrentValue = currentToken;
                _rankUpButton.interactable = currentToken >= _carInfo.NextRankCostTable[0].Amount;

                bool maxRankReached = currentToken >= _carInfo.NextRankCostTable[0].Amount;

                _blueprintAmountContainer.Visible = true;
                _rankUpButton.Visible = maxRankReached;
                _findButton.Visible = !_rankUpButton.Visible;
            }
            else
            {
                _rankUpButton.Visible = false;
                _findButton.Visible = false;
                _blueprintAmountContainer.Visible = false;
            }

            // For example, with a cost of 10 and 7 owned, the hint asks for 3 more. With 12 owned
            // the result is -2, which is clamped to 0 and gives the can-unlock text. With no cost
            // table the hint also shows the can-unlock text.
            int blueprintNeeded = 0;

            if (_carInfo.NextRankCostTable.Count != 0)
            {
                blueprintNeeded = _carInfo.NextRankCostTable[0].Amount - currentToken;
            }

            if (blueprintNeeded < 0)
                blueprintNeeded = 0;

            _lockedLabel.Visible = _lockedIco.Visible = false;
            if (blueprintNeeded == 0)
            {
                _lockedHint.Text = ("menu.YOU_CAN_NOW_UNLOCK").LocString(_carInfo.Data.ShortName);
            }
            else
            {
                _lockedHint.Text = ("menu.MISSING_BLUEPRINTS_ONLY").LocString(blueprintNeeded);
            }
            // Sizes the hint background to the text plus 57, then centres it in the hint strip.
            _lockedHintBg.ShapeWidth = _lockedHint.TextWidth + 57;
            _lockedHintBg.X = _lockedHintContainer.AnchorBounds.Width * 0.5f - _lockedHintBg.Width * 0.5f;

            _carStarDisplay.SetContent(_carInfo, true, true);
        }


        /// <summary>
        /// fromSetContent set means a different car was loaded, which suppresses completion
        /// animations. At max tier, with no rank cost left, all four items are shown as completed.
        /// Otherwise each item with a cost entry is filled in, or is animated when it has just
        /// become Fulfilled, and items without one are hidden.
        /// </summary>
        void RefreshRecipe(bool fromSetContent = false)
        {
            bool allCompleted = true;
            bool maxTierReached = ((int)_carInfo.Tier == _carInfo.Data.RealMaxTier && _carInfo.NextRankCostTable.Count == 0);
            for (int i = 0; i < _recipeList.Count; i++)
            {
                CarUpgradeRecipeItem bullet = _recipeList[i];

                if (maxTierReached)
                {
                    bullet.Visible = true;
                    bullet.SetCompleted();
                }
                else
                {
                    bool needsToPlayAnim = false;
                    if (i < _carInfo.NextTierCostTable.Count)
                    {
                        bullet.Visible = true;
                        bullet.CarProject = _carInfo;

                        var tmpState = _carInfo.GetNextTierCostState(i);

                        // Animates only an item that was already filled and has just moved to
                        // Fulfilled on the same car. In that case the item keeps its old content
                        // until PlayCompleteAnim updates it.
                        if (bullet.Data != null && bullet.State != PlayerProgressionComponent.ECarInfoTierCostState.Fulfilled && tmpState == PlayerProgressionComponent.ECarInfoTierCostState.Fulfilled && !fromSetContent)
                        {
                            needsToPlayAnim = true;
                        }
                        else
                        {
                            bullet.SetContent(_carInfo.NextTierCostTable[i], (_carInfo as PlayerProgressionComponent.CarInfo).Stats, (_carInfo as PlayerProgressionComponent.CarInfo).GetDiffPowerStatsForNextTierCost(i), tmpState);
                        }

                        if (needsToPlayAnim)
                        {
                            // The trail starts at the item's bottom centre, converted from
                            // recipe-container space to this view's space through global
                            // coordinates.
                            Vector2 upgradePointGlobal = _recipeContainer.LocalToGlobal(new Vector2(_recipeList[i].X + _recipeList[i].AnchorBounds.Width * 0.5f, _recipeList[i].Y + _recipeList[i].AnchorBounds.Height));
                            upgradePointGlobal = GlobalToLocal(upgradePointGlobal);

                            CarUpgradeTrail.Destination destination = CarUpgradeTrail.Destination.AllStats;
                            // Item indices map to the stat rows in the order StatsAnim uses. For
                            // example, a completed item 2 sends a trail to Grip, and StatsAnim
                            // then animates panel row 2.
                            switch (i)
                            {
                                case 0: { destination = CarUpgradeTrail.Destination.Acceleration; break; }
                                case 1: { destination = CarUpgradeTrail.Destination.TopSpeed; break; }
                                case 2: { destination = CarUpgradeTrail.Destination.Grip; break; }
                                case 3: { destination = CarUpgradeTrail.Destination.Braking; break; }
                            }

                            _carUpgradeAnimManager.SendTrail(CarUpgradeTrail.Destination.Pr, new Vector2(_prBox.X, _prBox.Y), PrAnim, 0);
                            _carUpgradeAnimManager.SendTrail(destination, GetStatsPosition(destination), StatsAnim, 0, upgradePointGlobal.X, upgradePointGlobal.Y, false);

                            bullet.PlayCompleteAnim(_carInfo.NextTierCostTable[i], (_carInfo as PlayerProgressionComponent.CarInfo).GetDiffPowerStatsForNextTierCost(i), tmpState);
                        }


                        if (tmpState != PlayerProgressionComponent.ECarInfoTierCostState.Fulfilled)
                        {
                            allCompleted = false;
                        }
                    }
                    else
                    {
                        bullet.Visible = false;
                    }
                }
            }

            // The tier-up button needs every visible cost Fulfilled and the tier below
            // RealMaxTier. When it shows, it replaces the tier label.
            _btnUpgrade.Visible = allCompleted && !(_carInfo.Tier == _carInfo.Data.RealMaxTier);

            if (_btnUpgrade.Visible == true)
            {
                // Starts the pulse only when the glow was hidden, so repeated refreshes do not
                // start a second pulse on top of the running one.
                if (_buttonGlow.Visible == false)
                {
                    _buttonGlow.Alpha = 1.0f;
                    _buttonGlowAnim = Tween.To(_buttonGlow, 0.75f * 1000f, new TweenProperties(new { Alpha = 0.0f }, 0f, Easing.Circular.EaseOut) { OnComplete = OnFadeOutComplete });
                }
                _buttonGlow.Visible = true;
                _tierLabel.Visible = false;
            }
            else
            {
                _buttonGlow.Visible = false;
                if (_buttonGlowAnim != null)
                    _buttonGlowAnim.Stop();
                _tierLabel.Visible = true;
            }


        }
        #endregion
    }
}
