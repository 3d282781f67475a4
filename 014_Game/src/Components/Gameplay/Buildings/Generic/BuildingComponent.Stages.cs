/*
 * Advances a building through the stage table of its data. Each change goes through _ChangeStage.
 * It clamps the index, optionally pays out the stage being left and stamps the start time of a
 * timed stage. It then raises the stage events and either destroys the building or plans the next
 * timed update. Remaining-time queries, skip costs and timer reductions read the stage start time
 * and delay, so moving StageStartTime earlier shortens the current stage.
 */
using Ixtarex.Engine;
using System;
using Game.Components.PlayerProfile;
using System.Threading.Tasks;
using Game.Components.Map;
using Game.Data;
using Ixtarex.Sequences;
using Ixtarex.Util;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Game.Components.Audio;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent
    {
        #region Public events
        public static event BuildingHandler OnStageChangedGlobal;
        [Scriptable]
        public event EventHandler OnStageChanged;
        #endregion

        #region Public Interfaces

        /// <summary>
        /// Forced, so stage 0 is entered again and its timer restarted even when the building is
        /// already there.
        /// </summary>
        public void StartStage()
        {
            _ChangeStage(0, true);
        }
        public void PreviewStage()
        {
            if (!Data.DisablePreview)
            {
                ReadyStage();
            }
        }
        /// <summary>
        /// Jumps to the first operational stage, forced; nothing happens if no stage is
        /// operational.
        /// </summary>
        public void ReadyStage()
        {
            for (int stageIdx = 0, idxCount = NumStages; stageIdx < idxCount; ++stageIdx)
            {
                if (Data.StageTable[stageIdx].Operational)
                {
                    _ChangeStage(stageIdx, true);
                    break;
                }
            }
        }


        /// <summary>
        /// Only a stage with a positive delay has time. With includeSimilarNeighbours, every other
        /// stage of the same advance type is added: earlier ones only to the total, later ones to
        /// both values. Example: for three TimeSkip stages of 60, 120 and 30 s, at the middle one
        /// with 50 s left, the result is 80 s remaining of 210 s. Same-type stages count even when
        /// a different type lies between them. Negative results clamp to zero.
        /// </summary>
        public void GetRemainingStageTime(bool includeSimilarNeighbours, out TimeSpan remainingTime, out TimeSpan totalTime)
        {
            totalTime = TimeSpan.Zero;
            remainingTime = TimeSpan.Zero;

            if (StageDelay > 0)
            {
                totalTime += TimeSpan.FromSeconds(StageDelay);
                remainingTime = (StageEndTime - ServerTime.Now);

                if (includeSimilarNeighbours)
                {
                    for (int ii = StageIndex - 1; ii >= 0; --ii)
                    {
                        var stage = Data.StageTable[ii];
                        if (stage.AdvanceType == Stage.AdvanceType)
                        {
                            totalTime += TimeSpan.FromSeconds(Math.Max(0, stage.GetDelay(Data)));//in this case, those ones have passed already
                        }
                    }
                    for (int ii = StageIndex + 1; ii < NumStages; ++ii)
                    {
                        var stage = Data.StageTable[ii];
                        if (stage.AdvanceType == Stage.AdvanceType)
                        {
                            var delay = stage.GetDelay(Data);
                            totalTime += TimeSpan.FromSeconds(Math.Max(0, delay));
                            remainingTime += TimeSpan.FromSeconds(Math.Max(0, delay));
                        }
                    }
                }
            }

            if (remainingTime < TimeSpan.Zero)
                remainingTime = TimeSpan.Zero;
            if (totalTime < TimeSpan.Zero)
                totalTime = TimeSpan.Zero;
        }
        public void GetRemainingStageTimeSec(bool includeSimilarNeighbours, out int remainingTime, out int totalTime)
        {
            GetRemainingStageTime(includeSimilarNeighbours, out var remainingTimeSpan, out var totalTimeSpan);
            remainingTime = remainingTimeSpan.SmartSeconds();
            totalTime = totalTimeSpan.SmartSeconds();
        }
        public (TimeSpan, TimeSpan) GetRemainingStageTime(bool includeSimilarNeighbours)
        {
            GetRemainingStageTime(includeSimilarNeighbours, out var remainingTimeSpan, out var totalTimeSpan);
            return (remainingTimeSpan, totalTimeSpan);
        }
        /// <summary>
        /// Returns 1 when there is no total, so an untimed stage reads as fully remaining.
        /// </summary>
        public double GetRemainingStageTimeInPercentage(bool includeSimilarNeighbours)
        {
            GetRemainingStageTime(includeSimilarNeighbours, out var remainingTimeSpan, out var totalTimeSpan);
            return totalTimeSpan.TotalSeconds > 0 ? remainingTimeSpan.TotalSeconds / totalTimeSpan.TotalSeconds : 1;
        }

        /// <summary>
        /// A timed stage costs a linear price for the full time left, including same-type stages,
        /// with the player's free-skip allowance. Other stages use their fixed advance cost
        /// resolved against the building context.
        /// </summary>
        public ITokenTable GetCostToAdvanceStage()
        {
            if (Stage.AdvanceType == BuildingStage.EAdvanceType.TimeSkip)
            {
                return Stage.TimedAdvanceCost.GetLinearCost(StageFullTimeLeft, CreateContextualValue(), Player.Progression.FreeSkip);
            }
            else
            {
                return new ResolvedTokenTable(Stage.AdvanceCost, CreateContextualValue());
            }
        }

        /// <summary>
        /// With newStage, the current stage is made to end now, the next one starts at that moment,
        /// and the reduction applies to it. The stage tick then runs at once, so a reduction past
        /// the end advances immediately.
        /// </summary>
        public void SetNewStageStartTime(double timeToReduce, bool newStage = false)
        {
            if (newStage)
            {
                StageStartTime = ServerTime.Now.AddSeconds(-StageDelay);
                NextStage(_stageStartTime + StageDelayTS, false);
            }

            StageStartTime = StageStartTime.AddSeconds(-timeToReduce);

            _UpdateStageTick();
            OnTimerReduced?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Advances while i &lt;= 3 - _stageIndex, re-evaluated after each advance. Example from
        /// stage 1: i = 0 advances to 2, i = 1 still passes (1 &lt;= 1) and advances to 3, and i =
        /// 2 stops. The start time is then moved back by the delay minus two seconds, and the tick
        /// settles any stage now due.
        /// </summary>
        public void SkipTimeToEnd()
        {
            for(int i = 0; i <= 3 - _stageIndex; ++i)
            {
                NextStage(_stageStartTime + StageDelayTS, false);
            }
            StageStartTime = StageStartTime.AddSeconds(-(StageDelay - 2));
            _UpdateStageTick();
            OnTimerReduced?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shortens the current run of timed stages by a percentage of its total remaining time.
        /// That total is the time left here plus the delays of the consecutive TimeSkip stages that
        /// follow. Below maxTimeSkip seconds the whole run is skipped. Example: 40 s left here, a
        /// next stage of 60 s and 50 percent give 50 s to cut, which exceeds 40 s, so this stage
        /// ends now and the next loses 10 s, leaving 50 s. Returns the new end of the current
        /// stage.
        /// </summary>
        public DateTime ReducedOrderTimer(int percentage, int maxTimeSkip = 0)
        {
            TimeSpan totalTimeLeftLater = TimeSpan.Zero;

            if (Data == null)
                return StageEndTime;

            // get the combined time of all the next stages that are TimeSkip
            for (int i = StageIndex + 1; i < NumStages && Data.StageTable[i].AdvanceType == BuildingStage.EAdvanceType.TimeSkip; i++)
            {
                double stageDuration = Data.StageTable[i].GetDelay(Data);

                totalTimeLeftLater = totalTimeLeftLater.Add(TimeSpan.FromSeconds(stageDuration));
            }

            var totalRemainingStage = totalTimeLeftLater + StageTimeLeft;

            if (totalRemainingStage < TimeSpan.FromSeconds(maxTimeSkip))
            {
                SkipTimeToEnd();
                return StageEndTime;
            }
            else
            {
                var totalToSubtract = totalRemainingStage.Multiply(percentage / 100f);
                bool newStageExists = totalToSubtract > StageTimeLeft;
                if (newStageExists)
                {
                    totalToSubtract -= StageTimeLeft;
                    SetNewStageStartTime(totalToSubtract.TotalSeconds, true);
                }
                else
                {
                    SetNewStageStartTime(totalToSubtract.TotalSeconds);
                }

                return StageEndTime;
            }
        }
        #endregion

        #region Trainticket

        /// <summary>
        /// Goes through the StageIndex setter, which forces the change before creation.
        /// </summary>
        public void TUTORIAL_SetBuildingStage(int index)
        {
            if (StageIndex != index)
                StageIndex = index;
        }

        #endregion

        #region Private and Internals Methods

        /// <summary>
        /// Fails on the last stage or without an inventory. A non-operational building on a
        /// first-stage pay wall is treated as a repair, with its own reason and title. The cost is
        /// withdrawn asynchronously. Only after it succeeds is the skip tracked and the stage
        /// advanced, paying the stage reward and passing over following stages of the same timed
        /// type.
        /// </summary>
        private async Task<OpResult> _SkipStage(bool showCost)
        {
            if (StageIndex >= NumStages - 1)
                return ReturnFailure(new GameError());
            if (Inventory == null)
                return ReturnFailure(new GameError());
            var reason = InventoryComponent.OperationContext.EReason.Building;
            var title = "menu.building_upgrade".LocString(Data.Name);
            if (IsOperational == false && Stage.AdvanceType == BuildingStage.EAdvanceType.PayWall && Stage.Index == 0)
            {
                reason = InventoryComponent.OperationContext.EReason.BuildingRepair;
                title = "menu.building_repair".LocString(Data.Name);
            }

            var cost = GetCostToAdvanceStage();

            var opContext = new InventoryComponent.OperationContext(cost, reason, showCost ? InventoryComponent.OperationContext.EInteraction.Always : InventoryComponent.OperationContext.EInteraction.OnlyIfError, origin: GameObject, title: title, otherReason: Data,
                                                                    tracked: TRACK_IsStageSkipAutoTracked, trackName: (Stage.AdvanceType == BuildingStage.EAdvanceType.TimeSkip) ? InventoryComponent.OperationContext.TRACK_BUILDING_SKIPBUILDTIMER : string.Empty);
            
            var opResult = await Inventory.WithdrawAsync(opContext);
            if (!opResult.IsSuccess)
                return ReturnFailure();

            TRACK_StageSkip(opContext);
            NextStage(awardTokens: true, skipSimilarIfTimeSkip: true);
            return ReturnSuccess();
        }
        public void SkipStage(bool showCost = false) => TryRun(() => _SkipStage(showCost));
        public Task SkipStageAsync(bool showCost = false) => TryRunAsync(() => _SkipStage(showCost));

        /// <summary>
        /// Returns whether a change happened. Indexes are clamped to the table, so a request past
        /// the last stage enters the last one again only when forced.
        /// </summary>
        private bool _ChangeStage(int stageIdx, bool forced = false, DateTime? startTime = null, bool awardTokens = false)
        {
            stageIdx = stageIdx.SafeLimit(0, NumStages - 1);
            if (stageIdx != _stageIndex || forced)
            {
                if (awardTokens)
                {
                    // The reward paid belongs to the stage being left, read before the index
                    // changes.
                    Inventory?.Deposit(new InventoryComponent.OperationContext(Stage.AdvanceReward, CreateContextualValue(), reason: InventoryComponent.OperationContext.EReason.Building, interaction: InventoryComponent.OperationContext.EInteraction.OnlyIfError, origin: GameObject, tracked: true));
                }

                _stageIndex = stageIdx;
                if (Created)
                {
                    if (Stage.AdvanceType == BuildingStage.EAdvanceType.TimeSkip)
                    {
                        if (StageDelay > 0)
                        {
                            // startTime lets a timed stage begin exactly when the previous one
                            // ended instead of now.
                            _stageStartTime.Value = (startTime.HasValue && startTime != null) ? startTime.Value : ServerTime.Now;
                        }
                        RaiseProgress();
                    }
                }
                _RaiseStageChanged();

                // A Destroy stage plays its despawn effect and removes the object; no update is
                // planned for it.
                if (Stage.AdvanceType == BuildingStage.EAdvanceType.Destroy)
                {
                    _DespawnVFX();
                    GameObject.Destroy();
                }
                else
                {
                    // Forced, so previews also get their timed update scheduled when a stage is
                    // entered this way.
                    _PlanStageUpdate(true);
                }

                return true;
            }
            return false;
        }
        #endregion


        #region Events

        /// <summary>
        /// Sibling groups are rebuilt when the operational state flips or at the ends of the table.
        /// The emote switches only if it differs from the previous stage's, and the visual follows
        /// the stage event. Becoming operational while ready and not a preview plays the reveal
        /// effect and sound and refreshes bubbles. 'Previous' is the stage at index - 1, not
        /// necessarily the one just left.
        /// </summary>
        protected virtual void StageChanged()
        {
            if (Data == null)
            {
                return;
            }
            Data.StageTable.TryGet( _stageIndex - 1, out var previousStage );
            bool previousState = previousStage?.Operational ?? false;
            if ((_stageIndex <= 0 || _stageIndex >= NumStages) || (Stage.Operational != previousState))
            {
                ResetSiblings(Stage.Operational ? EResetSiblingsHint.Additive : EResetSiblingsHint.Subtractive);
            }

            if (previousStage != null)
            {
                if (previousStage.Emote != Stage.Emote)
                {
                    ShutEmote(previousStage.Emote);
                    BroadcastEmote(Stage.Emote);
                }
            }
            else
            {
                BroadcastEmote(Stage.Emote);
            }
            _UpdateVisual();

            if (!previousState && Stage.Operational && IsReady && !IsPreview)
            {
                _SpawnVFX();
                PlaySound(AudioManager.SoundSituation.onReveal);
                UpdateBubble(true);
            }
        }

        /// <summary>
        /// With skipSimilarIfTimeSkip on a timed stage, every consecutive following timed stage is
        /// passed over. Example: TimeSkip, TimeSkip, TimeSkip, PayWall from index 0 lands on 3. If
        /// all remaining stages are timed, the index runs past the end and is clamped to the last
        /// stage.
        /// </summary>
        protected void NextStage(DateTime? startTime = null, bool awardTokens = false, bool skipSimilarIfTimeSkip = false)
        {
            int nextIndex = StageIndex + 1;
            if (skipSimilarIfTimeSkip && Stage.AdvanceType == BuildingStage.EAdvanceType.TimeSkip)
            {
                for (; nextIndex < NumStages; ++nextIndex)
                {
                    var stage = Data.StageTable[nextIndex];
                    if (Stage.AdvanceType != stage.AdvanceType)
                        break;
                }
            }
            _ChangeStage(nextIndex, false, startTime, awardTokens);
        }
        /// <summary>
        /// The subclass hook runs first, then the instance event, then the global one.
        /// </summary>
        private void _RaiseStageChanged()
        {
            StageChanged();
            OnStageChanged?.Invoke(this, EventArgs.Empty);
            OnStageChangedGlobal?.Invoke(this);
        }
        #endregion
    }
}
