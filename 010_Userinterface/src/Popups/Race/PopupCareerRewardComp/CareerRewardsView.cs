/*
 * Builds one row of a career milestone list: a background, a trophy icon with the required trophy
 * count, a status text with a checkmark, and a right-anchored strip of reward items. The
 * constructor creates every child once, sizing all of them from the static width as it stands at
 * that moment. SetContent then applies a MilestoneData and the owned trophy count: it resets the
 * row's look, styles it by milestone state and rebuilds the reward items. SetAsCurrentMilestone
 * reads the stored data, so SetContent has to run first.
 */
using System.Collections.Generic;
using UserInterface.Controls;
using UserInterface.Config;
using UserInterface.Assets;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Layout;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using Game.Utils;

namespace UserInterface.Popups.Race.PopupCareerRewardComp
{
    class CareerRewardsView : ContainerControl
    {
        /// <summary>
        /// Shared by every row and read only in Init, so it must be set before a row is
        /// constructed; changing it later does not resize rows that already exist.
        /// </summary>
        public static float width = 0;
        BitmapBase              _bg;
        NineSliceSprite         _bgSelected;
        NineSliceSprite         _bgClaimable;
        TextBase                _amountTrophyLabel;
        List<CareerRewardItem> _rewardList;

        ContainerControl        _rewardsContainer;
        HorizontalLayout        _rewardsLayout;
        
        BitmapBase              _completeCheckmark;
        TextBase                _rewardGoalStatus;

        MilestoneData           _data       = null;
        bool                    _isClaimable = false;
        public  bool            IsClaimable { get { return _isClaimable; } }
        BitmapBase              _trophyIco;

        public CareerRewardsView()
        {
            Init();
        }

        private void Init()
        {
            // The height is fixed at 70 and every child is sized from these bounds. With width
            // 1000, for example, the trophy label is 100 wide and the status text starts at x 300.
            AnchorBounds = new Rectangle(0, 0, width, 70);

            _bg                         = new BitmapBase();
            _bg.Img                     = "Menus/assets/png/" + racing.reward_bg_career;
            ResizeBg();
            AddChild(_bg);

            // The highlight is 3% wider and twice as tall as the row, and it is centered, so it
            // spills past every edge. For a 1000x70 row it is 1030x140 placed at (-15, -35). The
            // 38/23 slice margins keep its corners from stretching.
            _bgSelected                 = new NineSliceSprite("Menus/assets/png/" + racing.reward_bg_selected_career, AnchorBounds.Width * 1.03f, AnchorBounds.Height * 2f, 38, 23, 38, 23);
            _bgSelected.X               = AnchorBounds.Width * 0.5f - _bgSelected.Width * 0.5f;
            _bgSelected.Y               = AnchorBounds.Height * 0.5f - _bgSelected.Height * 0.5f;
            _bgSelected.Visible         = false;
            AddChild(_bgSelected);
            
            // This background has the same size as the row, so centering places it at 0,0.
            _bgClaimable                = new NineSliceSprite("Menus/assets/png/" + racing.reward_bg_claim_career, AnchorBounds.Width, AnchorBounds.Height, 0, 23, 0, 23);
            _bgClaimable.X              = AnchorBounds.Width * 0.5f - _bgClaimable.Width * 0.5f;
            _bgClaimable.Y              = AnchorBounds.Height * 0.5f - _bgClaimable.Height * 0.5f;
            _bgClaimable.Visible        = false;
            AddChild(_bgClaimable);

            _trophyIco                  = new BitmapBase();
            _trophyIco.Img              = "Menus/assets/png/" + tle.img_trophy_gold;
            // Height is set first and ScaleX is then copied from ScaleY to keep the aspect ratio.
            // The icon is 10% taller than the row, so its centered Y is negative: 77 tall gives Y
            // -3.5.
            _trophyIco.Height           = AnchorBounds.Height * 1.1f;
            _trophyIco.ScaleX           = _trophyIco.ScaleY;
            _trophyIco.X                = 10;
            _trophyIco.Y                = AnchorBounds.Height * 0.5f - _trophyIco.Height * 0.5f;
            AddChild(_trophyIco);

            _amountTrophyLabel          = new TextBase();
            _amountTrophyLabel.Name     = "_amountTrophyLabel";
            _amountTrophyLabel.FontSize = 54;
            _amountTrophyLabel.Width    = AnchorBounds.Width * 0.1f;
            _amountTrophyLabel.Height   = AnchorBounds.Height;
            _amountTrophyLabel.FontName = "rajdhani_semibold";
            _amountTrophyLabel.TextColor = 0xD9E9F6u;
            _amountTrophyLabel.Filters  = TextColors.LightBlueShadow;
            _amountTrophyLabel.Align    = TextFormatAlign.Left;
            _amountTrophyLabel.VAlign = TextFormatVAlign.Middle;
            _amountTrophyLabel.Multiline = false;
            _amountTrophyLabel.MouseEnabled = false;
            // Placeholder text until SetContent writes the real requirement.
            _amountTrophyLabel.Text     = "9999";
            // Uses the icon's scaled width, so it depends on the scaling above.
            _amountTrophyLabel.X        = _trophyIco.X + _trophyIco.Width;
            AddChild(_amountTrophyLabel);

            _rewardGoalStatus           = new TextBase();
            _rewardGoalStatus.Name      = "_rewardGoalStatus";
            _rewardGoalStatus.FontSize  = 30;
            _rewardGoalStatus.Width     = AnchorBounds.Width * 0.5f;
            _rewardGoalStatus.Height    = AnchorBounds.Height;
            _rewardGoalStatus.FontName  = "rajdhani_semibold";
            _rewardGoalStatus.TextColor = 0xD9E9F6u;
            _rewardGoalStatus.Filters   = TextColors.LightBlueShadow;
            _rewardGoalStatus.Align     = TextFormatAlign.Left;
            _rewardGoalStatus.VAlign = TextFormatVAlign.Middle;
            _rewardGoalStatus.Multiline = false;
            _rewardGoalStatus.MouseEnabled = false;
            _rewardGoalStatus.Text      = "menu.EARN_MORE_TROPHIES".LocString();
            _rewardGoalStatus.X         = AnchorBounds.Width * 0.30f;
            AddChild(_rewardGoalStatus);

            _completeCheckmark          = new BitmapBase();
            _completeCheckmark.Img      = "Menus/assets/png/" + common.checkmark;
            _completeCheckmark.Height   = AnchorBounds.Height * 0.9f;
            _completeCheckmark.ScaleX   = _completeCheckmark.ScaleY;
            AddChild(_completeCheckmark);

            // Sits 15 px left of the status text. This uses the checkmark width, which is only
            // final after the scaling on the lines above. The checkmark stays visible until
            // SetContent hides it.
            _completeCheckmark.X        = _completeCheckmark.X = _rewardGoalStatus.X - _completeCheckmark.Width - 15;
            _completeCheckmark.Y        = AnchorBounds.Height * 0.5f - _completeCheckmark.Height * 0.5f;
            _completeCheckmark.Visible  = true;
            
            createRewardsContainer();
        }

        void ResizeBg()
        {
            _bg.Width           = AnchorBounds.Width;
            _bg.Height          = AnchorBounds.Height;
        }

        private void createRewardsContainer()
        {
            _rewardList = new List<CareerRewardItem>();
            _rewardsContainer           = new ContainerControl();
            // Takes the right 45% of the row, anchored to the parent's right edge and its vertical
            // middle.
            _rewardsContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width * 0.45f, AnchorBounds.Height);
            _rewardsContainer.AnchorReference = AnchorReference.Parent;
            _rewardsContainer.VAnchor   = VerticalAnchor.MIDDLE;
            _rewardsContainer.HAnchor   = HorizontalAnchor.RIGHT;
            _rewardsContainer.Padding   = new Borders(0, 5, 0, 0);
            AddChild(_rewardsContainer);

            _rewardsLayout              = new HorizontalLayout();
            _rewardsLayout.HAnchor      = HorizontalAnchor.RIGHT;
            _rewardsLayout.VAnchor      = VerticalAnchor.MIDDLE;
            // The layout positions the container's children only when UpdateLayout is called, so
            // it must be called after items are added.
            _rewardsLayout.Container    = _rewardsContainer;
        }

        void PopulateRewards()
        {

            // Drops the previous item controls so that repeated SetContent calls do not stack
            // items on screen.
            _rewardsContainer.RemoveAllChildren();
            
            for(int i=0;i<_data.Rewards.Count;i++)
            {
                CareerRewardItem reward = new CareerRewardItem();
                // Adds one item per reward entry, in list order; an empty Rewards list leaves the
                // strip empty.
                reward.SetContent(_data.Rewards[i].Token, _data.Rewards[i].Amount);
                _rewardList.Add(reward);
                _rewardsContainer.AddChild(reward);
            }
            _rewardsLayout.UpdateLayout();
        }

        public void SetContent(MilestoneData data, int ownedTrophiesNb)
        {
            _data           = data;
            // Resets everything that depends on state, so a reused row does not keep earlier
            // dimming, a claimable background or a checkmark.
            _isClaimable    = false;
            _completeCheckmark.Visible  = false;
            _bgClaimable.Visible        = false;
                        
            _rewardGoalStatus.TextColor = 0xD9E9F6u;
            _rewardGoalStatus.Filters = TextColors.LightBlueShadow;
            _rewardsContainer.Alpha = _trophyIco.Alpha = _amountTrophyLabel.Alpha = _rewardGoalStatus.Alpha = _bg.Alpha =1;

            switch (data.State)
            {
                case MilestoneData.MilestoneState.Locked:
                    // Shows the trophies still needed. Required 50 and owned 32 passes 18; the
                    // difference is not clamped.
                    _rewardGoalStatus.Text = "menu.EARN_MORE_TROPHIES".LocString(data.TrophiesRequired - ownedTrophiesNb);
                    break;
                case MilestoneData.MilestoneState.Available:
                    _bgClaimable.Visible            = true;
                    _rewardGoalStatus.Text          = "menu.CLAIM".LocString();
                    // Dark text with no shadow for the claimable background.
                    _rewardGoalStatus.TextColor     = 0x3A3532u;
                    _rewardGoalStatus.Filters = TextColors.None;
                    _isClaimable                    = true;
                    break;
                case MilestoneData.MilestoneState.Claimed:
                    SetClaimed();
                    break;
            }
            // This runs in every state and shows the requirement, not the owned count.
            _amountTrophyLabel.Text                 = data.TrophiesRequired.LocNumber();
            // Re-anchors the checkmark to the status text's current X.
            _completeCheckmark.X            = _rewardGoalStatus.X - _completeCheckmark.Width - 15;

            // Rebuilds the reward items last, after the row's look is set.
            PopulateRewards();
            
        }
        /// <summary>
        /// Halves the alpha of every visible part and shows the checkmark. It is public, so callers
        /// can mark the row claimed without new data, but it leaves _data.State and IsClaimable
        /// unchanged.
        /// </summary>
        public void SetClaimed()
        {
            _bgClaimable.Visible    = false;
            _rewardsContainer.Alpha = _trophyIco.Alpha = _amountTrophyLabel.Alpha = _rewardGoalStatus.Alpha = _bg.Alpha = .5f;
            _rewardGoalStatus.Text                  = "menu.CLAIMED".LocString();
            _rewardGoalStatus.TextColor             = 0xD9E9F6u;
            _rewardGoalStatus.Filters = TextColors.BasicShadow;
            _completeCheckmark.Visible              = true;
        }

        /// <summary>
        /// Shows the highlight only for Locked milestones. For other states it can only hide it, so
        /// passing true on an Available or Claimed row keeps the current visibility. It reads
        /// _data, which stays null until SetContent has run.
        /// </summary>
        public void SetAsCurrentMilestone(bool isCurrentMilestone)
        {
            if (_data.State == MilestoneData.MilestoneState.Locked)
            {
                _bgSelected.Visible = isCurrentMilestone;
            }
            else if (!isCurrentMilestone)
            {
                _bgSelected.Visible = isCurrentMilestone;
            }
        }
    }
}
