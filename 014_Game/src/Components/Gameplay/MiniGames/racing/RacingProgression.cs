/*
 * Keeps the player's racing career state and turns race outcomes into trophies, rewards and
 * counters. It stores per-chapter trophy flags keyed "t<index>", per-track best times, claimed
 * milestones and streak and summary counters. A race passes through __CurrentRacingConfig in three
 * steps. LaunchRaceAsync checks the event, the energy and the car, stores the config in Start and
 * loads the level. RaceResult then writes time, position and trophy flags and sets Finish.
 * CollectRaceReward charges the entry cost, grants newly earned tiers, updates progress and best
 * times, and sets Claimed. The other methods derive car stats from upgrade tables and compute
 * unlock indices, potential rewards and milestone states from that saved progress.
 */
using Game.Components.PlayerProfile;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Data.Racing;
using System.Linq;
using Game.Data;
using Ixtarex.Util;
using Game.Utils;
using System.ComponentModel;
using Ixtarex.Templates;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Game.Data.MiniGameEvents;
using Game.Data.MiniGameEvents.Extensions;
using Game.Data.SemEvents;
using Game.Components.Gameplay.Buildings.Events;
using Game.Utils.TokenTables;
using Game.Utils.Extensions;
using Game.Components.Cheats;
using Ixtarex.Engine.UI.Diagnostics;

namespace Game.Components.Gameplay.MiniGames.racing
{
    [Component("MiniGames/Racing", false)]
    public class RacingProgression : GameComponent, IFastAccess
    {
        /// <summary>
        /// RaceResult grades Faceoff, CatchUp, DragRace, FaceOffBoss, TickingClock, Derby and
        /// StayInZone. Every other value, including Undefined and EmergencyStop, reaches its
        /// default branch, which grants no podium tier and adds one to ContinuousFailure.
        /// </summary>
        public enum RacingMode
        {
            Undefined = 0,
            Faceoff = 1,
            FaceOffBoss = 2,
            TickingClock = 3,
            CatchUp = 4,
            Derby = 5,
            StayInZone = 6,
            DragRace = 7,
            EmergencyStop = 8,
            // Named by the UI (010); no race of the tables has these modes and RacingModeRules
            // sets up none of them.
            Race, Drift, DRIFT_RACE, Drop, Endurance, DontSlow, ScoreToReach, TouchTile,
            MAIN_RACE, SOLO_RUN, FACE_OFF_1v2, FACE_OFF_2v1, PINPOINT, SCARDesert, Overtake, Showdown,
            CaptureTheFlag, Evolution, COSMOLEAGUE_CUP, RISING_TYCOON_GP, RISING_TYCOON_WEEK_CHAMPIONSHIP,
            RUSH_HOUR, GP_FLASH_EVENT, SOCIAL_GRID, TIME_TASK, RM_ClassicRace, RM_Displacement,
            RM_1v1_1m_Sprint, RM_Duel, RM_TimeAttack, PracticeRace, DIRT_TRACK
        }

        /// <summary>
        /// Finishing rank of each trophy tier (the UI ranks ticking-clock times with it).
        /// </summary>
        public enum RacingPosition
        {
            Gold = 1,
            Silver = 2,
            Bronze = 3
        }

        /// <summary>
        /// Success is zero and each failure is negative. LaunchRaceAsync returns EventNotRunning,
        /// InvalidRace and MissingEnergy itself. Any other failure it hands back comes from the
        /// event's CanRace result.
        /// </summary>
        public enum StartRaceResult
        {
            Success = 0,
            EventNotRunning = -1,
            InvalidRace = -2,
            MissingEnergy = -3,
            RaceLock = -4
        }

        /// <summary>
        /// Receives the deposit result at the end of CollectRaceReward. When nothing was deposited
        /// it gets a default result. It is not raised on the two early returns, for an ended event
        /// or for a cost the inventory can't cover.
        /// </summary>
        public delegate void OnPostCollectRaceRewardHandler(InventoryComponent.OperationResult result);

        public enum RacingAccess
        {
            Debug = 0,
            Editor = 1,
            SpecialEvent = 2,
            Permanent = 3
        }

        /// <summary>
        /// Serialized car entry. The parameterless constructor keeps the defaults: empty id, level
        /// 1, end time at ServerTime.Epoch and carUpdateId 0. The other constructor sets only id
        /// and level.
        /// </summary>
        [Serializable]
        public class RacingCar
        {
            [Serialize]
            public string carID = string.Empty;

            [Serialize]
            public int level = 1;

            [Serialize]
            public DateTime endTime = ServerTime.Epoch;

            [Serialize]
            public int carUpdateId;

            public RacingCar()
            {
            }

            public RacingCar(string carID, int level)
            {
                this.carID = carID;
                this.level = level;
            }
        }

        /// <summary>
        /// Saved progress of one race: a set of trophy bits that only grows, plus a best time.
        /// </summary>
        [Serializable]
        public class RaceProg
        {
            /// <summary>
            /// Bit flags. AllPodium is 14 = Bronze 2 | Silver 4 | Gold 8, and All is 15, which adds
            /// the Completition bit 1. RaceResult stores one of these combinations in
            /// RacingConfig.raceTrophies.
            /// </summary>
            [Flags]
            public enum RaceTrophy
            {
                None = 0,
                Completition = 1,
                Bronze = 2,
                Silver = 4,
                Gold = 8,
                AllPodium = 14,
                All = 15
            }

            [Serialize]
            public RaceTrophy trophies = default(RaceTrophy);

            /// <summary>
            /// -1 marks "no time yet". HasPreviousBestTime tests &gt; 0, so a stored 0 also reads
            /// as no previous time.
            /// </summary>
            [Serialize]
            public float bestTime = -1f;

            public RaceProg()
            {
            }

            public RaceProg(RaceTrophy trophies)
            {
                this.trophies = trophies;
            }

            public bool HasPreviousBestTime { get { return this.bestTime > 0f; } }

            /// <summary>
            /// Counts only the three podium bits, leaving Completition out. For example, trophies
            /// 11 (Completition | Bronze | Gold) gives 2.
            /// </summary>
            public int trophiesCnt { get { return ((this.HasBronze ? 1 : 0) + (this.HasSilver ? 1 : 0) + (this.HasGold ? 1 : 0)); } }

            /// <summary>
            /// Enum.HasFlag is true only when every bit of the argument is set.
            /// HasTrophy(AllPodium) therefore needs all three tiers, and HasTrophy(None) is true
            /// for any value.
            /// </summary>
            public bool HasTrophy(RaceTrophy trophy)
            {
                return this.trophies.HasFlag(trophy);
            }

            /// <summary>
            /// ORs the bits in and never clears any, so tiers won in earlier plays are kept when a
            /// later run earns less.
            /// </summary>
            public void SetTrophy(RaceTrophy trophy)
            {
                this.trophies |= trophy;
            }

            public bool HasBronze { get { return this.HasTrophy(RaceTrophy.Bronze); } }

            public void SetBronze()
            {
                this.trophies |= RaceTrophy.Bronze;
            }

            public bool HasSilver { get { return this.HasTrophy(RaceTrophy.Silver); } }

            public void SetSilver()
            {
                this.trophies |= RaceTrophy.Silver;
            }

            public bool HasGold { get { return this.HasTrophy(RaceTrophy.Gold); } }

            public void SetGold()
            {
                this.trophies |= RaceTrophy.Gold;
            }
        }

        /// <summary>
        /// Progress of one chapter: a RaceProg per race under keys built by GetKey, and a flag set
        /// once the chapter's completion reward is claimed. Clear resets both.
        /// </summary>
        public class RaceChapterProg
        {
            //string: race id, ie index in race campign, ex t3
            [Browsable(false)]
            public Dictionary<string, RaceProg> __RaceProg { get; set; } = new Dictionary<string, RaceProg>();

            [Serialize]
            public bool hasCLaimCompletitionReward = false;

            public RaceChapterProg()
            {
            }

            /// <summary>
            /// Index 3 gives "t3". GetLastRaceIndexUnlocked parses the number back with
            /// Substring(1), so keys must keep this one-letter prefix.
            /// </summary>
            private string GetKey(int idx)
            {
                return "t" + idx;
            }

            /// <summary>
            /// Sums the podium tiers of every race stored in this chapter. Races never touched add
            /// nothing.
            /// </summary>
            public int GetTrophiesCnt()
            {
                var result = 0;
                foreach (var kvp in this.__RaceProg)
                {
                    result += kvp.Value.trophiesCnt;
                }
                return result;
            }

            /// <summary>
            /// Creates an empty entry when the key is missing, so even a read adds to __RaceProg.
            /// That entry holds no Bronze, so it does not count as a completed race.
            /// </summary>
            public RaceProg GetRaceProgress(int idx)
            {
                if (!this.__RaceProg.Keys.Contains(GetKey(idx)))
                {
                    this.__RaceProg.Add(GetKey(idx), new RaceProg());
                }

                return this.__RaceProg[GetKey(idx)];
            }

            /// <summary>
            /// Unlike GetRaceProgress, this adds no entry. A race counts as done only with Bronze;
            /// the Completition bit alone returns false.
            /// </summary>
            public bool HasRaceProgress(int idx)
            {
                return __RaceProg.Keys.Contains(GetKey(idx)) && __RaceProg[GetKey(idx)].HasBronze;
            }

            public void Clear()
            {
                this.hasCLaimCompletitionReward = false;
                this.__RaceProg.Clear();
            }
        }

        /// <summary>
        /// Best time for a track key made by GetTrackProgression, shared by every race with the
        /// same track, mode and lap count. -1 means none yet.
        /// </summary>
        public class RaceTrackProg
        {
            public string Id { get; set; }
            public float BestTime { get; set; } = -1f;

            public RaceTrackProg()
            {
            }
        }

        /// <summary>
        /// Invoked by PayForRace after the entry cost has been withdrawn, with the chapter progress
        /// and chapter of the paid race.
        /// </summary>
        public Action<RaceChapterProg, RaceChapter> OnRacePaid;

        public event OnPostCollectRaceRewardHandler OnPostCollectRaceReward;

        /// <summary>
        /// Raised by CollectRaceReward right after the entry cost is withdrawn, with the withdrawal
        /// context, while daily quests are activated.
        /// </summary>
        public static event InventoryComponent.OperationHandler OnWithdrawKey;

        /// <summary>
        /// A token with the amount already earned and the amount obtainable in total.
        /// GetChapterRewards and GetRaceRewards build and merge these.
        /// </summary>
        public class PotentialReward
        {
            public Token reward { get; set; }
            public int earnedQuantity { get; set; }
            public int potentialQuantity { get; set; }

            public virtual void SetData(Token token, int earned, int total, Race fromRace = null, RaceChapter fromChapter = null)
            {
                this.reward = token;
                this.earnedQuantity = earned;
                this.potentialQuantity = total;
            }

            /// <summary>
            /// Merges when the tokens compare equal with ==. The other entry's quantities are added
            /// into this one and the other is left unchanged, so a true result lets the caller drop
            /// it. For example, 2/5 merged with 0/3 gives 2/8.
            /// </summary>
            public virtual bool MergeIfPossible(PotentialReward other)
            {
                if (other.reward == this.reward)
                {
                    this.earnedQuantity += other.earnedQuantity;
                    this.potentialQuantity += other.potentialQuantity;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Adds the race and chapter a reward comes from, so lists can hold one entry per race.
        /// </summary>
        public class PotentialRewardForRace : PotentialReward
        {
            public Race race { get; set; }
            public RaceChapter chapter { get; set; }

            public override void SetData(Token token, int earned, int total, Race fromRace, RaceChapter fromChapter)
            {
                base.SetData(token, earned, total);
                this.race = fromRace;
                this.chapter = fromChapter;
            }

            /// <summary>
            /// Merges only another PotentialRewardForRace with the same token, race and chapter. A
            /// plain PotentialReward never merges into it, which keeps per-race entries apart
            /// across a chapter.
            /// </summary>
            public override bool MergeIfPossible(PotentialReward other)
            {
                if (other is PotentialRewardForRace
                    && other.reward == this.reward
                    && ((PotentialRewardForRace)other).race == this.race
                    && ((PotentialRewardForRace)other).chapter == this.chapter
                )
                {
                    //this should'nt happen : two identical rewards in the same race -> if any merge together

                    this.earnedQuantity += other.earnedQuantity;
                    this.potentialQuantity += other.potentialQuantity;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Settings and outcome of the current or last race, kept in __CurrentRacingConfig. Callers
        /// fill mode, car, chapter, race index, SEId and isPlayerSimulation. RaceResult writes
        /// position, times, trophies and state. CollectRaceReward may fill newCarUpgradeAvailable.
        /// </summary>
        [Serializable]
        public class RacingConfig
        {
            [Serialize]
            public RacingMode racingMode;
            [Serialize]
            public string carId;//carId can be used if racingMode == RacingMode::Faceoff or racingMode == RacingMode::FaceOffBoss

            [Serialize]
            public string chapterId;
            [Serialize]
            public int raceIndex;

            /// <summary>
            /// Falls back to 1 unless both times are positive. For example, raceTime 90000 and
            /// targetTime 100000 give 0.9.
            /// </summary>
            public float timeRatio { get { return (this.targetTime > 0f && this.raceTime > 0f) ? this.raceTime / this.targetTime : 1f; } }

            [Serialize]
            public string newCarUpgradeAvailable = "";

            [Serialize]
            public int nbLap = 2;
            [Serialize]
            public int nbCar = -1;

            [Serialize]
            public float targetTime = -1f;

            [Serialize]
            public int position = -1;//-1 => not valid

            [Serialize]
            public List<float> setupData;

            [Serialize]
            public List<float> targetTimes;

            [Serialize]
            public RaceProg.RaceTrophy raceTrophies = default(RaceProg.RaceTrophy);

            [Serialize]
            public bool isPlayerSimulation = false;

            /// <summary>
            /// LaunchRaceAsync sets Start, RaceResult sets Finish and CollectRaceReward sets
            /// Claimed. Quit is charged like Finish when rewards are collected, but only Finish
            /// grants trophies and rewards.
            /// </summary>
            public enum RaceState
            {
                Undefined = 0,
                Start = 1,
                Quit = 2, //quit the race before end -> reward
                Finish = 3,
                Claimed = 4 // just to not recollect rewards on several windows
            }

            [Serialize]
            public RaceState raceState = RaceState.Undefined;

            [Serialize]
            public float raceTime = 0f;

            /// <summary>
            /// When set, ties the race to a special event. LaunchRaceAsync requires the active
            /// event to carry this id. RaceResult and CollectRaceReward look the event up by it and
            /// drop trophies or rewards once it has ended.
            /// </summary>
            [Serialize]
            public string SEId = null;
        }

        /// <summary>
        /// Stats on a 0–1000 style scale, as filled by GetUICarLeveled relative to BestCar.
        /// </summary>
        public class UICarStats
        {
            public float MaxSpeed;
            public float Acceleration;
            public float Braking;
            public float Grip = 0f;
        }

        public struct RaceRewardCalcData
        {
            public RaceChapter chapter { get; set; }
            public Race race { get; set; }

            public RaceRewardCalcData(RaceChapter chapter, Race race)
            {
                this.chapter = chapter;
                this.race = race;
            }
        }

        /// <summary>
        /// One milestone as built by GetMilestones. MilestoneState is also the answer of
        /// IsCompletitionRewardReadyToCLaim.
        /// </summary>
        public class MilestoneData
        {
            public enum MilestoneState
            {
                Locked = 0,
                Available = 1,
                Claimed = 2
            }

            public string Id { get; set; }
            public BaseTokenTable Rewards { get; set; }
            public int TrophiesRequired { get; set; }
            public MilestoneState State { get; set; }

            public MilestoneData(string id, BaseTokenTable rewards, int trophiesRequired, MilestoneState state)
            {
                this.Id = id;
                this.Rewards = rewards;
                this.TrophiesRequired = trophiesRequired;
                this.State = state;
            }
        }

        /// <summary>
        /// OnStart raises the load on it and OnStop clears this instance from it.
        /// </summary>
        public static readonly SafeLoader<RacingProgression> SafeLoader = new SafeLoader<RacingProgression>();

        /// <summary>
        /// Chapter progress keyed by RaceChapterID. GetRaceProgression adds entries on first
        /// access.
        /// </summary>
        [Browsable(false)]
        public Dictionary<string, RaceChapterProg> __RaceProgression { get; set; } = new Dictionary<string, RaceChapterProg>();

        /// <summary>
        /// Ids appended by ClaimMilestoneReward. Its Contains check keeps one claim per id.
        /// </summary>
        [Browsable(false)]
        public List<string> MilestoneClaimed { get; set; } = new List<string>();

        /// <summary>
        /// Track best times keyed by the string GetTrackProgression builds.
        /// </summary>
        [Browsable(false)]
        public Dictionary<string, RaceTrackProg> __RaceTrackProgression { get; set; } = new Dictionary<string, RaceTrackProg>();

        /// <summary>
        /// Recomputed from all Series chapters each time CollectRaceReward grants a Series race
        /// with Bronze.
        /// </summary>
        [Browsable(false)]
        public int CareerTrophies { get; set; } = 0;
        /// <summary>
        /// Assigned together with CareerRaceCompleted in one chained statement, so both hold the
        /// same count of Series races with Bronze.
        /// </summary>
        [Browsable(false)]
        public int CareerProgress { get; set; } = 0;

        [Browsable(false)]
        public int CareerRaceCompleted { get; set; } = 0;

        [Browsable(false)]
        public int TrialRaceCompleted { get; set; } = 0;

        /// <summary>
        /// Consecutive failures as counted by RaceResult. Any graded outcome that doesn't count as
        /// a failure resets it to 0. IsContinuousFailureOverLimit resets it once the limit is
        /// reached.
        /// </summary>
        [Browsable(true)]
        public int ContinuousFailure { get; set; } = 0;
        [Browsable(false)]
        public bool DoNotShowRaceTutorial { get; set; } = false;
        /// <summary>
        /// Set by CollectRaceReward from whether the granted trophies hold Bronze.
        /// </summary>
        [Browsable(false)]
        public int LastRaceWasLost { get; set; } = 0; //0 : player won, 1 : player lost
        [Browsable(false)]
        public int LastRacePosition { get; set; } = 0;
        [Browsable(false)]
        public string LastCarUsedToRace { get; set; } = string.Empty;
        [Browsable(false)]
        public int MostRecentRaceCareerMenu { get; set; } = -1;
        /// <summary>
        /// Changed only through SetMostRecentRaceCareerMenu in this class.
        /// </summary>
        [Browsable(false)]
        public string MostRecentRaceCareerMenuStr { get; set; } = string.Empty;

        //current race for special event
        [Browsable(false)]
        public string CurrentRacingEventDataId { get; set; } = string.Empty;
        /// <summary>
        /// With CurrentRacingEventDataId and CurrentRacingEventMilestone, kept in step with the
        /// racing event by UpdateEventDataId.
        /// </summary>
        [Browsable(false)]
        public DateTime CurrentRacingEventEndDate { get; set; } = DateTime.MinValue;
        [Browsable(false)]
        public int CurrentRacingEventMilestone { get; set; } = 0;
        [Browsable(false)]
        public bool EnableAutoPilot { get; set; } = false;
        [Browsable(false)]
        public bool EnableAutoPilotSpeedUp { get; set; } = false;
        /// <summary>
        /// When true, a failed start is meant to raise a game error carrying the StartRaceResult
        /// name.
        /// </summary>
        [DebugAttribute("Racing")]
        public static bool ShowFloatingTextOnFailStartRace { get; set; } = false;

        /// <summary>
        /// OnStop detaches OnEventStateChange from this manager when it still exists and then drops
        /// the reference.
        /// </summary>
        private EventManagerComponent evtMgrCmp;

        /// <summary>
        /// Static cache for BestCar, filled on first read and then shared by every instance.
        /// </summary>
        private static SpeedControlCar _bestCar;

        public static SpeedControlCar BestCar
        {
            get
            {
                var result = _bestCar;
                if (result == null)
                {
                    result = ComputeBestCar();
                    _bestCar = result;
                    _bestCar = result;
                }
                return result;
            }
        }

        /// <summary>
        /// Each stat is the largest value of that stat in the cars table, doubled. Each stat is
        /// taken on its own, so the reference may combine stats of different cars. For example, top
        /// speeds 50 and 60 give 120.
        /// </summary>
        static SpeedControlCar ComputeBestCar()
        {
            var percentProgression = 2f;
            var result = new SpeedControlCar()
            {
                Acceleration = SpeedControls.CarsTable.Max(c => c.Acceleration) * percentProgression,
                Braking = SpeedControls.CarsTable.Max(c => c.Braking) * percentProgression,
                Grip = SpeedControls.CarsTable.Max(c => c.Grip) * percentProgression,
                MaxForceDrift = SpeedControls.CarsTable.Max(c => c.MaxForceDrift) * percentProgression,
                MaxSpeed = SpeedControls.CarsTable.Max(c => c.MaxSpeed) * percentProgression,
            };
            return result;
        }

        /// <summary>
        /// Starts loading the race's level file through the game client, cancellable with the
        /// world's token. The caller gets the load task.
        /// </summary>
        public Task LoadRace(Race race)
        {
            var game = GameExt.GetGameClient(this.World);

            return game.LoadRaceAsync(LevelArguments.FromFile(race.LevelPath), this.World.CancellationToken);
        }

        [Browsable(false)]
        [TemplateIgnore(true)]
        public RacingConfig __CurrentRacingConfig { get; set; }

        /// <summary>
        /// Registers with the player-progression loader using an empty callback, then signals that
        /// this component is loaded.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            PlayerProgressionComponent.SafeLoader.OnLoad(this, delegate (PlayerProgressionComponent progCmp) { });
            SafeLoader.RaiseLoad(this);
        }

        /// <summary>
        /// ClearInstance and base.OnStop run only while PlayerProgression is set.
        /// </summary>
        public override void OnStop()
        {
            if (null != evtMgrCmp && !evtMgrCmp.Destroyed)
            {
                evtMgrCmp.OnStateChanged -= OnEventStateChange;
                evtMgrCmp = null;
            }

            if (PlayerProgression != null)
            {
                SafeLoader.ClearInstance(this);
                base.OnStop();
            }
        }

        /// <summary>
        /// Only racing events are handled. The data id is passed only while the event is InProgress
        /// and is empty otherwise, so leaving InProgress clears it. A missing end date becomes
        /// DateTime.MinValue and a missing milestone becomes 0.
        /// </summary>
        void OnEventStateChange(EventManagerComponent mgr, EventComponent ev, EventComponent.EEventState oldState)
        {
            if (ev is RacingEventComponent racingEvent)
            {
                UpdateEventDataId(racingEvent.State == EventComponent.EEventState.InProgress ? racingEvent.EventData?.Id : "",
                                    racingEvent.Event?.EndDate ?? DateTime.MinValue,
                                    racingEvent.SavedData?.MilestoneClaimed ?? 0);
            }
        }

        /// <summary>
        /// The player is saved only when one of the three values changes, so repeated identical
        /// notifications cost no save. Without a Player the values still change but are not saved.
        /// </summary>
        public void UpdateEventDataId(string newEventDataId, DateTime newEndTime, int mileStone)
        {
            if (CurrentRacingEventDataId != newEventDataId || CurrentRacingEventEndDate != newEndTime || CurrentRacingEventMilestone != mileStone)
            {
                CurrentRacingEventDataId = newEventDataId;
                CurrentRacingEventEndDate = newEndTime;
                CurrentRacingEventMilestone = mileStone;
                if (Player != null)
                    Player.Save(true);
            }
        }

        /// <summary>
        /// The gain is a total factor summed over upgrade levels. For example, a base of 100 with a
        /// gain of 0.15 adds 15.
        /// </summary>
        float ComputeStat(float baseStat, float levelFactorTotal)
        {
            return baseStat * levelFactorTotal;
        }

        /// <summary>
        /// Increments are computed from the base car and added to newCar, so gains don't compound.
        /// Acceleration also scales OppAcceleration, and Grip also scales OppGripLap2. A Grip gain
        /// lowers MaxForceDrift: a drift of 40 with a 0.25 gain drops by 10.
        /// </summary>
        void ComputeUpgradedStat(ref SpeedControlCar car, ref SpeedControlCar newCar, ref CarProgression carProgressionTotal, CarStatType statType)
        {
            switch (statType)
            {
                case CarStatType.MaxSpeed:
                    newCar.MaxSpeed += ComputeStat(car.MaxSpeed, carProgressionTotal.MaxSpeedGain);
                    break;
                case CarStatType.Acceleration:
                    newCar.Acceleration += ComputeStat(car.Acceleration, carProgressionTotal.AccelerationGain);
                    newCar.OppAcceleration += ComputeStat(car.OppAcceleration, carProgressionTotal.AccelerationGain);
                    break;
                case CarStatType.Grip:
                    newCar.Grip += ComputeStat(car.Grip, carProgressionTotal.GripGain);
                    newCar.OppGripLap2 += ComputeStat(car.OppGripLap2, carProgressionTotal.GripGain);
                    newCar.MaxForceDrift -= ComputeStat(car.MaxForceDrift, carProgressionTotal.GripGain);
                    break;
                case CarStatType.Braking:
                    newCar.Braking += ComputeStat(car.Braking, carProgressionTotal.BrakingGain);
                    break;
            }
        }

        /// <summary>
        /// The first CarInfo whose Data.Id matches, or null when the player has none for this car.
        /// </summary>
        public PlayerProgressionComponent.CarInfo GetCarInfo(string carId)
        {
            return (PlayerProgressionComponent.CarInfo)PlayerProgression.CarInfos.Where(ci => ci.Data.Id == carId).FirstOrDefault();
        }

        /// <summary>
        /// Returns null when the player has no CarInfo for the car or the speed table lacks it;
        /// this holds even with levelOverwrite.
        /// </summary>
        public SpeedControlCar GetCarLeveled(string carId, int levelOverwrite = -1)
        {
            var carI = GetCarInfo(carId);
            if (carI != null)
            {
                var speedControlCar = SpeedControls.CarsTable.Where(c => c.ID == carId).FirstOrDefault();
                if (speedControlCar != null)
                {
                    var newCar = new SpeedControlCar(speedControlCar);
                    var carProgressionTotal = new CarProgression();
                    // Sums every upgrade row up to the target level: Rank + 1 by default, or
                    // levelOverwrite when given. For example, Rank 2 includes rows with LevelID 1
                    // to 3.
                    foreach (var cup in speedControlCar.RefCarUpgradeProgression.Where(cup => cup.LevelID <= (levelOverwrite == -1 ? carI.Rank + 1 : levelOverwrite)))
                    {
                        carProgressionTotal.GripGain += cup.GripGain;
                        carProgressionTotal.MaxSpeedGain += cup.MaxSpeedGain;
                        carProgressionTotal.AccelerationGain += cup.AccelerationGain;
                        carProgressionTotal.BrakingGain += cup.BrakingGain;
                    }

                    ComputeUpgradedStat(ref speedControlCar, ref newCar, ref carProgressionTotal, CarStatType.Acceleration);
                    ComputeUpgradedStat(ref speedControlCar, ref newCar, ref carProgressionTotal, CarStatType.Braking);
                    ComputeUpgradedStat(ref speedControlCar, ref newCar, ref carProgressionTotal, CarStatType.Grip);
                    ComputeUpgradedStat(ref speedControlCar, ref newCar, ref carProgressionTotal, CarStatType.MaxSpeed);

                    return newCar;
                }
            }

            return null;
        }

        /// <summary>
        /// Each stat is divided by BestCar, times 1000 and rounded up. Because BestCar is twice the
        /// table maximum, a car at the table maximum scores 500 before upgrades. For example,
        /// Acceleration 30 against 60 gives 500.
        /// </summary>
        public UICarStats GetUICarLeveled(string carId, int level)
        {
            var speedControlCar = GetCarLeveled(carId, level);
            if (speedControlCar != null)
            {
                var result = new UICarStats();

                result.Acceleration = GameMath.Ceil((speedControlCar.Acceleration / BestCar.Acceleration) * 1000);
                result.Braking = GameMath.Ceil((speedControlCar.Braking / BestCar.Braking) * 1000);
                // Grip mixes the grip ratio with half of one minus the drift ratio. Grip ratio 0.4
                // and drift ratio 0.5 give (0.4 + 0.25) × 1000 = 650.
                result.Grip = GameMath.Ceil((speedControlCar.Grip / BestCar.Grip + (1 - speedControlCar.MaxForceDrift / BestCar.MaxForceDrift) / 2f) * 1000);
                result.MaxSpeed = GameMath.Ceil((speedControlCar.MaxSpeed / BestCar.MaxSpeed) * 1000);

                return result;
            }

            return null;
        }

        /// <summary>
        /// The row for Rank + 1 is the next upgrade. The player level needed is its UnlockLevelMod
        /// plus the car's unlock level. The result is -1 when the player lacks the car, when no
        /// next row exists, or when the unlock level is unknown.
        /// </summary>
        public int GetPlayerLevelRequired(string carId)
        {
            var carI = GetCarInfo(carId);
            if (carI != null)
            {
                var speedControlCar = SpeedControls.CarsTable.Where(c => c.ID == carId).FirstOrDefault();
                var nextUpgradeData = speedControlCar.RefCarUpgradeProgression.Where(cup => cup.LevelID == carI.Rank + 1).FirstOrDefault();

                if (nextUpgradeData != null)
                {
                    var levelRequired = GetLevelAtWhichCarIsUnlocked(carId);
                    if (levelRequired != null)
                        return nextUpgradeData.UnlockLevelMod + levelRequired.Value;
                }
            }

            return -1;
        }

        /// <summary>
        /// Null when the id has no car or the car has no token.
        /// </summary>
        int? GetLevelAtWhichCarIsUnlocked(string carId)
        {
            return carId.ToCar()?.Token?.UnlockLevel;
        }

        public bool CanCarBeUpgraded(string carId)
        {
            ///levelRequired = -1 <=> car cannot be upgraded
            var levelRequired = GetPlayerLevelRequired(carId);
            return (levelRequired != -1 && Player.Level >= levelRequired);
        }

        /// <summary>
        /// Rounds the power rating of the player's current stats for this car, or 0 when the car or
        /// its stats are missing.
        /// </summary>
        public int GetCarPR(string carId, int level)
        {
            var pp = GetCarInfo(carId)?.Stats?.ToPowerRating();
            return (int)GameMath.Round(pp ?? 0);
        }

        /// <summary>
        /// A weighted sum rounded up. For example, Acceleration 500, MaxSpeed 500, Grip 650 and
        /// Braking 400 give 275 + 500 + 650 + 124.4 = 1549.4, which becomes 1550.
        /// </summary>
        public int GetCarPR(UICarStats UiCarStat)
        {
            return GameMath.CeilInt(UiCarStat.Acceleration * 0.55f + UiCarStat.MaxSpeed * 1f + UiCarStat.Grip * 1f + UiCarStat.Braking * 0.311f);
        }

        /// <summary>
        /// Trials spread their races across car levels. The first levelsWithMoreRaces levels get
        /// the ceiling share of races and the rest get the floor share. Series chapters need level
        /// 1 and other types need 0.
        /// </summary>
        public int GetCarLevelRequired(ref Tuple<RaceChapter, RaceChapterProg, Race> raceInformations, string carId)
        {
            var levelRequired = 0;
            if (raceInformations.Item1.Type == ChapterType.Trials)
            {
                var maxCarLevel = 1;
                var speedControlCar = SpeedControls.CarsTable.Where(c => c.ID == carId).FirstOrDefault();
                if (speedControlCar != null)
                {
                    maxCarLevel = GameExt.Last(speedControlCar.RefCarUpgradeProgression).LevelID;
                }

                // For example, with 10 races and top level 4: low = 2, high = 3,
                // levelsWithMoreRaces = 2 and racesInHighLevels = 6.
                var raceCount = raceInformations.Item1.RaceList.Count;
                var currentRaceIndex = raceInformations.Item3.Index + 1;
                var racesPerLevelLow = Math.Floor((double)((float)raceCount / (float)maxCarLevel));
                var racesPerLevelHigh = Math.Ceiling((double)((float)raceCount / (float)maxCarLevel));
                var levelsWithMoreRaces = (int)(raceCount - (float)racesPerLevelLow * maxCarLevel);
                double racesInHighLevels = levelsWithMoreRaces * racesPerLevelHigh;

                // Continuing the example: race 5 needs ceil(5/3) = 2, race 8 needs 2 + ceil(2/2) =
                // 3 and race 10 needs 2 + ceil(4/2) = 4. With fewer races than levels, high is 1
                // and every race falls in the first branch, so race n needs level n.
                levelRequired = (int)(currentRaceIndex <= racesInHighLevels
                    ? Math.Ceiling(currentRaceIndex / racesPerLevelHigh)
                    : Math.Ceiling(racesInHighLevels / racesPerLevelHigh) + Math.Ceiling((currentRaceIndex - racesInHighLevels) / racesPerLevelLow));
            }

            // Series overrides whatever the Trials branch computed.
            levelRequired = raceInformations.Item1.Type == ChapterType.Series ? 1 : levelRequired;
            return levelRequired;
        }

        public bool IsCarPlayerIsAvailableForThisRace(ref Tuple<RaceChapter, RaceChapterProg, Race> raceInformations, string carId)
        {
            ///carRank need to be greater or equal "levelRequired"
            var levelRequired = GetCarLevelRequired(ref raceInformations, carId);
            // A car the player lacks is never available.
            var carInfo = GetCarInfo(carId);
            return (carInfo != null && carInfo.Rank >= levelRequired);
        }

        /// <summary>
        /// The given config replaces the current one and the active RaceManager is told to restart.
        /// The state is not reset and no cost is checked here.
        /// </summary>
        public void ReLaunchRace(RacingConfig racingConfig)
        {
            this.__CurrentRacingConfig = racingConfig;

            var racingComp = this.World.EnumerateActiveComponents<RaceManager>().FirstOrDefault();
            if (racingComp != null)
                racingComp.NeedToRestartRace = true;
        }

        public void SetDoNotShowTutorial(bool doNotShow)
        {
            if (this.DoNotShowRaceTutorial != doNotShow)
            {
                this.DoNotShowRaceTutorial = doNotShow;
            }
        }

        public void SetContinuousFailure(int continuousFailure)
        {
            if (this.ContinuousFailure != continuousFailure)
            {
                this.ContinuousFailure = continuousFailure;
            }
        }

        /// <summary>
        /// Sets the race section state and starts the win or lose outro. Nothing happens when the
        /// world has no audio component.
        /// </summary>
        void SetOutroSoundState(bool failure)
        {
            var sound = this.World.GetGlobalComponent<Ixtarex.VSS.AudioGlobalActorComponent>();

            if (sound != null)
            {
                if (!failure)
                {
                    sound.SetState("AE_ST_Race_Sections", "AE_ST_Race_Outro");
                    sound.StartAction("play_race_outro_win");
                }
                else
                {
                    sound.SetState("AE_ST_Race_Sections", "AE_ST_Race_Failed");
                    sound.StartAction("play_race_outro_lose");
                }
            }
        }

        public void SetMostRecentRaceCareerMenu(string mostRecentRaceCareerMenu)
        {
            if (this.MostRecentRaceCareerMenuStr != mostRecentRaceCareerMenu)
            {
                this.MostRecentRaceCareerMenuStr = mostRecentRaceCareerMenu;
            }
        }

        public void SetAutpilot(bool enableAutopilot)
        {
            if (this.EnableAutoPilot != enableAutopilot)
            {
                this.EnableAutoPilot = enableAutopilot;
            }
        }

        public void SetAutpilotSpeedUp(bool enableAutoPilotSpeedUp)
        {
            if (this.EnableAutoPilotSpeedUp != enableAutoPilotSpeedUp)
            {
                this.EnableAutoPilotSpeedUp = enableAutoPilotSpeedUp;
            }
        }

        /// <summary>
        /// LaunchRace all in one
        /// </summary>
        public void LaunchRace(RacingConfig racingConfig, Token overrideCostToken = null)
        {
            // The StartRaceResult is dropped; callers that need the reason must await
            // LaunchRaceAsync.
            MoreAsync.FireAndForgetTask(this.LaunchRaceAsync(racingConfig, overrideCostToken));
        }

        /// <summary>
        /// Checks run in this order: event, event race rules, chapter and race, then energy, a
        /// pending reward and the car. Player simulations skip the last three. Energy is only
        /// checked here; CollectRaceReward withdraws it after the race.
        /// </summary>
        public async Task<StartRaceResult> LaunchRaceAsync(RacingConfig racingConfig, Token overrideCostToken = null)
        {
            StartRaceResult result = StartRaceResult.Success;

            if (result == StartRaceResult.Success)
            {
                // Event races need the active event to be a racing event with data whose Event.Id
                // equals SEId; otherwise EventNotRunning is returned.
                if (racingConfig.SEId != null)
                {
                    var evt = GameExt.GetEventMgr(this.World)?.ActiveEvent as RacingEventComponent;

                    if (string.IsNullOrEmpty(evt?.EventData?.Id) || evt.Event.Id != racingConfig.SEId)
                    {
                        return StartRaceResult.EventNotRunning;
                    }

                    // Any non-Success answer from the event's CanRace is passed straight back.
                    var eventCondResult = evt.CanRace(racingConfig.raceIndex);
                    if (eventCondResult != StartRaceResult.Success)
                    {
                        return eventCondResult;
                    }
                }

                var raceInfo = this.GetRaceInformations(racingConfig.chapterId, racingConfig.raceIndex);

                var raceChapter = raceInfo.Item1 as RaceChapter;
                if (raceChapter != null)
                {
                    // Reaching the end without returning, through a missing chapter, an index past
                    // the list or a null entry, gives InvalidRace.
                    if (raceChapter.RaceList.Count > racingConfig.raceIndex)
                    {
                        var race = raceChapter.RaceList[racingConfig.raceIndex];
                        if (race != null)
                        {
                            if (!racingConfig.isPlayerSimulation)
                            {
                                //check energy
                                if (Inventory == null || !Inventory.CanWithdraw(GetCostForRace(race, overrideCostToken), false))
                                {
                                    return StartRaceResult.MissingEnergy;
                                }

                                // A previous race left in Finish or Quit is settled first. Its
                                // cost is charged and its rewards granted before the config is
                                // replaced below. The returned flag is not used.
                                if (this.__CurrentRacingConfig != null &&
                                    (this.__CurrentRacingConfig.raceState == RacingConfig.RaceState.Finish ||
                                     this.__CurrentRacingConfig.raceState == RacingConfig.RaceState.Quit))
                                {
                                    _ = this.CollectRaceReward();
                                }

                                // The car check is skipped for races with
                                // IgnoreRequirementIfCompleted and for special-event chapters. The
                                // car is looked up by carId and may be null when no row matches.
                                if (!race.IgnoreRequirementIfCompleted && raceChapter.Type != ChapterType.SpecialEvent && !race.IsValidForCar(Cars.Table.Where(c => c.Id == racingConfig.carId).FirstOrDefault(), raceChapter.campaign, this))
                                {
                                    return StartRaceResult.InvalidRace;
                                }
                            }

                            {
                                // The caller's own config object is stored and its state set to
                                // Start. Success is returned while the level is still loading.
                                this.__CurrentRacingConfig = racingConfig;
                                this.__CurrentRacingConfig.raceState = RacingConfig.RaceState.Start;
                                MoreAsync.FireAndForgetTask(LoadRace(race));
                            }

                            return StartRaceResult.Success;
                        }
                    }
                }

                return StartRaceResult.InvalidRace;
            }

            if (result != StartRaceResult.Success)
            {
                if (ShowFloatingTextOnFailStartRace)
                {
                    GameDll.World?.GetGlobalComponent<GameComponent>()?.RaiseGameError(new SimpleGameError("Failt to start a race (" + result.ToString()));
                }
            }

            return result;
        }

        /// <summary>
        /// Call this after playing the race event to setup the result of the race
        /// </summary>
        public void RaceResult(float AItime, float playerTime, int playerPos, RaceProg.RaceTrophy cheatTrophy, RacingConfig raceConfig = null)
        {
            // Starts at 0, so any outcome that doesn't set it resets the failure streak at the
            // end.
            var newContinousFailure = 0;
            var needToSetFailed = false;

            if (raceConfig != null)
            {
                this.__CurrentRacingConfig = raceConfig;//avoid doing it twice -> needed from endOfRaceMenu
            }
            // Stored before grading because the Derby branch reads it back from the config.
            this.__CurrentRacingConfig.position = playerPos;

            var currentRace = this.GetRaceChapter(this.__CurrentRacingConfig.chapterId).RaceList[this.__CurrentRacingConfig.raceIndex];
            var trophyCond = currentRace.ListTrophyConditions;

            var raceManager = this.World.EnumerateActiveComponents<RaceManager>().FirstOrDefault();

            var playerCarController = raceManager.GetPlayerCarController();

            // Total plus current controller time, in milliseconds.
            this.__CurrentRacingConfig.raceTime = playerCarController.TotalTimeInMilliseconds + playerCarController.TimeInMilliseconds;

            // With AI cars, the largest AI RaceTargetTime is used: the ordered list's last value,
            // times 1000. For example, 62.5 and 70 give 70000. Otherwise the race table's first
            // target time is used unscaled. With neither, the old value stays.
            if ((raceManager?.GetAICarsController(false)?.Count ?? 0) > 0)
            {
                this.__CurrentRacingConfig.targetTime = raceManager.GetAICarsController(false).Select(ai => ai.RaceTargetTime).OrderBy(t => t).LastOrDefault() * 1000;//to ms
            }
            else if ((raceManager.currentConfig?.Race?.TargetTime?.Count ?? 0) > 0)
            {
                this.__CurrentRacingConfig.targetTime = raceManager.currentConfig.Race.TargetTime.First();
            }
            var currentEvent = string.IsNullOrEmpty(this.__CurrentRacingConfig.SEId) ? null : this.TLE?.GetEventById<RacingEventBase>(this.__CurrentRacingConfig.SEId);

            this.__CurrentRacingConfig.raceState = RacingConfig.RaceState.Finish;

            var addCompletition = true;
            // An event race whose event is gone or ended gets no tiers and no Completition bit. A
            // cheat value otherwise wins over grading. A race without trophy conditions gets only
            // Completition.
            if (!string.IsNullOrEmpty(this.__CurrentRacingConfig.SEId) && (currentEvent == null || currentEvent.EndDate.IsPast()))
            {
                this.__CurrentRacingConfig.raceTrophies = default(RaceProg.RaceTrophy);
                addCompletition = false;// no completition, although TLE may be down
            }
            else if (cheatTrophy != default(RaceProg.RaceTrophy))
            {
                this.__CurrentRacingConfig.raceTrophies = cheatTrophy;
            }
            else if (trophyCond == null)
            {
                this.__CurrentRacingConfig.raceTrophies = default(RaceProg.RaceTrophy);
            }
            else
            {
                // Position modes treat the conditions as worst positions per tier. With Gold 1,
                // Silver 2 and Bronze 3, position 2 gives Bronze | Silver.
                switch (this.__CurrentRacingConfig.racingMode)
                {
                    case RacingMode.Faceoff:
                    case RacingMode.CatchUp:
                    case RacingMode.DragRace:
                        if (playerPos <= trophyCond.Gold)//first
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.AllPodium;
                        }
                        else if (playerPos <= trophyCond.Silver)//second
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.Bronze | RaceProg.RaceTrophy.Silver;
                        }
                        else if (playerPos <= trophyCond.Bronze)//last
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.Bronze;
                        }

                        // Finishing behind every opponent counts as a failure: with 3 opponents,
                        // position 4. The lose outro plays only with more than 2 opponents or Boss
                        // conditions; otherwise the win outro plays.
                        if (playerPos > currentRace.NumberOpponents)
                        {
                            newContinousFailure = this.ContinuousFailure + 1;

                            if (currentRace.NumberOpponents > 2 || currentRace.ListTrophyConditions.Id == "Boss")
                            {
                                needToSetFailed = true;
                            }
                        }
                        break;
                    case RacingMode.FaceOffBoss:
                        // Seconds behind the AI, so lower is better. Player 65000 ms against AI
                        // 62000 ms gives 3. With Gold 0, Silver 2 and Bronze 5 that earns Bronze
                        // only.
                        var diffSec = (playerTime - AItime) / 1000f;
                        if (diffSec <= trophyCond.Gold)//first
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.AllPodium;
                        }
                        else if (diffSec <= trophyCond.Silver)//second
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.Bronze | RaceProg.RaceTrophy.Silver;
                        }
                        else if (diffSec <= trophyCond.Bronze)//last
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.Bronze;
                        }
                        else
                        {
                            newContinousFailure = this.ContinuousFailure + 1;
                            needToSetFailed = true;
                        }

                        break;
                    // A higher AItime is better, and conditions are seconds scaled to ms. AItime
                    // 45000 against Gold 40 (40000) gives all podium tiers.
                    case RacingMode.TickingClock:
                        if (AItime >= trophyCond.Gold * 1000)//first
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.AllPodium;
                        }
                        else if (AItime >= trophyCond.Silver * 1000)//second
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.Bronze | RaceProg.RaceTrophy.Silver;
                        }
                        else if (AItime >= trophyCond.Bronze * 1000)//last
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.Bronze;
                        }
                        else
                        {
                            newContinousFailure = this.ContinuousFailure + 1;
                            needToSetFailed = true;
                        }
                        break;
                    case RacingMode.Derby:
                        if (this.__CurrentRacingConfig.position <= trophyCond.Gold)
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.AllPodium;
                        }
                        else if (this.__CurrentRacingConfig.position <= trophyCond.Silver)
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.Bronze | RaceProg.RaceTrophy.Silver;
                        }
                        else if (this.__CurrentRacingConfig.position <= trophyCond.Bronze)
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.Bronze;
                        }

                        // As in Faceoff, but the lose outro depends only on the opponent count,
                        // with no Boss check.
                        if (playerPos > currentRace.NumberOpponents)
                        {
                            newContinousFailure = this.ContinuousFailure + 1;

                            if (currentRace.NumberOpponents > 2)
                            {
                                needToSetFailed = true;
                            }
                        }

                        break;
                    // As in TickingClock, but AItime is compared with the conditions without
                    // scaling.
                    case RacingMode.StayInZone:
                        if (AItime >= trophyCond.Gold)//first
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.AllPodium;
                        }
                        else if (AItime >= trophyCond.Silver)//second
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.Bronze | RaceProg.RaceTrophy.Silver;
                        }
                        else if (AItime >= trophyCond.Bronze)//last
                        {
                            this.__CurrentRacingConfig.raceTrophies = RaceProg.RaceTrophy.Bronze;
                        }
                        else
                        {
                            newContinousFailure = this.ContinuousFailure + 1;
                            needToSetFailed = true;
                        }

                        // Completition is granted here only when AItime is positive.
                        addCompletition = AItime > 0;
                        break;
                    // Modes without grading rules get no tiers and count as a failure, but play
                    // the win outro.
                    default:
                        this.__CurrentRacingConfig.raceTrophies = default(RaceProg.RaceTrophy);
                        newContinousFailure = this.ContinuousFailure + 1;
                        break;
                }
            }

            // Added on top of the graded tiers, so a race lost by position still carries the
            // Completition bit (value 1).
            if (addCompletition)
            {
                this.__CurrentRacingConfig.raceTrophies |= RaceProg.RaceTrophy.Completition;
            }

            // The streak is written once, after grading. The outro follows the failure decision.
            this.ContinuousFailure = newContinousFailure;
            SetOutroSoundState(needToSetFailed);
        }

        /// <summary>
        /// The race's rewards for one trophy combination. For special events CollectRaceReward
        /// passes the config along. The default asks for Completition only.
        /// </summary>
        public BaseTokenTable GetRaceReward(ref Tuple<RaceChapter, RaceChapterProg, Race> raceInformations,
                                                RaceProg.RaceTrophy trophy = RaceProg.RaceTrophy.Completition,
                                                RacingConfig raceConfig = null)
        {
            var trophies = raceInformations.Item1.TrophiesList;
            // When TrophiesList is shorter than the race index, an empty table is returned. A null
            // list compares as false, so it goes on to the race's own rewards.
            if (trophies?.Count <= raceInformations.Item3.Index)
            {
                return new BaseTokenTable();
            }

            return raceInformations.Item3.GetTrophiesRewards(raceInformations.Item1, trophy, raceConfig);
        }

        /// <summary>
        /// True for every state but Undefined, including Start and Claimed.
        /// </summary>
        public bool HasARaceResult()
        {
            return this.__CurrentRacingConfig != null && this.__CurrentRacingConfig.raceState != RacingConfig.RaceState.Undefined;
        }

        /// <summary>
        /// Settles __CurrentRacingConfig once. It charges the entry cost for Finish and Quit, and
        /// for Finish only it grants new tiers, updates progress and deposits. Every path that
        /// reaches the end sets Claimed.
        /// </summary>
        public bool CollectRaceReward(int randSeed = 0, Action<bool, InventoryComponent.OperationResult> callback = null)
        {
            bool collected = false;
            randSeed = new Random().Next();
            InventoryComponent.OperationResult opResult = default;

            {
                // Only a finished or quit race is settled. In any other state the method just
                // marks Claimed and notifies with a default result.
                if (this.__CurrentRacingConfig != null && (this.__CurrentRacingConfig.raceState == RacingConfig.RaceState.Finish || this.__CurrentRacingConfig.raceState == RacingConfig.RaceState.Quit))
                {
                    var raceInfo = this.GetRaceInformations(this.__CurrentRacingConfig.chapterId, this.__CurrentRacingConfig.raceIndex);
                    var isSpecialEvent = raceInfo.Item1.Type == ChapterType.SpecialEvent;
                    // The completion reward is the base table; newly earned podium tier rewards
                    // are added to it below.
                    var reward = this.GetRaceReward(ref raceInfo, RaceProg.RaceTrophy.Completition, isSpecialEvent ? this.__CurrentRacingConfig : null);

                    Token overrideToken = null;
                    RacingEventBase evt = null;
                    {
                        // An event race whose event is missing or ended more than 10 s ago is
                        // closed as Claimed without charge or reward. Otherwise the event's energy
                        // token replaces the key token in the cost.
                        if (!string.IsNullOrEmpty(this.__CurrentRacingConfig.SEId))
                        {
                            evt = this.TLE?.GetEventById<RacingEventBase>(this.__CurrentRacingConfig.SEId);
                            if (evt == null || evt.EndDate.AddSeconds(10).IsPast()/*tolerance*/)
                            {
                                this.__CurrentRacingConfig.raceState = RacingConfig.RaceState.Claimed;
                                return false;
                            }

                            overrideToken = evt?.EventData?.EnergyToken?.Data;
                        }
                    }

                    var costToWithdrawRace = this.GetCostForRace(ref raceInfo, overrideToken);

                    // When the entry cost can't be withdrawn now, the race is closed as Claimed
                    // and its rewards are forfeited.
                    if (!this.Inventory.CanWithdraw(costToWithdrawRace, false))
                    {
                        this.__CurrentRacingConfig.raceState = RacingConfig.RaceState.Claimed;
                        return collected;
                    }

                    var opwithdawContext = new InventoryComponent.OperationContext(tokenTable: costToWithdrawRace,
                    reason: InventoryComponent.OperationContext.EReason.Racing, interaction: InventoryComponent.OperationContext.EInteraction.OnlyIfError);

                    Inventory.Withdraw(opwithdawContext);
                    // OnWithdrawKey is raised between activating and deactivating daily quests, so
                    // its handlers run while daily quests are active.
                    PlayerProgression._ActivateDailyQuests();
                    OnWithdrawKey?.Invoke(opwithdawContext);
                    PlayerProgression._DeactivateDailyQuests();
                    //dda log
                    new GameEvent("transaction")
                    .AddPlayerProgress(this.Player)
                    .AddTransaction("purchase", InventoryComponent.OperationContext.TRACK_RACING_START, isSpecialEvent ? "specialEvent_map" : raceInfo.Item1.Type == ChapterType.Series ? "career_map" : "trial_map")
                    .AddProduct("productsSpent", costToWithdrawRace, false)
                    .AddParam("productsReceived", new Product() { })
                    .Record();

                    // Quit stops after the charge and logging; progress and rewards follow only
                    // for Finish.
                    if (this.__CurrentRacingConfig.raceState == RacingConfig.RaceState.Finish)
                    {
                        var raceChapter = this.GetRaceChapter(this.__CurrentRacingConfig.chapterId);
                        var raceChapterProg = this.GetRaceProgression(raceChapter);
                        var raceProg = raceChapterProg.GetRaceProgress(this.__CurrentRacingConfig.raceIndex);

                        raceProg.SetTrophy(RaceProg.RaceTrophy.Completition);

                        var trophies = new List<RaceProg.RaceTrophy>() { RaceProg.RaceTrophy.Bronze, RaceProg.RaceTrophy.Silver, RaceProg.RaceTrophy.Gold };
                        foreach (var trophyEnum in trophies)
                        {
                            // A tier is rewarded when this run earned it and, outside special
                            // events, the race didn't hold it before, so each tier pays once per
                            // race. Special events pay every time. For example, earning all three
                            // tiers with Bronze already held adds the Silver and Gold rewards.
                            if ((this.__CurrentRacingConfig.raceTrophies & trophyEnum) == trophyEnum && (isSpecialEvent || !raceProg.HasTrophy(trophyEnum)))
                            {
                                var trophyReward = this.GetRaceReward(ref raceInfo, trophyEnum);
                                foreach (var trophyRewardEntry in trophyReward)
                                {
                                    reward.Add(trophyRewardEntry, false);
                                }

                                raceProg.SetTrophy(trophyEnum);

                                // Bronze on the last race of a Series chapter enters two CRM
                                // sections, the generic one and one named after the chapter.
                                if (raceChapter.Type == ChapterType.Series && trophyEnum == RaceProg.RaceTrophy.Bronze
                                    && this.__CurrentRacingConfig.raceIndex == raceChapter.RaceList.Count - 1)
                                {
                                    GameExt.GetGameCRM(base.GameObject.World)?.EnterSection("CareerChapterComplete");
                                    GameExt.GetGameCRM(base.GameObject.World)?.EnterSection("CareerChapterComplete_" + raceChapter.Id);
                                }
                            }
                        }

                        // The inventory is read before the deposit below. A blueprint marks a car
                        // upgrade when it lifts the player from below to at or above that car's
                        // next-rank cost. For example, need 10, hold 8, gain 3.
                        if (string.IsNullOrEmpty(this.__CurrentRacingConfig.newCarUpgradeAvailable))
                        {
                            foreach (var blueprintReward in reward.Where(r => r.Token.Type == Token.EType.Blueprint))
                            {
                                var inventoryQty = this.Inventory.GetToken(blueprintReward.Token);

                                ITokenTableEntry entry;
                                var carInfo = PlayerProgression.CarInfos.Where(ci =>
                                {
                                    var costTable = ci.NextRankCostTable;
                                    return ((entry = costTable.Where(ct => ct.Token == blueprintReward.Token).FirstOrDefault()) != null && entry.Amount > inventoryQty && entry.Amount <= inventoryQty + blueprintReward.Amount);
                                }).FirstOrDefault();

                                if (carInfo != null)
                                {
                                    this.__CurrentRacingConfig.newCarUpgradeAvailable = carInfo.Data.Id;
                                    break;
                                }
                            }
                        }

                        // A result without Bronze counts as lost.
                        this.LastRacePosition = this.__CurrentRacingConfig.position;
                        this.LastRaceWasLost = this.__CurrentRacingConfig.raceTrophies.HasFlag(RaceProg.RaceTrophy.Bronze) ? 0 : 1;

                        // Event races leave the last car unchanged.
                        if (evt == null)
                        {
                            this.LastCarUsedToRace = this.__CurrentRacingConfig.carId;
                        }

                        // After a win the summary counters are recounted from all chapters of that
                        // type rather than incremented.
                        if (this.LastRaceWasLost == 0)
                        {
                            if (raceChapter.Type == ChapterType.Series)
                            {
                                this.CareerTrophies = this.GetNbTrophiesForType(ChapterType.Series);
                                this.CareerProgress =
                                this.CareerRaceCompleted = RaceChapters.Table.Where(rc => rc.campaign?.Type == ChapterType.Series).Select(c => this.GetRaceProgression(c)?.__RaceProg?.Where(r => r.Value.HasBronze)?.Count()).Sum() ?? 0;
                            }
                            else if (raceChapter.Type == ChapterType.Trials)
                            {
                                this.TrialRaceCompleted = RaceChapters.Table.Where(rc => rc.campaign?.Type == ChapterType.Trials).Select(c => this.GetRaceProgression(c)?.__RaceProg?.Where(r => r.Value.HasBronze)?.Count()).Sum() ?? 0;
                            }
                        }

                        // The track record keeps the lowest raceTime, or the highest for
                        // TickingClock. Non-positive times are ignored.
                        var trackBestTimeProg = this.GetTrackProgression(raceChapter.RaceList[this.__CurrentRacingConfig.raceIndex]);
                        if ((trackBestTimeProg.BestTime < 0 ||
                            (this.__CurrentRacingConfig.racingMode != RacingMode.TickingClock ?
                            trackBestTimeProg.BestTime > this.__CurrentRacingConfig.raceTime :
                            trackBestTimeProg.BestTime < this.__CurrentRacingConfig.raceTime)) && this.__CurrentRacingConfig.raceTime > 0)
                        {
                            trackBestTimeProg.BestTime = this.__CurrentRacingConfig.raceTime;
                        }

                        // The per-race best for TickingClock stores targetTime × 1000 − raceTime
                        // and compares that. For example, 60 and 45000 give 15000. Other modes
                        // keep the lowest raceTime.
                        if ((raceProg.bestTime < 0 || (this.__CurrentRacingConfig.racingMode != RacingMode.TickingClock ?
                                                        raceProg.bestTime > this.__CurrentRacingConfig.raceTime :
                                                        raceProg.bestTime < this.__CurrentRacingConfig.targetTime * 1000 - this.__CurrentRacingConfig.raceTime))
                                                        && this.__CurrentRacingConfig.raceTime > 0)
                        {
                            raceProg.bestTime = (this.__CurrentRacingConfig.racingMode != RacingMode.TickingClock ?
                                                    this.__CurrentRacingConfig.raceTime :
                                                    this.__CurrentRacingConfig.targetTime * 1000 - this.__CurrentRacingConfig.raceTime);
                        }

                        // The deposit callback stores the result in opResult, which is passed to
                        // OnPostCollectRaceReward and the callback.
                        var opContextReward = new InventoryComponent.OperationContext(reward, InventoryComponent.OperationContext.EReason.Racing, InventoryComponent.OperationContext.EInteraction.None,
                            randSeed, false, null, true, null, false, "", null, null, null, true, null, null, null,
                            (InventoryComponent.OperationResult r) => { opResult = r; });
                        Inventory.Deposit(opContextReward);

                        collected = true;

                        // The event score is copied from the inventory's score token into the
                        // saved event. The running event component also gets it when it is the
                        // current mini-game with the same data id.
                        if (evt?.SaveEvent != null && evt?.EventData?.ScoreToken?.Data != null)
                        {
                            var compo = EventExtensions.CurrentMiniGameComponent(this.World) as RacingEventComponent;
                            if (compo is RacingEventComponent eventComponent && eventComponent.__DataId == evt.Id)
                            {
                                eventComponent.SetScore(this.Inventory.GetToken(evt.EventData.ScoreToken.Data));
                            }
                            evt.SaveEvent.Score = this.Inventory.GetToken(evt.EventData.ScoreToken.Data);
                        }
                    }
                }
            }

            // Marking Claimed makes a second call find nothing to settle.
            if (this.__CurrentRacingConfig != null)
            {
                this.__CurrentRacingConfig.raceState = RacingConfig.RaceState.Claimed;
            }

            this.OnPostCollectRaceReward?.Invoke(opResult);
            callback?.Invoke(collected, opResult);
            return collected;
        }

        /// <summary>
        /// The state of each milestone is Claimed when its id was claimed, Locked when it needs
        /// more trophies than GetNbTrophies reports, and Available otherwise. For example, 30
        /// required with 25 held is Locked.
        /// </summary>
        public List<MilestoneData> GetMilestones()
        {
            var res = new List<MilestoneData>();
            var milestones = CampaignMilestonesDict.GetMilestones("MilestonesReward");
            if (milestones?.Count > 0)
            {
                var trophyCount = this.GetNbTrophies();
                foreach (var chapter in milestones)
                {
                    res.Add(new MilestoneData(chapter.Id,
                                              chapter.RewardsData.GetRewards(null, null, RaceProg.RaceTrophy.All, null, false),
                                              chapter.TrophiesCnt,
                                              MilestoneClaimed.Contains(chapter.Id) ? MilestoneData.MilestoneState.Claimed : chapter.TrophiesCnt > trophyCount ? MilestoneData.MilestoneState.Locked : MilestoneData.MilestoneState.Available));
                }
            }

            return res;
        }

        /// <summary>
        /// Skips ids already claimed or unknown. Rewards of the rest go out in one deposit after
        /// one analytics event per milestone. With nothing to claim, an empty table is deposited.
        /// </summary>
        public void ClaimMilestoneReward(List<string> ids)
        {
            var milestones = CampaignMilestonesDict.GetMilestones("MilestonesReward");
            if (milestones == null)
            {
                return;
            }

            var rewardsToClaim = new BaseTokenTable();
            foreach (var id in ids)
            {
                if (MilestoneClaimed.Contains(id))
                {
                    continue;
                }

                var milestone = milestones.Where(md => md.Id == id).FirstOrDefault();
                if (milestone == null)
                {
                    continue;
                }

                var rewardsList = milestone.RewardsData.GetRewards(null, null, RaceProg.RaceTrophy.All, null, false);
                foreach (var chapterReward in rewardsList)
                {
                    rewardsToClaim.Add(chapterReward, false);
                }
                MilestoneClaimed.Add(id);

                //dda log
                new GameEvent("transaction")
                .AddPlayerProgress(this.Player)
                .AddTransaction("trade", "achievement")
                .AddProduct("productsReceived", rewardsList, false)
                .AddProduct("productsSpent")
                .AddParam("achievementType", "achievementRaceMilestones")
                .AddParam("achievementID", id)
                .AddParam("achievementName", milestone.Rewards)
                    .Record();
            }

            var opContextReward = new InventoryComponent.OperationContext(tokenTable: rewardsToClaim,
                reason: InventoryComponent.OperationContext.EReason.Racing);
            Inventory.Deposit(opContextReward);
        }

        public MilestoneData.MilestoneState IsCompletitionRewardReadyToCLaim(string chapterId)
        {
            return this.IsCompletitionRewardReadyToCLaim(this.GetRaceChapter(chapterId));
        }
        /// <summary>
        /// The flag set on claim makes this Claimed. Series chapters need Bronze on their last
        /// race. Other chapters need every potential trophy, for example 15 of 15.
        /// </summary>
        public MilestoneData.MilestoneState IsCompletitionRewardReadyToCLaim(RaceChapter chapter)
        {
            var progress = this.GetRaceProgression(chapter);
            if (progress != null)
            {
                if (!progress.hasCLaimCompletitionReward)
                {
                    if (chapter.Type != ChapterType.Series)
                        return (progress.GetTrophiesCnt() >= chapter.PotentialTrophyCnt) ? MilestoneData.MilestoneState.Available : MilestoneData.MilestoneState.Locked;
                    else
                        return progress.HasRaceProgress(chapter.RaceList.Count - 1) ? MilestoneData.MilestoneState.Available : MilestoneData.MilestoneState.Locked;
                }

                return MilestoneData.MilestoneState.Claimed;
            }

            return MilestoneData.MilestoneState.Locked;
        }

        /// <summary>
        /// Only an Available reward is paid. The flag is set after the deposit, which keeps the
        /// reward to one claim per chapter.
        /// </summary>
        public void ClaimChapterCompletitionReward(string chapterId)
        {
            var chapter = this.GetRaceChapter(chapterId);
            if (IsCompletitionRewardReadyToCLaim(chapter) != MilestoneData.MilestoneState.Available)
            {
                return;
            }

            var reward = chapter.CompletitionRewardVal?.GetRewards(false);
            if (reward?.Count <= 0)
            {
                return;
            }

            var opContextReward = new InventoryComponent.OperationContext(tokenTable: reward,
                reason: InventoryComponent.OperationContext.EReason.Racing);
            //DDA
            new GameEvent("transaction")
            .AddPlayerProgress(this.Player)
            .AddTransaction("careerMapReward", chapterId, "career_map")
            .AddParam("productsSpent", new Product())
            .AddProduct("productsReceived", reward, false)
            .Record();

            Inventory.Deposit(opContextReward);
            this.GetRaceProgression(chapter).hasCLaimCompletitionReward = true;
        }

        /// <summary>
        /// Sets flags directly, with no rewards, counters or cost. All includes Completition, while
        /// AllPodium does not. An empty chapterId covers every chapter in the table. Without an
        /// await the whole method runs synchronously.
        /// </summary>
        private async Task<bool> _DEBUG_CompleteAllRace(string chapterId, RaceProg.RaceTrophy trophy = RaceProg.RaceTrophy.All)
        {
            if (!string.IsNullOrEmpty(chapterId))
            {
                var chapter = GetRaceChapter(chapterId);
                var chapterProg = chapter != null ? GetRaceProgression(chapter) : null;

                if (chapterProg != null)
                {
                    for (int i = 0; i < chapter.RaceList.Count; i++)
                    {
                        chapterProg.GetRaceProgress(i).SetTrophy(trophy);
                    }
                }
            }
            else
            {
                foreach (var c in RaceChapters.Table)
                {
                    var chapter = GetRaceChapter(c.Id);
                    var chapterProg = chapter != null ? GetRaceProgression(chapter) : null;

                    if (chapterProg != null)
                    {
                        for (int i = 0; i < chapter.RaceList.Count; i++)
                        {
                            chapterProg.GetRaceProgress(i).SetTrophy(trophy);
                        }
                    }
                }
            }

            return true;
        }

        public void DEBUG_CompleteAllRace(string chapterId, RaceProg.RaceTrophy trophy = RaceProg.RaceTrophy.All)
        {
            MoreAsync.FireAndForgetTask(_DEBUG_CompleteAllRace(chapterId, trophy));
        }

        /// <summary>
        /// Gives the trophy to the last unlocked race of the last unlocked chapter and deposits the
        /// rewards of its podium tiers. Then it adjusts the player so the next race's first failed
        /// requirement is met.
        /// </summary>
        private async Task<bool> _DEBUG_CompleteNextRace(RaceCampaign campaign, RaceProg.RaceTrophy trophy = RaceProg.RaceTrophy.All)
        {
            // The chapter is looked up by the id of the campaign's chapter entry at the last
            // unlocked index.
            var chapter = GetRaceChapter(campaign.ChaptersList[GetLastChapterIndexUnlocked(campaign)].RaceChapterID);
            var chapterProg = chapter != null ? GetRaceProgression(chapter) : null;

            if (chapterProg != null)
            {
                var currentRace = GetLastRaceIndexUnlocked(campaign.ChaptersList[GetLastChapterIndexUnlocked(campaign)].RaceChapterID);

                var raceProg = chapterProg.GetRaceProgress(currentRace);
                raceProg.SetTrophy(trophy);

                var trophies = new List<RaceProg.RaceTrophy>() { RaceProg.RaceTrophy.Bronze, RaceProg.RaceTrophy.Silver, RaceProg.RaceTrophy.Gold };

                var raceInfo = new Tuple<RaceChapter, RaceChapterProg, Race>(chapter, chapterProg, chapter.RaceList[currentRace]);
                var rewards = new BaseTokenTable();
                foreach (var trophyEnum in trophies)
                {
                    // Only the podium tiers contained in trophy are rewarded; Completition adds
                    // none here.
                    if ((trophyEnum & trophy) == trophyEnum)
                    {
                        var trophyReward = GetRaceReward(ref raceInfo, trophyEnum);
                        foreach (var reward in trophyReward)
                        {
                            rewards.Add(reward, false);
                        }
                    }
                }
                var opContextReward = new InventoryComponent.OperationContext(tokenTable: rewards, reason: InventoryComponent.OperationContext.EReason.Racing);
                Inventory.Deposit(opContextReward);

                // Matched by the race's Index rather than list position.
                Race nextRaceInChapter = campaign.ChaptersList[GetLastChapterIndexUnlocked(campaign)].RaceList.Where(r => r.Index == currentRace + 1).FirstOrDefault();

                //unlock newCarReq in campaign
                if (currentRace < campaign.ChaptersList[GetLastChapterIndexUnlocked(campaign)].RaceList.Count - 1)
                {
                    // One requirement is handled. PP raises a matching unlocked car to the
                    // required rating, class unlocks a car of that class and lifts the cheat level
                    // to its unlock level, and a missing car is unlocked.
                    var reason = chapter.RaceList[currentRace + 1].ValidateRequirement(chapter, this);
                    switch (reason)
                    {
                        case Race.EInvalidRaceReason.InsuffisantPP:
                            var infoPP = GetCarInfo(PlayerProgression.CarInfos.Where(ci => ((PlayerProgressionComponent.CarInfo)ci).IsUnlocked
                                && (nextRaceInChapter.CarClassRequired?.Length == 0 || ci.Data.CarClass.Id == nextRaceInChapter.CarClassRequired)).FirstOrDefault()?.Data.CarID);
                            if (infoPP != null)
                            {
                                infoPP.SetStatsForPPValue(nextRaceInChapter.PlayerCarPPRequired);
                            }
                            break;

                        case Race.EInvalidRaceReason.InvalidCarClass:
                            var infoClass = GetCarInfo(Cars.Table.Where(c => nextRaceInChapter.CarClassRequired == c.CarClass.Id).FirstOrDefault().CarID);
                            var cheatComponent = GameExt.FindComponent<ProfileCheatComponent>(this.World.Root, GameExt.FindDirection.Leaf);
                            if (infoClass != null && cheatComponent != null)
                            {
                                PlayerProgression.DEBUG_UnlockCar(infoClass);
                                if (cheatComponent.Level < infoClass.Data.Token.UnlockLevel)
                                {
                                    cheatComponent?.SetLevel(infoClass.Data.Token.UnlockLevel);
                                }
                            }
                            break;

                        case Race.EInvalidRaceReason.MissingCar:
                            var infoCar = PlayerProgression.CarInfos.Where(c => c.Data.CarID == nextRaceInChapter.CarIdRequired).FirstOrDefault();
                            if (infoCar != null)
                            {
                                PlayerProgression.DEBUG_UnlockCar(infoCar);
                            }
                            break;
                    }
                }
            }

            return true;
        }

        public void DEBUG_CompleteNextRace(RaceCampaign campaign, RaceProg.RaceTrophy trophy = RaceProg.RaceTrophy.All)
        {
            MoreAsync.FireAndForgetTask(_DEBUG_CompleteNextRace(campaign, trophy));
        }

        /// <summary>
        /// Debug entry points for one campaign id. CompleteNextRace gives All, G gives AllPodium, S
        /// gives Bronze | Silver and B gives Bronze. An unknown id yields null, which
        /// CompleteNextRaceTrophies ignores.
        /// </summary>
        [DebugAttribute("Racing")] public static void CompleteNextRace([DebugMethodParam("Campaigns")] string campaignId)
        {
            GameApplication gameApp = GameApplication.Instance;
            if (gameApp == null)
                return;

            World world = gameApp.World;
            if (world == null)
                return;

            world.EnumerateActiveComponents<RacingProgression>().FirstOrDefault()?.CompleteNextRaceTrophies(RaceCampaigns.Table.Where(c => c.RaceCampaignID == campaignId).FirstOrDefault(), RaceProg.RaceTrophy.All);
        }

        [DebugAttribute("Racing")] public static void CompleteNextRaceG([DebugMethodParam("Campaigns")] string campaignId)
        {
            GameApplication gameApp = GameApplication.Instance;
            if (gameApp == null)
                return;

            World world = gameApp.World;
            if (world == null)
                return;

            world.EnumerateActiveComponents<RacingProgression>().FirstOrDefault()?.CompleteNextRaceTrophies(RaceCampaigns.Table.Where(c => c.RaceCampaignID == campaignId).FirstOrDefault(), RaceProg.RaceTrophy.AllPodium);
        }

        [DebugAttribute("Racing")] public static void CompleteNextRaceS([DebugMethodParam("Campaigns")] string campaignId)
        {
            GameApplication gameApp = GameApplication.Instance;
            if (gameApp == null)
                return;

            World world = gameApp.World;
            if (world == null)
                return;

            world.EnumerateActiveComponents<RacingProgression>().FirstOrDefault()?.CompleteNextRaceTrophies(RaceCampaigns.Table.Where(c => c.RaceCampaignID == campaignId).FirstOrDefault(), RaceProg.RaceTrophy.Bronze | RaceProg.RaceTrophy.Silver);
        }

        [DebugAttribute("Racing")] public static void CompleteNextRaceB([DebugMethodParam("Campaigns")] string campaignId)
        {
            GameApplication gameApp = GameApplication.Instance;
            if (gameApp == null)
                return;

            World world = gameApp.World;
            if (world == null)
                return;

            world.EnumerateActiveComponents<RacingProgression>().FirstOrDefault()?.CompleteNextRaceTrophies(RaceCampaigns.Table.Where(c => c.RaceCampaignID == campaignId).FirstOrDefault(), RaceProg.RaceTrophy.Bronze);
        }

        /// <summary>
        /// Maps each campaign id to itself, boxed as object.
        /// </summary>
        private static Dictionary<string, object> Campaigns { get { return RaceCampaigns.Table.ToDictionary(c => c.RaceCampaignID, c => (object)c.RaceCampaignID); } }

        public void CompleteNextRaceTrophies(RaceCampaign campaign, RaceProg.RaceTrophy trophy = RaceProg.RaceTrophy.All)
        {
            if (campaign != null)
            {
                this.DEBUG_CompleteNextRace(campaign, trophy);
            }
        }

        /// <summary>
        /// Reads the chapter of the current config, so a config must exist.
        /// </summary>
        public RaceChapter GetRaceChapter()
        {
            return this.GetRaceChapter(this.__CurrentRacingConfig.chapterId);
        }

        /// <summary>
        /// Searches the table including generated chapters. Null when no id matches.
        /// </summary>
        public RaceChapter GetRaceChapter(string chapterId)
        {
            var chapter = RaceChapters.TableWithGenerated.FirstOrDefault(rc => rc.RaceChapterID == chapterId);

            return chapter;
        }

        public RaceTrackProg GetTrackProgression(Race race)
        {
            return this.GetTrackProgression(race.Track.Id, race.RacingMode, race.NumLap);
        }


        /// <summary>
        /// The key is the track id followed by the mode name, for example "abc" and Derby give
        /// "abcDerby". Missing keys get a new entry with -1.
        /// </summary>
        public RaceTrackProg GetTrackProgression(string trackId, RacingMode mode, int nbLaps)
        {
            RaceTrackProg prog;
            var key = string.Format("{0}{1}", trackId, mode);
            // The lap count is appended only when it isn't 2, so 3 laps give "abcDerby3".
            if (nbLaps != 2) key += nbLaps;

            this.__RaceTrackProgression.TryGetValue(key, out prog);
            if (prog == null)
            {
                prog = new RaceTrackProg();
                this.__RaceTrackProgression.Add(key, prog);
            }

            return prog;
        }

        /// <summary>
        /// Adds an empty entry on first access, so the result is never null.
        /// </summary>
        public RaceChapterProg GetRaceProgression(RaceChapter raceChapter)
        {
            RaceChapterProg prog = null;
            this.__RaceProgression.TryGetValue(raceChapter.RaceChapterID, out prog);
            if (prog == null)
            {
                prog = new RaceChapterProg();
                this.__RaceProgression.Add(raceChapter.RaceChapterID, prog);
            }

            return prog;
        }

        public void RemoveRaceProgression(RaceChapter raceChapter)
        {
            if (this.__RaceProgression.ContainsKey(raceChapter.RaceChapterID))
            {
                this.__RaceProgression.Remove(raceChapter.RaceChapterID);
            }
        }


        /// <summary>
        /// Null chapter gives all three items null. An out-of-range index gives a null race. Asking
        /// creates the chapter's progress entry.
        /// </summary>
        public Tuple<RaceChapter, RaceChapterProg, Race> GetRaceInformations(string chapterId, int raceIndex)
        {
            var raceChapter = this.GetRaceChapter(chapterId);

            RaceChapterProg raceChapterProg = null;
            Race race = null;

            if (raceChapter != null)
            {
                raceChapterProg = this.GetRaceProgression(raceChapter);
                if (raceChapter.RaceList.Count > raceIndex && raceChapterProg != null)
                {
                    race = raceChapter.RaceList.ElementAt(raceIndex);
                }
                else
                {
                    if (raceChapter.RaceList.Count > raceIndex)
                    {
                        race = raceChapter.RaceList.ElementAt(raceIndex);
                    }
                }
            }

            return new Tuple<RaceChapter, RaceChapterProg, Race>(raceChapter, raceChapterProg, race);
        }

        public BaseTokenTable GetCostForRace(ref Tuple<RaceChapter, RaceChapterProg, Race> raceInformations, Token overrideCostToken = null)
        {
            return this.GetCostForRace(raceInformations.Item3, overrideCostToken);
        }

        /// <summary>
        /// One entry: the key token, or the override token, times the race's EntryCost.
        /// </summary>
        public BaseTokenTable GetCostForRace(Race race, Token overrideCostToken = null)
        {
            var costToWithdrawRace = new BaseTokenTable();
            costToWithdrawRace.Add(overrideCostToken == null ? Token.KeyToken : overrideCostToken, race.EntryCost);
            return costToWithdrawRace;
        }

        /// <summary>
        /// Pays only for a race at or before the last unlocked index. An unknown chapter gives -1,
        /// so nothing is withdrawn.
        /// </summary>
        public void PayForRace(string chapterId, int raceIndex)
        {
            var unlockedRace = this.GetLastRaceIndexUnlocked(chapterId);
            var raceInfo = this.GetRaceInformations(chapterId, raceIndex);

            // Errors alone are shown to the player, and OnRacePaid fires only when the withdrawal
            // succeeds.
            if (unlockedRace >= raceIndex)
            {
                var costToUnlockRace = this.GetCostForRace(ref raceInfo, null);

                var opContext = new InventoryComponent.OperationContext(tokenTable: costToUnlockRace, reason: InventoryComponent.OperationContext.EReason.Racing,
                    interaction: InventoryComponent.OperationContext.EInteraction.OnlyIfError,
                    callback: (success) =>
                    {
                        if (success)
                        {
                            var raceProg = this.GetRaceProgression(raceInfo.Item1);
                            // After payment, OnRacePaid fires for the paid race.
                            OnRacePaid?.Invoke(raceInfo.Item2, raceInfo.Item1);
                        }
                    });

                Inventory.Withdraw(opContext);

            }
        }



        /// <summary>
        /// Uses the first campaign of that type valid for the class. It returns total races, the
        /// summed last unlocked indices and their ratio. For example, two 5-race chapters at
        /// indices 4 and 1 give (10, 5, 0.5).
        /// </summary>
        public Tuple<int, int, float> GetRaceRogression(CarClass carClass, ChapterType chapterType)
        {
            var result = 0;
            int totalRacesCnt = 0;

            var campaign = RaceCampaigns.Table.Where(c => c.Type == chapterType && c.IsValidForClass(carClass.CarClassID)).FirstOrDefault();

            var campaignChapters = campaign?.ChaptersList;
            if (campaignChapters != null)
            foreach (var raceChapter in campaignChapters)
            {
                result += this.GetLastRaceIndexUnlocked(raceChapter.RaceChapterID);
                totalRacesCnt += raceChapter.RaceList.Count();
            }

            // A finished 5-race chapter adds only 4, since the unlocked index is clamped to the
            // last race.
            return new Tuple<int, int, float>(totalRacesCnt, result, result != 0 ? ((float)result / (float)totalRacesCnt) : 0f);
        }

        public float GetRaceRogression(RaceChapter raceChapter)
        {
            var result = this.GetLastRaceIndexUnlocked(raceChapter.RaceChapterID);
            int totalRacesCnt = raceChapter.RaceList.Count();

            return result != 0 ? ((float)result / (float)totalRacesCnt) : 0f;
        }

        /// <summary>
        /// The next race after the highest one with Bronze, clamped to the last index. It is 0 when
        /// nothing is done, and -1 for an unknown chapter or an empty one without progress.
        /// </summary>
        public int GetLastRaceIndexUnlocked(string chapterId)
        {
            var chapter = GetRaceChapter(chapterId);
            if (chapter != null)
            {
                var chapterProgression = this.GetRaceProgression(chapter);
                if (chapterProgression?.__RaceProg?.Count > 0)
                {
                    // Bronze on t0, t1 and t2 of a 5-race chapter gives 3; Bronze on t4 clamps to
                    // 4.
                    var allRaceIdWithBrnze = chapterProgression.__RaceProg.Where(r => r.Value.HasBronze).Select(r => int.Parse(r.Key.Substring(1)));
                    return GameMath.Clamp(allRaceIdWithBrnze.Count() > 0 ? allRaceIdWithBrnze.Max() + 1 : 0, 0, chapter.RaceList.Count - 1);//menu unlocked, user has to trigger the first race
                }
                else if (chapter.RaceList.Count > 0)
                {
                    return 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Chapters whose first race has Bronze move the result forward. The first chapter after
        /// them whose first race passes its requirement, or only lacks a token, is the answer. For
        /// example, done, open, locked gives 1. A null campaign gives 0.
        /// </summary>
        public int GetLastChapterIndexUnlocked(RaceCampaign campaign)
        {
            int result = 0;
            if (campaign == null)
            {
                return 0;
            }
            var chapters = campaign.ChaptersList;
            for (int i = 0; i < chapters.Count; i++)
            {
                RaceChapter currentChapter = chapters[i];
                RaceChapter raceChapter = GetRaceChapter(currentChapter.Id);
                RaceChapterProg progression = GetRaceProgression(raceChapter);
                // Reading progress here creates entries for chapters not yet touched.
                if (progression.HasRaceProgress(0))
                {
                    result = i;
                    continue;
                }

                Race.EInvalidRaceReason reason = currentChapter.RaceList[0].ValidateRequirement(currentChapter, this);
                if (reason == Race.EInvalidRaceReason.None
                    || reason == Race.EInvalidRaceReason.MissingToken)
                {
                    result = i;
                    break;
                }
                continue;
            }

            return result;
        }

        /// <summary>
        /// Collects per-race potential rewards of one token over the base chapter table, leaving
        /// generated chapters out.
        /// </summary>
        public List<PotentialRewardForRace> GetAllRacesForToken(Token blueprint)
        {
            var result = new List<PotentialRewardForRace>();
            var chapters = RaceChapters.Table.ToList();
            foreach (var chapter in chapters)
            {
                result = result.Concat(this.GetChapterRewards<PotentialRewardForRace>(chapter, blueprint)).ToList();
            }

            return result;
        }

        /// <summary>
        /// Plain entries merge across races, giving one total per blueprint token for the chapter.
        /// </summary>
        public List<PotentialReward> GetAllBlueprintForChapter(RaceChapter chapter)
        {
            return this.GetChapterRewards<PotentialReward>(chapter, typeFilter: Token.EType.Blueprint);
        }

        public List<PotentialRewardForRace> GetAllBlueprintForChapterByRace(RaceChapter chapter)
        {
            var result = new List<PotentialRewardForRace>();
            return this.GetChapterRewards<PotentialRewardForRace>(chapter, typeFilter: Token.EType.Blueprint);
        }

        /// <summary>
        /// Only races with a matching TrophiesList entry are read. Where calls MergeIfPossible
        /// lazily and FirstOrDefault stops at the first true, so a reward merges into at most one
        /// entry.
        /// </summary>
        private List<T> GetChapterRewards<T>(RaceChapter chapter, Token tokenFilter = null, Token.EType typeFilter = Token.EType.UNKNOWN)
            where T : PotentialReward, new()
        {
            var rewards = new List<T>();

            var raceCount = Ixtarex.Engine.GameMath.Min(chapter.RaceList.Count, chapter.TrophiesList.Count);
            RaceChapterProg chapterProgress = this.GetRaceProgression(chapter);
            for (int i = 0; i < raceCount; i++)
            {
                var raceRewards = this.GetRaceRewards<T>(chapter, chapter.RaceList[i], chapterProgress, tokenFilter, typeFilter);
                foreach (var raceReward in raceRewards)
                {
                    var mergeWithTheSameReward = rewards.Where(pr => pr.MergeIfPossible(raceReward)).FirstOrDefault();
                    if (mergeWithTheSameReward == null)
                    {
                        rewards.Add(raceReward);
                    }
                }
            }
            return rewards;
        }

        /// <summary>
        /// Rewards of tiers already held are counted as earned and potential. Rewards of podium
        /// tiers not yet held count as potential only. A tokenFilter takes precedence over the type
        /// filter.
        /// </summary>
        private List<T> GetRaceRewards<T>(RaceChapter chapter, Race race, RaceChapterProg chapterProgress = null,
            Token tokenFilter = null, Token.EType typeFilter = Token.EType.Blueprint)
            where T : PotentialReward, new()
        {
            var rewards = new List<T>();
            chapterProgress = chapterProgress != null ? chapterProgress : this.GetRaceProgression(chapter);
            // This creates the race's progress entry when absent. The held flags include
            // Completition, so completion rewards count as earned.
            var raceProgress = (RaceProg.RaceTrophy)(chapterProgress?.GetRaceProgress(race.Index).trophies ?? 0);
            var rewardTable = race.GetTrophiesRewards(chapter, raceProgress);

            foreach (var reward in rewardTable.Where(r => tokenFilter == null ?
                (typeFilter == Token.EType.UNKNOWN || r.Token.Type == typeFilter) : r.Token == tokenFilter))
            {
                var newReward = new T();
                newReward.SetData(reward.Token, reward.Amount, reward.Amount, race, chapter);
                var mergeWithTheSameReward = rewards.Where(pr => pr.MergeIfPossible(newReward)).FirstOrDefault();
                if (mergeWithTheSameReward == null)
                {
                    rewards.Add(newReward);
                }
            }

            // The mask leaves only missing podium tiers. For example, with Bronze held worth 2
            // blueprints, and Silver 3 and Gold 5 missing, the merged entry reads 2/10.
            rewardTable = race.GetTrophiesRewards(chapter, ~raceProgress & (RaceProg.RaceTrophy.Bronze | RaceProg.RaceTrophy.Silver | RaceProg.RaceTrophy.Gold));

            foreach (var reward in rewardTable.Where(r => tokenFilter == null ?
                (typeFilter == Token.EType.UNKNOWN || r.Token.Type == typeFilter) : r.Token == tokenFilter))
            {
                var newReward = new T();
                newReward.SetData(reward.Token, 0, reward.Amount, race, chapter);
                var mergeWithTheSameReward = rewards.Where(pr => pr.MergeIfPossible(newReward)).FirstOrDefault();
                if (mergeWithTheSameReward == null)
                {
                    rewards.Add(newReward);
                }
            }

            return rewards;
        }

        public int GetNbPotentialTrophies()
        {
            return this.GetNbPotentialTrophiesForType(ChapterType.Series) + this.GetNbPotentialTrophiesForType(ChapterType.Trials);
        }

        /// <summary>
        /// Adds PotentialTrophyCnt over chapters whose campaign has this type.
        /// </summary>
        public int GetNbPotentialTrophiesForType(ChapterType type)
        {
            var result = 0;
            var chapters = RaceChapters.Table.Where(rc => rc.campaign?.Type == type).ToList();
            foreach (var chapter in chapters)
            {
                result += this.GetNbPotentialTrophiesForChapter(chapter);
            }

            return result;
        }

        public int GetNbPotentialTrophiesForChapter(RaceChapter chapter)
        {
            return chapter?.PotentialTrophyCnt ?? 0;
        }

        /// <summary>
        /// Counts podium tiers in Series and Trials chapters only; other chapter types add nothing.
        /// </summary>
        public int GetNbTrophies()
        {
            return this.GetNbTrophiesForType(ChapterType.Series) + this.GetNbTrophiesForType(ChapterType.Trials);
        }

        public int GetNbTrophiesForType(ChapterType type)
        {
            var result = 0;
            var chapters = RaceChapters.Table.Where(rc => rc.campaign?.Type == type).ToList();
            foreach (var chapter in chapters)
            {
                result += this.GetNbTrophiesForChapter(chapter);
            }

            return result;
        }

        /// <summary>
        /// Podium tiers over all Trials chapters.
        /// </summary>
        public int GetNbTrophiesTrials()
        {
            int trophiesCnt = 0;

            var chapterTrial = RaceChapters.Table.Where(rc => rc.campaign.Type == ChapterType.Trials).ToList();
            foreach (var c in chapterTrial)
            {
                var chapter = this.GetRaceProgression(c);
                trophiesCnt += chapter != null ? chapter.GetTrophiesCnt() : 0;
            }

            return trophiesCnt;
        }
        /// <summary>
        /// Same as the Trials count, limited to chapters whose CarClassRef id matches the class.
        /// </summary>
        public int GetNbTrophiesTrialsByClass(CarClass carClass)
        {
            int trophiesCnt = 0;

            var chapterTrial = RaceChapters.Table.Where(rc => rc.campaign.Type == ChapterType.Trials).Where(rc => rc.CarClassRef.Id == carClass.Id).ToList();
            foreach (var c in chapterTrial)
            {
                var chapter = this.GetRaceProgression(c);
                trophiesCnt += chapter != null ? chapter.GetTrophiesCnt() : 0;
            }

            return trophiesCnt;
        }

        public int GetNbTrophiesForChapter(RaceChapter chapter)
        {
            var chapterProg = this.GetRaceProgression(chapter);
            return chapterProg != null ? chapterProg.GetTrophiesCnt() : 0;
        }

        /// <summary>
        /// Series races unlock by total trophies against TrophyRequired, and Trials by whether the
        /// chapter's player car is unlocked. Other types are open, and a missing chapter is locked.
        /// </summary>
        public bool IsRaceIsUnlocked(ref Tuple<RaceChapter, RaceChapterProg, Race> raceInformations)
        {
            var raceChapter = raceInformations.Item1;
            var raceInfo = raceInformations.Item3;

            if (raceChapter != null)
            {
                if (raceChapter.Type == ChapterType.Series)
                {
                    return GetNbTrophies() >= raceInfo.TrophyRequired;
                }
                else if (raceChapter.Type == ChapterType.Trials)
                {
                    return this.GetCarInfo(raceChapter.PlayerCarID)?.IsUnlocked ?? false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Compared with QtyFailsToTriggerTuto of the "Default" row. For example, with a limit of 3
        /// the third failure in a row returns true once and resets the streak to 0.
        /// </summary>
        public bool IsContinuousFailureOverLimit()
        {
            if (this.ContinuousFailure >= RacingGlobalVariables.Table.Where(v => v.Id == "Default").FirstOrDefault().QtyFailsToTriggerTuto)
            {
                this.SetContinuousFailure(0);
                return true;
            }
            return false;
        }
    }
}
