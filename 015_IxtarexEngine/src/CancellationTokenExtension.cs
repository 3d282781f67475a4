/*
 * Adds a ThrowIfCancellationRequested overload that takes the JSON request. A cancelled token then
 * raises ControlRequestCanceledException carrying that request and its compact text.
 */
using System.Threading;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine {
  public static class CancellationTokenExtension {
    public static void ThrowIfCancellationRequested(this CancellationToken token, JObject request) {
      if(token.IsCancellationRequested) {
        throw new ControlRequestCanceledException("Request " + Json.ToCompactString(request) + " cancelled", request: request);
      }
    }
  }
}
