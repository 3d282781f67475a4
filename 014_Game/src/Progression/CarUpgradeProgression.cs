/*
 * Tracks player car-upgrade goals as counter tasks that react to the static rank-up, stat-up and
 * tier-up events of PlayerProgressionComponent. The abstract base subscribes to all three events
 * after base activation and unsubscribes before base deactivation. It forwards each event to an
 * overridable hook unless the owner's context or the car's owner is null or the task is already
 * complete. CarStatUpTaskInfo adds one per stat-up event. The other subclasses recount over
 * Progression.CarInfos with SetCount, once on activation so earlier progress counts, and again on
 * each relevant event.
 */
using System;
using System.Linq;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Data.Extensions;
using Game.Utils;

namespace Game.Progression
{
    [Serializable]
    public abstract class CarUpgradeTaskInfo : CounterTaskInfo
    {
        /// <summary>
        /// Resolved through Owner.Context on every read; the event handlers check Owner.Context for
        /// null before any hook can reach it.
        /// </summary>
        public PlayerProgressionComponent Progression => Owner.Context.PlayerProgression;

        protected override void OnActivate()
        {
            base.OnActivate();
            // The events are static, so every active task instance receives every car change; the
            // matching unsubscribe in OnDeactivate stops deactivated tasks from being called and
            // from being kept reachable by the event.
            PlayerProgressionComponent.OnCarRankUp += _OnCarRankUp;
            PlayerProgressionComponent.OnCarStatUp += _OnCarStatUp;
            PlayerProgressionComponent.OnCarTierUp += _OnCarTierUp;
        }
        protected override void OnDeactivate()
        {
            PlayerProgressionComponent.OnCarRankUp -= _OnCarRankUp;
            PlayerProgressionComponent.OnCarStatUp -= _OnCarStatUp;
            PlayerProgressionComponent.OnCarTierUp -= _OnCarTierUp;
            base.OnDeactivate();
        }
        
        private void _OnCarRankUp(PlayerProgressionComponent.ICarInfo carInfo)
        {
            // Events for a car without an owner, or arriving while the task has no context, are
            // dropped; the same two guards repeat in the stat-up and tier-up handlers.
            if (Owner.Context == null || carInfo?.Owner == null) return;
            if (IsCompleted) return;
            OnRankUp(carInfo);
        }

        private void _OnCarStatUp(PlayerProgressionComponent.ICarInfo carInfo)
        {
            if (Owner.Context == null || carInfo?.Owner == null) return;
            if (IsCompleted) return;
            OnStatUp(carInfo);
        }
        
        private void _OnCarTierUp(PlayerProgressionComponent.ICarInfo carInfo)
        {
            if (Owner.Context == null || carInfo?.Owner == null) return;
            if (IsCompleted) return;
            OnTierUp(carInfo);
        }

        protected virtual void OnRankUp(PlayerProgressionComponent.ICarInfo carInfo) { }
        protected virtual void OnStatUp(PlayerProgressionComponent.ICarInfo carInfo) { }
        protected virtual void OnTierUp(PlayerProgressionComponent.ICarInfo carInfo) { }
    }

    [Serializable]
    public class CarStatUpTaskInfo : CarUpgradeTaskInfo
    {
        public override string Message => GetLabelID("task.car_stat_up").LocString(TotalAmount);

        /// <summary>
        /// Counts events rather than cars: three stat upgrades on one car add three.
        /// </summary>
        protected override void OnStatUp(PlayerProgressionComponent.ICarInfo carInfo) => Increment(1);

    }

    [Serializable]
    public class CarTierUpTaskInfo : CarUpgradeTaskInfo
    {
        public override string Message => GetLabelID("task.car_tier_up").LocString(TotalAmount, TierGoal);
        public int TierGoal => Data.ParamAmount2;

        /// <summary>
        /// Example: TierGoal 3 and cars at tiers 1, 3 and 5 give a count of 2.
        /// </summary>
        void _UpdateCounter() => SetCount(Progression.CarInfos.Count(c =>  c.Tier >= TierGoal));
        
        protected override void OnTierUp(PlayerProgressionComponent.ICarInfo carInfo) 
        {
            // Recounts only when this car's tier equals TierGoal; a car already above the goal
            // moving higher leaves the count unchanged.
            if (carInfo.Tier == TierGoal) _UpdateCounter();
        }
        
        protected override void OnActivate()
        {
            base.OnActivate();
            _UpdateCounter();
        }
    }

    [Serializable]
    public class CarMaxTierTaskInfo : CarUpgradeTaskInfo
    {
        public override string Message => GetLabelID("task.car_max_tier").LocString(TotalAmount, Class?.CarClassID);
        public CarClass Class => Data.ParamID.ToCarClass();

        void _UpdateCounter() => SetCount(Progression.CarInfos.Count(c => c.Tier == c.Data.RealMaxTier && c.Data.CarClass == Class));
        
        protected override void OnTierUp(PlayerProgressionComponent.ICarInfo carInfo)
        {
            // The trigger ignores class; the recount applies the class filter taken from ParamID.
            if(carInfo.Tier == carInfo.Data.RealMaxTier) _UpdateCounter();
        }
        
        protected override void OnActivate()
        {
            base.OnActivate();
            _UpdateCounter();
        }
    }

    [Serializable]
    public class CarUnlockTaskInfo : CarUpgradeTaskInfo
    {
        public override string Message => GetLabelID("task.car_unlock").LocString(TotalAmount);
    
        void _UpdateCounter() => SetCount(Progression.CarInfos.Count(c => c.IsUnlocked && c.Data.ShowInCarCenter));

        /// <summary>
        /// Recounts on every rank-up event, whatever the car, since the unlocked count is rebuilt
        /// from all cars each time.
        /// </summary>
        protected override void OnRankUp(PlayerProgressionComponent.ICarInfo carInfo) => _UpdateCounter();

        protected override void OnActivate()
        {
            base.OnActivate();
            _UpdateCounter();
        }
    }

    [Serializable]
    public class CarRankUpTaskInfo : CarUpgradeTaskInfo
    {
        public override string Message => GetLabelID("task.car_rank_up").LocString(TotalAmount, RankGoal);
        public int RankGoal => Data.ParamAmount2;

        /// <summary>
        /// Counts unlocked cars whose Rank is at least RankGoal; for example RankGoal 2 and
        /// unlocked ranks 1, 2 and 4 give 2.
        /// </summary>
        void _UpdateCounter() => SetCount(Progression.CarInfos.Count(c => c.IsUnlocked && c.Rank >= RankGoal));
        
        protected override void OnRankUp(PlayerProgressionComponent.ICarInfo carInfo)
        {
            if (carInfo.Rank == RankGoal) _UpdateCounter();
        }
        
        protected override void OnActivate()
        {
            base.OnActivate();
            _UpdateCounter();
        }
    }

    [Serializable]
    public class CarMaxRankTaskInfo : CarUpgradeTaskInfo
    {
        public override string Message => GetLabelID("task.car_max_rank").LocString(TotalAmount, Class?.CarClassID);
        public CarClass Class => Data.ParamID.ToCarClass();

        /// <summary>
        /// Counts cars of Class at exactly their MaxRank; unlike the rank-goal task it does not
        /// check IsUnlocked.
        /// </summary>
        void _UpdateCounter() => SetCount(Progression.CarInfos.Count(c => c.Rank == c.Data.MaxRank && c.Data.CarClass == Class));
        
        protected override void OnRankUp(PlayerProgressionComponent.ICarInfo carInfo)
        {
            if(carInfo.Rank == carInfo.Data.MaxRank) _UpdateCounter();
        }
        
        protected override void OnActivate()
        {
            base.OnActivate();
            _UpdateCounter();
        }
    }
}
