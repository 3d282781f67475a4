using System;

namespace Ixtarex.Rpc.Core
{
    /// <summary>
    /// A call that ended with a status other than Ok.
    /// </summary>
    public sealed class RpcException : Exception
    {
        public RpcException(StatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public RpcException(StatusCode statusCode, Exception innerException)
            : base(innerException.Message, innerException)
        {
            StatusCode = statusCode;
        }

        public StatusCode StatusCode { get; }
    }
}
