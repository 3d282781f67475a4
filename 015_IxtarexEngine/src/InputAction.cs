using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// A custom input action used to communicate the gameplay input with the UI.
    /// </summary>
    [Ixtarex.Templates.TemplateIgnore]
    public class InputAction
    {
        /// <summary>
        /// Input action name.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Current value.
        /// </summary>
        public InputState Value { get { return value; } }

        /// <summary>
        /// Value after previous commit.
        /// </summary>
        public InputState LastValue { get { return lastValue; } }

        /// <summary>
        /// Check if the input is pressed in the current frame.
        /// </summary>
        public bool IsPressed { get { return Value; } }

        /// <summary>
        /// Check if the input was pressed in this frame, but wasn't pressed in the previous frame.
        /// </summary>
        public bool WasPressed { get { return Value && !LastValue; } }

        /// <summary>
        /// Check if the input wasn't pressed in this frame, but was pressed in the previous frame.
        /// </summary>
        public bool WasReleased { get { return !Value && LastValue; } }

        /// <summary>
        /// Check if the input has changed in the current frame.
        /// </summary>
        public bool HasChanged { get { return Value != LastValue; } }

        /// <summary>
        /// Fires when the input is submitted and has changed.
        /// </summary>
        public event Action Changed;

        private InputAction() { }

        internal InputAction(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Submit an analog value.
        /// </summary>
        /// <param name="value">Analog value.</param>
        public void SetValue(float value)
        {
            pendingValue.Set(value);
            pendingCommit = true;
        }

        /// <summary>
        /// Submit an digital value.
        /// </summary>
        /// <param name="value">Digital value.</param>
        public void SetValue(bool value)
        {
            pendingValue.Set(value);
            pendingCommit = true;
        }

        /// <summary>
        /// Commit a state.
        /// </summary>
        public void Commit()
        {
            // lastValue advances on every Commit even with nothing pending, so HasChanged and
            // WasPressed hold for a single frame only.
            lastValue = value;
            if (pendingCommit)
            {
                // While muted, submissions are stored in mutedValue and the visible value stays
                // reset.
                if (!muted)
                    value = pendingValue;
                else
                {
                    mutedValue = pendingValue;
                    value.Reset();
                }

                pendingValue.Reset();
                pendingCommit = false;
                // The comparison is InputState equality, which uses only Value within 1e-6, not
                // State.
                if (lastValue != value)
                    Changed?.Invoke();
            }
        }

        /// <summary>
        /// Reset a state.
        /// </summary>
        public void Reset()
        {
            value.Reset();
            lastValue.Reset();
            pendingValue.Reset();
            pendingCommit = false;
        }

        /// <summary>
        /// Mutes all input.
        /// </summary>
        public bool Mute
        {
            get
            {
                return muted;
            }
            set
            {
                // Muting queues the current value; because the muted branch of Commit then resets
                // value, the action reads as released on the next Commit.
                if (value && !muted)
                {
                    if (!pendingCommit)
                    {
                        pendingValue = this.value;
                        pendingCommit = true;
                    }
                }
                else if (!value && muted)
                {
                    // Unmuting queues the value stored during the mute, so a key held through the
                    // mute shows as pressed right away. If a value is already pending, that value
                    // is used instead.
                    if (!pendingCommit)
                    {
                        pendingValue = mutedValue;
                        pendingCommit = true;
                    }
                }
                muted = value;
            }
        }

        public static implicit operator bool(InputAction action)
        {
            return action.value;
        }

        public static implicit operator float(InputAction action)
        {
            return action.value;
        }

        private InputState value;
        private InputState lastValue;
        private InputState pendingValue;
        private bool pendingCommit;
        private bool muted;
        private InputState mutedValue;     // Value to submit once the action will be unmuted
    }
}
