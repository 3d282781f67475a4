/*
 * Builds one tile in a racing chapter's row of races, drawn as one of three overlapping states:
 * cleared, current or next. The constructor builds every visual once: two connector lines, a
 * container per state, and a reward panel inside both the current and the next container, while
 * the cleared container has none. The owner then calls SetLines to hide the connectors at the ends
 * of the row and SetRewards to hand over a reward table. SetContent reads the racing progression
 * from the game world, fills the race number, the PR text and the first reward into both states'
 * widgets, and shows exactly one state container. SetRewards must come before SetContent, because
 * only SetContent reads the stored rewards.
 */
using System;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Utils.TokenTables;
using UserInterface.Controls;
using RaceChapter = Game.Data.RaceChapter;
using Game.Utils.Extensions;
using System.Windows;
using Game.Utils;
using Game.Components.Gameplay.MiniGames;
using UserInterface.Utilities;

namespace UserInterface.Menus.Racing
{
    [OpenSource]
    public class TrialRaceEntry : ContainerControl
    {
        /// <summary>
        /// Builds the whole visual tree once; the same instance can then be refilled by further
        /// SetContent calls without rebuilding anything.
        /// </summary>
        public TrialRaceEntry()
        {
            Init();
        }
        
        [AutoFill]
        private BitmapBase _bgCurrent;

        [AutoFill]
        private BitmapBase _bgNext;

        [AutoFill]
        private ContainerControl _clearedStateContainer;

        [AutoFill]
        private BitmapBase _bgCleared;

        [AutoFill]
        private TextBase _labelCleared;

        [AutoFill]
        private ContainerControl _currentRaceContainer;

        [AutoFill]
        private TextBase _raceNumber;

        [AutoFill]
        private TextBase _recommendedLabel;

        [AutoFill]
        private TextBase _prValue;

        [AutoFill]
        private TextBase _currentRaceLabel;

        [AutoFill]
        private ContainerControl _nextRaceContainer;

        [AutoFill]
        private TextBase _raceNumberNext;

        [AutoFill]
        private TextBase _recommendedLabelNext;

        [AutoFill]
        private TextBase _prValueNext;

        [AutoFill]
        private RectangleSprite _lineLeft;

        [AutoFill]
        private RectangleSprite _lineRight;

        [AutoFill]
        private ContainerControl _currencyRewardContainer;

        [AutoFill]
        private NineSliceSprite _currencyRewardBg;

        [AutoFill]
        private TextBase _rewardLabel;

        [AutoFill]
        private TextBase _rewardQuantity;

        [AutoFill]
        private TextBase _rewardQuantityNext;

        [AutoFill]
        private BitmapBase _currencyRewardIco;

        [AutoFill]
        private BitmapBase _currencyRewardIcoNext;

        /// <summary>
        /// Kept by SetRewards and read only during SetContent, so changing it afterwards has no
        /// visible effect until SetContent runs again.
        /// </summary>
        private BaseTokenTable _currentRewards;
        private Race _race;
        /// <summary>
        /// Chapter, chapter progression and race returned by the progression lookup in the last
        /// SetContent call; the race item is also cached in _race.
        /// </summary>
        private Tuple<RaceChapter, RacingProgression.RaceChapterProg, Race> raceInformations;

        /// <summary>
        /// Hides the connector toward a missing neighbour: the first tile loses its left line and
        /// the last loses its right line, and a single-tile row loses both.
        /// </summary>
        public void SetLines(bool isFirst, bool isLast)
        {
            _lineLeft.Visible = !isFirst;
            _lineRight.Visible = !isLast;
        }

        /// <summary>
        /// Only stores the table; callers must follow with SetContent for the reward icon and
        /// amount to update.
        /// </summary>
        public void SetRewards(BaseTokenTable currentRewards)
        {
            _currentRewards = currentRewards;
        }

        /// <summary>
        /// The race's own Index, not the raceIndex argument, is compared with lastRaceUnlocked to
        /// pick the state, so both must use the same zero-based numbering.
        /// </summary>
        public void SetContent(string chapterId, int raceIndex, int lastRaceUnlocked)
        {
            var raceProgression = GameApplication.Instance.World.GetRacingProgression();
            raceInformations = raceProgression.GetRaceInformations(chapterId, raceIndex);
            _race = raceInformations.Item3;
            // Rates the first override opponent car when the race has one, otherwise the chapter's
            // player car. A null override list makes `?.Count > 0` compare null with 0, which is
            // false, so it also falls back to PlayerCarID.
            int pr = raceProgression.GetCarPR(raceInformations.Item3.OverrideOpponentCarID?.Count > 0 ? raceInformations.Item3.OverrideOpponentCarID[0] : raceInformations.Item1.PlayerCarID, 1);

            _prValue.Text = pr + " " + "menu.PR".LocString();

            // The next-race state shows the race's required value directly rather than the rating
            // computed above.
            _prValueNext.Text = _race.PlayerCarPPRequired + " " + "menu.PR".LocString();
            // Index is zero-based, so race Index 0 is labelled "#1"; both states get the same
            // number because only one of them is visible at a time.
            _raceNumber.Text = "#" + (_race.Index + 1);
            _raceNumberNext.Text = "#" + (_race.Index + 1);

            // All three states are hidden first so that a tile refilled with a different race
            // never shows two states at once; the branch at the end turns exactly one back on.
            _currentRaceContainer.Visible = false;
            _clearedStateContainer.Visible = false;
            _nextRaceContainer.Visible = false;

            // Only the first entry of the reward table is shown. With a null or empty table the
            // icons and amounts keep whatever image and text they already had.
            if (_currentRewards != null && _currentRewards.Any())
            {
                _currencyRewardIco.Img = "";
                _currencyRewardIco.Img = _currentRewards.ElementAt(0).Token.ProductionWheelIcon;
                // Setting Height to 40 fixes the vertical scale for the new image, and copying
                // ScaleY into ScaleX keeps its aspect ratio; this is redone because a different
                // image changes the scale needed.
                _currencyRewardIco.Height = 40;
                _currencyRewardIco.ScaleX = _currencyRewardIco.ScaleY;

                _currencyRewardIcoNext.Img = "";
                _currencyRewardIcoNext.Img = _currentRewards.ElementAt(0).Token.ProductionWheelIcon;
                _currencyRewardIcoNext.Height = 40;
                _currencyRewardIcoNext.ScaleX = _currencyRewardIcoNext.ScaleY;
                _rewardQuantityNext.Text = _currentRewards.ElementAt(0).Amount.ToString();
                _rewardQuantity.Text = _currentRewards.ElementAt(0).Amount.ToString();
                // Repositioned after the amount text changes, since TextWidth depends on it. The
                // icon's right edge ends 10 px left of the point TextWidth in from the amount
                // field's right end.
                _currencyRewardIco.X = _rewardQuantity.X + _rewardQuantity.Width - _rewardQuantity.TextWidth - _currencyRewardIco.Width - 10;
                _currencyRewardIcoNext.X = _rewardQuantityNext.X + _rewardQuantityNext.Width - _rewardQuantityNext.TextWidth - _currencyRewardIcoNext.Width - 10;
            }

            // Example with lastRaceUnlocked = 3: Index 5 shows the next state, Index 1 the cleared
            // state, and Index 3 the current state.
            if (_race.Index > lastRaceUnlocked)
            {
                
                _nextRaceContainer.Visible = true;
            }
            else if (_race.Index < lastRaceUnlocked)
            {
               
                _clearedStateContainer.Visible = true;
            }
            else
            {
               
                _currentRaceContainer.Visible = true;
            }
        }

        /// <summary>
        /// Fixes the tile to 380 by 315 first, because every position below is derived from
        /// AnchorBounds.
        /// </summary>
        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, 380, 315);

            _lineLeft = new RectangleSprite(new Rectangle(0, 0, 120, 3), Color32.FromARGB(0), Color32.ParseHex($"#6997bb"));
            _lineLeft.X = -30;
            // Vertically centres the 3 px line: 315 * 0.5 - 3 * 0.5 = 156.
            _lineLeft.Y = AnchorBounds.Height * 0.5f - _lineLeft.Height * 0.5f;
            AddChild(_lineLeft);

            _lineRight = new RectangleSprite(new Rectangle(0, 0, 120, 3), Color32.FromARGB(0), Color32.ParseHex($"#6997bb"));
            _lineRight.Y = AnchorBounds.Height * 0.5f - _lineRight.Height * 0.5f;
            // 380 - 120 + 30 = 290, so the right line runs from 290 to 410 and, with the left line
            // at -30 to 90, each reaches 30 px past the tile into the gap toward its neighbour.
            _lineRight.X = AnchorBounds.Width - _lineRight.Width + 30;
            AddChild(_lineRight);

            // The reward builders attach to _currentRaceContainer and _nextRaceContainer, so they
            // must run after those containers are created or they would dereference null.
            CreateCurrentContainer();
            CreateClearedContainer();
            CreateNextContainer();
            CreateCurrencyRewardContainer();
            CreateNextCurrencyRewardContainer();
        }

        private void CreateCurrentContainer()
        {
            _currentRaceContainer = new ContainerControl();
            AddChild(_currentRaceContainer);

            _bgCurrent = new BitmapBase();
            _bgCurrent.Img = "Menus/assets/png/" + Assets.racing.bg_currentrace;
            // Centres the background in the tile: X = 190 - width / 2 and Y = 157.5 - height / 2.
            _bgCurrent.X = AnchorBounds.Width * 0.5f - _bgCurrent.Width * 0.5f;
            _bgCurrent.Y = AnchorBounds.Height * 0.5f - _bgCurrent.Height * 0.5f;

            _currentRaceContainer.AddChild(_bgCurrent);

            // With the 80 px margin this label starts at X = 80 and is 300 wide, so its right edge
            // meets the tile's right edge at 380.
            _currentRaceLabel = new TextBase()
            {
                Name = "_currentRaceLabel",
                FontSize = 25,
                Width = AnchorBounds.Width - _currentRaceLabelMargin,
                AntiSpillType = AntiSpillType.None,
                FontName = "Raleway_SemiBoldItalic",
                TextColor = 0xD9E8F2,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                X = _currentRaceLabelMargin,
                Text = "menu.CURRENT_RACE".LocString()
            };
            _currentRaceContainer.AddChild(_currentRaceLabel);

            // The Text set here is replaced by "#n" on every SetContent call.
            _raceNumber = new TextBase()
            {
                Name = "_raceNumber",
                FontSize = 45,
                Width = AnchorBounds.Width,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xD9E8F2,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                Text = "menu.CURRENT_RACE".LocString(),
                Y = 75
            };
            _currentRaceContainer.AddChild(_raceNumber);

            _recommendedLabel = new TextBase()
            {
                Name = "_recommendedLabel",
                FontSize = 25,
                Width = AnchorBounds.Width,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xB8F1FF,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                Text = "menu.RECOMMENDED".LocString(),
                Y = 155
            };
            _currentRaceContainer.AddChild(_recommendedLabel);

            // SetContent overwrites this text with the computed rating and the localized suffix.
            _prValue = new TextBase()
            {
                Name = "_prValue",
                FontSize = 30,
                Width = AnchorBounds.Width,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xBFFB00,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                Text = "20 000 PR",
                Y = 190
            };
            _currentRaceContainer.AddChild(_prValue);
        }

        /// <summary>
        /// Mirrors the current-state layout, but the race number sits lower at Y = 95 instead of 75
        /// and uses a smaller font.
        /// </summary>
        private void CreateNextContainer()
        {
            _nextRaceContainer = new ContainerControl();
            AddChild(_nextRaceContainer);

            _bgNext = new BitmapBase();
            _bgNext.Img = "Menus/assets/png/" + Assets.racing.bg_nextrace;
            _bgNext.X = AnchorBounds.Width * 0.5f - _bgNext.Width * 0.5f;
            _bgNext.Y = AnchorBounds.Height * 0.5f - _bgNext.Height * 0.5f;

            _nextRaceContainer.AddChild(_bgNext);

            // SetContent replaces this text with the same "#n" it writes into the current-state
            // number.
            _raceNumberNext = new TextBase()
            {
                Name = "_raceNumberNext",
                FontSize = 40,
                Width = AnchorBounds.Width,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xC4547A,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                Text = "menu.CURRENT_RACE".LocString(),
                Y = 95
            };
            _nextRaceContainer.AddChild(_raceNumberNext);


            _recommendedLabelNext = new TextBase()
            {
                Name = "_recommendedLabelNext",
                FontSize = 25,
                Width = AnchorBounds.Width,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xB8F1FF,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                Text = "menu.RECOMMENDED".LocString(),
                Y = 155
            };
            _nextRaceContainer.AddChild(_recommendedLabelNext);

            // SetContent fills this from the race's required value instead of the computed rating
            // used by the current state.
            _prValueNext = new TextBase()
            {
                Name = "_prValueNext",
                FontSize = 30,
                Width = AnchorBounds.Width,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xC4547A,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                Text = "20 000 PR",
                Y = 190
            };
            _nextRaceContainer.AddChild(_prValueNext);
        }

        /// <summary>
        /// The cleared state has only a background and a label: it shows no race number, rating or
        /// reward.
        /// </summary>
        private void CreateClearedContainer()
        {
            _clearedStateContainer = new ContainerControl();
            AddChild(_clearedStateContainer);

            _bgCleared = new BitmapBase();
            _bgCleared.Img = "Menus/assets/png/" + Assets.racing.bg_clearedrace;
            _clearedStateContainer.AddChild(_bgCleared);
            // Positioning after AddChild works just as well as before it, because the offsets
            // depend only on the tile's bounds and the bitmap's size.
            _bgCleared.X = AnchorBounds.Width * 0.5f - _bgCleared.Width * 0.5f;
            _bgCleared.Y = AnchorBounds.Height * 0.5f - _bgCleared.Height * 0.5f;

            _labelCleared = new TextBase()
            {
                Name = "_labelCleared",
                FontSize = 30,
                Width = AnchorBounds.Width,
                Height = 50,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0x2C2E3D,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                Text = "menu.CLEARED".LocString()
            };
            // Centres the 50 px label vertically: 157.5 - 25 = 132.5.
            _labelCleared.Y = AnchorBounds.Height * 0.5f - _labelCleared.Height * 0.5f;
            _clearedStateContainer.AddChild(_labelCleared);
        }

        /// <summary>
        /// Builds the reward panel inside the current-state container, so it appears and disappears
        /// together with that state.
        /// </summary>
        private void CreateCurrencyRewardContainer()
        {
            _currencyRewardContainer = new ContainerControl();
            _currencyRewardContainer.AnchorBounds = new Rectangle(0, 0, 257, 60);
            // X = 190 - 128.5 - 30 = 31.5, which puts the 257 px panel 30 px left of centre; Y =
            // 315 - 60 = 255 places it flush with the bottom of the tile.
            _currencyRewardContainer.X = AnchorBounds.Width * 0.5f - _currencyRewardContainer.AnchorBounds.Width * 0.5f - 30;
            _currencyRewardContainer.Y = AnchorBounds.Height - _currencyRewardContainer.AnchorBounds.Height;
            _currentRaceContainer.AddChild(_currencyRewardContainer);

            _currencyRewardBg = new NineSliceSprite("Menus/assets/png/" + Assets.common.img_skewed, _currencyRewardContainer.AnchorBounds.Width, _currencyRewardContainer.AnchorBounds.Height, 0, 11, 0, 11);
            _currencyRewardContainer.AddChild(_currencyRewardBg);
            Colorize.Tint(_currencyRewardBg, 0x0A223B, 100);
            // Keeps the tinted panel slightly transparent over the state background.
            _currencyRewardBg.Alpha = 0.85f;

            _rewardLabel = new TextBase()
            {
                Name = "_rewardLabel",
                FontSize = 25,
                Width = 170,
                Height = _currencyRewardContainer.AnchorBounds.Height,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xD9E8F2,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                X = 35,
                Text = "menu.REWARDS_WITH_COLON".LocString()
            };
            _currencyRewardContainer.AddChild(_rewardLabel);

            _currencyRewardIco = new BitmapBase();
            // Starts as the coin icon until SetContent swaps in the first reward's icon.
            _currencyRewardIco.Img = Assets.currencies.icon_coin;
            _currencyRewardIco.Height = 40;
            _currencyRewardIco.ScaleX = _currencyRewardIco.ScaleY;
            // Centres the 40 px icon in the 60 px panel: 30 - 20 = 10.
            _currencyRewardIco.Y = _currencyRewardContainer.AnchorBounds.Height * 0.5f - _currencyRewardIco.Height * 0.5f;
            _currencyRewardContainer.AddChild(_currencyRewardIco);

            _rewardQuantity = new TextBase()
            {
                Name = "_rewardQuantity",
                FontSize = 30,
                Width = 100,
                Height = _currencyRewardContainer.AnchorBounds.Height,
                FontName = "rajdhani_semibold",
                TextColor = 0xD9E8F2,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                Multiline = false,
                Text = "1000"
            };
            _currencyRewardContainer.AddChild(_rewardQuantity);
            // Right-aligns the 100 px amount field with a 35 px inset: 257 - 100 - 35 = 122.
            _rewardQuantity.X = _currencyRewardContainer.AnchorBounds.Width - _rewardQuantity.Width - 35;
            // Example with a 40 px wide amount text and a 40 px icon: 122 + 100 - 40 - 40 - 10 =
            // 132. SetContent repeats this formula whenever the amount changes.
            _currencyRewardIco.X = _rewardQuantity.X + _rewardQuantity.Width - _rewardQuantity.TextWidth - _currencyRewardIco.Width - 10;
        }

        /// <summary>
        /// The panel, its background and its label are locals because nothing changes them later;
        /// only the icon and amount are kept in fields so SetContent can update them.
        /// </summary>
        private void CreateNextCurrencyRewardContainer()
        {
            var rewardContainer = new ContainerControl();
            rewardContainer.AnchorBounds = new Rectangle(0, 0, 260, 60);
            // X = 190 - 130 - 25 = 35 and Y = 315 - 60 - 25 = 230, so this panel is 3 px wider and
            // sits 25 px above the bottom, unlike the flush panel in the current state.
            rewardContainer.X = AnchorBounds.Width * 0.5f - rewardContainer.AnchorBounds.Width * 0.5f - 25;
            rewardContainer.Y = AnchorBounds.Height - rewardContainer.AnchorBounds.Height - 25;
            _nextRaceContainer.AddChild(rewardContainer);

            var rewardBg = new NineSliceSprite("Menus/assets/png/" + Assets.common.img_skewed, rewardContainer.AnchorBounds.Width, rewardContainer.AnchorBounds.Height, 0, 11, 0, 11);
            rewardContainer.AddChild(rewardBg);
            Colorize.Tint(rewardBg, 0x0A223B, 100);
            rewardBg.Alpha = 0.85f;

            // Uses a 20 pt font where the current-state label uses 25 pt, so the same localized
            // text takes less room in this panel.
            var rewardLabel = new TextBase()
            {
                Name = "rewardLabel",
                FontSize = 20,
                Width = 170,
                Height = rewardContainer.AnchorBounds.Height,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xD9E8F2,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                X = 35,
                Text = "menu.REWARDS_WITH_COLON".LocString()
            };
            rewardContainer.AddChild(rewardLabel);

            _currencyRewardIcoNext = new BitmapBase();
            _currencyRewardIcoNext.Img = Assets.currencies.icon_coin;
            _currencyRewardIcoNext.Height = 40;
            _currencyRewardIcoNext.ScaleX = _currencyRewardIcoNext.ScaleY;
            _currencyRewardIcoNext.Y = rewardContainer.AnchorBounds.Height * 0.5f - _currencyRewardIcoNext.Height * 0.5f;
            rewardContainer.AddChild(_currencyRewardIcoNext);

            _rewardQuantityNext = new TextBase()
            {
                Name = "_rewardQuantityNext",
                FontSize = 30,
                Width = 100,
                Height = rewardContainer.AnchorBounds.Height,
                FontName = "rajdhani_semibold",
                TextColor = 0xD9E8F2,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                Multiline = false,
                Text = "1000"
            };
            rewardContainer.AddChild(_rewardQuantityNext);
            // 260 - 100 - 35 = 125; the icon below is then placed with the same TextWidth formula
            // as the current-state panel.
            _rewardQuantityNext.X = rewardContainer.AnchorBounds.Width - _rewardQuantityNext.Width - 35;
            _currencyRewardIcoNext.X = _rewardQuantityNext.X + _rewardQuantityNext.Width - _rewardQuantityNext.TextWidth - _currencyRewardIcoNext.Width - 10;
        }

        /// <summary>
        /// Shared by the X and Width of the current-race label, so changing it shifts the label's
        /// left edge while its right edge stays at the tile's edge.
        /// </summary>
        private const float _currentRaceLabelMargin = 80f;
    }
}
