namespace Ixtarex.Engine
{
    /// <summary>
    /// An input action axis driven by four input actions.
    /// See <see cref="InputActionAxis"/>.
    /// </summary>
    public class InputActionDoubleAxis
    {
        /// <summary>
        /// The current axis value.
        /// </summary>
        public Vector2 Value { get; private set; }

        /// <summary>
        /// Create the input action axis out of four inputs.
        /// </summary>
        /// <param name="xNegative">An input that results in a negative x axis value (-1 to 0).</param>
        /// <param name="xPositive">An input that results in a positive x axis value (0 to 1).</param>
        /// <param name="yNegative">An input that results in a negative y axis value (-1 to 0).</param>
        /// <param name="yPositive">An input that results in a positive y axis value (0 to 1).</param>
        public InputActionDoubleAxis(InputAction xNegative, InputAction xPositive, InputAction yNegative, InputAction yPositive)
        {
            this.xNegative = xNegative;
            this.xPositive = xPositive;
            this.yNegative = yNegative;
            this.yPositive = yPositive;
        }

        /// <summary>
        /// Update the axis value. Must by called whenever either input is updated.
        /// This is automatically done by calling <see cref="InputManager.SubmitInput"/>
        /// on each frame.
        /// </summary>
        public void Commit()
        {
            // Starts from the previous value, so an axis whose actions did not change keeps its
            // value.
            Vector2 value = Value;

            // Each axis is resolved on its own with the same rules as InputActionAxis.Commit.
            if (xNegative.HasChanged && xPositive.HasChanged)
                value.X = GameMath.Abs(xPositive.Value) > GameMath.Abs(xNegative.Value) ? xPositive.Value : -xNegative.Value;
            else if (xPositive.HasChanged)
                value.X = xPositive.IsPressed ? xPositive.Value : -xNegative.Value;
            else if (xNegative.HasChanged)
                value.X = xNegative.IsPressed ? -xNegative.Value : xPositive.Value;

            if (yNegative.HasChanged && yPositive.HasChanged)
                value.Y = GameMath.Abs(yPositive.Value) > GameMath.Abs(yNegative.Value) ? yPositive.Value : -yNegative.Value;
            else if (yPositive.HasChanged)
                value.Y = yPositive.IsPressed ? yPositive.Value : -yNegative.Value;
            else if (yNegative.HasChanged)
                value.Y = yNegative.IsPressed ? -yNegative.Value : yPositive.Value;

            Value = value;
        }

        /// <summary>
        /// Reset the axis value to zero.
        /// </summary>
        public void Reset()
        {
            Value = Vector2.Zero;
        }

        public static implicit operator Vector2(InputActionDoubleAxis action)
        {
            return action.Value;
        }

        private InputAction xNegative, xPositive;
        private InputAction yNegative, yPositive;
    }
}
