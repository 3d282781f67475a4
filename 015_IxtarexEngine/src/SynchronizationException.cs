/*
 * Exception for synchronization errors; message and inner exception are both optional.
 */
using System;

namespace Ixtarex.Engine
{
    public class SynchronizationException : Exception
    {
        public SynchronizationException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
