/*
 * Fills a leaderboard group header with a rank label and a row of token rewards for one reward
 * tier. SetContent rebuilds TokenRewards from scratch with RewardsText as its first child, adds
 * one LeaderboardTokenDisplay for each reward, and then updates the layout.
 */
using Game.Data.SemEvents;
using Game.Utils;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System.ComponentModel;
using UserInterface.Controls;

namespace UserInterface.Menus.EventMenu
{
    [UIAsset("Menus/UITemplates/menu/event_menu/leaderboard_group_header.ui")]
    public class LeaderboardGroupHeader : ContainerControl
    {
        [Category("Sprites")]
        public TextBase RankText { get; set; }

        [Category("Sprites")]
        public ContainerControl TokenRewards { get; set; }

        [Category("Sprites")]
        public TextBase RewardsText { get; set; }

        public void SetContent(LeaderboardReward rewards, int rewardsIndex)
        {
            // A null reward or a negative index leaves the header unchanged.
            if (rewards == null || rewardsIndex < 0)
                return;

            if (TokenRewards != null)
            {
                // Clearing also detaches RewardsText if an earlier call moved it here; it is
                // re-added just below, so calls do not duplicate items.
                TokenRewards.RemoveAllChildren();

                if (RewardsText != null)
                {
                    RewardsText.Text = "menu.REWARDS_WITH_COLON".LocString().ToLocalUpper();
                    // RewardsText is moved from the header into TokenRewards so it is laid out in
                    // line with the tokens.
                    RemoveChild(RewardsText);
                    TokenRewards.AddChild(RewardsText);
                }

                for (int i = 0; i < rewards.Rewards.Count; i++)
                {
                    var rewardItem = DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/leaderboard_token_display.ui") as LeaderboardTokenDisplay;
                    TokenRewards.AddChild(rewardItem);
                    rewardItem.SetContent(rewards.Rewards[i]);
                }

                TokenRewards.UpdateLayout();
            }

            if (RankText != null)
                RankText.Text = $"event.EVENT_RANKED_REWARD_{rewardsIndex + 1}".LocString(rewards.RankInterval[0], rewards.RankInterval[1]).ToLocalUpper();
        }
    }
}
