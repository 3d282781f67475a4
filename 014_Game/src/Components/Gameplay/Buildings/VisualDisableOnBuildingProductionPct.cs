/*
 * Components that hide their GameObject once a watched building has spent a set fraction of its
 * timed work. The generic base class finds the nearest building of type T and keeps a single
 * scheduler handle, cancelling any pending update before scheduling a new one. The production
 * variant reacts to OnProgressed: while the building is working it schedules the hide, and in any
 * other work state it shows the object. The construction variant handles stages whose sequence
 * event contains "BuildStage" and hides the object at once if the building is already operational
 * or past the threshold.
 */
namespace Game.Components.Gameplay.Buildings
{
    using System.ComponentModel;
    using System.Linq;
    using Game.Components.Gameplay.Buildings.Generic;
    using Game.Components.Gameplay.Buildings.Productions.Generic;
    using Game.Utils;
    using Game.Utils.Extensions;
    using Ixtarex.Aspects;
    using Ixtarex.Engine;
    using Ixtarex.Util;
using Component = Ixtarex.Engine.Component;


    #region VisualDisableOnBuildingBase
    [Component("VisualFilters/", true)]
    [KeepInHeadlessMode(false)]
    public class VisualDisableOnBuildingBase<T> : Component, IFastAccess where T : BuildingComponent
    {
        [Browsable(true)]
        public T BuildingToWatch { get; set; }

        /// <summary>
        /// 0 means no update is pending, and HasTimedUpdate reads it that way.
        /// </summary>
        private uint TimedUpdateID = 0;
        /// <summary>
        /// The fraction of the stage's full time at which the object is hidden. The default of 1
        /// hides it only at the end.
        /// </summary>
        [Range(0f, 1)]
        public float FullPercentageToDeactivate { get; set; } = 1f;
        protected bool HasTimedUpdate  { get => TimedUpdateID != 0; }

        protected T FindParent()
        {
            // Takes the first match searching root then leaf. If none is found, the handlers that
            // check BuildingToWatch return early.
            BuildingToWatch = GameObject.FindComponents<T>(GameExt.FindDirection.RootThenLeaf).FirstOrDefault();
            return BuildingToWatch;
        }

        public override void OnStop()
        {
            StopTimedUpdate();
        }

        protected void StopTimedUpdate()
        {
            if (TimedUpdateID != 0)
            {
                Scheduler.CancelUpdate(ref TimedUpdateID);
            }
        }

        protected void StartTimedUpdate(double delaySec, Scheduler.UpdateHandler handler)
        {
            // Cancelling first means repeated events replace the pending timer instead of stacking
            // several.
            StopTimedUpdate();
            TimedUpdateID = Scheduler.ScheduleUpdate(delaySec, handler);
        }
    }
    #endregion VisualDisableOnBuildingBase

    #region Pct
    [KeepInHeadlessMode(false)]
    [Component("VisualFilters/", false)]
    public class VisualDisableOnBuildingProductionPct : VisualDisableOnBuildingBase<ProductionComponent>, IFastAccess
    {
        public override void OnStart()
        {
            base.OnStart();
            FindParent();
            // The object is shown and any timer cleared before the progress subscription starts.
            DoActivation();

            if (BuildingToWatch != null)
            {
                BuildingToWatch.OnProgressed += OnProgressed;
            }
        }

        public override void OnStop()
        {
            DoActivation();
            base.OnStop();

            if (BuildingToWatch != null)
            {
                BuildingToWatch.OnProgressed -= OnProgressed;
            }
        }

        public void OnProgressed(BuildingComponent building)
        {
            if (BuildingToWatch == null)
            {
                return;
            }

            // OnProgressed may be raised for other buildings, so only the watched one counts.
            if (building != BuildingToWatch)
            {
                return;
            }

            if (BuildingToWatch.WorkState == ProductionComponent.EWorkState.Working)
            {
                System.TimeSpan remainingTime = BuildingToWatch.WorkTimeLeft;
                System.TimeSpan totalTime = BuildingToWatch.WorkTotalTime;
                if (totalTime.IsPos() && remainingTime.IsPos())
                {
                    // For example, with a threshold of 0.8, 0.5 already spent and 100 s total, the
                    // delay is 0.3 × 100 = 30 s.
                    double fullTimeDiffPct = FullPercentageToDeactivate - BuildingToWatch.StageFullTimeSpentPct;
                    double delaz = totalTime.TotalSeconds * fullTimeDiffPct;

                    StartTimedUpdate(delaz, OnPctReached);
                }
                else
                {
                    // With no total time or no time left, the object is hidden immediately.
                    DoDeActivation();
                }
            }
            else
            {
                // In any state other than Working, the object is shown and the timer cancelled.
                DoActivation();
            }
        }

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
            if(BuildingToWatch == null)
            {
                return;
            }

            GameObject.Enabled = false;
            StopTimedUpdate();
        }

        public void OnPctReached()
        {
            DoDeActivation();
        }
    }
    #endregion Pct

    #region Construction
    [Component("VisualFilters/", false)]
    [KeepInHeadlessMode(false)]
    public class VisualDisableOnBuildingConstructionPct : VisualDisableOnBuildingBase<BuildingComponent>, IFastAccess
    {
        public override void OnStart()
        {
            base.OnStart();
            FindParent();

            if (BuildingToWatch != null)
            {
                // When the building is already operational or past the threshold, TestIfDisabled
                // hides the object and no events are subscribed.
                if (TestIfDisabled() == false)
                {
                    BuildingToWatch.OnStageChanged += OnStageChanged;                    
                    BuildingToWatch.OnTimerReduced += OnTimerChanged;
                }
            }
        }

        public override void OnStop()
        {
            base.OnStop();

            if (BuildingToWatch != null)
            {
                BuildingToWatch.OnStageChanged -= OnStageChanged;                
                BuildingToWatch.OnTimerReduced -= OnTimerChanged;
            }
        }

        public void ManageActivation()
        {
            if (BuildingToWatch == null)
            {
                return;
            }

            // Stages whose sequence event lacks "BuildStage" leave the object and timer unchanged.
            if (BuildingToWatch.Stage.SequenceEvent.Contains("BuildStage"))
            {
                if (TestIfDisabled())
                {
                    DoDeActivation();
                }
                else
                {
                    int actualSecondsLeft, fullSecondsTotal;
                    BuildingToWatch.GetRemainingStageTimeSec(true, out actualSecondsLeft, out fullSecondsTotal);

                    if (fullSecondsTotal > 0 && actualSecondsLeft > 0)
                    {
                        double fullTimeDiffPct = FullPercentageToDeactivate - BuildingToWatch.StageFullTimeSpentPct;
                        // For example, 200 s total with a threshold of 0.5 and 0.2 already spent
                        // gives a delay of 0.3 × 200 = 60 s.
                        double delaz = fullSecondsTotal * fullTimeDiffPct;

                        StartTimedUpdate(delaz, OnPctReached);
                    }
                    else
                    {
                        DoDeActivation();
                    }

                    // After the first handling, stage changes are no longer followed. Timer
                    // reductions still reach ManageActivation and reschedule the hide.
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

        private void DoDeActivation()
        {
            GameObject.Enabled = false;
            StopTimedUpdate();

            if (BuildingToWatch != null)
            {
                // Only the stage-change handler is removed here. OnTimerReduced stays subscribed
                // until OnStop.
                BuildingToWatch.OnStageChanged -= OnStageChanged;
            }
        }

        public void OnPctReached()
        {
            DoDeActivation();
        }

        public bool TestIfDisabled()
        {
            if (BuildingToWatch != null)
            {
                // True means the visual should be hidden, so Enabled is set to the opposite.
                // Without a building, the method returns false and leaves Enabled untouched.
                bool isEnabled = BuildingToWatch.IsOperational || FullPercentageToDeactivate <= BuildingToWatch.StageFullTimeSpentPct;
                GameObject.Enabled = !isEnabled;
                return isEnabled;
            }
            return false;
        }
    }
    #endregion Construction
}
