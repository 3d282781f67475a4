/*
 * Builds a racing-event screen inside a large top-bar window and fills it from a cup through
 * SetContent. The window content holds two overlapping panels: a drivers panel with the trophy
 * count, the token bar and one card per driver, and a cooldown panel with a countdown and a skip
 * button. SetContent shows exactly one of the two, based on the cup's state. Buttons do no work
 * here; they raise the public onStartRace, onBuyTokens, onSkipCooldown and onShowRewards
 * delegates. While a cup is cooling down, a Timer refreshes the countdown and skip cost until the
 * next SetContent or until the view leaves the stage.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Data;
using Game.Data.Economy;
using Game.Data.Generic;
using Game.Data.MiniGameEvents;
using Game.Data.MiniGameEvents.Common;
using Game.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Bridges.Inventory;
using UserInterface.Controls;
using UserInterface.Menus.Inventory;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Widgets;
using gRectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;
using gColor32 = Ixtarex.Engine.Color32;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    using SpeedControlCarData = SpeedControlCar;
    using Game.Utils.TokenTables;

    /// <summary>
    /// Screen for one cup at a time; SetContent must be called before it shows any cup data, and it
    /// can be called again to switch cups.
    /// </summary>
    class RaceView : Control
    {
        [FastToken]
        public delegate void StartRace(SpeedControlToken driver);

        [FastToken]
        public delegate void BuyTokens(SpeedControlToken driver);

        [FastToken]
        public delegate void SkipCooldown();

        [FastToken]
        public delegate void ShowRewards();

        /// <summary>
        /// Raised by the green start button on a driver card, with that card's driver token.
        /// </summary>
        [FastField]
        public StartRace onStartRace;

        /// <summary>
        /// Raised by the button on a driver card whose token count is zero, with that card's driver
        /// token.
        /// </summary>
        [FastField]
        public BuyTokens onBuyTokens;

        /// <summary>
        /// Raised by the skip button in the cooldown panel.
        /// </summary>
        [FastField]
        public SkipCooldown onSkipCooldown;

        /// <summary>
        /// Raised by the reward button beside the trophy count.
        /// </summary>
        [FastField]
        public ShowRewards onShowRewards;

        public FancyButton closeButton => _window.closeButton;

        /// <summary>
        /// Arrow buttons on the content edges; no click handler is attached in this class, so
        /// whoever owns the view must wire them.
        /// </summary>
        [FastToken]
        public FancyButton previousCupButton { get; private set; }

        [FastToken]
        public FancyButton nextCupButton { get; private set; }


        [FastField]
        private TopBarWindow _window;

        [FastField]
        private BitmapBase _bg;

        [FastField]
        private Textfield _trophies;

        [FastField]
        private TokenBar _tokenBar;

        [FastField]
        private ContainerControl _driversPanel;
        [FastField]
        private ContainerControl _driversContainer;
        [FastField]
        private HorizontalLayout _driversLayout;
        /// <summary>
        /// Layout constants for the driver cards: the container is 460 high and sits on the bottom
        /// of the content, and the negative spacing makes neighbouring cards overlap by 60.
        /// </summary>
        const float _driversPanelMargins = 0f;
        const float _driversPanelHeight = 460f;
        const float _maxDriverWidth = 1050f;
        const float _driversSpacing = -60f;

        [FastField]
        private ContainerControl _cooldownPanel;
        [FastField]
        private FancyButton _skipButton;
        [FastField]
        private TextWithIcon _payAmount;
        [FastField]
        private Textfield _free;
        [FastField]
        private Textfield _time;
        /// <summary>
        /// Created only while the shown cup is in cooldown; set back to null whenever it is
        /// stopped, so a null check tells whether a countdown is running.
        /// </summary>
        [FastField]
        private Timer _timer;
        /// <summary>
        /// Copied from the cup on entering cooldown; UpdateTime counts down to it.
        /// </summary>
        [FastField]
        private DateTime _readyTime;

        /// <summary>
        /// Cup currently shown; the timer callbacks read its SkipCost, and OnRemoved clears it.
        /// </summary>
        [FastField]
        private SpeedControlEventComponent.ICup _cup;

        /// <summary>
        /// Collects every green start button that CreateDriver builds; exposed read-only through
        /// StartButtonList.
        /// </summary>
        [FastField]
        private List<FancyButton> _startButtonList = new List<FancyButton>();
        public List<FancyButton> StartButtonList => _startButtonList;

        public RaceView(float width, float height)
        {
            // The view's own bounds match the window size passed in.
            AnchorBounds = new gRectangle(0, 0, width, height);

            _window = new TopBarWindow(width, height, "", TopBarWindow.Style.LargeMenu);
            AddChild(_window);

            // Starts with the bronze art; SetContent swaps it by cup index.
            _bg = new BitmapBase(Assets.tle.bg_cupbronze);
            _bg.Width = _window.content.AnchorBounds.Width;
            // Stretched over the content plus the top bar and shifted up by the bar height, so the
            // art also fills behind the title bar.
            _bg.Height = _window.content.AnchorBounds.Height + _window.topBar.AnchorBounds.Height;
            _bg.Y = -_window.topBar.AnchorBounds.Height;
            _window.content.AddChild(_bg);

            _driversPanel = new ContainerControl();
            _driversPanel.AnchorBounds = new gRectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);
            _window.content.AddChild(_driversPanel);

            // The title strip is 435 wide at X -50, so it spans -50 to 385; this 385-wide mask at
            // the same Y cuts off the part left of the panel edge.
            RectangleSprite idTitleMask = new RectangleSprite(new gRectangle(0, 0, 385, 80), gColor32.Black);
            idTitleMask.Y = 60;
            _driversPanel.AddChild(idTitleMask);

            NineSliceSprite idTitleBg = new NineSliceSprite("./Menus/assets/png/" + Assets.tle.title_skew, 435, 80, 0, 20, 0, 20);
            idTitleBg.Alpha = 0.7f;
            idTitleBg.X = -50;
            idTitleBg.Y = 60;
            idTitleBg.Mask = idTitleMask;
            _driversPanel.AddChild(idTitleBg);

            BitmapBase goldCup = new BitmapBase(Assets.tle.img_trophy_gold);
            goldCup.Width = 50;
            // Copying ScaleX into ScaleY keeps the cup's aspect ratio after its width is forced to
            // 50; it is then centred vertically on the title strip.
            goldCup.ScaleY = goldCup.ScaleX;
            goldCup.Y = idTitleBg.Y + (idTitleBg.Height - goldCup.Height) / 2;
            _driversPanel.AddChild(goldCup);

            _trophies = new Textfield();
            _trophies.Width = 240;
            _trophies.Height = idTitleBg.Height;
            _trophies.Y = idTitleBg.Y;
            // Placed 5 to the right of the 50-wide cup icon, so at X 55; SetContent writes
            // "owned/target" into it.
            _trophies.X = goldCup.Width + 5;
            _trophies.FontSize = 50;
            _trophies.FontName = "rajdhani_semibold";
            _trophies.TextColor = 0xffffff;
            _trophies.Multiline = false;
            _trophies.AntiSpillType = AntiSpillType.None;
            _trophies.Align = TextFormatAlign.LEFT;
            _trophies.VAlign = TextFormatVAlign.CENTER;
            _driversPanel.AddChild(_trophies);

            var rewardBtn = MenuUtils.CreateBitmapButton(64, 64, Assets.common.btn_reward, "", "", 50.0f);
            // Sits right after the trophy text, at X 55 + 240 = 295, centred on its height.
            rewardBtn.X = _trophies.X + _trophies.Width;
            rewardBtn.Y = _trophies.Y + (_trophies.Height - rewardBtn.AnchorBounds.Height) / 2;
            rewardBtn.onClick += () => { onShowRewards?.Invoke(); };
            _driversPanel.AddChild(rewardBtn);

            _tokenBar = new TokenBar(_driversPanel.AnchorBounds.Width, 57, 185, 20.0f, HorizontalAnchor.RIGHT);
            // Right-aligned with a 20 margin from the panel's right edge, near the top.
            _tokenBar.X = _driversPanel.AnchorBounds.Width - _tokenBar.AnchorBounds.Width - 20.0f;
            _tokenBar.Y = 10.0f;
            _driversPanel.AddChild(_tokenBar);

            Textfield info = new Textfield();
            info.X = 10;
            info.Width = _driversPanel.AnchorBounds.Width - 20;
            info.Height = 50;
            info.FontSize = 40;
            info.FontName = "rajdhani_semibold";
            info.TextColor = 0xffffff;
            info.AntiSpillType = AntiSpillType.None;
            info.Align = TextFormatAlign.LEFT;
            info.VAlign = TextFormatVAlign.CENTER;
            info.Text = Game.Utils.LocStringExtensions.LocString("menu.RACE_TO_GET_TROPHIES");
            _driversPanel.AddChild(info);

            _driversContainer = new ContainerControl();
            _driversContainer.AnchorBounds = new gRectangle(0, 0, _driversPanel.AnchorBounds.Width - _driversPanelMargins, _driversPanelHeight);
            _driversContainer.X = _driversPanelMargins;
            // Anchored so the 460-high card row ends at the bottom of the content area.
            _driversContainer.Y = _window.content.AnchorBounds.Height - _driversPanelHeight;
            _driversPanel.AddChild(_driversContainer);

            _driversLayout = new HorizontalLayout();
            // Cards are centred horizontally and bottom-aligned, with the negative spacing giving
            // the overlap; SetContent calls UpdateLayout after adding cards.
            _driversLayout.HAnchor = HorizontalAnchor.CENTER;
            _driversLayout.VAnchor = VerticalAnchor.BOTTOM;
            _driversLayout.HSpacing = _driversSpacing;
            _driversLayout.Container = _driversContainer;

            _cooldownPanel = new ContainerControl();
            // Same size and position as the drivers panel; only one of them is made visible in
            // SetContent.
            _cooldownPanel.AnchorBounds = new gRectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);
            _window.content.AddChild(_cooldownPanel);

            NineSliceSprite cooldownBg = new NineSliceSprite("./Menus/assets/png/" + Assets.tle.bg_race_grey, 1330, 270, 0, 62, 0, 62);
            // The 1330x270 backdrop is centred horizontally and ends 30 above the bottom of the
            // content.
            cooldownBg.X = (_cooldownPanel.AnchorBounds.Width - cooldownBg.Width) / 2;
            cooldownBg.Y = _cooldownPanel.AnchorBounds.Height - cooldownBg.Height - 30;
            _cooldownPanel.AddChild(cooldownBg);


            Textfield newRacesIn = new Textfield();
            newRacesIn.Width = _cooldownPanel.AnchorBounds.Width;
            newRacesIn.Height = 120;
            // Placed directly above the backdrop, with its bottom touching the backdrop's top.
            newRacesIn.Y = cooldownBg.Y - newRacesIn.Height;
            newRacesIn.FontSize = 65;
            newRacesIn.FontName = "Raleway_SemiBoldItalic";
            newRacesIn.TextColor = 0xb0fffc;
            newRacesIn.AntiSpillType = AntiSpillType.None;
            newRacesIn.Align = TextFormatAlign.CENTER;
            newRacesIn.VAlign = TextFormatVAlign.CENTER;
            newRacesIn.Text = Game.Utils.LocStringExtensions.LocString("menu.ALL_RACES_COMPLETED");
            _cooldownPanel.AddChild(newRacesIn);
            GlowFilter glow1 = new GlowFilter(new gColor32(25, 76, 190, 255), 6, 6, 2);
            glow1.BlurX = 10;
            glow1.BlurY = 10;
            glow1.Strength = 1.0f;
            newRacesIn.Filters = new Filter[] { glow1 };

            Textfield haveToWait = new Textfield();
            haveToWait.Width = _cooldownPanel.AnchorBounds.Width;
            haveToWait.Height = 60;
            // The label and the countdown below it stack from the backdrop's top: label 60 high,
            // then _time 75 high, then the skip button 10 lower.
            haveToWait.Y = cooldownBg.Y;
            haveToWait.FontSize = 40;
            haveToWait.FontName = "rajdhani_semibold";
            haveToWait.TextColor = 0xffffff;
            haveToWait.AntiSpillType = AntiSpillType.None;
            haveToWait.Align = TextFormatAlign.CENTER;
            haveToWait.VAlign = TextFormatVAlign.BOTTOM;
            haveToWait.Text = Game.Utils.LocStringExtensions.LocString("menu.NEW_RACES_IN");
            _cooldownPanel.AddChild(haveToWait);

            _time = new Textfield();
            _time.Width = _cooldownPanel.AnchorBounds.Width;
            _time.Height = 75;
            _time.Y = haveToWait.Y + haveToWait.Height;
            _time.FontSize = 60;
            _time.FontName = "rajdhani_semibold";
            _time.TextColor = 0xffffff;
            _time.AntiSpillType = AntiSpillType.None;
            _time.Align = TextFormatAlign.CENTER;
            _time.VAlign = TextFormatVAlign.CENTER;
            _cooldownPanel.AddChild(_time);

            // Besides the button, this also hands back the cost label and the free label that
            // UpdateSkipCost toggles.
            _skipButton = MenuUtils.CreateSkipButton(410, 90, out _payAmount, out _free);
            _skipButton.X = (_cooldownPanel.AnchorBounds.Width - _skipButton.AnchorBounds.Width) / 2;
            _skipButton.Y = _time.Y + _time.Height + 10;
            _skipButton.onClick += () => { onSkipCooldown?.Invoke(); };
            _cooldownPanel.AddChild(_skipButton);

            previousCupButton = MenuUtils.CreateBitmapButton(62, 200, Assets.common.icon_arrow);
            previousCupButton.X = 20;
            // Both arrows are centred vertically on the content, then raised by 80.
            previousCupButton.Y = (_window.content.AnchorBounds.Height - previousCupButton.AnchorBounds.Height) / 2 - 80;
            _window.content.AddChild(previousCupButton);

            nextCupButton = MenuUtils.CreateBitmapButton(62, 200, Assets.common.icon_arrow);
            // Mirrored so the same arrow points the other way; with the negative scale it draws
            // leftwards from its X, so it sits 20 from the right edge.
            nextCupButton.ScaleX = -1;
            nextCupButton.X = _window.content.AnchorBounds.Width - 20;
            nextCupButton.Y = (_window.content.AnchorBounds.Height - nextCupButton.AnchorBounds.Height) / 2 - 80;
            _window.content.AddChild(nextCupButton);

            // Leaving the stage stops the countdown timer and drops the cup.
            RemovedFromStage += OnRemoved;
        }

        /// <summary>
        /// Stops a running timer so its ticks no longer touch this view, and forgets the cup.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            _cup = null;
        }

        public void SetContent(SpeedControlEventComponent.ICup cup, InventoryBridge inventory)
        {
            _cup = cup;

            // Any timer from a previously shown cup is stopped first, so only the cup being set
            // drives the countdown.
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }

            _window.SetTitle(_cup.Data.Name);

            // Indices 0, 1 and 2 pick bronze, silver and gold art; any other index keeps whatever
            // background was set before.
            switch(_cup.Index)
            {
                case 0:
                    _bg.Img = Assets.tle.bg_cupbronze;
                    break;
                case 1:
                    _bg.Img = Assets.tle.bg_cupsilver;
                    break;
                case 2:
                    _bg.Img = Assets.tle.bg_cupgold;
                    break;
            }
            // Cooldown hides the driver cards and shows the countdown; any other state shows the
            // cards.
            if (_cup.State == SpeedControlEventComponent.ECupState.COOLDOWN)
            {
                _driversPanel.Visible = false;
                _cooldownPanel.Visible = true;

                _readyTime = _cup.ReadyTime;

                // After the stop above, _timer is null here, so each cooldown SetContent starts a
                // fresh timer whose ticks call OnTimerRefresh.
                if(_timer == null)
                {
                    _timer = new Timer(16);
                    _timer.Start();
                    _timer.Tick += OnTimerRefresh;
                }

                // Called once directly so the countdown and cost are filled in before the first
                // tick.
                UpdateTime();
                UpdateSkipCost();
            }
            else
            {
                _driversPanel.Visible = true;
                _cooldownPanel.Visible = false;

                //Populate with token information
                List<KeyValuePair<Token, Int32> > tokenList = new List<KeyValuePair<Token, Int32>>();
                // Each token of the event's inventory is paired with the player's owned count of
                // it, and the list is handed to the token bar in that order.
                foreach (Token token in _cup.Owner.EventInventory)
                {
                    int amount = inventory.Inventory.GetToken(token);
                    tokenList.Add(new KeyValuePair<Token, int>(token, amount));
                }
                _tokenBar.SetContent(tokenList);

                EventProgression prog = _cup.Owner.CommonProgression;
                Int32 XP = inventory.Inventory.GetToken(_cup.Owner.XPToken);
                // Shows the owned XP token count against the progression's XP, e.g. 120 owned and
                // a target of 500 gives "120/500".
                _trophies.Text = XP + "/" + prog.XP;

                // Cards from an earlier SetContent are removed before the new ones are built.
                _driversContainer.RemoveAllChildren();
                // Widens each card so the overlap is paid back: with n cards, width W and spacing
                // -60, each card gets (W + (n - 1) * 60) / n; for W = 1800 and 3 cards that is
                // 640, and 3 * 640 - 2 * 60 = 1800 fills the row exactly.
                float driversWidth = (_driversContainer.AnchorBounds.Width - ((_cup.DriverInfos.Count() - 1) * _driversSpacing)) / _cup.DriverInfos.Count();
                int driversCount = _cup.DriverInfos.Count();
                for(int i = 0; i < driversCount; ++i)
                {
                    var driverInfo = _cup.DriverInfos.ElementAt(i);
                    // Item1 is the driver token and Item2 says whether that race is completed; the
                    // owned count of the driver token decides which button the card gets.
                    Int32 ownedAmount = inventory.Inventory.GetToken(driverInfo.Item1.DriverToken);

                    // Takes the first scoring row that matches both this cup's id and the driver's
                    // category; its defeat base score is shown as "+score" on the card.
                    int baseScore = SpeedControls.ScoringTable.FirstOrDefault(s => s.Cup?.Id == _cup.Data.Id && s.Category == driverInfo.Item1.Category).DefeatBaseScore;
                    _driversContainer.AddChild(CreateDriver(driversWidth, _driversPanelHeight, driverInfo.Item1, driverInfo.Item2, ownedAmount, baseScore, i));
                }
                // Positions the freshly added cards in the row.
                _driversLayout.UpdateLayout();
            }
        }

        private void OnTimerRefresh(object sender, System.EventArgs e)
        {
            UpdateTime();
            UpdateSkipCost();
        }

        /// <summary>
        /// Remaining time is clamped to zero once server time reaches the ready time, so the label
        /// never shows a negative duration.
        /// </summary>
        private void UpdateTime()
        {
            DateTime now = ServerTime.Now;
            TimeSpan remaining = TimeSpan.Zero;
            if (now < _readyTime)
            {
                remaining = _readyTime - now;
            }
            _time.Text = TextUtilities.FormatTime(remaining);
        }

        private void UpdateSkipCost()
        {
            // With no skip cost entries the button is disabled, and the cost and free labels keep
            // whatever visibility they had.
            if (_cup.SkipCost.Count == 0)
            {
                _skipButton.interactable = false;
            }
            else
            {
                _skipButton.interactable = true;

                // Only the first cost entry is shown. Both labels are hidden first; a null entry
                // leaves both hidden, a positive amount shows the number, and zero or less shows
                // the free label.
                ITokenTableEntry blockCost = _cup.SkipCost[0];
                _payAmount.Visible = false;
                _free.Visible = false;
                if (blockCost != null)
                {
                    if (blockCost.Amount > 0)
                    {
                        _payAmount.Visible = true;
                        _payAmount.SetText(blockCost.Amount.ToString());
                    }
                    else
                    {
                        _free.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one driver card of the given size. The index shapes its background for the
        /// overlap, and the completed flag and owned count decide between a checkmark, a start
        /// button and a buy button.
        /// </summary>
        private ContainerControl CreateDriver(float width, float height, SpeedControlToken driver, bool completed, Int32 ownedAmount, int baseScore, int index)
        {
            ContainerControl root = new ContainerControl();
            root.AnchorBounds = new gRectangle(0, 0, width, height);

            string bg = Assets.tle.bg_race_blue;
            string trophyIcon = Assets.tle.icon_laurel_blue;
            // Street, Sport and Super map to blue, red and yellow art; any other category keeps
            // the blue defaults set above.
            switch (driver.Category)
            {
                case ESpeedControlCategory.Street:
                    bg = Assets.tle.bg_race_blue;
                    trophyIcon = Assets.tle.icon_laurel_blue;
                    break;
                case ESpeedControlCategory.Sport:
                    bg = Assets.tle.bg_race_red;
                    trophyIcon = Assets.tle.icon_laurel_red;
                    break;
                case ESpeedControlCategory.Super:
                    bg = Assets.tle.bg_race_yellow;
                    trophyIcon = Assets.tle.icon_laurel_yellow;
                    break;
            }

            // Clips the background to the card's own bounds, so the extra 60 added below is hidden
            // where cards overlap.
            RectangleSprite mask = new RectangleSprite(new gRectangle(0, 0, width, height), gColor32.Black);
            root.AddChild(mask);

            // Only index 1 gets a background exactly as wide as the card. Index 0 is 60 wider and
            // starts at -60, so its left 60 is clipped; other indices are 60 wider from 0, so
            // their right 60 is clipped.
            NineSliceSprite driverBg = new NineSliceSprite("./Menus/assets/png/" + bg, (index == 1) ? width : width + 60, 290, 0, 62, 0, 62);
            driverBg.X = (index == 0) ? _driversSpacing : 0;
            driverBg.Y = height - driverBg.Height;
            driverBg.Mask = mask;
            root.AddChild(driverBg);

            BitmapBase trophyBg = new BitmapBase(trophyIcon);
            trophyBg.X = 50;
            // The laurel sits on top of the background and overlaps it by 25.
            trophyBg.Y = driverBg.Y - trophyBg.Height + 25;
            root.AddChild(trophyBg);

            TextWithIcon scoreText = new TextWithIcon(trophyBg.Width, trophyBg.Height, "rajdhani_semibold", 60, Assets.tle.img_trophy_gold, 70, -15, TextFormatAlign.CENTER, TextFormatVAlign.CENTER, true);
            scoreText.SetText("+" + baseScore.ToString());
            scoreText.X = trophyBg.X;
            scoreText.Y = trophyBg.Y;
            root.AddChild(scoreText);

            GlowFilter glow1 = new GlowFilter(new gColor32(248, 158, 44, 255), 6, 6, 2);
            glow1.BlurX = 10;
            glow1.BlurY = 10;
            glow1.Strength = 2.0f;
            scoreText.SetGlow(glow1);

            // The card's picture and name come from the first car in the table with the driver's
            // category, not from the driver token.
            SpeedControlCarData car = SpeedControls.CarsTable.Where(c => c.Category == driver.Category).FirstOrDefault();
            string img = car.RefCar.ImagePreviewPath;
            string title = car.RefCar.Token.Name;

            BitmapBase driverImg = new BitmapBase(img);
            // The picture is 60% of the card height (276 for a 460-high card), keeps its aspect
            // ratio, and is centred then pushed 80 to the right.
            driverImg.Height = height * 0.6f;
            driverImg.ScaleX = driverImg.ScaleY;
            driverImg.X = (width - driverImg.Width) / 2 + 80;
            driverImg.Y = 40;
            root.AddChild(driverImg);

            Textfield titleTf = new Textfield();
            titleTf.Width = width - 100;
            titleTf.Height = 50;
            titleTf.X = 50;
            // The car name sits over the bottom of the picture, 5 lower than its bottom edge minus
            // the label height.
            titleTf.Y = driverImg.Y + driverImg.Height - titleTf.Height + 5;
            titleTf.FontSize = 40;
            titleTf.FontName = "Raleway_SemiBoldItalic";
            titleTf.TextColor = 0xffffff;
            titleTf.AntiSpillType = AntiSpillType.None;
            titleTf.Align = TextFormatAlign.CENTER;
            titleTf.VAlign = TextFormatVAlign.CENTER;
            titleTf.Text = title;
            root.AddChild(titleTf);

            float trophyYMargin = 40;
            // This margin makes every button 460 wide whatever the card width: a 640-wide card
            // gives a margin of 90 and a width of 640 - 180 = 460.
            float buttonXMargin = width * 0.5f - 230;
            float buttonHeight = 80;

            // This icon and the "1" label below show the cost of one driver token; they are added
            // only to the start or buy button, not to a completed card.
            BitmapBase trophyIconSmallImg = new BitmapBase(driver.DriverToken.ProductionWheelIcon);
            trophyIconSmallImg.Height = 85;
            trophyIconSmallImg.ScaleX = trophyIconSmallImg.ScaleY;
            trophyIconSmallImg.Y = -15;

            TextBase trophyAmountTf = new TextBase();
            trophyAmountTf.Width = 120;
            trophyAmountTf.Height = buttonHeight;
            trophyAmountTf.FontName = "rajdhani_semibold";
            trophyAmountTf.FontSize = 51;
            trophyAmountTf.Align = TextFormatAlign.LEFT;
            trophyAmountTf.VAlign = TextFormatVAlign.CENTER;
            trophyAmountTf.Text = "1";
            trophyAmountTf.TextColor = 0x0;

            // A completed race shows only a checkmark near the card bottom; it gets no button, so
            // it cannot be started again from here.
            if (completed)
            {
                BitmapBase completedText = new BitmapBase(Assets.common.checkmark);
                completedText.Height = 150;
                completedText.ScaleX = completedText.ScaleY;
                completedText.X = (width - completedText.Width) / 2;
                completedText.Y = height - completedText.Height - 5;
                root.AddChild(completedText);
            }
            else if (ownedAmount > 0)
            {
                // Shown when the player owns at least one driver token; clicking raises
                // onStartRace with this card's driver.
                FancyButton startBtn = MenuUtils.CreateNineSliceButton(width - buttonXMargin * 2, buttonHeight, "./Menus/assets/png/" + Assets.common.btn_generique_green, Game.Utils.LocStringExtensions.LocString("menu.START_RACE_BUTTON"), 51, 0x3a3532, TextFormatAlign.LEFT);
                startBtn.X = buttonXMargin;
                startBtn.Y = height - buttonHeight - trophyYMargin;
                startBtn.onClick += () => { onStartRace?.Invoke(driver); };
                root.AddChild(startBtn);

                // The "1" label is right-aligned 40 from the button's right edge, with the token
                // icon 10 to its left, both inside the button's extra content.
                trophyAmountTf.X = startBtn.AnchorBounds.Width - trophyAmountTf.TextWidth - 40;
                trophyAmountTf.TextColor = 0x3a3532;
                startBtn.additionalContent.AddChild(trophyAmountTf);
                trophyIconSmallImg.X = trophyAmountTf.X - trophyIconSmallImg.Width - 10;
                startBtn.additionalContent.AddChild(trophyIconSmallImg);
                _startButtonList.Add(startBtn);
            }
            else
            {
                // Shown when the player owns none of this driver token; clicking raises
                // onBuyTokens, and the "1" label turns red.
                FancyButton startBtn = MenuUtils.CreateNineSliceButton(width - buttonXMargin * 2, buttonHeight, "./Menus/assets/png/" + Assets.common.btn_generique, Game.Utils.LocStringExtensions.LocString("menu.GET_HELMETS_BUTTON"), 51, 0x3a3532, TextFormatAlign.LEFT);
                startBtn.X = buttonXMargin;
                startBtn.Y = height - buttonHeight - trophyYMargin;
                startBtn.onClick += () => { onBuyTokens?.Invoke(driver); };
                root.AddChild(startBtn);

                trophyAmountTf.X = startBtn.AnchorBounds.Width - trophyAmountTf.TextWidth - 40;
                trophyAmountTf.TextColor = 0xff0000;
                startBtn.additionalContent.AddChild(trophyAmountTf);
                trophyIconSmallImg.X = trophyAmountTf.X - trophyIconSmallImg.Width - 10;
                startBtn.additionalContent.AddChild(trophyIconSmallImg);
            }

            return root;
        }
    }
}
