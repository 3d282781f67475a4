/*
 * Runs an asynchronous operation until it succeeds, asking the user through the prompt handler
 * after every failure. The generic method loops on the operation. The non-generic overload wraps a
 * plain Task so that it returns true and reuses the same loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Game.Prompt
{
    public static class TaskProcessor
    {
        public static IEnumerable<Button> GetButtonList(bool canCancel = false)
        {
            // Retry always comes first; Cancel is added only when canCancel is true.
            yield return Button.Retry();
            if (canCancel)
            {
                yield return Button.Cancel();
            }
        }
        
        public static async Task<TResult> ExecuteUntilSuccess<TResult>(Func<CancellationToken, Task<TResult>> task, PromptParams promptParams, CancellationToken ct)
        {
            TResult result;
            while (true)
            {
                try
                {
                    result = await task(ct);
                    break;
                }
                catch(OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    throw;
                }
                catch (Exception e)
                {
                    
                    var promptData = new Prompt(GetButtonList(promptParams.CanCancel), e, promptParams.Title, promptParams.SubTitle, promptParams.Message);
                    var promptResultValue = await promptParams.Handler.ShowPromptAsync(promptData, ct);
                    // Only Cancel ends the loop, as an OperationCanceledException; any other
                    // result runs the operation again.
                    if (promptResultValue.Result == ResultValue.PromptResult.Cancel)
                    {
                        throw new OperationCanceledException("Cancelled by user");
                    }
                }
            }
            return result;
        }
        
        public static Task ExecuteUntilSuccess(Func<CancellationToken, Task> task, PromptParams promptParams, CancellationToken ct) => 
            ExecuteUntilSuccess(async c =>
            {
                await task(c);
                return true;
            }, promptParams, ct);
    }
}
