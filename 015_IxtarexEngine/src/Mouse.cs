/*
 * Turns native mouse callbacks into per-source float values and passes them to listeners, and lets
 * bindings combine several sources into one action value. The native side calls static callbacks,
 * which forward to the most recently constructed instance; button changes are queued, the cursor
 * position is stored and wheel steps are summed. Each call to Dispatch then turns the position
 * change into smoothed, accelerated velocities split into four non-negative axis sources, reports
 * the wheel total, and flushes the queued button changes. Every source has one notifier, which
 * reports a value only when it differs from the previous one, and Binding attaches its listeners
 * to these notifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ixtarex.Engine.Input;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    /// <summary>
    /// A mouse device for user input.
    /// </summary>
    public class Mouse : IInputDevice, IDisposable, INativeReference
    {
        /// <summary>
        /// A combination of mouse button presses and axis values that statisfies a mouse input binding.
        /// </summary>
        public class Binding : IInputSourceBinding
        {
            /// <summary>
            /// Sources of the chord in order; the value of the last one is what the bound action
            /// receives once all of them are non-zero.
            /// </summary>
            public readonly InputSource[] InputSources;
            
            /// <summary>
            /// Create a mouse input binding.
            /// </summary>
            /// <param name="inputSource">An input source.</param>
            /// <param name="inputSources">Other input sources to compose the binding with. Any number of sources can be provided.</param>
            public Binding(InputSource inputSource, params InputSource[] inputSources)
            {
                // Puts the required first source ahead of the extra ones, so Binding(LeftButton,
                // PositiveX) gives [LeftButton, PositiveX] and a binding always has at least one
                // source.
                InputSources = new InputSource[inputSources.Length + 1];
                InputSources[0] = inputSource;
                Array.Copy(inputSources, 0, InputSources, 1, inputSources.Length);
            }

            /// <inheritdoc/>
            public void Bind(IInputDevice device, Action<float> action)
            {
                // Devices other than a Mouse are ignored without error, so a binding can be
                // offered to every device.
                var mouse = device as Mouse;
                if (mouse != null)
                {
                    // Setup an array to store the value of all input sources in the binding
                    var values = new float[InputSources.Length];
                    // Shared by the closure across calls, so the action is invoked only when the
                    // forwarded value actually changes.
                    float lastActionValue = 0;
                    // Example for [RightButton, PositiveX]: right down gives values [1, 0], not
                    // satisfied; PositiveX 3.5 gives [1, 3.5], so 3.5 is sent; PositiveX back to 0
                    // sends 0 once. A negative value such as a wheel amount counts as pressed,
                    // since only exact zero fails the test.
                    var combinedAction = new Action<int,float>((index, val) =>
                    {
                        // Update values array and check if the binding is satisfied
                        if (index < 0 || index >= values.Length)
                            return;
                        values[index] = val;
                        bool allPressed = true;
                        foreach (float x in values)
                            if (x == 0)
                                allPressed = false;
                        if (allPressed)
                        {
                            // Submit only the last state
                            float actionValue = values[values.Length-1];
                            if (actionValue != lastActionValue)
                            {
                                action(actionValue);
                                lastActionValue = actionValue;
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
                    });

                    // This record has no Action set, so Unbind, which matches on Action, only
                    // finds records made by the Bind overload that takes an input.
                    var record = new BindingRecord();
                    record.ActionListeners = new Action<float>[InputSources.Length];
                    record.Mouse = mouse;
                    record.InputSources = InputSources;
                    for (int i = 0; i < InputSources.Length; i++)
                    {
                        int actionIndex = i;
                        // Each listener captures its own index copy, so source i always writes
                        // values[i]; capturing the loop variable directly would give every
                        // listener the final index.
                        record.ActionListeners[i] = deviceVal =>
                        {
                            combinedAction(actionIndex, deviceVal);
                        };
                        mouse.AddListener(InputSources[i], record.ActionListeners[i]);
                    }
                    // The record keeps the exact delegate instances, which RemoveListener needs to
                    // detach them later.
                    bindingRecords.Add(record);
                }
            }
            
            /// <inheritdoc/>
            public void Unbind(IInputDevice device, int input, Action<float> action)
            {
                var mouse = device as Mouse;
                if (mouse != null)
                {
                    // Minus one is rejected here rather than being cast to an InputSource.
                    if (input == -1)
                        return; // Not supported
                    // Only the given action's listeners are detached; other listeners on the
                    // source, including those from other bindings, stay attached.
                    var record = bindingRecords.Find(x => x.Mouse == mouse && x.InputSources[0] == (InputSource)input && x.Action == action);
                    // Nothing happens when no binding with this device, first source and action
                    // exists.
                    if (record == null)
                        return;
                    for (int i = 0; i < record.InputSources.Length; i++)
                    {
                        // The listener is detached first and then called directly with 0, so the
                        // closure clears its slot and, if the action was active, sends it a final
                        // 0.
                        mouse.RemoveListener(record.InputSources[i], record.ActionListeners[i]);
                        record.ActionListeners[i](0);
                    }
                    bindingRecords.Remove(record);
                }
            }

            /// <inheritdoc/>
            public void Bind(IInputDevice device, int input, Action<float> action)
            {
                var mouse = device as Mouse;
                if (mouse != null)
                {
                    // Setup an array to store the value of all input sources in the binding
                    var values = new float[InputSources.Length];
                    // This chord has the given source in place of the binding's first one; the
                    // binding's own sources stay unchanged.
                    var sources = (InputSource[])InputSources.Clone();
                    // Only the first source is replaced, so the given input becomes the chord's
                    // leading source while the remaining sources stay those of the binding.
                    sources[0] = (InputSource)input;
                    float lastActionValue = 0;
                    var combinedAction = new Action<int, float>((index, val) =>
                    {
                        // Update values array and check if the binding is satisfied
                        if (index < 0 || index >= values.Length)
                            return;
                        values[index] = val;
                        bool allPressed = true;
                        foreach (float x in values)
                            if (x == 0)
                                allPressed = false;
                        if (allPressed)
                        {
                            // Submit only the last state
                            float actionValue = values[values.Length - 1];
                            if (actionValue != lastActionValue)
                            {
                                action(actionValue);
                                lastActionValue = actionValue;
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
                    });

                    var record = new BindingRecord();
                    record.ActionListeners = new Action<float>[sources.Length];
                    record.Mouse = mouse;
                    record.InputSources = sources;
                    // Stored so Unbind can find this exact binding by device, first source and
                    // action.
                    record.Action = action;
                    for (int i = 0; i < sources.Length; i++)
                    {
                        int actionIndex = i;
                        record.ActionListeners[i] = deviceVal =>
                        {
                            combinedAction(actionIndex, deviceVal);
                        };
                        mouse.AddListener(sources[i], record.ActionListeners[i]);
                    }
                    bindingRecords.Add(record);
                }
            }

            /// <inheritdoc/>
            public void UnbindAll()
            {
                // Same release as Unbind, applied to every record of this binding on every mouse
                // it was bound to.
                foreach (var record in bindingRecords)
                {
                    for (int i = 0; i < record.InputSources.Length; i++)
                    {
                        record.Mouse.RemoveListener(record.InputSources[i], record.ActionListeners[i]);
                        record.ActionListeners[i](0);
                    }
                }
                // Cleared after the loop, since removing records while enumerating the list would
                // throw.
                bindingRecords.Clear();
            }

            /// <summary>
            /// One successful Bind call; ActionListeners[i] listens to InputSources[i].
            /// </summary>
            private class BindingRecord
            {
                public Action<float>[] ActionListeners;
                public InputSource[] InputSources;
                public Action<float> Action;
                public Mouse Mouse;
            }

            /// <summary>
            /// Kept per Binding instance, so UnbindAll only touches bindings made through this
            /// object.
            /// </summary>
            private readonly List<BindingRecord> bindingRecords = new List<BindingRecord>();
        }

        /// <summary>
        /// The button to query for.
        /// </summary>
        public enum Button
        {
            /// <summary>
            /// These values equal the first three InputSource values, but ButtonToMouseInput maps
            /// them explicitly.
            /// </summary>
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        /// <summary>
        /// An input source.
        /// </summary>
        public enum InputSource
        {
            /// <summary>
            /// Button sources carry 0 or 1; axis and directional wheel sources carry non-negative
            /// magnitudes; Wheel carries the signed total.
            /// </summary>
            LeftButton = 0,
            RightButton = 1,
            MiddleButton = 2,
            /// <summary>
            /// The four axis sources receive the smoothed cursor velocity split by sign, filled by
            /// UpdateAxis.
            /// </summary>
            NegativeX = 3,
            PositiveX = 4,
            NegativeY = 5,
            PositiveY = 6,
            /// <summary>
            /// Wheel, WheelPositive and WheelNegative are filled together by UpdateWheel each
            /// dispatch.
            /// </summary>
            Wheel = 7,
            WheelPositive = 8,
            WheelNegative = 9,
        }

        /// <summary>
        /// Native callback for button state changes.
        /// </summary>
        public delegate void OnButtonChangedFunction(Button button, [MarshalAs(UnmanagedType.U1)] bool isDown);

        /// <summary>
        /// Native callback for cursor position changes.
        /// </summary>
        public delegate void OnPositionChangedFunction(float x, float y);

        /// <summary>
        /// Native callback for wheel changes.
        /// </summary>
        public delegate void OnWheelChangedFunction(float scrollAmount);

        /// <summary>
        /// Check if the mouse is connected.
        /// </summary>
        /// <returns>True if mouse is conncted.</returns>
        public bool IsConnected
        {
            get
            {
                // Every native query goes through Self, so after Dispose these members throw
                // ObjectDisposedException.
                return Mouse_GetIsConnected(((INativeReference)this).Self);
            }
        }

        /// <summary>
        /// Unity InputSystem like function that gets the current mouse button click state.
        /// </summary>
        /// <param name="btn">Mouse Button</param>
        /// <returns>True if Button was pressed</returns>
        public bool IsDown(Button btn)
        {
            return Mouse_IsDown(((INativeReference)this).Self, btn);
        }

        /// <summary>
        /// Unity InputSystem like function that gets the current failed mouse button down clicks.
        /// </summary>
        /// <param name="btn">Mouse Button</param>
        /// <returns>count of down clicks that failed to register.</returns>
        public int GetDownCount(Button btn)
        {
            return Mouse_GetDownCount(((INativeReference)this).Self, btn);
        }

        /// <summary>
        /// Unity InputSystem like function that gets the current mouse button up state.
        /// </summary>
        /// <param name="btn">Mouse Button</param>
        /// <returns>True if button was released</returns>
        public bool IsUp(Button btn)
        {
            return Mouse_IsUp(((INativeReference)this).Self, btn);
        }

        /// <summary>
        /// Unity InputSystem like function that gets the current failed mouse button up clicks.
        /// </summary>
        /// <param name="btn">Mouse Button</param>
        /// <returns>count of up clicks that failed to register.</returns>
        public int GetUpCount(Button btn)
        {
            return Mouse_GetUpCount(((INativeReference)this).Self, btn);
        }

        /// <summary>
        /// Gets the current mouse position of a mouse device.
        /// </summary>
        /// <returns>a Vector2 containing position values</returns>
        public unsafe Vector2 Position
        {
            get
            {
                Vector2 out_ = default(Vector2);
                // The native call writes the position into the local struct through its address,
                // so Vector2 must match the native layout.
                Mouse_GetPosition(((INativeReference)this).Self, (IntPtr)(&out_));
                return out_;
            }
        }

        /// <summary>
        /// Gets the current mouse wheel amount of a mouse device.
        /// </summary>
        /// <returns> mouse wheel current position</returns>
        public float Wheel
        {
            get
            {
                // Read from the native object, unlike the private wheel field, which sums callback
                // amounts between dispatches.
                return Mouse_GetWheel(((INativeReference)this).Self);
            }
        }


        /// <summary>
        /// Raised at the start of every native button, position and wheel callback, before the
        /// change is stored.
        /// </summary>
        public event EventHandler InputReceived;

        /// <summary>
        /// Fires when the mouse is being disposed.
        /// </summary>
        protected event Action Disposing;

        /// <summary>
        /// Construct a mouse.
        /// </summary>
        /// <param name="settings">Mouse settings.</param>
        public Mouse(MouseSettings settings)
        {
            // Every InputSource gets a notifier up front, so AddListener and the dispatch code can
            // index the dictionary without a missing key.
            foreach (InputSource inputSource in Enum.GetValues(typeof(InputSource)).Cast<InputSource>())
                notifiers.Add(inputSource, new MouseChangeNotifier());
            this.settings = settings;
            // Static callbacks route to this field, so creating a second Mouse moves all native
            // callbacks to the newer instance.
            instance = this;
            ConstructNative(OnButtonStateChangedCallbackDelegate, OnPositionStateChangedCallbackDelegate, OnWheelStateChangedCallbackDelegate);
        }

        /// <summary>
        /// Only prints a warning; the native object is released through Dispose, not here.
        /// </summary>
        ~Mouse()
        {
            Console.WriteLine("WARNING: Object of type Mouse was not disposed");
        }

        /// <summary>
        /// Update the mouse.
        /// </summary>
        /// <param name="dt">Delta time.</param>
        public void Dispatch(Time dt)
        {
            // Axis and wheel values are notified before queued button changes in each dispatch.
            UpdateAxis(dt);
            UpdateWheel(dt);
            DispatchChanges();
        }

        /// <summary>
        /// Dispatch input changes.
        /// </summary>
        public void DispatchChanges()
        {
            // The count is taken first so items put back during the loop are not examined again in
            // this call.
            int nbMouseChanges = mouseChangeQueue.Count;
            
            // Dispatch unique values only
            for (int i = 0; i < nbMouseChanges; i++)
            {
                var item = mouseChangeQueue.Dequeue();
                // Example: queue [Left 1, Right 1, Left 0] sends Left 1 and Right 1 now and keeps
                // Left 0 for the next dispatch, so a press and release in one frame are both seen.
                bool isUnique = uniqueChangeQueue.All(x => x.Input != item.Input);
                if (isUnique)
                    uniqueChangeQueue.Enqueue(item);
                else
                    mouseChangeQueue.Enqueue(item);
            }
            while (uniqueChangeQueue.Count > 0)
            {
                var item = uniqueChangeQueue.Dequeue();
                // The notifier still drops a value equal to the last one it reported.
                notifiers[item.Input].NotifyChange(item.Value);
            }
        }

        /// <summary>
        /// Release the native mouse.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        void IDisposable.Dispose()
        {
            // Dispose2 runs before finalization is suppressed, so after an explicit Dispose the
            // finalizer warning never prints.
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose2(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing.
            if (!disposed)
            {
                // Disposing listeners are raised only on an explicit Dispose, but the native
                // handle is closed either way.
                if (disposing)
                    Disposing?.Invoke();
                CloseHandle();
                disposed = true;
            }
        }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                if (self == IntPtr.Zero)
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            // With autoDestroy false the native object belongs elsewhere, so CloseHandle leaves it
            // alone and finalization is turned off.
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        protected virtual void ConstructNative(OnButtonChangedFunction buttonChangedCallback, OnPositionChangedFunction positionChangedCallback, OnWheelChangedFunction wheelChangedCallback)
        {
            // The static delegate fields are passed here, so they stay reachable as long as the
            // native side can call them.
            InitSelf(Mouse_Construct(buttonChangedCallback, positionChangedCallback, wheelChangedCallback), true);
        }

        private void CloseHandle()
        {
            // Zeroing self afterwards prevents a second destruct and makes Self throw.
            if (self != IntPtr.Zero && autoDestroy)
            {
                Mouse_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Marks the static method as a callback invoked from native code.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(OnButtonChangedFunction))]
        private static void OnButtonChangedCallback(Button button, bool isDown)
        {
            instance.OnButtonChanged(button, isDown);
        }

        private void OnButtonChanged(Button button, bool isDown)
        {
            InputReceived?.Invoke(this, EventArgs.Empty);
            InputSource inputSource = ButtonToMouseInput(button);
            // Buttons are reported as 1 when down and 0 when up.
            float value = isDown ? 1f : 0f;
            bool foundItem = false;
            float lastValue = 0;
            // Scans the whole queue, so lastValue ends up as the most recent pending value for
            // this source.
            foreach (var x in mouseChangeQueue)
            {
                if (x.Input != inputSource)
                    continue;
                foundItem = true;
                lastValue = x.Value;
            }
            // Example: with Left 1 already pending, another down report is skipped, but an up
            // report is queued behind it.
            if (!foundItem || lastValue != value)
                mouseChangeQueue.Enqueue(new MouseChange(inputSource, value));        
        }
        
        [MonoTouch.MonoPInvokeCallback(typeof(OnPositionChangedFunction))]
        private static void OnPositionChangedCallback(float x, float y)
        {
            instance.OnPositionChanged(new Vector2(x, y));
        }

        private void OnPositionChanged(Vector2 position)
        {
            InputReceived?.Invoke(this, EventArgs.Empty);
            // Only the latest position is kept; UpdateAxis measures motion against the position
            // seen at the previous dispatch.
            currentPosition = position;
        }
        
        [MonoTouch.MonoPInvokeCallback(typeof(OnWheelChangedFunction))]
        private static void OnWheelChangedCallback(float scrollAmount)
        {
            instance.OnWheelChanged(scrollAmount);
        }

        private void OnWheelChanged(float scrollAmount)
        {
            InputReceived?.Invoke(this, EventArgs.Empty);
            // Wheel steps add up between dispatches, so two steps of 1 become 2.
            wheel += scrollAmount;
        }

        private void UpdateAxis(Time dt)
        {
            // Compute mouse motion per frame/delta time
            Vector2 delta = dt != Time.Zero ? (currentPosition - lastPosition) / dt.Seconds * settings.Sensitivity : Vector2.Zero;
            delta.Y = -delta.Y; // Invert Y axis to match what is shown on screen
            if (settings.InvertX)
                delta.X = -delta.X;
            if (settings.InvertY)
                delta.Y = -delta.Y;

            // Apply mouse acceleration
            float rawAmount = delta.Length;
            // Ratio of curve output to raw speed, guarded against dividing by a near-zero length.
            float accelAmount = rawAmount > 1e-6f ? settings.AccelerationCurve.Evaluate(rawAmount) / rawAmount : 0;
            // With AccelerationAmount 0 the factor is 1; with 1 and raw speed 0.5 on the default
            // curve through (0.5, 0.19) it is 0.38. Clamping keeps the factor within 0 to 1, so
            // acceleration never amplifies motion.
            float accelFactor = GameMath.Clamp01(1 - settings.AccelerationAmount + settings.AccelerationAmount * accelAmount);
            delta *= accelFactor;

            // Add remainder from previous frame
            float positionDelta = dt.Seconds;
            // Converts velocity back to this frame's motion and adds what earlier frames did not
            // emit.
            Vector2 smoothedAmount = delta * positionDelta + movementRemainder;

            // Apply smoothing while preserving the same amount of motion applied
            Vector2 newSmoothedVelocity = dt != Time.Zero ? GameMath.SmoothDamp(Vector2.Zero, smoothedAmount, ref smoothingVelocity, settings.SmoothingTime, dt, 1000f) / positionDelta : Vector2.Zero;
            // Whatever smoothing holds back goes into movementRemainder and is added next frame,
            // so the total emitted motion follows the input.
            Vector2 newSmoothedAmount = newSmoothedVelocity * positionDelta;
            movementRemainder = smoothedAmount - newSmoothedAmount;

            // Submit mouse input
            if (!newSmoothedVelocity.IsZero || !lastSmoothedVelocity.IsZero)
            {
                // Example: X velocity -3 sends NegativeX 3 and PositiveX 0.
                notifiers[InputSource.NegativeX].NotifyChange(GameMath.Max(-newSmoothedVelocity.X, 0));
                notifiers[InputSource.PositiveX].NotifyChange(GameMath.Max(newSmoothedVelocity.X, 0));
                notifiers[InputSource.NegativeY].NotifyChange(GameMath.Max(-newSmoothedVelocity.Y, 0));
                notifiers[InputSource.PositiveY].NotifyChange(GameMath.Max(newSmoothedVelocity.Y, 0));
            }
            lastSmoothedVelocity = newSmoothedVelocity;

            // Updated every dispatch, so the next frame's delta only covers motion since now.
            lastPosition = currentPosition;
        }

        private void UpdateWheel(Time dt)
        {
            notifiers[InputSource.Wheel].NotifyChange(wheel);
            // Example: wheel total -2 sends Wheel -2, WheelNegative 2 and WheelPositive 0.
            notifiers[InputSource.WheelNegative].NotifyChange(GameMath.Max(-wheel, 0));
            notifiers[InputSource.WheelPositive].NotifyChange(GameMath.Max(wheel, 0));

            // Clearing it means the next dispatch sends 0, which notifiers report as a change
            // after any scroll.
            wheel = 0;          //Reset wheel value
        }

        private void AddListener(InputSource input, Action<float> onChanged)
        {
            // Throws KeyNotFoundException for a source without a notifier; the constructor adds
            // one for every enum value.
            notifiers[input].OnChanged += onChanged;
        }

        private void RemoveListener(InputSource input)
        {
            if(!notifiers.Keys.Contains(input))
                return;
            // Replacing the notifier drops every listener on this source, including those of other
            // bindings, and resets its last value to 0.
            notifiers.Remove(input);
            notifiers.Add(input, new MouseChangeNotifier());
        }

        private void RemoveListener(InputSource input, Action<float> onChanged)
        {
            // Needs the same delegate instance that was added, which is why BindingRecord keeps
            // them.
            notifiers[input].OnChanged -= onChanged;
        }

        private void UpdateListener(InputSource input, Action<float> onChanged)
        {
            // Removing first is required, since NewListener uses Dictionary.Add, which throws when
            // the key already exists.
            CleanListener(input);
            NewListener(input);
            AddListener(input, onChanged);
        }

        private void NewListener(InputSource input)
        {
            notifiers.Add(input, new MouseChangeNotifier());
        }

        private void CleanListener(InputSource input)
        {
            if (!notifiers.Keys.Contains(input))
                return;
            notifiers.Remove(input);
        }

        private InputSource ButtonToMouseInput(Button button)
        {
            // Any value other than Left or Right maps to MiddleButton.
            if (button == Button.Left)
                return InputSource.LeftButton;
            else if (button == Button.Right)
                return InputSource.RightButton;
            else
                return InputSource.MiddleButton;
        }

        /// <summary>
        /// One queued button change awaiting DispatchChanges.
        /// </summary>
        private struct MouseChange
        {
            public readonly InputSource Input;
            public readonly float Value;

            public MouseChange(InputSource input, float value)
            {
                Input = input;
                Value = value;
            }
        }

        /// <summary>
        /// One per source; LastValue starts at 0, so an initial 0 is never reported.
        /// </summary>
        private class MouseChangeNotifier
        {
            public event Action<float> OnChanged;
            public float LastValue { get; private set; }
            public void NotifyChange(float newValue)
            {
                // Listeners run before LastValue is updated, so during the callback LastValue
                // still holds the previous value.
                if (newValue != LastValue)
                {
                    OnChanged?.Invoke(newValue);
                    LastValue = newValue;
                }
            }
        }

        [DllImport("nativeengine", EntryPoint = "Mouse_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Mouse_Destruct(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "Mouse_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Mouse_Construct(OnButtonChangedFunction buttonChangedCallback, OnPositionChangedFunction positionChangedCallback, OnWheelChangedFunction wheelChangedCallback);

        [DllImport("nativeengine", EntryPoint = "Mouse_GetIsConnected", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Mouse_GetIsConnected(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "Mouse_GetPosition", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Mouse_GetPosition(IntPtr self, IntPtr ret);

        [DllImport("nativeengine", EntryPoint = "Mouse_GetDownCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Mouse_GetDownCount(IntPtr self, Button btn);

        [DllImport("nativeengine", EntryPoint = "Mouse_GetUpCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Mouse_GetUpCount(IntPtr self, Button btn);

        [DllImport("nativeengine", EntryPoint = "Mouse_GetWheel", CallingConvention = CallingConvention.Cdecl)]
        private static extern float Mouse_GetWheel(IntPtr self);

        [DllImport("nativeengine", EntryPoint = "Mouse_IsDown", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Mouse_IsDown(IntPtr self, Button btn);

        [DllImport("nativeengine", EntryPoint = "Mouse_IsUp", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Mouse_IsUp(IntPtr self, Button btn);

        /// <summary>
        /// Created once and kept in static fields, so all instances hand the same delegates to
        /// native code.
        /// </summary>
        private static OnButtonChangedFunction OnButtonStateChangedCallbackDelegate = new OnButtonChangedFunction(OnButtonChangedCallback);
        private static OnPositionChangedFunction OnPositionStateChangedCallbackDelegate = new OnPositionChangedFunction(OnPositionChangedCallback);
        private static OnWheelChangedFunction OnWheelStateChangedCallbackDelegate = new OnWheelChangedFunction(OnWheelChangedCallback);

        /// <summary>
        /// Target of the static callbacks; set by each constructor.
        /// </summary>
        private static Mouse instance;
        private readonly Dictionary<InputSource, MouseChangeNotifier> notifiers = new Dictionary<InputSource, MouseChangeNotifier>();
        /// <summary>
        /// Button changes from callbacks waiting for DispatchChanges, possibly several per source.
        /// </summary>
        private readonly Queue<MouseChange> mouseChangeQueue = new Queue<MouseChange>();
        /// <summary>
        /// Working queue used only inside DispatchChanges, empty between calls.
        /// </summary>
        private readonly Queue<MouseChange> uniqueChangeQueue = new Queue<MouseChange>();
        private Vector2 currentPosition;
        private Vector2 lastPosition;
        private Vector2 lastSmoothedVelocity;
        private Vector2 smoothingVelocity;
        /// <summary>
        /// Motion held back by smoothing, carried into the next frame.
        /// </summary>
        private Vector2 movementRemainder;
        /// <summary>
        /// Sum of wheel callback amounts since the last UpdateWheel.
        /// </summary>
        private float wheel;
        /// <summary>
        /// Read on every UpdateAxis, so changes to the settings object apply on the next dispatch.
        /// </summary>
        private readonly MouseSettings settings;
        [TemplateIgnore(true)]
        private IntPtr self;
        private bool disposed;
        private bool autoDestroy = true;
    }
}
