/*
 * Reports whether an operation succeeded, with an optional message or GameError on failure. The
 * generic form also carries a result value, which is kept even when the operation failed.
 */
namespace Game.Utils
{
    public class OpResult
    {
        /// <summary>
        /// Shared instances with no message, for plain success or failure.
        /// </summary>
        public static readonly OpResult Success = new OpResult(true);
        public static readonly OpResult Failure = new OpResult(false);

        public bool IsSuccess { get; }
        public string ErrorMessage { get; }
        public GameError Error { get; }

        public OpResult(bool success = true)
        {
            IsSuccess = success;
        }

        public OpResult(string errorMsg)
        {
            IsSuccess = false;
            ErrorMessage = errorMsg;
        }

        /// <summary>
        /// error must not be null, since its Message is read here.
        /// </summary>
        public OpResult(GameError error)
        {
            IsSuccess = false;
            ErrorMessage = error.Message;
            Error = error;
        }

        /// <summary>
        /// Only the flag is printed, not the message.
        /// </summary>
        public override string ToString() => string.Format("Success={0}", IsSuccess);

        /// <summary>
        /// Lets a result be tested as a bool, and a null reference counts as failure.
        /// </summary>
        public static implicit operator bool(OpResult self) => self?.IsSuccess ?? false;
    }

    public class OpResult<T> : OpResult
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T bss = default(T);

        public T Result => bss;

        public OpResult(T result, bool success = true) : base(success)
        {
            bss = result;
        }

        public OpResult(T result, string errorMsg) : base(errorMsg)
        {
            bss = result;
        }

        public OpResult(T result, GameError error) : base(error)
        {
            bss = result;
        }
    }
}
