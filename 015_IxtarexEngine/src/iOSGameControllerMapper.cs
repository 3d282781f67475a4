/*
 * Maps reports from an iOS game controller onto Gamepad input sources, delivering each one through
 * the onInputChanged callback. Its button table covers twelve buttons, face, d-pad, bumpers and
 * triggers, with no stick buttons and no Start, Back or Home. Stick positions are split per
 * direction, trigger axes bounded to 0..1 and accelerometer readings to -1..1, while gyroscope
 * values pass through unchanged. The SensorTo methods resolve raw sensor indices and report false
 * for unknown ones; nothing is stored between calls.
 */
using System;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    internal class iOSGameControllerMapper : IGamepadMapper
    {
        /// <summary>
        /// The position in this array is the button number, 0 to 11, and the same array answers
        /// both ButtonToInputSource and InputSourceToButton, so moving an entry renumbers that
        /// button in both directions.
        /// </summary>
        private readonly Gamepad.InputSource[] buttonMapping = new Gamepad.InputSource[]
        {
            // 0-3 - face buttons
            Gamepad.InputSource.Action1, Gamepad.InputSource.Action2, Gamepad.InputSource.Action3, Gamepad.InputSource.Action4,
            // 4-7 - dpad
            Gamepad.InputSource.DPadUp, Gamepad.InputSource.DPadRight, Gamepad.InputSource.DPadDown, Gamepad.InputSource.DPadLeft,
            // 8-9 - shoulders
            Gamepad.InputSource.LeftBumper, Gamepad.InputSource.LeftTrigger,
            // 10-11 - shoulders
            Gamepad.InputSource.RightBumper, Gamepad.InputSource.RightTrigger
        };

        /// <summary>
        /// Press and release become 1 and 0; a button number of 12 or more throws from the array
        /// index.
        /// </summary>
        public void OnButtonChanged(int button, bool pressed, Action<Gamepad.InputSource, float> onInputChanged) =>
            onInputChanged(ButtonToInputSource(button), pressed ? 1.0f : 0.0f);

        /// <summary>
        /// Sources absent from the table, such as Start or a stick button, have no position here.
        /// </summary>
        public int InputSourceToButton(Gamepad.InputSource inputSource) => buttonMapping.IndexOf(inputSource);
        public Gamepad.InputSource ButtonToInputSource(int buttonIndex) => buttonMapping[buttonIndex];


        /// <summary>
        /// Example: Y = 0.4 sends 0 to the down source and 0.4 to the up source. Every call sends
        /// all four sources of the stick, so a released direction goes back to 0.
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
                // The digital stick has its own four sources, apart from the DPad buttons.
                case Gamepad.Stick.Digital:
                    onInputChanged(Gamepad.InputSource.DigitalStickLeft, GameMath.Clamp01(-value.X));
                    onInputChanged(Gamepad.InputSource.DigitalStickRight, GameMath.Clamp01(value.X));
                    onInputChanged(Gamepad.InputSource.DigitalStickDown, GameMath.Clamp01(-value.Y));
                    onInputChanged(Gamepad.InputSource.DigitalStickUp, GameMath.Clamp01(value.Y));
                    break;
            }
        }

        /// <summary>
        /// Only the two triggers are handled, each bounded to 0..1; other axis types produce no
        /// callback.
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
        /// Signed readings kept within -1..1: X goes to up, Y to right and Z to forward.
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
        /// Rates are passed on as read, with no clamp: X as yaw, Y as pitch, Z as roll.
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
        /// Index 0 is the digital stick, 1 the left and 2 the right; anything else returns false,
        /// and result then does not apply.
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
        /// Index 0 is the left trigger axis and 1 the right; anything else returns false.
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
        /// Index 0 is the main gyroscope and 1 the auxiliary one; anything else returns false.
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
        /// Index 0 is the main accelerometer and 1 the auxiliary one; anything else returns false.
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
