/*
 * Pairs a cancellable asynchronous operation with the prompt parameters given for it; only the
 * operation is exposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Game.Prompt
{
    public class PromptTask
    {
        public Func<CancellationToken, Task> Task { get; }
        private PromptParams Params;

        public PromptTask(Func<CancellationToken, Task> task, PromptParams promptParams)
        {
            Task = task;
            Params = promptParams;
        }
    }
}
