/*
 * Two exception types that only pass a message and an optional inner exception to Exception and
 * add no members, so callers can catch these failures by type.
 */
using System;

namespace EngineOnline.Engine
{
    public class InvalidInstallationException : Exception
    {
        public InvalidInstallationException(string message, Exception innerException = null) : base(message,
            innerException)
        {
            
        }
    }
    
    public class MultipleConnectionException : Exception
    {
        public MultipleConnectionException(string message, Exception innerException = null) : base(message,
            innerException)
        {
            
        }
    }
}
