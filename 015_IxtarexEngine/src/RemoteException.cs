/*
 * Exceptions for the remote call code; each keeps the name of the method involved in MethodName.
 * Given only a name, RemoteAttributeMissingException builds its message from it.
 */
using System;

namespace Ixtarex.Engine {
    public class InvalidRemoteContextException : Exception {
        public string MethodName { get; }
        public InvalidRemoteContextException( string message, string methodName ) : base( message ) {
            MethodName = methodName;
        }
    }
    public class RemoteAttributeMissingException : Exception {
        public string MethodName { get; }
        public RemoteAttributeMissingException( string methodName ) : this( $"Method \"{methodName}\" is missing the attribute [Remote]", methodName ) { }
        public RemoteAttributeMissingException( string message, string methodName ) : base( message ) {
            MethodName = methodName;
        }
    }


    public class UnauthorizedRemoteCallerException : Exception {
        public string MethodName { get; }
        public UnauthorizedRemoteCallerException( string message, string methodName ) : base( message ) {
            MethodName = methodName;
        }
    }
}
