namespace Ixtarex.Rpc.Core.Client
{
    /// <summary>
    /// Base of the generated client proxies; every call goes through the invoker.
    /// </summary>
    public abstract class ClientBase
    {
        protected ClientBase(ICallInvoker callInvoker)
        {
            CallInvoker = callInvoker;
        }

        protected ICallInvoker CallInvoker { get; }
    }
}
