/*
 * Builds one tile of a racing-series menu for a single car: car image over layered backgrounds,
 * class letter, current-PR box, make and name footer, and an upgrade or find button. The
 * constructor builds the whole display tree once through Init. SetContent then stores the car info
 * and two callbacks and fills the tile through SetCarContent. SetCarContent asks the world's
 * racing progression whether the car may enter the given race and restyles the tile as locked or
 * unlocked. Taps on the hit zone go to the tap callback, taps on either button go to the upgrade
 * callback, and Selected swaps between two backgrounds.
 */
using System;
using Game;
using Game.Components;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Menus;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Racing
{
    public class SeriesRaceEntry : ContainerControl
    {
        /// <summary>
        /// Sets the footer height. It also places the PR box above the footer, narrows the footer
        /// texts and sets the upgrade button's height.
        /// </summary>
        private const float _footerHeight = 100;

        /// <summary>
        /// Trimmed from the car image's width and also passed to the class display.
        /// </summary>
        private const float _carImageOffset = 40;

        /// <summary>
        /// Stays false until SetCarContent runs. After that it mirrors whether the progression
        /// component allows this car in the current race.
        /// </summary>
        public bool IsLocked { get; private set; }

        private bool _selected;

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Both backgrounds use the same slot image, so exactly one of them is shown. Only
                // _bg is tinted, so the selected state shows the image without a tint.
                _selected = value;
                _bg.Visible = !_selected;
                _bgSelected.Visible = _selected;
            }
        }

        private ContainerControl _prBox;

        private TextBase _prRecommendedLabel;

        private TextBase _prValue;

        private BitmapBase _bg, _bgSelected;

        private SkewedMask _hitZone;

        private ContainerControl _carContainer;

        private RaceClassDisplay _raceClassDisplay;

        private BitmapBase _bgUnlocked;

        private BitmapBase _tintScreen, _tintScreenColor;

        private Sprite _carImage;

        private ContainerControl _footer;

        private TextBase _carMake;

        private TextBase _carName;

        private FancyButton _upgradeButton;

        private FancyButton _findButton;

        private Car _carData;

        private PlayerProgressionComponent.ICarInfo _project;

        /// <summary>
        /// Null until SetContent has run.
        /// </summary>
        public PlayerProgressionComponent.ICarInfo Project
        {
            get { return _project; }
        }

        private Action<SeriesRaceEntry> _onUpgrade;

        private Action<SeriesRaceEntry> _onTapItem;

        public SeriesRaceEntry() : base()
        {
            Init();
        }

        public void SetContent(PlayerProgressionComponent.ICarInfo data, Action<SeriesRaceEntry> onUpgrade, Action<SeriesRaceEntry> onTapItem, ref Tuple<RaceChapter, RacingProgression.RaceChapterProg, Race> raceInformations)
        {
            _project = data;
            _onUpgrade = onUpgrade;
            _onTapItem = onTapItem;
            // The car data comes from the car info, so data must not be null.
            _carData = _project.Data;

            // raceInformations is passed by ref unchanged into the progression query.
            SetCarContent(_carData ,ref raceInformations);
        }

        /// <summary>
        /// Can be called on its own; the stored car info and callbacks then keep their earlier
        /// values.
        /// </summary>
        public void SetCarContent(Game.Data.Cars.Car data ,  ref Tuple<RaceChapter, RacingProgression.RaceChapterProg,Race> raceInformations)
        {
            _raceClassDisplay.SetClass(data.CarClass.ClassLetter);

            DrawBitmap(data.ImagePreviewPath);
            var make = data.CarMake;

            // Without a make, the previous make text stays. On first use that is the "FERRARI"
            // placeholder.
            if (make != null)
            {
                _carMake.Text = make.NameCaps.LocString();
            }
            _carName.Text = data.ShortName.LocString().ToLocalUpper();

            var racingProgressionComponent = GameApplication.Instance.World.GetRacingProgression();
            IsLocked = !racingProgressionComponent.IsCarPlayerIsAvailableForThisRace(ref raceInformations, data.CarID);
            var playerCarProg = racingProgressionComponent.GetCarInfo(data.CarID);
            // A car with no progression info shows a locked message in place of a PR. Otherwise
            // the PR is computed for the car's current rank and the localized PR suffix is
            // appended.
            if (playerCarProg == null)
                _prValue.Text = "menu.CAR_LOCKED".LocString();
            else
            {
                _prValue.Text = racingProgressionComponent.GetCarPR(data.CarID, playerCarProg.Rank) + "menu.PR".LocString();
                
            }

            // Exactly one of the two buttons is visible at a time.
            _findButton.Visible = IsLocked;
            _upgradeButton.Visible = !IsLocked;

            if (IsLocked)
            {
                _tintScreenColor.Tint(Color32.ParseHex("#1f1f1f"));
                // Overwrites the name set above. Because the name is set again on every call, an
                // entry that later becomes unlocked gets its name back.
                _carName.Text = "menu.COMPLETE_RESEARCH_PROJECT".LocString();
                _carImage.Desaturate();
                _carImage.Tint(0x000000,0.5f);
                _bg.Tint(0x18181A,1f);
                _bgUnlocked.Tint(0x000000,0.7f);
                _bgUnlocked.Desaturate();
                _prValue.TextColor = 0x4D5154;
                _prRecommendedLabel.TextColor = 0x4D5154;
            }
            else
            {
                // Each branch resets every tint, saturation and text colour the other branch
                // changes. This lets a tile that is reused flip between states cleanly.
                _bg.Tint(0x0E2338,1f);
                // MenuColor is expected as hex digits without the leading '#', which is added
                // here.
                _tintScreenColor.Tint(Color32.ParseHex("#" + data.MenuColor));
                _bgUnlocked.ClearColorTransform();
                _bgUnlocked.SetSaturation(1f);
                _carImage.ClearColorTransform();
                _carImage.SetSaturation(1f);
                _prRecommendedLabel.TextColor = 0xB8F1FF;
                _prValue.TextColor = 0xCFFEAE;
            }
        }

        private void Init()
        {
            // Must come first: CreatePRBox, CreateFooter and both button positions read these
            // bounds.
            AnchorBounds = new Rectangle(0, 0, 405, 375);

            // Must run before CreatePRBox, whose width is read from the car container.
            CreateCarContainer();

            CreatePRBox();

            // Added after the car container and the PR box, so the slot backgrounds sit above them
            // in display order.
            _bg = new BitmapBase();
            _bg.Img = "Menus/assets/png/" + Assets.racing.selected_slot;
            AddChild(_bg);
            _bg.Tint(0x0E2338,1f);

            _bgSelected = new BitmapBase();
            _bgSelected.Img = "Menus/assets/png/" + Assets.racing.selected_slot;
            AddChild(_bgSelected);
            _bgSelected.Visible = false;

            // Sits above the backgrounds. The footer added later has mouse input off, so taps over
            // it still reach this zone. The buttons added later take their own taps.
            _hitZone = new SkewedMask(400, 370, 75);
            // The near-zero alpha keeps the zone visually invisible.
            _hitZone.Alpha = 0.0001f;
            AddChild(_hitZone);
            _hitZone.TouchTap += OnTapItem;

            CreateFooter();

            _upgradeButton = MenuUtils.CreateBitmapButton(120, _footerHeight, "Menus/assets/png/" + Assets.common.btn_upgrade, "", "", 50, 0);
            // Right-aligned with a 10 margin. For a button 120 wide, X = 405 - 120 - 10 = 275.
            _upgradeButton.X = AnchorBounds.Width - _upgradeButton.AnchorBounds.Width - 10;
            _upgradeButton.Y = -10;
            AddChild(_upgradeButton);
            _upgradeButton.TouchTap += OnTapUpgrade;

            // Starts hidden and is shown by SetCarContent only when the car is locked.
            _findButton =  MenuUtils.CreateNineSliceButton(120,100,
                "Menus/assets/png/" + Assets.common.btn_generique_blue, null, 40, 0x3A3532, TextFormatAlign.CENTER,"",0f,0f,20,false,true);
            _findButton.TouchTap += OnFindTap;
            AddChild(_findButton);
            _findButton.Visible = false;
            _findButton.X = AnchorBounds.Width - _findButton.AnchorBounds.Width-20;
            _findButton.Y = -15;
            
            var icon = new BitmapBase();
            icon.Img = Assets.common.icon_find;
            icon.Height = 60;
            // Copies the vertical scale that the 60 height produced, so the icon keeps its aspect
            // ratio.
            icon.ScaleX = icon.ScaleY;
            // Centres the icon on (60, 50), the middle of the 120 by 100 button.
            icon.X = 60 - icon.Width*0.5f;
            icon.Y = 50 - icon.Height*0.5f;
            icon.Tint(0xffffff, 1f);
            // Mouse input is off so taps pass through the icon to the button.
            icon.MouseChildren = icon.MouseEnabled = false;
            ((DisplayObjectContainer)_findButton.additionalContent).AddChild(icon);
        }

        private void CreatePRBox()
        {
            _prBox = new ContainerControl();
            // Width is 385 - 71 = 314.
            _prBox.AnchorBounds = new Rectangle(0, 0, _carContainer.AnchorBounds.Width-71, 70);
            _prBox.X = 37;
            // Y = 375 - 100 - 70 + 11 = 216, so the box overlaps the top of the footer by 11.
            _prBox.Y = AnchorBounds.Height - _footerHeight - _prBox.AnchorBounds.Height + 11f;
            AddChild(_prBox);

            var bg = new SkewedMask(_prBox.AnchorBounds.Width, _prBox.AnchorBounds.Height, 17);
            bg.Alpha = 0.7f;
            ((DisplayObjectContainer)_prBox).AddChild(bg);
            
            // The label and the value each take half the box height, 35. The value is placed at 35
            // - 5 = 30.
            _prRecommendedLabel = new TextBase();
            _prRecommendedLabel.Name = "_prRecommendedLabel";
            _prRecommendedLabel.FontSize = 30;
            _prRecommendedLabel.Width = _prBox.AnchorBounds.Width;
            _prRecommendedLabel.Height = _prBox.AnchorBounds.Height * 0.5f;
            _prRecommendedLabel.FontName = "rajdhani_semibold";
            _prRecommendedLabel.TextColor = 0xB8F1FF;
            _prRecommendedLabel.Align = TextFormatAlign.CENTER;
            _prRecommendedLabel.VAlign = TextFormatVAlign.CENTER;
            _prRecommendedLabel.MouseEnabled = false;
            _prRecommendedLabel.Text = "menu.CURRENT_PR".LocString();
            _prRecommendedLabel.Y = 5;
            ((DisplayObjectContainer)_prBox).AddChild(_prRecommendedLabel);

            _prValue = new TextBase();
            _prValue.Name = "_prValue";
            _prValue.FontSize = 30;
            _prValue.Width = _prBox.AnchorBounds.Width;
            _prValue.Height = _prBox.AnchorBounds.Height * 0.5f;
            _prValue.FontName = "rajdhani_semibold";
            _prValue.TextColor = 0xCFFEAE;
            _prValue.Align = TextFormatAlign.CENTER;
            _prValue.VAlign = TextFormatVAlign.CENTER;
            _prValue.MouseEnabled = false;
            // Placeholder until SetCarContent writes the real PR or the locked message.
            _prValue.Text = "30 000 PR";
            _prValue.Y = _prRecommendedLabel.Height - 5;
            ((DisplayObjectContainer)_prBox).AddChild(_prValue);
        }

        private void OnTapItem(object sender, TouchEventArgs touchEvent)
        {
            _onTapItem?.Invoke(this);
        }
        
        /// <summary>
        /// Calls the same callback as the upgrade button. The callback can read IsLocked to tell
        /// which button was tapped.
        /// </summary>
        private void OnFindTap(object sender, TouchEventArgs touchEvent)
        {
            _onUpgrade?.Invoke(this);
        }
        

        private void OnTapUpgrade(object sender, TouchEventArgs touchEvent)
        {
            _onUpgrade?.Invoke(this);
        }

        private void CreateFooter()
        {
            _footer = new ContainerControl();
            _footer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, _footerHeight);
            // Y = 375 - 100 = 275, the bottom strip of the tile.
            _footer.Y = AnchorBounds.Height - _footer.AnchorBounds.Height;
            // The footer ignores input, so taps on it fall through to the hit zone below.
            _footer.MouseChildren = _footer.MouseEnabled = false;
            AddChild(_footer);
            
            _carMake = new TextBase();
            _carMake.Name = "_carMake";
            _carMake.FontSize = 35;
            // 405 - 100 = 305 wide, leaving the right side of the footer to the button area.
            _carMake.Width = AnchorBounds.Width - _footerHeight;
            _carMake.FontName = "Raleway_SemiBoldItalic";
            _carMake.TextColor = 0xD9E9F6;
            _carMake.Align = TextFormatAlign.LEFT;
            _carMake.VAlign = TextFormatVAlign.CENTER;
            _carMake.AntiSpillType = AntiSpillType.None;
            // Placeholder text, replaced by SetCarContent.
            _carMake.Text = "FERRARI";
            _carMake.MouseEnabled = false;
            _carMake.X = 35;
            _carMake.Y = 30;
            _footer.AddChild(_carMake);

            _carName = new TextBase();
            _carName.Name = "_carName";
            _carName.FontSize = 40;
            _carName.Width = AnchorBounds.Width - _footerHeight;
            _carName.FontName = "Raleway_SemiBoldItalic";
            _carName.AntiSpillType = AntiSpillType.None;
            _carName.TextColor = 0xD9E9F6;
            _carName.Align = TextFormatAlign.LEFT;
            _carName.VAlign = TextFormatVAlign.CENTER;
            _carName.Text = "ITALIA";
            _carName.MouseEnabled = false;
            _carName.X = 30;
            _carName.Y = 65;
            _footer.AddChild(_carName);
        }

        private void DrawBitmap(string path)
        {
            // A null result from loading falls back to the debug no-image bitmap, so the tile
            // always gets a picture.
            BitmapData bitmapData = BitmapData.FromFile(path);
            const int carHorizontalOffset = 35;
            if(bitmapData == null)
                bitmapData = BitmapData.FromFile("Menus/assets/png/" + UserInterface.Assets.debug.no_image);


            // Crops the source to the container's aspect ratio: height = width * 280 / (385 - 35),
            // which is width * 0.8. A 500 by 500 bitmap gives height 400 and vOffset 50, so rows
            // 50 to 450 are drawn.
            var height = bitmapData.Width * (_carContainer.AnchorBounds.Height /
                         (_carContainer.AnchorBounds.Width - carHorizontalOffset));
            var vOffset = (bitmapData.Height - height) / 2f;
            // Cleared before every redraw so repeated SetCarContent calls do not stack fills.
            _carImage.Graphics.Clear();
            _carImage.Graphics.BeginBitmapFill(bitmapData, Matrix.Identity);
            _carImage.Graphics.DrawRect(new Rectangle(0, vOffset, bitmapData.Width, height));
            _carImage.Graphics.EndFill();
            // Shifts the sprite up by vOffset scaled to the final height, then 15 more. In the 500
            // by 500 example this is -50/400 * 280 - 15 = -50, so the crop's top sits at -15.
            _carImage.Y = -vOffset / height * _carContainer.AnchorBounds.Height - 15;
            _carImage.Width = _carContainer.AnchorBounds.Width - carHorizontalOffset - _carImageOffset;
            _carImage.Height = _carContainer.AnchorBounds.Height;
            // Integer division: 35 / 2 gives 17.
            _carImage.X = carHorizontalOffset / 2;
        }

        /// <summary>
        /// Layers the stretched unlocked background, two copies of the tinted-part image, the car
        /// image and the class display, in that draw order. Each bitmap layer is sized to the 385
        /// by 280 container.
        /// </summary>
        private void CreateCarContainer()
        {
            _carContainer = new ContainerControl();
            _carContainer.AnchorBounds = new Rectangle(0, 0, 385, 280);
            _carContainer.X = 30;
            _carContainer.Y = 15;
            AddChild(_carContainer);

            _bgUnlocked = new BitmapBase();
            _bgUnlocked.Name = "_bgUnlocked";
            _bgUnlocked.Img = "Menus/assets/png/" + Assets.collection.bg_unlocked;
            _bgUnlocked.Width = _carContainer.AnchorBounds.Width;
            _bgUnlocked.Height = _carContainer.AnchorBounds.Height;
            _carContainer.AddChild(_bgUnlocked);

            // The untinted copy stays as drawn. SetCarContent recolours only the copy above it.
            _tintScreen = new BitmapBase();
            _tintScreen.Name = "_tintScreen";
            _tintScreen.Img = "Menus/assets/png/" + Assets.collection.tinted_part;
            _tintScreen.Width = _carContainer.AnchorBounds.Width;
            _tintScreen.Height = _carContainer.AnchorBounds.Height;
            _carContainer.AddChild(_tintScreen);
            
            _tintScreenColor = new BitmapBase();
            _tintScreenColor.Name = "_tintScreenColor";
            _tintScreenColor.Img = "Menus/assets/png/" + Assets.collection.tinted_part;
            _tintScreenColor.Width = _carContainer.AnchorBounds.Width;
            _tintScreenColor.Height = _carContainer.AnchorBounds.Height;
            _carContainer.AddChild(_tintScreenColor);
            // Hard-light blending (as TrialChapterView's same layer) lays this layer's tint over the texture beneath it without flattening
            // its shading.
            _tintScreenColor.BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode.HardLight;

            _carImage = new Sprite();
            _carImage.Name = "_carImage";
            _carContainer.AddChild(_carImage);

            _raceClassDisplay = new RaceClassDisplay(67,_carImageOffset);
            _raceClassDisplay.X = 85;
            _raceClassDisplay.Y = 20;
            _carContainer.AddChild(_raceClassDisplay);
        }
    }
}
