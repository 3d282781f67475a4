/*
 * Wraps a native gamepad handle and turns its state into per-input-source value events. Each
 * Dispatch call polls sticks, triggers and buttons through P/Invoke and compares them with the
 * previous frame. Changes found there, and those pushed by the native button and sensor callbacks,
 * are validated, stick-filtered and handed to the IGamepadMapper, which reports InputSource values
 * into a change queue. DispatchChanges then delivers one entry per source to ChangeNotifiers,
 * whose listeners the nested Binding class attaches. The static native callbacks reach the most
 * recently constructed Gamepad through a shared static field.
 */
using System;
using Ixtarex.Templates;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using Ixtarex.Engine.Input;
namespace Ixtarex.Engine
{
    public class Gamepad : IInputDevice, IDisposable, INativeReference
    {
        #region Structs
        public delegate void OnButtonChangedFunction(OnButtonChangedArgs args);

		public delegate void OnSensorChangedFunction(OnSensorChangedArgs args);

		/// <summary>
		/// Passed by value from native code to the button callback, so its field order and sizes
		/// must match the native struct.
		/// </summary>
		public struct OnButtonChangedArgs
		{
			public int gamepadIndex;
			public int gamepadType;
			public int buttonIndex;
			/// <summary>
			/// U1 marshals the bool as a single byte instead of the default four-byte form,
			/// matching a one-byte native bool.
			/// </summary>
			[MarshalAs(UnmanagedType.U1)]
			public bool pressState;
		}

		public struct OnConnectionChangedArgs 
		{
			public   int gamepadIndex;
			public   int gamepadType;
			[MarshalAs(UnmanagedType.U1)]
			public   bool connected ;
		}

		public struct OnCursorChangedArgs
		{
			public int gamepadIndex;
			public int gamepadType;
			public int cursorIndex;
			public int posX;
			public int posY;
		}

		public struct OnPausedArgs
		{
			public int gamepadIndex;
			public int gamepadType;
		}
		/// <summary>
		/// Shared by all sensor kinds: sensorType selects how OnSensorChangedCallback reads value,
		/// using X only for SingleAxis, the XY part for sticks and all three components for
		/// gyroscope and accelerometer.
		/// </summary>
		public struct OnSensorChangedArgs
		{
			public int gamepadIndex;
			public int gamepadType;
			public int sensorIndex;
			public Vector3 value;
			public SensorType sensorType;
		}
		#endregion
		#region NativeMembers
		/// <summary>
		/// Releases the native object; in this class it is called only from CloseHandle.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "Gamepad_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Gamepad_Destruct(IntPtr self);

        /// <summary>
        /// Creates the native gamepad and registers both callbacks; the returned pointer becomes
        /// self through InitSelf.
        /// </summary>
        [DllImport("nativeengine", EntryPoint = "Gamepad_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Gamepad_Construct(int gamepadIndex, OnButtonChangedFunction buttonChangedCallback, OnSensorChangedFunction stickChangedCallback);
        
        
		[DllImport("nativeengine", EntryPoint = "Gamepad_GetIsConnected", CallingConvention = CallingConvention.Cdecl)]
        [return : MarshalAs(UnmanagedType.U1)]
        private static extern bool Gamepad_GetIsConnected(IntPtr self);
        
		[DllImport("nativeengine", EntryPoint = "Gamepad_GetGamepadType", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Gamepad_GetGamepadType(IntPtr self);
        
		[DllImport("nativeengine", EntryPoint = "Gamepad_IsButtonDown", CallingConvention = CallingConvention.Cdecl)]
        [return : MarshalAs(UnmanagedType.U1)]
        private static extern bool Gamepad_IsButtonDown(IntPtr self, int button);
        
		/// <summary>
		/// The result is written through ret instead of being returned; GetStickValue supplies that
		/// buffer.
		/// </summary>
		[DllImport("nativeengine", EntryPoint = "Gamepad_GetStickValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Gamepad_GetStickValue(IntPtr self, Stick stick, IntPtr ret);
        
		[DllImport("nativeengine", EntryPoint = "Gamepad_GetAxisValue", CallingConvention = CallingConvention.Cdecl)]
        private static extern float Gamepad_GetAxisValue(IntPtr self, AxisType axis);
        
		[DllImport("nativeengine", EntryPoint = "Gamepad_GetGyroscopeValue", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Gamepad_GetGyroscopeValue(IntPtr self, GyroscopeType axis, IntPtr ret);
        
		[DllImport("nativeengine", EntryPoint = "Gamepad_GetAccelerometerValue", CallingConvention = CallingConvention.Cdecl)]
		private static extern void Gamepad_GetAccelerometerValue(IntPtr self, AccelerometerType axis, IntPtr ret);
     
        [DllImport("nativeengine", EntryPoint = "Gamepad_GetButtonValue", CallingConvention = CallingConvention.Cdecl)]
        private static extern ushort Gamepad_GetButtonValue(IntPtr self, int buttonIndex);
        
        [DllImport("nativeengine", EntryPoint = "Gamepad_Vibrate", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Gamepad_Vibrate();
        #endregion
		#region Enums
		public enum SensorType
		{
			SensorStick,
			Gyroscope,
			Accelerometer,
			SingleAxis,
		};
		public enum AxisType
		{
			LeftTrigger,
			RightTrigger,
		};
		public enum AccelerometerType
		{
			Main,
			Auxiliary,
		};
		public enum GyroscopeType
		{
			Main,
			Auxiliary,
		};
		public enum Stick
		{
			Digital,
			Left,
			Right,
		};
		/// <summary>
		/// PoolButtonsState walks the integer range LeftStickButton through Home, so inserting or
		/// reordering members before or inside that range changes which sources are polled as
		/// buttons.
		/// </summary>
		public enum InputSource
		{
			LeftStickUp,
			LeftStickDown,
			LeftStickLeft,
			LeftStickRight,
			RightStickUp,
			RightStickDown,
			RightStickLeft,
			RightStickRight,
			DigitalStickUp,
			DigitalStickDown,
			DigitalStickLeft,
			DigitalStickRight,
			LeftStickButton,
			RightStickButton,
			DPadUp,
			DPadDown,
			DPadLeft,
			DPadRight,
			Action1,
			Action2,
			Action3,
			Action4,
			LeftTrigger,
			RightTrigger,
			LeftTriggerAxis,
			RightTriggerAxis,
			LeftBumper,
			RightBumper,
			Start,
			Back,
			Home,
			GyroMainYaw,
			GyroMainPitch,
			GyroMainRoll,
			GyroAuxiliaryYaw,
			GyroAuxiliaryPitch,
			GyroAuxiliaryRoll,
			AccelMainUpAxis,
			AccelMainRightAxis,
			AccelMainForwardAxis,
			AccelAuxiliaryUpAxis,
			AccelAuxiliaryRightAxis,
			AccelAuxiliaryForwardAxis
		};
		#endregion
		/// <summary>
		/// One reported value for one source, queued between the translator callbacks and
		/// DispatchChanges.
		/// </summary>
		private struct GamepadChange
		{
			public readonly InputSource InputSource;
			public readonly float Value;
			public GamepadChange(InputSource input, float value)
			{
				this.InputSource = input;
				this.Value = value;
			}
		}

		/// <summary>
		/// Per-source event that fires only when the value differs from the last fired one;
		/// LastValue starts at 0, so a first report of 0 fires nothing.
		/// </summary>
		private class ChangeNotifier
		{
			public event Action<float> OnChanged;

			public void NotifyChange(float newValue)
			{
				if (newValue != this.LastValue)
				{
					OnChanged?.Invoke(newValue);
					// Updated after invoking, so a listener that reads LastValue during the call
					// still sees the previous value.
					this.LastValue = newValue;
				}
			}

			public float LastValue { get; private set; }
		}

		/// <summary>
		/// Raised for every button change and every valid stick change, before translation;
		/// trigger, gyroscope and accelerometer changes do not raise it.
		/// </summary>
		public event EventHandler InputReceived;


		/// <summary>
		/// Equals the AxisType member count, 2, and sizes the axis arrays; PoolAxesState fills them
		/// in AxisType order.
		/// </summary>
		public readonly int NumberOfAxes = Enum.GetNames(typeof(AxisType)).Length;

		/// <summary>
		/// Button indexes from the translator must stay below this, because they index the
		/// 17-element state arrays.
		/// </summary>
		public const int NumberOfButtons = 17;
		public const int NumberOfSticks = 2;
		/// <summary>
		/// When true, ShouldHandleGamepad accepts events whose gamepad index is -1.
		/// </summary>
		public bool HandleUnknownGamepads { get; set; } = true;

		/// <summary>
		/// When true, ShouldHandleGamepad accepts events whose gamepad type is -1.
		/// </summary>
		public bool HandleAnyGamepadTypes { get; set; } = true;


		private float[] previousAxisValues;
		private float[] currentAxisValues;
		/// <summary>
		/// Each poll moves the current array to previous and allocates a new current one, so one
		/// frame's state can be compared with the next.
		/// </summary>
		private bool[] previousButtonStates = new bool[17];
        private bool[] currentButtonStates = new bool[17];

        private Vector2[] previousStickValues = new Vector2[2];
        private Vector2[] currentStickValues = new Vector2[2];
        
        /// <summary>
        /// One notifier per InputSource, filled by the full constructor; listeners attach through
        /// AddListener.
        /// </summary>
        private readonly Dictionary<InputSource, ChangeNotifier> notifiers = new Dictionary<InputSource, ChangeNotifier>();
        /// <summary>
        /// Holds the changes reported this frame, possibly several per source; entries after the
        /// first for a source wait for the next DispatchChanges.
        /// </summary>
        private readonly Queue<GamepadChange> changeQueue = new Queue<GamepadChange>();
        private readonly Queue<GamepadChange> uniqueChangeQueue = new Queue<GamepadChange>();
        private readonly IGamepadMapper translator;
        private readonly GamepadSettings settings;
        /// <summary>
        /// Index i of the stick state arrays maps to stickmap[i], just as the trigger arrays map to
        /// axismap[i].
        /// </summary>
        private readonly Stick[] stickmap = new Stick[] { Stick.Left, Stick.Right, Stick.Digital };
        private readonly AxisType[] axismap = new AxisType[] { AxisType.LeftTrigger, AxisType.RightTrigger };
		/// <summary>
		/// Target of the static native callbacks; each construction overwrites it, so only the
		/// latest Gamepad receives callback events.
		/// </summary>
		private static Gamepad instance;

        /// <summary>
        /// Sizes only the axis arrays; without the full constructor there is no native handle and
        /// no notifiers, so Self throws ObjectDisposedException and AddListener finds no entry.
        /// </summary>
        public Gamepad()
        {
            previousAxisValues = new float[NumberOfAxes];
            currentAxisValues = new float[NumberOfAxes];
        }

        public int GamepadIndex { get; }
        public Gamepad(int gamepadIndex, GamepadSettings settings, IGamepadMapper translator) : this()
        {
            GamepadIndex = gamepadIndex;
            this.translator = translator;
            this.settings = settings;

            // Every source gets a notifier up front, so AddListener and DispatchChanges can index
            // the dictionary without checking.
            foreach (var element in Enum.GetValues(typeof(InputSource)).Cast<InputSource>())
            {
                notifiers.Add(element, new ChangeNotifier());
            }
			// Set before the native object exists, so the static callbacks already resolve to this
			// object.
			instance = this;

			// ConstructNative is virtual and called from the constructor, so an override runs
			// before any derived constructor body.
			ConstructNative(gamepadIndex, OnButtonChangedCallbackDelegate, OnStickChangedCallbackDelegate);
        }
         
        
        /// <summary>
        /// Polling order is sticks, triggers, then buttons; all resulting changes are queued first
        /// and only then delivered, so listeners see one frame's changes together.
        /// </summary>
        public void Dispatch(Time dt)
        {
            this.PoolSticksState();
            this.PoolAxesState();
            this.PoolButtonsState();
            DispatchChanges();
        }
        
        public void DispatchChanges()
        {
            // Deduplicate changes
            int count = this.changeQueue.Count;
            // Moves the first queued change of each source into uniqueChangeQueue and re-queues
            // later ones; counting first keeps re-queued items from being revisited in this pass.
            // Example: [A=1, B=2, A=3] delivers A=1 and B=2 now and leaves A=3 for the next call.
            for (int i = 0; i < count; i++)
            {
                GamepadChange value = this.changeQueue.Dequeue();
                if (this.uniqueChangeQueue.All((x) => x.InputSource != value.InputSource))
                {
                    this.uniqueChangeQueue.Enqueue(value);
                }
                else
                {
                    this.changeQueue.Enqueue(value);
                }
            }

            // Delivery goes through ChangeNotifier, so a value equal to the source's last
            // delivered value is dropped here.
            while (this.uniqueChangeQueue.Count > 0)
            {
                var v = this.uniqueChangeQueue.Dequeue();
                this.notifiers[v.InputSource].NotifyChange(v.Value);
            }
        }
        
        
        /// <summary>
        /// -1 in either field acts as a wildcard when the matching Handle flag is set. Example:
        /// with GamepadIndex 0, args of index -1 and type -1 pass when both flags are true, while
        /// index 1 never passes. Reading GamepadType calls into native code.
        /// </summary>
        protected bool ShouldHandleGamepad(int gamepadIndex, int gamepadType)
        {
            bool indexesMatch = this.GamepadIndex == gamepadIndex || (HandleUnknownGamepads && gamepadIndex == -1);
            bool gamepadTypesMatch = this.GamepadType == gamepadType || (HandleAnyGamepadTypes && gamepadType == -1);
            return indexesMatch && gamepadTypesMatch;
        }

        private void OnButtonChanged(int button, bool value)
        {
            this.InputReceived?.Invoke(this, EventArgs.Empty);
            this.translator.OnButtonChanged(button, value, OnInputSourceChanged);
        }

        private void OnStickChanged(Stick stick, Vector2 value)
        {
            // NaN or infinite readings are dropped before InputReceived fires.
            if (IsVectorInvalid(value))
            {
                return;
            }

            this.InputReceived?.Invoke(this, EventArgs.Empty);
            // Only the left and right sticks are filtered; the digital stick passes its raw value
            // to the translator.
            if (stick == Stick.Left)
            {
                value = this.FilterStick(value, this.settings.LeftStickDeadZone, 
                    this.settings.LeftStickMaxRawValue, this.settings.LeftStickInvertX, 
                    this.settings.LeftStickInvertY, this.settings.LeftStickResponse);
            }
            else if (stick == Stick.Right)
            {
                value = this.FilterStick(value, this.settings.RightStickDeadZone, 
                    this.settings.RightStickMaxRawValue, this.settings.RightStickInvertX, 
                    this.settings.RightStickInvertY, this.settings.RightStickResponse);
            }

            this.translator.OnStickChanged(stick, value, OnInputSourceChanged);
        }

        /// <summary>
        /// Filters each axis separately. The magnitude minus the dead zone is divided by the span
        /// up to maxValue and clamped to [0,1]. The curve then shapes it, and the original sign and
        /// any inversion are applied. Example with 0.3, 0.85 and a linear curve: raw 0.5 gives
        /// 0.2/0.55 ≈ 0.364, raw 0.2 gives 0 and raw -0.9 gives -1.
        /// </summary>
        private Vector2 FilterStick(Vector2 value, float deadZone, float maxValue, 
            bool invertX, bool invertY, Curve responseCurve)
        {
            float xValue = GameMath.Sign(value.X) *
                      responseCurve.Evaluate(GameMath.Clamp01((GameMath.Abs(value.X) - deadZone) / (maxValue - deadZone))) *
                      (invertX ? -1 : 1);

            float yValue = GameMath.Sign(value.Y) *
                      responseCurve.Evaluate(GameMath.Clamp01((GameMath.Abs(value.Y) - deadZone) / (maxValue - deadZone))) *
                      (invertY ? -1 : 1);
            return new Vector2(xValue, yValue);
        }

        private void OnAcceleratorChanged(AccelerometerType accelIndex, Vector3 accel)
        {
            if (IsVectorInvalid(accel))
            {
                return;
            }


            this.translator.OnAccelerationChanged(accelIndex, accel, OnInputSourceChanged);
        }

        private void OnGyroscopeChanged(GyroscopeType gyroIndex, Vector3 orientation)
        {
            if (IsVectorInvalid(orientation))
            {
                return;
            }


            this.translator.OnGyroscopeChanged(gyroIndex, orientation, this.OnInputSourceChanged);
        }

        private void OnAxisChanged(AxisType axis, float value)
        {
            if (float.IsNaN(value) || float.IsInfinity(value))
            {
                return;
            }

            this.translator.OnAxisChanged(axis, value, OnInputSourceChanged);
        }

        private bool IsVectorInvalid(Vector2 value)
        {
            bool containsNaN = float.IsNaN(value.X) || float.IsNaN(value.Y);
            bool containsInfinity = float.IsInfinity(value.X) || float.IsInfinity(value.Y);
            return containsNaN || containsInfinity;
        }

        private bool IsVectorInvalid(Vector3 value)
        {
            bool containsNaN = float.IsNaN(value.X) || float.IsNaN(value.Y) || float.IsNaN(value.Z);
            bool containsInfinity = float.IsInfinity(value.X) || float.IsInfinity(value.Y) || float.IsInfinity(value.Z);
            return containsNaN || containsInfinity;
        }

        /// <summary>
        /// Queues a translated value unless the newest queued entry for that source already holds
        /// it; the loop keeps the last match, so it compares against the newest value. Example:
        /// with A=0.5 queued, reporting A=0.5 adds nothing and A=0.7 adds a second entry.
        /// </summary>
        private void OnInputSourceChanged(InputSource inputSource, float value)
        {
            bool exists = false;
            float lastValue = 0;
            foreach (GamepadChange change in this.changeQueue)
            {
                if (change.InputSource == inputSource)
                {
                    exists = true;
                    lastValue = change.Value;
                }
            }
            if (!exists || lastValue != value)
            {
                this.changeQueue.Enqueue(new GamepadChange(inputSource, value));
            }
        }

        private void AddListener(InputSource input, Action<float> onChanged)
        {
            this.notifiers[input].OnChanged += onChanged;
        }
        
        /// <summary>
        /// Replaces the notifier, which drops every handler for the source and resets its LastValue
        /// to 0.
        /// </summary>
        private void RemoveListener(InputSource input)
        {
            this.notifiers.Remove(input);
            this.notifiers.Add(input, new ChangeNotifier());
        }

        private void RemoveListener(InputSource input, Action<float> onChanged)
        {
            this.notifiers[input].OnChanged -= onChanged;
        }

        private void PoolButtonsState()
        {
            // The old array becomes the previous state, and the fresh one starts all false, so
            // unmapped buttons read as released.
            this.previousButtonStates = this.currentButtonStates;
            this.currentButtonStates = new bool[NumberOfButtons];
            // A translator result of -1 means the source has no button; any other result indexes
            // the 17-slot state arrays.
            for (InputSource i = InputSource.LeftStickButton; i <= InputSource.Home; i++)
            {
                int button = this.translator.InputSourceToButton(i);

                if (button == -1)
                {
                    continue;
                }

                this.currentButtonStates[button] = this.IsButtonDown(button);

                if (this.previousButtonStates[button] != this.currentButtonStates[button])
                {
                    this.OnButtonChanged(button, this.currentButtonStates[button]);
                }
            }
        }

        private void PoolSticksState()
        {
            this.previousStickValues = this.currentStickValues;
            // Only the left and right sticks are read, at indexes 0 and 1 to match stickmap.
            this.currentStickValues = new Vector2[]
            {
                this.GetStickValue(Stick.Left),
                this.GetStickValue(Stick.Right),
            };
            for (int i = 0; i < NumberOfSticks; i++)
            {
                // Exact comparison, so any change in the raw value, even inside the dead zone,
                // reaches OnStickChanged.
                if (this.currentStickValues[i] != this.previousStickValues[i])
                {
                    this.OnStickChanged(this.stickmap[i], this.currentStickValues[i]);
                }
            }
        }

        private void PoolAxesState()
        {
            this.previousAxisValues = this.currentAxisValues;
            // Built in AxisType order so each index matches axismap and NumberOfAxes.
            this.currentAxisValues = new float[]{
                this.GetAxisValue(AxisType.LeftTrigger),
                this.GetAxisValue(AxisType.RightTrigger),
            };
            for (int i = 0; i < this.NumberOfAxes; i++)
            {
                if (this.currentAxisValues[i] != this.previousAxisValues[i])
                {
                    this.OnAxisChanged(this.axismap[i], this.currentAxisValues[i]);
                }
            }
        }

		#region Native Part
		
		/// <summary>
		/// Lets the static method serve as a native callback on ahead-of-time compiled Mono
		/// platforms. Such callbacks must be static, so they reach the object through instance.
		/// </summary>
		[MonoTouch.MonoPInvokeCallback(typeof(OnButtonChangedFunction))]
		static void OnButtonChangedCallback(OnButtonChangedArgs args)
		{
			if (instance.ShouldHandleGamepad(args.gamepadIndex,args.gamepadType))
				instance.OnButtonChanged(args.buttonIndex, args.pressState);
		}

		[MonoTouch.MonoPInvokeCallback(typeof(OnSensorChangedFunction))]
		static void OnSensorChangedCallback(OnSensorChangedArgs args)
		{	
			// The switch runs only for a matching gamepad, and a false result from a translator
			// Sensor* mapping skips the event.
			if (instance.ShouldHandleGamepad(args.gamepadIndex, args.gamepadType))
				switch (args.sensorType)
				{
					case SensorType.SingleAxis:
						if (instance.translator.SensorToAxis(args.sensorIndex, out AxisType axis))
							instance.OnAxisChanged(axis, args.value.X);
						break;
					case SensorType.SensorStick:
						if (instance.translator.SensorToStick(args.sensorIndex, out Stick stick))
							instance.OnStickChanged(stick, args.value.Sizzle.XY);
						break;
					case SensorType.Gyroscope:
						if (instance.translator.SensorToGyroscope(args.sensorIndex, out GyroscopeType gyro))
							instance.OnGyroscopeChanged(gyro, args.value);
						break;
					case SensorType.Accelerometer:
						if (instance.translator.SensorToAccelerometer(args.sensorIndex, out AccelerometerType accel))
							instance.OnAcceleratorChanged(accel,args.value);
						break;
				}
		}
		
        /// <summary>
        /// Static fields keep the delegates referenced, so the function pointers handed to native
        /// code stay valid.
        /// </summary>
        static OnButtonChangedFunction OnButtonChangedCallbackDelegate = OnButtonChangedCallback;
        static OnSensorChangedFunction OnStickChangedCallbackDelegate = OnSensorChangedCallback;
        
		#endregion
		#region MonoProperties
		/// <summary>
		/// Each read is a native call through Self, which throws ObjectDisposedException after
		/// disposal.
		/// </summary>
		public bool IsConnected { get { return Gamepad_GetIsConnected((this as INativeReference).Self); } }
		public int GamepadType { get { return Gamepad_GetGamepadType((this as INativeReference).Self); } }
		#endregion
		#region MonoMethods
		public bool IsButtonDown(int button)
		{
			return Gamepad_IsButtonDown((this as INativeReference).Self, button);
		}
		
		/// <summary>
		/// Passes the address of a stack local for native code to fill; ret starts as default,
		/// which is returned if nothing is written.
		/// </summary>
		public unsafe Vector2 GetStickValue(Stick stick)
		{
			IntPtr self = (this as INativeReference).Self;
			Vector2 ret = default(Vector2);
			IntPtr retPtr = new IntPtr(&ret);
			
			Gamepad_GetStickValue(self, stick, retPtr);
			
			return ret;
		}
		
		public float GetAxisValue(Gamepad.AxisType axis)
		{
			return Gamepad_GetAxisValue((this as INativeReference).Self, axis);
		}
		
		public unsafe Vector3 GetGyroscopeValue(Gamepad.GyroscopeType axis)
		{
			IntPtr self = (this as INativeReference).Self;
			Vector3 ret = default(Vector3);
			IntPtr retPtr = new IntPtr(&ret);
			
			Gamepad_GetGyroscopeValue(self, axis, retPtr);
			
			return ret;
		}
		
		public unsafe Vector3 GetAccelerometerValue(Gamepad.AccelerometerType axis)
		{
			IntPtr self = (this as INativeReference).Self;
			Vector3 ret = default(Vector3);
			IntPtr retPtr = new IntPtr(&ret);
			
			Gamepad_GetAccelerometerValue(self, axis, retPtr);
			
			return ret;
		}
		
		public ushort GetButtonValue(int buttonIndex)
		{
			return Gamepad_GetButtonValue((this as INativeReference).Self, buttonIndex);
		}
		
		/// <summary>
		/// Static and takes no handle, so it is not tied to any particular Gamepad instance.
		/// </summary>
		public static void Vibrate()
		{
			Gamepad_Vibrate();
		}
		
		#endregion
        #region Nested types
        /// <summary>
        /// Binds a chord of one or more sources: the action fires only while every source holds a
        /// non-zero value, and it receives the last source's value.
        /// </summary>
        public class Binding : IInputSourceBinding
        {
            public readonly InputSource[] InputSources;
            private readonly List<BindingRecord> bindingRecords = new List<BindingRecord>();
            /// <summary>
            /// The first source is the primary one, which the int overload of Bind replaces and
            /// Unbind matches on.
            /// </summary>
            public Binding(InputSource inputSource, params InputSource[]inputSources)
            {
                this.InputSources = new InputSource[inputSources.Length + 1];
                this.InputSources[0] = inputSource;
                Array.Copy(inputSources, 0, InputSources,1,inputSources.Length);
            }

            public void Bind(IInputDevice device, Action<float> action)
            {
                Gamepad gamepad = device as Gamepad;
                if (gamepad != null)
                {
                    float[] values = new float[this.InputSources.Length];
                    float lastActionValue = 0;
                    // Example for Binding(LeftBumper, Action1): LeftBumper=1 gives [1,0] and fires
                    // nothing; Action1=1 gives [1,1] and calls action(1); LeftBumper=0 gives [0,1]
                    // and calls action(0) once. lastActionValue suppresses repeats.
                    Action<int,float> combinedAction = (index,val) =>
                    {
                        values[index] = val;
                        if (values.All((x) => x != 0))
                        {
                            float finalValue = values[values.Length - 1];
                            if (finalValue != lastActionValue)
                            {
                                action(finalValue);
                                lastActionValue = finalValue;
                            }
                        }
                        else
                        {
                            if (lastActionValue != 0)
                            {
                                action(0);
                                lastActionValue = 0;
                            }
                        }
                    };
                    BindingRecord rec = new BindingRecord
                    {
                        Gamepad = gamepad,
                        ActionListeners = new Action<float>[this.InputSources.Length],
                        InputSources = this.InputSources
                    };
                    for (int i = 0; i < this.InputSources.Length; i++)
                    {
                        // Copying the loop index gives each closure its own slot instead of the
                        // shared loop variable.
                        var actionIndex = i;
                        rec.ActionListeners[i] = (val) => combinedAction(actionIndex, val);
                        gamepad.AddListener(this.InputSources[i], rec.ActionListeners[i]);
                    }
                    this.bindingRecords.Add(rec);
                }
            }

            public void Bind(IInputDevice device, int input, Action<float> action)
            {
                Gamepad gamepad = device as Gamepad;
                if (gamepad != null)
                {
                    // Cloning keeps the replacement of the first source from altering this
                    // binding's own array.
                    InputSource[] sources = (InputSource[]) this.InputSources.Clone();
                    float[] values = new float[InputSources.Length];
                    sources[0] = (InputSource) input;
                    float lastActionValue = 0;
                    Action<int,float> combinedAction = (index,val) =>
                    {
                        values[index] = val;
                        if (values.All((x) => x != 0))
                        {
                            float finalValue = values[values.Length - 1];
                            if (finalValue != lastActionValue)
                            {
                                action(finalValue);
                                lastActionValue = finalValue;
                            }
                        }
                        else
                        {
                            if (lastActionValue != 0)
                            {
                                action(0);
                                lastActionValue = 0;
                            }
                        }
                    };
                    // Storing Action lets Unbind find this record by its action.
                    var listener = new BindingRecord { Gamepad = gamepad, ActionListeners = new Action<float>[sources.Length], InputSources = sources, Action = action };
                    for (int i = 0; i < sources.Length; i++)
                    {
                        var actionIndex = i;
                        listener.ActionListeners[i] = (val) => combinedAction(actionIndex, val);
                        gamepad.AddListener(sources[i], listener.ActionListeners[i]);
                    }
                    this.bindingRecords.Add(listener);
                }
            }

            public void Unbind(IInputDevice device, int input, Action<float> action)
            {
                Gamepad gamepad = device as Gamepad;
                if (gamepad != null)
                {
                    // -1 means no input, so the call does nothing.
                    if (input == -1)
                    {
                        return;
                    }
                    // Only this action's listeners are removed; other bindings on the source stay.
                    var rec = this.bindingRecords.Find((x) => x.Gamepad == gamepad && x.InputSources[0] == (InputSource) input && x.Action == action);
                    if (rec != null)
                    {
                        for (int i = 0; i < rec.InputSources.Length; i++)
                        {
                            rec.Gamepad.RemoveListener(rec.InputSources[i], rec.ActionListeners[i]);
                            // Calling each removed listener with 0 makes the combined action emit
                            // 0 if it was active, so the bound action is released.
                            rec.ActionListeners[i](0);
                        }
                        this.bindingRecords.Remove(rec);
                    }
                }
            }

            /// <summary>
            /// Removes each record's listeners from its gamepad and sends 0 through each one, so
            /// active actions are released before the records are cleared.
            /// </summary>
            public void UnbindAll()
            {
                foreach (BindingRecord rec in this.bindingRecords)
                {
                    for (int i = 0; i < InputSources.Length; i++)
                    {
                        rec.Gamepad.RemoveListener(rec.InputSources[i], rec.ActionListeners[i]);
                        rec.ActionListeners[i](0);
                    }
                }

                this.bindingRecords.Clear();
            }

            /// <summary>
            /// ActionListeners[i] is the delegate added for InputSources[i]; that exact delegate is
            /// needed to remove it later.
            /// </summary>
            private class BindingRecord
            {
                public Action<float>[] ActionListeners;
                public InputSource[] InputSources;
                public Action<float> Action;
                public Gamepad Gamepad;
            }
        }
        #endregion
		#region Constructors
		/// <summary>
		/// When false, CloseHandle leaves the native object in place.
		/// </summary>
		private bool autoDestroy = true;
		#endregion
		#region NativeProperties
		[Ixtarex.Templates.TemplateIgnoreAttribute(true)]
		System.IntPtr self;
		[Ixtarex.Templates.TemplateIgnoreAttribute(true)]
		System.IntPtr INativeReference.Self
		{
			// A zero handle, before InitSelf or after CloseHandle, throws instead of reaching
			// native code.
			get { if (self == System.IntPtr.Zero) { throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed."); } return self; }
		}
		#endregion
		#region NativeHelpers
		protected event Action Disposing;
		
		/// <summary>
		/// With autoDestroy false the finalizer is suppressed, so no warning is printed for an
		/// undisposed object.
		/// </summary>
		protected void InitSelf(IntPtr _self, bool autoDestroy = true)
		{
			self = _self;
			this.autoDestroy = autoDestroy;
			if (!autoDestroy)
				GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Zeroing self after destruction makes later native calls throw through Self instead of
		/// using a released pointer.
		/// </summary>
		void CloseHandle()
		{
			if (self != IntPtr.Zero && autoDestroy)
			{
				Gamepad_Destruct(self);
				self = IntPtr.Zero;
			}
		}
		
		bool disposed = false;
		void IDisposable.Dispose()
		{
			Dispose2(true);
			GC.SuppressFinalize(this);
		}
		
		public void Dispose()
		{
			(this as IDisposable).Dispose();
		}
		
		/// <summary>
		/// The disposed flag makes repeated calls no-ops; Disposing fires only on explicit
		/// disposal, while CloseHandle runs in either case.
		/// </summary>
		protected virtual void Dispose2(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					Disposing?.Invoke();
				}

				CloseHandle();
				disposed = true;
			}
		}
		
		/// <summary>
		/// Only prints a warning; the native object is released through Dispose.
		/// </summary>
		~Gamepad()
		{
			Console.WriteLine("WARNING: Object of type Gamepad was not disposed");
		}
		#endregion
		#region Partial methods
		/// <summary>
		/// An override must call InitSelf with a valid handle, or every later native call throws
		/// through Self.
		/// </summary>
		protected virtual void ConstructNative(int gamepadIndex, OnButtonChangedFunction buttonChangedCallback, OnSensorChangedFunction stickChangedCallback)
        {
            InitSelf(Gamepad_Construct(gamepadIndex, buttonChangedCallback, stickChangedCallback), true);
        }
		#endregion
    }
}
