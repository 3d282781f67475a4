/*
 * Holds the serializable race data (config, history, live progress, results) and the component
 * that runs a racing mini-game event. RaceConfig resolves its chapter and race from static tables
 * by id, and rebuilds car info on demand from a stored car id, rank and tier. RacingEventComponent
 * links the event data table, the saved RacingSaveEvent and the inventory. StartEvent does a
 * one-time reset and names a leaderboard. CheckAndClaimNewMilestones deposits rewards for every
 * milestone between the saved one and the one the score reaches, StartRace runs CanRace before
 * launching through the player's racing progression, and ClaimBP trades dust for a car blueprint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;

namespace Game.Components.Gameplay.MiniGames.Events
{
    /// <summary>
    /// Only the Serialize-marked fields persist; the car is stored as id, rank and tier, and the
    /// CarInfo object is rebuilt from them.
    /// </summary>
    [System.Serializable]
    public class RaceConfig
    {
        [Ixtarex.Util.Serialize]
        private string __carsId;
        [Ixtarex.Util.Serialize]
        private int __carsRank;
        [Ixtarex.Util.Serialize]
        private int __carsTier;
        [Ixtarex.Util.Serialize]
        public Game.Components.Gameplay.MiniGames.Events.RaceHistory history;
        [Ixtarex.Util.Serialize]
        public bool isFirstEver;
        [Ixtarex.Util.Serialize]
        public string chapterId;
        [Ixtarex.Util.Serialize]
        public string raceId;
        [Ixtarex.Util.Serialize]
        public string SEId;

        public Game.Data.RaceChapter Chapter
        {
            get
            {
                // Searched on every access, including generated chapters; null when no chapter id
                // matches chapterId.
                return Game.Data.RaceChapters.TableWithGenerated.FirstOrDefault(rc => rc.RaceChapterID == this.chapterId);
            }
        }

        public Game.Data.Race Race
        {
            get
            {
                var chapter = Chapter;
                // A missing chapter or race list gives null instead of throwing; otherwise the
                // first race whose Id equals raceId.
                var races = chapter?.RaceList?.Where(r => r.Id == this.raceId);
                return races?.FirstOrDefault();
            }
        }

        [Ixtarex.Util.SerializeIgnore]
        Game.Components.PlayerProfile.PlayerProgressionComponent.CarInfo _cars;
        [Ixtarex.Util.SerializeIgnore]
        public Game.Components.PlayerProfile.PlayerProgressionComponent.CarInfo cars
        {
            get
            {
                // Once built, the same object is returned, so later changes to its rank or tier
                // reach the serialized fields only when the setter runs.
                if (this._cars != null)
                {
                    return this._cars;
                }
               
                // An id that matches no car falls back to the first car in the table, still with
                // the stored rank and tier, which are 0 if never assigned.
                var car = Cars.Table.Where(c => c.Id == this.__carsId).FirstOrDefault();
                this._cars = new Game.Components.PlayerProfile.PlayerProgressionComponent.CarInfo(null, car ?? Cars.Table.FirstOrDefault(), false)
                {
                    rank = this.__carsRank,
                    tier = this.__carsTier
                };
                return this._cars;
            }
            set
            {
                // Caches the value and copies its id, rank and tier into the serialized fields;
                // assigning null clears the id and stores rank and tier as 1.
                this.__carsId = (_cars = value)?.Data.Id;
                this.__carsRank = _cars?.Rank ?? 1;
                this.__carsTier = _cars?.Tier ?? 1;
            }
        }
    }

    [System.Serializable]
    public class RaceResults
    {
        public Game.Components.Gameplay.MiniGames.Events.RaceConfig config;
        public Game.Components.Gameplay.MiniGames.Events.RaceHistory history;
        public int score;
        /// <summary>
        /// Counts as a new best when no earlier history exists, otherwise only on a strictly lower
        /// time: an old 62s and a new 61.5s give true, and equal times give false.
        /// </summary>
        public bool IsNewBestRaceTime { get { return this.config.history == null || history.raceTime < this.config.history.raceTime; } }
        /// <summary>
        /// A history whose Lap never ran keeps bestLapTime at MaxValue, so it never beats an
        /// existing record.
        /// </summary>
        public bool IsNewBestLapTime { get { return this.config.history == null || history.bestLapTime < this.config.history.bestLapTime; } }

        public RaceResults() { }

        public RaceResults(RaceConfig config_, RaceHistory history_, System.TimeSpan totalTimeAI, bool isVictory)
        {
            config = config_;
            history = history_;
        }
    }

    [System.Serializable]
    public class RaceHistory
    {
        public System.TimeSpan raceTime = System.TimeSpan.Zero;
        /// <summary>
        /// Starting at MaxValue lets the first completed lap always become the best; userInputs
        /// starts with room for 100 entries and grows past that.
        /// </summary>
        public System.TimeSpan bestLapTime = System.TimeSpan.MaxValue;
        public System.Collections.Generic.List<System.TimeSpan> userInputs = new System.Collections.Generic.List<System.TimeSpan>(100);
    }

    [System.Serializable]
    public class RaceProgress : RaceHistory
    {
        /// <summary>
        /// Live in-race state: Tick advances the race and lap clocks together, and Lap folds the
        /// current lap into the best and restarts the lap clock.
        /// </summary>
        public System.TimeSpan lapTime = System.TimeSpan.Zero;
        public bool isPressed = false;

        public void Lap()
        {
            // With lapTime 40s and bestLapTime 42s, the best becomes 40s and lapTime resets to
            // zero; a tie keeps the existing best.
            this.bestLapTime = this.lapTime < this.bestLapTime ? this.lapTime : this.bestLapTime;
            this.lapTime = TimeSpan.Zero;
        }

        public void Tick(double dt)
        {
            // dt is in seconds, so a dt of 0.016 adds 16 ms to both raceTime and lapTime.
            var dtTime = System.TimeSpan.FromSeconds(dt);
            this.raceTime = this.raceTime.Add(dtTime);
            this.lapTime = this.lapTime.Add(dtTime);
        }

        public void UserInput(bool pressed)
        {
            this.isPressed = pressed;
            // The current race time is recorded on every call, press or release, so userInputs
            // holds the timestamps of each toggle and not its direction.
            this.userInputs.Add(this.raceTime);
        }
    }
}

namespace Game.Components.Gameplay.MiniGames.Events.FaceOff
{
    [Ixtarex.Engine.Component("MiniGames/Events/", false)]
    public class RacingEventComponent : Game.Components.Gameplay.MiniGames.Events.EventComponent
    {
        public Game.Data.SemEvents.RacingEventData EventData
        {
            get
            {
                // First table entry whose Id equals the event's EventDataId, or null when none
                // matches.
                return Game.Data.SemEvents.RacingEventData.DataTable
                    ?.Where(ed => ed.Id == this.Data?.EventDataId)
                    ?.FirstOrDefault();
            }
        }

        public Game.Data.SemEvents.RacingEventBase Event
        {
            // Null whenever Data is not a RacingEventBase, which callers such as CleanEvent and
            // StartRace dereference.
            get { return this.Data as Game.Data.SemEvents.RacingEventBase; }
        }

        protected override System.Collections.Generic.IEnumerable<string> Leaderboards { get { return _GetLeaderboards(); } }
        /// <summary>
        /// Resolved on each access from the local credential's profile object; null if that object
        /// or its component is absent.
        /// </summary>
        Game.Components.PlayerProfile.PlayerProfileComponent PlayerProfile { get { return this.World.GetProfileGameObject(this.World.LocalCredential())?.GetComponent<Game.Components.PlayerProfile.PlayerProfileComponent>(); } }

        public override Game.Data.Token ScoreToken { get { return this.EventData?.ScoreToken?.Data ?? base.ScoreToken; } }

        /// <summary>
        /// The saved score takes precedence, and the base score is used only when nothing is saved.
        /// </summary>
        public override int Score { get { return this.SavedData?.Score ?? base.Score; } }
        public override Game.Data.MiniGameEvents.Common.TycoonLootTable InjectedLoot
        {
            get
            {
                // Extra loot is offered only while the event is in progress.
                return this.IsInProgress ? (this.EventData?.InjectedLoot) : null;
            }
        }
        public RacingSaveEvent RacingSaved { get { return this.SavedData as RacingSaveEvent; } }

        public override void OnStart()
        {
            base.OnStart();
            // Catches up on score not yet posted: with LastPostScore 120 and Score 150,
            // _HandleScore(120, 150) runs.
            if (this.SavedData != null && Score > SavedData?.LastPostScore)
            {
                _HandleScore(SavedData.LastPostScore, this.Score);
            }

        }

        public override void SetData(Game.Data.SemEvents.MiniGameEvent data, bool reset = true)
        {
            // The work is deferred until the profile loads, and the caller's reset flag is
            // overwritten: reset is true only when no saved event has this data's Id, in which
            // case the event is force-cleaned before base SetData.
            Game.Components.PlayerProfile.PlayerProfileComponent.SafeLoader.OnLoad(World, p =>
            {
                reset = !p.__SavedEvents.Any((e) => e.Id == data.Id);
                if (reset && this.RacingrProgression != null && this.EventData != null)
                {
                    CleanEvent(true);
                }

                base.SetData(data, reset);
            });
        }

        protected override void CleanEvent(bool force = false)
        {
            // Progression and demo-car cleanup need event data and either force or a past end
            // date; base cleanup runs in every case.
            if (EventData != null && (force || this.Data.EndDate.IsPast()))
            {
                RacingrProgression?.RemoveRaceProgression(Event.Chapter);
                // Only RacingEvent data has its demo car reset here.
                if (this.Data is Game.Data.SemEvents.RacingEvent)
                {
                    ResetDemoCarStats();
                }
            }

            base.CleanEvent(force);
        }

        protected override void _customHandleScore(int oldQuantity, int newQuantity)
        {
            base._customHandleScore(oldQuantity, newQuantity);
            // The saved score only moves upward; a lower newQuantity leaves it unchanged.
            if (newQuantity > oldQuantity)
            {
                if (this.RacingSaved != null) this.RacingSaved.Score = newQuantity;
            }
        }

        protected override void StartEvent()
        {

            if (this.Data != null && this.SavedData == null)
            {
                this.Data.SaveEvent = null;
            }
            // HasDoneInitialReset is set after the clean and token reset, so a later StartEvent on
            // the same save skips this block.
            if (this.SavedData != null && this.SavedData.HasDoneInitialReset == false)
            {
                this.CleanEvent(false);

                _ResetTokens(true);

                // For V2 events the blueprint dust balance is set to zero as part of the reset.
                if(this.Data is Game.Data.SemEvents.RacingEventV2 && (this.Data as Game.Data.SemEvents.RacingEventV2) is Game.Data.SemEvents.RacingEventV2 eventV2)
                    Inventory.SetSpecialToken(eventV2.BPDustToken, 0);

                this.SavedData.HasDoneInitialReset = true;

                // The demo car and chapter progression are reset inside the callback that runs
                // when the client's RacingProgression loads.
                RacingProgression.SafeLoader.OnClientLoad(rp =>
                {
                    // Reset the stats for the FO car
                    if (this.Data is Game.Data.SemEvents.RacingEvent)                    
                    {
                        var eventCar = rp.GetCarInfo(this.EventData.CarIdDemo);
                        eventCar.rank = eventCar.Data.MinRank;
                        eventCar.tier = eventCar.Data.MinTier;
                        eventCar.tierCostState = 0;                    
                    }

                    // Clears the saved race progression for this event's chapter, if one exists.
                    rp.GetRaceProgression(Event.Chapter)?.Clear();
                });
            }

            // A leaderboard is only created when saved data is a RacingSaveEvent without one.
            if(RacingSaved != null && string.IsNullOrEmpty(RacingSaved.RankLeaderboard))
            {
                CreateLeaderboard();
            }

            base.StartEvent();
        }

        private void CreateLeaderboard()
        {
            // A name is assigned only with a profile world, saved data that has leaderboard
            // rewards, and no leaderboard name yet.
            if(this.PlayerProfile?.World != null && RacingSaved != null && RacingSaved.HasLeaderboardRewards && string.IsNullOrEmpty(RacingSaved.RankLeaderboard))
            {
                var playerLevel =  this.PlayerProfile.Level;
                // FindLastIndex picks the last threshold at or below the player's level: with [1,
                // 10, 20] and level 15 the bracket is 1, giving "<LeaderboardId>_1"; a level below
                // every threshold gives -1, and a null list gives 0.
                var scopeBracket = Event.LeaderboardScopingLevel?.FindLastIndex(l => l <= playerLevel) ?? 0;
                RacingSaved.RankLeaderboard = $"{Event.LeaderboardId}_{scopeBracket}";
            }
        }
                

        void ResetDemoCarStats()
        {
            if (RacingrProgression != null && EventData != null)
            {
                var eventCar = RacingrProgression.GetCarInfo(EventData.CarIdDemo);
                // Skipped when the demo car is the event's real car, so that car keeps its rank
                // and tier.
                if (eventCar != null && EventData.CarIdDemo != Event?.CarIdReal)
                {
                    var car = EventData.CarIdDemo.ToCar();
                    // Unknown car data falls back to rank and tier 1.
                    eventCar.rank = car?.MinRank ?? 1;
                    eventCar.tier = car?.MinTier ?? 1;
                    eventCar.tierCostState = 0;
                }
            }
        }

        public ITokenTable CheckAndClaimNewMilestones(int score)
        {

            if (this.PlayerProfile != null && Event?.MilestoneRewards != null && Event != null)
            {
                // LastReachMileStone turns the score into a milestone index, and rewards are
                // claimed only when it differs from the saved MilestoneClaimed, which afterwards
                // equals newQ.
                var newQ = Event.MilestoneRewards.LastReachMileStone(score);
                if(RacingSaved != null && RacingSaved.MilestoneClaimed != newQ)
                {
                    var resultToken = _claimMilestone(newQ);
                    RacingSaved.MilestoneClaimed = newQ;
                    return resultToken;
                }

            }

            return null;

        }   

        protected ITokenTable _claimMilestone(int newMilestone, int randSeed = 0)
        {
            if(RacingSaved != null)
            {
                randSeed = new System.Random().Next();
                var finalTable = new BaseTokenTable();
                // Each pass adds the rewards of the current MilestoneClaimed and then increments
                // it: with 2 claimed and newMilestone 5, milestones 2, 3 and 4 are added and
                // MilestoneClaimed ends at 5; nothing is added when newMilestone is not higher.
                while (RacingSaved.MilestoneClaimed < newMilestone)
                {
                    foreach (var milestone in Event.MilestoneRewards.GetMilestoneReward(RacingSaved.MilestoneClaimed++))
                        finalTable.Add(milestone.token, milestone.Quantity);
                }
                // Claim the rewards.
                Game.Components.PlayerProfile.InventoryComponent.OperationResult opResult = null;
                // With an empty table no deposit happens, opResult stays null and null tokens are
                // returned, yet the analytics event below is still recorded.
                if (finalTable.Count() > 0)
                {
                    Game.Components.PlayerProfile.InventoryComponent.OperationContext opContext = new Game.Components.PlayerProfile.InventoryComponent.OperationContext(finalTable, Game.Components.PlayerProfile.InventoryComponent.OperationContext.EReason.SpecialEvent,
                     Game.Components.PlayerProfile.InventoryComponent.OperationContext.EInteraction.OnlyIfError, seed: randSeed, origin: this.GameObject, fcallback: r => opResult = r);

                    // Blocks until the deposit task completes before opResult is read for
                    // analytics and the return value.
                    PlayerProfile.GetComponent<Game.Components.PlayerProfile.InventoryComponent>().DepositAsync(opContext).Wait();
                    if(this.EventData != null)
                    {
                        // Records the event id, end date and newly reached milestone on the
                        // player's racing progression.
                        PlayerProfile.GetComponent<Game.Components.Gameplay.MiniGames.racing.RacingProgression>()?.UpdateEventDataId(this.EventData.Id, this.SavedData.EndDate, newMilestone);
                    }
                }
                // Track that milestone claimed.

                var gameEvent = new Ixtarex.DeltaDNA.GameEvent("transaction")
                                .AddPlayerProgress(Player)
                                .AddParam("transactionName", "checkpointReward")
                                .AddParam("objectName", newMilestone.ToString())
                                .AddParam("transactionType", "COLLECT")
                                .AddProduct("productsReceived", opResult?.Context?.Tokens)
                                .AddProduct("productsSpent");

                gameEvent.Record();

                return opResult?.Context?.Tokens;
            }
            return null;
        }

        /// <summary>
        /// An index past the end of the chapter's race list gives InvalidRace.
        /// </summary>
        public Game.Components.Gameplay.MiniGames.racing.RacingProgression.StartRaceResult CanRace(int raceIdx) =>
             (raceIdx < Event.Chapter.RaceList.Count) ? CanRace(Event.Chapter.RaceList[raceIdx]) : RacingProgression.StartRaceResult.InvalidRace;
        public Game.Components.Gameplay.MiniGames.racing.RacingProgression.StartRaceResult CanRace(Game.Data.Race race)
        {
            // Checks run in order and the first failure is returned: event running, energy token
            // defined, entry cost affordable, then trophies; for example, with enough energy,
            // TrophyRequired 300 and Score 250, the result is RaceLock.
            if (State != EEventState.InProgress || EventData == null)
                return Game.Components.Gameplay.MiniGames.racing.RacingProgression.StartRaceResult.EventNotRunning;
            else if (EventData.EnergyToken.Data == null)
                return Game.Components.Gameplay.MiniGames.racing.RacingProgression.StartRaceResult.InvalidRace;

            var costTable = new Game.Utils.TokenTables.BaseTokenTable();
            costTable.Add(EventData.EnergyToken.Data, race.EntryCost);
            if (EventData.EnergyToken == null || Inventory?.CanWithdraw(costTable) != true)
                return Game.Components.Gameplay.MiniGames.racing.RacingProgression.StartRaceResult.MissingEnergy;
            else if (Score < race.TrophyRequired)
                return Game.Components.Gameplay.MiniGames.racing.RacingProgression.StartRaceResult.RaceLock;

            return Game.Components.Gameplay.MiniGames.racing.RacingProgression.StartRaceResult.Success;
        }

        System.Collections.Generic.IEnumerable<string> _GetLeaderboards()
        {
            // Both leaderboards are yielded in this order for the base class's Leaderboards.
            yield return GlobalLeaderboard;
            yield return RankedLeaderboard;
        }

        public async System.Threading.Tasks.Task<Game.Components.Gameplay.MiniGames.racing.RacingProgression.StartRaceResult> StartRace(Game.Data.Race race)
        {
            var result = CanRace(race);
            // On failure the race is not launched; the result is returned, optionally after a
            // floating error message.
            if (result != RacingProgression.StartRaceResult.Success)
            {
                if (RacingProgression.ShowFloatingTextOnFailStartRace)
                {
                    GameDll.World?.GetGlobalComponent<Game.Components.GameComponent>()?.RaiseGameError(new Game.Utils.SimpleGameError("Failt to start race (" + result.ToString()));
                }
                return result;
            }

            var chapter = Event.Chapter;
            // Built from the event's chapter, the race's position in that chapter's list, and the
            // event car; IndexOf gives -1 for a race not in the list.
            var config = new Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingConfig
            {
                chapterId = chapter.RaceChapterID,
                raceIndex = chapter.RaceList.IndexOf(race),
                racingMode = race.RacingMode,
                carId = Event.EventCarInfo.Data.Id,
                SEId = Event.Id
            };


            var racingP = this.World.GetCurrentPlayerRacingProgression();

            // The launch goes through the current player's racing progression, which is given the
            // energy token so it can charge the entry cost.
            return await racingP.LaunchRaceAsync(config, EventData.EnergyToken.Data);

        }

        public bool CanClamBP()
        {
            // This way we wont get a negative value.
            var dust_count = Inventory.GetToken(Event.BPDustToken);
            // Needs at least as much dust as the cost, so holding exactly BPCost is enough; a
            // cost of 0 disables the claim.
            return (IsInProgress || IsInCooloff) && dust_count >= Event.BPCost && Event.BPCost > 0;

        }

        public async System.Threading.Tasks.Task<bool> ClaimBP()
        {
            if (CanClamBP())
            {
                // Dust is withdrawn first, and the blueprint is granted only if that withdrawal
                // succeeds; otherwise false is returned and nothing is deposited.
                BaseTokenTable costTable = new BaseTokenTable(Event.BPDustToken, Event.BPCost);
                Game.Components.PlayerProfile.InventoryComponent.OperationContext opContext = new Game.Components.PlayerProfile.InventoryComponent.OperationContext(
                    costTable, Game.Components.PlayerProfile.InventoryComponent.OperationContext.EReason.Shop,
                    Game.Components.PlayerProfile.InventoryComponent.OperationContext.EInteraction.OnlyIfError,
                    0, false, null, false, null, true, "", GameObject);

                var withdrawResult = await Inventory.WithdrawAsync(opContext);
                if (!withdrawResult.IsSuccess)
                    return false;

                // The reward is one blueprint of the event car.
                var purchaseTable = new BaseTokenTable(Event.EventCarInfo.Data.BlueprintToken, 1);
                Game.Components.PlayerProfile.InventoryComponent.OperationContext depositCtx = new Game.Components.PlayerProfile.InventoryComponent.OperationContext(purchaseTable, Game.Components.PlayerProfile.InventoryComponent.OperationContext.EReason.Shop,
                 Game.Components.PlayerProfile.InventoryComponent.OperationContext.EInteraction.OnlyIfError, 0, false, null, true, null, true, "", GameObject);
                Inventory.Deposit(depositCtx);

                // Analytics records the dust spent and the blueprint received as a shop purchase.
                var gameEvent = new Ixtarex.DeltaDNA.GameEvent("transaction")
                                .AddPlayerProgress(Player)
                                .AddTransaction("purchase", "ShopPurchase", this)
                                .AddProduct("productsSpent", costTable)
                                .AddProduct("productsReceived", purchaseTable);

                gameEvent.Record();

                return true;
            }

            return false;
        }
    }

}
