using System;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Estructura que permite devolver un bool y una excepción opcional.
    /// </summary>
    public struct ResultWithException
    {
        public ResultWithException(bool result, Exception exception=null)
        {
            this.Result = result;
            // A failed result always carries an exception, a generic one when none is given; a
            // success never carries one.
            if(result==false)
                this.Exception = exception ?? new Exception("ResultWithException : Something failed");
            else
                this.Exception = null;
        }
        public bool Result
        {
            get;
        }
        public Exception Exception
        {
            get;
        }

        /// <summary>
        /// ImplicitOp es un Operador de conversión que devuelve directamente el resultado del struct.
        /// </summary>
        /// <param name="a">Struct cuyo resultado devolver.</param>
        /// <returns>Result de la struct.</returns>
        public static implicit operator bool(ResultWithException a)
        {
            return a.Result;
        }
        /// <summary>
        /// ImplicitOp es un Operador de conversión que devuelve un ResultWithException a partir del bool dado.
        /// </summary>
        /// <param name="result">Bool a partir de que crear un ResultWithException.</param>
        /// <returns>ResultWithException creado.</returns>
        public static implicit operator ResultWithException(bool result)
        {
            return new ResultWithException(result);
        }
        /// <summary>
        /// ImplicitOp es un Operador de conversión que devuelve un ResultWithException a partir de la excepción dada.
        /// </summary>
        /// <param name="exception">Exception a partir de que crear un ResultWithException.</param>
        /// <returns>ResultWithException creado.</returns>
        public static implicit operator ResultWithException(Exception exception)
        {
            return new ResultWithException(false, exception);
        }
    }
}
