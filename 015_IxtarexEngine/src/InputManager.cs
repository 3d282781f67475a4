/*
 * Routes native input events to prioritized managed hooks and tracks which mouse, keyboard and
 * gamepad are connected. Native code calls static callbacks, which build an InputEvent and pass it
 * to ProcessInput on the InputManager from GameApplication.Instance. Hooks then run highest
 * priority first until one returns true. InputHook objects attach and detach themselves around
 * world loading. Any add or remove requested during dispatch is queued and applied afterwards.
 * ISystem.OnCreate registers the native callbacks and scans devices, the device connection
 * callback repeats the scan, and ISystem.OnDestroy undoes the registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MonoTouch;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [DependsOn(typeof(ComponentAssemblies))]
    public partial class InputManager : ISystem
    {
        /// <summary>
        /// Wraps one input callback and manages its attachment to the InputManager across the
        /// world's play-mode changes. Disposing it detaches it and stops following play-mode
        /// changes.
        /// </summary>
        public class InputHook : System.IDisposable
        {
            /// <summary>
            /// Tracks whether the InputManager's list currently holds this hook. It changes only
            /// through OnHooked and OnUnhooked, which AddHook and RemoveHook call.
            /// </summary>
            private bool isAttached = false;

            // hooks that are attached during world loading
            // are considered top hooks and are allowed
            // to receive first input throughout any world loading process
            private bool AllowInputOnLoad = false;

            /// <summary>
            /// Returning true consumes the event: ProcessInput stops calling later hooks and
            /// reports the event as handled to native code.
            /// </summary>
            public delegate bool OnInputEvent(InputEvent inputEvent);
            public OnInputEvent hook;
            /// <summary>
            /// Higher values run first, and the hook list is re-sorted on every add.
            /// </summary>
            public uint priority;

            private World world;
            private InputManager inputManager;
            public InputHook(OnInputEvent inputHook, uint inputPriority, World componentWorld, bool allowInputOnLoad)
            {
                hook = inputHook;
                priority = inputPriority;
                world = componentWorld;
                AllowInputOnLoad = allowInputOnLoad;
                // The manager is resolved once here, so the hook stays bound to the InputManager
                // instance present at construction.
                inputManager = GameApplication.Instance.GetSystem<InputManager>();

                // Hooks allowed on load attach at once and never subscribe to PlayModeChanged, so
                // they stay attached through later loads until disposed.
                if (AllowInputOnLoad)
                {                    
                    HookInput();
                }
                else
                {
                    // Other hooks attach now only if created on the world's executing thread
                    // outside Loading. Otherwise they wait for the play mode to leave Loading.
                    if (world.Context.IsOnExecutingThread &&
                        world.PlayMode != Ixtarex.Engine.PlayMode.Loading)
                    {
                        HookInput();
                    }

                    world.PlayModeChanged += PlayModeChanged;
                }
            }

            /// <summary>
            /// Detaches the hook and stops following the world's play-mode changes.
            /// </summary>
            public void Dispose()
            {
                UnHookInput();
                world.PlayModeChanged -= PlayModeChanged;
            }

            ~InputHook()
            {
            }

            private void HookInput()
            {
                // The isAttached check avoids a redundant add. While input is being processed the
                // add is only queued, and AddHook's Contains check later drops any duplicate adds
                // queued this way.
                if (!isAttached)
                {
                    inputManager.AddHook(this);
                }
            }

            private void UnHookInput()
            {
                // During processing, the removal is queued even when isAttached is false, since a
                // queued add for this hook may not have been applied yet. The queue runs in
                // arrival order, so that add is applied and then undone.
                if (isAttached || inputManager.IsProcessingInput)
                {
                    inputManager.RemoveHook(this);
                }
            }

            /// <summary>
            /// Leaving Loading attaches the hook and entering Loading detaches it, so hooks not
            /// allowed on load receive no input while a world loads.
            /// </summary>
            private void PlayModeChanged(object sender, PlayModeChangedEventArgs e)
            {
                if(e.PreviousPlayMode == Ixtarex.Engine.PlayMode.Loading)
                {
                    HookInput();
                }

                if (e.PlayMode == Ixtarex.Engine.PlayMode.Loading)
                {
                    UnHookInput();
                }

            }

            /// <summary>
            /// Called by AddHook after the hook is put in the list; OnUnhooked is called by
            /// RemoveHook after it is taken out.
            /// </summary>
            public void OnHooked()
            {
                isAttached = true;
            }

            public void OnUnhooked()
            {
                isAttached = false;
            }
        }

        /// <summary>
        /// Kept sorted by descending priority. ProcessInput enumerates it, so it must not change
        /// during dispatch.
        /// </summary>
        private List<InputHook> inputHooks = new List<InputHook>();
        /// <summary>
        /// Add and remove requests made while IsProcessingInput is true.
        /// HandlePendingHookOperations applies them in arrival order.
        /// </summary>
        private Queue<Tuple<InputHook, HookOperation>> pendingHookOperations = new Queue<Tuple<InputHook, HookOperation>>();

        /// <summary>
        /// True only inside ProcessInput. AddHook and RemoveHook check it to defer list changes,
        /// because changing a List during foreach makes the enumerator throw
        /// InvalidOperationException.
        /// </summary>
        public bool IsProcessingInput { get; private set; }

        private enum HookOperation
        {
            Add,
            Remove,
        }

        private void AddHook(InputHook hook)
        {
            if (IsProcessingInput)
            {
                pendingHookOperations.Enqueue(new Tuple<InputHook, HookOperation>(hook, HookOperation.Add));
            }
            else
            {
                if (!inputHooks.Contains(hook))
                {
                    inputHooks.Add(hook);

                    // Sorts descending by comparing b to a, so priorities 5, 10 and 1 end up as
                    // 10, 5, 1. List.Sort is not stable, so hooks with equal priority have no
                    // guaranteed relative order.
                    inputHooks.Sort(
                        delegate (InputHook a, InputHook b)
                        {
                            return b.priority.CompareTo(a.priority);
                        }
                    );

                    hook.OnHooked();
                }
            }
        }

        private void RemoveHook(InputHook hook)
        {
            if (IsProcessingInput)
            {
                pendingHookOperations.Enqueue(new Tuple<InputHook, HookOperation>(hook, HookOperation.Remove));
            }
            else
            {
                // Removing a hook that is not in the list does nothing, and OnUnhooked is then not
                // called.
                if (inputHooks.Contains(hook))
                {
                    inputHooks.Remove(hook);
                    hook.OnUnhooked();
                }
            }
        }

        /// <summary>
        /// GetDeviceInteractionType returns these values straight from native code: 0 NoTouch, 1
        /// TouchOnly, 2 TouchAndMouseKeyboard.
        /// </summary>
        public enum DeviceInteractionType: int
        {
            NoTouch = 0,
            TouchOnly,
            TouchAndMouseKeyboard
        }

        /// <summary>
        /// Passed to IsDeviceConnected by value: Mouse 0, Keyboard 1, Gamepad 2.
        /// </summary>
        public enum InputDevice : int
        {
            Mouse = 0,
            Keyboard,
            Gamepad,
        }

        /// <summary>
        /// OnMouseEventCallback casts native button codes straight to this enum. -1 is None, 0
        /// Left, 1 Right, 2 Middle, 3 WheelUp, and so on in declaration order.
        /// </summary>
        public enum MouseButton : int
        {
            None = -1,
            Left ,
            Right,
            Middle,
            WheelUp,
            WheelDown,
            Button0,
            Button1,
            Button2,
            Button3,
        }

        /// <summary>
        /// Ctrl, Alt and Shift are separate bits and combine bitwise; for example, Ctrl with Shift
        /// is 1 | 4 = 5. Unspecified is -1, which is outside any such combination.
        /// </summary>
        public enum ModifierCode : int
        {
            Unspecified = -1,

            NoKey = 0,
            Ctrl = 1,
            Alt = 2,
            Shift = 4,
        }

        public enum TransformPosition : int
        {
            NONE = 0,
            DEVICE_TO_SCREEN = 1,
            NO_ORIENTATION = 2,
        }

        /// <summary>
        /// Values follow declaration order from Number0 = 0: Number9 is 9, A 10, Z 35, Up 36, F1
        /// 40, Esc 52 and Numpad0 56. OnKeyboardEventCallback casts the native key code straight to
        /// Key, so inserting or reordering members shifts every later value.
        /// </summary>
        public enum Key : int
        {
            NoKey = -1,
            Number0 = 0,
            Number1,
            Number2,
            Number3,
            Number4,
            Number5,
            Number6,
            Number7,
            Number8,
            Number9,
            A,
            B,
            C,
            D,
            E,
            F,
            G,
            H,
            I,
            J,
            K,
            L,
            M,
            N,
            O,
            P,
            Q,
            R,
            S,
            T,
            U,
            V,
            W,
            X,
            Y,
            Z,
            Up,
            Right,
            Down,
            Left,
            F1,
            F2,
            F3,
            F4,
            F5,
            F6,
            F7,
            F8,
            F9,
            F10,
            F11,
            F12,
            Esc,
            Tab,
            Back,
            Return,

            Numpad0,
            Numpad1,
            Numpad2,
            Numpad3,
            Numpad4,
            Numpad5,
            Numpad6,
            Numpad7,
            Numpad8,
            Numpad9,
            NumpadPlus,
            NumpadMinus,
            NumpadDiv,
            NumpadMult,
            NumpadEnter,
            NumpadPeriod,

            Pause,
            Space,
            Plus ,
            Minus ,
            Period ,
            Slash ,
            Hash ,
            Equal,
            Quote,
            BackQuote,
            Semicolon,
            LeftBracket,
            RightBracket,
            BackSlash,
            Comma,
            Insert,
            Delete,
            Home,
            End,
            PageUp,
            PageDown,
            LeftControl,
            RightControl,
            LeftAlt,
            RightAlt,
            LeftWindows,
            RightWindows,
            LeftShift,
            RightShift,
            CapsLock,
            NumLock
        }

        /// <summary>
        /// Starts at 200 and counts up: Key_Pressed is 204, Gamepad_Connection 206 and
        /// Touchpad_Ended 219. Each callback casts its native uint type to this enum, so the member
        /// order must match the native codes.
        /// </summary>
        public enum InputEventType : int
        {
            Mouse_Button_Down = 200,
            Mouse_Button_Up,
            Mouse_Moved,
            Mouse_Wheel,
            Key_Pressed,
            Key_Released,
            Gamepad_Connection,
            Gamepad_Pause_Pressed,
            Gamepad_Button_Pressed,
            Gamepad_Button_Released,
            Gamepad_Cursor_In,
            Gamepad_Cursor_Moved,
            Gamepad_Cursor_Out,
            Gamepad_Sensor_Stick_Changed,
            Gamepad_Sensor_Accelerometer_Changed,
            Gamepad_Sensor_Gyroscope_Changed,
            Gamepad_Sensor_Axis_Changed,
            Touchpad_Began,
            Touchpad_Moved,
            Touchpad_Ended
        }

        /// <summary>
        /// Callback types handed to native code. The bool-returning ones marshal their result as
        /// one unsigned byte.
        /// </summary>
        public delegate void OnDeviceConnectionChangedFunction();
        public delegate void KeyboardVisibilityCallback(int screenWidth, int screenHeight, int keyboardX, int keyboardY, int keyboardWidth, int keyboardHeight);

        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool OnMouseEvent(uint type, int button, short pointX, short pointY, float wheel);
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool OnKeyboardEvent(uint type, ushort character, int key, int modifiers, int rawKeyCode);
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool OnGamepadConnectionEvent(uint type, Gamepad.OnConnectionChangedArgs args);
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool OnGamepadPauseEvent(uint type, Gamepad.OnPausedArgs args);
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool OnGamepadButtonEvent(uint type, Gamepad.OnButtonChangedArgs args);
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool OnGamepadCursorEvent(uint type, Gamepad.OnCursorChangedArgs args);
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool OnGamepadSensorEvent(uint type, Gamepad.OnSensorChangedArgs args);
        [return: MarshalAs(UnmanagedType.U1)]
        public delegate bool OnTouchPadEvent(uint type, int touchPadIndex, ulong touchId, float touchForce, short pointX, short pointY);

        /// <summary>
        /// Holds at most one Mouse, one Keyboard and one Gamepad, since CheckConnectedDevices adds
        /// each kind only when none is present.
        /// </summary>
        private readonly List<IInputDevice> connectedDevices = new List<IInputDevice>();
        /// <summary>
        /// Exposes the live list rather than a copy, so it reflects every later scan.
        /// </summary>
        public IEnumerable<IInputDevice> ConnectedDevices => connectedDevices;

        public readonly MouseSettings MouseSettings = new MouseSettings();
        public readonly GamepadSettings GamepadSettings = new GamepadSettings();
        public event Action<IInputDevice> OnDeviceConnect;
        public event Action<IInputDevice> OnDeviceDisconnect;

        /// <summary>
        /// Raised with the device whenever a tracked device reports input through its InputReceived
        /// event.
        /// </summary>
        public event Action<IInputDevice> OnInputReceived;

        public event EventHandler<KeyboardEventArgs> KeyboardWillShow;
        public event EventHandler<KeyboardEventArgs> KeyboardWillHide;

        private Mouse mouse;
        public Mouse Mouse => mouse;
        private Keyboard keyboard;

        private Gamepad gamepad;

        /// <summary>
        /// Read by InitSelf and CloseHandle. True means disposing this object destroys the native
        /// object.
        /// </summary>
        private bool autoDestroy = true;


        [PreserveAttribute]
        public InputManager()
        {
            // Creates the native object during construction, so native calls work before
            // ISystem.OnCreate runs.
            ConstructNative();
        }

        void ISystem.OnCreate()
        {
            // Native initialization comes first and callback registration follows. The device scan
            // runs last, so devices already present at startup are tracked.
            Initialize_private();
            RegisterDeviceConnectionCallback(OnDeviceConnectionChangedCallbackDelegate);
            RegisterInputCallbacks(OnMouseEventDelegate, OnKeyboardEventDelegate, OnGamepadConnectionEventDelegate, OnGamepadPauseEventDelegate,
                OnGamepadButtonEventDelegate, OnGamepadCursorEventDelegate, OnGamepadSensorEventDelegate, OnTouchPadEventDelegate);
            RegisterKeyboardVisibilityCallback(OnKeyboardWillShowDelegate, OnKeyboardWillHideDelegate);
            CheckConnectedDevices();
            
        }

        void ISystem.OnDestroy()
        {
            // Callbacks are unregistered before devices are torn down, so no native event arrives
            // during cleanup.
            UnregisterDeviceConnectionCallback();
            UnregisterInputCallbacks();
            UnregisterKeyboardVisibilityCallback();

            // Only devices implementing IDisposable are disposed. The list is then cleared and the
            // cached mouse and keyboard dropped.
            foreach (var disposable in connectedDevices.Where(x => x is IDisposable))
            {
                ((IDisposable)disposable).Dispose();
            }
            connectedDevices.Clear();
            mouse = null;
            keyboard = null;
        }

        void ISystem.OnUpdate(double dt)
        {

        }

        /// <summary>
        /// Reconciles connectedDevices with the native state. It first drops devices whose
        /// IsConnected is false, then adds a mouse, keyboard or gamepad the native side reports but
        /// the list lacks. Calling it again with nothing changed adds and removes nothing.
        /// </summary>
        public void CheckConnectedDevices()
        {
            //remove disconnected devices
            for (int i = connectedDevices.Count - 1; i >= 0; i--)
            {
                if (!connectedDevices[i].IsConnected)
                {
                    var device = connectedDevices[i];
                    connectedDevices.RemoveAt(i);

                    // The InputReceived handler is removed and the field cleared, so a later scan
                    // can create a fresh device object of that kind.
                    if (device == mouse)
                    {
                        mouse.InputReceived -= Mouse_InputReceived;
                        mouse = null;
                    }

                    if (device == keyboard)
                    {
                        keyboard.InputReceived -= Keyboard_InputReceived;
                        keyboard = null;
                    }

                    if (device == gamepad)
                    {
                        gamepad.InputReceived -= Gamepad_InputReceived;
                        gamepad = null;
                    }

                    // Disconnect handlers run before the device is disposed, so they can still
                    // read it.
                    OnDeviceDisconnect?.Invoke(device);
                    if (device is System.IDisposable disposableDevice)
                    {
                        disposableDevice.Dispose();
                    }
                }
            }

            //add mouse if connected
            if (IsDeviceConnected(InputDevice.Mouse))
            {
                // A native mouse that is already represented by a Mouse entry adds nothing.
                if (!connectedDevices.Any(x => x is Mouse))
                {
                    mouse = new Mouse(MouseSettings);
                    mouse.InputReceived += Mouse_InputReceived;
                    connectedDevices.Add(mouse);
                    OnDeviceConnect?.Invoke(mouse);
                }
            }

            //add keyboard if connected
            if (IsDeviceConnected(InputDevice.Keyboard))
            {
                if (!connectedDevices.Any(x => x is Keyboard))
                {
                    keyboard = new Keyboard();
                    keyboard.InputReceived += Keyboard_InputReceived;
                    connectedDevices.Add(keyboard);
                    OnDeviceConnect?.Invoke(keyboard);
                }
            }


            //add gamepad if connected
            //Note: we take into account only one gamepad
            if (!connectedDevices.Any(x => x is Gamepad))
            {
                int gamepadIdx = 0;

                IGamepadMapper gamepadType = null;
                // The platform picks the first index and the mapper. iOS probes indices 1 to 4
                // with iOSGameControllerMapper, and any other platform probes 0 to 3 with
                // XboxMapper.
                switch (PlatformInfo.CurrentPlatform)
                {
                    case PlatformInfo.PlatformType.iOS:
                        gamepadIdx = 1;
                        gamepadType = new iOSGameControllerMapper();
                        break;
                    default:
                        gamepadType = new XboxMapper();
                        break;
                }

                // Four consecutive indices are probed, and the loop stops at the first connected
                // one, so only the lowest connected index is tracked.
                for (int i = gamepadIdx; i < gamepadIdx + 4; i++)
                {
                    if (IsGamepadConnected(i))
                    {
                        gamepad = new Gamepad(i, GamepadSettings, gamepadType);
                        gamepad.InputReceived += Gamepad_InputReceived;
                        connectedDevices.Add(gamepad);
                        OnDeviceConnect?.Invoke(gamepad);
                        break;
                    }
                }
            }
        }

        public bool IsKeyboardAZERTY()
        {
            return false;
        }

        /// <summary>
        /// Each of these handlers forwards the sending device to OnInputReceived. The cast requires
        /// the sender to implement IInputDevice.
        /// </summary>
        private void Mouse_InputReceived(object sender, EventArgs e)
        {
            OnInputReceived?.Invoke((IInputDevice)sender);
        }

        private void Keyboard_InputReceived(object sender, EventArgs e)
        {
            OnInputReceived?.Invoke((IInputDevice)sender);
        }

        private void Gamepad_InputReceived(object sender, EventArgs e)
        {
            OnInputReceived?.Invoke((IInputDevice)sender);
        }

        /// <summary>
        /// Held in a static field so the delegate given to native code stays reachable and is not
        /// collected while registered.
        /// </summary>
        static OnDeviceConnectionChangedFunction OnDeviceConnectionChangedCallbackDelegate = new OnDeviceConnectionChangedFunction(OnDeviceConnectionChangedCallback);

        /// <summary>
        /// MonoPInvokeCallback marks the static method as callable from native code under
        /// ahead-of-time compilation. Because it is static, it finds the instance through
        /// GameApplication.Instance and reconciles devices.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(OnDeviceConnectionChangedFunction))]
        private static void OnDeviceConnectionChangedCallback()
        {
            InputManager inputManager = GameApplication.Instance.GetSystem<InputManager>();
            inputManager.CheckConnectedDevices();
        }

        /// <summary>
        /// Dispatches one event to hooks in priority order and returns true as soon as one consumes
        /// it. A null hook delegate counts as not consumed. Exceptions accepted by
        /// ExceptionUtil.CanHandleException end dispatch with false; others propagate.
        /// </summary>
        private bool ProcessInput(InputEvent inputEvent)
        {
            // Set before enumeration so that hook code which adds or removes hooks only queues the
            // change.
            IsProcessingInput = true;
            try
            {
                foreach (var hook in inputHooks)
                {
                    if (hook.hook?.Invoke(inputEvent) ?? false)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex) when (ExceptionUtil.CanHandleException(ex))
            {

            }
            finally
            {
                // HandlePendingHookOperations returns at once while the flag is set, so the flag
                // is cleared first. Being in finally, this also runs on the early consumed return
                // and when an exception leaves the loop.
                IsProcessingInput = false;
                HandlePendingHookOperations();
            }

            return false;
        }

        private void HandlePendingHookOperations()
        {
            if(IsProcessingInput)
            {
                return;
            }

            // Each dequeued operation goes through AddHook or RemoveHook with the flag cleared, so
            // it is applied directly. An Add followed by a Remove for the same hook leaves it
            // detached.
            while(pendingHookOperations.Count > 0)
            {
                var hookOperation = pendingHookOperations.Dequeue();
                switch(hookOperation.Item2)
                {
                    case HookOperation.Add:
                        AddHook(hookOperation.Item1);
                        break;
                    case HookOperation.Remove:
                        RemoveHook(hookOperation.Item1);
                        break;
                }                
            }
        }

        /// <summary>
        /// Static fields keep every input callback passed to native code alive for as long as the
        /// type is loaded.
        /// </summary>
        static OnMouseEvent OnMouseEventDelegate = new OnMouseEvent(OnMouseEventCallback);
        static OnKeyboardEvent OnKeyboardEventDelegate = new OnKeyboardEvent(OnKeyboardEventCallback);
        static OnGamepadConnectionEvent OnGamepadConnectionEventDelegate = new OnGamepadConnectionEvent(OnGamepadConnectionEventCallback);
        static OnGamepadPauseEvent OnGamepadPauseEventDelegate = new OnGamepadPauseEvent(OnGamepadPauseEventCallback);
        static OnGamepadButtonEvent OnGamepadButtonEventDelegate = new OnGamepadButtonEvent(OnGamepadButtonEventCallback);
        static OnGamepadCursorEvent OnGamepadCursorEventDelegate = new OnGamepadCursorEvent(OnGamepadCursorEventCallback);
        static OnGamepadSensorEvent OnGamepadSensorEventDelegate = new OnGamepadSensorEvent(OnGamepadSensorEventCallback);
        static OnTouchPadEvent OnTouchPadEventDelegate = new OnTouchPadEvent(OnTouchPadEventCallback);

        [MonoTouch.MonoPInvokeCallback(typeof(OnMouseEvent))]
        private static bool OnMouseEventCallback(uint type, int button, short pointX, short pointY, float wheel)
        {
            // Each callback copies the native arguments into a new event object, casts the codes
            // to the engine enums, and returns ProcessInput's result to native code.
            MouseEvent evt = new MouseEvent();
            evt.type = (InputEventType)type;
            evt.button = (MouseButton)button;
            evt.pointX = pointX;
            evt.pointY = pointY;
            evt.wheel = wheel;
            return GameApplication.Instance.GetSystem<InputManager>().ProcessInput(evt);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnKeyboardEvent))]
        private static bool OnKeyboardEventCallback(uint type, ushort character, int key, int modifiers, int rawKeyCodel)
        {
            KeyboardEvent evt = new KeyboardEvent();
            evt.type = (InputEventType)type;
            // The ushort is a UTF-16 code unit and is cast to char unchanged.
            evt.character = (char)character;
            evt.key = (Key)key;
            evt.modifiers = modifiers;
            evt.rawKeyCode = rawKeyCodel;
            return GameApplication.Instance.GetSystem<InputManager>().ProcessInput(evt);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnGamepadConnectionEvent))]
        private static bool OnGamepadConnectionEventCallback(uint type, Gamepad.OnConnectionChangedArgs args)
        {
            GamepadConnectionEvent evt = new GamepadConnectionEvent();
            evt.type = (InputEventType)type;
            evt.gamepadIndex = args.gamepadIndex;
            evt.gamepadType = args.gamepadType;
            evt.connected = args.connected;
            return GameApplication.Instance.GetSystem<InputManager>().ProcessInput(evt);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnGamepadPauseEvent))]
        private static bool OnGamepadPauseEventCallback(uint type, Gamepad.OnPausedArgs args)
        {
            GamepadPauseEvent evt = new GamepadPauseEvent();
            evt.type = (InputEventType)type;
            evt.gamepadIndex = args.gamepadIndex;
            evt.gamepadType = args.gamepadType;
            return GameApplication.Instance.GetSystem<InputManager>().ProcessInput(evt);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnGamepadButtonEvent))]
        private static bool OnGamepadButtonEventCallback(uint type, Gamepad.OnButtonChangedArgs args)
        {
            GamepadButtonEvent evt = new GamepadButtonEvent();
            evt.type = (InputEventType)type;
            evt.gamepadIndex = args.gamepadIndex;
            evt.gamepadType = args.gamepadType;
            evt.btnIndex = args.buttonIndex;
            evt.btnState = args.pressState;
            return GameApplication.Instance.GetSystem<InputManager>().ProcessInput(evt);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnGamepadCursorEvent))]
        private static bool OnGamepadCursorEventCallback(uint type, Gamepad.OnCursorChangedArgs args)
        {
            GamepadCursorEvent evt = new GamepadCursorEvent();
            evt.type = (InputEventType)type;
            evt.gamepadIndex = args.gamepadIndex;
            evt.gamepadType = args.gamepadType;
            evt.cursorIndex = args.cursorIndex;
            evt.posX = args.posX;
            evt.posY = args.posY;
            return GameApplication.Instance.GetSystem<InputManager>().ProcessInput(evt);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnGamepadSensorEvent))]
        private static bool OnGamepadSensorEventCallback(uint type, Gamepad.OnSensorChangedArgs args)
        {
            GamepadSensorEvent evt = new GamepadSensorEvent();
            evt.type = (InputEventType)type;
            evt.gamepadIndex = args.gamepadIndex;
            evt.gamepadType = args.gamepadType;
            evt.sensorIndex = args.sensorIndex;
            // The sensor vector is split into three float fields.
            evt.valueX = args.value.X;
            evt.valueY = args.value.Y;
            evt.valueZ = args.value.Z;
            return GameApplication.Instance.GetSystem<InputManager>().ProcessInput(evt);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(OnTouchPadEvent))]
        private static bool OnTouchPadEventCallback(uint type, int touchPadIndex, ulong touchId, float touchForce, short pointX, short pointY)
        {
            TouchPadEvent evt = new TouchPadEvent();
            evt.type = (InputEventType)type;
            evt.touchPadIndex = touchPadIndex;
            evt.touchId = touchId;
            evt.touchForce = touchForce;
            evt.pointX = pointX;
            evt.pointY = pointY;
            return GameApplication.Instance.GetSystem<InputManager>().ProcessInput(evt);

        }

        //KEYBOARD MANAGEMENT
        static KeyboardVisibilityCallback OnKeyboardWillShowDelegate = new KeyboardVisibilityCallback(OnKeyboardWillShow);
        static KeyboardVisibilityCallback OnKeyboardWillHideDelegate = new KeyboardVisibilityCallback(OnKeyboardWillHide);

        private void RaiseKeyboardWillShow(KeyboardEventArgs args)
        {
            KeyboardWillShow?.Invoke(this, args);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(KeyboardVisibilityCallback))]
        public static void OnKeyboardWillShow(int screenWidth, int screenHeight, int keyboardX, int keyboardY, int keyboardWidth, int keyboardHeight)
        {
            // KeyboardXRatio and KeyboardYRatio give the keyboard origin as a fraction of the
            // screen; for example, keyboardY 1200 on a 1600-high screen gives 0.75. The division
            // is in float, so a zero screen size yields infinity or NaN rather than throwing.
            KeyboardEventArgs eventArgs = new KeyboardEventArgs
            {
                ScreenWidth = screenWidth,
                ScreenHeight = screenHeight,
                KeyboardX = keyboardX,
                KeyboardY = keyboardY,
                KeyboardWidth = keyboardWidth,
                KeyboardHeight = keyboardHeight,
                KeyboardXRatio = ((float)keyboardX) / (float)screenWidth,
                KeyboardYRatio = ((float)keyboardY) / (float)screenHeight
            };
            // The null-conditional calls mean that when no application or no InputManager exists,
            // the event is dropped.
            GameApplication.Instance?.GetSystem<InputManager>()?.RaiseKeyboardWillShow(eventArgs);

        }

        /// <summary>
        /// Unlike the show path, exceptions from KeyboardWillHide handlers are caught and discarded
        /// here, so none propagate back into the native callback.
        /// </summary>
        private void RaiseKeyboardWillHide(KeyboardEventArgs args)
        {
            try
            {
                KeyboardWillHide?.Invoke(this, args);
            }
            catch (System.Exception)
            {
            }            
        }

        [MonoTouch.MonoPInvokeCallback(typeof(KeyboardVisibilityCallback))]
        public static void OnKeyboardWillHide(int screenWidth, int screenHeight, int keyboardX, int keyboardY, int keyboardWidth, int keyboardHeight)
        {
            // Only the screen size is filled in; keyboard position, size and ratios keep their
            // default values.
            KeyboardEventArgs eventArgs = new KeyboardEventArgs
            {
                ScreenWidth = screenWidth,
                ScreenHeight = screenHeight
            };
            GameApplication.Instance?.GetSystem<InputManager>()?.RaiseKeyboardWillHide(eventArgs);
        }
    }
}
