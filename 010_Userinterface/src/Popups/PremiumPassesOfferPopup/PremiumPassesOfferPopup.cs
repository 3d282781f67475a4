/*
 * Fills an in-app purchase offer popup for a premium pass bundle. SetContent uses the first bundle
 * in the list and finds the reward calendar linked to one of its tokens at the current server
 * time. It then adds a pass widget: the PremiumPassBundleBpItem when that calendar's rewards
 * include a tournament token, and the currency item otherwise. Titles, hints and the price button
 * are filled from the same calendar and bundle. Purchase clicks from the button or the widget
 * raise OnPurchaseClick, and info clicks look the calendar up again before raising
 * OnPremiumInfoClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components.CRM;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.Misc;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Controls;
using UserInterface.Menus.Store.PremiumPass;
using UserInterface.Popups.IAPBundlePopup;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Popups.PremiumPassesOfferPopup
{
    class PremiumPassesOfferPopup : IAPPopupContentBase
    {
        private GameBundleItemData _data;
        private GameRewardCalendarComponent _calendarsRewards;

        /// <summary>
        /// These are properties, so each access searches the children by name again; a missing or
        /// differently typed child gives null.
        /// </summary>
        private TopBarWindow _topBarWindow => GetChildByName("TopBarWindow") as TopBarWindow;

        private TextBase _offerTitle => _topBarWindow.content.GetChildByName("OfferTitle") as TextBase;
        private TextBase _offerHintLabel => _topBarWindow.content.GetChildByName("OfferHintLabel") as TextBase;

        private TextBase _offerHint2Label => _topBarWindow.content.GetChildByName("OfferHintLabel1") as TextBase;
        private IAPButton _purchaseButton => _topBarWindow.content.GetChildByName("IAPButton") as IAPButton;
        private IAPRebateBox _rebateBox => _topBarWindow.content.GetChildByName("IAPRebateBox") as IAPRebateBox;
        
        private ContainerControl _premiumPassContainer => _topBarWindow.content.GetChildByName("PremiumPassContainer") as ContainerControl;
     
        public PremiumPassesOfferPopup() : base()
        {
            
        }

        public virtual void SetContent(GameBundleItemData item,string calendarID,int daysNumber,string calendarTitle, string calendarSubTitle, Dictionary<string, GameRewardCalendarComponent.CalendarReward> rewards,Action<GameItemData> buyItem,Action<GameBundleItemData> onInfo, bool isAlreadyPurchased,int remainingDays) 
        {

        }
        public override void SetContent(List<GameBundleItemData> dataList)
        {
            base.SetContent(dataList);
            // Only the first bundle is shown, so the list must hold at least one item.
            _data = dataList[0];

            _rebateBox.SetContent(_data as GameItemData);
            _calendarsRewards = base.Stage.World.GetPlayerProfile().GetComponent<GameRewardCalendarComponent>();

            bool isAlreadyPurchased = false;
            string tabName = "";
            string calendarSubtitle = "";
            IEnumerable<RewardCalendar> calendars = null;
            
            // The loop never breaks. When several tokens each match exactly one calendar, the last
            // match sets every value. Tokens matching zero or several calendars are skipped.
            foreach (BundleItem bundleItem in _data.Items)
            {
                var tempCalendars = _calendarsRewards.GetCalendarsFromToken(ServerTime.Now, bundleItem.Token.ID);
                if (tempCalendars != null && tempCalendars.Count() == 1)
                {
                    calendars = tempCalendars;
                    isAlreadyPurchased = _calendarsRewards.IsAlreadyPurchased(bundleItem.Token.ID);
                    tabName = calendars.FirstOrDefault().TabName;
                    calendarSubtitle = calendars.FirstOrDefault().Subtitle;
                }
            }

            // With no matching calendar, only the base content and the rebate box are set: no pass
            // widget, texts or button handler.
            if (calendars == null)
                return;

            var rewardsDict = _calendarsRewards.GetRewards(calendars.FirstOrDefault().CalendarID);
            
            // Reward keys are parsed as tokens. For example, if one key is a Tournament token, the
            // BP item is created; an empty or null dictionary gives the currency item.
            PremiumPassBaseBundle premiumPassItem = rewardsDict != null && rewardsDict.Where(e => e.Key.ToToken().Type == Token.EType.Tournament).ToList().Count > 0 ? DisplayObject.Create(typeof(PremiumPassBundleBpItem)) as PremiumPassBaseBundle :  DisplayObject.Create(typeof(PremiumPassBundleCurrencyItem)) as PremiumPassBaseBundle;
            
            _premiumPassContainer.AddChild(premiumPassItem);
            // The widget's own purchase and info actions go through this popup's handlers, so they
            // raise the same events as the price button.
            premiumPassItem.SetContent(_data, calendars, _calendarsRewards, OnPurchase, OnInfo);
            premiumPassItem.IsInOfferPopup();

            _offerTitle.Text = tabName.LocString().ToLocalUpper();

            // The subtitle is localized with the calendar's number of days as its argument.
            _offerHintLabel.Text = calendarSubtitle.LocString(_calendarsRewards.GetNumberOfDays(calendars.FirstOrDefault().CalendarID)).ToLocalUpper();
            _offerHint2Label.Text = "menu.CONNECT_TO_EARN_ALL_REWARDS".LocString().ToLocalUpper();
            _purchaseButton.onClick += OnClickPurchase;
            LocalizationComponent localization = GameDll.World.GetGlobalComponent<LocalizationComponent>();
            _purchaseButton.SetLabel(localization.ApplyIdealFont(_data.Pricing.DisplayPrice));
             _purchaseButton._hasPrice = true;

        }


        private void OnClickPurchase()
        {
            OnPurchase(_data);
        }

        private void OnInfo(GameBundleItemData bundle)
        {
            // Uses the first Calendar-type item of the bundle, which may differ from the token
            // matched in SetContent.
            var calendarToken = bundle.Items.Where(c=>c.Token.Type == Token.EType.Calendar).FirstOrDefault();
            var calendars = _calendarsRewards.GetCalendarsFromToken(ServerTime.Now, calendarToken.Token.ID);
            // Info is raised only when exactly one calendar is active now, mirroring the check in
            // SetContent.
            if (calendars != null && calendars.Count() == 1)
            {
                // Passes the rewards dictionary and the purchase status so the listener can
                // display both.
                OnPremiumInfoClick?.Invoke(bundle, _calendarsRewards.GetRewards(calendars.FirstOrDefault().CalendarID), _calendarsRewards.IsAlreadyPurchased(calendarToken.Token.ID));
            }
        }

        private void OnPurchase(GameItemData bundle)
        {
            OnPurchaseClick?.Invoke(bundle);
        }

        /// <summary>
        /// The close button comes from the top bar window, not from the base popup layout.
        /// </summary>
        protected override FancyButton GetCloseButton()
        {
            return _topBarWindow.closeButton;
        }

    }
}
