namespace Ixtarex.Engine
{
    ///<summary>
    /// Used to show an System.InContext of the InputEvent.
    /// Used inside the input system functions for a legible identification of the received input event type.
    ///</summary>
    public class InputEvent
    {
        /// <summary>
        /// State of which the button is submitted, pressed or released.
        /// </summary>
        public InputManager.InputEventType type;
    }

    /// <summary>
    /// Input event representing a mouse state.
    /// Includes button pressed, cursor position and wheel amount.
    /// </summary>
    public class MouseEvent : InputEvent
    {
        /// <summary>
        /// enum button button of which the button state can be modified to pressed or released on a mouse device.
        /// </summary>
        public InputManager.MouseButton button;
        /// <summary>
        /// cursor position of the mouse on the horizontal axis.
        /// </summary>
        public short pointX;
        /// <summary>
        /// cursor position of the mouse on the vertical axis.
        /// </summary>
        public short pointY;
        /// <summary>
        /// wheel amount or state.
        /// </summary>
        public float wheel;
    }

    /// <summary>
    /// Input event representing a keyboard state.
    /// Includes the modifier, key pressed with it character and raw key reference value.
    /// </summary>
    public class KeyboardEvent : InputEvent
    {

        /// <summary>
        /// character value for what the key set is representing.
        /// </summary>
        public char character;

        /// <summary>
        /// enum key enum key of which the key state from a device that is containing a key object can be modified to pressed or released.
        /// </summary>
        public InputManager.Key key;

        /// <summary>
        /// enum key enum key of which the key state modifier from a device that is containing a key object can be modified to pressed or released.
        /// In addition to the key modified to pressed in order to trigger the modifier.
        /// This modifier assures the char assigned is submitted in its correct context.
        /// Ex key: X + modifier: shift = "X".
        /// Key: X + no modifier = "x".
        /// </summary>
        public int modifiers;
        /// <summary>
        /// enum key enum key of which the raw key enum key from a device that is containing a key object can be modified to pressed or released.
        /// </summary>
        public int rawKeyCode;
    }

    /// <summary>
    /// Input event representing a gamepad connection state.
    /// Includes the index and type of gamepad and a bool for the connected state.
    /// </summary>
    public class GamepadConnectionEvent : InputEvent
    {
        /// <summary>
        /// gamepad common id for a generic device from a gamepad platform/os interface.
        /// </summary>
        public int gamepadIndex;

        /// <summary>
        /// gamepad specific type used in gamepad platform/os interface.
        /// </summary>
        public int gamepadType;

        /// <summary>
        /// bool value for the state of connection.
        /// if true the device is connected.
        /// if false the device is disconnected.
        /// </summary>
        public bool connected;
    }

    /// <summary>
    /// Input event representing a gamepad pause state.
    /// Includes the gamepad index and gamepad type to identify the source of the pause.
    /// </summary>
    public class GamepadPauseEvent : InputEvent
    {
        /// <summary>
        /// gamepad common id for a generic device from a gamepad platform/os interface.
        /// </summary>
        public int gamepadIndex;

        /// <summary>
        /// gamepad specific type used in gamepad platform/os interface.
        /// </summary>
        public int gamepadType;
    }

    /// <summary>
    /// Input event representing a gamepad button state.
    /// Includes the gamepad index and gamepad type to identify the source of the button.
    /// Also includes the button state and button index.
    /// </summary>
    public class GamepadButtonEvent : InputEvent
    {
        /// <summary>
        /// gamepad common id for a generic device from a gamepad platform/os interface.
        /// </summary>
        public int gamepadIndex;

        /// <summary>
        /// gamepad specific type used in gamepad platform/os interface.
        /// </summary>
        public int gamepadType;

        /// <summary>
        /// gamepad specific index value of the desided button used in gamepad platform/os interface.
        /// </summary>
        public int btnIndex;
        
        /// <summary>
        /// bool value for the state of pressing value of the button.
        /// if true the button is being pressed down.
        /// if false the button is not being pressed and hes been released.
        /// </summary>
        public bool btnState;
        /// @cond
        public GamepadButtonEvent()
        {

        }
        /// @endcond
    }

    /// <summary>
    /// Input event representing a gamepad cursor state.
    /// Includes the gamepad index and gamepad type to identify the source of the cursor pointer.
    /// Also includes the cursor index the position state X,Y values.
    /// </summary>
    public class GamepadCursorEvent : InputEvent 
    {
        /// <summary>
        /// gamepad common id for a generic device from a gamepad platform/os interface.
        /// </summary>
        public int gamepadIndex;

        /// <summary>
        /// gamepad specific type used in gamepad platform/os interface.
        /// </summary>
        public int gamepadType;

        /// <summary>
        /// gamepad pointer cursor index.
        /// </summary>
        public int cursorIndex;

        /// <summary>
        /// gamepad pointer position cursor horizontal axis.
        /// </summary>
        public int posX;

        /// <summary>
        /// gamepad pointer position cursor vertical axis.
        /// </summary>
        public int posY;
    }

    /// <summary>
    /// Input event representing a gamepad sensor state.
    //  Includes the gamepad index and gamepad type to identify the source of the sensor data.
    //  Also includes the sensor index and a values for the axis state.
    /// </summary>
    public class GamepadSensorEvent : InputEvent
    {
        /// <summary>
        /// gamepad common id for a generic device from a gamepad platform/os interface.
        /// </summary>
        public int gamepadIndex;

        /// <summary>
        /// gamepad specific type used in gamepad platform/os interface.
        /// </summary>
        public int gamepadType;

        /// <summary>
        /// gamepad sensor sepecific index value from its internal set of sensors.
        /// </summary>
        public int sensorIndex;

        /// <summary>
        /// sensor value for the x axis.
        /// </summary>
        public float valueX;
        /// <summary>
        /// sensor value for the y axis.
        /// </summary>
        public float valueY;
        /// <summary>
        /// sensor value for the z axis.
        /// </summary>
        public float valueZ;
    }

    /// <summary>
    /// Input event representing a touchpad event state.
    /// Includes the touchpad index and touch finger id.
    /// Also includes the touch force on the surface area.
    /// </summary>
    public class TouchPadEvent : InputEvent
    {
        /// <summary>
        /// touchpad index from its system container.
        /// </summary>
        public int touchPadIndex;

        /// <summary>
        /// touchpad specific index value from a finger that is interacting with the surface.
        /// </summary>
        public ulong touchId;

        /// <summary>
        /// touchpad specific force value that is applied to the surface.
        /// </summary>
        public float touchForce; 

        /// <summary>
        /// touch position point cursor horizontal axis.
        /// </summary>
        public short pointX;
        /// <summary>
        /// touch position point cursor vertical axis.
        /// </summary>
        public short pointY;

        /// <summary>
        /// Get the touch pad cursor pointer with normalized values.
        /// </summary>
        /// <returns>normalized value of pointer position as Vector2.</returns>
        public Vector2 GetNormalizedPoint()
        {
            // The screen render target must exist and have a non-zero size. Values are 0..1 only
            // while the point lies within the screen.
            return new Vector2((float)pointX / RenderTarget.ScreenRenderTarget.Width,
                (float)pointY / RenderTarget.ScreenRenderTarget.Height);
        }
    }

}
