/*
 * Lays out a premium pass bundle whose rewards are blueprint tokens, picking one of four template
 * layouts by how many distinct rewards there are. SetContent lets the base class fill the shared
 * parts, then folds the bundle's non-calendar token into the reward dictionary, either by adding
 * to a matching calendar entry or by inserting a day-0 entry. The final entry count picks the
 * layout, and that layout's hint views are filled in the dictionary's enumeration order, up to
 * three slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

using Game;
using Game.Components.CRM;
using static Game.Components.PlayerProfile.GameRewardCalendarComponent;
using Game.Data.Extensions;
using Game.Utils;

using UserInterface.Controls;

namespace UserInterface.Menus.Store.PremiumPass
{
    [UIAsset("Menus/UITemplates/iap/premium_pass_bundles/premium_pass_bundle_bp_template.ui")]
    class PremiumPassBundleBpItem : PremiumPassBaseBundle
    {
        // Properties.
        protected ContainerControl _tokenHintContainer;
        protected TokenBpHintView _tokenBp1HintView;
        protected TokenBpHintView _tokenBp2HintView;
        protected TokenBpHintView _tokenBp3HintView;
        protected ContainerControl _bpLayoutContainer =>
            _tokensContainer.GetChildByName("BpLayoutContainer") as ContainerControl;
        protected ContainerControl _3BpContainer =>
            _bpLayoutContainer.GetChildByName("3BpContainer") as ContainerControl;
        protected ContainerControl _3BpSoldContainer =>
            _bpLayoutContainer.GetChildByName("3BpSoldContainer") as ContainerControl;
        protected ContainerControl _2BpContainer =>
            _bpLayoutContainer.GetChildByName("2BpContainer") as ContainerControl;
        protected ContainerControl _bpContainer =>
            _bpLayoutContainer.GetChildByName("BpContainer") as ContainerControl;
        // Methods.
        public override void SetContent(GameBundleItemData item, string calendarID, int daysNumber, string calendarTitle, string calendarSubTitle, Dictionary<string, CalendarReward> rewards, Action<GameItemData> buyItem, Action<GameBundleItemData> onInfo, bool isAlreadyPurchased, int remainingDays)
        {
            base.SetContent(item, calendarID, daysNumber, calendarTitle, calendarSubTitle, rewards, buyItem, onInfo, isAlreadyPurchased, remainingDays);
            // Hide rewards containers.
            _bpContainer.Visible = _2BpContainer.Visible = _3BpContainer.Visible = _3BpSoldContainer.Visible = false;
            // Get right token container based on rewards count.
            ContainerControl container;
            // The merge runs only for bundles with two or more items; with null, zero or one item
            // the rewards are shown as passed.
            if(item.Items != null && item.Items.Count > 1)
            {
                var nonCalendarItem = GetNonCalendarToken(item.Items);
                var found = false;
                // Check if token is already in the calendar.
                foreach(var calendarRewardItem in rewards)
                {
                    // Combine non calendar reward and Calendar reward.
                    if(calendarRewardItem.Key == nonCalendarItem.Token.ID)
                    {
                        found = true;
                        // The amount changes in place, so the caller's dictionary keeps the merged
                        // amount after this call; a calendar entry of 30 plus an on-purchase
                        // quantity of 5 shows as x35.
                        calendarRewardItem.Value.Amount += nonCalendarItem.Quantity;
                    }
                }
                // In case is not in the calendar add it as a reward that is giving just on day 0.
                if(!found)
                {
                    // A token not already in the calendar becomes a new key, which raises
                    // rewards.Count and can move the bundle to a larger layout; one calendar token
                    // plus this one selects the two-slot container.
                    rewards.Add(nonCalendarItem.Token.ID, new CalendarReward { Days = 0, Amount = nonCalendarItem.Quantity });
                }
            }
            // Show right container.
            switch(rewards.Count)
            {
                // Non calendar item and 1 calendar token.
                case 1:
                    _bpContainer.Visible = true;
                    container = _bpContainer;
                    break;
                // Non calendar item and 2 calendar token.
                case 2:
                    _2BpContainer.Visible = true;
                    container = _2BpContainer;
                    break;
                // Non calendar item and 3 calendar token.
                default:
                    // Both zero entries and three or more entries land here, and only this layout
                    // has a separate sold variant, which is used once the pass is bought.
                    if(isAlreadyPurchased)
                    {
                        _3BpSoldContainer.Visible = true;
                        container = _3BpSoldContainer;
                    }
                    else
                    {
                        _3BpContainer.Visible = true;
                        container = _3BpContainer;
                    }

                    break;
            }
            // The hint views are looked up inside whichever container was chosen, so these fields
            // point at that layout's children until the next SetContent.
            _tokenHintContainer = container.GetChildByName("TokenHintContainer") as ContainerControl;
            _tokenBp1HintView = _tokenHintContainer.GetChildByName("TokenBp1HintView") as TokenBpHintView;
            _tokenBp2HintView = _tokenHintContainer.GetChildByName("TokenBp2HintView") as TokenBpHintView;
            _tokenBp3HintView = _tokenHintContainer.GetChildByName("TokenBp3HintView") as TokenBpHintView;
            var index = 0;
            // Set rewards details.
            foreach(var reward in rewards)
            {
                switch (index)
                {
                    case 0:
                        // The null-conditional calls skip a slot whose lookup gave null, such as a
                        // name the chosen layout lacks or a child that is not a TokenBpHintView.
                        _tokenBp1HintView?.SetContent(reward.Key, reward.Value.Amount);
                        break;
                    case 1:
                        _tokenBp2HintView?.SetContent(reward.Key, reward.Value.Amount);
                        break;
                    // Indexes 0 and 1 are taken by the earlier cases, so this guard matches index
                    // 2 and up; a fourth or later reward overwrites the third slot, and the last
                    // one enumerated is shown.
                    case var _ when index >= 1:
                        _tokenBp3HintView?.SetContent(reward.Key, reward.Value.Amount);
                        break;
                }
                ++index;
            }
        }

        /// <summary>
        /// Adds nothing to the base class's sold-state handling.
        /// </summary>
        protected override void SetSoldState()
        {
            base.SetSoldState();
        }
    }
}
