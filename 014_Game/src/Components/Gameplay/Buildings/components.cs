/*
 * Menu buildings decide when to show notification bubbles, and visual filter components switch
 * their game object on or off at thresholds of building progress or storage fill. CarsComponent
 * and AchievementsComponent override RequiresBubble and subscribe to progression, inventory or
 * profile events. Each of those events calls UpdateBubble for the bubble types the component
 * handles, so the check runs again after every relevant change. The production and construction
 * filters find the building they watch among their object's components. They then either enable at
 * once or ask the scheduler to enable them when the set fraction of work time has passed, and each
 * filter holds at most one pending scheduled update. The storage filter compares a storage's fill
 * ratio with its threshold each time the inventory gets a deposit or a withdrawal.
 */
namespace Game.Components.Gameplay.Buildings
{
    using System;
    using System.Collections.Generic;
    using Ixtarex.Engine;
    using Data.Generic.Extensions;
    using Ixtarex.Util;
    using System.Linq;
    using Game.Data;
    using Ixtarex.Sequences;
    using Game.Components.PlayerProfile;
    using Game.Components.Gameplay.Buildings.Productions.Generic;
    using Token = Game.Data.Token;

    /// <summary>
    /// Progression-type menu building whose bubbles flag car unlocks, rank-ups and tier upgrades
    /// that the inventory can currently afford.
    /// </summary>
    [Component( "Buildings/" )]	
    [Scriptable]
    public class CarsComponent : MenuComponent
    {	

        #region Constructor
        public CarsComponent ( ) : base( Building.EType.Progression )
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// Checks cars only when the component is ready, unlocked and has progression data, and
        /// returns true at the first car that qualifies for the requested bubble. Every CanWithdraw
        /// probe is made with false as its second argument.
        /// </summary>
        protected override bool RequiresBubble ( Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType type )
        {
            if ( IsReady && PlayerProgression != null && IsUnlocked )
            {
                InventoryComponent _invCmp = Inventory;
                IEnumerable <PlayerProgressionComponent.ICarInfo> carInfos = PlayerProgression.CarInfos;

                foreach ( PlayerProgressionComponent.ICarInfo item in carInfos )
                {
                    switch ( type )
                    {
                        case Game.Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.CarUnlockAvail:
                            // An unlock bubble needs a non-empty next-rank cost, a car that is
                            // still locked, and an inventory that can cover that cost.
                            if ( item.NextRankCostTable != null && item.NextRankCostTable.Count > 0 && !item.IsUnlocked && _invCmp.CanWithdraw( item.NextRankCostTable, false ) )
                            {
                                return true;
                            }
                            break;
                        case Game.Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.CarRankUpAvail:
                            // A rank-up uses the same next-rank cost test, but only for cars that
                            // are already unlocked.
                            if ( item.NextRankCostTable != null && item.NextRankCostTable.Count > 0 && item.IsUnlocked && _invCmp.CanWithdraw( item.NextRankCostTable, false ) )
                            {
                                return true;
                            }
                            break;
                        case Game.Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.CarUpgradeAvail:
                            // Each entry of the next-tier cost is tested on its own inside a fresh
                            // BaseTokenTable. One affordable entry whose state is not Fulfilled is
                            // enough: with entry 0 Fulfilled and entry 1 affordable, the loop
                            // returns true at i = 1.
                            if ( item.NextTierCostTable != null && item.IsUnlocked )
                            {
                                for ( int i = 0, c = item.NextTierCostTable.Count; i < c; ++i )
                                {
                                    if ( _invCmp.CanWithdraw( new Game.Utils.TokenTables.BaseTokenTable( item.NextTierCostTable[ i ] ), false ) && item.GetNextTierCostState( i ) != PlayerProgressionComponent.ECarInfoTierCostState.Fulfilled )
                                    {
                                        return true;
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            // Reached when no car matched, or the component was not ready; other bubble types are
            // left entirely to the base class.
            return base.RequiresBubble( type );
        }
        #endregion

        #region MonoBehaviour overrides
        /// <summary>
        /// SafeLoader attaches the handlers whenever each profile component becomes available, so
        /// OnReady does not depend on load order.
        /// </summary>
        protected override void OnReady ( )
        {
            base.OnReady( );

            PlayerProgressionComponent.SafeLoader.OnLoad( this, ( PlayerProgressionComponent progCmp ) =>
            {
                progCmp.OnCarInfoStateChanged += ProgCmp_OnCarInfoStateChanged;
            } );

            InventoryComponent.SafeLoader.OnLoad( this, ( InventoryComponent invCmp ) =>
            {
                invCmp.OnTokenChanged += InvCmp_OnTokenChanged;
            } );
        }

        /// <summary>
        /// Each CancelOnLoad call is given a lambda that removes the handler OnReady added for that
        /// component.
        /// </summary>
        protected override void OnUnready ( )
        {
            PlayerProgressionComponent.SafeLoader.CancelOnLoad( this, ( PlayerProgressionComponent prog ) => prog.OnCarInfoStateChanged -= ProgCmp_OnCarInfoStateChanged );
            InventoryComponent.SafeLoader.CancelOnLoad( this, ( InventoryComponent inv ) => inv.OnTokenChanged -= InvCmp_OnTokenChanged );

            base.OnUnready( );
        }

        /// <summary>
        /// Any car state change can alter all three bubbles, so all are recomputed; the changed car
        /// itself is not inspected.
        /// </summary>
        private void ProgCmp_OnCarInfoStateChanged ( PlayerProgressionComponent.ICarInfo carInfo )
        {
            UpdateBubble( Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.CarUnlockAvail, false );
            UpdateBubble( Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.CarRankUpAvail, false );
            UpdateBubble( Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.CarUpgradeAvail, false );
        }

        /// <summary>
        /// Token changes alter affordability, so the same three bubbles are recomputed whatever the
        /// token, quantities or reason.
        /// </summary>
        private void InvCmp_OnTokenChanged ( Token token, int oldQuantity, int newQuantity, InventoryComponent.OperationContext.EReason reason )
        {
            UpdateBubble( Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.CarUnlockAvail, false );
            UpdateBubble( Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.CarRankUpAvail, false );
            UpdateBubble( Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.CarUpgradeAvail, false );
        }
        #endregion
    }
}

namespace Game.Components.Gameplay.Buildings
{
	using Ixtarex.Engine;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Game.Data;
	using Game.Components.PlayerProfile;
	using Game.Data.Generic.Extensions;
	
	/// <summary>
	/// Menu building with two bubbles: one for unseen achievements whose group is unlocked, one for
	/// seen achievements that have a claimable task.
	/// </summary>
	[Component("Buildings/")]
	[Ixtarex.Sequences.Scriptable]
	public class AchievementsComponent : MenuComponent
	{
        private const string REWARDS_PENDING_TEMPLATE_PATH = "Sprites/Buildings/Menu/goals_notif_complete/art_goals_notif_complete.tx";
        private const string UNSEEN_GROUP_TEMPLATE_PATH = "Sprites/Buildings/Menu/goals_notif_new/art_goals_notif_new.tx";
		
        #region Constructor
        public AchievementsComponent ( ) : base( Building.EType.Progression )
        { }
        #endregion

        /// <summary>
        /// Recomputes both bubble types this component handles. It is the handler for list-wide
        /// achievement changes and is also called by the single-achievement and level-up handlers.
        /// </summary>
        private void _UpdateBubble ( ) { UpdateBubble( Game.Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.NewItemAvail, false ); UpdateBubble( Game.Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.RewardsAvail, false ); }

        /// <summary>
        /// A true result from the base class wins. Achievements are queried only when the base says
        /// no and the component is started, unlocked and has progression data. NewItemAvail needs
        /// an unseen achievement whose group IsUnlocked for World, and RewardsAvail needs a seen
        /// achievement with a non-null ClaimableTask. Any other type returns the base result.
        /// </summary>
        protected override bool RequiresBubble ( Game.Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType type )
        {
            bool reqMenu = base.RequiresBubble( type );

            if ( !reqMenu && Started && PlayerProgression != null && IsUnlocked )
            {
                if ( type == Game.Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.NewItemAvail )
                    return PlayerProgression.Achievements.Any( ( a ) => !a.Seen && a.Data.Group.IsUnlocked( World ) );
                else if ( type == Game.Components.Gameplay.Buildings.Generic.BuildingComponent.EBubbleType.RewardsAvail )
                    return PlayerProgression.Achievements.Any( ( a ) => a.Seen && a.ClaimableTask != null );
            }

            return reqMenu;
        }

        #region MonoBehaviour overrides
        /// <summary>
        /// Subscriptions wait for each profile component to load; a player level-up also triggers a
        /// recheck of both bubbles.
        /// </summary>
        public override void OnPostStart ( )
        {
            base.OnPostStart( );

            PlayerProgressionComponent.SafeLoader.OnLoad( this, ( PlayerProgressionComponent progCmp ) =>
            	{
	                progCmp.OnAchievementsChanged += _UpdateBubble;
	                progCmp.OnAchievementChanged += ProgCmp_OnAchievementChanged;
				} );

			PlayerProfileComponent.SafeLoader.OnLoad( this, ( PlayerProfileComponent playerCmp ) =>
				{
					playerCmp.OnPlayerLeveledUp += PlayerCmp_OnPlayerLeveledUp;
				} );
        }

        /// <summary>
        /// Handlers are removed through the PlayerProgression and Player properties; when either
        /// property is null at stop, its handlers are left as they are.
        /// </summary>
        public override void OnStop ( )
        {
            if ( PlayerProgression != null )
            {
                PlayerProgression.OnAchievementsChanged -= _UpdateBubble;
                PlayerProgression.OnAchievementChanged -= ProgCmp_OnAchievementChanged;
            }
			if ( Player != null )
			{
				Player.OnPlayerLeveledUp -= PlayerCmp_OnPlayerLeveledUp;
			}

            base.OnStop( );
        }
        #endregion

        #region Events-handling methods
        private void ProgCmp_OnAchievementChanged ( PlayerProgressionComponent.IAchievement achievement )
        {
        	_UpdateBubble( );
        }

		private void PlayerCmp_OnPlayerLeveledUp ( int previousLevel, int newLevel )
		{
			_UpdateBubble( );
		}
        #endregion
    }
}


namespace Game.Components.Gameplay.Buildings
{
    using Ixtarex.Engine;
    using Game.Components.Gameplay.Buildings.Productions.Generic;
    using Game.Components.PlayerProfile;
    using Game.Utils.Extensions;
    using System.Linq;
    using Ixtarex.Util;
    using static Game.Utils.Scheduler;

    /// <summary>
    /// Generic base for the building visual filters: it holds the watched building, the activation
    /// threshold and the id of one scheduled update.
    /// </summary>
    [KeepInHeadlessMode(false)]
    [Component("VisualFilters/", true)]
    public class VisualEnableOnBuildingBase<T> : Ixtarex.Engine.Component
        where T: Components.Gameplay.Buildings.Generic.BuildingComponent
    {
        [System.ComponentModel.Browsable(true)]
        public T BuildingToWatch { get; set; }

        /// <summary>
        /// Fraction of stage time, from 0 to 1, that must have passed before the object is shown.
        /// </summary>
        [Range(0.0f, 1.0f)]
        public float FullPercentageToActivate { get; set; } = 0f;

        /// <summary>
        /// A zero id means no update is scheduled.
        /// </summary>
        protected bool HasTimedUpdate { get { return TimedUpdateID != 0; } }
        private uint TimedUpdateID = 0;

        /// <summary>
        /// Overwrites BuildingToWatch with the first T found by searching from the root toward the
        /// leaves, which may be null, even when the property was already set.
        /// </summary>
        protected T FindParent()
        {
            BuildingToWatch = GameObject.FindComponents<T>(GameExt.FindDirection.RootThenLeaf).FirstOrDefault();

            return BuildingToWatch;
        }

        public override void OnStop()
        {
            StopTimedUpdate();
        }

        /// <summary>
        /// Cancels only when an id is held; the id is passed by reference to CancelUpdate.
        /// </summary>
        protected void StopTimedUpdate()
        {
            if (TimedUpdateID != 0)
            {
                Game.Utils.Scheduler.CancelUpdate(ref TimedUpdateID);
            }
        }

        /// <summary>
        /// Cancels any earlier update first, so at most one timed update is ever pending per
        /// component.
        /// </summary>
        protected void StartTimedUpdate(double delaySec, UpdateHandler handler)
        {
            StopTimedUpdate();

            TimedUpdateID = Game.Utils.Scheduler.ScheduleUpdate(delaySec, handler);
        }
    }

    [KeepInHeadlessMode(false)]
    [Component("VisualFilters/")]
    public class VisualEnableOnBuildingProductionPct : VisualEnableOnBuildingBase<ProductionComponent>
    {
        /// <summary>
        /// Starts hidden and then listens for progress. When no production component is found,
        /// nothing is subscribed, and DoDeActivation leaves the object as it is.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            FindParent();
            DoDeActivation();

            if (BuildingToWatch != null)
            {
                BuildingToWatch.OnProgressed += OnProgressed;
            }
        }

        /// <summary>
        /// Hides the object and cancels the timer before unsubscribing from progress events.
        /// </summary>
        public override void OnStop()
        {
            DoDeActivation();

            base.OnStop();

            if (BuildingToWatch != null)
            {
                BuildingToWatch.OnProgressed -= OnProgressed;
            }
        }

         /// <summary>
         /// Ignores events from other buildings. While working with positive total and remaining
         /// time, it schedules activation after total seconds times the threshold minus the spent
         /// fraction: threshold 0.75, spent 0.25 and total 120 s give a 60 s delay. If either time
         /// is not positive it enables at once, and if the building is not working it hides.
         /// </summary>
         public void ManageActivation(Generic.BuildingComponent building)
        {
            if (BuildingToWatch == null)
            {
                return;
            }

            if (building != BuildingToWatch)
            {
                return;
            }

            if (BuildingToWatch.WorkState == ProductionComponent.EWorkState.Working)
            {
                var remainTime = BuildingToWatch.WorkTimeLeft;
                var totalTime = BuildingToWatch.WorkTotalTime;

                if (totalTime.IsPos()  && remainTime.IsPos())
                {
                    var remainingPct = FullPercentageToActivate - BuildingToWatch.StageFullTimeSpentPct;
                    var timeDelaySec = totalTime.TotalSeconds * remainingPct;

                    StartTimedUpdate(timeDelaySec, OnPctReached);
                }
                else
                {
                    DoActivation();
                }
            }
            else
            {
                DoDeActivation();
            }
        }


        public void OnProgressed(Generic.BuildingComponent building)
        {
            ManageActivation(building);
           
        }

        
        public void OnTimerReduced(Generic.BuildingComponent building)
        {
            ManageActivation(building);

        }

        /// <summary>
        /// Does nothing without a watched building; otherwise it shows the object and drops any
        /// pending timer.
        /// </summary>
        private void DoActivation()
        {
            if (BuildingToWatch == null)
            {
                return;
            }
           
            GameObject.Enabled = true;

            StopTimedUpdate();
        }

        private void DoDeActivation()
        {
            if (BuildingToWatch == null)
            {
                return;
            }

            GameObject.Enabled = false;

            StopTimedUpdate();
        }

        /// <summary>
        /// Scheduler callback that fires when the computed delay ends.
        /// </summary>
        public void OnPctReached()
        {
            DoActivation();
        }

    }

    [KeepInHeadlessMode(false)]
    [Component("VisualFilters/")]
    public class VisualEnableOnBuildingConstructionPct : VisualEnableOnBuildingBase<Components.Gameplay.Buildings.Generic.BuildingComponent>
    {

        /// <summary>
        /// TestIfEnabled sets visibility straight away. Events are subscribed only when it returns
        /// false, so a building already past the threshold is never watched.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            FindParent();

            if (BuildingToWatch != null)
            {
                if (!TestIfEnabled())
                {
                    BuildingToWatch.OnStageChanged += OnStageChanged;
                    BuildingToWatch.OnTimerReduced += OnTimerChanged;
                }
            }
        }

        /// <summary>
        /// base.OnStop cancels the timer. Removing handlers that were never added has no effect on
        /// C# events.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            if (BuildingToWatch != null)
            {
                BuildingToWatch.OnStageChanged -= OnStageChanged;
                BuildingToWatch.OnTimerReduced -= OnTimerChanged;
            }
        }

        /// <summary>
        /// Acts only while the stage's SequenceEvent contains "BuildStage". The delay is computed
        /// as in the production filter: threshold 0.5, spent 0.2 and 300 s total give 90 s. Once
        /// the delay is scheduled the stage-change handler is removed, and timer reductions go on
        /// rescheduling.
        /// </summary>
        public void ManageActivation()
        {

            if (BuildingToWatch == null)
            {
                return;
            }
           

            if(BuildingToWatch.Stage.SequenceEvent.Contains("BuildStage"))
            {

                if (TestIfEnabled())
                {
                    DoActivation();
                }
                else
                {
                    int RemainTimeSec;
                    int TotalTimeSec;
                    BuildingToWatch.GetRemainingStageTimeSec(true, out RemainTimeSec, out TotalTimeSec);

                    if (TotalTimeSec > 0 && RemainTimeSec > 0)
                    {
                        var remainingPct = FullPercentageToActivate - BuildingToWatch.StageFullTimeSpentPct;

                        var timeDelaySec = TotalTimeSec * remainingPct;

                        StartTimedUpdate(timeDelaySec, OnPctReached);
                    }
                    else
                    {
                        DoActivation();
                    }

                    BuildingToWatch.OnStageChanged -= OnStageChanged;
                }
            }
            
        }

       
        public void OnStageChanged(object sender, System.EventArgs e)
        {
            ManageActivation();
        }

        public void OnTimerChanged(object sender, System.EventArgs e)
        {
           ManageActivation();
        }

      
        /// <summary>
        /// Shows the object only when the game object is not disposed, then drops the stage-change
        /// subscription; the timer-reduced handler stays until OnStop.
        /// </summary>
        private void DoActivation()
        {
            if (!GameObject.IsDisposed())
            {
                GameObject.Enabled = true;

                StopTimedUpdate();
            }

            if (BuildingToWatch != null)
            {
                BuildingToWatch.OnStageChanged -= OnStageChanged;
            }
        }
       

        public void OnPctReached()
        {
            DoActivation();
        }


        /// <summary>
        /// Sets Enabled as a side effect: the object is shown when the building is operational or
        /// its spent fraction has reached the threshold. Without a building it returns false and
        /// leaves Enabled untouched.
        /// </summary>
        public bool TestIfEnabled()
        {
            if (BuildingToWatch != null)
            {
                bool ok = BuildingToWatch.IsOperational || (FullPercentageToActivate <= BuildingToWatch.StageFullTimeSpentPct);
                GameObject.Enabled = ok;

                return ok;
            }

            return false;
        }
    }

    [Component("VisualFilters/")]
    [KeepInHeadlessMode(false)]
    public class VisualEnableOnStorageFullPct : Ixtarex.Engine.Component
    {
        [Range(0.0f, 1.0f)]
        public float FullPercentageToActivate { get; set; } = 0f;

        [System.ComponentModel.Browsable(true)]
        public StorageComponent StorageToWatch { get; set; }

        /// <summary>
        /// Handlers are removed on destroy as well as on stop.
        /// </summary>
        protected override void OnDestroy()
        {
            StopListener();

            base.OnDestroy();
        }

        /// <summary>
        /// Subscribes once the inventory loads, and also evaluates visibility straight away.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            PlayerProfile.InventoryComponent.SafeLoader.OnLoad( this, ( PlayerProfile.InventoryComponent inv ) =>
            	{
	                inv.OnDeposit += UpdateVisibility;
	                inv.OnWithdrawal += UpdateVisibility;
            	} );
            
            UpdateVisibility();
        }

        public override void OnStop()
        {
             StopListener();
            base.OnStop();
        }

        /// <summary>
        /// Looks the inventory up through World; when none is found, no handler is removed.
        /// </summary>
        private void StopListener()
        {
            PlayerProfile.InventoryComponent invComp = World.GetInventoryProfile();

            if (invComp != null)
            {
                invComp.OnDeposit -= UpdateVisibility;
                invComp.OnWithdrawal -= UpdateVisibility;
            }
        }

        
        public void UpdateVisibility(PlayerProfile.InventoryComponent.OperationContext context)
        {
            UpdateVisibility();
        }

        /// <summary>
        /// The ratio is count over capacity, or 0 when capacity is not positive: 30 of 40 gives
        /// 0.75, which stays hidden at a threshold of 0.8. Without a storage, visibility is left
        /// unchanged.
        /// </summary>
        public void UpdateVisibility()
        {
            if (StorageToWatch != null)
            {
                float quantity = StorageToWatch.TokenCount;
                float maxCapacity = StorageToWatch.TokenCapacity;

                float value = maxCapacity > 0 ? quantity / maxCapacity : 0 ;

                GameObject.Enabled = FullPercentageToActivate <= value;
            }
        }
    }
}
