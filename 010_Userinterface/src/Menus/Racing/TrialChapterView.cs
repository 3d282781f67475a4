/*
 * Shows one racing trial chapter as a skewed card: a car preview, a performance rating box and a
 * footer, plus a scrolling race list that is only revealed when the card is widened. Init builds
 * the whole display tree once. SetContent is then called, possibly many times, to read the
 * chapter's progress from RacingProgression; it decides locked and paid states, picks the current
 * race and recolours the card. Open and Close change the width and the shared mask. Taps,
 * scrolling and button presses are not handled here: each one calls a callback supplied by the
 * owner, passing this view back.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Input;

using UserInterface.Assets;
using UserInterface.Utilities;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Components.Generic;

using System;
using System.Linq;

using Game.Data;
using Game.Data.Cars;
using Game.Utils;
using Game.Utils.TokenTables;
using Game.Utils.Extensions;
using Game.Components.PlayerProfile;
using Game.Components.Gameplay.MiniGames.racing;

namespace UserInterface.Menus.Racing 
{
	/// <summary>
	/// A tappable chapter card. Its displayed state is only valid after SetContent has run, because
	/// Init fills the texts and the progress bar with initial values only.
	/// </summary>
	public class TrialChapterView : ContainerControl
    {
        public delegate void OnUnFreeze();
        public delegate void OnFreeze();

        /// <summary>
        /// Raised by OnMoveBegin when the race list starts scrolling. Both fields are public and
        /// may be null; they are only called through null-conditional invocation.
        /// </summary>
        public OnUnFreeze UnFreeze;
        /// <summary>
        /// Raised by OnMoveEnd and OnTouchEnd. A single scroll can therefore raise UnFreeze more
        /// than once.
        /// </summary>
        public OnFreeze Freeze;

        private ContainerControl _raceContainer;
        private BitmapBase _raceBg;

        private ScrollingList _raceList;

		private ContainerControl _carContainer;
        private RaceClassDisplay _raceClassDisplay;
        private BitmapBase _bgUnlocked;
        private BitmapBase _tintScreen;
        private BitmapBase _tintScreenColor;
		private Sprite _carImage;
        private BitmapBase _bgLocked;
        private BitmapBase _bg;
        private ContainerControl _prBox;
        private TextBase _prRecommendedLabel;
        private TextBase _prValue;
        private ContainerControl _footer;
        private BitmapBase _footerBg;
        private TextBase _footerLabel;
        private TextBase _footerCarName;
        private LabeledProgressBar _footerProgressBar;
        private FancyButton _upgradeButton;
        private FancyButton _raceButton;
        private FancyButton _payButton;
        private BitmapBase _payIco;
        private TextBase _payAmount;
        private BitmapBase _raceCost;
        private ContainerControl _lockedContainer;
        private TextBase _lockedText;
        private BitmapBase _lockedIco;
        private SkewedMask _skewedMask;
        private SkewedMask _hitzone;
        private Car _carData;
        private RaceChapter _raceChapter; 
        private Race _currentRace;
        /// <summary>
        /// The five callbacks are stored by SetContent. The tap handlers pass this view so the
        /// owner can read CarData, RaceChapter and CurrentRace.
        /// </summary>
        private Action<TrialChapterView> _onTapItem;
        private Action<TrialChapterView> _onUpgradeButton;
        private Action<TrialChapterView> _onFindButton;
        private Action<TrialChapterView> _startRace;
        private Action<TrialChapterView> _onPayButton;
        private FancyButton _findButton;
        /// <summary>
        /// Index from GetLastRaceIndexUnlocked. It is used as the progress bar value, the race list
        /// position and the index of CurrentRace.
        /// </summary>
        private int _lastRaceCompleted = 0;
        private BaseTokenTable _currentRewards;

        private bool _isOpen = false;

        /// <summary>
        /// The negative spacing makes neighbouring race entries overlap horizontally.
        /// </summary>
        private const float _itemsSpacing = -20f;
        /// <summary>
        /// The card is 1295 wide when open and 715 when closed. _skewOffset is taken off both
        /// widths to size the skewed mask: 1145 open and 565 closed.
        /// </summary>
        private const float _openedWidth = 1295f;
        private const float _closedWidth = 715f;
        private const float _carImageOffset = 40f;
        private const float _footerHeight = 240;
        private const float _skewOffset = 150f;

        /// <summary>
        /// True unless progression has info for the chapter's car and its rank meets the level
        /// required for the current race.
        /// </summary>
        public bool IsLocked
        {
            get; private set;
        } = false;

        /// <summary>
        /// Only true when the car is known but its rank is below the required level. It is then set
        /// together with IsLocked.
        /// </summary>
        public bool IsLevelLocked
        {
            get; private set;
        } = false;

        public Car CarData
        {
            get { return _carData; }
        }

        public RaceChapter RaceChapter
        {
            get { return _raceChapter; }
        }

        public Race CurrentRace
        {
            get { return _currentRace; }
        }

        public int LastRaceCompleted
        {
            get { return _lastRaceCompleted; }
        }

        public TrialChapterView()
        {
            // Builds every child before anything else touches the fields. SetContent relies on all
            // of them existing.
            Init();

            // Only the view itself is made non-interactive. Its children, such as the hit zone and
            // the buttons, still take touches.
            MouseEnabled = false;
        }

        public void SetContent(RaceChapter data, Action<TrialChapterView> onTapItem, Action<TrialChapterView> onUpgradeButton, Action<TrialChapterView> startRace, Action<TrialChapterView> onFindButton, Action<TrialChapterView> onPayButton)
        {
            // Update stuff
            _raceChapter = data;
            _onTapItem = onTapItem;
            _onUpgradeButton = onUpgradeButton;
            _onFindButton = onFindButton;
            _onPayButton = onPayButton;
            _startRace = startRace;

            // _carData is null when no entry in Cars.Table matches the chapter's car id. In that
            // case SetCarContent is skipped below.
            _carData = Cars.Table.Where(c => c.Id == data.PlayerCarID).FirstOrDefault();

            RacingProgression rp = GameApplication.Instance.World.GetRacingProgression();
            // Get last race completed in this chapter
            _lastRaceCompleted = rp.GetLastRaceIndexUnlocked(this._raceChapter.RaceChapterID);
            // raceInfo is passed by ref to the progression queries below. Its second item decides
            // between the pay button and the race button.
            var raceInfo = rp.GetRaceInformations(_raceChapter.RaceChapterID, _lastRaceCompleted);

            // Check if the car is locked or not
            IsLocked = true;
            // Lock state is recomputed from scratch on every call. Worked example: rank 3 with 5
            // required keeps IsLocked true and sets IsLevelLocked. Rank 5 with 5 required unlocks.
            // No car info leaves the card locked with IsLevelLocked false.
            IsLevelLocked = false;

            var carInfo = rp.GetCarInfo(data.PlayerCarID);
            if (carInfo != null)
            {
                int carRequired = rp.GetCarLevelRequired(ref raceInfo, data.PlayerCarID);
                if (carInfo.Rank >= carRequired )
                    IsLocked = false;
                else
                    IsLevelLocked = true;
            }

            // Check cost status
            Colorize.ClearColorTransform(_tintScreenColor);
            // Both action buttons sit at the same footer position, so exactly one of them is made
            // visible below.
            _payButton.Visible = false;
            _raceButton.Visible = false;
            // When the race info's second item is null, the pay button is shown. Its icon and
            // amount are filled from the first cost entry only.
            if (raceInfo.Item2 == null)
            {
                var cost = rp.GetCostForRace(ref raceInfo);
                if (cost != null && cost.Count > 0)
                {
                    // The image path is cleared before being set to the first cost token's wheel
                    // icon.
                    _payIco.Img = "";
                    _payIco.Img = cost.ElementAt(0).Token.ProductionWheelIcon;
                    // The icon is sized to the race button height minus 20. ScaleX is then copied
                    // from ScaleY to keep the icon's proportions.
                    _payIco.Height = _raceButton.AnchorBounds.Height - 20;
                    _payIco.ScaleX = _payIco.ScaleY;
                    _payAmount.Text = cost.ElementAt(0).Amount.ToString();
                    // _payAmount is right-aligned across its width, so this places the icon 10
                    // units left of the text. Example: text box 325, icon 55, text 40 gives X =
                    // 325 - 55 - 40 - 10 = 220.
                    _payIco.X = _payAmount.Width - _payIco.Width - _payAmount.TextWidth - 10;
                    _payIco.Y = 10;
                }

                // The pay button is shown even when the cost list is null or empty. It then keeps
                // whatever icon and amount an earlier call set.
                _payButton.Visible = true;
            }
            else
                _raceButton.Visible = true;

            // Without car info, a locked message key is shown. Otherwise the text is the car's PR
            // for its current rank followed by the PR label.
            if (carInfo == null)
                _prValue.Text = IsLevelLocked ? "menu.RACE_LOCKED".LocString() : "menu.CAR_LOCKED".LocString();
            else
                _prValue.Text = rp.GetCarPR(data.PlayerCarID, carInfo.Rank) + "menu.PR".LocString();

            if (_carData != null)
            {

				// Redraws the preview and tints _tintScreenColor, which was cleared above. If
				// _carData is null, the tint stays cleared and the previous preview remains.
				SetCarContent();
                _lockedText.Text = IsLevelLocked ? "menu.UPGRADE_CAR".LocString() : "menu.COMPLETE_RESEARCH_PROJECT".LocString();
			}

            // The bar runs from 0 to the number of races. Example: 2 of 6 unlocked shows value 2
            // of max 6.
            _footerProgressBar.MaxValue = _raceChapter.RaceList.Count;
            _footerProgressBar.CurrentValue = _lastRaceCompleted;

            _raceList.ItemCount = _raceChapter.RaceList.Count;
            // Clamps to the last race once every race is past. Example: 6 races with index 6 gives
            // RaceList[5]. RaceList must not be empty, because Last() throws on an empty sequence.
            _currentRace = (_lastRaceCompleted < _raceChapter.RaceList.Count) ? _raceChapter.RaceList[_lastRaceCompleted] : _raceChapter.RaceList.Last();

            // The locked and unlocked layouts swap: upgrade button, progress bar and slot
            // background versus find button and lock message.
            _upgradeButton.Visible = !IsLocked;
            _findButton.Visible = IsLocked;
            _footerProgressBar.Visible = !IsLocked;
            _bg.Visible = !IsLocked;
            _lockedContainer.Visible = IsLocked;

            // This runs after SetCarContent, so the freshly drawn car image is darkened and
            // desaturated when locked. The else branch undoes both effects, since the same view
            // can be refilled with a different chapter.
            if (IsLocked)
            {
                Colorize.Tint(_bgUnlocked, 0x000000, 0.50f);
                Colorize.Desaturate(_bgUnlocked);

                Colorize.Desaturate(_carImage);
                Colorize.Tint(_carImage, 0x000000, 0.50f);

                Colorize.Desaturate(_raceBg);

                _footerLabel.TextColor = 0x4D5154;
                _footerCarName.TextColor = 0x4D5154;
                _prValue.TextColor = 0x4D5154;
                _prRecommendedLabel.TextColor = 0x4D5154;
            }
            else
            {
                Colorize.ClearColorTransform(_bgUnlocked);
                Colorize.SetSaturation(_bgUnlocked, 1f);

                Colorize.SetSaturation(_carImage, 1f);
                Colorize.ClearColorTransform(_carImage);

                Colorize.SetSaturation(_raceBg, 1f);
                
                _footerLabel.TextColor = 0xD9E9F6;
                _footerCarName.TextColor = 0xD9E9F6;
                _prValue.TextColor = 0xCFFEAE;
                _prRecommendedLabel.TextColor = 0xB8F1FF;
            }

            // An already open card jumps straight to the current race. A closed one is positioned
            // when Open runs.
            if (_isOpen)
                _raceList.Value = _lastRaceCompleted;
        }

        public void Toggle()
        {
            // Locked cards never expand.
            if (IsLocked)
            {
                return;
            }

            if (_isOpen)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        public void Close()
        {
            _isOpen = false;
            // Only the width changes. The mask is resized to match, while the hit zone keeps the
            // shape it got in Init.
            AnchorBounds = new Rectangle(0, 0, _closedWidth, AnchorBounds.Height);

            _skewedMask.ShapeWidth = AnchorBounds.Width - _skewOffset;
        }

        public void Open()
        {
            _isOpen = true;
            // Widening the card and its mask to 1145 uncovers the race container. That container
            // starts at X 565, where the closed mask ends.
            AnchorBounds = new Rectangle(0, 0, _openedWidth, AnchorBounds.Height);

            _skewedMask.ShapeWidth = AnchorBounds.Width - _skewOffset;

            // Value is first set to 0 and then to the last unlocked index, after any scroll in
            // progress is stopped. This repositions the list from the first race. Nothing is done
            // when the index is already 0.
            if (_lastRaceCompleted != 0)
            {
                _raceList.StopMoving();
                _raceList.Value = 0;
                _raceList.Value = _lastRaceCompleted;
            }
        }

        /// <summary>
        /// Expects _carData to be non-null. SetContent only calls it after checking, and it uses
        /// IsLocked as already set there.
        /// </summary>
        public void SetCarContent()
        {
            _raceClassDisplay.SetClass(_carData.CarClass.ClassLetter);

            DrawBitmap(_carData.ImagePreviewPath);

            // Locked cards get a fixed dark tint. Unlocked ones use the car's MenuColor, which is
            // prefixed with # before parsing.
            if (IsLocked)
                Colorize.Tint(_tintScreenColor, Color32.ParseHex("#1f1f1f"));
            else
                Colorize.Tint(_tintScreenColor, Color32.ParseHex("#" + _carData.MenuColor));

            var make = _carData.CarMake;
            _footerLabel.Text = make.NameCaps.LocString();
            _footerCarName.Text = _carData.ShortName.LocString().ToLocalUpper();
        }

        private void DrawBitmap(string path)
        {
            // Falls back to a fixed asset when the preview path does not load.
            var preview = BitmapData.FromFile(path);

            if (preview == null)
                preview = BitmapData.FromFile("Menus/assets/png/" + debug.no_image);

            // The preview is cropped vertically to the car area's proportions. Example: a 1000 x
            // 800 image with height 490 and width 715 - 35 = 680 gives newH = 1000 * 490 / 680 ≈
            // 720.6. The crop starts at y ≈ 39.7, so the middle band is kept.
            int offset = 35;

            float newW = preview.Width;
            float newH = newW * (_carContainer.AnchorBounds.Height / (_closedWidth - offset));

            float y = (preview.Height - newH) / 2f;

            // The sprite is redrawn from scratch each time. Only the cropped band from y to y +
            // newH is filled.
            _carImage.Graphics.Clear();
            _carImage.Graphics.BeginBitmapFill(preview, Matrix.Identity, false);
            _carImage.Graphics.DrawRect(new Rectangle(0, y, preview.Width, newH));
            _carImage.Graphics.EndFill();

            // Setting Height scales newH to 490, so the crop top at y lands at y * 490 / newH.
            // Moving up by that amount puts the band's top at 0, then 15 more. X uses integer
            // division: 35 / 2 = 17, minus 25 gives -8.
            _carImage.Y = -y/newH * _carContainer.AnchorBounds.Height - 15;
            _carImage.Width = _closedWidth - offset - _carImageOffset;
            _carImage.Height = _carContainer.AnchorBounds.Height;
            _carImage.X = (offset / 2) - 25;
        }

        private void Init()
        {
            // Every child below is laid out against this 715 x 720 size, including widths read
            // from AnchorBounds.Width.
            AnchorBounds = new Rectangle(0, 0, _closedWidth, 720);


            _bgLocked = new BitmapBase();
            _bgLocked.Img = "Menus/assets/png/" + racing.bg_carselection_lockedslot;
            _bgLocked.MouseChildren = _bgLocked.MouseEnabled = false;
            _bgLocked.Width = 741;
            _bgLocked.Y = _bgLocked.X = -8;
            AddChild(_bgLocked);

            _bg = new BitmapBase();
            _bg.Visible = false;
            _bg.Img = "Menus/assets/png/" + racing.bg_carselection_slot;
            _bg.Y = -7;
            _bg.MouseChildren = _bg.MouseEnabled = false;
            AddChild(_bg);

            // Creation order is also stacking order. Later children draw above earlier ones, so
            // the car area is at the bottom and the buttons added last are on top.
            CreateCarContainer();
            CreateRaceContainer();
            CreatePrContainer();
            CreateFooter();

            // Create the skewed mask
            _skewedMask = new SkewedMask(AnchorBounds.Width - _skewOffset, AnchorBounds.Height, _skewOffset);
            // A single mask clips the race list area, the PR box and the footer. The car container
            // is not clipped by it.
            AddChild(_skewedMask);

            // Apply it as the mask for all containers
            _raceContainer.Mask = _prBox.Mask = _footer.Mask = _skewedMask;

            // Create the skewed mask for the hit zone
            _hitzone = new SkewedMask(AnchorBounds.Width - _skewOffset, AnchorBounds.Height, _skewOffset);
            // A second skewed shape of the same closed size takes taps on the card. It is almost
            // fully transparent, so it is not seen. It sits above the content and below the
            // buttons added after it.
            _hitzone.TouchTap += OnItemTap;
            _hitzone.Alpha = 0.001f;
            AddChild(_hitzone);

            _upgradeButton = MenuUtils.CreateBitmapButton(120, 100, "Menus/assets/png/" + common.btn_upgrade, "", "", 50f);
            _upgradeButton.TouchTap += OnUpgradeTap;
            AddChild(_upgradeButton);
            // Placed 20 units in from the closed card's right edge. Because of that, the button
            // does not move when the card opens.
            _upgradeButton.X = _closedWidth - _upgradeButton.AnchorBounds.Width - 20;
            _upgradeButton.Y = -15;

            _findButton = MenuUtils.CreateNineSliceButton(120, 100,
                "Menus/assets/png/" + common.btn_generique_blue, 
                null, 
                40, //Size of text
                0x3A3532, //Color of text when not pushed
                TextFormatAlign.Center,
                "",
                0f,0f,
                20, false, true);

            // The find button replaces the upgrade button at the same spot when the card is
            // locked. Init hides it until SetContent decides.
            _findButton.TouchTap += OnFindTap;
            AddChild(_findButton);
            _findButton.Visible = false;
            _findButton.X = _closedWidth - _findButton.AnchorBounds.Width - 20;
            _findButton.Y = -15;

            var findIco = new BitmapBase();
            findIco.Img = common.icon_find;
            findIco.Height = 60;
            findIco.ScaleX = findIco.ScaleY;

            // Centres a 60-high icon in the 120 x 100 button, using half its width and half its
            // height: 60 and 50.
            findIco.X = 60 - findIco.Width * 0.5f;
            findIco.Y = 50 - findIco.Height * 0.5f;

            Colorize.Tint(findIco, 0xffffff);

            findIco.MouseChildren = findIco.MouseEnabled = false;
            _findButton.additionalContent.AddChild(findIco);
        }

        private void OnFindTap(object sender, TouchEventArgs touchEvent)
        {
            // Forwards the tap with this view. It does nothing until SetContent has stored a
            // callback.
            _onFindButton?.Invoke(this);
        }

        private void OnUpgradeTap(object sender, TouchEventArgs touchEvent)
        {
            _onUpgradeButton?.Invoke(this);
        }

        private void OnItemTap(object sender, TouchEventArgs touchEvent)
        {
            // Raised by the hit zone. Opening or closing is left to the owner, for example through
            // Toggle.
            _onTapItem?.Invoke(this);
        }

        private void CreateRaceContainer()
        {
            _raceContainer = new ContainerControl();
            // 715 x 480: the card height minus the footer. X = 1295 - 715 - 15 = 565, so it lies
            // entirely in the part uncovered by opening.
            _raceContainer.AnchorBounds = new Rectangle(0, 0, _closedWidth, AnchorBounds.Height - _footerHeight);
            _raceContainer.X = _openedWidth - _raceContainer.AnchorBounds.Width - 15;
            AddChild(_raceContainer);

            _raceBg = new BitmapBase();
            _raceBg.Img = "Menus/assets/png/" + racing.bg_carselection_extend;
            // Sized to the card height plus 5, which is 725 at this point. The width follows by
            // proportional scaling.
            _raceBg.Height = AnchorBounds.Height + 5;
            _raceBg.ScaleX = _raceBg.ScaleY;
            _raceBg.Y = -9;
            _raceContainer.AddChild(_raceBg);

            HorizontalLayout hLayout = new HorizontalLayout();
            hLayout.HSpacing = _itemsSpacing;
            hLayout.HAnchor = HorizontalAnchor.Right;
            hLayout.VAnchor = VerticalAnchor.Middle;

            // The inner bounds are 465 wide. The outer bounds start 100 to the left and are 615
            // wide.
            var innerBounds = new Rectangle(0, 0, _raceContainer.AnchorBounds.Width - 250, _raceContainer.AnchorBounds.Height);
            var outerBounds = new Rectangle(-100, 0, _raceContainer.AnchorBounds.Width - 100, _raceContainer.AnchorBounds.Height);

            // The list has its own skewed mask, 571 wide with a skew of 100. It is also added to
            // the container as a faint visible shape at alpha 0.2.
            var mask = new SkewedMask(_raceContainer.AnchorBounds.Width - 144, _raceContainer.AnchorBounds.Height, 100);
            mask.MouseChildren = mask.MouseEnabled = false;
            mask.Alpha = 0.2f;

            _raceList = new ScrollingList(typeof(TrialRaceEntry));
            _raceList.Layout = hLayout;
            _raceList.InnerBounds = innerBounds;
            _raceList.OuterBounds = outerBounds;
            _raceList.Mask = mask;

            mask.X = 50;
            _raceList.X = 200;
            _raceList.Y = 20;

            // With Snap on and entries from TrialRaceEntry, the list asks OnRaceData to fill each
            // visible item.
            _raceList.Snap = true;
            _raceList.ItemData += OnRaceData;

            _raceList.MoveBegin += OnMoveBegin;
            _raceList.MoveEnd += OnMoveEnd;

            _raceList.TouchEnd += OnTouchEnd;
            _raceContainer.AddChild(mask);
            _raceContainer.AddChild(_raceList);
        }

        private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            // Ending a touch also unfreezes, not only the end of a move.
            UnFreeze?.Invoke();
        }

        private void OnMoveEnd(object sender, MoveEventArgs e)
        {
            UnFreeze?.Invoke();
        }

        private void OnMoveBegin(object sender, MoveEventArgs e)
        {
            Freeze?.Invoke();
        }

        private void OnRaceData(object sender, ListViewItemEventArgs e)
        {
            // Called per visible index, so entries are filled lazily from current progression. The
            // cast assumes the list was created with TrialRaceEntry items.
            var racingEntry = e.DisplayItem as TrialRaceEntry;

            RacingProgression rp = GameApplication.Instance.World.GetRacingProgression();
            var raceInfo = rp.GetRaceInformations(_raceChapter.RaceChapterID, e.ItemIndex);
            // Each entry shows the reward for the Completition trophy of its own race.
            var reward = rp.GetRaceReward(ref raceInfo, RacingProgression.RaceProg.RaceTrophy.Completition, null);
            racingEntry.SetRewards(reward);
            racingEntry.SetContent(_raceChapter.RaceChapterID, e.ItemIndex, _lastRaceCompleted);
            // Flags the first and last entries. Example: with 6 races, index 0 gets the first flag
            // and index 5 the last.
            racingEntry.SetLines(e.ItemIndex == 0, e.ItemIndex == _raceChapter.RaceList.Count - 1);
        }

        private void CreateCarContainer()
        {
            _carContainer = new ContainerControl();
            _carContainer.Name = "_carContainer";

            // The car area is 695 x 490 and offset 40 to the right. DrawBitmap reads its height to
            // crop the preview.
            _carContainer.AnchorBounds = new Rectangle(0, 0, 695, 490);
            _carContainer.X = _carImageOffset;
            _carContainer.Y = -11;
            _carContainer.MouseEnabled = _carContainer.MouseChildren = false;

            AddChild(_carContainer);

            _bgUnlocked = new BitmapBase();
            _bgUnlocked.Name = "_bgUnlocked";
            _bgUnlocked.Img = collection.bg_unlocked;
            _bgUnlocked.Width = _carContainer.AnchorBounds.Width;
            _bgUnlocked.Height = _carContainer.AnchorBounds.Height;
            _carContainer.AddChild(_bgUnlocked);

            _tintScreen = new BitmapBase();
            _tintScreen.Name = "_tintScreen";
            _tintScreen.Img = collection.tinted_part;
            _tintScreen.Width = _carContainer.AnchorBounds.Width;
            _tintScreen.Height = _carContainer.AnchorBounds.Height;
            _carContainer.AddChild(_tintScreen);

            // A second copy of the tinted part. SetContent and SetCarContent recolour this one,
            // and it is drawn with HardLight blending over the layers below.
            _tintScreenColor = new BitmapBase();
            _tintScreenColor.Name = "_tintScreenColor";
            _tintScreenColor.Img = collection.tinted_part;
            _tintScreenColor.Width = _carContainer.AnchorBounds.Width;
            _tintScreenColor.Height = _carContainer.AnchorBounds.Height;
            _carContainer.AddChild(_tintScreenColor);
            _tintScreenColor.BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode.HardLight;

            _carImage = new Sprite();
			_carImage.Name = "_carImage";
			_carContainer.AddChild(_carImage);

            // The class badge is added after the car image, so it draws on top of the preview.
            _raceClassDisplay = new RaceClassDisplay(67f, _carImageOffset, 35);
            _raceClassDisplay.X = 140f;
            _raceClassDisplay.Y = 30;
            _carContainer.AddChild(_raceClassDisplay);
        }

        private void CreatePrContainer()
        {
            _prBox = new ContainerControl();
            _prBox.AnchorBounds = new Rectangle(0, 0, _closedWidth, 88);
            // Sits just above the footer: 720 - 240 - 88 - 17 = 375.
            _prBox.Y = AnchorBounds.Height - _footerHeight - _prBox.AnchorBounds.Height - 17;
            AddChild(_prBox);

            // Backing shape 618 wide with a small skew, drawn semi-transparent.
            SkewedMask skewedMask = new SkewedMask(_prBox.AnchorBounds.Width - 97, _prBox.AnchorBounds.Height, 20);
            skewedMask.Alpha = 0.7f;
            _prBox.AddChild(skewedMask);

            _prRecommendedLabel = new TextBase();
            _prRecommendedLabel.Name = "_prRecommendedLabel";
            _prRecommendedLabel.FontSize = 30;
            _prRecommendedLabel.Width = _prBox.AnchorBounds.Width;
            // Each text takes half of the 88-high box. The value starts at 44 - 5 = 39,
            // overlapping the label by 5.
            _prRecommendedLabel.Height = _prBox.AnchorBounds.Height * 0.5f;
            _prRecommendedLabel.FontName = "rajdhani_semibold";
            _prRecommendedLabel.TextColor = 0xB8F1FF;
            _prRecommendedLabel.Align = TextFormatAlign.Center;
            _prRecommendedLabel.VAlign = TextFormatVAlign.Middle;
            _prRecommendedLabel.MouseEnabled = false;
            _prRecommendedLabel.Text = "menu.CURRENT_PR".LocString();
            _prRecommendedLabel.Y = 5;
            _prBox.AddChild(_prRecommendedLabel);

            _prValue = new TextBase();
            _prValue.Name = "_prValue";
            _prValue.FontSize = 30;
            _prValue.Width = _prBox.AnchorBounds.Width;
            _prValue.Height = _prBox.AnchorBounds.Height * 0.5f;
            _prValue.FontName = "rajdhani_semibold";
            _prValue.TextColor = 0xCFFEAE;
            _prValue.Align = TextFormatAlign.Center;
            _prValue.VAlign = TextFormatVAlign.Middle;
            _prValue.MouseEnabled = false;
            // Replaced by SetContent with the car's PR or a locked message.
            _prValue.Text = "30 000 PR";
            _prValue.Y = _prRecommendedLabel.Height - 5;
            _prBox.AddChild(_prValue);
        }

        private void CreateFooter()
        {
            _footer = new ContainerControl();
            _footer.AnchorBounds = new Rectangle(0, 0, _openedWidth, _footerHeight);
            // The footer takes the bottom 240 of the card, from Y 480, and spans the full open
            // width. The mask therefore hides its right part while the card is closed.
            _footer.Y = AnchorBounds.Height - _footer.AnchorBounds.Height;
            AddChild(_footer);

            // Create separator
            var separator = new BitmapBase();
            separator.Img = "Menus/assets/png/" + racing.separator;
            separator.X = 575;
            separator.Y = 0;
            _footer.AddChild(separator);

            _footerLabel = new TextBase();
            _footerLabel.Name = "_footerLabel";
            _footerLabel.FontSize = 40;
            // Width comes from the view's width at Init time, which is 715.
            _footerLabel.Width = AnchorBounds.Width;
            _footerLabel.FontName = "Raleway_SemiBoldItalic";
            _footerLabel.TextColor = 0xD9E9F6;
            _footerLabel.Align = TextFormatAlign.Left;
            _footerLabel.VAlign = TextFormatVAlign.Middle;
            _footerLabel.MouseEnabled = false;
            _footerLabel.Text = "TRIALS";
            _footerLabel.X = 80;
            _footerLabel.Y = 45;
            _footer.AddChild(_footerLabel);

            _footerCarName = new TextBase();
            _footerCarName.Name = "_footerCarName";
            _footerCarName.FontSize = 45;
            _footerCarName.Width = AnchorBounds.Width;
            _footerCarName.FontName = "Raleway_SemiBoldItalic";
            _footerCarName.TextColor = 0xD9E9F6;
            _footerCarName.Align = TextFormatAlign.Left;
            _footerCarName.VAlign = TextFormatVAlign.Middle;
            _footerCarName.Text = "FERRARI ITALIA";
            _footerCarName.MouseEnabled = false;
            _footerCarName.X = 70;
            // Stacked from measured text heights, so a font change moves the car name and the
            // progress bar below it.
            _footerCarName.Y = _footerLabel.Y + _footerLabel.TextHeight + 5;
            _footer.AddChild(_footerCarName);

            _footerProgressBar = new LabeledProgressBar(
                "Menus/assets/png/" + common.img_skewed,
                "Menus/assets/png/" + common.img_skewed,
                new Rectangle(0, 0, 460, 37),
                new Rectangle(0, 0, 460, 27), 
                new Borders(0, 11, 0, 11),
                new Borders(0, 11, 0, 11), 
                true, 
                25,
                "rajdhani_semibold",
                0x2D3141);

            _footerProgressBar.Name = "_footerProgressBar";
            _footer.AddChild(_footerProgressBar);

            // 357.5 is half of the closed width. Centring a 460-wide bar there and shifting 60
            // left gives X = 357.5 - 230 - 60 = 67.5.
            _footerProgressBar.X = (357.5f) - _footerProgressBar.AnchorBounds.Width * 0.5f - 60;
            _footerProgressBar.Y = _footerCarName.Y + _footerCarName.TextHeight + 25;
            // Starting value only. SetContent sets the max and current values.
            _footerProgressBar.CurrentValue = 0.5f;
            Colorize.Tint(_footerProgressBar.Fill, 0xBAFF00);
            Colorize.Tint(_footerProgressBar.Bg, 0x587786);
            _footerProgressBar.Fill.X = 5;
            _footerProgressBar.Fill.Y = 5;

            // Create button part
            _raceButton = MenuUtils.CreateNineSliceButton(365, 75,
                "Menus/assets/png/" + common.btn_generique_green,
                "event.race_caps".LocString(),
                40,
                0x3A3532,
                TextFormatAlign.Center,
                null,
                0, 0,
                20, false, true);

            // Placed at 1295 - 365 - 225 = 705, inside the part shown only when open. It is
            // vertically centred: 120 - 37.5 = 82.5.
            _raceButton.X = (_footer.AnchorBounds.Width - _raceButton.AnchorBounds.Width - 225);
            _raceButton.Y = _footer.AnchorBounds.Height * 0.5f - _raceButton.AnchorBounds.Height * 0.5f;
            _footer.AddChild(_raceButton);

            // The out parameters give the fields that SetContent later fills with the cost icon
            // and amount.
            _payButton = CreatePayButton(365, 75,
                "Menus/assets/png/" + common.btn_generique_green,
                "menu.PAY_BTN".LocString(),
                out _payIco, out _payAmount);

            // Same position as the race button, so the two overlap. SetContent makes exactly one
            // of them visible.
            _payButton.X = (_footer.AnchorBounds.Width - _payButton.AnchorBounds.Width - 225);
            _payButton.Y = _footer.AnchorBounds.Height * 0.5f - _payButton.AnchorBounds.Height * 0.5f;
            _footer.AddChild(_payButton);

            // Needs _footer to exist, since the locked container is added to it.
            CreateLockedContainer();

            _payButton.TouchTap += OnTapPay;
            _raceButton.TouchTap += OnTapRace;
        }

        private void OnTapPay(object sender, TouchEventArgs touchEvent)
        {
            _onPayButton?.Invoke(this);
        }

        private void CreateLockedContainer()
        {
            // Create the locked container
            _lockedContainer = new ContainerControl();
            // A 565 x 45 strip placed in the footer. It is shown in place of the progress bar when
            // the card is locked.
            _lockedContainer.AnchorBounds = new Rectangle(0, 0, 565, 45);
            _lockedContainer.X = 60;
            _lockedContainer.Y = 145;
            _footer.AddChild(_lockedContainer);

            _lockedIco = new BitmapBase();
            _lockedIco.Img = "Menus/assets/png/" + common.icon_lock;
            // The lock icon is 35 high, scaled proportionally. The text then starts 15 past its
            // width.
            _lockedIco.Height = _lockedContainer.AnchorBounds.Height - 10;
            _lockedIco.ScaleX = _lockedIco.ScaleY;
            _lockedIco.Y = 10;
            _lockedContainer.AddChild(_lockedIco);
            Colorize.Tint(_lockedIco, 0x4D5154);

            _lockedText = new TextBase();
            _lockedText.Name = "lockedText";
            _lockedText.Width = 450f;
            _lockedText.Height = _lockedContainer.AnchorBounds.Height;
            _lockedText.FontSize = 30;
            _lockedText.Width = AnchorBounds.Width;
            _lockedText.FontName = "Raleway_SemiBoldItalic";
            _lockedText.TextColor = 0x4D5154;
            _lockedText.AntiSpillType = AntiSpillType.None;
            _lockedText.Align = TextFormatAlign.Left;
            _lockedText.VAlign = TextFormatVAlign.Middle;
            _lockedText.Text = "FERRARI ITALIA";
            _lockedText.MouseEnabled = false;
            _lockedContainer.AddChild(_lockedText);
            // Positioned after AddChild, using the icon's scaled width.
            _lockedText.X = _lockedIco.Width + 15;
            _lockedText.Y = 5;

        }

        private void OnTapRace(object sender, TouchEventArgs touchEvent)
        {
            _startRace?.Invoke(this);
        }

        /// <summary>
        /// Builds a nine-slice button with normal, pressed and locked states. It adds a left label,
        /// a right-aligned amount and an empty icon. The icon and amount are returned through out
        /// parameters so SetContent can fill them per chapter.
        /// </summary>
        private FancyButton CreatePayButton(float width, float height, string bg, string text, out BitmapBase icon, out TextBase cost)
        {
            NineSliceSprite normalState = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);
            NineSliceSprite pressedState = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);
            NineSliceSprite lockedState = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);
            // The locked state is desaturated and darkened. The pressed state is only darkened.
            Colorize.Desaturate(lockedState);
            Colorize.Tint(lockedState, 0x000000, 0.2f);

            // Tint the pressed state
            Colorize.Tint(pressedState, 0x000000, 0.2f);

            // Create button
            FancyButton button = new FancyButton(normalState.Width, normalState.Height, normalState, pressedState, lockedState);

            // Layout additional content
            var textField = new Textfield();

            // The label is only added for non-empty text, but the same object is still
            // repositioned below.
            if (!string.IsNullOrEmpty(text))
            {
                textField.FontName = "rajdhani_semibold";
                textField.TextColor = 0x2A3747;
                textField.Align = TextFormatAlign.Left;
                textField.VAlign = TextFormatVAlign.Middle;
                textField.Name = "Label";
                textField.FontSize = 40;
                textField.X = 30.0f;
                textField.Width = button.AnchorBounds.Width;
                textField.Height = button.AnchorBounds.Height;
                textField.AntiSpillType = AntiSpillType.None;
                textField.HtmlText = text;
                button.additionalContent.AddChild(textField);
            }

            cost = new TextBase();
            cost.FontName = "rajdhani_semibold";
            cost.TextColor = 0x2A3747;
            cost.Align = TextFormatAlign.Right;
            cost.VAlign = TextFormatVAlign.Middle;
            cost.Name = "Label";
            cost.FontSize = 40;
            // Right-aligned in 365 - 40 = 325, leaving room at the right edge. SetContent places
            // the icon relative to this width.
            cost.Width = button.AnchorBounds.Width - _carImageOffset;
            cost.Height = button.AnchorBounds.Height;
            cost.AntiSpillType = AntiSpillType.None;
            button.additionalContent.AddChild(cost);

            icon = new BitmapBase();
            button.additionalContent.AddChild(icon);

            // Recomputes the label's X from the icon's right edge, replacing the 30 set above. The
            // label width becomes the rest of the button.
            textField.X = icon.X + icon.Width;
            textField.Width = width - textField.X;

            return button;
        }

    }
}
