/*
 * Moves and turns a camera around its target during post-update. When orbiting, it swings the
 * camera's horizontal offset by an angle driven by a time curve. When looking, it faces the target
 * or copies the target's world rotation, and can hold the pitch it captured first. ReInitialized
 * records the starting rotation, flat offset, distance and angle, and runs lazily on the first
 * non-idle update, so Target must be set by then.
 */
using Game.Components.Gameplay.Camera;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System;

namespace Game.Components.Gameplay
{
    [Component("Gameplay/Camera/LookAtCameraComponent"), KeepInHeadlessMode(false)]
    public class LookAtCameraComponent : CameraBehaviorComponent
    {
        [FastAccess]
        public Angle TargetAngle { get; set; }
        [FastAccess]
        public bool LookAtTarget { get; set; } = false;
        [FastAccess]
        public bool LookAtFollowWorldRot { get; set; } = false;
        [FastAccess]
        public bool ignorePitch { get; set; } = false;
        [FastAccess]
        float initialPitchAngle = 0f;
        [FastAccess]
        public bool OrbitalRotationAround { get; set; } = false;
        [FastAccess]
        public bool OrbitalFollowYAxis { get; set; } = false;

        [FastAccess]
        bool _initialized = false;

        [FastAccess]
        Quaternion _initialRotation;
        [FastAccess]
        Angle _initialAngle;
        [FastAccess]
        float _initialDistance;
        [FastAccess]
        Vector3 _initialCameraToTarget;

        public LookAtCameraComponent() : base(new CameraCurve(true, false, false))
        {
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            _targetSupported = true;
        }

        [Verb]
        public void ReInitialized()
        {
            _initialized = true;
            _initialRotation = GameObject.WorldRotation;
            //initial DIstance to orbitalFocus
            _initialCameraToTarget = GameObject.WorldPosition - Target.WorldPosition;
            // Zeroing Y makes the stored distance and angle purely horizontal, so an offset of
            // (3,5,4) becomes (3,0,4) with length 5.
            _initialCameraToTarget.Y = 0.0f;
            _initialDistance = _initialCameraToTarget.Length;
            // The atan2 of Z over X is shifted by 90 degrees and wrapped into the -180 to 180
            // range, so an offset along +X gives 90 degrees.
            _initialAngle = (GameMath.Atan2(_initialCameraToTarget.Z, _initialCameraToTarget.X) + Angle.FromDegrees(90.0f)).Normalize(AngleNormalizeMode.PlusMinus180);
        }

        public override void OnPostUpdate()
        {
            if (GameObject.Enabled && _camera != null && Target != null)
            {
                if (!Idle)
                {
                    if (!_initialized)
                    {
                        ReInitialized();
                    }

                    // Zero doubles as the not-captured marker, so an initial pitch of exactly zero
                    // is read again on each update.
                    if (ignorePitch && initialPitchAngle == 0)
                    {
                        initialPitchAngle = GameObject.WorldRotation.ToEulerDegEx().X;
                    }

                    if (OrbitalRotationAround)
                    {
                        float time = 0.0f;
                        if (Curve.AbscisseType == CameraCurve.abscisseType.Time)
                        {
                            // The curve advances by this frame's milliseconds, and the returned
                            // value scales the turn; past the end it restarts only when Loop is
                            // set.
                            time = Curve.UpdateAbscisseTime(World.DeltaTime.Milliseconds);
                            if (Curve.CurrentAbscissePosition >= 1.0f)
                            {
                                if (Loop)
                                {
                                    Curve.Reset();
                                }
                            }
                        }

                        // In additive mode the value scales TargetAngle from the current offset.
                        // Otherwise it scales the gap from the initial angle and is applied to the
                        // initial offset, so TargetAngle 180, initial angle 90 and value 0.5 turn
                        // by 45 degrees.
                        var addAngle = Additive ? Angle.FromDegrees(time * TargetAngle.Degrees) : Angle.FromDegrees(time * (TargetAngle.Degrees - _initialAngle.Degrees));
                        var cameraToTarget = Additive ? GameObject.WorldPosition - Target.WorldPosition : _initialCameraToTarget;

                        //calculate by deltaAngle
                        Angle yaw = GameMath.Atan2(cameraToTarget.Z, cameraToTarget.X);
                        // Yaw and pitch are rebuilt from the offset, and the unit direction they
                        // give is scaled by the initial horizontal distance.
                        float nlength = GameMath.Sqrt(cameraToTarget.X * cameraToTarget.X + cameraToTarget.Z * cameraToTarget.Z);
                        Angle pitch = GameMath.Atan2(cameraToTarget.Y, nlength);
                        yaw += addAngle;
                        pitch = pitch.Normalize(AngleNormalizeMode.PlusMinus180);

                        float _p_x = GameMath.Cos(yaw) * GameMath.Cos(pitch);
                        float _p_y = GameMath.Sin(pitch);
                        float _p_z = GameMath.Sin(yaw) * GameMath.Cos(pitch);
                        var newWPos = Target.WorldPosition + new Vector3(_p_x, _p_y, _p_z) * _initialDistance;
                        // Y is overwritten afterwards, so the orbit height either follows the
                        // target's Y or keeps the camera's own Y.
                        newWPos.Y = OrbitalFollowYAxis ? Target.WorldPosition.Y : GameObject.WorldPosition.Y;
                        GameObject.WorldPosition = newWPos;
                    }

                    if (LookAtTarget || LookAtFollowWorldRot)
                    {
                        // When both flags are set, the copied target rotation replaces the look
                        // rotation.
                        if (LookAtTarget) LookAt(Target.WorldPosition);
                        if (LookAtFollowWorldRot) GameObject.WorldRotation = Target.WorldRotation;
                        if (ignorePitch)//keep initialPitch (rotationX)
                        {
                            float initialPitch = initialPitchAngle;
                            Vector3 current = GameObject.WorldRotation.ToEulerDegEx();
                            // The look rotation's X pitch is replaced by the captured initial
                            // pitch.
                            GameObject.WorldRotation = GameExQuat.FromEulerDeg(new Vector3(initialPitch, current.Y, current.Z));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yaw comes from X against negative Z and pitch from height over horizontal distance; the
        /// result is written as local rotation, not world rotation.
        /// </summary>
        private void LookAt(Vector3 point)
        {
            Vector3 dv = point - GameObject.WorldPosition;
            Angle angle1 = GameMath.Atan2(dv.X, -dv.Z);
            float length = GameMath.Sqrt(dv.X * dv.X + dv.Z * dv.Z);
            Angle angle2 = GameMath.Atan2(dv.Y, length);
            Quaternion rotation = Quaternion.FromYawPitch(angle1, angle2);
            GameObject.LocalRotation = rotation;
        }

    }
}
