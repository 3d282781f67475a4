/*
 * Drives the camera's field of view from the inherited CameraCurve while the component is not
 * idle. Each frame's step is mapped onto the MinFov to MaxFov range, optionally on top of the FOV
 * captured when the effect left idle.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Sequences;

namespace Game.Components.Gameplay.Camera
{
    [KeepInHeadlessMode(false)]
    [Component("Gameplay/Camera/CameraEffectFOV")]
    public class CameraEffectFOV : CameraBehaviorComponent
    {

        [System.ComponentModel.Browsable(true)]
        public bool FrameRateIndependant { get; set; } = false;

        public float MaxFov { get; set; } = 100.0f;
        public float MinFov { get; set; } = 0.01f;

        public float _FOVAtStart = 0.0f;

        public CameraEffectFOV() : base(new CameraCurve(timeSupported: true, distanceSupported: true, externalSupported: true))
        {
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            _targetSupported = true;
        }

        /// <summary>
        /// Capturing when Idle becomes false gives additive mode its baseline. It reads _camera
        /// without a check, so it relies on OnStart having cached the camera.
        /// </summary>
        protected override void OnIdleChanged(bool value)
        {
            if (!value)
            {
                _FOVAtStart = _camera.FOV.Degrees;
            }

        }

        public override void OnPostUpdate()
        {
            base.OnPostUpdate();
            if (!Idle && _camera != null && Enabled)
            {
                float step = 0f;
                if (Curve.AbscisseType == CameraCurve.abscisseType.Time)
                {
                    // Time is fed in milliseconds, so Min and Max count milliseconds in this mode.
                    // With Min 0 and a span of 1000, one cycle lasts one second.
                    step = Curve.UpdateAbscisseTime(World.DeltaTime.Milliseconds);
                    if (Curve.CurrentAbscissePosition >= 1.0f)
                    {
                        Curve.Reset();
                        // Without looping the method returns before writing FOV, so the camera
                        // keeps the previous frame's FOV.
                        if (!Loop)
                        {
                            Idle = true;
                            return;
                        }
                    }
                }
                else if (Curve.AbscisseType == CameraCurve.abscisseType.DistanceFromTarget && Target != null)
                {
                    step = Curve.UpdateAbscisseDistance(Target, _camera.GameObject);
                }
                else if (Curve.AbscisseType == CameraCurve.abscisseType.ExternalVariable)
                {
                    step = Curve.Step;
                }

                // Step stays 0 in distance mode without a target, giving MinFov. Example: MinFov
                // 0.01, MaxFov 100 and step 0.5 give 50.005 degrees; in additive mode with a
                // captured 60 degrees, 110.005.
                _camera.FOV = Additive ? Angle.FromDegrees(_FOVAtStart + MinFov + step * (MaxFov - MinFov)) : Angle.FromDegrees(MinFov + step * (MaxFov - MinFov));
            }

        }
    }
}
