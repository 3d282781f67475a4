/*
 * An exception for fast-access failures keyed by a token. The member-index enum constructor casts
 * to int and forwards to the int constructor; the others add a message and an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Ixtarex.Aspects
{
    [Serializable]
    public class FastAccessException : Exception
    {
        public FastAccessException(int token)
        { }

        public FastAccessException(FastTokenKey.FastTokenMemberIndexType token)
            : this((int)token)
        { }

        public FastAccessException(string message, int token)
            : base(message)
        { }

        public FastAccessException(string message, int token, Exception inner)
            : base(message, inner)
        { }

        protected FastAccessException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context)
        { }
    }
}
