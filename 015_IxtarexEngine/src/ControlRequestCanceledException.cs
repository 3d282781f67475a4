/*
 * Exception for a cancelled control request that keeps the request and any response JSON for
 * handlers. Because it is an OperationCanceledException, catch blocks for ordinary cancellation
 * also receive it.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine {
  public class ControlRequestCanceledException : OperationCanceledException, IControlRequestException {
    public ControlRequestCanceledException(string message, JObject response = null, JObject request = null, Exception innerException = null)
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
    /// The reason is fixed text, unlike the failed variant, which stores its reason in a property.
    /// </summary>
    public string Reason {
      get { return "Canceled"; }
    }
  }
}
