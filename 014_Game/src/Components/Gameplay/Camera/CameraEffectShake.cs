/*
 * Shakes the GameObject's world position or rotation with Perlin noise scaled by the CameraCurve
 * step. Each active frame it first removes the offset it applied last frame, but only if nothing
 * else has moved the object since. It then records the clean value, samples three noise channels,
 * and applies a fresh offset. prevPos and prevOffset carry that state between frames, so
 * GetTypeVar, CompareTypeWithOffset and SetTypeVar must see the same ShakeType within a frame.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.ComponentModel;
using GameExQuat = Game.Utils.Extensions.GameExQuat;
using GameExt = Game.Utils.Extensions.GameExt;

namespace Game.Components.Gameplay.Camera
{
    [KeepInHeadlessMode(false)]
    [Component("Gameplay/Camera/CameraEffectShake")]
    public class CameraEffectShake : CameraBehaviorComponent
    {
        public enum EnumShakeType { Orientation, Position };
        public EnumShakeType ShakeType { get; set; } = EnumShakeType.Position;
        public float Frequency { get; set; } = 1.0f;
        [Description("Position in camera view (XY=panning), orientation in degrees (roll is Z)")]
        public Vector3 AxisMultiplier { get; set; } = new Vector3(1, 1, 0);



        /// <summary>
        /// prevOffset is the offset applied last frame; prevPos is the position or Euler
        /// orientation before that offset.
        /// </summary>
        Vector3 prevOffset = Vector3.Zero;
        Vector3 prevPos = Vector3.Zero;

        float currentTime = 0.0f;
        /// <summary>
        /// The three clocks advance together but start far apart, so each axis reads a different
        /// stretch of the noise instead of identical values.
        /// </summary>
        float currentTime2 = 5000.0f;
        float currentTime3 = 10000.0f;
        float timeTracker = 0.0f;


        public CameraEffectShake()
        {
            Curve = new CameraCurve(timeSupported: true, distanceSupported: true, externalSupported: true);
            // With Step at 0 the shake strength is zero until an update or an external caller sets
            // it.
            Curve.Step = 0;
            _targetSupported = true;
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        public override void OnPostUpdate()
        {
            if (!Idle)
            {
                float step = 0f;
                if (Curve.AbscisseType == CameraCurve.abscisseType.Time)
                {
                    step = Curve.UpdateAbscisseTime(World.DeltaTime.Milliseconds);
                    if (Curve.CurrentAbscissePosition >= 1.0f)
                    {
                        Curve.Reset();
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

                // Seeds the clean value on the first active frame, or whenever the stored value is
                // exactly zero.
                if (prevPos == Vector3.Zero)
                {
                    prevPos = GetTypeVar();
                }

                // Example in position mode: prevPos (10,0,0), prevOffset (0.2,0,0) and current
                // (10.2,0,0) match, so the offset is undone. If something moved the object to
                // (15,0,0), the squared gap of 23.04 exceeds 0.01. The old offset is then kept,
                // and prevPos becomes (15,0,0).
                if (CompareTypeWithOffset())
                {
                    SetTypeVar(-prevOffset);
                }

                prevPos = GetTypeVar();

                // Noise time uses seconds, while the curve in time mode was fed milliseconds
                // above.
                float dt = World.DeltaTime.Seconds;

                currentTime += dt * Frequency;
                currentTime2 += dt * Frequency;
                currentTime3 += dt * Frequency;

                timeTracker += dt;

                float yaw = PerlinNoise.Generate(currentTime);
                float pitch = PerlinNoise.Generate(currentTime2);
                var roll = PerlinNoise.Generate(currentTime3);

                // Curve.Step holds the value the update call just returned. In external mode it is
                // whatever outside code last assigned.
                var effectStrength = Curve.Step;

                var offset = new Vector3(yaw * effectStrength, pitch * effectStrength, roll * effectStrength);
                offset *= AxisMultiplier;
                // Position offsets are rotated by the object's world rotation, so X and Y pan in
                // the camera's view, as AxisMultiplier's description says.
                offset = AdjustTypeVar(offset);
                prevOffset = offset;
                SetTypeVar(offset);

                base.OnUpdate();
            }

        }


        /// <summary>
        /// Returns Euler degrees for orientation or the world position, so prevPos holds whichever
        /// kind ShakeType selects.
        /// </summary>
        protected Vector3 GetTypeVar()
        {

            if (ShakeType == EnumShakeType.Orientation)
            {
                return GameExt.ToEulerDegEx(GameObject.WorldRotation);
            }
            else
                if (ShakeType == EnumShakeType.Position)
            {
                return GameObject.WorldPosition;
            }

            return Vector3.Zero;

        }
        protected Vector3 AdjustTypeVar(Vector3 offset)
        {
            if (ShakeType == EnumShakeType.Position)
            {
                offset = GameObject.WorldRotation * offset;
                return offset;
            }
            else return offset;

        }

        protected bool CompareTypeWithOffset()
        {
            if (ShakeType == EnumShakeType.Position)
            {

                // Tests whether the current position equals prevPos plus prevOffset within a
                // squared distance of 0.01.
                if ((prevPos - (GetTypeVar() - prevOffset)).LengthSq <= 0.01f)
                {
                    return true;
                }
            }
            else
            if (ShakeType == EnumShakeType.Orientation)
            {
                //reset orientation as Quat multiplication breaks, making it impossible to consistently reset neg offset
                var resetOffsetQuat = GameExQuat.FromEulerDeg(-prevOffset);
                var newRot = GameObject.WorldRotation * resetOffsetQuat;

                // Compares Euler angles after removing the last offset against the stored
                // orientation, using the same 0.01 squared tolerance.
                if ((GameExt.ToEulerDegEx(newRot) - prevPos).LengthSq <= 0.01f)
                {
                    return true;
                }


            }

            return false;

        }

        protected void SetTypeVar(Vector3 offset)
        {
            if (ShakeType == EnumShakeType.Orientation)
            {
                // The Euler offset in degrees is applied as a rotation multiplied on the right of
                // the current world rotation.
                var temp = GameExQuat.FromEulerDeg(offset);
                GameObject.WorldRotation = GameObject.WorldRotation * temp;

            }
            else
            if (ShakeType == EnumShakeType.Position)
            {
                GameObject.WorldPosition = GameObject.WorldPosition + offset;
            }

        }

    }
}
