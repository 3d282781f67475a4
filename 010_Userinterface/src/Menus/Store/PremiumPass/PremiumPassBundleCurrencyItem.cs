/*
 * Lays out a premium pass bundle whose calendar reward is a currency, with a per-day hint, an
 * optional on-purchase hint and a combined total. The non-calendar token, when the bundle has
 * extra items, fills the on-purchase hint and its quantity is added to the total. A calendar
 * reward sharing that token's HardcodeType is then chosen, falling back to the first reward, and
 * its full amount is added as well. Hiding the hint group comes before the base class's sold
 * handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

using Game.Components.CRM;
using static Game.Components.PlayerProfile.GameRewardCalendarComponent;
using Game.Data.Extensions;
using Game.Utils;

using UserInterface.Controls;

namespace UserInterface.Menus.Store.PremiumPass
{
    [UIAsset("Menus/UITemplates/iap/premium_pass_bundles/premium_pass_bundle_currency_template.ui")]
    class PremiumPassBundleCurrencyItem : PremiumPassBaseBundle
    {
        // Properties.
        protected BitmapBase _currencyBitmap =>
            _tokensContainer.GetChildByName("CurrencyBigBitmap") as BitmapBase;
        protected ContainerControl _tokenHintContainer =>
            _tokensContainer.GetChildByName("TokenHintContainer") as ContainerControl;
        protected TokenCurrencyHintView _tokenHintOnPurchase =>
            _tokenHintContainer.GetChildByName("TokenCurrencyHintOnPurchase") as TokenCurrencyHintView;
        protected TokenCurrencyHintView _tokenHintPerDay =>
            _tokenHintContainer.GetChildByName("TokenCurrencyHintPerDay") as TokenCurrencyHintView;
        protected BitmapBase _plusBitmap =>
            _tokenHintContainer.GetChildByName("PlusBitmap") as BitmapBase;
        protected ContainerControl _totalValueContainer =>
            _tokensContainer.GetChildByName("TotalValueContainer") as ContainerControl;
        protected TextBase _totalValueLabel =>
            _totalValueContainer.GetChildByName("TotalValueLabel") as TextBase;
        // Methods.
        public override void SetContent(GameBundleItemData item, string calendarID, int daysNumber, string calendarTitle, string calendarSubTitle, Dictionary<string, CalendarReward> rewards, Action<GameItemData> buyItem, Action<GameBundleItemData> onInfo, bool isAlreadyPurchased, int remainingDays)
        {
            base.SetContent(item, calendarID, daysNumber, calendarTitle, calendarSubTitle, rewards, buyItem, onInfo, isAlreadyPurchased, remainingDays);

            var totalValue = 0;

            // With one item or none, itemToken stays this freshly made value, and its Token
            // decides below whether any HardcodeType matching is done.
            var itemToken = new BundleItem();
            // Set non calendar item token in hint container on right.
            if(item.Items != null && item.Items.Count > 1)
            {
                itemToken = GetNonCalendarToken(item.Items);
                _tokenHintOnPurchase.SetContent(itemToken.Token, itemToken.Quantity, true);
                totalValue += itemToken.Quantity;
            }
            else
            {
                // The plus sign is hidden together with the on-purchase hint, so only the per-day
                // hint remains.
                _plusBitmap.Visible = _tokenHintOnPurchase.Visible = false;
            }

            // If non calendar item is on the same hardcode type as a calendar item you want to give priority to the non calendar item
            // The quantity will be combined
            var calendarReward = itemToken.Token != null
                ? rewards.Where(c => c.Key.ToToken().HardcodeType == itemToken.Token.HardcodeType).FirstOrDefault()
                : rewards.FirstOrDefault();
            // When nothing matches, FirstOrDefault on the dictionary yields a default pair with a
            // null Key, and that null Key triggers the fallback to the first reward.
            if(calendarReward.Key == null)
                calendarReward = rewards.FirstOrDefault();
            // Set calendar item token left part in total value.
            _tokenHintPerDay.SetContent(calendarReward.Key.ToToken(), calendarReward.Value.Amount / calendarReward.Value.Days, false);
            // The per-day hint above uses integer division, so an amount of 700 over 7 days shows
            // 100, while the full 700 goes into the total; with a 300 on-purchase token the label
            // reads x1000.
            totalValue += calendarReward.Value.Amount;
            // Set token bitmap.
            _currencyBitmap.Img = _calendarImg;
            // Set total value label.
            _totalValueLabel.Text = $"x{totalValue}";
        }

        protected override void SetSoldState()
        {
            // Both hint views and the plus sign sit inside this container, so hiding it removes
            // them together.
            _tokenHintContainer.Visible = false;
            base.SetSoldState();
        }
    }
}
