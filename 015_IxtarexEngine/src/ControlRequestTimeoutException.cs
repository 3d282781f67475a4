/*
 * Exception for a control request that timed out, holding the request and any response JSON.
 * Deriving from TimeoutException lets existing timeout handlers catch it.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine {
  public class ControlRequestTimeoutException : TimeoutException, IControlRequestException {
    public ControlRequestTimeoutException(string message, JObject response = null, JObject request = null, Exception innerException = null)
      : base(message, innerException) {
      Response = response;
      Request = request;
    }

    public JObject Request {
      get;
      private set;
    }

    public JObject Response {
      get;
      private set;
    }

    /// <summary>
    /// Constant reason reported through IControlRequestException.
    /// </summary>
    public string Reason {
      get { return "Timeout"; }
    }
  }
}
