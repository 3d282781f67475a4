using System;
using System.Threading;

namespace Ixtarex.Util
{
    public static class ExceptionUtil
    {
        /// <summary>
        /// False for failures the process cannot recover from, which must never be swallowed by a
        /// catch filter; true for any other exception.
        /// </summary>
        public static bool CanHandleException(this Exception exception)
        {
            return !(exception is OutOfMemoryException
                || exception is StackOverflowException
                || exception is AccessViolationException
                || exception is ThreadAbortException);
        }
    }
}
