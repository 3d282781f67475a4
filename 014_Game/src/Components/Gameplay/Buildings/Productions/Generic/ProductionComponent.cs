/*
 * Runs a building's production life cycle: a logical work state and a separate visual work state,
 * work and pickup queues, and token events from queueing to confirmed claim. Subclasses supply the
 * queue contents, timers and the start, skip and claim actions. This base derives totals, skip
 * costs, boosted rewards, bubbles and interaction routing from those members. Upgrade properties
 * are null until UpgradeRegistered assigns them, and capacities read 0 until then. OnPostStart
 * subscribes the produced-token visual to OnTokenStarted, and OnStop removes it and resets both
 * states.
 */
using Game.Attributes;
using Game.Components.Cheats;
using Game.Components.DebugUtilities;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.Utils;
using Game.Components.Graphics;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Events;
using Game.Data.SemEvents;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings.Productions.Generic
{
    /// <summary>
    /// Abstract base: the virtual queue and timer members return empty or zero values and the
    /// action methods do nothing, so each production type overrides the ones it uses.
    /// </summary>
    [Scriptable]
    [Component("Buildings/Productions/", true)]
    public abstract class ProductionComponent : BuildingComponent, IProduction, DebugComponent.IDebugHudText, IFastAccess
    {
        // ProductionComponent keeps no fast-access member: lookups go on to BuildingComponent at the same level.
        protected static int GetFastAccessToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level) => GetFastToken(fastTokenKey, level);

        public const int FAST_PRODUCTION_TIME = 10;


        /// <summary>
        /// Setting this goes through _SetWorkState, so assigning the current value does nothing and
        /// raises no event.
        /// </summary>
        [Scriptable]
        [TemplateOverride(true)]
        public ProductionComponent.EWorkState WorkState
        {
            get
            {
                return _workState;
            }
            set
            {
                _SetWorkState(value);
            }
        }
        /// <summary>
        /// Each of the three events below is raised by _SetWorkState only on a real change: Reset
        /// on entering Idle, Started on entering Working, Done on entering DoneIdle.
        /// </summary>
        [Scriptable]
        public event EventHandler OnWorkReset;
        [Scriptable]
        public event EventHandler OnWorkStarted;
        [Scriptable]
        public event EventHandler OnWorkDone;
        [Scriptable]
        public event EventHandler OnWorkProgress;
        [Scriptable]
        public event EventHandler OnWorkSkip;
        /// <summary>
        /// Starts as Idle without raising OnWorkReset, because no transition has happened yet.
        /// </summary>
        private ProductionComponent.EWorkState _workState = EWorkState.Idle;

        /// <summary>
        /// Kept apart from WorkState so the visuals can differ from the logic; unlike WorkState,
        /// its setter reapplies the visual filter even when the value does not change.
        /// </summary>
        [TemplateOverride(true)]
        public ProductionComponent.EWorkState VisualWorkState
        {
            get
            {
                return _visualWorkState;
            }
            set
            {
                _SetVisualWorkState(value);
            }
        }
        public delegate void TokenOperationHandler(ProductionComponent sender, Token token);
        /// <summary>
        /// The token events are raised only through the protected RaiseToken* helpers, which
        /// subclasses call as tokens move through the queues.
        /// </summary>
        public event TokenOperationHandler OnTokenQueued;
        public event TokenOperationHandler OnTokenStarted;
        public event TokenOperationHandler OnTokenCompleted;
        public event TokenOperationHandler OnTokenClaimed;
        public event TokenOperationHandler OnTokenClaimedConfirmed;
        private ProductionComponent.EWorkState _visualWorkState = EWorkState.Idle;
        /// <summary>
        /// Ids of tokens claimed at least once from this building; it gates OnNewToken, is saved
        /// and restored through __SeenTokens, and is cleared in OnStop.
        /// </summary>
        private HashSet<string> _seenTokens = new HashSet<string>();


        /// <summary>
        /// Assigned in UpgradeRegistered according to Upgrade.EType; stays null for buildings that
        /// register no upgrade of that type.
        /// </summary>
        protected UpgradeInfo WorkQueueUpgrade
        {
            get;
            private set;
        }
        protected UpgradeInfo PickupQueueUpgrade
        {
            get;
            private set;
        }
        protected UpgradeInfo ProductionUpgrade
        {
            get;
            private set;
        }
        protected UpgradeInfo ProductionTimeUpgrade
        {
            get;
            private set;
        }

        /// <summary>
        /// All three must hold: a job is running, the building is operational, and the pickup queue
        /// has a free slot.
        /// </summary>
        public virtual bool CanSkipWork => WorkState == EWorkState.Working && IsOperational && HasRoomInPickupQueue;

        public virtual Token WorkToken => null;

        [Scriptable]
        public virtual TimeSpan WorkTimeLeft => TimeSpan.Zero;

        [Scriptable]
        public virtual TimeSpan WorkTotalTime => TimeSpan.Zero;

        [Scriptable]
        public float WorkTimeLeftPct => (float)WorkTimeLeft.SafeDiv(WorkTotalTime);

        /// <summary>
        /// Returns 0 when the total is zero; otherwise 1 minus the remaining fraction, e.g. 30 s
        /// left of 120 s gives 1 - 0.25 = 0.75.
        /// </summary>
        [Scriptable]
        public float WorkTimeSpentPct => WorkTotalTime != TimeSpan.Zero ? 1 - (float)WorkTimeLeft.Div(WorkTotalTime) : 0;

        public virtual IEnumerable<Token> WorkQueue => Enumerable.Empty<Token>();

        public virtual int WorkQueueCount => 0;

        /// <summary>
        /// Without a WorkQueue upgrade the capacity is 0, so HasRoomInWorkQueue is false, since 0
        /// &lt; 0 fails.
        /// </summary>
        public virtual int WorkQueueCapacity => WorkQueueUpgrade?.IntBonus ?? 0;

        /// <summary>
        /// Falls back to the current capacity when no upgrade, or no maximum, is available.
        /// </summary>
        public virtual int WorkQueueMaxCapacity => WorkQueueUpgrade?.MaxIntBonus ?? WorkQueueCapacity;

        public bool HasRoomInWorkQueue => WorkQueueCount < WorkQueueCapacity;

        public virtual IEnumerable<Token> PickupQueue => Enumerable.Empty<Token>();

        public virtual int PickupQueueCount => 0;

        public virtual int PickupQueueCapacity => PickupQueueUpgrade?.IntBonus ?? 0;

        public virtual int PickupQueueMaxCapacity => PickupQueueUpgrade?.MaxIntBonus ?? PickupQueueCapacity;

        public bool HasRoomInPickupQueue => PickupQueueCount < PickupQueueCapacity;

        public virtual bool HasPickupTool => false;

        /// <summary>
        /// Null unless a subclass reports HasPickupTool; then it is the building data's tool, which
        /// can itself be null.
        /// </summary>
        public virtual Tool PickupTool => HasPickupTool ? Data?.Tool : null;

        public virtual string PickupToolId => PickupTool?.Id ?? string.Empty;

        public virtual bool IsParallel => false;

        /// <summary>
        /// Exposes the seen-token set as a list for template saving; the setter replaces the whole
        /// set, and duplicate ids collapse into one entry.
        /// </summary>
        [TemplateOverride(true)]
        [Browsable(false)]
        public List<string> __SeenTokens
        {
            get
            {
                return _seenTokens.ToList();
            }
            set
            {
                _seenTokens = value.ToHashSet();
            }
        }

        /// <summary>
        /// The camera centres only when there is nothing waiting to be picked up and the building
        /// is not operational.
        /// </summary>
        public override bool CenterCamOnInteraction => PickupQueueCount == 0 && !IsOperational;

        [Scriptable]
        public enum EWorkState
        {
            Idle,
            Working,
            DoneIdle
        }

        /// <summary>
        /// The three clips are played by WorkStateChanged: Idle and DoneIdle pass true to
        /// PlayAnimClip, and Working passes false.
        /// </summary>
        [Browsable(true)]
        [Choice("AnimClip_Choices")]
        [Category("106.Production Anim")]
        public string IdleClip { get; set; }
        [Browsable(true)]
        [Choice("AnimClip_Choices")]
        [Category("106.Production Anim")]
        public string WorkingClip { get; set; }
        [Browsable(true)]
        [Choice("AnimClip_Choices")]
        [Category("106.Production Anim")]
        public string DoneIdleClip { get; set; }
        public virtual bool CanUpgradeWorkQueue => WorkQueueUpgrade?.CanUpgrade ?? false;

        public virtual ITokenTable WorkQueueUpgradeCost => WorkQueueUpgrade?.UpgradeCost ?? BaseTokenTable.Empty;

        public virtual bool CanUpgradePickupQueue => PickupQueueUpgrade?.CanUpgrade ?? false;

        public virtual ITokenTable PickupQueueUpgradeCost => PickupQueueUpgrade?.UpgradeCost ?? BaseTokenTable.Empty;

        /// <summary>
        /// What the building shows is the content of the pickup queue.
        /// </summary>
        protected override IEnumerable<Token> VisualTokens => PickupQueue;

        protected ProductionComponent(Building.EType type)
            : base(type)
        {
        }

        /// <summary>
        /// False when the token or the inventory is null; otherwise asks the inventory whether it
        /// can take a table of amount units of the token.
        /// </summary>
        protected bool CanDeposit(Token token, int amount = 1)
            => token != null && Inventory != null ? Inventory.CanDeposit(new BaseTokenTable(token, amount)) : false;

        /// <summary>
        /// When no token is given, an index inside the work queue selects that entry; any other
        /// index falls back to WorkToken. Returns null when no token is found.
        /// </summary>
        protected ITokenTable CalcCostToSkipWork(Token token = null, int index = -1)
        {
            if (token == null)
            {
                if (0 <= index && index < WorkQueueCount)
                {
                    token = WorkQueue.ElementAtOrDefault(index);
                }
                else
                {
                    token = WorkToken;
                }

                if (token == null)
                {
                    return null;
                }
            }

            // The remaining time comes from GetWorkTimeLeft(index), not from the token, so a token
            // passed in is priced by the time of the slot that index points to.
            return token.Recipe.SkipCost.GetLinearCost(GetWorkTimeLeft(index), null, Player.Progression.FreeSkip);
        }

        internal virtual ITokenTable RemoveIf(Predicate<Token> predicate) => null;

        /// <summary>
        /// Null tokens earn nothing. The boost applies only to units of the token itself in the
        /// recipe rewards; other reward entries are left as the recipe gives them.
        /// </summary>
        public ITokenTable GetClaimRewardsFor(Token token)
        {
            if (token == null)
            {
                return BaseTokenTable.Empty;
            }

            var res = token.Recipe.GetRewards(token, true);
            var boost = GetTleBoostEventsFor(token, ETokenBoostCheck.TokenOrBuilding, BoostEvent.EType.ProductionYield).CalcBoost();

            int rewardAmount = res.CountOf(token);

            if (boost != 0f && rewardAmount > 0)
            {
                var rewCopy = new BaseTokenTable(res);

                // Rounded up, so with 3 units and a boost of 0.5, FastAdd is given
                // Math.Ceiling(1.5) = 2.
                int newAmount = (int)Math.Ceiling(rewardAmount * boost);

                //up the token yield
                rewCopy.FastAdd(token, newAmount);

                return rewCopy;
            }

            return res;
        }

        public TimeSpan GetTimeToProduce(Token token) => token?.GetTimeToProduce(this) ?? TimeSpan.Zero;

        /// <summary>
        /// Sequential mode adds the current job's remaining time to the full production time of
        /// each later entry. For example, 40 s left with queued entries of 60 s and 90 s gives 190
        /// s. Parallel mode returns the longest remaining time among non-null slots.
        /// </summary>
        public TimeSpan GetTotalWorkTimeLeft()
        {
            var asList = WorkQueue.ToList();
            TimeSpan ret = TimeSpan.Zero;

            //sequential
            if (!IsParallel)
            {
                // Entry 0 is taken to be the running job, which is why the loop below starts at 1;
                // WorkTimeLeft is added even when the queue is empty.
                ret += WorkTimeLeft;
                for (int i = 1; i < asList.Count; i++)
                {
                    ret += GetTimeToProduce(asList[i]);
                }
            }
            //parallel
            else
            {
                for (int i = 0; i < asList.Count; i++)
                {
                    if (asList[i] != null)
                    {
                        TimeSpan currentSlotTimeLeft = GetWorkTimeLeft(i);
                        if (currentSlotTimeLeft > ret)
                            ret = currentSlotTimeLeft;
                    }
                }
            }

            return ret;
        }

        public TimeSpan GetTimeToProduceFromQueue(int index)
        {
            // An index outside the queue gives a null token, and so TimeSpan.Zero.
            return GetTimeToProduce(WorkQueue.ElementAtOrDefault(index));
        }

        /// <summary>
        /// Null tokens and tokens with zero production time are skipped, so the result is the first
        /// slot with a real timer, or -1 when there is none.
        /// </summary>
        public int FirstIndexTimeNotNull()
        {
            List<Token> tokenList = WorkQueue.ToList<Token>();
            for (int i = 0; i < tokenList.Count; i++)
            {
                if (GetTimeToProduce(tokenList[i]) != TimeSpan.Zero) return i;
            }
            return -1;
        }

        /// <summary>
        /// The order matters: the field is stored first, then the animation and progress update,
        /// then the state event, so handlers already read the new WorkState.
        /// </summary>
        private void _SetWorkState(ProductionComponent.EWorkState newState)
        {
            if (newState != _workState)
            {
                EWorkState previousState = _workState;
                _workState = newState;
                WorkStateChanged(previousState, newState);
                RaiseProgress();
                switch (_workState)
                {
                    case EWorkState.Idle:
                        OnWorkReset?.Invoke(this, EventArgs.Empty);
                        break;
                    case EWorkState.Working:
                        OnWorkStarted?.Invoke(this, EventArgs.Empty);
                        break;
                    case EWorkState.DoneIdle:
                        OnWorkDone?.Invoke(this, EventArgs.Empty);
                        break;
                }
            }
        }
        /// <summary>
        /// The field is stored even when no visual state owner exists, so the value survives, but
        /// then no filter is applied.
        /// </summary>
        private void _SetVisualWorkState(ProductionComponent.EWorkState newState)
        {
            _visualWorkState = newState;
            VisualStateOwnerComponent visualStateOwner = GameObject.GetVisualStateOwner();
            if (visualStateOwner == null)
            {
                return;
            }
            // Only the work-state bits are compared, so other active filters do not change the
            // choice; when several work bits are set at once, none of the equality checks match
            // and the else branches run.
            VisualStateOwnerComponent.VisualFilter visualFilter = visualStateOwner.CurrentActiveVisualFilters & VisualStateOwnerComponent.VisualFilter.AllWorkStates;
            switch (_visualWorkState)
            {
                case EWorkState.Idle:

                    // Coming from a finished state plays the done-to-idle transition instead of
                    // snapping straight to idle.
                    if (visualFilter == VisualStateOwnerComponent.VisualFilter.WS_DoneIdle || visualFilter == VisualStateOwnerComponent.VisualFilter.WS_EndWorking)
                    {
                        visualStateOwner.SetVisualFilterOfType(VisualStateOwnerComponent.VisualFilter.WS_DoneToIdle, VisualStateOwnerComponent.VisualFilter.AllWorkStates);
                    }
                    else
                    {
                        visualStateOwner.SetVisualFilterOfType(VisualStateOwnerComponent.VisualFilter.WS_Idle, VisualStateOwnerComponent.VisualFilter.AllWorkStates);
                    }
                    break;

                case EWorkState.Working:

                    // Only a start from WS_Idle plays the start transition; from any other filter
                    // it goes straight to WS_Working.
                    if (visualFilter == VisualStateOwnerComponent.VisualFilter.WS_Idle)
                    {
                        visualStateOwner.SetVisualFilterOfType(VisualStateOwnerComponent.VisualFilter.WS_StartWorking, VisualStateOwnerComponent.VisualFilter.AllWorkStates);
                    }
                    else
                    {
                        visualStateOwner.SetVisualFilterOfType(VisualStateOwnerComponent.VisualFilter.WS_Working, VisualStateOwnerComponent.VisualFilter.AllWorkStates);
                    }
                    break;

                case EWorkState.DoneIdle:

                    if (visualFilter == VisualStateOwnerComponent.VisualFilter.WS_Working)
                    {
                        visualStateOwner.SetVisualFilterOfType(VisualStateOwnerComponent.VisualFilter.WS_DoneToIdle, VisualStateOwnerComponent.VisualFilter.AllWorkStates);
                    }
                    else
                    {
                        visualStateOwner.SetVisualFilterOfType(VisualStateOwnerComponent.VisualFilter.WS_Idle, VisualStateOwnerComponent.VisualFilter.AllWorkStates);
                    }
                    break;
            }
        }


        /// <summary>
        /// The visual state defaults to the logical one; a subclass passes visualWorkState to show
        /// something different.
        /// </summary>
        protected void SetWorkState(EWorkState workState, EWorkState? visualWorkState = null)
        {
            _SetWorkState(workState);
            _SetVisualWorkState(visualWorkState ?? workState);
        }

        /// <summary>
        /// Runs only on level-up; registration passes false and does nothing. At Level 1, 2 or 3 it
        /// reads the BonusValue of level info index 1, 2 or 3, cuts it to int, and raises the cash,
        /// XP or production-time upgrade by that many levels. A level with no matching entry in the
        /// list is skipped.
        /// </summary>
        private void _InitProductionUpgrades(bool isLevelUp)
        {
            if (isLevelUp)
            {
                var prodLevels = ProductionUpgrade.GetLevelInfos().ToList();
                var currLv = ProductionUpgrade.Level;

                //lv2
                if (currLv == 1 && prodLevels.Count > 1)
                {
                    var prod2 = prodLevels[1];
                    AtomicCashUpgrade?.IncLevel((int)prod2.Data.BonusValue);
                }
                //lv3
                if (currLv == 2 && prodLevels.Count > 2)
                {
                    var prod3 = prodLevels[2];
                    AtomicXPUpgrade?.IncLevel((int)prod3.Data.BonusValue);
                }
                //lv4
                if (currLv == 3 && prodLevels.Count > 3)
                {
                    var prod4 = prodLevels[3];
                    ProductionTimeUpgrade?.IncLevel((int)prod4.Data.BonusValue);
                }
            }
        }

        /// <summary>
        /// Gives every related token a production-time bonus taken from the current level's
        /// BonusValue, with the upgrade passed along as its source. It runs on registration and
        /// again on each level-up.
        /// </summary>
        private void _InitProductionTimeUpgrade()
        {
            if (ProductionTimeUpgrade?.LevelData!=null)
            {
                var relatedTokens = GetRelatedTokens();
                TokenBonus bonus = new TokenBonus() { productionTime = ProductionTimeUpgrade.LevelData.BonusValue };

                foreach (var t in relatedTokens)
                {
                    t.AddBonus(bonus, ProductionTimeUpgrade);
                }
            }
        }

        /// <summary>
        /// Hooks run from the OnLevelUp handlers attached in UpgradeRegistered; they do nothing
        /// unless overridden.
        /// </summary>
        protected virtual void WorkQueueUpgraded() { }
        protected virtual void PickupQueueUpgraded() { }
        protected virtual void ProductionUpgraded() { }
        protected virtual void ProductionTimeUpgraded() { }

        /// <summary>
        /// Raises the production-specific event first, then the general progress notification.
        /// </summary>
        protected void RaiseWorkProgress()
        {
            OnWorkProgress?.Invoke(this, EventArgs.Empty);
            RaiseProgress();
        }

        protected void RaiseWorkSkip()
        {
            OnWorkSkip?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called from _SetWorkState before the state event is raised; overrides can replace the
        /// animation choice.
        /// </summary>
        protected virtual void WorkStateChanged(EWorkState oldState, EWorkState newState)
        {
            switch (newState)
            {
            case EWorkState.Idle:
                PlayAnimClip(IdleClip, true);
                break;
            case EWorkState.Working:
                PlayAnimClip(WorkingClip, false);
                break;
            case EWorkState.DoneIdle:
                PlayAnimClip(DoneIdleClip, true);
                break;
            }
        }

        /// <summary>
        /// Static, so it covers every production component; it fires once per token id for each
        /// component, because the id set lives on the instance.
        /// </summary>
        public static event TokenOperationHandler OnNewToken;
        private void _RaiseNewToken(Token token)
        {
            if (token != null && _seenTokens.Add(token.Id))
            {
                OnNewToken?.Invoke(this, token);
            }
        }

        /// <summary>
        /// The count is kept in the player's tracking variables under the token's
        /// TrackProdCounterID, and it starts at 1 when the id is missing. Claims 1 to 99 broadcast
        /// Prod1Emote with "1"; from the 100th claim on, Prod100Emote with "100" is broadcast.
        /// </summary>
        private void _IncTokenCounter(Token token) 
        {
            PlayerProfileComponent player = Player;
            if (token != null && player != null)
            {
                string counterId= token.TrackProdCounterID;
                if (player.TrackingVars.TryGetValue(counterId, out int counter))
                {
                    player.TrackingVars[counterId] = ++counter;
                }
                else
                { 
                    counter = player.TrackingVars[counterId] = 1;
                }

                if (counter < 100) BroadcastEmote(token.Prod1Emote, token.NameID, "1");
                else BroadcastEmote(token.Prod100Emote, token.NameID, "100");
            }
        }

        protected void RaiseTokenQueued(Token token)
        {
            OnTokenQueued?.Invoke(this, token);
        }

        /// <summary>
        /// The NotProducing bubble is refreshed before listeners run, so they already see the
        /// building as producing.
        /// </summary>
        protected void RaiseTokenStarted(Token token)
        {
            UpdateBubble(EBubbleType.NotProducing, false);
            OnTokenStarted?.Invoke(this, token);
        }

        /// <summary>
        /// The finished token is first shown as pickable, then the produced-token visual ends, the
        /// bubble is refreshed and production XP is added; only then are listeners told.
        /// </summary>
        protected void RaiseTokenCompleted(Token token)
        {
            AddPickableToken(token);
            UpdatePickableTokens();
            EndSpawnedProducedToken(token);
            UpdateBubble(EBubbleType.NotProducing, false);
            // Production XP grows by the recipe time in seconds (TimeCell.Seconds is the rounded-up
            // total), so a 2 min 5 s recipe adds 125.
            ProductionUpgrade?.IncXP(token.Recipe.TimeToProduce.Seconds);
            OnTokenCompleted?.Invoke(this, token);
        }

        /// <summary>
        /// Listeners of OnTokenClaimed run before OnNewToken and before the player counter goes up.
        /// </summary>
        protected void RaiseTokenClaimed(Token token)
        {
            RemovePickableToken(token);
            UpdateBubble(EBubbleType.NotProducing, false);
            OnTokenClaimed?.Invoke(this, token);
            _RaiseNewToken(token);
            _IncTokenCounter(token);
        }

        /// <summary>
        /// Kept apart from OnTokenClaimed so that a claim and its later confirmation can be
        /// reported separately.
        /// </summary>
        protected void RaiseTokenClaimedConfirmed(Token token)
        {
            OnTokenClaimedConfirmed?.Invoke(this, token);
        }

        /// <summary>
        /// Does nothing in the base, so ChangeTimerProductionBuilding has no effect unless a
        /// subclass overrides it.
        /// </summary>
        public virtual void SetNewEndTime(DateTime endTime, int index = -1) { }
        public virtual void SetTotalWorkTimeLeft(int index = -1, int _WorkTimeLeft = 0) { }

        /// <summary>
        /// Starts the async version without awaiting it, so the caller goes on before the start
        /// finishes.
        /// </summary>
        public void StartToken(Token token, int index = -1) => StartTokenAsync(token, index).FireAndForgetTask();
        public virtual Task StartTokenAsync(Token token, int index = -1) => Task.CompletedTask;
        public virtual void SkipToken(int index = -1) { }
        /// <summary>
        /// The default async version just runs the sync SkipToken and returns a completed task.
        /// </summary>
        public virtual Task SkipTokenAsync(int index = -1) { SkipToken(index); return Task.CompletedTask; }
        public virtual void ClaimToken(int index = -1, bool isAutoClaim = false) { }
        /// <summary>
        /// The base ignores index and gives the single-job timer.
        /// </summary>
        public virtual TimeSpan GetWorkTimeLeft(int index = -1) => WorkTimeLeft;
        public virtual TimeSpan GetWorkTotalTime(int index = -1) => WorkTotalTime;


        /// <summary>
        /// Does nothing when no WorkQueue upgrade is registered.
        /// </summary>
        public virtual void UpgradeWorkQueue()
        {
            WorkQueueUpgrade?.Upgrade();
        }

        public virtual void UpgradePickupQueue()
        {
            PickupQueueUpgrade?.Upgrade();
        }

        /// <summary>
        /// The base registration runs first, then the upgrade is stored by type and its level-up
        /// hooks are attached. The production and production-time upgrades also run their init once
        /// right away, although for Production that call is a no-op because it passes false.
        /// </summary>
        protected override void UpgradeRegistered(UpgradeInfo upgrade)
        {
            base.UpgradeRegistered(upgrade);

            switch (upgrade.Data.Type)
            {
                case Upgrade.EType.WorkQueue:
                    WorkQueueUpgrade = upgrade;
                    WorkQueueUpgrade.OnLevelUp += (_) => WorkQueueUpgraded();
                    break;
                case Upgrade.EType.PickupQueue:
                    PickupQueueUpgrade = upgrade;
                    PickupQueueUpgrade.OnLevelUp += (_) => PickupQueueUpgraded();
                    break;
                case Upgrade.EType.Production:
                    ProductionUpgrade = upgrade;
                    ProductionUpgrade.OnLevelUp += (_) => { ProductionUpgraded(); _InitProductionUpgrades(true); };
                    _InitProductionUpgrades(false);
                    break;
                case Upgrade.EType.ProductionTime:
                    ProductionTimeUpgrade = upgrade;
                    ProductionTimeUpgrade.OnLevelUp += (_) => { ProductionTimeUpgraded(); _InitProductionTimeUpgrade(); };
                    _InitProductionTimeUpgrade();
                    break;
            }

        }


        /// <summary>
        /// Asks for the NotProducing bubble when both queues are empty and the building is
        /// operational, except for ContentComponent; every other case goes to the base.
        /// </summary>
        protected override bool RequiresBubble(BuildingComponent.EBubbleType type)
        {
            if (type == BuildingComponent.EBubbleType.NotProducing 
                && WorkQueueCount== 0 && PickupQueueCount==0
                && IsOperational && !(this is ContentComponent)
                )
            {
                return true;
            }

            return base.RequiresBubble(type);
        }

        protected override void StageChanged()
        {
            base.StageChanged();
            // After the base has handled the stage change, the NotProducing bubble is recomputed,
            // because RequiresBubble depends on IsOperational.
            UpdateBubble(EBubbleType.NotProducing, false);
        }


        /// <summary>
        /// Routing for an operational building: an empty pickup queue opens the action list, and a
        /// pickup tool opens the draggable list. Otherwise it claims the front token; when the
        /// inventory cannot take that token, it claims anyway and then opens the action list. A
        /// building that is not operational uses the base interaction.
        /// </summary>
        protected override void DoInteraction()
        {
            if (IsOperational)
            {
                if (PickupQueueCount == 0)
                {                    
                    RaiseInteraction(InteractableComponent.EInteractionType.ActionList);
                }
                else if (HasPickupTool)
                {
                    RaiseInteraction(InteractableComponent.EInteractionType.DraggableActionList);
                }
                else if (CanDeposit(PickupQueue.First()))
                {
                    ClaimToken();
                }
                else
                {
                    ClaimToken();
                    RaiseInteraction(InteractableComponent.EInteractionType.ActionList);
                }
            }
            else
            {
                base.DoInteraction();
            }
        }

        /// <summary>
        /// A token action starts production only when its token is one of the unlocked related
        /// tokens. A tool action claims only with this building's pickup tool; every other action
        /// goes to the base.
        /// </summary>
        protected override Task HandleActionAsync(InteractableComponent.IAction action, int index = -1)
        {
            if (action is TokenAction tokenAction && GetUnlockedRelatedTokens().Count(t => t == tokenAction.Token) > 0)
            {
                return StartTokenAsync(tokenAction.Token, index);
            }
            else if (action is ToolAction t && t.Tool == PickupTool)
            {
                ClaimToken(index);
                return Task.CompletedTask;
            }
            else
            {
                return base.HandleActionAsync(action, index);
            }
        }

        /// <summary>
        /// While operational the timer is the production timer for that slot; otherwise the base
        /// supplies it.
        /// </summary>
        public override (TimeSpan, TimeSpan) GetTimer(int index = -1)
        {
            return IsOperational
                    ? (GetWorkTimeLeft(index), GetWorkTotalTime(index))
                    : base.GetTimer(index);
        }

        public override ITokenTable GetTimerSkipCost(int index = -1)
        {
            return IsOperational
                    ? CalcCostToSkipWork(null, index)
                    : base.GetTimerSkipCost(index);
        }

        public override void SkipTimer(int index = -1)
        {
            if (IsOperational)
            {
                SkipToken(index);
            }
            else
            {
                base.SkipTimer(index);
            }
        }

        public override Task SkipTimerAsync(int index = -1)
        {
            if (IsOperational)
            {
                return SkipTokenAsync(index);
            }
            else
            {
                return base.SkipTimerAsync(index);
            }
        }

        /// <summary>
        /// Cuts the remaining time of the first timed slot by a percentage, and in parallel mode
        /// also of each later timed slot. With integer seconds, 600 s at 25 % becomes 600 - 150 =
        /// 450 s from now. When the remaining time is below maxTimeSkip, the slot instead ends 2 s
        /// from now.
        /// </summary>
        public void ChangeTimerProductionBuilding(int TimerReductionPercentage, int maxTimeSkip= 0) 
        {

            int timerIndex = FirstIndexTimeNotNull();

            if (timerIndex == -1) return;
            int _timerTimeLeft = GetTimerTimeLeft(timerIndex).SmartSeconds();
            int TimerReductionSeconds = 0;
            DateTime endTime = ServerTime.Now;

            // With the default maxTimeSkip of 0, this branch is never taken for a non-negative
            // remaining time.
            if (_timerTimeLeft < maxTimeSkip) 
            {
                SetNewEndTime(ServerTime.Now.AddSeconds(2), timerIndex);
            }
            else
            {
                // Integer maths truncates the reduction, e.g. 7 s at 33 % is 7 - 231/100 = 7 - 2 =
                // 5 s.
                TimerReductionSeconds = _timerTimeLeft - _timerTimeLeft * TimerReductionPercentage / 100;
                endTime = ServerTime.Now.AddSeconds(TimerReductionSeconds);
                SetNewEndTime(endTime, timerIndex);
            }
            // parallel
            if (IsParallel)
            {
                var asList = WorkQueue.ToList();
                for (int i = timerIndex + 1; i < WorkQueue.Count(); i++)
                {
                    if (GetTimeToProduce(asList[i]) != TimeSpan.Zero)
                    {
                        _timerTimeLeft = GetTimerTimeLeft(i).SmartSeconds();

                        if (_timerTimeLeft < maxTimeSkip)
                        {
                            SetNewEndTime(ServerTime.Now.AddSeconds(2), i);
                        }
                        else
                        {

                            TimerReductionSeconds = _timerTimeLeft - (_timerTimeLeft * TimerReductionPercentage) / 100;
                            endTime = ServerTime.Now.AddSeconds(TimerReductionSeconds);
                            SetNewEndTime(endTime, i);
                        }
                    }
                }
            }

            // Raises OnWorkProgress directly, without the extra RaiseProgress call that
            // RaiseWorkProgress makes.
            OnWorkProgress?.Invoke(this, EventArgs.Empty);
        }



        /// <summary>
        /// NPC buildings outside the editor, except exact TransformerComponent instances, show
        /// their last related token and a working visual while the logical state stays unchanged.
        /// Other buildings show the current work token and follow later starts through
        /// OnTokenStarted.
        /// </summary>
        public override void OnPostStart()
        {
            base.OnPostStart();

            if (IsNPC && (MainLoop.IsEditor == false) && GetType() != typeof(TransformerComponent))
            {
                StartSpawnedProducedToken(GetRelatedTokens().LastOrDefault());
                _SetVisualWorkState(EWorkState.Working);
            }
            else
            {
                if (WorkToken != null)
                {
                    StartSpawnedProducedToken(WorkToken);
                }
                
                OnTokenStarted += UpdateProducedToken;
            }
        }

        /// <summary>
        /// Unsubscribing is done even when OnPostStart took the NPC branch; removing a handler that
        /// was never added does nothing in C#.
        /// </summary>
        public override void OnStop()
        {
            OnTokenStarted -= UpdateProducedToken;
            _SetWorkState(EWorkState.Idle);
            _SetVisualWorkState(EWorkState.Idle);
            // Clearing the set lets OnNewToken fire again for tokens that were already seen,
            // unless __SeenTokens restores them.
            _seenTokens.Clear();
            EndSpawnedProducedToken(null);
            base.OnStop();
        }
        void UpdateProducedToken(ProductionComponent sender, Token token)
        {
            StartSpawnedProducedToken(token);
        }

        /// <summary>
        /// The WorkQueue upgrade is matched by its Data.Id string, not by Upgrade.EType. It is left
        /// out of automatic tracking and recorded by TRACK_WorkQueueUpgrade instead.
        /// </summary>
        protected override bool TRACK_IsUpgradeAutoTracked(UpgradeInfo upgrade) => upgrade.Data.Id != "WorkQueue" && base.TRACK_IsUpgradeAutoTracked(upgrade);
        protected override void TRACK_Upgrade(UpgradeInfo upgrade, InventoryComponent.OperationContext opContext)
        {
            base.TRACK_Upgrade(upgrade, opContext);

            if (upgrade.Data.Id == "WorkQueue")
            {
                TRACK_WorkQueueUpgrade(opContext);
            }
        }

        /// <summary>
        /// Records a purchase transaction that spent the original tokens of the operation and
        /// received one production slot.
        /// </summary>
        protected void TRACK_WorkQueueUpgrade(InventoryComponent.OperationContext opContext)
        {
            Product receivedProduct = new Product()
                .AddItem("production_slot", "slot", 1);

            GameEvent theEvent = new GameEvent("transaction")
                .AddPlayerProgress(Player)
                .AddTransaction("purchase", InventoryComponent.OperationContext.TRACK_PRODUCTION_INC_SLOTS, this)
                .AddProduct("productsSpent", opContext.OriginalTokens, false)
                .AddParam("productsReceived", receivedProduct);

            theEvent.Record();
        }

        public static bool DEBUG_FastProduction => GameplayCheatComponent.GP_FastProduction;

        /// <summary>
        /// Shows the object's name, the work and pickup queue counts, and how many pickable slots
        /// are taken.
        /// </summary>
        string DebugComponent.IDebugHudText.DEBUG_Text
        {
            get
            {
                var pk = PickableTokenSlots;
                int pk_size = pk.Count(s => s.IsTaken);
                return $"{GameObject.Name}\nW={WorkQueueCount}, P={PickupQueueCount}\nPVis={pk_size}";
            }
        }
    }
}
