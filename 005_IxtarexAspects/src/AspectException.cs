/*
 * An exception for aspect failures, with the usual constructors: empty, message, message with
 * inner exception, and the protected one used by serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Ixtarex.Aspects
{
    [Serializable]
    public class AspectException : Exception
    {
        public AspectException()
        { }

        public AspectException(string message)
            : base(message)
        { }

        public AspectException(string message, Exception inner)
            : base(message, inner)
        { }

        protected AspectException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context)
        { }
    }
}
