/*
 * Tracks which keyboard keys are held, fed by a native keyboard object that reports each press and
 * release through a static callback. Construction stores the instance in a static field before
 * creating the native object, and the callback forwards every report to that instance, where
 * OnKeyChanged queues it without repeated states. Dispatch, called once per update, applies at
 * most one queued change per key, updates the down flags and raises the per-key notifiers and
 * KeyChangedEvent. Binding subscribes to those notifiers to turn several keys into one chord
 * value, and Dispose releases the native object.
 */
using Ixtarex.Engine.Input;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MonoTouch;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
    public class Keyboard : IInputDevice, IDisposable, INativeReference
    {
        /// <summary>
        /// One flag per Key member, indexed by the enum's integer value; it is sized from the enum
        /// in the constructor, so its length always matches the member count.
        /// </summary>
        private readonly bool[] keyIsDown;

        /// <summary>
        /// Raised from Dispatch for every applied queue entry, including entries whose state equals
        /// the flag already stored, so a key can be reported down twice in a row.
        /// </summary>
        public event Action<Key, bool> KeyChangedEvent;

        /// <summary>
        /// Filled with one notifier for every Key in the constructor, so lookups by key never miss;
        /// RemoveListener(Key) replaces an entry instead of leaving it deleted for that reason.
        /// </summary>
        private readonly Dictionary<Key, KeyChangeNotifier> notifiers = new Dictionary<Key, KeyChangeNotifier>();
        /// <summary>
        /// Raw changes waiting for Dispatch, in arrival order; changes that Dispatch cannot apply
        /// in the current pass are put back here.
        /// </summary>
        private readonly Queue<KeyChange> keyChangeQueue = new Queue<KeyChange>();
        /// <summary>
        /// Holds the first pending change of each key during Dispatch and is empty between Dispatch
        /// calls.
        /// </summary>
        private readonly Queue<KeyChange> uniqueChangeQueue = new Queue<KeyChange>();

        /// <summary>
        /// Overwritten by every construction, so only the most recently constructed Keyboard
        /// receives native reports.
        /// </summary>
        private static Keyboard instance;

        public Keyboard()
        {
            // Key members take the default numbering from 0 upward without gaps, so the array
            // length is one past the largest index.
            var keys = Enum.GetValues(typeof(Key));
            keyIsDown = new bool[keys.Length];
            foreach (Key key in keys.Cast<Key>())
                notifiers.Add(key, new KeyChangeNotifier());

            // Set before ConstructNative so that a report arriving while the native object is
            // being created already reaches this instance.
            instance = this;

            // Passes the static delegate rather than a new one, so the function pointer given to
            // native code stays reachable.
            ConstructNative(OnKeyStateChangedCallbackDelegate);
        }

        /// <summary>
        /// Raised from OnKeyChanged for every native report before any filtering, so it also fires
        /// for reports dropped as repeats.
        /// </summary>
        public event EventHandler InputReceived;
        /// <summary>
        /// When false, CloseHandle leaves the native object alone; set through InitSelf.
        /// </summary>
        bool autoDestroy = true;

        /// <summary>
        /// Works in two passes so that a key pressed and released within one update is applied as
        /// down in this call and up in the next, instead of the second change hiding the first.
        /// </summary>
        public void Dispatch(Time dt)
        {
            // The count is read first because deferred entries go back onto the same queue;
            // looping while it is non-empty would never end. Example: [A down, A up, B down]
            // applies A down and B down now and leaves [A up] for the next call.
            int itemCount = keyChangeQueue.Count;
            for (int i = 0; i < itemCount; i++)
            {
                KeyChange change = keyChangeQueue.Dequeue();
                // All on an empty queue returns true, so the first change of each key always moves
                // across.
                if (uniqueChangeQueue.All(x => x.Key != change.Key))
                    uniqueChangeQueue.Enqueue(change);
                else
                    keyChangeQueue.Enqueue(change);
            }

            while (uniqueChangeQueue.Count > 0)
            {
                KeyChange entry = uniqueChangeQueue.Dequeue();
                // Notifiers fire only when the stored flag really changes, sending 1 for down and
                // 0 for up; these are the values Binding listeners receive.
                if (keyIsDown[(int)entry.Key] != entry.IsDown)
                {
                    keyIsDown[(int)entry.Key] = entry.IsDown;
                    notifiers[entry.Key].NotifyChange(entry.IsDown ? 1.0f : 0f);
                }
                // Raised even when the flag was already in this state.
                KeyChangedEvent?.Invoke(entry.Key, entry.IsDown);
            }
        }

        /// <summary>
        /// Indexes by the enum's integer value; a Key cast from an integer outside the defined
        /// members throws IndexOutOfRangeException.
        /// </summary>
        public bool IsKeyDown(Key key) => keyIsDown[(int)key];

        /// <summary>
        /// keyIsDown and the integer casts in Binding depend on these members keeping their default
        /// numbering; the native callback also delivers keys as this enum, so reordering members
        /// changes which key a native report means.
        /// </summary>
        public enum Key
        {
            Number0,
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
            Plus,
            Minus,
            Period,
            Slash,
            Hash,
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
        /// One pending report: which key and whether it went down.
        /// </summary>
        private struct KeyChange
        {
            public readonly Key Key;

            public readonly bool IsDown;

            public KeyChange(Key key, bool isDown)
            {
                Key = key;
                IsDown = isDown;
            }
        }

        /// <summary>
        /// Holds the listeners for one key; with no subscribers NotifyChange does nothing.
        /// </summary>
        private class KeyChangeNotifier
        {
            public event Action<float> OnChanged;
            public void NotifyChange(float newValue) => OnChanged?.Invoke(newValue);
        }

        /// <summary>
        /// Scans the whole pending queue and keeps the state of the last entry for this key, then
        /// enqueues only if there is none or it differs, so repeated reports of one state collapse.
        /// Example: pending [A down, B down, A up]; a new A up is dropped, a new A down is queued.
        /// </summary>
        private void OnKeyChanged(Key key, bool isDown)
        {
            InputReceived?.Invoke(this, EventArgs.Empty);
            bool found = false;
            bool previousState = false;
            foreach (var change in keyChangeQueue)
            {
                if (change.Key == key)
                {
                    found = true;
                    previousState = change.IsDown;
                }
            }
            if (!found || previousState != isDown)
            {
                keyChangeQueue.Enqueue(new KeyChange(key, isDown));
            }
        }

        /// <summary>
        /// Listeners receive 1 or 0 from Dispatch whenever the key's stored state changes.
        /// </summary>
        private void AddListener(Key key, Action<float> onChanged)
        {
            notifiers[key].OnChanged += onChanged;
        }

        /// <summary>
        /// Drops every listener on the key at once by swapping in a fresh notifier, keeping one
        /// dictionary entry per key.
        /// </summary>
        private void RemoveListener(Key key)
        {
            notifiers.Remove(key);
            notifiers.Add(key, new KeyChangeNotifier());
        }

        /// <summary>
        /// Removes one subscription; the delegate must be the instance that was added, which is why
        /// BindingRecord keeps its listeners.
        /// </summary>
        private void RemoveListener(Key key, Action<float> onChanged)
        {
            notifiers[key].OnChanged -= onChanged;
        }

        /// <summary>
        /// Native code calls this through a function pointer, so it is static and carries
        /// MonoPInvokeCallback, which ahead-of-time compilation on iOS needs for reverse callbacks;
        /// it reaches the keyboard only through the static instance.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnKeyChangedFunction))]
        private static void OnKeyChangedCallback(Key key, bool isDown)
        {
            instance.OnKeyChanged(key, isDown);
        }

        /// <summary>
        /// Kept in a static field so the garbage collector cannot collect the delegate while native
        /// code holds the pointer made from it.
        /// </summary>
        private static OnKeyChangedFunction OnKeyStateChangedCallbackDelegate = new OnKeyChangedFunction(OnKeyChangedCallback);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Keyboard_Destruct(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Keyboard_Construct(OnKeyChangedFunction callback);

        /// <summary>
        /// U1 marshals the flag as one byte instead of the default four-byte Win32 BOOL.
        /// </summary>
        public delegate void OnKeyChangedFunction(Key key, [MarshalAs(UnmanagedType.U1)] bool isDown);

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

        /// <summary>
        /// Raised from Dispose2 during explicit disposal, before the native object is destroyed.
        /// </summary>
        protected event Action Disposing;
        /// <summary>
        /// With autoDestroy false this object does not own the handle, so the finalizer is
        /// suppressed and CloseHandle will not destroy it.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Zeroes the handle after destroying it so a second call does nothing.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                Keyboard_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The finalizer is suppressed after Dispose2 so its warning is not written for an object
        /// that was disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Lets callers dispose without casting to IDisposable.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Return value marshalled as one byte, like the callback flag.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool Keyboard_GetIsConnected(IntPtr self);

        [TemplateIgnore(true)]
        private IntPtr self;

        /// <summary>
        /// Makes Dispose2 run its body only once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Disposing is raised only when disposing is true; CloseHandle runs in both cases, then
        /// the flag blocks repeats.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    var evt = Disposing;
                    if (evt != null)
                        evt();
                }
                CloseHandle();
                disposed = true;
            }
        }

        /// <summary>
        /// Only logs; the native object is released through Dispose, not here.
        /// </summary>
        ~Keyboard()
        {
            Console.WriteLine("WARNING: Object of type Keyboard was not disposed");
        }

        /// <summary>
        /// Virtual so a subclass can create the native object another way; this version takes
        /// ownership through InitSelf's default autoDestroy.
        /// </summary>
        protected virtual void ConstructNative(OnKeyChangedFunction callback)
        {
            InitSelf(Keyboard_Construct(callback));
        }

        /// <summary>
        /// Goes through Self, so reading it after disposal throws ObjectDisposedException.
        /// </summary>
        public bool IsConnected
        {
            get { return Keyboard_GetIsConnected(((INativeReference)this).Self); }
        }

        /// <summary>
        /// A chord of one or more keys producing one value: the bound action gets the last key's
        /// value while every key is down, and 0 once any of them is released.
        /// </summary>
        public class Binding : IInputSourceBinding
        {
            /// <summary>
            /// Element 0 is the key passed first; Unbind with an input matches on this element.
            /// </summary>
            public readonly Key[] Keys;

            private readonly List<BindingRecord> bindingRecords = new List<BindingRecord>();

            /// <summary>
            /// Example: Binding(LeftControl, S) gives Keys [LeftControl, S]; with no extra keys it
            /// is a single-key binding.
            /// </summary>
            public Binding(Key key, params Key[] keys)
            {
                Keys = new Key[keys.Length + 1];
                Keys[0] = key;
                Array.Copy(keys, 0, Keys, 1, keys.Length);
            }

            /// <summary>
            /// Devices that are not a Keyboard are ignored, so the same binding can be handed every
            /// device.
            /// </summary>
            public void Bind(IInputDevice device, Action<float> action)
            {
                var keyboard = device as Keyboard;
                if (keyboard != null)
                {
                    // Latest value per key slot and the last value sent; both are captured by the
                    // lambda and are separate for each Bind call.
                    var values = new float[Keys.Length];
                    float lastActionValue = 0;
                    // Example for [LeftControl, S]: Control down gives [1, 0], nothing sent; S
                    // down gives [1, 1], action(1); Control up gives [0, 1], action(0). Press
                    // order does not matter, and comparing with the last value keeps action from
                    // being called twice with the same value.
                    Action<int, float> combinedAction = (index, val) =>
                    {
                        values[index] = val;
                        if (values.All(x => x != 0))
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

                    // The record keeps the exact listener delegates, which are needed to
                    // unsubscribe them later.
                    var record = new BindingRecord { ActionListeners = new Action<float>[Keys.Length], Keyboard = keyboard, Keys = Keys, Action = action };
                    for (int i = 0; i < Keys.Length; i++)
                    {
                        // Copied per iteration because a lambda capturing the loop variable i
                        // would see its final value.
                        int actionIndex = i;
                        record.ActionListeners[i] = val => combinedAction(actionIndex, val);
                        keyboard.AddListener(Keys[i], record.ActionListeners[i]);
                    }
                    bindingRecords.Add(record);
                }
            }

            /// <summary>
            /// Same chord as the other Bind, but the integer input, cast to Key, replaces the first
            /// key; Keys itself stays unchanged.
            /// </summary>
            public void Bind(IInputDevice device, int input, Action<float> action)
            {
                var keyboard = device as Keyboard;
                if (keyboard != null)
                {
                    // Cloned so the replacement does not alter Keys, which other Bind calls share.
                    // Example: Keys [LeftControl, S] with input for A gives [A, S].
                    var inputKeys = (Key[])Keys.Clone();
                    inputKeys[0] = (Key)input;

                    var values = new float[Keys.Length];
                    float lastActionValue = 0;
                    Action<int, float> combinedAction = (index, val) =>
                    {
                        values[index] = val;
                        if (values.All(x => x != 0))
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

                    // The chord is bound with the given key in place of the first one, and the record
                    // keeps its listeners so Unbind and UnbindAll can remove them.
                    var record = new BindingRecord { ActionListeners = new Action<float>[inputKeys.Length], Keyboard = keyboard, Keys = inputKeys, Action = action };
                    for (int i = 0; i < inputKeys.Length; i++)
                    {
                        int actionIndex = i;
                        record.ActionListeners[i] = val => combinedAction(actionIndex, val);
                        keyboard.AddListener(inputKeys[i], record.ActionListeners[i]);
                    }
                    bindingRecords.Add(record);
                }
            }

            /// <summary>
            /// An input of -1 removes nothing. Otherwise the first record with this keyboard, this
            /// first key and an equal action delegate is removed.
            /// </summary>
            public void Unbind(IInputDevice device, int input, Action<float> action)
            {
                var keyboard = device as Keyboard;
                if (keyboard != null)
                {
                    if (input == -1)
                        return;
                    var record = bindingRecords.Find(x => x.Keyboard == keyboard && x.Keys[0] == (Key)input && x.Action == action);
                    if (record == null)
                        return;
                    // Each listener is removed and then called with 0, which clears its slot and,
                    // if the chord was active, sends action(0) once so the action is not left
                    // holding a value.
                    for (int i = 0; i < record.Keys.Length; i++)
                    {
                        record.Keyboard.RemoveListener(record.Keys[i], record.ActionListeners[i]);
                        record.ActionListeners[i].Invoke(0);
                    }
                    bindingRecords.Remove(record);
                }
            }

            /// <summary>
            /// Matches on keyboard and action only, so when one action was bound more than once the
            /// first record found is removed.
            /// </summary>
            public void Unbind(IInputDevice device, Action<float> action)
            {
                var keyboard = device as Keyboard;
                if (keyboard != null)
                {
                    var record = bindingRecords.Find(x => x.Keyboard == keyboard && x.Action == action);
                    if (record == null)
                        return;
                    for (int i = 0; i < record.Keys.Length; i++)
                    {
                        record.Keyboard.RemoveListener(record.Keys[i], record.ActionListeners[i]);
                        record.ActionListeners[i]?.Invoke(0);
                    }
                    bindingRecords.Remove(record);
                }
            }

            /// <summary>
            /// Releases every chord as Unbind does, so active actions receive 0, then forgets all
            /// records.
            /// </summary>
            public void UnbindAll()
            {
                foreach (var record in bindingRecords)
                {
                    for (int i = 0; i < record.Keys.Length; i++)
                    {
                        record.Keyboard.RemoveListener(record.Keys[i], record.ActionListeners[i]);
                        record.ActionListeners[i].Invoke(0);
                    }
                }
                bindingRecords.Clear();
            }

            /// <summary>
            /// ActionListeners[i] is the delegate subscribed for Keys[i]; both arrays have the same
            /// length.
            /// </summary>
            private class BindingRecord
            {
                public Action<float>[] ActionListeners;
                public Keyboard Keyboard;
                public Key[] Keys;
                public Action<float> Action;
            }
        }
    }
}
