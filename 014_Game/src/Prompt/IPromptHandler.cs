/*
 * Asynchronously shows a prompt and yields a ResultValue, taking a CancellationToken for
 * cancellation.
 */
using Game.Data;
using System.Threading;
using System.Threading.Tasks;
using Game;

namespace Game.Prompt
{
    public interface IPromptHandler
    {
        Task<ResultValue> ShowPromptAsync(Prompt data, CancellationToken ct);
    }
}
