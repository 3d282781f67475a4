/*
 * Declares a separate exception type whose constructors only forward to Exception's matching ones.
 */
using System;

namespace Ixtarex.Engine
{
    public class HtmlException : Exception
    {
        public HtmlException() { }
        public HtmlException(string message) : base(message) { }
        public HtmlException(string message, Exception innerException) : base(message, innerException) { }
    }
}
