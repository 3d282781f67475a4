/*
 * Sends HTTP requests through one HttpClient and, for FedRequestMessage, retries under the control
 * of response inspectors. Each SendAsync call gives every inspector a fresh state, then after each
 * attempt lets each inspector judge the response or exception and answer Retry, Abort or
 * ThrowException. A retry replaces the request with a clone carrying the earlier responses and
 * exceptions and waits a short, growing delay. Other request types are sent once without
 * inspection.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.OnlinePlatform
{
    using Logging;
    using Exceptions;

    /// <summary>
    /// Empty base for per-call inspector state; each inspector supplies its own through
    /// GetInitialState.
    /// </summary>
    public class ResponseInspectorState
    {
    }

    public class RequestHandler : IDisposable
    {
        HttpClient httpclient;
        /// <summary>
        /// Caps the number of sends per call, not the number of retries; the constructor overwrites
        /// this default.
        /// </summary>
        int MaxRetries = 3;

        public RequestHandler(HttpClient httpclient, IEnumerable<IResponseInspector> inspectors, int maxRetries = 3)
        {
            MaxRetries = maxRetries;
            Inspectors = inspectors;
            this.httpclient = httpclient;

            // A process-wide setting, applied again by every handler constructed.
            System.Net.ServicePointManager.DefaultConnectionLimit = 256;
        }

        public void Dispose()
        {
            // The handler owns the client it was given.
            httpclient.Dispose();
        }

        public IEnumerable<IResponseInspector> Inspectors { get; private set; }

        internal async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption option, CancellationToken ct)
        {
            HttpResponseMessage response = null;
            if (request is FedRequestMessage)
            {
                var fedRequest = request as FedRequestMessage;
                int attempts = 0;

                // States are made per call, so nothing an inspector tracks carries over to the
                // next request.
                var inspectorStates = new Dictionary<IResponseInspector, ResponseInspectorState>();
                foreach (IResponseInspector inspector in Inspectors)
                {
                    inspectorStates[inspector] = inspector.GetInitialState();
                }

                // With MaxRetries 3 a request is sent at most three times; with zero or less it is
                // never sent and null is returned.
                while (attempts < MaxRetries)
                {
                    response = null;
                    Exception exception = null;
                    CancellationTokenExtension.ThrowIfCancellationRequested(ct, fedRequest);
                    try
                    {
                        attempts++;
                        response = await httpclient.SendAsync(fedRequest, option, ct);
                        CancellationTokenExtension.ThrowIfCancellationRequested(ct, fedRequest);
                        Log.Debug(
                            $"[{fedRequest?.Session?.FedId}] Request {FedRequestMessage.HideAccessToken(fedRequest?.RequestUri?.ToString())} returned completed with code : {response?.StatusCode}",
                            fedRequest.LogContext.Add(response.GetLogContext()), "Online");
                    }
                    catch (Exception ex)
                    {
                        // Cancellation escapes at once without inspection; any other failure is
                        // logged and handed to the inspectors with a null response.
                        if (ex is TaskCanceledException || ex is OperationCanceledException)
                        { throw; }
                        Log.Error(ex.ToString(), "Online");
                        if(ex.InnerException != null)
                        {
                            Log.Error(ex.InnerException.ToString(), "Online"); 
                        }
                        exception = ex;
                    }

                    // Each Retry sets and each Abort clears the flag, so among inspectors that do
                    // not throw, the last one to answer Retry or Abort decides.
                    bool doRetry = false;
                    foreach (IResponseInspector inspector in Inspectors)
                    {
                        // Starts as ThrowException so an inspector that itself fails ends the
                        // call; its exception is joined with any send failure.
                        InspectionResult ir = InspectionResult.ThrowException;
                        try
                        {
                            ir = inspector.Inspect(inspectorStates[inspector], fedRequest, response, exception);
                        }
                        catch (Exception ex)
                        {
                            var inspectorExceptionMessage = $"[{fedRequest?.Session?.FedId}] Request {FedRequestMessage.HideAccessToken(fedRequest?.RequestUri?.ToString())} failed when inspecting response";
                            Log.Error(inspectorExceptionMessage, fedRequest.LogContext.Add(response.GetLogContext()), "Online", null, ex);
                            if(exception != null)
                            {
                                exception = new AggregateException(exception, ex);
                            }
                            else
                            {
                                exception = ex;
                            }
                        }

                        switch (ir)
                        {
                            case InspectionResult.Retry:
                                doRetry = true;
                                break;
                            case InspectionResult.Abort:
                                doRetry = false;
                                break;
                            case InspectionResult.ThrowException:
                                // An upgrade-required failure is rethrown unchanged rather than
                                // wrapped.
                                if(exception is UpgradeRequiredException)
                                {
                                    throw exception;
                                }
                                string replyMessage = "";
                                if (response != null)
                                {
                                    replyMessage = await response.GetMessage();
                                }
                                // The response's message becomes part of the text; the exception
                                // also carries the history accumulated on the request by earlier
                                // retries.
                                throw new OnlineRequestFailedException("Request failed: " + replyMessage, fedRequest?.Responses, fedRequest, new AggregateException(fedRequest?.Exceptions));
                        }
                    }

                    // Retries only if asked and attempts remain; otherwise the current response is
                    // returned, which is null when the send failed and no inspector chose
                    // ThrowException.
                    if (doRetry && attempts < MaxRetries)
                    {
                        try
                        {
                            fedRequest = fedRequest.MakeRetryRequest(response, exception);
                            // The integer delay is (2^attempts - 1) / 2 milliseconds: 0 after the
                            // first attempt, 1 after the second, 3 after the third.
                            await Task.Delay((int)(Math.Pow(2, attempts) - 1) / 2, ct);
                            CancellationTokenExtension.ThrowIfCancellationRequested(ct, fedRequest);
                        }
                        catch (Exception e)
                        {
                            // Failures here, including cancellation during the delay, are logged
                            // and the loop goes on to the next attempt.
                            Log.Error("error", (string)null, exception :  e);
                        }
                    }
                    else
                    {
                        return response;
                    }
                }
            }
            else
            {
                // Non-federated requests ignore the option argument and are sent once without
                // inspection.
                response = await httpclient.SendAsync(request, ct);
            }
            return response;
        }

    }
}
