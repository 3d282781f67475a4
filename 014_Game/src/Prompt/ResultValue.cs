namespace Game.Prompt
{
    public class ResultValue
    {
        /// <summary>
        /// With no argument, the result defaults to Accept.
        /// </summary>
        public ResultValue(PromptResult result = PromptResult.Accept)
        {
            Result = result;
        }

        public PromptResult Result { get; }
        
        public enum PromptResult
        {
            /// <summary>
            /// OK button pressed
            /// </summary>
            Accept = 0,
            /// <summary>
            /// Retry button pressed
            /// </summary>
            Retry,
            /// <summary>
            /// X button pressed
            /// </summary>
            Close,
            /// <summary>
            /// Exit button pressed
            /// </summary>
            Cancel,
            
            /// <summary>
            /// Not documented like the other values. Only Cancel makes ExecuteUntilSuccess stop, so
            /// any other value, this one included, leads to a retry.
            /// </summary>
            Upgrade
        }
    }
}
