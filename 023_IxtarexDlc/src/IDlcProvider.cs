/*
 * Asynchronous asset source: resolves a name to a URL, or returns bytes with an ETag given a
 * previous one.
 */
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Dlc
{
    public interface IDlcProvider
    {
        Task<string> GetAssetUrl(string assetName, CancellationToken ct);
        Task<(byte[] Bytes, string Etag)> GetAssetEtag(string assetName, EntityTagHeaderValue etag, CancellationToken ct);
    }
}
