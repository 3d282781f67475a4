/*
 * Connects the user interface to the market and newspaper game components. It re-raises their
 * events as its own events, builds view objects for the market and the newspaper, and turns UI
 * actions (add, buy, advertise, collect, remove, buy slot) into market operations, most of them
 * started without awaiting. Which market is used depends on the game client: the player id it
 * holds while visiting, otherwise the locally authenticated player. Destroy removes the handlers
 * that the constructor adds.
 */
using Ixtarex.Util;
using System.ComponentModel;
using System;
using Ixtarex.Logs;
using Ixtarex.Engine.UI.Data;
using UserInterface.Bridges;
using System.Collections.Generic;
using System.Threading;
using UserInterface.Managers;
using Game.Online;
using Game.Components.PlayerProfile;
using Game.Components.Market;
using Newtonsoft.Json.Linq;
using EngineOnline.OnlinePlatform;
using EngineOnline.Engine;
using Game.Data.Tutorial;
using Game.Data;
using Game.Tutorial;
using Game.Utils;
using Ixtarex.Engine.UI.Diagnostics;
using Game.Social;
using Ixtarex.Firebase.DynamicLinks;
using Ixtarex.Engine.UI.Flash;

namespace UserInterface.Bridges
{
    public class MarketBridge : Bridge
    {
        private const string _aiFriendId = "henry";

        public event EventHandler MarketChanged;
        public event BuyOfferCompletedDelegate BuyOfferCompleted;
        public event NewspaperChangedDelegate NewspaperChanged;
        public event EventHandler<bool> NewspaperAvailable;
        public event EventHandler<bool> SkippedAdTimer;

        private PlayerProfileComponent LocalPlayerProfileComponent
        {
            get { return Stage.World.GetProfileComponent<PlayerProfileComponent>(Stage.World.GetAuthentication().FedId); }
        }

        private InventoryComponent LocalInventoryComponent
        {
            get { return Stage.World.GetProfileComponent<InventoryComponent>(Stage.World.GetAuthentication().FedId); }
        }

        /// <summary>
        /// Uses the player id the game client currently holds when there is one, such as while
        /// visiting, and otherwise the local authenticated player's id.
        /// </summary>
        private Credential CurrentPlayerCredential
        {
            get
            {
                //Games in online mode
                if (((GameClientComponent)Stage.World.GetClient()).CurrentPlayerFedId != null)
                {
                    return ((GameClientComponent)Stage.World.GetClient()).CurrentPlayerFedId.Value;
                }
                else
                {
                    return Stage.World.GetAuthentication().FedId;
                }
            }
        }

        /// <summary>
        /// Gives 0 when no profile component exists for the current credential.
        /// </summary>
        private int CurrentPlayerLevel
        {
            get
            {
                PlayerProfileComponent playerComponent = Stage.World.GetProfileComponent<PlayerProfileComponent>(CurrentPlayerCredential);
                if (playerComponent != null)
                    return playerComponent.Level;

                return 0;
            }
        }

        /// <summary>
        /// Falls back to the local market only when the current player has no market component and
        /// both VisitPlayer and VisitAi are true; otherwise the result can be null.
        /// </summary>
        private MarketComponent MarketComponent
        {
            get
            {
                MarketComponent UserMarketComponent = Stage.World.GetProfileComponent<MarketComponent>(CurrentPlayerCredential);
                if (UserMarketComponent == null && VisitPlayer && VisitAi)
                    return LocalMarketComponent;

                return UserMarketComponent;
            }
        }

        private NewspaperManager Newspaper
        {
            get { return Stage.World.GetGlobalComponent<NewspaperManager>(); }
        }


        private MarketComponent LocalMarketComponent
        {
            get { return Stage.World.GetProfileComponent<MarketComponent>(Stage.World.GetAuthentication().FedId); }
        }

        /// <summary>
        /// Each subscription here has a matching removal in Destroy, so adding one without the
        /// other leaves a handler attached after the bridge is torn down.
        /// </summary>
        public MarketBridge(RootManager root) : base(root)
        {
            MarketComponent.MarketChanged += OnMarketChangedEvent;
            MarketComponent.BuyOfferCompleted += OnBuyOfferCompletedEvent;
            NewspaperManager.NewspaperChanged += OnNewspaperChangedEvent;
            NewspaperManager.NewspaperAvailable += OnNewspaperAvailableEvent;
            MarketComponent.SkippedAdTimer += OnSkippedAdTimerEvent;
        }

        public override void Destroy()
        {
            MarketComponent.MarketChanged -= OnMarketChangedEvent;
            MarketComponent.BuyOfferCompleted -= OnBuyOfferCompletedEvent;
            NewspaperManager.NewspaperChanged -= OnNewspaperChangedEvent;
            NewspaperManager.NewspaperAvailable -= OnNewspaperAvailableEvent;
            MarketComponent.SkippedAdTimer -= OnSkippedAdTimerEvent;
            base.Destroy();
        }

        /// <summary>
        /// These handlers pass on the sender and arguments unchanged, and raise nothing when no UI
        /// listener is attached.
        /// </summary>
        public void OnNewspaperAvailableEvent(object sender, bool available)
        {
            NewspaperAvailable?.Invoke(sender, available);
        }

        public void OnMarketChangedEvent(object sender, EventArgs args)
        {
            MarketChanged?.Invoke(sender, args);
        }

        public void OnNewspaperChangedEvent(object sender, NewspaperChangedEventArgs args)
        {
            NewspaperChanged?.Invoke(sender, args);     
        }

        public void OnBuyOfferCompletedEvent(object sender, BuyOfferCompletedEventArgs args)
        {
            BuyOfferCompleted?.Invoke(sender, args);
        }

        public void OnSkippedAdTimerEvent(object sender, bool success)
        {
            SkippedAdTimer?.Invoke(sender, success);
        }
        public Bridges.Market.MarketVO GetMarket()
        {
            // Combines the current market, the local id, the current player's credential, the
            // local primary level token and the AI friend record into one view object.
            Bridges.Market.MarketVO requestedMarket = new Bridges.Market.MarketVO(MarketComponent, Stage.World.GetAuthentication().FedId, CurrentPlayerCredential, LocalInventoryComponent.GetToken(Token.PrimaryLevelToken), GetAiFriendPlayerInfo());
            return requestedMarket;
        }

        private const string AiName = "menu.AI_FRIEND";
        /// <summary>
        /// Builds a fixed record for the AI friend: a localized name, the avatar of the tutorial
        /// character found by its id, level 99 and a fixed FedId.
        /// </summary>
        public Player GetAiFriendPlayerInfo()
        {
            TutorialComponent tutorialComponent = Root.Stage.World.GetGlobalComponent<TutorialComponent>();
            Game.Data.Tutorial.Character requestedCharacter = tutorialComponent.FindCharacter(_aiFriendId);
            Player visitingAiPlayer = new Player()
            {
                info = new PlayerInfo
                {
                    DisplayName = AiName.LocString(false), 
                    Avatar = requestedCharacter.ProfileImage,
                    Level = 99,
                    FedId = "none:AI_FRIEND"
                }
            };
            return visitingAiPlayer;
        }

        public Bridges.Market.NewspaperVO GetNewspaperVO()
        {
            Bridges.Market.NewspaperVO newsPaperVO = new Bridges.Market.NewspaperVO(Newspaper);
            return newsPaperVO;
        }

        public void AddOffer(int slotIndex, Bridges.Market.Offer offer)
        {
            // Started without awaiting, so this returns before the add operation finishes; the
            // trailing argument is passed as 0.
            MoreAsync.FireAndForgetTask(MarketComponent.ApplyOperation(new MarketOfferEventArgs(PendingTransactionType.ADD_OFFER, slotIndex, offer.TokenId, offer.Quantity, offer.Price, offer.Advertised, 0)));
        }

        /// <summary>
        /// Off by default; when set, one Collect call also collects the sold slots that follow the
        /// clicked one.
        /// </summary>
        [Debug("Market")]
        public static bool SingleClickMultipleCollect { get; set; } = false;

        /// <summary>
        /// The buyer is always the local player's profile, while the offer comes from the current
        /// market, which may belong to a visited player. Returns true even when no local profile is
        /// found and nothing is bought.
        /// </summary>
        public bool Buy(int slotIndex, CancellationToken ct)
        {
            if (LocalPlayerProfileComponent != null)
            {
                MarketComponent.BuyOffer(new MarketBuyOfferEventArgs(slotIndex,LocalPlayerProfileComponent.FedId, LocalPlayerProfileComponent.EmpireName, LocalPlayerProfileComponent.Level,LocalPlayerProfileComponent.Avatar,null), ct);
            }  
          
            return true;
        }

        public void Advertise(int slotIndex)
        {
            // Advertising needs no token, quantity or price, so these are null or 0 and the
            // advertised flag is true.
            MoreAsync.FireAndForgetTask(MarketComponent.ApplyOperation(new MarketOfferEventArgs(PendingTransactionType.ADVERTISE_OFFER, slotIndex, null, 0, 0, true,0)));
        }

        public void SkipAddTimer()
        {
            MoreAsync.FireAndForgetTask(MarketComponent.SkipAddTimer());
        }

        public int GetTimeUntilFreeAdvertise()
        {
            return MarketComponent.GetTimeUntilFreeAdvertise();
        }

        public void Collect(int slotIndex)
        {
            // The clicked slot is collected first, whether or not the loop below runs.
            MoreAsync.FireAndForgetTask(MarketComponent.ApplyOperation(new MarketOfferEventArgs(PendingTransactionType.COLLECT_OFFER, slotIndex, null, 0, 0)));

            if (SingleClickMultipleCollect)
            {
                slotIndex++;
                // Walks upward from the next slot and stops at the first slot that is missing, is
                // not a JObject, or is not marked sold. For example, clicking slot 2 with slots 3
                // and 4 sold and slot 5 unsold issues collects for slots 2, 3 and 4.
                while (MarketComponent.Market[slotIndex.ToString()] as JObject is JObject jobject && jobject[SharedProfileSection.SoldKey].Value<bool>() == true)
                {
                    MoreAsync.FireAndForgetTask(MarketComponent.ApplyOperation(new MarketOfferEventArgs(PendingTransactionType.COLLECT_OFFER, slotIndex, null, 0, 0)));
                    slotIndex++;
                }
            }
        }

        public void RemoveOffer(int slotIndex, Action<MarketOperationResponse> callback = null)
        {
            // The optional callback is passed on to ApplyOperation together with the remove
            // request.
            MoreAsync.FireAndForgetTask(MarketComponent.ApplyOperation(new MarketOfferEventArgs(PendingTransactionType.REMOVE_OFFER, slotIndex, null, 0, 0), callback));
        }

        public void AddSlotGems()
        {
            // The slot index is -1 because buying a slot does not target an existing slot.
            MoreAsync.FireAndForgetTask(MarketComponent.ApplyOperation(new MarketOfferEventArgs(PendingTransactionType.BUY_SLOT, -1, null, 0, 0)));
        }

        public void AddSlotFacebookFriends()
        {
        }

        public void CloseMarket()
        {
            // The null-conditional makes this do nothing when no market component resolves.
            MarketComponent?.OnMarketClosed();
        }

        [Obsolete]
        public void GetNewspaper()
        {
        }

        /// <summary>
        /// Requests a newspaper only when the free timer is zero or negative; otherwise the call
        /// does nothing.
        /// </summary>
        public void OpenNewspaper()
        {
            if (Newspaper.GetTimeUntilFreeNewspaper() <= 0)
            {
                MoreAsync.FireAndForgetTask(Newspaper.GetNewspaper());
            }
        }

        public int GetTimeUntilFreeNewspaper()
        {
            int timeUntilFreeNewspaper = Newspaper.GetTimeUntilFreeNewspaper();
            return timeUntilFreeNewspaper;
        }

        /// <summary>
        /// Read from the game client on every access, so these follow the current visit state
        /// instead of a value cached at construction.
        /// </summary>
        public bool VisitPlayer => (Stage.World.GetClient() as GameClientComponent).VisitedPlayer;
        public bool VisitAi => (Stage.World.GetClient() as GameClientComponent).VisitAI;

        public int NewspaperCost => NewspaperManager.NEWSPAPER_COST;
    }
}
