using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Rpc.Core
{
    /// <summary>
    /// Gives a transport the token it sends with each request.
    /// </summary>
    public interface IClientAuthentication
    {
        Task<string> GenerateToken(CancellationToken ct);
    }
}
