/*
 * Converts raw Xbox-style controller reports into Gamepad input sources by calling the supplied
 * onInputChanged callback once per affected source. Buttons are looked up by index in a fixed
 * table that also serves the reverse lookup; stick positions are split into four one-directional
 * values, triggers bounded to 0..1, accelerometer axes to -1..1, and gyroscope values passed
 * through unchanged. The SensorTo methods turn a raw sensor index into the stick, axis, gyroscope
 * or accelerometer enum and return false for indices they do not know. Nothing but the table is
 * kept between calls.
 */
using System;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    internal class XboxMapper : IGamepadMapper
    {
        /// <summary>
        /// A button's number is its position here; indices 14 to 16 are Start, Back and Home.
        /// Moving an entry renumbers that button in both directions of the mapping.
        /// </summary>
        private readonly Gamepad.InputSource[] buttonMapping = new Gamepad.InputSource[]
        {
            // 0-3 - face buttons
            Gamepad.InputSource.Action1, Gamepad.InputSource.Action2, Gamepad.InputSource.Action3, Gamepad.InputSource.Action4,
            // 4-7 - dpad
            Gamepad.InputSource.DPadUp, Gamepad.InputSource.DPadRight, Gamepad.InputSource.DPadDown, Gamepad.InputSource.DPadLeft,
            // 8-13 - shoulders and stick buttons
            Gamepad.InputSource.LeftBumper, Gamepad.InputSource.LeftTrigger, Gamepad.InputSource.LeftStickButton,
            Gamepad.InputSource.RightBumper, Gamepad.InputSource.RightTrigger, Gamepad.InputSource.RightStickButton,
            Gamepad.InputSource.Start, Gamepad.InputSource.Back, Gamepad.InputSource.Home
        };

        /// <summary>
        /// A pressed button reports 1 and a released one 0; a button number outside 0..16 throws
        /// from the array index.
        /// </summary>
        public void OnButtonChanged(int button, bool pressed, Action<Gamepad.InputSource, float> onInputChanged) =>
            onInputChanged(ButtonToInputSource(button), pressed ? 1.0f : 0.0f);

        /// <summary>
        /// Uses the same table as ButtonToInputSource, so the two lookups agree.
        /// </summary>
        public int InputSourceToButton(Gamepad.InputSource inputSource) => buttonMapping.IndexOf(inputSource);
        public Gamepad.InputSource ButtonToInputSource(int buttonIndex) => buttonMapping[buttonIndex];

        /// <summary>
        /// Each component becomes two non-negative halves via Clamp01: X = -0.6 sends 0.6 to the
        /// left source and 0 to the right one. All four sources are sent on every call, so the
        /// opposite direction returns to 0 when the stick crosses the centre.
        /// </summary>
        public void OnStickChanged(Gamepad.Stick stick, Vector2 value, Action<Gamepad.InputSource, float> onInputChanged)
        {
            switch (stick)
            {
                case Gamepad.Stick.Left:
                    onInputChanged(Gamepad.InputSource.LeftStickLeft, GameMath.Clamp01(-value.X));
                    onInputChanged(Gamepad.InputSource.LeftStickRight, GameMath.Clamp01(value.X));
                    onInputChanged(Gamepad.InputSource.LeftStickDown, GameMath.Clamp01(-value.Y));
                    onInputChanged(Gamepad.InputSource.LeftStickUp, GameMath.Clamp01(value.Y));
                    break;
                case Gamepad.Stick.Right:
                    onInputChanged(Gamepad.InputSource.RightStickLeft, GameMath.Clamp01(-value.X));
                    onInputChanged(Gamepad.InputSource.RightStickRight, GameMath.Clamp01(value.X));
                    onInputChanged(Gamepad.InputSource.RightStickDown, GameMath.Clamp01(-value.Y));
                    onInputChanged(Gamepad.InputSource.RightStickUp, GameMath.Clamp01(value.Y));
                    break;
                // The digital stick is reported through its own four sources, separate from the
                // DPad button sources.
                case Gamepad.Stick.Digital:
                    onInputChanged(Gamepad.InputSource.DigitalStickLeft, GameMath.Clamp01(-value.X));
                    onInputChanged(Gamepad.InputSource.DigitalStickRight, GameMath.Clamp01(value.X));
                    onInputChanged(Gamepad.InputSource.DigitalStickDown, GameMath.Clamp01(-value.Y));
                    onInputChanged(Gamepad.InputSource.DigitalStickUp, GameMath.Clamp01(value.Y));
                    break;
            }
        }

        /// <summary>
        /// Trigger values are bounded to 0..1; any other axis type matches no case and sends
        /// nothing.
        /// </summary>
        public void OnAxisChanged(Gamepad.AxisType axis, float value, Action<Gamepad.InputSource, float> onInputChanged)
        {
            switch (axis)
            {
                case Gamepad.AxisType.LeftTrigger:
                    onInputChanged(Gamepad.InputSource.LeftTriggerAxis, GameMath.Clamp01(value));
                    break;
                case Gamepad.AxisType.RightTrigger:
                    onInputChanged(Gamepad.InputSource.RightTriggerAxis, GameMath.Clamp01(value));
                    break;
            }
        }

        /// <summary>
        /// X, Y and Z go to the up, right and forward sources, each clamped to -1..1 so the sign is
        /// kept. Example: a reading of (1.8, -0.2, 0) sends 1, -0.2 and 0.
        /// </summary>
        public void OnAccelerationChanged(Gamepad.AccelerometerType accelIndex, Vector3 value, Action<Gamepad.InputSource, float> onInputChanged)
        {
            switch (accelIndex)
            {
                case Gamepad.AccelerometerType.Main:
                    onInputChanged(Gamepad.InputSource.AccelMainUpAxis, GameMath.Clamp(value.X, -1, 1));
                    onInputChanged(Gamepad.InputSource.AccelMainRightAxis, GameMath.Clamp(value.Y, -1, 1));
                    onInputChanged(Gamepad.InputSource.AccelMainForwardAxis, GameMath.Clamp(value.Z, -1, 1));
                    break;
                case Gamepad.AccelerometerType.Auxiliary:
                    onInputChanged(Gamepad.InputSource.AccelAuxiliaryUpAxis, GameMath.Clamp(value.X, -1, 1));
                    onInputChanged(Gamepad.InputSource.AccelAuxiliaryRightAxis, GameMath.Clamp(value.Y, -1, 1));
                    onInputChanged(Gamepad.InputSource.AccelAuxiliaryForwardAxis, GameMath.Clamp(value.Z, -1, 1));
                    break;
            }
        }

        /// <summary>
        /// Gyroscope values are sent unclamped, X as yaw, Y as pitch and Z as roll.
        /// </summary>
        public void OnGyroscopeChanged(Gamepad.GyroscopeType gyroIndex, Vector3 value, Action<Gamepad.InputSource, float> onInputChanged)
        {
            switch (gyroIndex)
            {
                case Gamepad.GyroscopeType.Main:
                    onInputChanged(Gamepad.InputSource.GyroMainYaw, value.X);
                    onInputChanged(Gamepad.InputSource.GyroMainPitch, value.Y);
                    onInputChanged(Gamepad.InputSource.GyroMainRoll, value.Z);
                    break;
                case Gamepad.GyroscopeType.Auxiliary:
                    onInputChanged(Gamepad.InputSource.GyroAuxiliaryYaw, value.X);
                    onInputChanged(Gamepad.InputSource.GyroAuxiliaryPitch, value.Y);
                    onInputChanged(Gamepad.InputSource.GyroAuxiliaryRoll, value.Z);
                    break;
            }
        }

        /// <summary>
        /// Sensor 0 is the digital stick, 1 the left and 2 the right. Any other index returns
        /// false; result is still assigned because an out parameter must be, and only the return
        /// value tells whether it applies.
        /// </summary>
        public bool SensorToStick(int sensorIndex, out Gamepad.Stick result)
        {
            switch (sensorIndex)
            {
                case 1:
                    result = Gamepad.Stick.Left;
                    return true;
                case 2:
                    result = Gamepad.Stick.Right;
                    return true;
                case 0:
                    result = Gamepad.Stick.Digital;
                    return true;
                default:
                    result = Gamepad.Stick.Left;
                    return false;
            }
        }

        /// <summary>
        /// Sensor 0 is the left trigger axis and 1 the right; other indices return false.
        /// </summary>
        public bool SensorToAxis(int sensorIndex, out Gamepad.AxisType result)
        {
            switch (sensorIndex)
            {
                case 0:
                    result = Gamepad.AxisType.LeftTrigger;
                    return true;
                case 1:
                    result = Gamepad.AxisType.RightTrigger;
                    return true;
                default:
                    result = Gamepad.AxisType.LeftTrigger;
                    return false;
            }
        }

        /// <summary>
        /// Sensor 0 is the main gyroscope and 1 the auxiliary one; other indices return false.
        /// </summary>
        public bool SensorToGyroscope(int sensorIndex, out Gamepad.GyroscopeType result)
        {
            switch (sensorIndex)
            {
                case 0:
                    result = Gamepad.GyroscopeType.Main;
                    return true;
                case 1:
                    result = Gamepad.GyroscopeType.Auxiliary;
                    return true;
                default:
                    result = Gamepad.GyroscopeType.Main;
                    return false;
            }
        }

        /// <summary>
        /// Sensor 0 is the main accelerometer and 1 the auxiliary one; other indices return false.
        /// </summary>
        public bool SensorToAccelerometer(int sensorIndex, out Gamepad.AccelerometerType result)
        {
            switch (sensorIndex)
            {
                case 0:
                    result = Gamepad.AccelerometerType.Main;
                    return true;
                case 1:
                    result = Gamepad.AccelerometerType.Auxiliary;
                    return true;
                default:
                    result = Gamepad.AccelerometerType.Main;
                    return false;
            }
        }
    }
}
