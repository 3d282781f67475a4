/*
 * Declares two exception types that only pass a message and an optional inner exception to
 * Exception, adding no fields or behaviour.
 */
using System;

namespace Ixtarex.Engine
{
    public class InvalidInstallationException : Exception
	{
        public InvalidInstallationException (string message, Exception innerException = null) : base (message, innerException) { }
	}

	public class MultipleConnectionException : Exception
	{
        public MultipleConnectionException(string message, Exception innerException = null) : base(message, innerException) { }
	}
}
