/*
 * Runs a racing event in which each cup offers a rolled set of drivers. Spending a driver token
 * starts a race. Once every driver of a cup is spent, the cup goes on cooldown until a scheduled
 * reroll or a paid skip. On the server, StartEvent builds the cups, RunEvent schedules their
 * rerolls, and Stop/Clean/Pause cancel those rerolls and clear the data. Cups reach clients
 * through manually synced properties that turn each Cup into a SlimCup and back. A race is
 * launched by putting a RaceConfig in UserData and loading the race level. HandleRaceResult later
 * takes a RaceResults from UserData, adds its score and merges its best times into histories keyed
 * by cup, race and car.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Game.Data;
using Game.Data.Extensions;
using Game.Data.MiniGameEvents;
using Game.Data.MiniGameEvents.Common;
using Game.Data.MiniGameEvents.Extensions;
using Game.Data.MiniGameEvents.Helpers;
using Game.Data.Tutorial;

using Game.Components.Gameplay.Buildings.Events;
using Game.Components.CRM;
using Game.Components.PlayerProfile;

using Game.Utils;
using Game.Attributes;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;

using Ixtarex.Engine;
using Ixtarex.Util;
using Game.UI;

namespace Game.Components.Gameplay.MiniGames.Events
{
    /// <summary>
    /// Event component for the speed control mini-game. Besides the event lifecycle overrides, it
    /// implements ITokenConverter so the inventory can turn the event's converted token into random
    /// rewards while the event runs.
    /// </summary>
    [Component("MiniGames/Events/", false)]
    public class SpeedControlEventComponent : EventComponent, ITokenConverter
    {
        //==============================================
        // Constants
        //==============================================

        internal static readonly TimeSpan FAST_CUP_COOLDOWN = new TimeSpan(0, 3, 0);

        //==============================================
        // Nested Types
        //==============================================

        public enum ESpeedControlState
        {
            /// <summary>
            /// Set by StartEvent once the cups are built.
            /// </summary>
            InProgress,
            /// <summary>
            /// Set by StopEvent before cooldown updates are cancelled and all cup data is cleared.
            /// </summary>
            Completed,
        }

        /// <summary>
        /// A Ready cup still has at least one unspent driver slot. A cup enters Cooldown when
        /// RemoveDriver spends its last slot, and RollDrivers returns it to Ready.
        /// </summary>
        public enum ECupState
        {
            Ready,
            Cooldown,
        }

        /// <summary>
        /// Parameters of one race, stored in UserData while the race level runs. Cup, race and cars
        /// are serialized only as ids and resolved lazily through the properties below.
        /// </summary>
        [Serializable]
        public class RaceConfig : GameTleDataComponent.BaseUserData
        {
            [Serialize] private string __cupId;
            [Serialize] private string __raceId;
                        /// <summary>
                        /// Driver category of the token spent to start the race; it selects the car
                        /// pool and the scoring row.
                        /// </summary>
                        [Serialize] public ESpeedControlCategory category;
            [Serialize] private string __carsId;
                        /// <summary>
                        /// Best record for this cup/race/car combination before the race, or null
                        /// when none exists yet.
                        /// </summary>
                        [Serialize] public RaceHistory history;
            /// <summary>
            /// True when no history of any combination had been saved at the time the race was set
            /// up.
            /// </summary>
            [Serialize] public bool isFirstEver;

            [SerializeIgnore] private SpeedControlCup _cup;
            [SerializeIgnore] private SpeedControlRace _race;
            [SerializeIgnore] private SpeedControlCar _cars;

            /// <summary>
            /// Setting a value stores its Id for serialization and caches the object. Getting
            /// resolves the id once and caches the result. Unlike race and cars, an unresolved cup
            /// id gives null rather than a default.
            /// </summary>
            [SerializeIgnore] public SpeedControlCup cup { get => _cup ?? (_cup = __cupId.ToSpeedControlCup()); set { __cupId = (_cup = value)?.Id; } }
            /// <summary>
            /// Falls back to SpeedControlRace.Default when the id is missing or unknown, so callers
            /// always get an object.
            /// </summary>
            [SerializeIgnore] public SpeedControlRace race { get => _race ?? (_race = __raceId.ToSpeedControlRace()) ?? SpeedControlRace.Default; set { __raceId = (_race = value)?.Id; } }
            /// <summary>
            /// Falls back to SpeedControlCar.Default when the id is missing or unknown.
            /// </summary>
            [SerializeIgnore] public SpeedControlCar cars { get => _cars ?? (_cars = __carsId.ToSpeedControlCar()) ?? SpeedControlCar.Default; set { __carsId = (_cars = value)?.Id; } }
            /// <summary>
            /// Not cached: each read searches the scoring table for the row matching both the cup
            /// id and the category, and returns SpeedControlScoring.Empty when no row matches.
            /// </summary>
            [SerializeIgnore] public SpeedControlScoring scoring => SpeedControls.ScoringTable.FirstOrDefault(s => s.Cup?.Id == __cupId && s.Category == category) ?? SpeedControlScoring.Empty;
        }

        /// <summary>
        /// Outcome of a finished race paired with the config it was run with; _HandleRaceResult
        /// reads it from UserData.
        /// </summary>
        [Serializable]
        public class RaceResults : GameTleDataComponent.BaseUserData
        {
            public RaceConfig config;
            public RaceHistory history;
            public int score;

            /// <summary>
            /// Reference scores from the scoring row's best, average and worst times. Each is
            /// scored as a victory against the average time, so they can serve as benchmarks for
            /// the real score.
            /// </summary>
            public int BestScore => config.scoring.CalcScore(config.scoring.BestTime,    config.scoring.AverageTime, true,  config.category);
            public int AverageScore => config.scoring.CalcScore(config.scoring.AverageTime, config.scoring.AverageTime, true,  config.category);
            public int WorstScore => config.scoring.CalcScore(config.scoring.WorstTime,   config.scoring.AverageTime, true,  config.category);

            /// <summary>
            /// A null previous history counts as a new best. Otherwise the new race time must be
            /// strictly lower, so an equal time keeps the old record.
            /// </summary>
            public bool IsNewBestRaceTime => (config.history == null || history.raceTime < config.history.raceTime);
            /// <summary>
            /// Same rule for laps. When no lap was completed, bestLapTime stays at
            /// TimeSpan.MaxValue and cannot beat an existing record.
            /// </summary>
            public bool IsNewBestLapTime => (config.history == null || history.bestLapTime < config.history.bestLapTime);

            public RaceResults() { }
            /// <summary>
            /// Computes the score once at construction from the player's race time and the AI total
            /// time, both in seconds. Later changes to history do not update score.
            /// </summary>
            public RaceResults(RaceConfig config_, RaceHistory history_, TimeSpan totalTimeAI, bool isVictory)
            {
                config = config_;
                history = history_;
                score = config.scoring.CalcScore(history.raceTime.TotalSeconds, totalTimeAI.TotalSeconds, isVictory, config.category);
            }
        }

        [Serializable]
        public class RaceHistory
        {
            /// <summary>
            /// Accumulated race time, advanced by RaceProgress.Tick.
            /// </summary>
            public TimeSpan raceTime = TimeSpan.Zero;
            /// <summary>
            /// Starts at the maximum so the first Lap call always replaces it.
            /// </summary>
            public TimeSpan bestLapTime = TimeSpan.MaxValue;
            /// <summary>
            /// Race-time timestamps of each press or release, recorded by RaceProgress.UserInput;
            /// kept with the best race time so the inputs match that run.
            /// </summary>
            public List<TimeSpan> userInputs = new List<TimeSpan>(100);
        }

        /// <summary>
        /// Live state during a race. It derives from RaceHistory, so the finished progress can be
        /// stored as a history directly.
        /// </summary>
        [Serializable]
        public class RaceProgress : RaceHistory
        {
            /// <summary>
            /// Time since the last Lap call; Tick advances it together with raceTime.
            /// </summary>
            public TimeSpan lapTime = TimeSpan.Zero;
            public bool isPressed = false;

            public void Start() { }
            public void Stop() { }

            /// <summary>
            /// Keeps the smaller of the current lap and the best lap, then restarts the lap clock.
            /// For example, laps of 42s then 40s give bestLapTime 42s after the first call and 40s
            /// after the second.
            /// </summary>
            public void Lap() { bestLapTime = (lapTime < bestLapTime) ? lapTime : bestLapTime; lapTime = TimeSpan.Zero; }

            /// <summary>
            /// dt is in seconds. For example, Tick(0.016) adds 16 ms to both raceTime and lapTime.
            /// </summary>
            public void Tick(double dt) { TimeSpan dts = TimeSpan.FromSeconds(dt); raceTime = raceTime.Add(dts); lapTime = lapTime.Add(dts); }

            /// <summary>
            /// Records the state and the current raceTime. Both presses and releases are logged, so
            /// the list alternates as the input changes.
            /// </summary>
            public void UserInput(bool pressed) { isPressed = pressed; userInputs.Add(raceTime); }
        }

        // Used to send data to clients
        public class SlimCup
        {
            /*0*/ public string dataId;
            /*1*/ public string raceId;
            /*2*/ public ECupState state;
            /*3*/ public List<ESpeedControlCategory> drivers;
            /*4*/ public List<bool> driversState;
            /*5*/ public System.DateTime readyTime;
        }

        /// <summary>
        /// Read-only view of a cup for UI and callers. State changes go through StartRace and
        /// SkipCupTimer on the owner.
        /// </summary>
        public interface ICup
        {
            /// <summary>
            /// Event component that created the cup.
            /// </summary>
            SpeedControlEventComponent Owner { get; }

            /// <summary>
            /// Position of the cup in the owner's list; StartRace and SkipCupTimer send this index
            /// to identify the cup.
            /// </summary>
            int Index { get; }
            SpeedControlCup Data { get; }
            SpeedControlRace Race { get; }
            ECupState State { get; }
            /// <summary>
            /// One pair per driver slot: the driver token and whether the slot has already been
            /// spent.
            /// </summary>
            IEnumerable<Tuple<SpeedControlToken, bool>> DriverInfos { get; }
            int NumDriverSpent { get; }
            int NumDriverAvail { get; }
            /// <summary>
            /// Time at which the cooldown ends. It is ServerTime.Epoch after a reroll.
            /// </summary>
            System.DateTime ReadyTime { get; }
            /// <summary>
            /// Recomputed on each read from the remaining cooldown; empty when the cup is not
            /// waiting.
            /// </summary>
            ITokenTable SkipCost { get; }
            /// <summary>
            /// Building on the map that shows this cup's bubble; may be null.
            /// </summary>
            SpeedControlCupComponent Building { get; }
        }

        /// <summary>
        /// Server-side cup state, kept in a SyncList and sent to clients as SlimCup. On clients,
        /// FromSlim rebuilds it and bubbles are refreshed from it.
        /// </summary>
        internal class Cup : DisposableObject, ICup, ISyncListItem<SpeedControlEventComponent.SlimCup>
        {
            public SpeedControlEventComponent Owner { get; private set; }
            public int Index { get; private set; }
            public SpeedControlCup Data { get; private set; }
            public SpeedControlRace Race { get; private set; }
            public ECupState State { get; private set; } = ECupState.Ready;
            /// <summary>
            /// Drivers and DriversState are parallel lists: index i of DriversState is true once
            /// driver i has been used. _AddDriver and RollDrivers keep both lists the same length.
            /// </summary>
            public List<SpeedControlToken> Drivers { get; private set; } = new List<SpeedControlToken>();
            public List<bool> DriversState { get; private set; } = new List<bool>();
            /// <summary>
            /// Handle returned by ScheduleUpdate for the cooldown reroll, used to cancel it; 0
            /// means nothing was scheduled by a skip.
            /// </summary>
            public uint UpdateID { get; set; } = 0;


            public System.DateTime ReadyTime { get; private set; }
            public IEnumerable<Tuple<SpeedControlToken, bool>> DriverInfos => _GetDriverInfos();
            /// <summary>
            /// Counts spent slots; NumDriverAvail counts the rest, and RemoveDriver uses it to
            /// detect an exhausted cup.
            /// </summary>
            public int NumDriverSpent => DriversState.Count(s => s);
            public int NumDriverAvail => DriversState.Count(s => !s);
            public ITokenTable SkipCost => _CalcSkipCost();
            public SpeedControlCupComponent Building => _building;


            /// <summary>
            /// Finds the building whose CupIndex equals this cup's index. _building stays null when
            /// none matches, and the bubble then goes on the owner's GameObject.
            /// </summary>
            internal Cup(SpeedControlEventComponent owner, int index, IEnumerable<SpeedControlCupComponent> buildings)
            {
                Owner = owner;
                Index = index;
                _building = buildings.FirstOrDefault(b => b.CupIndex == index);
            }

            /// <summary>
            /// The bubble is removed before _building is dropped, because _SetBubble chooses its
            /// target through Building.
            /// </summary>
            public override void Dispose()
            {
                _SetBubble(null);
                _building = null;
                base.Dispose();
            }

            private IEnumerable<Tuple<SpeedControlToken, bool>> _GetDriverInfos()
            {
                // Walks Drivers by index and reads DriversState at the same index, so it relies on
                // both lists having equal length.
                for(int i=0, sz=Drivers.Count; i<sz; i++)
                    yield return new Tuple<SpeedControlToken, bool>(Drivers[i], DriversState[i]);
            }

            private ITokenTable _CalcSkipCost()
            {
                // Skip cost grows linearly with the seconds left. For example, 90 seconds
                // remaining gives GetLinearCost(90). Once ReadyTime has passed, the cost is empty.
                if(ReadyTime.IsFutur())
                {
                    int numSec = (ReadyTime - ServerTime.Now).SmartSeconds();
                    var tt = Data.SkipCost.GetLinearCost(numSec);
                    return tt;
                }
                else
                    return DynamicTokenTable.Empty;
            }

            /// <summary>
            /// Passing null removes the bubble. With a building, the building is also told whether
            /// the cup bubble is shown.
            /// </summary>
            private void _SetBubble(Bubble bubble)
            {
                if(Building != null)
                {
                    BubbleManager.SetBubble(Building, bubble);
                    Building.ToggleCupBubble(this, (bubble != null));
                }
                else
                {
                    BubbleManager.SetBubble(Owner?.GameObject, bubble);
                }
            }

            /// <summary>
            /// Only clients build bubbles. A cup on cooldown shows a countdown to ReadyTime; a
            /// ready cup shows one token element per unspent driver.
            /// </summary>
            private void _UpdateBubble()
            {
                if(Owner.IsClient)
                {
                    Bubble bubble = new Bubble(0xFFFFFF, Data.BubbleBorderImagePath);

                    if(State == ECupState.Cooldown)
                    {
                        bubble.AddElement(new TimeBubbleElement(ReadyTime));
                    }
                    else
                    {
                        for(int i=0, iMax=Drivers.Count; i<iMax; i++)
                        {
                            if(!DriversState[i])
                                bubble.AddElement(new TokenBubbleElement(Drivers[i].DriverToken));
                        }
                    }

                    _SetBubble(bubble);
                }
            }

            private SpeedControlCupComponent _building;

            /// <summary>
            /// Sets static data only; drivers are filled later by RollDrivers.
            /// </summary>
            public void Init(SpeedControlCup cupData, SpeedControlRace race)
            {
                Data = cupData;
                Race = race;
            }

            /// <summary>
            /// Used after the cups are loaded to show the bubble for the current state.
            /// </summary>
            public void Load()
            {
                _UpdateBubble();
            }

            /// <summary>
            /// Categories with no matching token are skipped silently, so a roll can end with fewer
            /// drivers than the configured number.
            /// </summary>
            private void _AddDriver(Dictionary<ESpeedControlCategory, SpeedControlToken> tokens, ESpeedControlCategory category)
            {
                if(tokens.TryGetValue(category, out var driverToken))
                {
                    Drivers.Add(driverToken);
                    DriversState.Add(false);
                }
            }

            /// <summary>
            /// Clears all slots and refills up to NumRacers. When isInitial is set, the cup's
            /// initial categories come first, then the cup cost table picks the rest with rng. For
            /// example, with 4 racers and 2 initial categories, the first two slots follow the
            /// initial list and two are rolled. Without tokens, or with a zero racer count, the cup
            /// stays empty but still becomes Ready.
            /// </summary>
            public void RollDrivers(Random rng, bool isInitial=false)
            {
                int max = SpeedControls.Parameters.NumRacers;
                var tokens = SpeedControls.TokensTable.ToDictionary(t => t.Category, t => t);
                var cupCosts = Owner.EventProgression.CupCostTable;

                Drivers.Clear();
                DriversState.Clear();

                if(max > 0 && tokens.Count > 0)
                {
                    if(isInitial)
                    {
                        var initial = Data.GetInitialCategories().ToList();

                        // i starts at Drivers.Count, which is 0 after the clear; j walks the
                        // initial list and stops at whichever ends first.
                        for(int i=Drivers.Count, spot=initial.Count, j=0; i<max && j<spot; i++, j++)
                            _AddDriver(tokens, initial[j]);
                    }

                    // Starts from the current count, so random picks only fill slots the initial
                    // list left open.
                    if(cupCosts != null)
                    {
                        for(int i=Drivers.Count; i<max; i++)
                            _AddDriver(tokens, cupCosts.PickCategory(Data, rng));
                    }
                }

                State = ECupState.Ready;
                // Epoch marks "no cooldown", so _CalcSkipCost returns an empty cost.
                ReadyTime = ServerTime.Epoch;
                _UpdateBubble();
            }

            /// <summary>
            /// Spends only the first unspent slot holding this driver token, so duplicate drivers
            /// are used one at a time.
            /// </summary>
            public void RemoveDriver(Token driver)
            {
                for(int i=0, iMax=Drivers.Count; i<iMax; i++)
                {
                    if(Drivers[i].DriverToken == driver && !DriversState[i])
                    {
                        DriversState[i] = true;
                        break;
                    }
                }

                // When no slot is left, the cup enters cooldown: ReadyTime is now plus the cup's
                // cooldown, or a fixed three minutes when EVT_FastTimer is set. _ScheduleUpdate
                // later uses that ReadyTime to reroll.
                if(NumDriverAvail == 0)
                {
                    State = ECupState.Cooldown;
                    System.DateTime now = ServerTime.Now;
                    ReadyTime = now.Add(EVT_FastTimer ? FAST_CUP_COOLDOWN : Data.Cooldown.TimeSpan);
                }

                _UpdateBubble();
            }

            /// <summary>
            /// Debug label with side, index, cup id, race id and state.
            /// </summary>
            public override string ToString() => $"[{(Owner.IsServer ? "Server" : "Client")}] {Index}.{Data.Id}.{Race.Id} = {State}";

            /// <summary>
            /// Client side of syncing: ids and categories are resolved back to data, and tokens
            /// that fail to resolve are filtered out.
            /// </summary>
            public void FromSlim(SpeedControlEventComponent.SlimCup cup)
            {
                Data = cup.dataId.ToSpeedControlCup();
                Race = cup.raceId.ToSpeedControlRace();
                State = cup.state;
                Drivers = cup.drivers.Select(c => c.ToSpeedControlToken()).Where(t => t != null).ToList();
                DriversState = cup.driversState;
                ReadyTime = cup.readyTime;
            }

            /// <summary>
            /// Drivers are sent as categories only; FromSlim maps each category back to its token.
            /// </summary>
            public SpeedControlEventComponent.SlimCup ToSlim()
            {
                return new SpeedControlEventComponent.SlimCup() {
                    dataId = Data?.Id,
                    raceId = Race?.Id,
                    state = State,
                    drivers = Drivers.Select(d => d.Category).ToList(),
                    driversState = DriversState,
                    readyTime = ReadyTime,
                };
            }
        }

        //==============================================
        // Events
        //==============================================

        public delegate void SpeedControlHandler();

        /// <summary>
        /// Receives the cup that changed after a driver is spent, a cooldown reroll fires or the
        /// timer is skipped.
        /// </summary>
        public delegate void SpeedControlCupHandler(ICup cup);

        public delegate void SpeedControlResultHandler();

        /// <summary>
        /// Raised when the whole cup list is rebuilt, on init or when a sync arrives.
        /// </summary>
        public event SpeedControlHandler OnCupsChanged;
        /// <summary>
        /// Raised for a single cup's change.
        /// </summary>
        public event SpeedControlCupHandler OnCupChanged;
        /// <summary>
        /// Raised from _HandleRaceResult when a result is consumed, before the score and history
        /// are updated.
        /// </summary>
        public event SpeedControlResultHandler OnRaceResult;

        // Id -> { RaceHistory }
        private Dictionary<string, RaceHistory> _histories = new Dictionary<string, RaceHistory>();

        //==============================================
        // Properties
        //==============================================

        protected override IEnumerable<string> Leaderboards => _GetLeaderboards();

        /// <summary>
        /// Gets a list of tutorials for this event.
        /// </summary>
        /// <value>The list of event tutorials.</value>
        protected override IEnumerable<Tutorial> Tutorials => base.Tutorials.Concat(Tutorials_SpeedControl.Table);

        /// <summary>
        /// Null when the common params are of another type; RunEvent reads ConvertedToken from it
        /// without a null check.
        /// </summary>
        protected SpeedControlParams EventParams => CommonParams as SpeedControlParams;
        /// <summary>
        /// Falls back to an empty progression so callers such as RollDrivers and ConvertToken never
        /// get null.
        /// </summary>
        protected SpeedControlProgression EventProgression => CommonProgression as SpeedControlProgression ?? SpeedControlProgression.Empty;
        public override IEnumerable<EventProgression> CommonProgressTable => SpeedControls.ProgressionTable;

        /// <summary>
        /// Synced by hand: _ForceSync marks it dirty on the server, and the setter applies the
        /// received value on clients.
        /// </summary>
        [SyncManual, TemplateOverride, Browsable(false)]
        public ESpeedControlState __SpeedControlState { get => _state; set => _LoadState(value); }
        private ESpeedControlState _state;


        /// <summary>
        /// Getting converts every cup to SlimCup for sending; setting rebuilds the cups through
        /// _SyncCups.
        /// </summary>
        [SyncManual, TemplateOverride, Browsable(false)]
        public List<SlimCup> __Cups { get => _cups.ToSlim(); set => _SyncCups(value); }
        /// <summary>
        /// Built in the constructor with _CupCtor, so the list can create Cup instances as needed
        /// when synced data arrives.
        /// </summary>
        private SyncList<Cup, SlimCup> _cups;
        public IEnumerable<ICup> Cups => _cups;


        /// <summary>
        /// Setting replaces the whole dictionary with the received one.
        /// </summary>
        [SyncManual, TemplateOverride, Browsable(false)]
        public Dictionary<string, RaceHistory> __Histories { get => _histories; set => _histories = value; }


        /// <summary>
        /// Ticket and driver tokens of every token table entry. Only drivers are added to
        /// EventInventory.
        /// </summary>
        public IEnumerable<Token> TicketInventory => SpeedControls.TokensTable.Select(t => t.TicketToken);
        public IEnumerable<Token> DriverInventory => SpeedControls.TokensTable.Select(t => t.DriverToken);
        public override IEnumerable<Token> EventInventory => base.EventInventory.Concat(DriverInventory);
        /// <summary>
        /// Adds the purchase costs of every driver token to the base purchasables.
        /// </summary>
        public override IEnumerable<PurchaseCost> Purchasables => base.Purchasables.Concat(SpeedControls.TokensTable.SelectMany(t => t.GetDriverPurchaseCosts()));

        /// <summary>
        /// UserData holds a RaceConfig while a race is loaded, so this is true only once a
        /// RaceResults has replaced it and not yet been consumed.
        /// </summary>
        public bool HasRaceResults => (UserData is RaceResults);

        /// <summary>
        /// Weak reference to the shop component, re-searched on the manager's GameObject when the
        /// target is gone.
        /// </summary>
        private WeakRef<SpeedControlShopComponent> _shopBuilding = new WeakRef<SpeedControlShopComponent>();
        public SpeedControlShopComponent ShopBuilding => _shopBuilding.Target ?? (_shopBuilding.Target = Manager.GameObject.FindComponent<SpeedControlShopComponent>());

        //==============================================
        // Methods
        //==============================================

        public SpeedControlEventComponent()
        {
            // The factory is needed because SyncList builds cups itself when applying synced data.
            _cups = new SyncList<SpeedControlEventComponent.Cup, SlimCup>(_CupCtor);
        }

        /// <summary>
        /// Disposing each cup removes its bubble before the list and the histories are emptied.
        /// </summary>
        private void _ClearData()
        {
            _cups.ForEach(c => c.Dispose());
            _cups.Clear();

            _histories.Clear();
        }

        /// <summary>
        /// Only the server marks the three synced properties dirty; on clients this does nothing.
        /// </summary>
        private void _ForceSync()
        {
            if(IsServer)
            {
                SetSyncDirty(nameof(__SpeedControlState));
                SetSyncDirty(nameof(__Cups));
                SetSyncDirty(nameof(__Histories));
            }
        }

        /// <summary>
        /// Replaces the cup contents from the received snapshot, then lets listeners rebuild their
        /// view.
        /// </summary>
        private void _SyncCups(List<SlimCup> newCups)
        {
            _cups.FromSlim(newCups);
            OnCupsChanged?.Invoke();
        }

        /// <summary>
        /// Only stores the value when it differs from the current one.
        /// </summary>
        private void _LoadState(ESpeedControlState state)
        {
            if(state != _state)
            {
                _state = state;
            }
        }

        /// <summary>
        /// The generator is seeded from Data.Seed, so race choice and initial driver rolls repeat
        /// for the same seed. Cups are created in table Index order, and each gets its list
        /// position as index, which links it to the building with the same CupIndex.
        /// </summary>
        private void _InitCups()
        {
            Random rng = new Random(Data.Seed);
            IEnumerable<SpeedControlCupComponent> buildings = _GetCupBuildings();

            foreach(SpeedControlCup cupData in SpeedControls.CupsTable.OrderBy(c => c.Index))
            {
                Cup cup = _CupCtorFast(buildings);
                var races = SpeedControls.RacesTable.Where(r => r.Cup?.Id == cupData.Id).ToList();
                // A cup with no races in the table uses the default race.
                var raceData = (races.Count == 0) ? SpeedControlRace.Default : races[rng.Next(races.Count)];
                cup.Init(cupData, raceData);
                cup.RollDrivers(rng, true);
                _cups.Add(cup);
            }

            _ForceSync();
            OnCupsChanged?.Invoke();
        }

        /// <summary>
        /// Refreshes the bubble of every cup after loading.
        /// </summary>
        private void _LoadCups()
        {
            _cups.ForEach(c => c.Load());
        }

        /// <summary>
        /// Only the server schedules rerolls, and only cups on cooldown get one.
        /// </summary>
        private void _ScheduleUpdates()
        {
            if(IsServer)
                _cups.ForEach(c => _ScheduleUpdate(c));
        }

        /// <summary>
        /// At ReadyTime, the cup rerolls with the component's Random (not the initial ones),
        /// listeners are notified and the new state is synced.
        /// </summary>
        private void _ScheduleUpdate(Cup cup)
        {
            if(IsServer && cup.State == ECupState.Cooldown)
            {
                cup.UpdateID = ScheduleUpdate(cup.ReadyTime, () => {
                    cup.RollDrivers(Random);
                    OnCupChanged?.Invoke(cup);
                    _ForceSync();
                });
            }
        }

        /// <summary>
        /// Cancels each cup's pending reroll by its UpdateID; called before the cups are cleared.
        /// </summary>
        private void _CancelUpdates()
        {
            _cups.ForEach(c => CancelUpdate(c.UpdateID));
        }

        /// <summary>
        /// Searches the GameObject each time it is called; _InitCups calls it once and passes the
        /// result to every cup.
        /// </summary>
        private IEnumerable<SpeedControlCupComponent> _GetCupBuildings() => base.GameObject.FindComponents<SpeedControlCupComponent>();
        private Cup _CupCtor() => _CupCtorFast(_GetCupBuildings());
        /// <summary>
        /// The index is the list count at construction, so the cup must be added right after being
        /// created for its index to match its position.
        /// </summary>
        private Cup _CupCtorFast(IEnumerable<SpeedControlCupComponent> buildings) => new Cup(this, _cups.Count, buildings);

        /// <summary>
        /// The event ranks scores on both the global and the ranked leaderboard.
        /// </summary>
        private IEnumerable<string> _GetLeaderboards()
        {
            yield return GlobalLeaderboard;
            yield return RankedLeaderboard;
        }

        /// <summary>
        /// Key joining cup, race and car ids with double underscores, so each combination keeps its
        /// own record.
        /// </summary>
        private string _CreateHistoryId(RaceConfig config)
        {
            return $"{config.cup.Id}__{config.race.Id}__{config.cars.Id}";
        }

        /// <summary>
        /// history is null when this combination has never been raced.
        /// </summary>
        private void _LoadHistory(RaceConfig config, out RaceHistory history)
        {
            _histories.TryGetValue(_CreateHistoryId(config), out history);
        }

        /// <summary>
        /// For an existing key, raceTime and userInputs are replaced together only on a better race
        /// time, and bestLapTime only on a better lap, so each field keeps its own best. A new key
        /// stores the results' history object as the record.
        /// </summary>
        private void _SaveHistory(RaceResults results)
        {
            string id = _CreateHistoryId(results.config);

            if(_histories.TryGetValue(id, out var history))
            {
                if(results.IsNewBestRaceTime)
                {
                    history.raceTime = results.history.raceTime;
                    history.userInputs = results.history.userInputs;
                }
                if(results.IsNewBestLapTime)
                {
                    history.bestLapTime = results.history.bestLapTime;
                }
            }
            else
            {
                _histories[id] = results.history;
            }
        }

        /// <summary>
        /// Server only. Builds the config for the cup and driver category, picks a car, attaches
        /// the previous history, then stores the config in UserData and loads the level. A race
        /// with a blank Level sets nothing and loads nothing.
        /// </summary>
        private void _LoadRace(Cup cup, ESpeedControlCategory category)
        {
            if(IsServer)
            {
                if(cup != null)
                {
                    RaceConfig raceConfig = new RaceConfig
                    {
                        cup = cup.Data,
                        race = cup.Race,
                        category = category,
                    };
                    
                    // The generator is reseeded from Data.Seed on each call, so for an unchanged
                    // car list the same category always gets the same car.
                    Random rng = new Random(Data.Seed);
                    var cars = SpeedControls.CarsTable.Where(c => c.Category == category && c.RacingType == ERacingType.SpeedControl).ToList();
                    
                    raceConfig.cars = (cars.Count == 0) ? SpeedControlCar.Default : cars[rng.Next(cars.Count)];
                    // True before any history has been saved, so the first race of the event can
                    // be treated differently.
                    raceConfig.isFirstEver = (_histories.Count == 0);
                    _LoadHistory(raceConfig, out raceConfig.history);

                    if(!string.IsNullOrWhiteSpace(cup.Race.Level))
                    {
                        UserData = raceConfig;
                        _LoadRaceLevel(cup.Race.Level);
                    }
                }
            }
        }

        /// <summary>
        /// The level is loaded locally only when CheckAndInvoke returns false.
        /// </summary>
        [RemoteServerClient]
        private void _LoadRaceLevel(string levelPath)
        {
            if(!this.RemoteCall().CheckAndInvoke(levelPath))
                GameUtils.LoadLevel(levelPath);
        }

        /// <summary>
        /// UserData is cleared first, so a repeated call finds no results and does nothing. Then
        /// listeners are told, the score is added, the best times are merged and the state is
        /// synced.
        /// </summary>
        private void _HandleRaceResult()
        {
            if(UserData is RaceResults results)
            {
                UserData = null;

                OnRaceResult?.Invoke();

                AddScore(results.score);
                _SaveHistory(results);
                _ForceSync();
            }
        }

        /// <summary>
        /// Checks that the index is in range, the cup is Ready, the token id resolves to a known
        /// driver token, that driver has an unspent slot in the cup, and an inventory exists. Each
        /// failure raises an error and returns.
        /// </summary>
        [RemoteClientServer]
        private void _StartRace(int cupIdx, string tokenId)
        {
            if(cupIdx < 0 || cupIdx >= _cups.Count)
            {
                RaiseGameError(new InternalGameError($"Invalid cup index '{cupIdx}'."));
                return;
            }

            var cup = _cups[cupIdx];

            if(cup.State != ECupState.Ready)
            {
                RaiseGameError(new InternalGameError($"The cup '{cup.Data.Name}' is currently on cooldown."));
                return;
            }

            Token token = tokenId.ToToken();

            if(token == null)
            {
                RaiseGameError(new GameError());
                return;
            }

            var scToken = SpeedControls.TokensTable.FirstOrDefault(t => t.DriverToken == token);
            
            if(scToken == null)
            {
                RaiseGameError(new GameError());
                return;
            }
            
            // The cup must hold this driver in a slot that is still unused.
            if(!cup.DriverInfos.Any(d => d.Item1.DriverToken == token && !d.Item2))
            {
                RaiseGameError(new InternalGameError($"This cup doesn't have that driver."));
                return;
            }

            if(Inventory == null)
            {
                RaiseGameError(new GameError());
                return;
            }

            // Starting a race costs exactly one of the chosen driver token.
            var cost = new DynamicTokenTable(token, 1);
            var ioc = new InventoryComponent.OperationContext(
                cost,
                InventoryComponent.OperationContext.EReason.SpecialEvent,
                silent:true, requireCollision:true, context:Manager.GameObject,
                onDone:success => {
                    // Only after a successful withdrawal: the slot is spent (which may start a
                    // cooldown), a reroll is scheduled when one starts, the race is loaded and the
                    // call is forwarded with the same arguments.
                    if(success)
                    {
                        cup.RemoveDriver(token);
                        _ScheduleUpdate(cup);
                        OnCupChanged?.Invoke(cup);
                        _LoadRace(cup, scToken.Category);
                        
                        this.RemoteCall().CheckAndInvoke(cupIdx, tokenId);
                    }
                }
            );

            Inventory.Withdraw(ioc);
        }

        /// <summary>
        /// A null cup gives index -1, which _StartRace rejects as invalid.
        /// </summary>
        public void StartRace(ICup cup, Token token)
        {
            _StartRace(cup?.Index ?? -1, token?.Id);
        }

        /// <summary>
        /// Only a cup on cooldown can be skipped, and the price is its current SkipCost.
        /// </summary>
        [RemoteClientServer]
        private void _SkipCupTimer(int cupIdx, int seed)
        {
            if(cupIdx < 0 || cupIdx >= _cups.Count)
            {
                RaiseGameError(new InternalGameError($"Invalid cup index '{cupIdx}'."));
                return;
            }

            var cup = _cups[cupIdx];

            if(cup.State != ECupState.Cooldown)
            {
                RaiseGameError(new InternalGameError($"The cup '{cup.Data.Name}' is not on cooldown."));
                return;
            }

            if(Inventory == null)
            {
                RaiseGameError(new GameError());
                return;
            }

            var ioc = new InventoryComponent.OperationContext(
                cup.SkipCost,
                InventoryComponent.OperationContext.EReason.SpecialEvent,
                silent:true, requireCollision:true, context:Manager.GameObject,
                onDone:success => {
                    if(success)
                    {
                        // RollDrivers sets the cup back to Ready with ReadyTime at Epoch. The
                        // pending reroll is then cancelled so it does not fire a second time.
                        cup.RollDrivers(new Random(seed));
                        CancelUpdate(cup.UpdateID);
                        cup.UpdateID = 0;
                        OnCupChanged?.Invoke(cup);
                        _ForceSync();

                        // The forwarded call carries the same seed, so the other side rerolls with
                        // the same random sequence.
                        this.RemoteCall().CheckAndInvoke(cupIdx, seed);
                    }
                }
            );

            Inventory.Withdraw(ioc);
        }
        
        /// <summary>
        /// The seed is drawn here, once, and passed along with the call.
        /// </summary>
        public void SkipCupTimer(ICup cup)
        {
            _SkipCupTimer(cup?.Index ?? -1, Random.Next());
        }

        /// <summary>
        /// Consumes the results on this side and forwards the call.
        /// </summary>
        [RemoteClientServer]
        public void HandleRaceResult()
        {
            _HandleRaceResult();
            this.RemoteCall().CheckAndInvoke();
        }

        //==============================================
        // Overrides
        //==============================================

        protected override void PrepareEvent()
        {
            // Forces a full sync of state, cups and histories when the event is prepared.
            base.PrepareEvent();

            _ForceSync();
        }


        /// <summary>
        /// Builds the cups, then sets the special ticket and driver token amounts from the token
        /// table.
        /// </summary>
        protected override void StartEvent()
        {
            base.StartEvent();

            _InitCups();

            var inventory = Inventory;
            foreach(var tok in SpeedControls.TokensTable)
            {
                inventory.SetSpecialToken(tok.TicketToken, tok.TicketAmount, true);
                inventory.SetSpecialToken(tok.DriverToken, tok.DriverAmount, true);
            }

            _state = ESpeedControlState.InProgress;
        }

        /// <summary>
        /// Pending rerolls are cancelled before the cups are disposed, then the cleared state is
        /// synced.
        /// </summary>
        protected override void StopEvent()
        {
            _state = ESpeedControlState.Completed;
            _CancelUpdates();
            _ClearData();

            _ForceSync();

            base.StopEvent();
        }

        /// <summary>
        /// Unregisters the converter for the converted token, then cancels rerolls and clears the
        /// cups before the base cleanup.
        /// </summary>
        protected override void CleanEvent()
        {
            Inventory?.UnregisterConverter(this, EventParams?.ConvertedToken);
            
            _CancelUpdates();
            _ClearData();

            base.CleanEvent();
        }

        /// <summary>
        /// Shows the cup bubbles, registers this component as converter for the event's converted
        /// token, and on the server schedules rerolls for cups already on cooldown.
        /// </summary>
        protected override void RunEvent()
        {
            base.RunEvent();

            _LoadCups();

            Inventory?.RegisterConverter(this, EventParams.ConvertedToken);

            _ScheduleUpdates();
        }


        /// <summary>
        /// Unregisters the converter, cancels rerolls and clears the cups and histories.
        /// </summary>
        protected override void PauseEvent()
        {
            Inventory?.UnregisterConverter(this, null);

            _CancelUpdates();
            _ClearData();

            base.PauseEvent();
        }

        /// <summary>
        /// Each unit of amount draws one random entry from the conversion table and adds its token
        /// amount. For example, amount 3 gives three independent draws, possibly of the same entry.
        /// Returns null when the table is missing or empty or when amount is not positive.
        /// </summary>
        public ITokenTable ConvertToken(Token token, int amount, Random rng)
        {
            var conversionTable = EventProgression.ConversionTable;

            if((conversionTable != null) && (conversionTable.Count > 0) && (amount > 0))
            {
                var dynTable = new DynamicTokenTable();

                for(int i=0; i<amount; i++)
                {
                    var entry = conversionTable.SelectRandom(rng: rng);
                    dynTable.Add(entry.Token, entry.Amount);
                }

                return dynTable;
            }

            return null;
        }

        /// <summary>
        /// Prints each cup's data, race, building, state, driver categories, slot states and timer
        /// to the console.
        /// </summary>
        protected override void DEBUG_Print()
        {
            base.DEBUG_Print();

            System.Console.WriteLine();
            System.Console.WriteLine($"\t‹{_cups.Count} Cups›");
            for(int i=0, iMax=_cups.Count; i<iMax; i++)
            {
                var cup = _cups[i];
                System.Console.WriteLine($"\t[{i}] : {cup.Data.Id}");
                System.Console.WriteLine($"\t\t    Race = {cup.Race.Id}");
                System.Console.WriteLine($"\t\tBuilding = {cup.Building}");
                System.Console.WriteLine($"\t\t   State = {cup.State}");
                System.Console.WriteLine($"\t\t Drivers = {string.Join(" | ", cup.Drivers.Select(d => $"{d.Category,-6}"))}");
                System.Console.WriteLine($"\t\t D.State = {string.Join(" | ", cup.DriversState.Select(s => (s?"gone  ":"ready ")))}");
                System.Console.WriteLine($"\t\t   Timer = {cup.ReadyTime.ToDebug()}");
            }
        }
    }
}
