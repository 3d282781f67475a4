/*
 * Builds leaderboard rows: RewardView shows one token with its quantity and a tooltip, and
 * LeaderboardEntryView stacks an optional reward band above a player line. The entry view's
 * constructor builds its whole control tree once, sized by the static width, so that width must be
 * set before any row is created. SetContent then fills the player and rank, rebuilds the reward
 * icons, and resizes the row and its tinted background to span a reward group. ScalePlayer starts
 * a vertical grow tween, which Advance plays each frame until it ends.
 */
using System;
using System.Collections.Generic;
using Game.Data;
using Game.Data.SemEvents;
using Game.Motion;
using Game.Social;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Leaderboards
{
    public class RewardView : Control, IToolTippable
    {
        public IToolTipData TooltipData { get; private set; }

        /// <summary>
        /// The view holds a single right-aligned, vertically centred text-with-icon that fills its
        /// bounds; with MouseChildren off, hits land on this view, which carries the tooltip data.
        /// </summary>
        public RewardView(float width, float height, float iconSize, Token token, int amount)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
            MouseChildren = false;

            TooltipData = new TokenToolTipData(token);
            TooltipData.ShowDesc = true;
            TextWithIcon text = new TextWithIcon(width, height, "rajdhani_semibold", 40, token.ProductionWheelIcon, iconSize, 8, TextFormatAlign.Right, TextFormatVAlign.Center, true);
            // The amount gets an x prefix, so an amount of 250 shows as x250.
            text.SetText("x" + amount.ToString(), 2000);
            AddChild(text);
        }
    }

	public class LeaderboardEntryView : Control
    {
        /// <summary>
        /// This shared width is read when a row is constructed; changing it later does not resize
        /// rows that already exist.
        /// </summary>
        public static float width { get; set; }
        /// <summary>
        /// These read-only accessors expose the layout constants to callers.
        /// </summary>
        public static float height { get { return _playerHeight; } }
        public static float rewardsHeight { get { return _rewardsHeight; } }
        public static float extraSpacingAfterReward { get { return _extraSpacing; } }
        public Player data { get; private set; }

        /// <summary>
        /// The origin is kept so UpdateRank can reapply it without the caller passing it again.
        /// </summary>
        private LeaderboardOrigin origin;
        VerticalLayout _mainLayout;
        ContainerControl _playerContainer;
        LeaderboardEntry _player;
        LeaderboardRank _rank;


        ContainerControl _rewardsMainContainer;
        TextWithIcon _rewardsRank;
        BitmapBase _rewardsIcon;
        ContainerControl _rewardsSubContainer;
        HorizontalLayout _rewardsLayout;
        NineSliceSprite _rewardsBg;
        const float _playerHeight = 100;
        const float _rewardsHeight = 90f;
        /// <summary>
        /// The negative margin makes the background overhang each edge by 10: it is placed at
        /// -10,-10 and is 20 larger in each dimension.
        /// </summary>
        const float _rewardsBgMargins = -10f;
        const float _leftMargin = 30f;
        /// <summary>
        /// SetContent adds this same 30 as a literal when a row is last in its group.
        /// </summary>
        const float _extraSpacing = 30;
        /// <summary>
        /// This field is null whenever no scale animation is running.
        /// </summary>
        Tween<float> _scalePlayer;

        public LeaderboardEntryView()
        {
            AnchorBounds = new Rectangle(0, 0, width, _playerHeight);
            MouseEnabled = false;

            // The background starts sized for one player plus the reward band: width + 20 wide and
            // 90 + 100 + 20 = 210 tall.
            _rewardsBg = new NineSliceSprite(@"Menus/assets/png/" + Assets.common.panel_bg, width - 2 * _rewardsBgMargins, _rewardsHeight + _playerHeight - 2 * _rewardsBgMargins, 0, 0, 0, 0);
            _rewardsBg.X = _rewardsBgMargins;
            _rewardsBg.Y = _rewardsBgMargins;
            Colorize.Tint(_rewardsBg, 0x492111);
            _rewardsBg.MouseEnabled = false;
            AddChild(_rewardsBg);

            ContainerControl rowContainer = new ContainerControl();
            // The rewards band is added before the player line, and _mainLayout arranges both
            // inside this container.
            rowContainer.AnchorBounds = new Rectangle(0, 0, width, _playerHeight + _rewardsHeight);
            rowContainer.MouseEnabled = false;
            AddChild(rowContainer);

            _rewardsMainContainer = new ContainerControl();
            _rewardsMainContainer.AnchorBounds = new Rectangle(0, 0, width, _rewardsHeight);
            _rewardsMainContainer.Visible = false;
            _rewardsMainContainer.MouseEnabled = false;
            rowContainer.AddChild(_rewardsMainContainer);

            // Left arrow icon + text
            _rewardsRank = new TextWithIcon(320, _rewardsHeight, "rajdhani_semibold", 40, Assets.tle.img_arrows_yellow, 50, 25, TextFormatAlign.Left, TextFormatVAlign.Center, true);
            _rewardsRank.X = _leftMargin + 5;
            _rewardsMainContainer.AddChild(_rewardsRank);

            // Right arrow icon
            _rewardsIcon = new BitmapBase(Assets.tle.img_arrows_yellow, false, 50, 50);
            // The right arrow copies the left arrow's size, and TextWithIcon derived that size
            // from the icon size it was given.
            _rewardsIcon.Height = _rewardsRank.Icon.Height;
            _rewardsIcon.Width = _rewardsRank.Icon.Width;
            // This mirrors the left side: the text sits at X 35, and the right arrow ends 35 short
            // of the right edge.
            _rewardsIcon.X = AnchorBounds.Width - _rewardsIcon.Width - _leftMargin - 5;
            _rewardsIcon.Y = _rewardsRank.Icon.Y;
            _rewardsMainContainer.AddChild(_rewardsIcon);

            _rewardsSubContainer = new ContainerControl();
            _rewardsSubContainer.AnchorBounds = new Rectangle(0, 0, width, _rewardsHeight);
            _rewardsSubContainer.MouseEnabled = false;
            _rewardsMainContainer.AddChild(_rewardsSubContainer);


            _playerContainer = new ContainerControl();
            _playerContainer.AnchorBounds = new Rectangle(0, 0, width, _playerHeight);
            _playerContainer.MouseEnabled = false;
            rowContainer.AddChild(_playerContainer);

            // The pivot is set at the centre so that ScalePlayer's ScaleY change is applied about
            // the row's middle.
            _playerContainer.Pivot = new Vector2(width / 2, _playerHeight / 2);
            _player = Create<LeaderboardEntry>();
            _player.Init(width, _playerHeight);
            _playerContainer.AddChild(_player);

            _rank = Create<LeaderboardRank>();
            _rank.Init(_playerHeight, _playerHeight);
            _rank.X = _leftMargin;
            _rank.MouseChildren = _rank.MouseEnabled = false;
            _playerContainer.AddChild(_rank);

            _mainLayout = new VerticalLayout();
            _mainLayout.VAnchor = VerticalAnchor.TOP;
            _mainLayout.HAnchor = HorizontalAnchor.CENTER;
            _mainLayout.Container = rowContainer;
            _mainLayout.UpdateLayout();

            _rewardsLayout = new HorizontalLayout();
            _rewardsLayout.HAnchor = HorizontalAnchor.CENTER;
            _rewardsLayout.VAnchor = VerticalAnchor.CENTER;
            _rewardsLayout.HSpacing = _leftMargin;
            // Reward views are centred with 30 between them; this layout runs only after
            // SetContent has filled the sub-container.
            _rewardsLayout.Container = _rewardsSubContainer;
        }

        /// <summary>
        /// A view can be refilled: player and rank are overwritten and old reward views are cleared
        /// first. A non-null rewards list shows the band and stretches the background down over
        /// rewardedPlayers rows, so it reaches past this row; a null list hides both.
        /// </summary>
        public void SetContent(Player data, int rank, LeaderboardOrigin origin, List<ScaledReward> rewards, int rewardsIndex = 0, int rewardedPlayers = 1, float itemSpacing = 10, bool isLastInGroup = false)
        {
            this.data = data;
            this.origin = origin;

            _player.SetContent(data, rank, origin);
            _rank.SetContent(rank);
            _rewardsSubContainer.RemoveAllChildren();
            if (rewards != null)
            {
                // The row is 190 tall, or 220 when it is last in its group.
                AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, isLastInGroup ? _playerHeight + _rewardsHeight + 30 : _playerHeight + _rewardsHeight);
                _rewardsBg.Visible = true;
                // For example, 3 rewarded players with spacing 10 give 90 + 300 + 20 + 20 = 430.
                _rewardsBg.Height = _rewardsHeight + rewardedPlayers * _playerHeight + (rewardedPlayers - 1) * itemSpacing - 2 * _rewardsBgMargins;
                _rewardsMainContainer.Visible = true;

                // Indices 0 to 2 get their own colours and label; any higher index uses the grey
                // style and formats the NTH label with index + 1, so index 4 shows 5.
                if (rewardsIndex == 0)
                {
                    Colorize.Tint(_rewardsBg, 0x552714);
                    _rewardsRank.SetIcon(Assets.tle.img_arrows_yellow);
                    _rewardsRank.SetText("menu.FIRST_REWARDS".LocString(), 2000);
                    _rewardsRank.SetTextColor(0xFFEC47);
                    _rewardsIcon.Img = Assets.tle.img_arrows_yellow;
                }
                else if (rewardsIndex == 1)
                {
                    Colorize.Tint(_rewardsBg, 0x152E4F);
                    _rewardsRank.SetIcon(Assets.tle.img_arrows_blue);
                    _rewardsRank.SetText("menu.SECOND_REWARDS".LocString(), 2000);
                    _rewardsRank.SetTextColor(0x5BCEF4);
                    _rewardsIcon.Img = Assets.tle.img_arrows_blue;
                }
                else if (rewardsIndex == 2)
                {
                    Colorize.Tint(_rewardsBg, 0x464B60);
                    _rewardsRank.SetIcon(Assets.tle.img_arrows_grey);
                    _rewardsRank.SetText("menu.THIRD_REWARDS".LocString(), 2000);
                    _rewardsRank.SetTextColor(0x8E93A8);
                    _rewardsIcon.Img = Assets.tle.img_arrows_grey;
                }
                else
                {
                    Colorize.Tint(_rewardsBg, 0x464B60);
                    _rewardsRank.SetIcon(Assets.tle.img_arrows_grey);
                    _rewardsRank.SetText(string.Format("menu.NTH_REWARDS".LocString(), rewardsIndex + 1), 2000);
                    _rewardsRank.SetTextColor(0x8E93A8);
                    _rewardsIcon.Img = Assets.tle.img_arrows_grey;
                }
                // This keeps the right arrow level with the left icon after SetIcon has replaced
                // it.
                _rewardsIcon.Y = _rewardsRank.Icon.Y;
                

                foreach (var reward in rewards)
                {
                    var token = reward.token;
                    // Hard-currency tokens get a 55 icon and all other tokens get 75.
                    int iconSize = token.HardcodeType == Token.EHardcodeType.HardCurrency ? 55 : 75;
                    var v = new RewardView(160, _rewardsHeight, iconSize, token, reward.Quantity);
                    _rewardsSubContainer.AddChild(v);
                }
                // The layout is recomputed once, after every reward view has been added.
                _rewardsLayout.UpdateLayout();
            }
            else
            {
                // Without rewards the row is 100 tall, or 130 when it is last in its group.
                AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, isLastInGroup ? _playerHeight + 30 : _playerHeight);
                _rewardsBg.Visible = false;
                _rewardsMainContainer.Visible = false;
            }
            // The main layout always reruns, because the row height and the band's visibility may
            // have changed.
            _mainLayout.UpdateLayout();
        }

        /// <summary>
        /// The tween runs from 0.15 to 1 over the given duration with quadratic ease-out; a new
        /// call replaces any running tween, and NeedsAdvance makes Advance start ticking it.
        /// </summary>
        public void ScalePlayer(TimeSpan duration)
        {
            _scalePlayer = new Tween<float>(duration, 0.15f, 1f, Interpolation.Lerp, Easing.Quadratic.EaseOut);
            _scalePlayer.OnUpdate += OnScalePlayerUpdate;
            NeedsAdvance = true;
        }

        /// <summary>
        /// Only ScaleY changes, so the player line grows vertically while its width stays fixed.
        /// </summary>
        private void OnScalePlayerUpdate(float value, float progress)
        {
            if (_playerContainer != null)
            {
                _playerContainer.ScaleY = value;
            }
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            NeedsAdvance = true;

            // Play returning false marks the tween's end, so it is dropped and per-frame advancing
            // stops.
            if (_scalePlayer != null && !_scalePlayer.Play(dt))
            {
                _scalePlayer = null;
                NeedsAdvance = false;
            }
        }

        /// <summary>
        /// The stored data and origin are reused, and the reward band and heights stay as the last
        /// SetContent left them.
        /// </summary>
        public void UpdateRank(int rank)
        {
            _player.SetContent(data, rank, origin);
            _rank.SetContent(rank);
        }
    }
}
