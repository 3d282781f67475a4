using Game.Utils;

namespace Game.Online
{
    /// <summary>
    ///     Represents the response of a request to the server.
    /// </summary>
    public class RequestResponse
    {
        /// <summary>
        /// This single instance is shared, so calling a Set method on it changes the status seen by
        /// every holder.
        /// </summary>
        public static readonly RequestResponse Success = new RequestResponse {Status = RequestStatus.Success};

        /// <summary>
        ///     Possible status of the request.
        /// </summary>
        public enum RequestStatus
        {
            Success,
            Failure,
            /// <summary>
            /// A timeout is its own status, so IsFailure is false for it.
            /// </summary>
            Timeout
        }

        /// <summary>
        ///     Returns true if successful.
        /// </summary>
        public bool IsSuccessful => Status == RequestStatus.Success;

        /// <summary>
        ///     Returns true if failure.
        /// </summary>
        public bool IsFailure => Status == RequestStatus.Failure;

        /// <summary>
        ///     Returns true if timeout.
        /// </summary>
        public bool IsTimeout => Status == RequestStatus.Timeout;

        /// <summary>
        ///     Gets or sets the status of this request.
        /// </summary>
        public RequestStatus Status { get; set; } = RequestStatus.Success;

        /// <summary>
        ///     Gets or sets the error.
        /// </summary>
        public GameError Error { get; set; }

        /// <summary>
        ///     Gets or sets the error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// A new response starts out successful, with no error and no message.
        /// </summary>
        public RequestResponse()
        {
        }

        /// <summary>
        ///     Instantiates a new instance of <see cref="RequestResponse"/>.
        /// </summary>
        public RequestResponse(GameError error)
        {
            // Builds a failure response; error must not be null because its Message is read here.
            Status = RequestStatus.Failure;
            Error = error;
            ErrorMessage = error.Message;
        }

        /// <summary>
        ///     Sets the status to <see cref="RequestStatus.Failure"/>.
        /// </summary>
        public void SetFailure() => Status = RequestStatus.Failure;

        /// <summary>
        ///     Sets the status to <see cref="RequestStatus.Success"/>.
        /// </summary>
        public void SetSuccess() => Status = RequestStatus.Success;

        /// <summary>
        ///     Sets the status to <see cref="RequestStatus.Timeout"/>.
        /// </summary>
        public void SetTimeout() => Status = RequestStatus.Timeout;

        /// <inheritdoc />
        public override string ToString() => $"Status={Status}";

        /// <summary>
        /// A null response converts to false, so "if (response)" checks for null and success
        /// together.
        /// </summary>
        public static implicit operator bool(RequestResponse self) => self?.IsSuccessful ?? false;
    }
}
