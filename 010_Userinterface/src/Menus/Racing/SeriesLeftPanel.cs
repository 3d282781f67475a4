/*
 * Builds a fixed-width side panel for a racing series menu, with a background, a centered column
 * that holds a track label, timer text, separator, track image, recommended PR and race button,
 * and a reward strip at the bottom of that column. The constructor stores the height and then
 * calls Init, which lays out every child once. Init builds the center column before the reward
 * strip, because the strip is added into it and placed from its bounds. UpdateLeftPanel later
 * refreshes the PR, the track number and the first Gold reward entry from a chapter, chapter
 * progress and race tuple. The race button is exposed through RaceButton.
 */
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Linq;
using UserInterface.Controls;
using Game.Data;
using Game.Components.Gameplay.MiniGames.racing;
using UserInterface.Widgets;
using UserInterface.Utilities;

namespace UserInterface.Menus.Racing
{
    public class SeriesLeftPanel : ContainerControl
    {
        #region field_variables_declaration
        private BitmapBase _bg;
        private ContainerControl _centerContainer;

        private TextBase _trackLabel;
        private TextBase _timer;
        private RectangleSprite _separator;

        private BitmapBase _raceTrackImage;
        private TextBase _recommendedLabel;
        private TextBase _prValue;
        private FancyButton _raceButton;
        public FancyButton RaceButton { get { return _raceButton; } }

        private ContainerControl _currencyRewardContainer;
        private BitmapBase _currencyRewardIco;
        private NineSliceSprite _currencyRewardBg;
        private TextBase _rewardLabel;
        private TextBase _rewardQuantity;
        private string _currentClass;

        /// <summary>
        /// Height given to the constructor; it sets the panel bounds, the center column height and
        /// that column's vertical offset.
        /// </summary>
        private float _height;
        #endregion

        #region class_methods_declaration
        /// <summary>
        /// The panel itself ignores the mouse, and _height must be stored before Init reads it.
        /// </summary>
        public SeriesLeftPanel(float height)
        {
            MouseEnabled = false;
            _height = height;
            Init();
        }

        private void Init()
        {
            // Width is fixed at 715, and only the height follows the constructor argument.
            AnchorBounds = new Rectangle(0, 0, 715, _height);

            #region bg

            _bg = new BitmapBase("Menus/assets/png/" + UserInterface.Assets.common.bg_popup_side);
            // ScaleY copies ScaleX so the background keeps its aspect ratio, so its height is not
            // fitted to _height.
            _bg.Width = AnchorBounds.Width;
            _bg.ScaleY = _bg.ScaleX;
            _bg.MouseEnabled = _bg.MouseChildren = false;
            AddChild(_bg);

            #endregion

            // This order matters: CreateCurrencyRewardContainer adds the strip to
            // _centerContainer, which would still be null if the calls were swapped.
            CreateCenterContainer();
            CreateCurrencyRewardContainer();

            // Centers the button horizontally and lifts it 95 above the column's bottom, leaving
            // room for the 60-high reward strip. For example, with height 900 the column is 750
            // high, so a button 75 high sits at Y 750 - 75 - 95 = 580.
            _raceButton.X = _centerContainer.AnchorBounds.Width * 0.5f - _raceButton.AnchorBounds.Width * 0.5f;
            _raceButton.Y = _centerContainer.AnchorBounds.Height - _raceButton.AnchorBounds.Height - 95;

            // The strip sits flush with the column's bottom and is centered, then nudged 15 left:
            // 560 * 0.5 - 385 * 0.5 - 15 = 72.5.
            _currencyRewardContainer.Y = _centerContainer.AnchorBounds.Height - _currencyRewardContainer.AnchorBounds.Height;
            _currencyRewardContainer.X = _centerContainer.AnchorBounds.Width * 0.5f - _currencyRewardContainer.AnchorBounds.Width * 0.5f - 15;
        }

        /// <summary>
        /// The tuple is passed by ref straight on to GetRaceReward.
        /// </summary>
        public void UpdateLeftPanel(string currentClass, ref Tuple<RaceChapter, RacingProgression.RaceChapterProg, Race> raceInformations)
        {
            _currentClass = currentClass;

            RacingProgression RacingProgression = GameApplication.Instance.World.GetRacingProgression();
            // PR is read for the race's first override opponent car if that list has any entries,
            // and otherwise for the chapter's player car. It fills the value shown under the
            // RECOMMENDED label.
            int playerPR = RacingProgression.GetCarPR(raceInformations.Item3.OverrideOpponentCarID.Count > 0 ? raceInformations.Item3.OverrideOpponentCarID[0] : raceInformations.Item1.PlayerCarID, 1);
            // The reward shown is the one for the Gold trophy, and only its first entry is
            // displayed.
            BaseTokenTable reward = RacingProgression.GetRaceReward(ref raceInformations, RacingProgression.RaceProg.RaceTrophy.Gold);

            _prValue.Text = String.Format("{0} PR", playerPR);
            _trackLabel.Text = String.Format("TRACK #{0}", raceInformations.Item3.Index);
            // With an empty reward table, the icon and quantity keep their previous values, which
            // are the coin icon and "1000" before any update.
            if (reward.Count != 0)
            {
                _currencyRewardIco.Img = "";
                _currencyRewardIco.Img = reward.ElementAt(0).Token.ProductionWheelIcon;
                // The height is re-applied after the new image loads, and ScaleX copies ScaleY to
                // keep the icon's aspect ratio.
                _currencyRewardIco.Height = 40;
                _currencyRewardIco.ScaleX = _currencyRewardIco.ScaleY;
                _rewardQuantity.Text = reward.ElementAt(0).Amount.ToString();
            }

            // Runs even with no reward. It puts the icon just left of the right-aligned quantity
            // text: the field's right edge minus the text width, minus the icon width, minus a 10
            // gap. With the field at X 250, width 100, text width 40 and icon width 40, X = 250 +
            // 100 - 40 - 40 - 10 = 260.
            _currencyRewardIco.X = _rewardQuantity.X + _rewardQuantity.Width - _rewardQuantity.TextWidth - _currencyRewardIco.Width - 10;
        }

        private void CreateCenterContainer()
        {
            _centerContainer = new ContainerControl();
            // The column is 150 shorter than the panel, so centering it gives Y = _height/2 -
            // (_height - 150)/2 = 75 for any height.
            _centerContainer.AnchorBounds = new Rectangle(0, 0, 560, _height - 150);
            _centerContainer.X = 25;
            _centerContainer.Y = _height * .5f - _centerContainer.AnchorBounds.Height * .5f;
            AddChild(_centerContainer);

            _trackLabel = new TextBase
            {
                Name = "_trackLabel",
                FontSize = 35,
                Width = 260,
                AntiSpillType = AntiSpillType.None,
                FontName = "Raleway_SemiBoldItalic",
                TextColor = 0xD9E8F2,
                Align = TextFormatAlign.LEFT,
                VAlign = TextFormatVAlign.BOTTOM,
                MouseEnabled = false,

                X = 20,
                Text = "TRACK #3",
            };
            _centerContainer.AddChild(_trackLabel);

            _timer = new TextBase
            {
                Name = "_timer",
                FontSize = 35,
                Width = 260,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xD9E8F2,
                Align = TextFormatAlign.RIGHT,
                VAlign = TextFormatVAlign.BOTTOM,
                MouseEnabled = false,

                Text = "TICKING CLOCK",
            };
            // The right-aligned 260-wide timer is pushed to the column's right edge at X 300,
            // opposite the left-aligned track label.
            _timer.X = _centerContainer.AnchorBounds.Width - _timer.Width;
            _centerContainer.AddChild(_timer);

            // A 3-pixel line across the full 560 width, placed at Y 45 below the bottom-aligned
            // header texts.
            _separator = new RectangleSprite(new Rectangle(0, 0, _centerContainer.AnchorBounds.Width, 3), Color32.ParseHex("#00000000"), Color32.ParseHex("#b2f4ffFF"), 1, -1, -1);
            _separator.Y = 45;
            _centerContainer.AddChild(_separator);

            _raceTrackImage = new BitmapBase();
            _raceTrackImage.Img = "Menus/assets/png/" + UserInterface.Assets.shop.shop_path_racecurve07;
            // The image is fitted to a height of 155 with its aspect ratio kept, and it is
            // centered using its scaled width.
            _raceTrackImage.Height = 155;
            _raceTrackImage.ScaleX = _raceTrackImage.ScaleY;
            _raceTrackImage.Y = _separator.Y + _separator.Height + 40;
            _raceTrackImage.X = _centerContainer.AnchorBounds.Width * 0.5f - _raceTrackImage.Width * 0.5f;
            _centerContainer.AddChild(_raceTrackImage);

            _recommendedLabel = new TextBase
            {
                Name = "_recommendedLabel",
                FontSize = 35,
                Width = _centerContainer.AnchorBounds.Width,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xB8F1FF,
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.BOTTOM,
                MouseEnabled = false,

                Text = "menu.RECOMMENDED".LocString(),
            };
            _centerContainer.AddChild(_recommendedLabel);
            // Each label below is positioned from the one above it, so changing an earlier height
            // shifts everything under it.
            _recommendedLabel.Y = _raceTrackImage.Y + _raceTrackImage.Height + 40;

            _prValue = new TextBase
            {
                Name = "_prValue",
                FontSize = 35,
                Width = _centerContainer.AnchorBounds.Width,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xB8F1FF,
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.BOTTOM,
                MouseEnabled = false,

                Text = " PR",
            };
            _centerContainer.AddChild(_prValue);
            // Uses the rendered TextHeight of the recommended label rather than its field height,
            // so the gap follows the localized text.
            _prValue.Y = _recommendedLabel.Y + _recommendedLabel.TextHeight + 10;

            // The button's position is set later in Init, once the column bounds are known.
            _raceButton = MenuUtils.CreateNineSliceButton(365, 75, "Menus/assets/png/" + UserInterface.Assets.common.btn_generique_green, "menu.BTN_RACE".LocString(), 40, 3814706, TextFormatAlign.CENTER);
            _centerContainer.AddChild(_raceButton);
        }

        private void CreateCurrencyRewardContainer()
        {
            _currencyRewardContainer = new ContainerControl();
            // The strip is 385 by 60, and Init uses this size to place it at the column's bottom.
            _currencyRewardContainer.AnchorBounds = new Rectangle(0, 0, 385, 60);
            _centerContainer.AddChild(_currencyRewardContainer);

            _currencyRewardBg = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.img_skewed,
                _currencyRewardContainer.AnchorBounds.Width,
                _currencyRewardContainer.AnchorBounds.Height, 0, 11, 0, 11);
            _currencyRewardContainer.AddChild(_currencyRewardBg);
            // A dark tint at 85 percent alpha lets the panel background show through the strip.
            Colorize.Tint(_currencyRewardBg, 0x0A223B);
            _currencyRewardBg.Alpha = .85f;

            _rewardLabel = new TextBase
             {
                 Name = "_rewardLabel",
                 FontSize = 25,
                 Width = 170,
                 AntiSpillType = AntiSpillType.None,
                 FontName = "rajdhani_semibold",
                 TextColor = 0xD9E8F2,
                 Align = TextFormatAlign.LEFT,
                 VAlign = TextFormatVAlign.BOTTOM,
                 MouseEnabled = false,
                 Height = _currencyRewardContainer.AnchorBounds.Height,

                 X = 35,
                 Text = "menu.REWARDS_WITH_COLON".LocString(),
             };
            _currencyRewardContainer.AddChild(_rewardLabel);

            _currencyRewardIco = new BitmapBase();
            _currencyRewardIco.Img = UserInterface.Assets.currencies.icon_coin;
            _currencyRewardIco.Height = 40;
            _currencyRewardIco.ScaleX = _currencyRewardIco.ScaleY;
            // Centers the 40-high icon in the 60-high strip: 30 - 20 = 10.
            _currencyRewardIco.Y = _currencyRewardContainer.AnchorBounds.Height * .5f - _currencyRewardIco.Height * .5f;
            _currencyRewardContainer.AddChild(_currencyRewardIco);

            _rewardQuantity = new TextBase
            {
                Name = "_rewardQuantity",
                FontSize = 30,
                Width = 100,
                Height = _currencyRewardContainer.AnchorBounds.Height,
                FontName = "rajdhani_semibold",
                TextColor = 0xD9E8F2,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.RIGHT,
                VAlign = TextFormatVAlign.BOTTOM,
                MouseEnabled = false,
                Multiline = false,

                Text = "1000",
            };
            _currencyRewardContainer.AddChild(_rewardQuantity);
            // The right-aligned quantity field ends 35 from the strip's right edge: 385 - 100 - 35
            // = 250.
            _rewardQuantity.X = _currencyRewardContainer.AnchorBounds.Width - _rewardQuantity.Width - 35;
            // Same formula as at the end of UpdateLeftPanel, so the two must be changed together
            // to keep the icon beside the number.
            _currencyRewardIco.X = _rewardQuantity.X + _rewardQuantity.Width - _rewardQuantity.TextWidth - _currencyRewardIco.Width - 10;
        }
        #endregion
    }
}
