/*
 * Exposes a request and a response as JSON objects with a reason string.
 */
using Newtonsoft.Json.Linq;


namespace Ixtarex.Engine
{
    public interface IControlRequestException
    {
        JObject Request { get; }
        JObject Response { get; }
        string Reason { get; }
    }
}
