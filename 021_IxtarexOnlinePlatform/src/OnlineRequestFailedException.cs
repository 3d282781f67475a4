/*
 * Turns HTTP responses from online requests into log entries and exceptions.
 * EnsureSuccessStatusCode checks a response against its FedRequestMessage and logs failures with
 * the caller's file, member and line. It then throws OnlineRequestFailedException, or
 * UpgradeRequiredException for the environment switcher's 403. GetMessage and
 * GetMessageSynchronously read a response body as UTF-8 text for those messages. The exception
 * keeps all failed responses and exposes the last one as Response.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Ixtarex.Logs;
using Ixtarex.Util;

using CallerFilePath = System.Runtime.CompilerServices.CallerFilePathAttribute;
using CallerLineNumber = System.Runtime.CompilerServices.CallerLineNumberAttribute;
using CallerMemberName = System.Runtime.CompilerServices.CallerMemberNameAttribute;

namespace Ixtarex.OnlinePlatform
{
    public static class HttpResponseMessageExtension
    {
        public static LogContext GetLogContext(this HttpResponseMessage response)
        {
            return new LogContext("HttpResponse", new { response.IsSuccessStatusCode, Code=response.StatusCode });
        }
        
        public static LogContext GetLogContext(this HttpResponseMessage response, string message)
        {
            return new LogContext("HttpResponse", new { response.IsSuccessStatusCode, Code=response.StatusCode, message });
        }
        
        /// <summary>
        /// The caller attributes are filled in at each call site and passed on to Log.Error, so
        /// failures are logged against the code that called this method rather than this file.
        /// </summary>
        public static HttpResponseMessage EnsureSuccessStatusCode(this HttpResponseMessage response, FedRequestMessage request, [CallerFilePath] string file = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (response == null)
            {
                Log.Error($"[{request.Session?.FedId}] Request {request.RequestUri} failed",
                        request.LogContext, "Online", null, null, file, member, line);
                // Here response is null, so the exception holds a one-element list containing
                // null, and its Reason reads "Failed with code 0".
                throw new OnlineRequestFailedException($"Request {request.RequestUri} failed", response, request);
            }
            
            // 302 Found and 304 Not Modified pass along with every 2xx code, so those replies are
            // returned to the caller instead of raising.
            if (response.IsSuccessStatusCode 
                || response.StatusCode == HttpStatusCode.Found 
                || response.StatusCode == HttpStatusCode.NotModified)
            {
                return response;
            }

            // Switching env sends a forbidden when the client cant play with default env, but in specific cases
            if (request.Service == OnlineService.EnvironmentSwitcher && response.StatusCode == HttpStatusCode.Forbidden)
            {
                Log.Error("Upgrade Required", request.LogContext.Add(response.GetLogContext()), "Online",
                    null, null, file, member, line);
                throw new UpgradeRequiredException("Upgrade Required", response, request);
            }
            
            var message = response.GetMessageSynchronously();
            Log.Error($"[{request.Session?.FedId}] Request {request.RequestUri} failed with code {response.StatusCode} {message}",
                request.LogContext.Add(response.GetLogContext(message)), "Online", null, null, file, member, line);
            // For example, a 404 whose body is "missing" gives "... failed with code NotFound
            // missing", since the status enum prints by name.
            throw new OnlineRequestFailedException($"Request {request.RequestUri} failed with code {response.StatusCode} {message}", response, request);
        }
        
        public static async Task<string> GetMessage(this HttpResponseMessage response)
        {
            try
            {
                if (response?.Content != null)
                {
                    var bytes = await response.Content.ReadAsByteArrayAsync();
                    if (bytes != null)
                    {
                        return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception e)
            {
                // Read failures are logged and swallowed, so callers building error messages get
                // "" instead of a second exception.
                Log.Error("HttpResponseMessage GetMessage failed.", "Online", null, e);    
            }
           
            return "";
        }
        
        public static string GetMessageSynchronously(this HttpResponseMessage response)
        {
            try
            {
                if (response?.Content != null)
                {
                    var task = response.Content.ReadAsByteArrayAsync();
                    // Result is only touched when the task has already finished, so this never
                    // waits on the network; a faulted read throws here, is caught below, and gives
                    // "".
                    var bytes = task.IsCompleted ? task.Result : null;
                    if (bytes != null)
                    {
                        return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("HttpResponseMessage GetMessage failed.", "Online", null, e);    
            }
           
            return "";
        }
    }
    
    // Thrown on network failures and bad request
    public class OnlineRequestFailedException : Exception, IOnlineRequestException
    {
        public OnlineRequestFailedException(string message, HttpResponseMessage failedRequestResponse = null, FedRequestMessage request = null, Exception innerException = null) :
            this(message, new List<HttpResponseMessage>{failedRequestResponse}, request, innerException)
        {
        }
        public OnlineRequestFailedException(string message, IReadOnlyList<HttpResponseMessage> failedRequestResponses, FedRequestMessage request = null, Exception innerException = null) : 
            base(message, innerException)
        {
            // The responses are copied into a new list, so later changes to the caller's list do
            // not show here.
            Responses = new List<HttpResponseMessage>(failedRequestResponses);
            FedRequest = request;
            // Computed once from the last response: a 404 gives "Failed with code NotFound", and
            // no response gives "Failed with code 0" because the missing status falls back to 0.
            Reason = $"Failed with code {Response?.StatusCode ?? 0}";
        }

        public List<HttpResponseMessage> Responses { get; protected set; }
        public FedRequestMessage FedRequest { get; protected set; }
        public HttpResponseMessage Response => Responses?.Count > 0 ? Responses[Responses.Count-1] : null;
        public string Reason { get; protected set; }
    }
}
