/*
 * Exposes the JSON request, the JSON response and a text reason carried by such exceptions.
 */
using Newtonsoft.Json.Linq;

namespace EngineOnline.Engine
{
    public interface IAnubisRequestException
    {
        JObject Request { get; }
        JObject Response { get; }
        string Reason { get; }
    }
}
