/*
 * Exception holding a message and an optional wrapped cause, both passed straight to Exception.
 */
using System;

namespace Ixtarex.Engine
{
    public class ConnectionException : Exception
    {
        public ConnectionException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
