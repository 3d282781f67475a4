/*
 * Holds the current stage index and start time, and derives the stage, its delay, end time and
 * time left from them. _UpdateStage walks forward through timed stages whose time has run out,
 * chaining each start to the previous end. The scheduling helpers call it at the stage end time.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Game.Components.CRM;
using Game.Components.Gameplay.Utils;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Sequences;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent
    {
        #region Fields

        private int _stageIndex = 0;
        /// <summary>
        /// Stored as a ScrambledDateTime; StageStartTime reads and writes it as a DateTime.
        /// </summary>
        private ScrambledDateTime _stageStartTime = new ScrambledDateTime(ServerTime.Now);
        #endregion

        #region Stage

        public int NumStages => Data?.StageTable.Count ?? 0;
        /// <summary>
        /// Out-of-range indexes, including every index when there is no data, give
        /// BuildingStage.Empty.
        /// </summary>
        public BuildingStage Stage => (0 <= _stageIndex) && (_stageIndex < NumStages) ? Data.StageTable[_stageIndex] : BuildingStage.Empty;

        public int StageDelay => Stage.GetDelay(Data);
        public TimeSpan StageDelayTS => TimeSpan.FromSeconds(StageDelay);
        public DateTime StageEndTime => _stageStartTime + StageDelayTS;
        /// <summary>
        /// Zero once the end time has passed.
        /// </summary>
        public TimeSpan StageTimeLeft => (StageEndTime > ServerTime.Now) ? (StageEndTime - ServerTime.Now) : TimeSpan.Zero;

        [ContextualValue("Level")]
        public int StageLevel => Stage.Level;

        [ContextualValue("TimeLeftPct")]
        public float StageFullTimeLeftPct => (float)GetRemainingStageTimeInPercentage(true);
        public float StageFullTimeSpentPct => 1f - StageFullTimeLeftPct;

        [ContextualValue("TimeLeft")]
        public int StageFullTimeLeft => GetRemainingStageTime(true).Item1.SmartSeconds();

        [Category("004.Building Stage"), Browsable(true)]
        public int StageIndex { get => _stageIndex; set => _ChangeStage(value, !Created); } //This is just for debugging purposes

        [Category("004.Building Stage"), Browsable(true)]
        public DateTime StageStartTime { get => _stageStartTime; set => _stageStartTime.Value = value; }

        /// <summary>
        /// StageIndex is shown in the editor only when there is more than one non-destroy stage,
        /// and StageStartTime only when some stage is timed.
        /// </summary>
        private void _InitStage()
        {
            var numStages = Data?.StageTable.Where(s => (s.AdvanceType != BuildingStage.EAdvanceType.Destroy)).Count() ?? 0;
            bool showStageIndex = numStages > 1;
            var numTimedStages = Data?.StageTable.Where(s => s.AdvanceType == BuildingStage.EAdvanceType.TimeSkip).Count() ?? 0;
            bool showStageStartTime = numTimedStages > 0;

            MarkPropAsOverridden(nameof(StageIndex), showStageIndex);
            MarkPropAsOverridden(nameof(StageStartTime), showStageStartTime);
        }

        /// <summary>
        /// _UpdateStage returns true when nothing advanced, and the tick then retries after 0.05.
        /// When a stage did advance, _ChangeStage has already planned the next update.
        /// </summary>
        private void _UpdateStageTick()
        {
            if(_UpdateStage())//stage changed
                ScheduleUpdate(0.05, _UpdateStageTick);
        }
        private bool _UpdateStage()
        {

            bool noStageChangeHappened = true;
            // Loops so that a building coming back after a long time passes every expired timed
            // stage at once; zero-delay timed stages pass immediately. Each next stage starts at
            // the previous end time, not now. Example: two timed stages of 60 s each, started 130
            // s ago, are both passed, and the following stage started 10 s ago.
            while (Stage.AdvanceType == BuildingStage.EAdvanceType.TimeSkip && 
                   (StageDelayTS.IsNegOrZero() || StageTimeLeft.IsNegOrZero()))
            {
                var endTime = _stageStartTime + StageDelayTS;
                NextStage(endTime, false);
                noStageChangeHappened = false;
            }
            return noStageChangeHappened;
        }

        /// <summary>
        /// Previews get no timed update unless forced.
        /// </summary>
        private void _PlanStageUpdate(bool forceSchedule = false)
        {
            if (!IsPreview || forceSchedule)
            {
                if (Stage.AdvanceType == BuildingStage.EAdvanceType.TimeSkip)
                    ScheduleUpdate(StageEndTime, _UpdateStageTick);
            }
        }

        #endregion

    }
}
