/*
 * Raised when an Anubis exchange reports failure or a reply cannot be parsed; it carries the
 * request and response JSON where known and a fixed Reason of Failed.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Ixtarex.Engine
{
    public class AnubisRequestFailedException : Exception, IAnubisRequestException
    {
        public AnubisRequestFailedException(string message, JObject response = null, JObject request = null, Exception innerException = null)
            : base(message, innerException)
        {
            Response = response;
            Request = request;
            Reason = "Failed";
        }

        public JObject Request { get; private set; }
        public JObject Response { get; private set; }
        public string Reason { get; private set; }
    }
}
