/*
 * Wraps each outgoing HTTP send so that, for a FedRequestMessage, the request URI is first
 * resolved against the stored Federation, then sent with a per-request timeout, and the elapsed
 * time is logged. The caller's token and the timeout are merged into one linked source. A
 * cancellation is rethrown as is when the caller asked for it, and becomes OnlineRequestTimeout
 * otherwise.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixtarex.Logs;

namespace Ixtarex.OnlinePlatform
{
    internal class FedRequestHandler : DelegatingHandler
    {
        private Federation fed;

        public FedRequestHandler(HttpMessageHandler innerHandler, Federation fed) : base(innerHandler)
        {
            this.fed = fed;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            var fedRequest = request as FedRequestMessage;

            await (fedRequest?.ResolveUri(fed, ct));
            // Stops before sending if the caller cancelled while the URI was being resolved.
            ct.ThrowIfCancellationRequested(fedRequest);

            // The linked source fires when the caller's token does or when the timer set below
            // runs out, so the catch block checks ct to tell the two apart.
            using (var mergedCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                // FedRequestMessage specieifc methods
                if (fedRequest != null)
                {
                    mergedCts.CancelAfter(fedRequest.Timeout);
                }
                
                try
                {
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();
                    
                    var response = await base.SendAsync(request, mergedCts.Token);
                    mergedCts.Token.ThrowIfCancellationRequested();
        
                    stopwatch.Stop(); // Stops timer
                    Log.Info($"Request {response?.RequestMessage?.RequestUri} took {stopwatch.ElapsedMilliseconds} ms",
                            fedRequest.LogContext.Add(response.GetLogContext()));
                    
                    return response;
                }
                catch (OperationCanceledException e)
                {
                    // User cancellation
                    if (ct.IsCancellationRequested)
                    {
                        throw;
                    }

                    Log.Error($"SendAsync {fedRequest} timeout", fedRequest.LogContext);
                    throw new OnlineRequestTimeout($"SendAsync {fedRequest} timeout", (HttpResponseMessage) null, fedRequest, e);
                }
            }
        }
    }
}
