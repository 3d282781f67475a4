/*
 * Carries RPC calls over HTTP POST. Each wrapped request is serialized into a byte frame and
 * posted to the fixed URI with a generated authentication token header, and a successful reply
 * body is parsed back into a wrapped response. One HttpClient serves every call until Dispose
 * releases it, and each call's token is linked with the transport-wide cancellation source.
 */
using Ixtarex.Rpc.Core;
using Ixtarex.Rpc.Core.Client;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Rpc.Transport.Http.Client
{
    public sealed class HttpTransport : Core.Client.Transport, IDisposable
    {
        public const string AuthenticationTokenKey = "authicationToken";

        readonly Uri uri;
        HttpClient httpClient;
        CancellationTokenSource cts = new CancellationTokenSource();

        public HttpTransport(Uri uri, IClientAuthentication authentication = null) : base(authentication)
        {
            this.uri = uri;
            httpClient = new HttpClient();
        }

        protected override async Task<WrappedResponse> SendRequestAsync(WrappedRequest wrappedRequest, CancellationToken ct)
        {
            // Checked first so an already-cancelled call skips serialization and token generation.
            ct.ThrowIfCancellationRequested();
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, ct))
            using (var requestFrame = new MemoryStream())
            {
                var token = linkedCts.Token;
                Protocol.WriteMessage(requestFrame, wrappedRequest);

                using (var content = new ByteArrayContent(requestFrame.ToArray()))
                {
                    // The token is generated with the caller's token, not the linked one, and is
                    // sent under the AuthenticationTokenKey header name.
                    content.Headers.Add(AuthenticationTokenKey, await Authentication.GenerateToken(ct).ConfigureAwait(false));
                    try
                    {
                        // The linked token lets either the caller or the transport-wide source
                        // abort the post.
                        var response = await httpClient
                            .PostAsync(uri.ToString(), content, token)
                            .ConfigureAwait(false);

                        // If calls were cancelled, cancel task
                        ct.ThrowIfCancellationRequested();
                        // Any non-2xx reply becomes Unavailable with the HTTP status in the
                        // message. That exception is not an HttpRequestException, so the catch
                        // below lets it pass unchanged.
                        if (response.IsSuccessStatusCode)
                        {
                            var replyFrame = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            return WrappedResponse.Parser.ParseFrom(replyFrame);
                        }
                        else
                        {
                            throw new RpcException(StatusCode.Unavailable, string.Format("HttpResponse StatusCode={0}", response.StatusCode));
                        }
                    }
                    catch (HttpRequestException e)
                    {
                        // Network-level failures surface as Internal, with the original exception
                        // attached.
                        throw new RpcException(StatusCode.Internal, e);
                    }
                }
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// The disposedValue flag makes repeated Dispose calls no-ops.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    httpClient?.Dispose();
                    httpClient = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
