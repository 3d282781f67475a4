/*
 * Shows milestone rewards in a popup: a translucent full-viewport backdrop with a centred reward
 * box. The box is filled and animated only when the popup data carries a
 * MilestoneRewardsPopupData. Tapping either the backdrop or the box's continue button hides the
 * popup. Those two listeners are removed together with the base listeners. The data class turns a
 * list of scaled rewards into a token table.
 */
using System.Collections.Generic;
using Game;
using Game.Data;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Popups;
using UserInterface.Popups.LevelUp;
using UserInterface.Utilities;

namespace UserInterface.Menus.EventMenu
{
    public class MilestoneRewardsPopup : PopupBase, IFastAccess
    {
        private Sprite _blackBg;
        private LevelUpUnlockBox _rewardsBox;

        public override void Show(PopupData data)
        {
            base.Show(data);

            // The backdrop spans LocalViewport, and the 0.8 alpha leaves the screen beneath
            // faintly visible.
            _blackBg = Draw.DrawRectangle(LocalViewport, 1388099, null);
            _blackBg.Alpha = 0.8f;
            AddChild(_blackBg);

            _rewardsBox = new LevelUpUnlockBox(LevelUpUnlockBox.RecapBoxMode.levelUp);
            AddChild(_rewardsBox);

            _rewardsBox.Window.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center;
            _rewardsBox.Window.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Middle;

            // With any other data type the box is still added, but its content is never set and
            // its animation never starts.
            if (data.Data is MilestoneRewardsPopupData milestoneData)
            {
                _rewardsBox.SetContent(milestoneData.Rewards);
                _rewardsBox.StartAnimation();
            }

            AddEventListeners();
        }

        private void AddEventListeners()
        {
            _blackBg.TouchTap += OnClosePopupClicked;
            _rewardsBox.ContinueButton.TouchTap += OnClosePopupClicked;
        }

        /// <summary>
        /// Both handlers added in AddEventListeners are removed here, so this requires Show to have
        /// built the backdrop and box first.
        /// </summary>
        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();

            _blackBg.TouchTap -= OnClosePopupClicked;
            _rewardsBox.ContinueButton.TouchTap -= OnClosePopupClicked;
        }

        private void OnClosePopupClicked(object sender, TouchEventArgs touchEvent)
        {
            Hide();
        }
    }

    public class MilestoneRewardsPopupData
    {
        public ITokenTable Rewards;

        public MilestoneRewardsPopupData(List<Game.Data.SemEvents.ScaledReward> scaledRewards)
        {
            // Each scaled reward adds one entry of token id and quantity, in list order. An empty
            // list gives an empty table.
            Rewards = new BaseTokenTable();

            foreach (var reward in scaledRewards)
            {
                Rewards.Add(new BaseTokenTableEntry(reward.tokenId, reward.Quantity));
            }
        }
    }
}
