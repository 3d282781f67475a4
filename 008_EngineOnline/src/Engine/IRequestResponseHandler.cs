/*
 * Stores request results per remote source and looks one up by source, id and method id.
 */
using Ixtarex;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace EngineOnline.Engine
{
    public interface IRequestResponseHandler
    {
        void AddRequestResult(RemoteSource source, RequestResult requestResult);
        RequestResult GetRequestResult(RemoteSource source, uint id, int methodId);
    }
}
