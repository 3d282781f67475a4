namespace Ixtarex.Engine
{
    /// <summary>
    /// An input action axis driven by two different input actions. Only one action input
    /// can override the other one at each frame. An action input is considered to have changed
    /// since the previous frame update. The action input that is the most recent one will override
    /// the other one at that given moment.
    /// </summary>
    /// <example>
    /// <code language="cs">
    /// // Create player movement input
    /// inputManager.CreateAction("Left", new Key(InputManager.Key.Left, InputModifier.None, OnAction.Press));
    /// inputManager.CreateAction("Right", new Key(InputManager.Key.Right, InputModifier.None, OnAction.Press));
    /// PlayerMovement = new InputActionAxis(inputManager.Actions["Left"], inputManager.Actions["Right"]);
    ///
    /// // Submit input at the begining of each frame
    /// void UpdateInput()
    /// {
    ///     inputManager.SubmitInput();
    /// }
    ///
    /// // Apply movement
    /// void DoMove(Time dt)
    /// {
    ///     // Now use the updated PlayerMovement value inside of your logic
    ///     rigidbody.Velocity = new Vector2(PlayerMovement * dt.Seconds, rigidbody.Velocity.Y);
    /// }
    /// </code>
    /// </example>
    public class InputActionAxis
    {
        /// <summary>
        /// The current axis value.
        /// </summary>
        public float Value { get; private set; }

        /// <summary>
        /// Create the input action axis out of two inputs.
        /// </summary>
        /// <param name="negative">An input that results in a negative axis value (-1 to 0).</param>
        /// <param name="positive">An input that results in a positive axis value (0 to 1).</param>
        public InputActionAxis(InputAction negative, InputAction positive)
        {
            this.negative = negative;
            this.positive = positive;
        }

        /// <summary>
        /// Update the axis value. Must by called whenever either input is updated.
        /// This is automatically done by calling <see cref="InputManager.SubmitInput"/>
        /// on each frame.
        /// </summary>
        public void Commit()
        {
            // When both sides change in the same frame, the larger magnitude wins; on a tie the
            // negative side wins.
            if (negative.HasChanged && positive.HasChanged)
            {
                // Both negative and positive inputs have changed: apply the input action that has the
                // highest value
                Value = GameMath.Abs(positive.Value) > GameMath.Abs(negative.Value) ? positive.Value : -negative.Value;
            }
            else if (positive.HasChanged)
            {
                // Only positive input has changed. If the input is actually pressed, take it,
                // otherwise fallback to negative input
                Value = positive.IsPressed ? positive.Value : -negative.Value;
            }
            else if (negative.HasChanged)
            {
                // Only negative input has changed
                Value = negative.IsPressed ? -negative.Value : positive.Value;
            }
        }

        /// <summary>
        /// Reset the axis value to zero.
        /// </summary>
        public void Reset()
        {
            // Only the cached value is cleared; the next Commit sets it again only if an action
            // has changed.
            Value = 0;
        }

        public static implicit operator float(InputActionAxis action)
        {
            return action.Value;
        }

        private InputAction negative, positive;
    }
}
