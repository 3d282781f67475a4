/*
 * Routes the building's interactions through its stage while it is not operational. Timers, skip
 * costs and skips then refer to the current stage. A tap opens the menu for a visiting player,
 * offers the skippable timer on timed stages, or starts a paid stage advance otherwise. Once
 * operational, every call falls through to InteractableComponent.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Game.Components.Gameplay.Buildings.Utils;
using Game.Components.Gameplay.Emotes;
using Game.Components.Gameplay.Utils;
using Game.Components.Map;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Extensions;
using Game.Data.SemEvents;
using Game.UI;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Sequences;
using Game.Components.Graphics.VFX;
using Game.Components.Graphics._2D;
using Game.Utils.TokenTables;
using Game.Components.Util;
using Game.Components.Graphics;
using Game.Components.CRM;
using Game.Components.Audio;

using System.Threading.Tasks;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent
    {
        #region Public Methods

        /// <summary>
        /// A visitor opens the menu only when the data allows it; the args carry the menu id and
        /// the visiting flag.
        /// </summary>
        protected void RaiseOpenMenu()
        {
            if (!VisitedPlayer || Data.MenuIfVisiting)
            {
                RaiseInteraction(new Args(Data.MenuID, VisitedPlayer));
            }
        }

        /// <summary>
        /// Unlock is checked with the reason reported, before the base checks.
        /// </summary>
        protected override bool CheckInteraction()
        {
            return _IsUnlocked(true) && base.CheckInteraction();
        }

        protected override void DoInteraction()
        {
            if (!IsOperational)
            {
                if (VisitedPlayer)
                {
                    RaiseOpenMenu();
                }
                else
                {
                    // Timed stages show the skippable timer; other advance types go straight to
                    // the paid skip with the cost shown.
                    if (Stage.AdvanceType == BuildingStage.EAdvanceType.TimeSkip)
                        RaiseInteraction(EInteractionType.SkippableTimer);
                    else
                        SkipStage(true);
                }
            }
            else
            {
                base.DoInteraction();
            }
        }
        /// <summary>
        /// Both values include the other stages of the same advance type, so the timer covers the
        /// whole timed run.
        /// </summary>
        public override (TimeSpan, TimeSpan) GetTimer(int index = -1)
        {
            if (!IsOperational)
            {
                GetRemainingStageTime(true, out var stageTimeLeft, out var stageTotalTime);
                return (stageTimeLeft, stageTotalTime);
            }
            else
            {
                return base.GetTimer(index);
            }
        }

        public override ITokenTable GetTimerSkipCost(int index = -1)
        {
            if (!IsOperational)
            {
                return GetCostToAdvanceStage();
            }
            else
            {
                return base.GetTimerSkipCost(index);
            }
        }
        /// <summary>
        /// This skip shows the withdrawal only if it fails.
        /// </summary>
        public override void SkipTimer(int index = -1)
        {
            if (!IsOperational)
            {
                SkipStage(false);
            }
            else
            {
                base.SkipTimer(index);
            }
        }
        public override Task SkipTimerAsync(int index = -1)
        {
            if (!IsOperational)
            {
                return SkipStageAsync(false);
            }
            else
            {
                return base.SkipTimerAsync(index);
            }
        }

        #endregion
    }
}
