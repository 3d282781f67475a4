/*
 * Runs a function through a GameSynchronizationContext and returns a Task. A Send request made on
 * the executing thread runs inline. Any other request enters the context's scope and starts an
 * async lambda that yields first.
 */
using Ixtarex.Util;
using System;
using System.Threading.Tasks;

namespace Ixtarex.Engine
{
    public static class SynchronizationContextExtension
    {
        public static Task Run(this GameSynchronizationContext context, Action function, SynchronizationContextRunOption option = SynchronizationContextRunOption.Send)
        {
            // Wraps the Action as a Func<bool> so it goes through the generic path.
            return context.Run(() => { function(); return true; }, option);
        }

        public static Task<TResult> Run<TResult>(this GameSynchronizationContext context, Func<TResult> function, SynchronizationContextRunOption option = SynchronizationContextRunOption.Send)
        {
            if (option == SynchronizationContextRunOption.Send && context.IsOnExecutingThread)
            {
                return Task.FromResult(function());
            }

            using (var scope = context.Scope())
            {
                // Task.Yield posts the rest of the lambda to the current context, which is this
                // one inside the scope, so the function runs during ExecuteItems. The scope ends
                // as soon as the lambda returns its pending task.
                return new Func<Task<TResult>>(async () =>
                {
                    // force yield
                    await Task.Yield();
                    return function();
                })();
            }
        }
    }
}
