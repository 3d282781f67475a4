/*
 * Keeps a trading building's info bubble in step with market sales. Handlers on MarketComponent's
 * events are attached at post-start and removed at stop. A sale switches NotifType to Completed
 * and shows the bubble if the state was not already Completed. A collection clears both the bubble
 * and the state once the sending market has no offer marked sold.
 */
using Ixtarex;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.Market;
using Game.Components.PlayerProfile;
using Game.Utils.Extensions;
using System.Collections.Generic;

namespace Game.Components.Gameplay.Buildings
{
    [Aspect.Id(0x1f8008f6), Shared]
    internal class TradingNotifHandler : GameComponent, INotificationHandler
    {
        [FileName("NotificationPath", "*.tx;*.bdae")]
        public string NotifPathNew { get; set; }

        [FileName("NotificationPath", "*.tx;*.bdae")]
        public string NotifPathComplete { get; set; }

        private NotificationType _notifType = NotificationType.Undefined;
        public NotificationType NotifType
        {
            get { return _notifType; }
            set {
                _notifType = value;
                SetSyncDirty(nameof(NotifType), true);
            }
        }

        /// <summary>
        /// Setup notification
        /// </summary>
        public void SetupNotification()
        {
            // These events are accessed through the type, so sales from every market reach this
            // handler, not only this building's.
            MarketComponent.SellOfferOccured += OnSellOfferOccured;
            MarketComponent.SellOfferCollected += OnSellOfferCollected;
            // Restores the bubble from NotifPathComplete when the state is already Completed at
            // setup.
            if(NotifType == NotificationType.Completed) {
                 GetComponent<BuildingComponent>()?.ShowInfoBubble(NotifPathComplete);
            }
        }

        private void OnSellOfferCollected(object sender, SellOfferCollectedEventArgs args)
        {
            // Only entries whose key parses as an integer and whose value is a JSON object with
            // "sold" true count as sold. For example, entries {"3": {"sold": false}, "7": {"sold":
            // true}} keep the bubble, while the first entry alone would hide it. A sender that is
            // not a MarketComponent counts as having no sold offers.
            bool any = false;
            MarketComponent market = sender as MarketComponent;
            if(market != null) {
                foreach (KeyValuePair<string, JToken> property in market.Market) {
                    if (int.TryParse(property.Key, out int id) && property.Value != null) {
                        JObject offer = property.Value as JObject;
                        if(offer?["sold"]?.Value<bool>() == true) {
                            any = true;
                        }
                    }
                }
            }
            if(!any) {
                GetComponent<BuildingComponent>()?.HideInfoBubble();
                NotifType = NotificationType.Undefined;
            }
        }

        /// <summary>
        /// This adapts the event signature, and every sale maps to the Completed state.
        /// </summary>
        private void OnSellOfferOccured(object sender, SellOfferOccuredEventArgs args)
        {
            OnSellOfferOccured(NotificationType.Completed);
        }

        /// <summary>
        /// Updates the notification state after a sale
        /// </summary>
        /// <param name="notifType">New notification state</param>
        private void OnSellOfferOccured(NotificationType notifType)
        {
            //Show the new notification when switching to the completed state.
            if (NotifType != NotificationType.Completed && notifType == NotificationType.Completed)
            {
                GetComponent<BuildingComponent>()?.ShowInfoBubble(NotifPathNew);
            }
            //Update the actual notification state.
            NotifType = notifType;
        }

        /// <summary>
        /// Unsubscribe all the events and actions
        /// </summary>
        public void UnSetupNotification()
        {
            // This must mirror SetupNotification, because the handlers are instance methods held
            // by events reached through the type and would otherwise keep this component
            // referenced after stop.
            MarketComponent.SellOfferOccured -= OnSellOfferOccured;
            MarketComponent.SellOfferCollected -= OnSellOfferCollected;
        }

        public override void OnPostStart()
        {
            base.OnPostStart();
            SetupNotification();
        }

        public override void OnStop()
        {
            UnSetupNotification();
            base.OnStop();
        }
    }	
}
