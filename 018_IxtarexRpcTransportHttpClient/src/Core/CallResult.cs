using Google.Protobuf;

namespace Ixtarex.Rpc.Core
{
    /// <summary>
    /// The outcome of a successful call: the response message.
    /// </summary>
    public sealed class CallResult<T> where T : IMessage
    {
        public CallResult(T message)
        {
            Message = message;
        }

        public T Message { get; }

        /// <summary>
        /// Lets a typed result stand where the untyped result of a method binding is expected.
        /// </summary>
        public static implicit operator CallResult<IMessage>(CallResult<T> result)
        {
            return result == null ? null : new CallResult<IMessage>(result.Message);
        }
    }
}
