/*
 * Timeout counterpart of the failed-request exception: it derives from TimeoutException so generic
 * timeout handlers catch it, and it always reports Reason as Timeout with optional request and
 * response JSON.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Ixtarex.Engine
{
    public class AnubisRequestTimeoutException : TimeoutException, IAnubisRequestException
    {
        public AnubisRequestTimeoutException(string message, JObject response = null, JObject request = null, Exception innerException = null)
            : base(message, innerException)
        {
            Response = response;
            Request = request;
        }

        public JObject Request { get; private set; }
        public JObject Response { get; private set; }
        public string Reason { get { return "Timeout"; } }
    }
}
