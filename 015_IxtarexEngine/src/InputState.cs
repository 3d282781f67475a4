namespace Ixtarex.Engine
{
    /// <summary>
    /// A struct to represent any sort of input value.
    /// </summary>
    public struct InputState
    {
        /// <summary>
        /// On/off state.
        /// </summary>
        public bool State;

        /// <summary>
        /// An analog value.
        /// </summary>
        public float Value;

        /// <summary>
        /// Set the digital input state.
        /// </summary>
        /// <param name="state">State.</param>
        public void Set(bool state)
        {
            State = state;
            // A digital state always has a Value of exactly 0 or 1.
            Value = state ? 1 : 0;
        }

        /// <summary>
        /// Set the analog input value.
        /// </summary>
        /// <param name="value">Value.</param>
        public void Set(float value)
        {
            // Values within 1e-6 of zero count as zero and as released.
            Value = GameMath.Abs(value) > 1e-6f ? value : 0;
            State = Value != 0;
        }

        /// <summary>
        /// Reset the state.
        /// </summary>
        public void Reset()
        {
            Value = 0;
            State = false;
        }

        public static bool operator ==(InputState a, InputState b)
        {
            // Equality looks only at Value, within 1e-6, and ignores State.
            return GameMath.Abs(a.Value - b.Value) <= 1e-6f;
        }

        public static bool operator !=(InputState a, InputState b)
        {
            return !(a == b);
        }

        public static implicit operator bool(InputState state)
        {
            return state.State;
        }

        public static implicit operator float(InputState state)
        {
            return state.Value;
        }

        override public bool Equals(object obj)
        {
            return obj != null && obj is InputState && this == (InputState)obj;
        }

        /// <summary>
        /// Check if equality for two <see cref="InputState"/> objects.
        /// </summary>
        /// <param name="v">An object to compare with this object.</param>
        /// <returns><c>true</c> if equal, otherwise <c>false</c>.</returns>
        public bool Equals(InputState v)
        {
            return this == v;
        }

        override public int GetHashCode()
        {
            // Hashing the exact Value means states that compare equal within the tolerance can
            // still hash differently.
            return Value.GetHashCode();
        }
    }
}
