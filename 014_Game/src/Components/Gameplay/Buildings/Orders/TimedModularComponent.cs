/*
 * Builds and runs timed modular orders for a building. FillOrder turns an order's seed and level
 * into a recipe of distinct tokens, with per-entry cash and XP rewards and a score reward. The
 * cancel, fulfil, complete and skip overrides add a time bonus or play an animation clip. The
 * cooldown helpers read and move the end time of the first order, and ReducedOrderTimer shortens
 * that wait by a percentage or down to about two seconds. OrderLength caches one order's base
 * duration and index in fields that ReducedOrderTimer reads later. The IFastAccess members expose
 * fields and properties by numeric token and pass deeper levels to the base component.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Sequences;

using Game.Data;
using Game.Data.Economy;
using Game.Utils;
using Game.Utils.TokenTables;
using Game.Data.Extensions;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings.Orders
{
    [Scriptable]
    [Component("Buildings/Orders/", false)]
    public class TimedModularComponent : Buildings.Orders.Generic.OrderComponent, IFastAccess
    {
        /// <summary>
        /// Stays true until the first OrderLength call, which caches _baseOrderTime and _orderIndex
        /// and then clears it.
        /// </summary>
        bool _isFirstTimeReduction = true;
        /// <summary>
        /// Duration of the order cached by OrderLength, from its EndTime minus its StartTime.
        /// </summary>
        TimeSpan _baseOrderTime = TimeSpan.Zero;
        /// <summary>
        /// Index of the order whose end time ReducedOrderTimer moves; it is 0 until OrderLength
        /// stores another index.
        /// </summary>
        int _orderIndex = 0;

        /// <summary>
        /// A new table is built from Data.OrderProgressionID on every access; nothing caches it.
        /// </summary>
        protected override IOrderProgressionTable ProgressionTable { get { return new TimedModularOrderProgressionTable(Data.OrderProgressionID); } }

        /// <summary>
        /// The `as` cast yields null when Progression is of another type, and members that use it,
        /// such as ScoreToken, then fail.
        /// </summary>
        protected TimedModularOrderProgression TimedProgression { get { return Progression as TimedModularOrderProgression; } }

        protected override TimeSpan TimeToEndOfDelivery => _GetTimeUntilNewOrderReady();

        public override bool IsAtomicOrder => false;

        /// <summary>
        /// With DEBUG_FastOrder on, the delay is capped at 120 (2 * 60); for example, a
        /// TimeToCompleteOrder of 300 becomes 120 and 90 stays 90.
        /// </summary>
        public override int OrderDelayToFulfill => DEBUG_FastOrder ? Math.Min(2 * 60, TimedProgression.TimeToCompleteOrder) : TimedProgression.TimeToCompleteOrder;
        public override bool CanCancelOrder => true;
        public override bool AutoCompleteOrder => false;
        public override bool AutoClaimOrder => true;

        public Token ScoreToken => TimedProgression.ScoreToken;
        public string LeaderboardID => ScoreToken.GetLeaderboardID(World);

        public TimedModularComponent() : this(Building.EType.TimedModular) { }
        protected TimedModularComponent(Building.EType type) : base(type) { }

        void _AddOrderEntry(TimedModularOrderProgression prog, Random rng, Token token, int amount, int numEntries, BaseTokenTable recipe, BaseTokenTable rewards, IList<ITokenTable> entriesRewards)
        {
            // Points are the token's difficulty for this amount scaled by BonusXpMultiplier and
            // rounded up, so 3.2 difficulty at multiplier 1.5 gives 4.8, stored as 5.
            Int32 pointsPerEntry = (int)Math.Ceiling(token.CalcOrderDifficulty(amount) * prog.BonusXpMultiplier);
            // Cash and XP per entry scale linearly with the amount; for example, amount 4 at
            // OrderCashReward 5 gives 20.
            Int32 scPerEntry = amount * token.OrderCashReward;
            Int32 expPerEntry = amount * token.OrderXPReward;
            // Each entry adds the token amount to the shared recipe and XP points to the shared
            // rewards, while its own cash and XP go into a new table appended to entriesRewards.
            for (int i = 0; i < numEntries; i++)
            {
                BaseTokenTable entryReward = new BaseTokenTable();
                recipe.FastAdd(token, amount);
                rewards.Add(Token.PrimaryXPToken, pointsPerEntry);
                entryReward.FastAdd(Token.SCToken, scPerEntry);
                entryReward.FastAdd(Token.PrimaryXPToken, expPerEntry);
                entriesRewards.Add(entryReward);
            }
        }

        private TimeSpan _GetTimeUntilNewOrderReady()
        {
            // Only the first order is checked; with no orders, or when the conditions below fail,
            // the result is zero.
            Order order = InternalOrders.FirstOrDefault();

            if (order != null)
            {
                if (order.IsOnCooldown)
                {
                    // A cancelled order counts however far its end time lies, but a waiting order
                    // counts only while its end time is still in the future, so the result is
                    // never negative for it.
                    if ((order.WasCancelled) || ((order.State == Generic.OrderComponent.EOrderState.Waiting) && (order.EndTime > ServerTime.Now)))
                    {
                        return order.EndTime - ServerTime.Now;
                    }
                }
            }
            return TimeSpan.Zero;
        }

        public void SetNewEndTime(DateTime endTime)
        {
            Order order = InternalOrders.FirstOrDefault();

            if (order != null)
            {
                if (order.IsOnCooldown)
                {
                    // This mirrors the checks in _GetTimeUntilNewOrderReady but skips the future
                    // end-time test, so a waiting order already past its end can still be moved.
                    if ((order.WasCancelled) || ((order.State == Generic.OrderComponent.EOrderState.Waiting)))
                    {
                        order.EndTime = endTime;
                    }
                }
            }
        }

        public TimeSpan OrderLength(int index = 0)
        {
            // Only the first call reads the order. Later calls return the cached duration whatever
            // index they pass, and they do not change _orderIndex.
            if (_isFirstTimeReduction)
            {
                _orderIndex = index;
                var order = GetOrder(index);
                var endTime = order.EndTime;
                var startTime = order.StartTime;
                _baseOrderTime = endTime.Subtract(startTime);
                _isFirstTimeReduction = false;
            }
            return _baseOrderTime;
        }

        public DateTime ReducedOrderTimer(int percentage, int maxTimeSkip = 0)
        {
            double _timeReduced;
            DateTime endTime = ServerTime.Now;
            // With the default maxTimeSkip of 0 this test never passes, because the remaining time
            // is never below zero, so the percentage branch runs.
            if (_GetTimeUntilNewOrderReady().TotalSeconds < maxTimeSkip)
            {
                // When the wait is shorter than maxTimeSkip, all but 2 seconds are removed; for
                // example, 50 s left with maxTimeSkip 60 removes 48 s.
                _timeReduced = _GetTimeUntilNewOrderReady().TotalSeconds - 2;
                endTime = GetOrder(_orderIndex).EndTime.AddSeconds(-_timeReduced);
            }
            else
            {
                // A percentage of the remaining wait is removed; for example, 600 s left at 25
                // percent moves the end time 150 s earlier. With no wait left, the reduction is
                // zero.
                _timeReduced = _GetTimeUntilNewOrderReady().TotalSeconds * percentage / 100;
                endTime = GetOrder(_orderIndex).EndTime.AddSeconds(-_timeReduced);
            }
            // The new end time is only applied when the first order passes SetNewEndTime's checks,
            // but it is returned either way.
            SetNewEndTime(endTime);
            return endTime;
        }

        protected override void FillOrder(Buildings.Orders.Generic.OrderComponent.Order order)
        {
            BaseTokenTable recipe = new BaseTokenTable();
            BaseTokenTable rewards = new BaseTokenTable();
            List<ITokenTable> entriesRewards = new List<ITokenTable>();

            // Seeding from order.Seed makes every random choice below repeat for the same order.
            Random rng = new Random(order.Seed);

            TimedModularOrderProgression prog = GetProgression(order.Level) as TimedModularOrderProgression;
            
            List<Token> tokens = SelectTokens(order, prog.FindableTokens, prog.UnlockedTokens).ToList();

            // The order can hold no more distinct tokens than the selection offers, even if
            // prog.NumTokens is larger.
            int numTokens = Math.Min(tokens.Count, prog.NumTokens);

            // The upper bound of Random.Next is exclusive, so the + 1 makes MaxNumEntries
            // reachable.
            int numEntries = rng.Next(prog.MinNumEntries, prog.MaxNumEntries + 1);
            // This picks a scale uniformly in [MinDifficulty, MaxDifficulty). At level 10 with a
            // scale of 1.5, diffMax is 15.
            double diffScale = rng.NextDouble() * (prog.MaxDifficulty - prog.MinDifficulty) + prog.MinDifficulty;
            int diffMax = (int)(order.Level * diffScale);

            HashSet<int> usedTokens = new HashSet<int>();

            for (int i = 0; i < numTokens; i++)
            {
                // diffMax / numEntries is integer division: with diffMax 15 and 3 entries, only
                // unused tokens with OrderDifficulty up to 5 qualify.
                List<Token> validTokens = tokens.Where(t => (t.OrderDifficulty <= (diffMax / numEntries)) && !usedTokens.Contains(t.Index)).ToList();
                // When no token qualifies, the iteration adds nothing, so the order can end with
                // fewer tokens than numTokens.
                if (validTokens.Count > 0)
                {
                    Token token = validTokens[rng.Next(validTokens.Count)];
                    // The amount spreads diffMax over the token's difficulty and the entry count,
                    // and Math.Min caps it at prog.MaxAmount.
                    int amount = Math.Min(prog.MaxAmount, (int)Math.Ceiling((double)(diffMax / token.OrderDifficulty / numEntries)));
                    _AddOrderEntry(prog, rng, token, amount, numEntries, recipe, rewards, entriesRewards);
                    usedTokens.Add(token.Index);
                }
            }
            // An empty recipe leaves the order unfilled: no score, extra rewards or FillModular
            // call.
            if (recipe.Count > 0)
            {
                float difficulty = recipe.GetOrderDifficulty();
                if (difficulty > 0f)
                {
                    // The score reward is the recipe difficulty times LeaderboardMultiplier,
                    // rounded up; for example, 12.3 * 2 = 24.6 gives 25.
                    float scorePoints = difficulty * prog.LeaderboardMultiplier;
                    rewards.Add(ScoreToken, (int)Math.Ceiling(scorePoints));
                }
                AddExtraRewards(prog, rng, recipe, rewards);
                order.FillModular(recipe, rewards, entriesRewards, false, null);
            }
        }

        protected override bool CanCancel(Buildings.Orders.Generic.OrderComponent.Order order)
        {
            if (base.CanCancel(order))
            {
                // Cancelling is refused as soon as any entry is Fulfilled, even when the base
                // class allows it.
                for (int i = 0, count = order.InternalEntries.Count; i < count; i++)
                {
                    if (order.InternalEntries[i].State == Generic.OrderComponent.EEntryState.Fulfilled)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        protected override void OrderCancelled(Buildings.Orders.Generic.OrderComponent.Order order)
        {
            base.OrderCancelled(order);

            PlayAnimClip(DeliverClip);
        }

        protected override void OrderFulfilled(Buildings.Orders.Generic.OrderComponent.Order order)
        {
            base.OrderFulfilled(order);

            // The time left before EndTime becomes a bonus; a fulfilment after EndTime gives a
            // non-positive span and no bonus.
            TimeSpan timeReduced = order.EndTime - ServerTime.Now;
            if (timeReduced.TotalHours > 0)
            {
                TimedModularOrderProgression prog = GetProgression(order.Level) as TimedModularOrderProgression;
                // For example, 1.5 hours left at PointsPerHour 10 gives 15 points, and
                // Math.Ceiling turns a fractional 14.2 into 15.
                double pointsReduced = timeReduced.TotalHours * prog.PointsPerHour;
                // The bonus is only added when the rewards are a BaseTokenTable, since FastAdd is
                // called on that type.
                if (order.Rewards is BaseTokenTable table && pointsReduced > 0)
                {
                    table.FastAdd(ScoreToken, (int)Math.Ceiling(pointsReduced));
                }
            }
        }

        protected override void OrderCompleted(Buildings.Orders.Generic.OrderComponent.Order order)
        {
            base.OrderCompleted(order);

            PlayAnimClip(DeliverClip);
        }

        protected override void OrderSkipped(Buildings.Orders.Generic.OrderComponent.Order order)
        {
            base.OrderSkipped(order);

            PlayAnimClip(IdleClip);
        }

        [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level addresses an ancestor class, so the call moves up one level with the
            // level decremented.
            if (level != 0)
            {
                base.SetFastValue(token, level - 1, value);
                return;
            }

            switch (token)
            {
                // Tokens 4 to 13 name computed properties; a write to them is accepted and has no
                // effect.
                case 4:
                    break;
                case 5:
                    break;
                case 6:
                    break;
                case 7:
                    break;
                case 8:
                    break;
                case 9:
                    break;
                case 10:
                    break;
                case 11:
                    break;
                case 12:
                    break;
                case 13:
                    break;
                case 1:
                    _isFirstTimeReduction = (System.Boolean)value;
                    break;
                case 2:
                    _baseOrderTime = (System.TimeSpan)value;
                    break;
                case 3:
                    _orderIndex = (System.Int32)value;
                    break;
                default:
                    // Any token outside 1 to 13 raises FastAccessException.
                    throw new FastAccessException(token);
            }
        }

        [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
        object IFastAccess.GetFastValue(int token, int level)
        {
            // A nonzero level is forwarded up one level with the level decremented, as in
            // SetFastValue.
            if (level != 0)
                return base.GetFastValue(token, level - 1);

            switch (token)
            {
                case 1:
                    return _isFirstTimeReduction;
                case 2:
                    return _baseOrderTime;
                case 3:
                    return _orderIndex;
                case 4:
                    return ProgressionTable;
                case 5:
                    return TimedProgression;
                case 6:
                    return TimeToEndOfDelivery;
                case 7:
                    return IsAtomicOrder;
                case 8:
                    return OrderDelayToFulfill;
                case 9:
                    return CanCancelOrder;
                case 10:
                    return AutoCompleteOrder;
                case 11:
                    return AutoClaimOrder;
                case 12:
                    return ScoreToken;
                case 13:
                    return LeaderboardID;
                default:
                    throw new FastAccessException(token);
            }
        }

		/// <summary>
		/// Map from field or property key to the local token 1 to 13; it stays null until
		/// GetFastTokenKey first runs.
		/// </summary>
		static Dictionary<FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Synchronized on a static method locks on the type, so only one thread builds the lazily
		/// created map.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected new static int GetFastTokenKey(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<Ixtarex.Aspects.FastTokenKey, int>(13)
                {
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "_isFirstTimeReduction")] = 1,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "_baseOrderTime")] = 2,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "_orderIndex")] = 3,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "ProgressionTable")] = 4,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "TimedProgression")] = 5,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "TimeToEndOfDelivery")] = 6,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "IsAtomicOrder")] = 7,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "OrderDelayToFulfill")] = 8,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "CanCancelOrder")] = 9,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "AutoCompleteOrder")] = 10,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "AutoClaimOrder")] = 11,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "ScoreToken")] = 12,
                    [new Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Orders.TimedModularComponent", "LeaderboardID")] = 13
                };

            // A key not declared here is looked up in the base order component with the level
            // raised by one.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out int token))
                return Buildings.Orders.Generic.OrderComponent.GetFastAccessToken(fastTokenKey, level + 1);

			// The level goes in bits 24 and up and the token in the low bits; for example, token 2
			// at level 1 gives 2 | (1 << 24) = 16777218.
			return token | (level << 24);
		}
	}
}
