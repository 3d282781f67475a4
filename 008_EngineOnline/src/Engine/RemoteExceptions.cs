/*
 * Exception types for the remote call path, each carrying the name of the method involved: an
 * invalid remote context, a method without the [Remote] attribute, and an unauthorized caller.
 */
using System;

namespace EngineOnline.Engine
{
    public class InvalidRemoteContextException: Exception
    {
        public string MethodName { get; }
        public InvalidRemoteContextException(string message, string methodName) :base (message)
        {
            MethodName = methodName;
        }
    }

    public class RemoteAttributeMissingException : Exception
    {
        public string MethodName { get; }
        /// <summary>
        /// Builds the message from the method name alone, e.g. "Foo" gives: Method "Foo" is missing
        /// the attribute [Remote].
        /// </summary>
        public RemoteAttributeMissingException(string methodName) : this($"Method \"{ methodName }\" is missing the attribute [Remote]", methodName) { }
        public RemoteAttributeMissingException(string message, string methodName) : base(message)
        {
            MethodName = methodName;
        }
    }

    public class UnauthorizedRemoteCallerException : Exception
    {
        public string MethodName { get; }
        public UnauthorizedRemoteCallerException(string message, string methodName) : base(message)
        {
            MethodName = methodName;
        }
    }
}
