/*
 * Sends HTTP requests through one HttpClient and adds a retry loop for federation requests. Each
 * attempt's response or exception goes to every registered inspector, and their verdicts decide
 * whether to retry, stop or throw. Per-inspector state is created once before the first attempt
 * and passed back on each later attempt. A retry replaces the request with the one returned by
 * MakeRetryRequest and waits a short, growing delay. Other requests are sent once, without
 * inspection.
 */
namespace EngineOnline.OnlinePlatform
{
    using Ixtarex.Logs;
    using Ixtarex.Util;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    public class RequestHandler : IDisposable
    {
        private HttpClient httpclient = null;
        /// <summary>
        /// Upper bound on attempts, counting the first. With zero or less the loop body never runs,
        /// and SendAsync returns null for federation requests.
        /// </summary>
        private readonly int MaxRetries = 5;

        public RequestHandler(HttpClient httpclient, IEnumerable<IResponseInspector> inspectors, int maxRetries = 5)
        {
            MaxRetries = maxRetries;

            Inspectors = inspectors;
            this.httpclient = httpclient;

            // A process-wide ServicePointManager setting, reassigned on every construction, that
            // allows up to 256 concurrent connections per endpoint.
            ServicePointManager.DefaultConnectionLimit = 256;
        }

        public IEnumerable<IResponseInspector> Inspectors { get; private set; }

        public void Dispose()
        {
            // Disposes the client passed to the constructor, so the handler owns it.
            httpclient.Dispose();
        }

        internal async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption option, CancellationToken ct)
        {
            HttpResponseMessage response = null;

            // Federation requests are handled here, with retries and inspection of the responses
            if (request is FedRequestMessage)
            {
                var fedRequest = request as FedRequestMessage;
                int attempts = 0;
                // Each inspector keeps its own state across all attempts of this request, keyed by
                // the inspector instance.
                var inspectorStates = new Dictionary<IResponseInspector, ResponseInspectorState>();

                foreach (var inspector in Inspectors)
                {
                    inspectorStates[inspector] = inspector.GetInitialState();
                }

                while (attempts < MaxRetries)
                {
                    // Reset the response
                    response = null;
                    Exception exception = null;

                    // If, for some reason the user cancelled, skip making another request
                    ct.ThrowIfCancellationRequested(fedRequest);

                    try
                    {
                        attempts++;
                        response = await httpclient.SendAsync(fedRequest, option, ct);

                        ct.ThrowIfCancellationRequested(fedRequest);
                    }
                    catch (Exception e)
                    {
                        // An OperationCanceledException, including HttpClient's
                        // TaskCanceledException, is rethrown at once and is not handed to the
                        // inspectors.
                        if (e is OperationCanceledException) throw;

                        exception = e;
                    }

                    bool retryRequired = false;
                    foreach (var inspector in Inspectors)
                    {
                        // Starts as ThrowException, so an inspector that throws ends the request.
                        // Its exception is combined with any send failure in an
                        // AggregateException.
                        var result = InspectionResult.ThrowException;

                        try
                        {
                            result = inspector.Inspect(inspectorStates[inspector], fedRequest, response, exception);
                        }
                        catch (Exception e)
                        {
                            if (exception != null)
                            {
                                exception = new AggregateException(exception, e);
                            }
                            else
                            {
                                exception = e;
                            }
                        }

                        // Only allow inspectors to force an exception
                        switch (result)
                        {
                            // Later inspectors override earlier ones. A Retry followed by an Abort
                            // leaves no retry, while a ThrowException from any inspector throws
                            // immediately.
                            case InspectionResult.Retry:
                                retryRequired = true;
                                break;
                            case InspectionResult.Abort:
                                retryRequired = false;
                                break;
                            case InspectionResult.ThrowException:

                                // An upgrade-required exception is rethrown unchanged rather than
                                // wrapped.
                                if (exception is UpgradeRequiredException) throw exception;

                                string message = "";
                                if (response != null)
                                {
                                    message = await response?.GetMessage();
                                }
                                else
                                {
                                    message = exception.Message;
                                }

                                // The URI is cut at '?' so only the path appears in the message.
                                // The inner exception aggregates the exceptions recorded on the
                                // request.
                                throw new OnlineRequestFailedException($"Request {fedRequest?.RequestUri?.ToString().Split('?')[0]} failed: {response?.StatusCode} {response?.ReasonPhrase} {message}", fedRequest?.Responses, fedRequest, new AggregateException(fedRequest?.Exceptions));
                        }
                    }

                    // When a retry is wanted but attempts has reached MaxRetries, control falls to
                    // the else branch. That branch returns the last response or throws if the last
                    // attempt failed.
                    if (retryRequired && attempts < MaxRetries)
                    {
                        try
                        {
                            fedRequest = fedRequest.MakeRetryRequest(response, exception);

                            // The delay in milliseconds is (2^attempts - 1) / 2 with integer
                            // division, so attempts 1, 2, 3 and 4 give 0, 1, 3 and 7 ms.
                            await Task.Delay((int)(Math.Pow(2, attempts) - 1) / 2, ct);

                            ct.ThrowIfCancellationRequested(fedRequest);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else
                    {
                        // A send failure that the inspectors chose not to retry, or that hit the
                        // attempt limit, is reported as OnlineRequestFailedException; otherwise
                        // the response goes back to the caller.
                        if (exception != null)
                        {
                            string message = "";
                            if (response != null)
                            {
                                message = await response?.GetMessage();
                            }
                            else
                            {
                                message = exception.Message;
                            }

                            throw new OnlineRequestFailedException($"Request {fedRequest?.RequestUri?.ToString().Split('?')[0]} failed: {response?.StatusCode} {response?.ReasonPhrase} {message}", fedRequest?.Responses, fedRequest, new AggregateException(fedRequest?.Exceptions));
                        }
                        else
                        {
                            return response;
                        }
                    }

                    exception = null;
                }

            }
            else
            {
                // Non-federation requests are sent once, with HttpClient's default completion
                // option and no retries or inspectors.
                response = await httpclient.SendAsync(request, ct);
            }

            return response;
        }
    }
}
