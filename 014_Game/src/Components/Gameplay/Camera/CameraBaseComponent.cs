/*
 * Provides the shared base for camera effect components: an optional CameraCurve that turns a
 * driving value (elapsed time, distance to a target, or an externally supplied number) into a
 * step, plus idle, loop and main-camera state. The FOV and shake effects pass a curve to the
 * constructor. OnStart caches the sibling CameraComponent. Each frame the effects call one
 * UpdateAbscisse method and use the returned step. The curve keeps its own position between calls,
 * so Reset has to run when a time cycle ends.
 */
using Game.Components.Gameplay;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Game.Components.Gameplay.Camera
{
    [KeepInHeadlessMode(false)]
    public class CameraBaseComponent : Ixtarex.Engine.Component
    {
        /// <summary>
        /// Normalizes a driving value into the range 0 to 1 against Min and DiffMinMax, then
        /// samples StepCurve at that position and keeps the sample as the current step.
        /// </summary>
        public class CameraCurve
        {
            public CameraCurve() { }
            /// <summary>
            /// The flags decide which abscissa kinds CurveTypeChoices offers. The parameterless
            /// constructor leaves all three false.
            /// </summary>
            public CameraCurve(bool timeSupported = true, bool distanceSupported = true, bool externalSupported = true)
            {
                TimeSupported = timeSupported;
                DistanceSupported = distanceSupported;
                ExternalSupported = externalSupported;
            }

            [Browsable(false)]
            public bool TimeSupported = false;
            [Browsable(false)]
            public bool DistanceSupported = false;
            [Browsable(false)]
            public bool ExternalSupported = false;

            public enum abscisseType
            {
                Time,
                DistanceFromTarget,
                ExternalVariable
            }


            private Dictionary<string, abscisseType> _curveTypeChoices;
            /// <summary>
            /// Built lazily in enum order from the support flags and rebuilt whenever it is empty,
            /// so with no flag set it is recreated on every read. Flags changed after a non-empty
            /// build do not show up. The Choice attribute on AbscisseType refers to it by name.
            /// </summary>
            public Dictionary<string, abscisseType> CurveTypeChoices {
                get {
                    if (_curveTypeChoices == null || _curveTypeChoices.Count == 0)
                    {
                        _curveTypeChoices = new Dictionary<string, abscisseType>();
                        if (TimeSupported)
                        {
                            _curveTypeChoices.Add(CameraCurve.abscisseType.Time.ToString(), CameraCurve.abscisseType.Time);
                        }
                        if (DistanceSupported)
                        {
                            _curveTypeChoices.Add(CameraCurve.abscisseType.DistanceFromTarget.ToString(), CameraCurve.abscisseType.DistanceFromTarget);
                        }

                        if (ExternalSupported)
                        {
                            _curveTypeChoices.Add(CameraCurve.abscisseType.ExternalVariable.ToString(), CameraCurve.abscisseType.ExternalVariable);
                        }
                    }
                    return _curveTypeChoices;
                }
            }

            private abscisseType _abscisseType;
            [Choice("CurveTypeChoices")]
            public abscisseType AbscisseType {
                get {
                    return _abscisseType;
                }
                set
                {
                    _abscisseType = value;
                    DiffMinMax = GameMath.Clamp(Max - Min, 1f, Max);
                }
            }
            private float _min = 0.0f;
            public float Min {
                get {
                    return _min;
                }
                set {
                    _min = value;
                    DiffMinMax = GameMath.Clamp(Max - Min, 1f, Max);
                }
            }
            private float _max = 1000.0f;
            public float Max
            {
                get
                {
                    return _max;
                }
                set
                {
                    _max = value;
                    DiffMinMax = GameMath.Clamp(Max - Min, 1f, Max);
                }
            }

            /// <summary>
            /// Normalizing span, recomputed only by the Min, Max and AbscisseType setters, so the
            /// initial 1.0 holds until one of them runs. Clamp(Max - Min, 1, Max) keeps it at least
            /// 1 while Max is at least 1. For example, Min 200 and Max 1000 give 800, while Min
            /// equal to Max gives 1.
            /// </summary>
            private float _diffMinMax = 1.0f;
            [Browsable(false)]
            public float DiffMinMax
            {
                get
                {
                    return _diffMinMax;
                }
                set
                {
                    _diffMinMax = value;
                }
            }

            /// <summary>
            /// Raw driving value: accumulated milliseconds in time mode as the effects feed it,
            /// otherwise the last distance or external value.
            /// </summary>
            protected float _currentAbscisseVariable = 0.0f;
            public float CurrentAbscisseVariable
            {
                get
                {
                    return _currentAbscisseVariable;
                }
            }

            /// <summary>
            /// Normalized position, always clamped to the range 0 to 1 by the update methods.
            /// </summary>
            protected float _currentAbscissePosition = 0.0f;
            public float CurrentAbscissePosition
            {
                get
                {
                    return _currentAbscissePosition;
                }
            }


            /// <summary>
            /// Starts at 1, but Reset sets it to 0, so after a reset Step reads 0 until an update
            /// runs on a curve with at least two points.
            /// </summary>
            protected float _currentStep = 1.0f;

            public void Reset()
            {
                _currentAbscissePosition = 0.0f;
                _currentAbscisseVariable = 0.0f;
                _currentStep = 0.0f;
            }

            public float Step
            {
                get
                {
                    return _currentStep;
                }
                set
                {
                    _currentStep = value;
                }
            }

            public Curve StepCurve
            {
                get;
                set;
            } = new Curve();


            /// <summary>
            /// Distance is taken between world positions. If StepCurve has fewer than two points,
            /// nothing is updated and the previous step is returned unchanged.
            /// </summary>
            public float UpdateAbscisseDistance(GameObject target, GameObject camera)
            {
                if (StepCurve != null && StepCurve.Count() > 1)
                {
                    _currentAbscisseVariable = camera.WorldPosition.Distance(target.WorldPosition);
                    // Example with Min 0 and DiffMinMax 1000: a distance of 250 gives position
                    // 0.25, and any distance beyond 1000 clamps to 1.
                    _currentAbscissePosition = GameMath.Clamp((_currentAbscisseVariable - Min) / (_diffMinMax), 0f, 1.0f);
                    _currentStep = StepCurve.Evaluate(_currentAbscissePosition);
                }

                return _currentStep;
            }

            /// <summary>
            /// Adds to the variable instead of replacing it, so the position only grows until
            /// Reset. Callers watch for position 1 to end or restart a cycle. With fewer than two
            /// StepCurve points the variable does not advance, so that position is never reached.
            /// </summary>
            public float UpdateAbscisseTime(float dt)
            {
                if (StepCurve != null && StepCurve.Count() > 1)
                {
                    _currentAbscisseVariable += dt;
                    _currentAbscissePosition = GameMath.Clamp((_currentAbscisseVariable - Min) / (_diffMinMax), 0f, 1.0f);
                    _currentStep = StepCurve.Evaluate(_currentAbscissePosition);
                }

                return _currentStep;
            }

            /// <summary>
            /// Normalizes the supplied value the same way as distance; the effects in time or
            /// distance mode never call this.
            /// </summary>
            public float UpdateAbscisseExternal(float variable)
            {
                if (StepCurve != null && StepCurve.Count() > 1)
                {
                    _currentAbscisseVariable = variable;
                    _currentAbscissePosition = GameMath.Clamp((_currentAbscisseVariable - Min) / (_diffMinMax), 0f, 1.0f);
                    _currentStep = StepCurve.Evaluate(_currentAbscissePosition);
                }

                return _currentStep;
            }
        }

        /// <summary>
        /// The setter calls OnIdleChanged before storing, and on every assignment even when the
        /// value is unchanged. An override therefore sees the old state through Idle and the new
        /// one through its parameter.
        /// </summary>
        public bool Idle
        {
            get
            {
                return _idle;
            }
            set
            {
                OnIdleChanged(value);
                _idle = value;
            }
        }
        protected virtual void OnIdleChanged(bool value) { }

        /// <summary>
        /// Forwards to the cached CameraComponent. It reads false, and writes are dropped, until
        /// OnStart has found one or when the object has none.
        /// </summary>
        public bool MainCamera
        {
            get
            {
                return _camera?.Main ?? false;
            }
            set
            {
                if (_camera != null)
                {
                    _camera.Main = value;
                }
            }
        }
        private bool _idle = true;
        public bool Loop { get; set; } = true;

        /// <summary>
        /// Referenced by name by the VisibleIf attribute on Curve, hiding the curve settings when
        /// no curve was given.
        /// </summary>
        private bool hasCurveImplemented
        {
            get
            {
                return Curve != null;
            }
        }

        [VisibleIf("hasCurveImplemented")]
        public CameraCurve Curve { get; set; }

        public bool LogInfo { get; set; } = false;

        protected CameraComponent _camera;

        public CameraBaseComponent()
        {
            Curve = null;
        }

        public CameraBaseComponent(CameraCurve curve)
        {
            Curve = curve;
        }

        /// <summary>
        /// Caches the CameraComponent on the same GameObject; _camera stays null before this runs.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            _camera = GameObject.GetComponent<CameraComponent>();
        }
    }
}
