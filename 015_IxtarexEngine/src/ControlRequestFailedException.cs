/*
 * Exception for a failed control request that keeps the request and any response JSON. Unlike the
 * cancel and timeout variants, it derives from plain Exception.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine {
  public class ControlRequestFailedException : Exception, IControlRequestException {
    public ControlRequestFailedException(string message, JObject response = null, JObject request = null, Exception innerException = null)
      : base(message, innerException) {
      Response = response;
      Request = request;
      // Reason is always "Failed", and the private setter lets nothing outside change it.
      Reason = "Failed";
    }

    public JObject Request {
      get;
      private set;
    }

    public JObject Response {
      get; 
      private set;
    }

    public string Reason {
      get; 
      private set;
    }
  }
}
