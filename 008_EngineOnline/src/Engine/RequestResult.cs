/*
 * Plain holder for a remote request's id, method id, response code and result, with no behaviour.
 */
using Ixtarex.Engine;

namespace EngineOnline.Engine {
    public class RequestResult {
        public uint Id { get; set; }
        public int MethodId { get; set; }
        public RemoteRequestContext.Response.ResponseCode Response { get; set; }
        public object Result { get; set; }

        public RequestResult() {

        }
    }
}
