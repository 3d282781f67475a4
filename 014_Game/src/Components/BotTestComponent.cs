/*
 * Runs an automated play-test bot. When the game is started with a "-BotTest" argument, it turns
 * on fast production, turns off tutorials and plays for a set time, then stops and either resets
 * the profile or kills the process. Auto-play scans the map for a garage, a storage and production
 * buildings, and indexes which buildings make which token. Every updateLimit updates, OnUpdate
 * takes one step: activate finished construction, upgrade storage, claim finished products, retry
 * pending production, pick an order and produce its recipe ingredients recursively, or fulfil the
 * current order. InitProductionAI fills the shared lists and order state, ResetAutoPlay clears
 * them, and a run of idle steps triggers a reset.
 */
using Game.Components.Gameplay.Buildings;
using Game.Components.Gameplay.Buildings.Orders;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.Map;
using Game.Data;
using static Game.Data.Building;
using Game.Utils.TokenTables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game.Components.Gameplay.Buildings.Generic;
using Game;
using Game.Components.Cheats;
using Game.Menus.Debug;
using Game.Tutorial;
using Game.Utils.Extensions;
using Ixtarex;
using static Ixtarex.Engine.World;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Logs;
using IOrder = Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder;
using IAction = Game.Components.Gameplay.Utils.InteractableComponent.IAction;

namespace Game.Components
{
    public class BotTestComponent : GameComponent
    {
        /// <summary>
        /// Built from the command-line arguments in OnCreate; Test reads both fields.
        /// </summary>
        public class BotTestArgs
        {
            /// <summary>
            /// Test length in minutes; null falls back to 10 minutes.
            /// </summary>
            public int? TestDuration;
            /// <summary>
            /// When true the profile is reset at the end of the test; otherwise the process is
            /// killed.
            /// </summary>
            public bool ResetProfile;
        }

        /// <summary>
        /// Groups every production building that has an action whose first result is a given token,
        /// so production of that token can be spread across them.
        /// </summary>
        private class ProductionUnits
        {
            public Token Token { get; private set; }

            /// <summary>
            /// Per-action yield taken from the first building registered for the token; buildings
            /// added later do not change it. StartProduction divides wanted tokens by it, e.g. 7
            /// tokens at 3 per action gives 3 actions.
            /// </summary>
            public int Amount { get; private set; }

            public List<ProductionComponent> Buildings { get; set; } = new List<ProductionComponent>();

            public ProductionUnits(Token token, int amount, ProductionComponent productionCmp)
            {
                Token = token;
                Amount = amount;
                Buildings.Add(productionCmp);
            }
        }

        /// <summary>
        /// One ingredient of a planned production run: the total needed, and how much of it the
        /// inventory snapshot could not cover.
        /// </summary>
        private class RequiredToken
        {
            public string TokenId { get; private set; }

            public int RequiredAmount { get; private set; }

            public int MissingAmount { get; private set; }

            public RequiredToken(string tokenId, int requiredAmount, int missingAmount)
            {
                TokenId = tokenId;
                RequiredAmount = requiredAmount;
                MissingAmount = missingAmount;
            }

            public void NewAmount(int requiredAmount, int missingAmount)
            {
                RequiredAmount = requiredAmount;
                MissingAmount = missingAmount;
            }
        }

        /// <summary>
        /// A production run held back because ingredients were missing or the queues were full.
        /// Amount counts production actions, and RequiredTokens holds the totals for that many
        /// actions.
        /// </summary>
        private class PendingToken
        {
            public string TokenId { get; private set; }

            public int Amount { get; private set; }

            public List<RequiredToken> RequiredTokens { get; private set; }

            public PendingToken(string tokenId, int amount, List<RequiredToken> requiredTokens)
            {
                TokenId = tokenId;
                Amount = amount;
                RequiredTokens = requiredTokens;
            }

            /// <summary>
            /// Divides each ingredient's total by Amount to get the need per action, then caps by
            /// stock. E.g. Amount 4, RequiredAmount 12, stock 7 gives 3 per action and 7 / 3 = 2
            /// actions. Returns 0 as soon as any ingredient lacks one action's worth.
            /// </summary>
            public int CanProduceAmount(Dictionary<string, int> inventory)
            {
                if (RequiredTokens == null)
                {
                    return Amount;
                }
                int newAmount = Amount;
                foreach (RequiredToken requiredToken in RequiredTokens)
                {
                    int curAmount = inventory.GetValueOrDefault(requiredToken.TokenId);
                    int requiredPerAmount = requiredToken.RequiredAmount / Amount;
                    if (requiredPerAmount > curAmount)
                    {
                        return 0;
                    }
                    newAmount = Math.Min(newAmount, curAmount / requiredPerAmount);
                }
                return newAmount;
            }

            /// <summary>
            /// Rescales each ingredient's totals to the new action count with integer per-action
            /// values, e.g. 12 over 4 actions becomes 3 for 1 action. The division uses the old
            /// Amount, so Amount is updated last.
            /// </summary>
            public void SetNewAmount(int amount)
            {
                foreach (RequiredToken requiredToken in RequiredTokens)
                {
                    requiredToken.NewAmount(requiredToken.RequiredAmount / Amount * amount, requiredToken.MissingAmount / Amount * amount);
                }
                Amount = amount;
            }
        }

        /// <summary>
        /// Prefix put in front of every message BotTestLog writes.
        /// </summary>
        public static readonly string BOTTEST_LOG = "[BotTest]";

        /// <summary>
        /// Set in OnCreate; the static debug members work only through it and do nothing while it
        /// is null.
        /// </summary>
        private static BotTestComponent instance;

        /// <summary>
        /// Gate for BotTestLog; Test turns it on for the whole run.
        /// </summary>
        public static bool MustLog { get; set; } = false;

        private GarageComponent garage;
        private StorageComponent storage;

        /// <summary>
        /// Per building, the number of claims still expected. Completions add to it and each claim
        /// subtracts one. DoAutoClaimProduction drops the entry once the pickup queue is empty or
        /// the count falls below -10.
        /// </summary>
        private Dictionary<ProductionComponent, int> autoClaimProduction = new Dictionary<ProductionComponent, int>();

        /// <summary>
        /// Step counters used at the end of OnUpdate to spot a bot that does nothing for too long.
        /// </summary>
        private int updateBeginCount = 0;
        private int updateEndCount = 0;
        private int updateUselessCount = 0;

        /// <summary>
        /// Counts OnUpdate calls; a bot step runs each time it reaches updateLimit, which
        /// AutoPlaySpeed recomputes.
        /// </summary>
        private int updateCount = 0;
        private static int updateLimit = 15;

        private bool isAutoPlayActive = false;

        /// <summary>
        /// Set when a building is registered with items already waiting, so OnUpdate claims those
        /// before starting anything new.
        /// </summary>
        private bool mustClaimFirst = false;
        /// <summary>
        /// Set after a claim, because a claim may have changed the inventory. Only then are storage
        /// upgrades and pending productions considered.
        /// </summary>
        private bool canVerifyPendingProduction = false;

        /// <summary>
        /// Enumerator kept between calls so the round-robin over orders resumes where it stopped;
        /// cleared when the order count changes.
        /// </summary>
        private IEnumerator<IOrder> iCurrentOrder = null;
        private IOrder currentOrder = null;
        private Dictionary<string, ProductionUnits> productionUnits = new Dictionary<string, ProductionUnits>();
        private List<BuildingComponent> pendingBuilding = new List<BuildingComponent>();
        private List<PendingToken> pendingProduction = new List<PendingToken>();

        /// <summary>
        /// Order count seen last time; -1 makes the first comparison differ.
        /// </summary>
        private int lastOrderCount = -1;

        //accessible from commands and config buttons
        private static float autoPlaySpeed = 20f;
        /// <summary>
        /// Choices offered by the debug UI for AutoPlayForceOrder; "Auto" maps to 0, which means no
        /// forced order.
        /// </summary>
        private static Dictionary<string, object> OrderIndexList { get; } = new Dictionary<string, object> { { "Auto", 0 }, { "1", 1 }, { "2", 2 }, { "3", 3 }, { "4", 4 }, { "5", 5 }, { "6", 6 }, { "7", 7 }, { "8", 8 }, { "9", 9 } };
        /// <summary>
        /// 0 picks orders automatically; n &gt; 0 always tries the nth order (1-based), clamped to
        /// the last one.
        /// </summary>
        private static int autoPlayForceOrder = 0;

        protected override void OnCreate()
        {
            base.OnCreate();
            instance = this;
            // The bot runs only when the launch arguments contain this flag.
            if (GameApplication.Instance.Args.Args.Contains("-BotTest"))
            {
                Ixtarex.Log.Settings.AddLogger(new BotTestLogger());
                // The arguments are joined with newlines into the single string the parser takes.
                BotTestArgs botArgs = ApplicationArguments.Parse<BotTestArgs>(string.Join("\n", GameApplication.Instance.Args.Args));
                // Not awaited; the component's CancellationToken is linked in so the test ends
                // with the component.
                MoreAsync.FireAndForgetTask(Test(botArgs, CancellationToken));
            }
        }

        private async Task Test(BotTestArgs args, CancellationToken cancellationToken)
        {
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            TimeSpan testDuration = TimeSpan.FromMinutes(args.TestDuration ?? 10);
            // The timer fires 500 ms after the test length, so the delay below normally ends on
            // its own. The linked token can still cancel it early.
            cts.CancelAfter(new AsyncTimeout(testDuration.Add(TimeSpan.FromMilliseconds(500))));
            CancellationToken ct = cts.Token;
            try
            {
                // Cheats that speed production and keep tutorials from interrupting the bot.
                GameplayCheatComponent.GP_FastProduction = true;
                TutorialSequenceBase.ForceDisableTutorial = true;
                MustLog = true;
                StartAutoPlay();
                // Auto-play itself runs in OnUpdate; this only waits for the test length.
                await Task.Delay(testDuration, ct);
            }
            catch(OperationCanceledException)
            {
            }
            catch(Exception)
            {
            }
            finally
            {
                // Runs whether the wait ended, was cancelled or threw, since all exceptions are
                // caught above.
                StopAutoPlay();
                if (args.ResetProfile)
                {
                    ProfileDebug.ResetGame();
                }
                else
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }
        }

        /// <summary>
        /// Adds inc to the building's pending-claim count, creating the entry if it is missing.
        /// </summary>
        private void AddAutoClaimProduction(ProductionComponent productionCmp, int inc)
        {
            if (autoClaimProduction.TryGetValue(productionCmp, out var count))
                autoClaimProduction[productionCmp] = count + inc;
            else
                autoClaimProduction.Add(productionCmp, inc);
        }

        /// <summary>
        /// True while any building still has a claim entry.
        /// </summary>
        bool HasAutoClaimProduction => autoClaimProduction.Count > 0;

        /// <summary>
        /// Works only on the first dictionary entry. Returns false and drops it when there is
        /// nothing to pick up, or when it has been claimed more than 10 times past its recorded
        /// completions. Otherwise claims one token and returns true.
        /// </summary>
        private bool DoAutoClaimProduction()
        {
            var claimInfo = autoClaimProduction.First();
            var productionCmp = claimInfo.Key;
            if (productionCmp.PickupQueueCount <= 0 || claimInfo.Value < -10)
            {
                autoClaimProduction.Remove(productionCmp);
                return false;
            }
            BotTestLog(LogLevel.Info, "Claiming production");
            autoClaimProduction[productionCmp] = claimInfo.Value - 1;
            productionCmp.ClaimToken();
            return true;
        }

        /// <summary>
        /// Subscribed in AddProductionBuilding; each finished token queues one more claim for its
        /// building.
        /// </summary>
        private void OnTokenCompleted(ProductionComponent sender, Token token)
        {
            AddAutoClaimProduction(sender, 1);
        }

        private void BotTestLog(LogLevel level, string message)
        {
            if (MustLog)
            {
                Ixtarex.Log.AddEntry(level, BOTTEST_LOG + " " + message);
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (!isAutoPlayActive)
                return;
            ++updateCount;
            // E.g. with updateLimit 15, only every 15th update runs a bot step.
            if (updateCount < updateLimit)
                return;
            updateCount = 0;
            ++updateBeginCount;
            var gameClient = World.GetGameClient();
            // garage is null after ResetAutoPlay or when the scan found no garage, so the map is
            // scanned again.
            if (garage == null)
            {
                BotTestLog(LogLevel.Info, "Restarting Auto Play (Connection retrieved)");
                StartAutoPlay();
            }
            else
            {
                // Handles at most one pending building per step: first one that became
                // operational, otherwise one whose stage timer has run out.
                if (pendingBuilding.Count > 0)
                {
                    foreach(BuildingComponent pending in pendingBuilding.Where(b => b.IsOperational))
                    {
                        // Removing from the list being enumerated is followed at once by return,
                        // so the enumeration never continues.
                        pendingBuilding.Remove(pending);
                        if (pending is ProductionComponent productionCmp)
                            AddProductionBuilding(productionCmp);
                        return;
                    }
                    // A non-positive stage time means the stage is done and Interact can move the
                    // building on.
                    foreach (BuildingComponent pending in pendingBuilding.Where(b => b.StageTimeLeft.IsNegOrZero()))
                    {
                        BotTestLog(LogLevel.Info, "Activating new building");
                        pending.Interact();
                        return;
                    }
                }
                // Checked only right after a claim, and only when the storage can be upgraded, is
                // operational and the inventory covers the cost.
                if (canVerifyPendingProduction && storage.CanUpgradeStorage && storage.IsOperational && Inventory.CanWithdraw(storage.GetCostToAdvanceStage()))
                {
                    BotTestLog(LogLevel.Info, "Upgrading storage");
                    MoreAsync.FireAndForgetTask(storage.UpgradeStorage());
                }
                else if (mustClaimFirst && HasAutoClaimProduction)
                {
                    _ = DoAutoClaimProduction();
                    canVerifyPendingProduction = true;
                }
                else
                {
                    mustClaimFirst = false;
                    // Looks at no more than the first four pending runs. A run starts only if a
                    // building has queue room and the inventory covers at least one action.
                    if (canVerifyPendingProduction && pendingProduction.Count > 0)
                    {
                        canVerifyPendingProduction = false;
                        Dictionary<string, int> inventory = GetInventory();
                        int count = Math.Min(4, pendingProduction.Count);
                        for (int i = 0; i < count; ++i)
                        {
                            PendingToken pendingToken = pendingProduction[i];
                            if (CanStartProductionUnits(pendingToken.TokenId))
                            {
                                int newAmount = pendingToken.CanProduceAmount(inventory);
                                if (newAmount > 0)
                                {
                                    BotTestLog(LogLevel.Info, "Starting pending production");
                                    // The list index is passed so StartPendingProduction can
                                    // remove the entry once it is fully started.
                                    MoreAsync.FireAndForgetTask(StartPendingProduction(pendingToken, newAmount, i, inventory));
                                    return;
                                }
                            }
                        }
                    }
                    canVerifyPendingProduction = false;
                    // Normal claims; each one allows a pending-production check on the next step.
                    if (HasAutoClaimProduction)
                    {
                        _ = DoAutoClaimProduction();
                        canVerifyPendingProduction = true;
                    }
                    else
                    {
                        // With no current order, pick one and start producing its recipe; the
                        // order is fulfilled on a later step.
                        if (currentOrder == null)
                        {
                            if (InitNextOrder())
                            {
                                BotTestLog(LogLevel.Info, "Starting new production");
                                MoreAsync.FireAndForgetTask(StartRecipe(currentOrder.Recipe));
                                return;
                            }
                        }
                        else
                        {
                            // Fulfils the order only when it reports that it can be fulfilled,
                            // then clears it so the next step picks a new one.
                            if (currentOrder.CanFulfill() && currentOrder.IsFulfillable)
                            {
                                BotTestLog(LogLevel.Info, "Completing an order");
                                garage.FulfillOrder(currentOrder);
                                currentOrder = null;
                                return;
                            }
                        }
                        // Reached only by a step that did nothing. If any step since the last
                        // reset acted, begin exceeds end and all counters reset. Otherwise each
                        // idle step adds one, so 201 idle steps in a row force a reset and rescan.
                        ++updateEndCount;
                        if (updateBeginCount > updateEndCount)
                        {
                            updateBeginCount = 0;
                            updateEndCount = 0;
                            updateUselessCount = 0;
                        }
                        else
                        {
                            ++updateUselessCount;
                            if (updateUselessCount > 200)
                            {
                                updateUselessCount = 0;
                                BotTestLog(LogLevel.Warning, "Reseting+Restarting Auto Play (Maybe stuck)");
                                ResetAutoPlay();
                                StartAutoPlay();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed by the static StartAutoPlay, so each newly loaded scene is scanned again.
        /// </summary>
        private void World_LoadedScene(object sender, LoadingEventArgs e)
        {
            StartAutoPlay(World.GetMap());
        }

        /// <summary>
        /// Auto-play stays active only if the map held at least one building, and the component is
        /// enabled so it gets updates.
        /// </summary>
        private void StartAutoPlay(MapComponent map)
        {
            isAutoPlayActive = InitProductionAI(map);
            if (isAutoPlayActive && !Enabled)
            {
                Enabled = true;
            }
        }

        /// <summary>
        /// Clears the scan results and the order state. The null garage makes the next OnUpdate
        /// call StartAutoPlay and rescan.
        /// </summary>
        private void ResetAutoPlay()
        {
            iCurrentOrder = null;
            currentOrder = null;
            garage = null;
            storage = null;
            productionUnits.Clear();
            pendingBuilding.Clear();
            pendingProduction.Clear();
        }

        /// <summary>
        /// Classifies every building: obstructions and paths are skipped, and the garage and
        /// storage are kept. Production buildings are indexed, or queued until built. Returns true
        /// for any non-empty map, even one with no garage.
        /// </summary>
        private bool InitProductionAI(MapComponent map)
        {
            if(map == null)
            {
                return false;
            }
            int numBuilding = 0;
            foreach (BuildingComponent buildingCmp in map.GetBuildings(false))
            {
                ++numBuilding;
                if (buildingCmp.Data.Type == Building.EType.Obstruction || buildingCmp.Data.Type == Building.EType.Path)
                {
                }
                else if (buildingCmp.Data.Type == Building.EType.Atomic && buildingCmp is GarageComponent garageCmp)
                {
                    // Only an Atomic-type building that is also a GarageComponent counts as the
                    // garage.
                    garage = garageCmp;
                }
                else if (buildingCmp.Data.Type == Building.EType.Storage && buildingCmp is StorageComponent storageCmp)
                {
                    storage = storageCmp;
                    // A storage under construction is only moved through its stages; once
                    // operational it is removed, since it is not a ProductionComponent.
                    if (!buildingCmp.IsOperational)
                        AddInConstructionBuilding(buildingCmp);
                }
                else if (buildingCmp is ProductionComponent productionCmp)
                {
                    if (!buildingCmp.IsOperational)
                        AddInConstructionBuilding(buildingCmp);
                    else
                        AddProductionBuilding(productionCmp);
                }
            }
            return numBuilding > 0;
        }

        /// <summary>
        /// Indexes each action by its first result token, adding the building to the token's
        /// existing group if there is one. Items already waiting for pickup are queued for claiming
        /// first. Then it listens for new completions.
        /// </summary>
        private void AddProductionBuilding(ProductionComponent productionCmp)
        {
            foreach (var action in productionCmp.GetActions())
            {
                ITokenTableEntry tokenResult = action.Results.FirstOrDefault();
                if (tokenResult != null)
                {
                    if (productionUnits.TryGetValue(tokenResult.Token.Id, out ProductionUnits item))
                        item.Buildings.Add(productionCmp);
                    else
                        productionUnits[tokenResult.Token.Id] = new ProductionUnits(tokenResult.Token, tokenResult.Amount, productionCmp);
                }
            }
            if (productionCmp.PickupQueueCount > 0)
            {
                mustClaimFirst = true;
                AddAutoClaimProduction(productionCmp, productionCmp.PickupQueueCount);
            }
            productionCmp.OnTokenCompleted += OnTokenCompleted;
        }

        private void AddInConstructionBuilding(BuildingComponent building)
        {
            pendingBuilding.Add(building);
        }

        /// <summary>
        /// Sets currentOrder and returns true. A forced index is tried first. Otherwise the first
        /// fulfillable order is taken. Failing that, a round-robin through iCurrentOrder tries each
        /// order once with CheckOrder.
        /// </summary>
        private bool InitNextOrder()
        {
            if (garage == null)
                return false;
            int numOrders = garage.NumOrders;
            if (numOrders <= 0)
                return false;

            // A changed order count invalidates the saved enumerator, so it is rebuilt below.
            if (lastOrderCount != numOrders)
            {
                lastOrderCount = numOrders;
                iCurrentOrder = null;
            }

            if (autoPlayForceOrder > 0)
                return CheckOrder(garage.Orders.ElementAt(Math.Min(autoPlayForceOrder - 1, numOrders - 1)));

            // A fresh scan on each call. A hit is saved into iCurrentOrder so the round-robin
            // resumes after it.
            IEnumerator<IOrder> orderEnumerator = garage.Orders.GetEnumerator();
            while (orderEnumerator.MoveNext())
            {
                if (orderEnumerator.Current.IsFulfillable)
                {
                    currentOrder = orderEnumerator.Current;
                    iCurrentOrder = orderEnumerator;
                    return true;
                }
            }

            if (iCurrentOrder == null)
                iCurrentOrder = garage.Orders.GetEnumerator();

            // Tries at most numOrders orders. When the enumerator runs out, Reset wraps it back to
            // the start.
            int count = 0;
            while (count < numOrders)
            {
                ++count;
                if (!iCurrentOrder.MoveNext())
                {
                    iCurrentOrder.Reset();
                    // An empty order collection ends the search.
                    if (!iCurrentOrder.MoveNext())
                        return false;
                }
                if (CheckOrder(iCurrentOrder.Current))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Snapshot of positive stock counts. Callers treat it as a working copy that
        /// AddRequiredToken uses up, so two ingredients never count the same stock.
        /// </summary>
        private Dictionary<string, int> GetInventory()
        {
            Dictionary<string, int> inventory = new Dictionary<string, int>();
            foreach(var item in Inventory.GetTokens().Where(t => t.Value > 0))
                inventory[item.Key] = item.Value;
            return inventory;
        }

        /// <summary>
        /// Handles the ingredients in turn, sharing one snapshot. Each one's shortfall goes to
        /// StartProduction, awaited before the next ingredient.
        /// </summary>
        private async Task StartRecipe(ITokenTable recipe)
        {
            Dictionary<string, int> inventory = GetInventory();
            foreach (ITokenTableEntry requiredToken in recipe)
            {
                int missingAmount = AddRequiredToken(requiredToken.Token, requiredToken.Amount, inventory, null);
                if (missingAmount > 0)
                    await StartProduction(requiredToken.Token.Id, missingAmount, true, inventory);
            }
        }

        /// <summary>
        /// True only if every ingredient has a production group; unlock levels and sub-ingredients
        /// are not checked here.
        /// </summary>
        private bool CanProduceRecipe(ITokenTable recipe)
        {
            if (recipe == null)
                return false;
            foreach(var requiredToken in recipe)
            {
                if (!productionUnits.ContainsKey(requiredToken.Token.Id))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Remaining = whatever StartProduction could not start plus the part never attempted. E.g.
        /// pending 5, attempting 3 with 1 left gives 1 + 2 = 3, and the entry is rescaled. At 0 it
        /// is removed.
        /// </summary>
        private async Task StartPendingProduction(PendingToken pendingToken, int amount, int idx, Dictionary<string, int> inventory)
        {
            int pendingAmount = await StartProduction(pendingToken.TokenId, amount, false, inventory) + (pendingToken.Amount - amount);
            if (pendingAmount > 0)
                pendingToken.SetNewAmount(pendingAmount);
            else
                pendingProduction.RemoveAt(idx);
        }

        /// <summary>
        /// Returns what could not be started. An unknown or still-locked token returns amount
        /// unchanged. With mustGetRequiredTokens, tokens become actions and ingredients are
        /// reserved from the snapshot. If nothing is missing, it starts and queues the leftover; if
        /// anything is missing, it produces those ingredients first and queues the whole run.
        /// </summary>
        private async Task<int> StartProduction(string tokenId, int amount, bool mustGetRequiredTokens, Dictionary<string, int>? inventory = null)
        {
            if (inventory == null)
                inventory = GetInventory();
            if (productionUnits.TryGetValue(tokenId, out ProductionUnits item))
            {
                if (item.Token.UnlockLevel > Player.Level)
                    return amount;

                List<RequiredToken>? requiredTokens = null;
                if(mustGetRequiredTokens)
                {
                    // Rounds up, e.g. 7 tokens at 3 per action gives 3 actions.
                    amount = (int)Math.Ceiling((double)amount / item.Amount);
                    requiredTokens = GetRequiredTokens(item.Token, amount, inventory);
                }
                // Without mustGetRequiredTokens (pending retries), ingredients are not reserved
                // again and the actions start at once.
                if(requiredTokens == null || requiredTokens.All(r => r.MissingAmount == 0))
                {
                    int pendingAmount = await StartProductionUnits(tokenId, item, amount);
                    if (mustGetRequiredTokens && pendingAmount > 0)
                    {
                        PendingToken pendingToken = new PendingToken(tokenId, amount, requiredTokens);
                        pendingToken.SetNewAmount(pendingAmount);
                        pendingProduction.Add(pendingToken);
                    }
                    return pendingAmount;
                }

                //Start missing
                if (requiredTokens != null)
                {
                    foreach (RequiredToken requiredToken in requiredTokens.Where(r => r.MissingAmount > 0))
                    {
                        // Recursive: sub-ingredients use the same snapshot, and their own
                        // shortfalls become pending entries. This run waits in pendingProduction
                        // until a claim triggers a recheck.
                        await StartProduction(requiredToken.TokenId, requiredToken.MissingAmount, true, inventory);
                    }
                }
                pendingProduction.Add(new PendingToken(tokenId, amount, requiredTokens));
            }
            return amount;
        }

        /// <summary>
        /// True if any building for the token has a free slot, where free = min(capacity - work
        /// queue, capacity - pickup queue). E.g. capacity 3, work 1, pickup 3 gives 0.
        /// </summary>
        private bool CanStartProductionUnits(string tokenId)
        {
            if (productionUnits.TryGetValue(tokenId, out ProductionUnits item))
            {
                foreach (ProductionComponent building in item.Buildings)
                {
                    int pQueueAvailable = building.WorkQueueCapacity - building.PickupQueueCount;
                    int wQueueAvailable = building.WorkQueueCapacity - building.WorkQueueCount;
                    wQueueAvailable = Math.Min(wQueueAvailable, pQueueAvailable);
                    if (wQueueAvailable > 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the actions left unstarted. Any building, parallel or not, whose work queue is
        /// longer than the shortest non-parallel one is skipped. With no non-parallel buildings the
        /// minimum stays int.MaxValue and none are skipped.
        /// </summary>
        private async Task<int> StartProductionUnits(string tokenId, ProductionUnits item, int amount)
        {
            int minWorkQueueUsed = int.MaxValue;
            foreach (ProductionComponent building in item.Buildings.Where(b => !b.IsParallel))
                minWorkQueueUsed = Math.Min(minWorkQueueUsed, building.WorkQueueCount);
            foreach (ProductionComponent building in item.Buildings)
            {
                if (building.WorkQueueCount > minWorkQueueUsed)
                {
                    continue;
                }
                int pQueueAvailable = building.WorkQueueCapacity - building.PickupQueueCount;
                int wQueueAvailable = building.WorkQueueCapacity - building.WorkQueueCount;
                wQueueAvailable = Math.Min(wQueueAvailable, pQueueAvailable);
                if (wQueueAvailable > 0)
                {
                    // Picks the building's action whose first result is this token.
                    IAction action = building.GetActions().Where(a => a.Results.FirstOrDefault()?.Token.Id == tokenId).FirstOrDefault();
                    if (action != null)
                    {
                        // A parallel building takes as many actions as it has free slots; a
                        // non-parallel one takes a single action before moving to the next
                        // building.
                        while (wQueueAvailable > 0)
                        {
                            await building.DoAction(action);
                            --wQueueAvailable;
                            --amount;
                            if (amount <= 0)
                                return amount;
                            if (!building.IsParallel)
                            {
                                //Max 1 action at a time per building
                                break;
                            }
                        }
                    }
                }
            }
            return amount;
        }

        /// <summary>
        /// Records the need and the shortfall, takes the stock from the snapshot and returns the
        /// shortfall. E.g. need 5 with 3 in stock gives 2 missing and removes the key; need 2 with
        /// 5 leaves 3. A null token or amount &lt;= 0 returns requiredAmount and records nothing.
        /// </summary>
        private int AddRequiredToken(Token requiredToken, int requiredAmount, Dictionary<string, int> inventory, List<RequiredToken>? requiredTokens)
        {
            if (requiredToken != null && requiredAmount > 0)
            {
                int curAmount = inventory.GetValueOrDefault(requiredToken.Id);
                int missingAmount = Math.Max(requiredAmount - curAmount, 0);
                requiredTokens?.Add(new RequiredToken(requiredToken.Id, requiredAmount, missingAmount));

                if (curAmount > 0)
                {
                    if (requiredAmount >= curAmount)
                        inventory.Remove(requiredToken.Id);
                    else
                        inventory[requiredToken.Id] = curAmount - requiredAmount;
                }
                return missingAmount;
            }
            return requiredAmount;
        }

        /// <summary>
        /// Reads the recipe's four fixed slots, each scaled by the action count. Empty slots, with
        /// a null token or zero amount, are skipped inside AddRequiredToken.
        /// </summary>
        private List<RequiredToken> GetRequiredTokens(Token token, int amount, Dictionary<string, int> inventory)
        {
            var requiredTokens = new List<RequiredToken>();
            Recipe recipe = token.Recipe;
            _ = AddRequiredToken(recipe.TokenID_1?.Data, recipe.Amount_1 * amount, inventory, requiredTokens);
            _ = AddRequiredToken(recipe.TokenID_2?.Data, recipe.Amount_2 * amount, inventory, requiredTokens);
            _ = AddRequiredToken(recipe.TokenID_3?.Data, recipe.Amount_3 * amount, inventory, requiredTokens);
            _ = AddRequiredToken(recipe.TokenID_4?.Data, recipe.Amount_4 * amount, inventory, requiredTokens);
            return requiredTokens;
        }

        /// <summary>
        /// Rejects null orders, orders on cooldown, and orders whose ingredients have no producer;
        /// on success it sets currentOrder.
        /// </summary>
        private bool CheckOrder(IOrder order)
        {
            if (order == null || order.IsOnCooldown || !CanProduceRecipe(order.Recipe))
                return false;
            currentOrder = order;
            return true;
        }

        #region Debug methods

        /// <summary>
        /// Removes the handler before adding it, so repeated calls leave one subscription. If a
        /// scene is already loaded, it starts at once.
        /// </summary>
        [Debug("AutoPlay")]
        public static void StartAutoPlay()
        {
            if (instance != null)
            {
                instance.World.LoadedScene -= instance.World_LoadedScene;
                instance.World.LoadedScene += instance.World_LoadedScene;
                if (instance.IsSceneLoaded)
                    instance.StartAutoPlay(instance.World.GetMap());
            }
        }

        [Debug("AutoPlay")]
        public static void StopAutoPlay()
        {
            if (instance != null)
            {
                instance.World.LoadedScene -= instance.World_LoadedScene;
                instance.isAutoPlayActive = false;
            }
        }

        [Debug("AutoPlay")]
        [DebugRange(1f, 20f, 20f, 1f)]
        public static float AutoPlaySpeed
        {
            get => autoPlaySpeed;
            set
            {
                autoPlaySpeed = value;
                updateLimit = 15 + (20 - (int)autoPlaySpeed) * 15;
            }
        }

        [Debug("AutoPlay")]
        public static void AutoPlayForceOrder([DebugMethodParam("OrderIndexList")] int index)
        {
            autoPlayForceOrder = index;
        }

        #endregion
    }
}
