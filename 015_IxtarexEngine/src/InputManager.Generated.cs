// Automatically generated component
namespace Ixtarex.Engine
{
    using System;
    using System.Runtime.InteropServices;
    using Ixtarex.Templates;
    public partial class InputManager : ISystem, IDisposable, INativeReference
    {
        /// <summary>
        /// Handle of the native InputManager object. IntPtr.Zero means no native object is attached
        /// or it has been released, and in that state Self throws instead of returning it.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self = IntPtr.Zero;

        /// <summary>
        /// Set once Dispose2 has run, so later Dispose calls skip both the Disposing event and
        /// CloseHandle.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Each extern below binds to an export of the nativeengine library using the C calling
        /// convention. Every call except the constructor takes the native object handle as its
        /// first argument. This one destroys the native object and is called only from CloseHandle.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_Destruct(IntPtr self);

        /// <summary>
        /// Creates the native object and returns its handle, which ConstructNative stores through
        /// InitSelf.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private IntPtr InputManager_Construct();

        /// <summary>
        /// MarshalAs(UnmanagedType.I1) sends the bool as a single byte, as a C++ bool expects,
        /// instead of the four-byte default used for a Win32 BOOL.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_ShowKeyboard(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool visible);

        /// <summary>
        /// The key is passed as a plain int, in the same numbering as the Key enum.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_KeyboardEvent(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool pressed, int key);

        /// <summary>
        /// Native exports cannot share a name, so the second KeyboardEvent overload binds to the
        /// entry point with the 0 suffix. MouseMoveEvent0 and MousePressEvent0 follow the same
        /// pattern. ModifierCode crosses as its underlying int.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_KeyboardEvent0(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool pressed, int key, int rawKeyCode, InputManager.ModifierCode modifiers);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_ClearKeyboard(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_MouseMoveEvent(IntPtr self, float X, float Y);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_MouseMoveEvent0(IntPtr self, float X, float Y, InputManager.TransformPosition transformFlag);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_MousePressEvent(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool pressed, int buttonId, int X, int Y);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_MousePressEvent0(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool pressed, int buttonId, int X, int Y, InputManager.TransformPosition transformFlag);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_MouseWheelEvent(IntPtr self, int id, int delta);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_TouchMoveEvent(IntPtr self, int Id, int X, int Y);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_TouchPressEvent(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool pressed, int Id, int X, int Y);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_ResetTouches(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_GamepadButtonEvent(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool pressed, int key);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_GamepadSensorEvent(IntPtr self, int SensorId, float v1, float v2);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_UpdateGamepadState(IntPtr self);

        /// <summary>
        /// The one-byte return marshalling matches the I1 parameters and reads the native bool as a
        /// single byte.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern private bool InputManager_IsDeviceConnected(IntPtr self, InputManager.InputDevice device);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern private bool InputManager_IsGamepadConnected(IntPtr self, int gamepadIndex);

        /// <summary>
        /// The marshaller turns the delegate into a native function pointer, and the native side
        /// holds only that pointer. The managed delegate must therefore stay reachable while it is
        /// registered, which ISystem.OnCreate ensures by passing static fields.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_RegisterDeviceConnectionCallback(IntPtr self, InputManager.OnDeviceConnectionChangedFunction callback);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_UnregisterDeviceConnectionCallback(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_RegisterKeyboardVisibilityCallback(IntPtr self, InputManager.KeyboardVisibilityCallback showCallback, InputManager.KeyboardVisibilityCallback hideCallback);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_UnregisterKeyboardVisibilityCallback(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_SetCursor(IntPtr self, int id);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_ShowCursor(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool show);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern private bool InputManager_IsCursorVisible(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern private bool InputManager_HasTouchCapabilities(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_SetInputDeviceInUse(IntPtr self, int device);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private int InputManager_InputDeviceInUse(IntPtr self);

        /// <summary>
        /// Returns the enum directly, so DeviceInteractionType's values 0 to 2 must match the
        /// native numbering.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private InputManager.DeviceInteractionType InputManager_GetDeviceInteractionType(IntPtr self);

        /// <summary>
        /// Takes only the handle. ISystem.OnCreate calls it before any callback is registered.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_Initialize_private(IntPtr self);

        /// <summary>
        /// Registers all eight input callbacks in one call. The one-byte bool each callback returns
        /// is the result of ProcessInput for that event.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_RegisterInputCallbacks(IntPtr self, InputManager.OnMouseEvent mouseCallback, InputManager.OnKeyboardEvent keyboardCallback, InputManager.OnGamepadConnectionEvent gamepadConnectionCallback, InputManager.OnGamepadPauseEvent gamepadPauseCallback, InputManager.OnGamepadButtonEvent gamepadButtonCallback, InputManager.OnGamepadCursorEvent gamepadCursorCallback, InputManager.OnGamepadSensorEvent gamepadSensorCallback, InputManager.OnTouchPadEvent touchPadCallback);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern private void InputManager_UnregisterInputCallbacks(IntPtr self);

        /// <summary>
        /// Explicit interface property that every public wrapper reads the handle through. Once the
        /// handle is cleared, any such call raises ObjectDisposedException instead of passing a
        /// null pointer to native code.
        /// </summary>
        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                {
                    throw new System.ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Raised by Dispose2 only on the explicit dispose path and before CloseHandle runs, so
        /// handlers can still make native calls.
        /// </summary>
        protected event Action Disposing;
        /// <summary>
        /// Stores the native handle and whether this wrapper destroys it. When autoDestroy is
        /// false, the finalizer is suppressed, so no undisposed warning is printed for a handle
        /// this object will not destroy.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;

            if(!this.autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Release native handle.
        /// </summary>
        private void CloseHandle()
        {
            // Both conditions are needed. A zero handle has nothing to destroy, and with
            // autoDestroy false the native object is left alone and self keeps its value. Zeroing
            // self afterwards makes later Self reads throw and prevents a second destruct.
            if (self != IntPtr.Zero && this.autoDestroy)
            {
                InputManager_Destruct(this.self);
                this.self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs the shared dispose logic with disposing true, then suppresses the finalizer so the
        /// undisposed warning is not printed for an object that was disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Public entry point that forwards to the explicit IDisposable implementation, so both
        /// paths share one body.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }
        
        /// <summary>
        /// Virtual so derived types can extend disposal. The disposed flag makes repeated calls do
        /// nothing, and the disposing argument limits the Disposing event to calls coming from
        /// Dispose.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Copying the event to a local before the null check means the handler that
                    // was checked is the one invoked, even if subscribers change in between.
                    Action disposingHandler = this.Disposing;
                    if (disposingHandler != null)
                    {
                        disposingHandler();
                    }
                }
                
                CloseHandle();
                
                disposed = true;
            }
        }

        /// <summary>
        /// Only writes a warning. It does not call Dispose2, so the native object is released only
        /// through Dispose.
        /// </summary>
        ~InputManager()
        {
            Console.WriteLine("WARNING: Object of type InputManager was not disposed");
        }

        /// <summary>
        /// Virtual so a derived type can create its native object differently. The constructor
        /// calls it, and the default stores the new handle with autoDestroy true, so Dispose
        /// destroys it.
        /// </summary>
        protected virtual void ConstructNative()
        {
            InitSelf(InputManager_Construct());
        }

        /// <summary>
        /// Each public method below forwards to its extern with the handle read through Self, so
        /// after disposal it throws ObjectDisposedException rather than reaching native code.
        /// </summary>
        public void ShowKeyboard([MarshalAs(UnmanagedType.I1)] bool visible)
        {
            InputManager_ShowKeyboard(((INativeReference)this).Self, visible);
        }

        public void KeyboardEvent([MarshalAs(UnmanagedType.I1)] bool pressed, int key)
        {
            InputManager_KeyboardEvent(((INativeReference)this).Self, pressed, key);
        }

        public void KeyboardEvent([MarshalAs(UnmanagedType.I1)] bool pressed, int key, int rawKeyCode, InputManager.ModifierCode modifiers)
        {
            InputManager_KeyboardEvent0(((INativeReference)this).Self, pressed, key, rawKeyCode, modifiers);
        }

        public void ClearKeyboard()
        {
            InputManager_ClearKeyboard(((INativeReference)this).Self);
        }

        public void MouseMoveEvent(float X, float Y)
        {
            InputManager_MouseMoveEvent(((INativeReference)this).Self, X, Y);
        }

        public void MouseMoveEvent(float X, float Y, InputManager.TransformPosition transformFlag)
        {
            InputManager_MouseMoveEvent0(((INativeReference)this).Self, X, Y, transformFlag);
        }

        public void MousePressEvent([MarshalAs(UnmanagedType.I1)] bool pressed, int buttonId, int X, int Y)
        {
            InputManager_MousePressEvent(((INativeReference)this).Self, pressed, buttonId, X, Y);
        }

        public void MousePressEvent([MarshalAs(UnmanagedType.I1)] bool pressed, int buttonId, int X, int Y, InputManager.TransformPosition transformFlag)
        {
            InputManager_MousePressEvent0(((INativeReference)this).Self, pressed, buttonId, X, Y, transformFlag);
        }

        public void MouseWheelEvent(int id, int delta)
        {
            InputManager_MouseWheelEvent(((INativeReference)this).Self, id, delta);
        }

        public void TouchMoveEvent(int Id, int X, int Y)
        {
            InputManager_TouchMoveEvent(((INativeReference)this).Self, Id, X, Y);
        }

        public void TouchPressEvent([MarshalAs(UnmanagedType.I1)] bool pressed, int Id, int X, int Y)
        {
            InputManager_TouchPressEvent(((INativeReference)this).Self, pressed, Id, X, Y);
        }

        public void ResetTouches()
        {
            InputManager_ResetTouches(((INativeReference)this).Self);
        }

        public void GamepadButtonEvent([MarshalAs(UnmanagedType.I1)] bool pressed, int key)
        {
            InputManager_GamepadButtonEvent(((INativeReference)this).Self, pressed, key);
        }

        public void GamepadSensorEvent(int SensorId, float v1, float v2)
        {
            InputManager_GamepadSensorEvent(((INativeReference)this).Self, SensorId, v1, v2);
        }

        public void UpdateGamepadState()
        {
            InputManager_UpdateGamepadState(((INativeReference)this).Self);
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsDeviceConnected(InputManager.InputDevice device)
        {
            return InputManager_IsDeviceConnected(((INativeReference)this).Self, device);
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsGamepadConnected(int gamepadIndex)
        {
            return InputManager_IsGamepadConnected(((INativeReference)this).Self, gamepadIndex);
        }

        /// <summary>
        /// Only the delegate's function pointer reaches native code, so the caller must keep the
        /// delegate referenced until UnregisterDeviceConnectionCallback is called.
        /// </summary>
        public void RegisterDeviceConnectionCallback(InputManager.OnDeviceConnectionChangedFunction callback)
        {
            InputManager_RegisterDeviceConnectionCallback(((INativeReference)this).Self, callback);
        }

        public void UnregisterDeviceConnectionCallback()
        {
            InputManager_UnregisterDeviceConnectionCallback(((INativeReference)this).Self);
        }

        /// <summary>
        /// Both delegates are kept only as native function pointers. The same reachability rule
        /// applies to each until UnregisterKeyboardVisibilityCallback runs.
        /// </summary>
        public void RegisterKeyboardVisibilityCallback(InputManager.KeyboardVisibilityCallback showCallback, InputManager.KeyboardVisibilityCallback hideCallback)
        {
            InputManager_RegisterKeyboardVisibilityCallback(((INativeReference)this).Self, showCallback, hideCallback);
        }

        public void UnregisterKeyboardVisibilityCallback()
        {
            InputManager_UnregisterKeyboardVisibilityCallback(((INativeReference)this).Self);
        }

        public void SetCursor(int id)
        {
            InputManager_SetCursor(((INativeReference)this).Self, id);
        }

        public void ShowCursor([MarshalAs(UnmanagedType.I1)] bool show)
        {
            InputManager_ShowCursor(((INativeReference)this).Self, show);
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool IsCursorVisible()
        {
            return InputManager_IsCursorVisible(((INativeReference)this).Self);
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool HasTouchCapabilities()
        {
            return InputManager_HasTouchCapabilities(((INativeReference)this).Self);
        }

        /// <summary>
        /// The device is taken as an int rather than InputDevice, and InputDeviceInUse returns the
        /// same int form.
        /// </summary>
        public void SetInputDeviceInUse(int device)
        {
            InputManager_SetInputDeviceInUse(((INativeReference)this).Self, device);
        }

        public int InputDeviceInUse()
        {
            return InputManager_InputDeviceInUse(((INativeReference)this).Self);
        }

        public InputManager.DeviceInteractionType GetDeviceInteractionType()
        {
            return InputManager_GetDeviceInteractionType(((INativeReference)this).Self);
        }

        /// <summary>
        /// Protected and called from ISystem.OnCreate before the callbacks are registered.
        /// </summary>
        protected void Initialize_private()
        {
            InputManager_Initialize_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// The eight delegates are passed positionally. Their order must match the native parameter
        /// order, because marshalling checks only the types.
        /// </summary>
        public void RegisterInputCallbacks(InputManager.OnMouseEvent mouseCallback, InputManager.OnKeyboardEvent keyboardCallback, InputManager.OnGamepadConnectionEvent gamepadConnectionCallback, InputManager.OnGamepadPauseEvent gamepadPauseCallback, InputManager.OnGamepadButtonEvent gamepadButtonCallback, InputManager.OnGamepadCursorEvent gamepadCursorCallback, InputManager.OnGamepadSensorEvent gamepadSensorCallback, InputManager.OnTouchPadEvent touchPadCallback)
        {
            InputManager_RegisterInputCallbacks(((INativeReference)this).Self, mouseCallback, keyboardCallback, gamepadConnectionCallback, gamepadPauseCallback, gamepadButtonCallback, gamepadCursorCallback, gamepadSensorCallback, touchPadCallback);
        }

        /// <summary>
        /// Called from ISystem.OnDestroy before devices are disposed, so native events stop
        /// reaching managed code first.
        /// </summary>
        public void UnregisterInputCallbacks()
        {
            InputManager_UnregisterInputCallbacks(((INativeReference)this).Self);
        }
    }
}
