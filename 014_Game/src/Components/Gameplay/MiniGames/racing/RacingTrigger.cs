/*
 * A trigger at a point on the track that fires when the target car reaches it. Init records the
 * car and the spline parameter nearest the trigger. Each CheckDistance call returns true once when
 * the car is on the right lap, within 0.1 of that parameter and within DistanceToTrigger. It
 * re-arms when the car leaves that window or is on another lap, unless TriggerOnce is set.
 */
using BezierSolution;
using Game.Data;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.VSS;
using System;

namespace Game.Components.Gameplay.MiniGames.racing
{
    class RacingTrigger : Component
    {
        public enum TriggerCheckType {OnlyInProgressRange, ForAllProgressRange, Custom};

        public TriggerCheckType triggerType = TriggerCheckType.Custom;

        public float DistanceToTrigger { get; set; } = 10.0f;

        public float Progress { get; set; } = 0.0f;

        protected BezierSpline _spline = null;
        protected CarControllerBase _target = null;

        private bool _alreadyTriggered = false;

        public bool AlreadyTriggered { get { return _alreadyTriggered; } set { _alreadyTriggered = value; } }

        public bool TriggerOnce { get; set; } = false;

        /// <summary>
        /// -1 means any lap; otherwise only that value of the target's CurrentLap counts.
        /// </summary>
        public int LapToTrigger { get; set; } = -1;

        public string AudioID { get; set; } = string.Empty;

        [TemplateIgnore(true)]
        public bool ShowDebug { get; set; } = false;

        /// <summary>
        /// Must run before any check, because the checks read _target and _spline state without a
        /// null test.
        /// </summary>
        public void Init(BezierSpline spline, CarControllerBase target)
        {
            _spline = spline;
            _target = target;

            float progress = 0;
            // Progress becomes the spline parameter nearest this object's world position.
            _spline.FindNearestPointTo(GameObject.WorldPosition, out progress, 100f);

            Progress = progress;
        }

        public bool IsInProgressRange()
        {
            return GameMath.Abs(Progress - _target.Progress) < 0.1f;
        }

        /// <summary>
        /// Both checks use a strict 0.1 bound, so a gap of exactly 0.1 is neither in range nor far.
        /// </summary>
        public bool HasFarFromTheProgressRange()
        {
            return GameMath.Abs(Progress - _target.Progress) > 0.1f;
        }

        public virtual bool CheckDistance()
        {
            if ((LapToTrigger == -1 || _target.CurrentLap == LapToTrigger) && IsInProgressRange())
            {
                if (_target.GameObject.WorldPosition.Distance(GameObject.WorldPosition) <= DistanceToTrigger)
                {
                    if (!AlreadyTriggered)
                    {
                        AlreadyTriggered = true;

                        // Audio plays only on the firing call, through the world's global audio
                        // component if one exists.
                        if (!string.IsNullOrEmpty(AudioID))
                        {
                            var audioGlobalActorComponent = World.GetGlobalComponent<AudioGlobalActorComponent>();
                            audioGlobalActorComponent?.StartAction(AudioID);
                        }

                        return true;
                    }
                }
            }
            else
            {
                // Leaving the window or lap clears the fired flag so the next pass can fire again;
                // with TriggerOnce it stays set.
                if (AlreadyTriggered)
                    AlreadyTriggered = TriggerOnce ? true : false;
            }

            return false;
        }

        public virtual void Reset()
        {
            // Without TriggerOnce this re-arms the trigger; with it, the trigger is marked as
            // fired.
            AlreadyTriggered = TriggerOnce ? true : false;
        }
    }
}
