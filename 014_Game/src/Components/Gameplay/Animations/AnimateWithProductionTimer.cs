/*
 * Drives a building's "working" clip from production progress rather than from playback time.
 * OnPostStart caches the animation binder on this object and the first ProductionComponent found
 * in the Root direction. While the building visually works, OnUpdate freezes the binder and sets
 * the clip time to the fraction of the job already done. OnDeactivate restores a time scale of 1
 * and clears the stored end time.
 */
using Game.Components.Gameplay.Animations;
using Game.Components.Gameplay.Buildings.Productions.Generic;
using Game.Components.Graphics._2D;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Atlas;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Linq;

namespace Game.Components.Gameplay.Animations
{
    [KeepInHeadlessMode(false)]
    class AnimateWithProductionTimer : Component
    {
        /// <summary>
        /// When false, OnUpdate leaves the binder untouched.
        /// </summary>
        private bool IsAnimatedWithProdPct = true;
        [FastAccess]
        private AnimationBinderComponent _animationBinderComponent;

        [FastAccess]
        private DateTime? EndTime { get; set; }

        [FastAccess]
        private ProductionComponent _producingBuildingComponent;

        public override void OnPostStart()
        {
            base.OnPostStart();
            _animationBinderComponent = GameObject.GetComponent<AnimationBinderComponent>();
            _producingBuildingComponent = GameObject.FindComponents<ProductionComponent>(GameExt.FindDirection.Root).FirstOrDefault();
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        public override void OnDeactivate()
        {
            if(_animationBinderComponent != null)
            {
                _animationBinderComponent.TimeScale = 1;
            }
            EndTime = null;

            base.OnDeactivate();
        }


        public override void OnUpdate()
        {
            base.OnUpdate();

            // Either lookup can be null after OnPostStart, and then every update does nothing.
            if (_producingBuildingComponent == null || _animationBinderComponent == null) return;

            if (IsAnimatedWithProdPct && _producingBuildingComponent.VisualWorkState == ProductionComponent.EWorkState.Working)
            {
                // A time scale of zero stops the binder from moving the clip by itself, so the
                // Time written below alone picks the frame.
                _animationBinderComponent.TimeScale = 0;
                // The end time is taken from WorkTimeLeft once and is recomputed only after it has
                // passed, so later updates measure against a fixed deadline.
                if (EndTime == null || DateTime.Now > EndTime)
                {
                    EndTime = DateTime.Now + _producingBuildingComponent.WorkTimeLeft;
                }
                var timeLeft = EndTime - DateTime.Now;
                var totalTime = (float)_producingBuildingComponent.WorkTotalTime.TotalMilliseconds;
                // For example, a total of 10000 ms with 4000 ms left gives 6000 ms elapsed and a
                // time of 0.6.
                var pastedTime = totalTime - timeLeft?.TotalMilliseconds;
                var pct = pastedTime / totalTime;
                var clip = _animationBinderComponent.GetClipIndex("working");
                _animationBinderComponent.CurrentClip = clip;
                _animationBinderComponent.Time = (float)pct;
            }
        }
    }
}
