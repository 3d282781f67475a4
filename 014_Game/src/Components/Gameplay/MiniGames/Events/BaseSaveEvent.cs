using Ixtarex.Engine;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.MiniGameEvents;
using Game.Utils.TokenTables;
using Ixtarex.DeltaDNA;
using Ixtarex.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Utils.Extensions;

namespace Game.Components.Gameplay.MiniGames.Events
{
    /// <summary>
    /// Saved state of one event for the player. It also removes event-only tokens at the event's
    /// end and turns them into a sell-value refund that the player collects later.
    /// </summary>
    public class BaseSaveEvent
    {
        /// <summary>ID du EventInfo. Permet de récupérer toutes les infos</summary>
        public string Id { get; set; }

        /// <summary>Date de lancement de l'event</summary>
        public DateTime StartDate { get; set; }

        /// <summary>Date de la fin de l'event</summary>
        public DateTime EndDate { get; set; }

        /// <summary>Date de la fin du grace Delay de self place</summary>
        public virtual DateTime RewardReadyDate { get => EndDate; set { } }

        /// <summary>Date si le joueur n'est pas co</summary>
        public DateTime ClearEventDate{ get; set; }

        /// <summary>Date clean-up event even if was not delete</summary>
        public virtual DateTime DeleteMaxDate { get => ClearEventDate; }
        

        /// <summary>Nom de code de l'event</summary>
        public EEventType Type { get; set; }

        /// <summary>Score obtenu sur l'event</summary>
        public int Score { get; set; } = 0;

        /// <summary>Dernier Score envoyé au serveur</summary>
        public int LastPostScore { get; set; } = 0;

        /// <summary>Si le joueur a mérité un don de départ, ne rentrer dans cette condition qu'une fois</summary>
        public bool HasGivenStartGift { get; set; } = false;

        /// <summary>Si un réglage initial lors de la prise en compte d'un event est a faire</summary>
        public bool HasDoneInitialReset { get; set; } = false;

        /// <summary>Ranking du joueur dans le leaderboard </summary>
        public string RankLeaderboard { get; set; } = null;

        /// <summary>Si le joueur a mérité une récompense du leaderboard</summary>
        public bool HasLeaderboardRewards { get; set; } = false;

        /// <summary>Le score minimal pour rentrer dans le leaderboard</summary>
        public int MinScoreForLeaderboard { get; set; } = 0;

        /// <summary>Si le joueur a récupérer sa recompense au leaderboard</summary>
        public bool IsRewardClaimed { get; set; } = false;

        /// <summary>Si le joueur a récupérer son palier</summary>
        public int MilestoneClaimed { get; set; } = 0;

        /// <summary>Si le cleanup a déjà était fait des commodOnDepot event</summary>
        public bool WasCleanUp { get; set; } = false;

        /// <summary>Ce qui a été retiré du cleanup</summary>
        public Dictionary<string, int> CleanUpRemoved { get; set; } = null;

        /// <summary>Ce qui a été restitué du cleanup</summary>
        public Dictionary<string, int> CleanUpToGived { get; set; } = null;


        /// <summary>
        /// Le cleanup de l'event terminé reste a faire ?
        /// </summary>
        public bool NeedToBeClean
        {
            get
            {
                // Cleanup is pending only after the end date, while no refund table exists and the
                // done flag is unset. Once RemoveTokens has built a refund, this stays false until
                // collection.
                return CleanUpToGived == null && !WasCleanUp && EndDate.IsPast();
            }
        }

        /// <summary>
        /// Table des tokens CommodOnDepot retires
        /// </summary>
        public BaseTokenTable CleanUpRemovedTable
        {
            get
            {
                // This builds a new table from the string IDs on every read, and returns null
                // while no cleanup data exists.
                return CleanUpRemoved == null ? null : new BaseTokenTable(CleanUpRemoved.Select(e => new BaseTokenTableEntry(e.Key.ToToken(), e.Value)));
            }
        }

        /// <summary>
        /// Table des tokens restitues apres la vente des CommodOnDepot 
        /// </summary>
        public BaseTokenTable CleanUpToGivedTable
        {
            get
            {
                return CleanUpToGived == null ? null : new BaseTokenTable(CleanUpToGived.Select(e => new BaseTokenTableEntry(e.Key.ToToken(), e.Value)));
            }
        }

        /// <summary>
        /// Check state fin décompte leaderboard
        /// </summary>
        public bool IsInComputingRank
        {
            get
            {
                // This is true during the window between EndDate and RewardReadyDate. In the base
                // class RewardReadyDate equals EndDate, so the window is empty unless an override
                // lengthens it.
                return EndDate.IsPast() && RewardReadyDate.IsFutur(); 
            }
        }

        /// <summary>
        /// Il y a des ressources a recuperer ?
        /// </summary>
        public bool HasCleanUpToCollect
        {
            get
            {
                // The refund is offered only after RewardReadyDate, and only when at least one
                // currency amount was computed.
                return CleanUpToGived?.Count > 0 && RewardReadyDate.IsPast();
            }
        }

        /// <summary>
        /// Player a acquis la récompense du leaderboard non reçue ?
        /// </summary>
        public bool HasLeaderboardReward
        {
            get
            {
                // The last posted score is compared, not the current Score. A score gained after
                // the last post does not qualify here.
                return LastPostScore >= MinScoreForLeaderboard && HasLeaderboardRewards && !IsRewardClaimed && EndDate.IsPast();
            }
        }

        /// <summary>
        /// Il y a des ressources a recuperer au leaderboard ?
        /// </summary>
        public bool HasLeaderboardToShow
        {
            get
            {
                return HasLeaderboardReward && RewardReadyDate.IsPast();
            }
        }

        /// <summary>
        /// Player a des recompense a recuperer
        /// </summary>
        public bool HasRewardToGive
        {
            get
            {
                return HasCleanUpToCollect || HasLeaderboardToShow;
            }
        }

        /// <summary>
        /// Collects the compensations of the ended event. Returns true if the event is over and an inventory was given
        /// </summary>
        /// <param name="inventory">Inventaire du joueur</param>
        /// <param name="refreshEvtMgr">Rafraichir le client du gestionnaire d'events</param>
        /// <returns></returns>
        public bool CollectCompensations(InventoryComponent inventory, bool refreshEvtMgr = true)
        {
 
            // Only the end date is checked here, not RewardReadyDate. Once the event is past its
            // end, this call always reports and marks the cleanup done, even when nothing is
            // deposited.
            if (inventory != null && EndDate.IsPast())
            {
               if (CleanUpToGived?.Count > 0)
               {
                    // The deposit is forced and tagged as an event cleanup collection. The event
                    // manager's GameObject, when present, is passed along with it.
                    var context = new InventoryComponent.OperationContext(CleanUpToGivedTable, InventoryComponent.OperationContext.EReason.SpecialEvent, InventoryComponent.OperationContext.EInteraction.None, origin: inventory.World?.GetEventMgr()?.GameObject);
                    inventory?.Deposit(context);
                }

                //Report au dDNA
                new GameEvent("transaction")
                    .AddPlayerProgress(GameDll.World.GetPlayerProfile())
                    .AddParam("transactionType", "collectEndEventRewards")
                    .AddParam("transactionName", "eventEnd")
                    .AddProduct("productsSpent", CleanUpRemovedTable, false)
                    .AddProduct("productsReceived", CleanUpToGivedTable, false)
                    .Record();

                // With the flag set and both dictionaries cleared, NeedToBeClean and
                // HasCleanUpToCollect become false. A later call can then never deposit the same
                // refund twice.
                WasCleanUp = true;

                //Clear les collections pour ne plus pouvoir redonner
                CleanUpToGived = null;
                CleanUpRemoved = null;

                // Callers that refresh the event manager themselves can pass false to skip a
                // second refresh.
                if (refreshEvtMgr)
                    inventory.World?.GetEventMgr()?.RefreshClient();


                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Adds val onto an existing key, or creates the key with val as its starting value.
        /// </summary>
        private void SafeAddCleanUpDict(Dictionary<string, int> dict, string key, int val)
        {
            if (dict.Keys.Contains(key))
                dict[key] += val;
            else
                dict.Add(key, val);
        }

        /// <summary>
        /// On supprime les jetons CommodOnDepot de l'event
        /// </summary>
        public virtual void RemoveTokens(InventoryComponent inventory, bool forceCleanup = false)
        {
            // This runs only for a known event type that has not been cleaned up yet. It needs an
            // inventory, and either the end date must be past or forceCleanup must be set.
            if (Type != EEventType.UNKNOWN && !WasCleanUp && inventory != null && ( forceCleanup || EndDate.IsPast()))
            {
                var tokens = Tokens.Table.Where(t => t.EventType == Type);

                // The dictionaries are only created when missing. A second pass before collection
                // adds to the existing totals instead of replacing them.
                if (CleanUpToGived == null)
                {
                    CleanUpToGived = new Dictionary<string, int>();
                    CleanUpRemoved = new Dictionary<string, int>();
                }

                var i = inventory;

                //------------Remove des tokens du joueur------------

                tokens.ForEach(t =>
                {
                    // Only positive counts are recorded as removed.
                    if (i.GetToken(t) > 0)
                        SafeAddCleanUpDict(CleanUpRemoved, t.ID, i.GetToken(t));

                    // Stock is reset to zero for every event token, even when the count was not
                    // positive, so negative or zero values are also overwritten.
                    i.SetSpecialToken(t, 0, false, false);
                });

                //------------Remove des tokens des productions------------

                var productions = inventory.World.Root.AllComponents.OfType<ProductionComponent>();

                foreach (var com in productions)
                {
                    // RemoveIf can return null when nothing matched. Those productions add nothing
                    // to the removed totals.
                    var remList = com.RemoveIf(t => t != null && t.EventType == Type);
                    if (remList == null)
                        continue;
                    remList.ForEach(c => SafeAddCleanUpDict(CleanUpRemoved, c.Token.ID, c.Amount));
                }

                //------------Remove des tokens des fuels------------

                var depots = inventory.World.Root.AllComponents.OfType<FuelDepotComponent>();

                // Each depot's orders are cleared, and every returned entry adds its token amount
                // to the removed totals.
                foreach (var com in depots)
                    com.ClearOrder().ForEach(c => SafeAddCleanUpDict(CleanUpRemoved, c.Token.ID, c.Amount));

                //------------Conversion en token gain------------

                // The refund is rebuilt from the full removed totals on each pass.
                CleanUpToGived.Clear();
                foreach (var elem in CleanUpRemoved)
                {
                    float sellPrice = elem.Key.ToToken().DefaultPrice;
                    // Each token's total is priced and then rounded up, so any fractional value
                    // earns one more unit. For example, 3 units at a DefaultPrice of 0.4 give 1.2,
                    // which becomes 2.
                    int price = (int)Math.Ceiling((double)(elem.Value * sellPrice));
                    if (price > 0)
                    {
                        // Refunds are grouped by each token's SellCurrency, so several event
                        // tokens that sell for the same currency add into a single entry.
                        SafeAddCleanUpDict(CleanUpToGived, elem.Key.ToToken().SellCurrency.ID, price);
                    }
                }


                //Flag CleanUp uniquement si rien n'est a restituer
                WasCleanUp = CleanUpToGived.Count <= 0;
            }
        }


    }
}
