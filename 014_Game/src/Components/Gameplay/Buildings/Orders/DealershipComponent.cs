/*
 * Runs a dealership order building that alternates between an open business day and a closed phase
 * on a timer, and turns claimed orders into star progress. The phase and star state live in the __
 * properties. _Init runs once the building is operational, either immediately or after a player
 * level-up. _Init schedules _Toggle at NextPhaseTime, and each toggle flips the phase and
 * schedules the next one. When the dealership closes, _SetOrders refills every order and narrows
 * the difficulty limits that GetDifficultyLimits hands out, so the batch average drifts toward the
 * middle of the progression range. Skipping pays a cost and then toggles at once.
 */
using Game.Data;
using Game.Data.Economy;
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine;
using Game.Components.PlayerProfile;
using Game.Attributes;
using Ixtarex.Sequences;
using Ixtarex.Util;
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixtarex.Aspects;
using Game.Components.Gameplay.Buildings.Orders.Generic;
namespace Game.Components.Gameplay.Buildings.Orders
{
    [Component("Buildings/Orders/")]
    [Scriptable]
    public class DealershipComponent : AtomicComponent, IFastAccess
    {
        /// <summary>
        /// Receives the new opened flag and the time of the next phase switch.
        /// </summary>
        public delegate void StateHandler(bool opened, DateTime time);
        public event StateHandler OnStateChanged;

        /// <summary>
        /// These are non-null only inside _SetOrders, where they override the progression's limits
        /// in GetDifficultyLimits.
        /// </summary>
        private float? _minDifficulty;
        private float? _maxDifficulty;

        protected override IOrderProgressionTable ProgressionTable => new DealershipOrderProgressionTable(Data.OrderProgressionID);
        protected DealershipOrderProgression DealershipProgression => Progression as DealershipOrderProgression;
        public bool IsOpened => __IsOpened;
        public DateTime NextPhaseTime => __Time;
        public ITokenTable SkipPhaseCost => _GetSkipCost();
        public int CurrentStars => __Stars;
        public int MaxStars => _GetMaxStars();
        public int StarLevel => __StarLevel;

        [TemplateOverride] [System.ComponentModel.Browsable(false)] public bool __IsOpened { get; set; }
        [TemplateOverride] [System.ComponentModel.Browsable(false)] public DateTime __Time { get; set; }
        [TemplateOverride] [System.ComponentModel.Browsable(false)] public int __Stars { get; set; }
        [TemplateOverride] [System.ComponentModel.Browsable(false)] public int __StarLevel { get; set; }

        ITokenTable _GetSkipCost()
        {
            if (IsOpened)
            {
                return DealershipProgression.RefreshCostTable;
            }
            // While closed, the cost scales linearly with the remaining time. Once NextPhaseTime
            // has passed, the remaining time counts as zero.
            return Parameters.SkipCost.GetLinearCost((NextPhaseTime > ServerTime.Now) ? NextPhaseTime - ServerTime.Now : TimeSpan.Zero);
        }

        int _GetMaxStars()
        {
            var prog = DealershipProgression;
            // The cap grows by MaxStarIncrement per star level up to FinalMaxStar. For example,
            // level 2, increment 5, initial 10 and final 30 give min(20, 30) = 20.
            return Math.Min((StarLevel * prog.MaxStarIncrement) + prog.InitialMaxStar, prog.FinalMaxStar);
        }
        /// <summary>
        /// A NaN or negative difficulty ratio yields 1 star, and a ratio of zero or more yields 3.
        /// </summary>
        public int GetNumStars(OrderComponent.IOrder order)
        {
            float diffRatio = GetDifficultyRatio(order);
            if (!float.IsNaN(diffRatio))
            {
                if (diffRatio >= 0) return 3;
                else if (diffRatio >= 0) return 2;
            }
            return 1;
        }

        void _SetOrders()
        {
            var prog = DealershipProgression;
            // Every order is cleared first, so the running average only covers orders refilled in
            // this pass.
            InternalOrders.ForEach(o => o.Clear());
            if (NumOrders > 0)
            {
                float mid = (prog.MinDifficulty + prog.MaxDifficulty) / 2.0f;
                int index = 0;
                float avgdif = 0;
                foreach (var order in InternalOrders)
                {
                    // The first order sees null limits and therefore uses the base range.
                    if (index > 0)
                    {
                        // With a range of 0 to 10 the midpoint is 5. If earlier orders average 7,
                        // the next range is 0 to 8. If they average 3, it is 2 to 10.
                        var avg = avgdif / index;
                        var tmin = prog.MinDifficulty + Math.Max(0, mid - avg);
                        var tmax = prog.MaxDifficulty - Math.Max(0, avg - mid);
                        _minDifficulty = tmin.Limit(prog.MinDifficulty, prog.MaxDifficulty);
                        _maxDifficulty = tmax.Limit(prog.MinDifficulty, prog.MaxDifficulty);
                    }
                    RefillOrder(order);
                    index++;
                    // The order's Difficulty is read after RefillOrder so that the average
                    // includes the newly generated order.
                    avgdif += order.Difficulty;
                }
                // The limits are reset so that refills outside this method use the base range
                // again.
                _minDifficulty = _maxDifficulty = null;
            }
        }
        private void _SetStatesSyncTask(bool opened, DateTime time)
        {
            __IsOpened = opened;
            __Time = time;
            // The event fires after the fields are updated, so handlers reading IsOpened or
            // NextPhaseTime see the new phase.
            OnStateChanged?.Invoke(opened, time);
        }
        private void _Open() => _SetStatesSyncTask(true, ServerTime.Now + DealershipProgression.BusinessDayTime);
        private void _Close() => _SetStatesSyncTask(false, ServerTime.Now + DealershipProgression.CloseTime);
        private void _Toggle()
        {
            if (IsOpened)
            {
                // Orders are regenerated when the business day ends, before the closed phase
                // begins.
                _SetOrders();
                _Close();
            }
            else
            {
                _Open();
            }
            // Each toggle schedules the next one, which keeps the open and closed cycle going.
            ScheduleUpdate(NextPhaseTime, _Toggle);
        }
        private void _Init()
        {
            var prog = DealershipProgression;
            // An invalid stored time means no phase has started yet, so orders are created and the
            // dealership opens. Otherwise the stored phase resumes at its saved time.
            if (!NextPhaseTime.IsValid())
            {
                _SetOrders();
                _Open();
            }
            ScheduleUpdate(NextPhaseTime, _Toggle);
        }
        async Task<RequestResponse> _SkipTimer()
        {
            if (Inventory == null) return RespondError(new GameError());
            var skipCost = SkipPhaseCost;
            var opContext = new InventoryComponent.OperationContext(skipCost, InventoryComponent.OperationContext.EReason.OrderDealer, InventoryComponent.OperationContext.EInteraction.OnlyIfError);
            var opResult = await Inventory.WithdrawAsync(opContext);
            // If the withdrawal fails, the phase and schedule stay unchanged.
            if (!opResult.IsSuccess) return RespondError();
            // The pending toggle is cancelled first so it cannot fire as well. _Toggle then
            // schedules a fresh one.
            CancelUpdate(_Toggle);
            _Toggle();
            return new RequestResponse();
        }

        /// <summary>
        /// The response of the async skip is discarded.
        /// </summary>
        public void SkipTimer() => MoreAsync.FireAndForgetTask(_SkipTimer());
        protected override void GetDifficultyLimits(OrderProgression prog, out float minDifficulty, out float maxDifficulty)
        {
            if (_minDifficulty.HasValue && _maxDifficulty.HasValue)
            {
                minDifficulty = _minDifficulty.Value;
                maxDifficulty = _maxDifficulty.Value;
            }
            else
            {
                base.GetDifficultyLimits(prog, out minDifficulty, out maxDifficulty);
            }
        }
        protected override void OrderClaimed(OrderComponent.Order order)
        {
            base.OrderClaimed(order);
            var stars = GetNumStars(order);
            var max = MaxStars;
            // For example, 8 stars plus 3 against a cap of 10 gives 11. The loop deposits one
            // reward token, raises StarLevel, and leaves 1 star. The cap is then recomputed for
            // the new level, and further thresholds repeat the loop.
            __Stars += stars;
            while (__Stars >= max)
            {
                var ctx = new InventoryComponent.OperationContext(new BaseTokenTable(DealershipProgression.StarRewardToken, 1), InventoryComponent.OperationContext.EReason.OrderDealer);
                Inventory?.Deposit(ctx);
                __StarLevel++;
                __Stars -= max;
                max = MaxStars;
            }
        }

        protected override void OnReady()
        {
            base.OnReady();
            // A building that is not yet operational waits for a player level-up before starting
            // its phases.
            if (IsOperational) _Init();
            else PlayerProfileComponent.SafeLoader.OnLoad(this, player => player.OnPlayerLeveledUp += Player_OnPlayerLeveledUp);
        }
        protected override void OnUnready()
        {
            CancelUpdate(_Toggle);
            if (Player != null) Player.OnPlayerLeveledUp -= Player_OnPlayerLeveledUp;
            base.OnUnready();
        }
        private void Player_OnPlayerLeveledUp(int previousLevel, int newLevel)
        {
            if (IsOperational)
            {
                // The handler unsubscribes before _Init, so later level-ups do not start a second
                // schedule.
                Player.OnPlayerLeveledUp -= Player_OnPlayerLeveledUp;
                _Init();
            }
        }
    }
}
